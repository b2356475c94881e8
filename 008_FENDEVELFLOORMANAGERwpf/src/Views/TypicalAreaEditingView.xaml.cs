/*
 * Code-behind for the typical-area editing window: it restores the position saved in user
 * settings, saves it again on close, lets the window be dragged with the left button, and passes
 * the brand chosen in a riser grid or combo box to a view-model command.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using FENDEVEL_FLOOR_MANAGER.wpf.ViewModels;

namespace FENDEVEL_FLOOR_MANAGER.wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для TypicalAreaEditingView.xaml
    /// </summary>
    public partial class TypicalAreaEditingView
    {
        public TypicalAreaEditingView()
        {
            InitializeComponent();

            var topLeftPnt = new System.Drawing.Point(
                    (int)Properties.User.Default.EditingLeft,
                    (int)Properties.User.Default.EditingTop);

            // The saved point is used only when it is not the first run and lies inside some
            // screen's working area; a Left of 2500 saved on a second monitor that is now
            // disconnected falls outside every screen, so the window is centred instead.
            // FloorFirstRun is shared with TypicalAreaView and TypicalFloorView and is cleared
            // below.
            if (Properties.User.Default.FloorFirstRun || System.Windows.Forms.Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)) == false)
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = Properties.User.Default.EditingLeft;
                Top = Properties.User.Default.EditingTop;
            }

            Properties.User.Default.FloorFirstRun = false;
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            var screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            Left = (screenWidth / 2) - (Width / 2);
            Top = (screenHeight / 2) - (Height / 2);
        }

        private void TypicalAreaEditing_OnClosed(object sender, EventArgs e)
        {
            Properties.User.Default.EditingTop = Top;
            Properties.User.Default.EditingLeft = Left;
            Properties.User.Default.Save();
        }

        /// <summary>
        /// Sender is either a DataGrid, whose selected RiserViewModel supplies RiserBrand, or a
        /// ComboBox, whose selected item's text is sent; the ?. casts make the branch for the other
        /// type do nothing.
        /// </summary>
        private void RiserImageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (((sender as DataGrid)?.SelectedItem) as RiserViewModel)?.Let(x =>
            {
                (DataContext as TypicalAreaEditingViewModel)?.RiserImageSelectionChangedCommand.Execute(x.RiserBrand);
            });

            (sender as ComboBox)?.Let(x =>
            {
                if (x.SelectedItem != null)
                    (DataContext as TypicalAreaEditingViewModel)?.RiserImageSelectionChangedCommand.Execute(x.SelectedItem.ToString());
            });
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }
    }
}
