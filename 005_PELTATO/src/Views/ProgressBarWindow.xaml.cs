/*
 * Code-behind for the modal progress window of a check run, placed on screen the same way as the
 * other check windows. LaunchErrorsWindow queues ShowErrorsList and closes the window.
 * NoErrorsFoundMsg reports that nothing was found, queues the after-check command when the
 * pre-document mark is set, and closes. Escape closes the window the same way without a message.
 * The close handler saves the position, clears the window fields in MyCommands and re-enables
 * backup creation.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PELTATO.Properties;
using ModulesLibrary.utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Point = System.Drawing.Point;

namespace PELTATO.Views
{
    /// <summary>
    /// Логика взаимодействия для ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow
    {
        /// <summary>
        /// Most recently constructed instance; the static exits act on it and need a window to
        /// exist.
        /// </summary>
        private static ProgressBarWindow _current;
        public ProgressBarWindow()
        {
            {
                _current = this;

                InitializeComponent();

                var topLeftPnt = new Point((int) User.Default.Left, (int) User.Default.Top);

                // Center on first run or when the saved top-left corner is in no screen's working
                // area; otherwise reuse the shared saved position.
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
            }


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

        public static void LaunchErrorsWindow()
        {
            // Runs on the window's dispatcher. Closing this modal window lets
            // LaunchProgressBarWindow in MyCommands return and close the check-selection window,
            // and the results window appears once ShowErrorsList executes.
            _current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("(ShowErrorsList) ", true,
                    false, false);
                _current.Close();
            }));
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            Left = (screenWidth - Width) / 2;
            // Example: a 400-wide window on a 1920-wide primary screen gets Left (1920 - 400) / 2
            // = 760.
            Top = (screenHeight - Height) / 2;
        }

        private void MainWindowView_OnClosed(object sender, System.EventArgs e)
        {
            ((Window) sender).Close();

            // Shared Left and Top settings, so the results or check window opens where this one
            // was.
            User.Default.Top = Top;
            User.Default.Left = Left;
            User.Default.Save();

            MyCommands.CheckBoxesWindow = null;
            MyCommands.ErrorListWindow = null;
            MyCommands.ProgressBarWindow = null;
            BackupHelper.IsBackupCreationEnabled = true;
        }

        public static void NoErrorsFoundMsg()
        {
            // Dispatched so the message box shows on the window's thread; the after-check command
            // is queued and the window closed only after the box is dismissed.
            _current.Dispatcher.BeginInvoke(new System.Action(NoErrorsMessageBox));
        }

        private static void NoErrorsMessageBox()
        {
            System.Windows.MessageBox.Show("Ошибок не найдено", "Внимание",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);


            // Clearing the mark right after queuing sends the after-check command only once per
            // pre-document check.
            if (GlobalVariables.PreDocumentCheckMark)
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute
                    ("(RC-OPS-DOCS-AFTERCHECK) ", true,
                        false, false);
                GlobalVariables.PreDocumentCheckMark = false;
            }

            _current.Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var window = (Window) sender;
            if (e.Key == Key.Escape)
            {
                // Escape finishes a pre-document check the same way as the no-errors path, but
                // without a message.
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
