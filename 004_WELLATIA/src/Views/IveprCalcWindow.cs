/*
 * Code-behind of the calculation window. The constructor restores position and size from user
 * settings, but centres the window on the primary screen on first run or when the saved top-left
 * point lies in no screen's working area. Closing the window stores the bounds and saves the
 * settings. A static reference to the newest instance lets AddIveprView insert item views into it
 * from outside. Button clicks and Esc are forwarded to the IveprCalcViewModel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using WELLATIA.ViewModels;
using Point = System.Drawing.Point;

namespace WELLATIA.Views
{
    public partial class IveprCalcWindow
    {
        /// <summary>
        /// Always the most recently constructed window. AddIveprView writes into it, so it must be
        /// set before any view is added.
        /// </summary>
        private static IveprCalcWindow _current;

        public IveprCalcWindow()
        {
            _current = this;
            InitializeComponent();

            // The saved double coordinates are truncated to int for the System.Drawing.Point that
            // Screen working areas use. Only the top-left corner is checked.
            var topLeftPnt = new Point {X = (int)Properties.User.Default.IveprLeft, Y = (int)Properties.User.Default.IveprTop};

            // проверяем вывод окна на экран
            if (Properties.User.Default.IveprFirstRun
                || !Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
                CenterWindowOnScreen();
            else
            {
                // если все ок, просто выводим последнюю позицию
                Left = Properties.User.Default.IveprLeft;
                Top = Properties.User.Default.IveprTop;
                // Size is restored only in this branch. When centring, the window keeps its
                // default Width and Height.
                Width = Properties.User.Default.IveprWidth;
                Height = Properties.User.Default.IveprHeight;
            }

            // Cleared only in memory. It is persisted by the Save call in the Closed handler.
            Properties.User.Default.IveprFirstRun = false;
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // For a 1920-wide primary screen and an 800-wide window, Left = 960 − 400 = 560.
            Left = (screenWidth / 2) - (Width / 2);
            Top = (screenHeight / 2) - (Height / 2);
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // перетаскиваем окно зажав левую кнопку мыши
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void IveprCalcWindow_OnClosed(object sender, EventArgs e)
        {
            Properties.User.Default.IveprTop = Top;
            Properties.User.Default.IveprLeft = Left;
            Properties.User.Default.IveprWidth = Width;
            Properties.User.Default.IveprHeight = Height;

            // Persists all user settings, including the cleared first-run flag.
            Properties.User.Default.Save();
        }

        public static void AddIveprView(IveprItemView ivepr)
        {
            // Inserting at index 0 puts the newest item view on top. It needs a window to have
            // been constructed, since _current is otherwise null.
            _current.IveprStack.Children.Insert(0, ivepr);
        }

        private void DocxExportClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is IveprCalcViewModel vm)
                vm.ExportDocxCommand.Execute(this);
        }

        private void AcadExportClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is IveprCalcViewModel vm)
                vm.ExportAcadCommand.Execute(this);
        }

        /// <summary>
        /// Esc defers closing to the view model's OnCloseWindow instead of closing the window
        /// directly.
        /// </summary>
        private void KeyPressHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (DataContext is IveprCalcViewModel vm)
                 vm.OnCloseWindow(this);
            }
        }
    }
}
