/*
 * Code-behind for the typical-floor window, with the same position handling as the typical-area
 * window and the same FloorLeft/FloorTop and FloorFirstRun settings, forwarding checkbox,
 * selection and text edits to commands on TypicalFloorViewModel.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENDEVEL_FLOOR_MANAGER.wpf.ViewModels;

namespace FENDEVEL_FLOOR_MANAGER.wpf.Views
{

    /// <summary>
    /// Логика взаимодействия для TypicalFloorView.xaml
    /// </summary>
    public partial class TypicalFloorView
    {
        public TypicalFloorView()
        {
            InitializeComponent();

            var topLeftPnt = new System.Drawing.Point(
                    (int)Properties.User.Default.FloorLeft,
                    (int)Properties.User.Default.FloorTop);

            // Whichever window is built first while FloorFirstRun is set gets centred and clears
            // the flag, so a window opened later in the same session uses the saved point if it
            // lies on a screen.
            if (Properties.User.Default.FloorFirstRun || System.Windows.Forms.Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)) == false)
            {
                CenterWindowOnScreen();
            }
            else
            {
                Left = Properties.User.Default.FloorLeft;
                Top = Properties.User.Default.FloorTop;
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

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Saving here also writes FloorFirstRun as false, so later sessions restore the position
        /// instead of centring.
        /// </summary>
        private void TypicalFloorView_OnClosed(object sender, System.EventArgs e)
        {
            Properties.User.Default.FloorTop = Top;
            Properties.User.Default.FloorLeft = Left;
            Properties.User.Default.Save();
        }

        private void FloorNumber_CheckedChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as TypicalFloorViewModel)?.FloorNumberCheckedChangedCommand.Execute();
        }
        
        /// <summary>
        /// Taking plain EventArgs lets this handler be attached to events with other argument
        /// types.
        /// </summary>
        private void TypicalAreaNamesSelectionChanged(object sender, System.EventArgs e)
        {
            (DataContext as TypicalFloorViewModel)?.TypicalAreaNamesSelectionChangedCommand.Execute();
        }

        /// <summary>
        /// TextChanged fires on every edit, so the name is validated on each keystroke rather than
        /// once when editing ends.
        /// </summary>
        private void TypicalAreaNameChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as TypicalFloorViewModel)?.ValidateTypicalAreaNameCommand.Execute();
        }

        private void BuildingNamesSelectionChanged(object sender, System.EventArgs e)
        {
            (DataContext as TypicalFloorViewModel)?.BuildingNamesSelectionChangedCommand.Execute();
        }

        private void BuildingNameChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as TypicalFloorViewModel)?.ValidateBuildingNameCommand.Execute();
        }
    }
}
