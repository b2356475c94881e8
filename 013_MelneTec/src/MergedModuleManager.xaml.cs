/*
 * Main manager window that remembers where it was left. It restores the saved position, or centres
 * itself on the first run or when that position lies off every monitor. Closing first saves global
 * settings and marks the manager closed in the config, then stores the window position. The left
 * mouse button drags the window, Escape ends the application and Enter is forwarded to the view
 * model.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using MelneTec.Logic;
using MelneTec.Properties;
using MelneTec.ViewModels;
using Size = System.Windows.Size;


namespace MelneTec
{
    public partial class MergedModuleManager
    {
        public static MergedModuleManager Current;

        public MergedModuleManager()
        {
            // Current is assigned before InitializeComponent, so it is already non-null while the
            // XAML content is built.
            Current = this;
            InitializeComponent();
            var topLeftPnt = new System.Drawing.Point((int)User.Default.Left, (int)User.Default.Top); // если этого не сделать, вычисления будут верны лишь в случае, когда главное окно находится в первичном мониторе
            // A saved top-left outside every screen's working area (for example on a monitor since
            // removed) makes the window re-centre.
            if (User.Default.FirstRun || !System.Windows.Forms.Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = User.Default.Left;
                Top = User.Default.Top;
            }
            User.Default.FirstRun = false;
        }

        /// <summary>
        /// Centres on the primary screen only, using the window's Width and Height.
        /// </summary>
        private void CenterWindowOnScreen()
        {
            Size sbSize = new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

            Left = sbSize.Width / 2 - Width / 2;
            Top = sbSize.Height / 2 - Height / 2;
        }

        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            User.Default.Top = Top;
            User.Default.Left = Left;
            User.Default.Save();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>
        /// Runs before OnClosed, so settings are saved first and the position afterwards.
        /// </summary>
        private void MainWindowView_OnClosing(object sender, CancelEventArgs e)
        {
            GlobalSettings.Save();
            XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, "False", SettingsNames.SectionCommon);
        }

        private void MergedModuleManager_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape shuts down the whole application, not just this window.
            if (e.Key == Key.Escape)
            {
                Application.Current.Shutdown();
            }

            if (e.Key == Key.Return)
            {
                ((MergedModuleManagerViewModel)DataContext).EnterEvent();
            }
        }
    }
}
