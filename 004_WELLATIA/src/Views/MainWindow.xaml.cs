/*
 * Restores the window's saved position from user settings and saves it again on close. A pin
 * button's look is kept in step with the view model's pinned state. When the line selection
 * changes, the user is asked whether to save pending edits, and then the first voltage-drop
 * calculation runs.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModulesLibrary.utils;
using WELLATIA.Properties;
using WELLATIA.ViewModels;
using MessageBox = System.Windows.MessageBox;
using Screen = System.Windows.Forms.Screen;

namespace WELLATIA.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            _current = this;
            var topLeftPnt = new System.Drawing.Point((int)User.Default.Left, (int)User.Default.Top);
            // Centers the window on first run, or when the saved top-left point lies in no
            // screen's working area, for example after the monitor it was on is disconnected.
            if (User.Default.FirstRun ||
                !Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = User.Default.Left;
                Top = User.Default.Top;
            }
            // The cleared flag is only persisted when Save runs in the close handler.
            User.Default.FirstRun = false;

            // The initial style must match Pinned, because the click handler only flips whichever
            // style is current.
            if (MainWindowViewModel.Current.Pinned)
            {
                PinButton.Style = (Style) Resources["PinButtonPinned"];
            }
            else
            {
                PinButton.Style = (Style) Resources["PinButtonNotPinned"];
            }

            Closed += (c, d) => { IsClosed = true; };
        }


        public bool IsClosed { get; set; }


        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //если левая кнопкa мыши - то таскать окно
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // For example, a 1920-pixel-wide primary screen and an 800-pixel-wide window give Left
            // = 560.
            Left = (screenWidth/2) - (Width/2);
            Top = (screenHeight/2) - (Height/2);
        }


        private static MainWindow _current;


        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            Logger.Info("Закрыто окно расчета уровня звукового давления");
            // Saving here also persists the FirstRun flag cleared in the constructor.
            User.Default.Top = Top;
            User.Default.Left = Left;
            User.Default.Save();
        }

        private void PinButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel) DataContext).PinCommand.Execute();
            if (PinButton.Style == (Style) Resources["PinButtonNotPinned"])
            {
                PinButton.Style = (Style) Resources["PinButtonPinned"];
            }
            else
            {
                PinButton.Style = (Style) Resources["PinButtonNotPinned"];
            }
        }

        private void LsNames_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (MainWindowViewModel.Current.HasUnsavedChanges)
            {
                var selectionLine = LsNames.Text;
                // The prompt names the line using the combo box's current text.
                var res = MessageBox.Show(
                    $"Для линии связи {selectionLine} есть несохраненные изменения. Сохранить изменения?", "Внимание",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (res == MessageBoxResult.Yes)
                {
                    MainWindowViewModel.Current.OnSaveLs();
                }
            }

            // This runs whether the user answered Yes or No, so on No the edits are not saved
            // here.
            MainWindowViewModel.Current.OnFirstCalcDropVoltage();
            
        }
    }
}
