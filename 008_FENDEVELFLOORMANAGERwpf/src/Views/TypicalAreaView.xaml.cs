/*
 * Code-behind for the typical-area window: it places the window from the FloorLeft/FloorTop
 * settings, saves its position back when closed, and forwards checkbox and selection events to
 * commands on TypicalAreaViewModel. These position keys are the same ones TypicalFloorView uses,
 * so whichever of the two windows closed last decides where both reopen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENDEVEL_FLOOR_MANAGER.wpf.ViewModels;

namespace FENDEVEL_FLOOR_MANAGER.wpf.Views
{

    /// <summary>
    /// Логика взаимодействия для TypicalAreaView.xaml
    /// </summary>
    public partial class TypicalAreaView
    {
        public TypicalAreaView()
        {
            InitializeComponent();

            var topLeftPnt = new System.Drawing.Point(
                    (int)Properties.User.Default.FloorLeft,
                    (int)Properties.User.Default.FloorTop);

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
            // Centres on the primary screen only; for a 1920×1080 screen and a 600×400 window,
            // Left = 960 − 300 = 660 and Top = 540 − 200 = 340.
            Left = (screenWidth / 2) - (Width / 2);
            Top = (screenHeight / 2) - (Height / 2);
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so presses of other buttons are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private void TypicalAreaView_OnClosed(object sender, EventArgs e)
        {
            Properties.User.Default.FloorTop = Top;
            Properties.User.Default.FloorLeft = Left;
            // Save persists the new position together with the FloorFirstRun value cleared in the
            // constructor.
            Properties.User.Default.Save();
        }

        /// <summary>
        /// Each handler below casts DataContext with ?., so events raised before a
        /// TypicalAreaViewModel is assigned are ignored.
        /// </summary>
        private void SelectAllChecked(object sender, RoutedEventArgs e)
        {
            (DataContext as TypicalAreaViewModel)?.SelectedAllCheckedCommand.Execute();
        }

        private void SelectAllUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as TypicalAreaViewModel)?.SelectedAllUncheckedCommand.Execute();
        }

        private void BuildingNamesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as TypicalAreaViewModel)?.BuildingNamesSelectionChangedCommand.Execute();
        }

        private void FloorNumbersSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as TypicalAreaViewModel)?.FloorNumbersSelectionChangedCommand.Execute();
        }

        /// <summary>
        /// Checking or unchecking a floor item runs the same command as changing the selection, so
        /// both kinds of change refresh through one path.
        /// </summary>
        private void FloorNumbersItemCheckedChange(object sender, RoutedEventArgs e)
        {
            (DataContext as TypicalAreaViewModel)?.FloorNumbersSelectionChangedCommand.Execute();
        }

        private void TypicalAreaNamesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as TypicalAreaViewModel)?.TypicalAreaNamesSelectionChangedCommand.Execute();
        }
    }
}
