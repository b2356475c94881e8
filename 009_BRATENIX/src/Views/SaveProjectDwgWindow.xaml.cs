/*
 * Loads the window's markup, then binds it to a new SaveProjectDwgViewModel.
 */
using System.Windows;
using BRATENIX.ViewModels;

namespace BRATENIX.Views
{
    public partial class SaveProjectDwgWindow : Window
    {
        public SaveProjectDwgWindow()
        {
            InitializeComponent();
            DataContext = new SaveProjectDwgViewModel();
        }
    }
}
