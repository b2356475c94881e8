/*
 * Creates the controls, then sets a new BuildingSelectionViewModel as data context for the
 * bindings.
 */
using System.Windows;
using BRATENIX.ViewModels;

namespace BRATENIX.Views
{
    public partial class BuildingSelectionWindow : Window
    {
        public BuildingSelectionWindow()
        {
            InitializeComponent();
            DataContext = new BuildingSelectionViewModel();
        }
    }
}
