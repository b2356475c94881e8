/*
 * Hosts the edit window: it opens at the position saved in user settings or centred on the primary
 * screen, and on close writes its position back and saves the settings. Escape runs the view
 * model's cancel command with the window as parameter, and a left-button press drags the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModulesLibrary.utils;
using DALVORIX.Properties;
using DALVORIX.ViewModels;

namespace DALVORIX.Views
{
    /// <summary>
    /// Логика взаимодействия для EditBlockMainWindow.xaml
    /// </summary>
    public partial class EditBlockMainWindow
    {
        /// <summary>
        /// Текущее открытое окно
        /// </summary>
        private static EditBlockMainWindow _current;
        public EditBlockMainWindow()
        {
            InitializeComponent();
            _current = this;
            // Centres on first run, or when the saved top-left corner, truncated to integers, lies
            // in no screen's working area.
            if (DALVORIX.Properties.User.Default.FirstRun || !System.Windows.Forms.Screen.AllScreens.Any(x=> x.WorkingArea.Contains(new System.Drawing.Point((int)DALVORIX.Properties.User.Default.Left, (int)DALVORIX.Properties.User.Default.Top))))
            {
                CenterWindowOnScreen();                
            }
            else
            {
                Left = DALVORIX.Properties.User.Default.Left;
                Top = DALVORIX.Properties.User.Default.Top;
            }
            // Cleared only after the placement decision, and written to disk only when Save runs
            // on close.
            DALVORIX.Properties.User.Default.FirstRun = false;
            Closed += (e, i) =>IsClosed = true;
        }

        /// <summary>
        /// Признак закрытия окна
        /// </summary>
        public bool IsClosed { get; set; }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var window = (Window) sender;
            if (e.Key == Key.Escape)
            {
                EditBlockMainWindowViewModel.Current.CancelCommand.Execute(window);
            }
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // Example: a 1920×1080 primary screen and an 800×600 window give Left 560 and Top 240.
            Left = (screenWidth / 2) - (Width / 2);
            Top = (screenHeight / 2) - (Height / 2);
        }

        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            Logger.Info("Закрыто окно редактирования");
            DALVORIX.Properties.User.Default.Top = this.Top;
            DALVORIX.Properties.User.Default.Left = this.Left;
            DALVORIX.Properties.User.Default.Save();
        }
    }
}
