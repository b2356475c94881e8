/*
 * Restores the window's last saved top-left corner from user settings and saves the position back
 * on close. On first run, or when that corner lies in no screen's working area, it centres the
 * window on the primary screen instead. Left-button dragging moves the window, and Escape runs the
 * current DocsSelectionViewModel's cancel command.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModulesLibrary.utils;
using ALVENIX.Properties;
using ALVENIX.ViewModels;
using Point = System.Drawing.Point;
using Screen = System.Windows.Forms.Screen;

namespace ALVENIX.Views
{
    /// <summary>
    /// Логика взаимодействия для DocSelectionView.xaml
    /// </summary>
    public partial class MainWindow
    {
        private static MainWindow _current;
        public MainWindow()
        {
            InitializeComponent();
            _current = this;
            // The saved doubles are truncated to whole numbers only for the screen check; the
            // exact stored values are what get restored.
            Point topLeftPnt = new Point((int)User.Default.Left,
                (int)User.Default.Top);
            if (User.Default.FirstRun || !Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = User.Default.Left;
                Top = User.Default.Top;
            }

            // The change stays in memory until User.Default.Save runs in the close handler.
            User.Default.FirstRun = false;

            // Lets code that holds this window tell whether it has already closed.
            Closed += (e, x) => { IsClosed = true; };
        }

        public bool IsClosed { get; set; }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Window window = (Window)sender;
            // Relies on DocsSelectionViewModel.Current having been set by a view model
            // constructor; the command sets Result to "exit" and closes this window.
            if (e.Key == Key.Escape)
                DocsSelectionViewModel.Current.CancelCommand.Execute(window);
        }

        private void CenterWindowOnScreen()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            Left = screenWidth / 2 - Width / 2;
            Top = screenHeight / 2 - Height / 2;
        }

        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            Logger.Info("Закрыто окно выходной документации");
            //сохраняем положение окна при закрытии
            User.Default.Top = Top;
            User.Default.Left = Left;
            User.Default.Save();
        }
    }
}
