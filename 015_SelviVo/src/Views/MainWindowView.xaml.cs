/*
 * Restores and saves the main window's size, position and maximized state through the User
 * settings. The constructor always applies the saved size. It applies the saved top-left corner
 * only when this is not the first run and that point lies inside some screen's working area;
 * otherwise it centers the window on the primary screen. Closing the window, the close button and
 * Escape all call SaveWindowProperty, which writes the settings to disk.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using Size = System.Windows.Size;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Application = System.Windows.Application;

namespace SelviVo.Views
{
    public partial class MainWindowView
    {
        public MainWindowView()
        {
            InitializeComponent();

            {
                //Костыльный метод сохранения размеров окна и позиции
                Width = Properties.User.Default.Width;
                Height = Properties.User.Default.Height;

                var topLeftPnt = new System.Drawing.Point((int)Properties.User.Default.Left, (int)Properties.User.Default.Top);

                if (!Properties.User.Default.FirstRun && Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
                {
                    Left = Properties.User.Default.Left;
                    Top = Properties.User.Default.Top;
                    if (Properties.User.Default.Maximized)
                        WindowState = WindowState.Maximized;
                }
                else
                    CenterWindowOnScreen();
            }

            // Changed only in memory here. It reaches disk at the next Save in SaveWindowProperty.
            Properties.User.Default.FirstRun = false;
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // With a 1920×1080 primary screen and the default 863×650 size, Left = 960 - 431.5 =
            // 528.5 and Top = 540 - 325 = 215.
            Left = (screenWidth / 2) - (Width / 2);
            Top = (screenHeight / 2) - (Height / 2);
        }

        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            ModulesLibrary.utils.Logger.Info("Закрытие программы спецификации");
            SaveWindowProperty();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            SaveWindowProperty();
            Application.Current.Shutdown();
        }

        private void MainWindowView_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SaveWindowProperty();
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void SaveWindowProperty()
        {
            // When maximized, only the flag is stored, so the last normal size and position stay
            // saved for the next start.
            if (WindowState == WindowState.Maximized)
            {
                Properties.User.Default.Maximized = true;
            }
            else
            {
                Properties.User.Default.Maximized = false;
                Properties.User.Default.Width = Width;
                Properties.User.Default.Height = Height;
                Properties.User.Default.Top = Top;
                Properties.User.Default.Left = Left;
            }

            Properties.User.Default.Save();
        }
    }
}
