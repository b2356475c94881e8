/*
 * Builds the window's controls, then binds it to a new AreaSelectionViewModel as its data context.
 */
using System.Windows;
using BRATENIX.ViewModels;

namespace BRATENIX.Views
{
    public partial class AreaSelectionWindow : Window
    {
        public AreaSelectionWindow()
        {
            InitializeComponent();
            DataContext = new AreaSelectionViewModel();
        }
    }
}
