/*
 * Code-behind for the modal check-selection window. The constructor restores the saved position
 * shared by all check windows, or centers the window when that position fits no screen. The static
 * launchers move on to opening the project drawings or to the progress window by queuing the
 * matching LISP function and closing this window. Closing saves the position, clears all three
 * window fields in MyCommands and re-enables backup creation.
 */
using System.Windows;
using System.Windows.Input;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using Point = System.Drawing.Point;
using System.Linq;
using PELTATO.Properties;
using ModulesLibrary.utils;

namespace PELTATO.Views
{
    /// <summary>
    /// Логика взаимодействия для CheckBoxes.xaml
    /// </summary>
    public partial class CheckBoxes
    {
        /// <summary>
        /// Most recently constructed instance. The static methods act on it, so a window must have
        /// been created before they are called.
        /// </summary>
        private static CheckBoxes _current;
        public CheckBoxes()
        {
            _current = this;

            InitializeComponent();

            var topLeftPnt = new Point((int) User.Default.Left, (int) User.Default.Top);

            // Centering is used on first run, or when the saved top-left corner lies in no
            // screen's working area, e.g. a saved Left of -1500 when the only screen starts at 0.
            if (User.Default.FirstRun
                || System
                    .Windows
                    .Forms
                    .Screen
                    .AllScreens
                    .Any(x => x.WorkingArea.Contains(topLeftPnt)) == false)
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = User.Default.Left;
                Top = User.Default.Top;
            }

            // The cleared flag reaches disk only through the Save call in the close handler.
            User.Default.FirstRun = false;
        }

        private void MinButton_OnClick(object sender, RoutedEventArgs e)
        {
            _current.WindowState = WindowState.Minimized;
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // Centers on the primary screen only: a 600-wide window on a 1920-wide screen gets
            // Left (1920 - 600) / 2 = 660.
            Left = (screenWidth - Width) / 2;
            Top = (screenHeight - Height) / 2;
        }

        public static void LaunchOpenProjectDwgs()
        {
            // Queued on the window's dispatcher, so the command is sent and the window closed on
            // the window's thread after the caller has returned.
            _current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("(OpenProjectDwgs) ", true,
                    false, false);
                _current.Close();
            }));
        }

        public static void LaunchProgressBarWindow()
        {
            _current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("(LaunchProgressBarWindow) ", true,
                    false, false);
                _current.Close();
            }));
        }
        
        private void MainWindowView_OnClosed(object sender, System.EventArgs e)
        {
            ((Window) sender).Close();

            // Left and Top are shared with the progress and results windows, so whichever of them
            // opens next appears where this one was closed.
            User.Default.Top = Top;
            User.Default.Left = Left;
            User.Default.Save();

            MyCommands.CheckBoxesWindow = null;
            MyCommands.ErrorListWindow = null;
            MyCommands.ProgressBarWindow = null;
            BackupHelper.IsBackupCreationEnabled = true;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var window = (Window) sender;
            if (e.Key == Key.Escape)
            {
                // Escape ends a pre-document check: the after-check command is queued once, and
                // the mark is cleared so no other window sends it again.
                if (GlobalVariables.PreDocumentCheckMark)
                {
                    Application.DocumentManager.MdiActiveDocument.SendStringToExecute
                        ("(RC-OPS-DOCS-AFTERCHECK) ", true,
                            false, false);
                    GlobalVariables.PreDocumentCheckMark = false;
                }

                window.Close();
            }
        }
    }
}
