/*
 * Dialog window that creates a new StartCablingGroupCabViewModel as its DataContext after loading
 * its XAML.
 */
using System.Windows;
using CYDATRO.ViewModels;

namespace CYDATRO.Views
{
    public partial class StartCablingGroupCabView : Window
    {
        public StartCablingGroupCabView()
        {
            InitializeComponent();
            DataContext = new StartCablingGroupCabViewModel();
        }
    }
}
