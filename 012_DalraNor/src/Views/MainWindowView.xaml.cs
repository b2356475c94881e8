/*
 * The main window opens at its saved position, or centered on the primary screen on first run or
 * when the saved top-left corner lies outside every screen's working area. On close it saves its
 * position to user settings. Esc asks for confirmation before closing, and the button handler
 * shuts down the whole application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModulesLibrary.utils;

namespace DalraNor.Views
{
    public partial class MainWindowView
    {
        public MainWindowView()
        {
            InitializeComponent();
            // The casts to int truncate the saved coordinates, and this point is used only for the
            // visibility test.
            var topLeftPnt = new System.Drawing.Point((int)Properties.User.Default.Left,
                                                      (int)Properties.User.Default.Top);

            if (Properties.User.Default.FirstRun || !System.Windows.Forms.Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = Properties.User.Default.Left;
                Top = Properties.User.Default.Top;
            }
            // This change stays in memory and is persisted only when the close handler calls Save.
            Properties.User.Default.FirstRun = false;
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // Uses the primary screen only. For example, a 1920-pixel-wide screen and an 800-pixel
            // window give Left = 560.
            Left = (screenWidth / 2) - (this.Width / 2);
            Top = (screenHeight / 2) - (this.Height / 2);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            Logger.Info("Закрытие менеджера кабельного журнала");
            Properties.User.Default.Top = Top;
            Properties.User.Default.Left = Left;
            Properties.User.Default.Save();
        }

        private void MainWindowView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var window = (Window)sender;
            // Because && short-circuits, the confirmation box appears only for Escape. Answering
            // No leaves the window open.
            if ((e.Key == Key.Escape) && (MessageBox.Show(
                     "Вы действительной хотите закрыть окно предпросмотра кабельного журнала?", "Внимание",
                     MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
            {
                window.Close();
            }
        }
    }
}
