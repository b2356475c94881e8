/*
 * Creates the window's controls, then makes a new StructSchemeCreateViewModel the source of its
 * bindings.
 */
using System.Windows;
using BRATENIX.ViewModels;

namespace BRATENIX.Views
{
    public partial class StructSchemeCreateWindow : Window
    {
        public StructSchemeCreateWindow()
        {
            InitializeComponent();
            DataContext = new StructSchemeCreateViewModel();
        }
    }
}
