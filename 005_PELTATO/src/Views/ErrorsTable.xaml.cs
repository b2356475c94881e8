/*
 * Code-behind for the modeless results window listing TypError items. It restores the same shared
 * saved position as the other check windows and keeps GridView columns from being dragged narrower
 * than 20 pixels. A row's item is passed to ErrorsTableViewModel.DoubleClickHighlight. Static
 * callers can minimize the window or switch it between a resizable 600x450 layout and a fixed
 * 400x80 one. Escape asks for confirmation before closing, ReturnToCheckBoxes queues ShowList and
 * closes, and closing resets the shared window fields in MyCommands and re-enables backup
 * creation.
 */
using System;
using Point = System.Drawing.Point;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using PELTATO.Models;
using PELTATO.Properties;
using PELTATO.ViewModels;
using ModulesLibrary.utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PELTATO.Views
{
    /// <summary>
    /// Логика взаимодействия для ErrorsTable.xaml
    /// </summary>
    public partial class ErrorsTable
    {
        /// <summary>
        /// Most recently constructed instance, used by the static Minimize and MinWindow and by
        /// ReturnToCheckBoxes.
        /// </summary>
        private static ErrorsTable _current;
        /// <summary>
        /// Becomes true once this window has closed. ShowErrorsList creates a new instance rather
        /// than reopening a closed one.
        /// </summary>
        public bool IsClosed { get; set; }
        public ErrorsTable()
        {
            _current = this;
            
            InitializeComponent();

            var topLeftPnt = new Point((int) User.Default.Left, (int) User.Default.Top);

            // Same placement rule as the other check windows: center on first run or when the
            // saved corner is in no screen's working area.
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

            User.Default.FirstRun = false;
            // Registered with handledEventsToo set to true, so drag deltas that the column headers
            // already marked handled still reach the width clamp.
            ErrorsListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);

            Closed += (o, args) => IsClosed = true;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e.OriginalSource is Thumb) // if this is a column thumb (not the left/right gripper on the Column Header itself)
            {
                // The thumb's templated parent is the header whose column is being resized; a
                // thumb with any other parent yields null and is skipped. Example: dragging a
                // column down to 12 pixels sets its Width back to 20.
                GridViewColumnHeader header = (e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader;
                if (null != header && header.Column.ActualWidth < 20) // stop when it gets too small
                    header.Column.Width = 20;
            }
        }

        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            // Rows whose content is not a TypError are ignored.
            var item = ((ListViewItem) sender).Content as TypError;

            if (item != null)
                ErrorsTableViewModel.DoubleClickHighlight(item);
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        public static void Minimize()
        {
            _current.WindowState = WindowState.Minimized;
        }

        private void CenterWindowOnScreen()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            // Centers on the primary screen: a 600x450 window on a 1920x1080 screen gets Left 660
            // and Top 315.
            Left = (screenWidth - Width) / 2;
            Top = (screenHeight - Height) / 2;
        }

        /// <summary>
        /// When true, restores the resizable 600x450 layout with a 5000 upper bound. When false,
        /// locks the window to 400x80 by making the minimum and maximum sizes equal.
        /// </summary>
        public static void MinWindow(bool state)
        {
            if (state)
            {
                _current.Height = 450;
                _current.Width = 600;

                _current.MinHeight = 450;
                _current.MinWidth = 600;
                _current.MaxHeight = 5000;
                _current.MaxWidth = 5000;
            }
            else
            {
                _current.Height = 80;
                _current.Width = 400;

                _current.MaxHeight = 80;
                _current.MaxWidth = 400;
                _current.MinHeight = 80;
                _current.MinWidth = 400;
            }

            _current.UpdateLayout();

            // Passing through Minimized to Normal leaves the window in the normal state at its new
            // size, even if it was minimized or maximized before.
            _current.WindowState = WindowState.Minimized;
            _current.WindowState = WindowState.Normal;
        }
        private void MainWindowView_OnClosed(object sender, System.EventArgs e)
        {
            ((Window) sender).Close();

            // Position is saved to the same settings the other check windows read, so the next one
            // opens here.
            User.Default.Top = Top;
            User.Default.Left = Left;
            User.Default.Save();

            // All three shared fields are cleared, not just this window's, so every launcher in
            // MyCommands creates its window anew.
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
                // Escape needs a Yes here, whereas the other check windows close at once.
                MessageBoxResult result =
                    System.Windows.MessageBox.Show("Вы действительной хотите закрыть окно с результатами проверки?",
                        "Внимание",
                        MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    if (GlobalVariables.PreDocumentCheckMark)
                    {
                        // Unlike the other windows, this queued after-check command is echoed on
                        // the command line.
                        Application.DocumentManager.MdiActiveDocument.SendStringToExecute
                            ("(RC-OPS-DOCS-AFTERCHECK) ", true,
                                false, true);
                        GlobalVariables.PreDocumentCheckMark = false;
                    }

                    window.Close();
                }
            }
        }

        private void ReturnToCheckBoxes(object sender, RoutedEventArgs e)
        {
            // Queues ShowList to reopen the check-selection window, then closes this one, whose
            // close handler clears the MyCommands fields.
            _current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("(ShowList) ", true,
                    false, true);
                _current.Close();
            }));
        }
    }
}
