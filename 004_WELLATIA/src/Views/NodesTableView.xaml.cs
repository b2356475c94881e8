/*
 * Code-behind whose only handler passes a list item double-click on to the Node that the item
 * shows.
 */
using System.Windows.Controls;
using System.Windows.Input;
using WELLATIA.Models;

namespace WELLATIA.Views
{
    /// <summary>
    /// Логика взаимодействия для NodesTableView.xaml
    /// </summary>
    public partial class NodesTableView : UserControl
    {
        public NodesTableView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The sender must be a ListViewItem or the cast throws. Content that is not a Node is
        /// ignored.
        /// </summary>
        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (((ListViewItem)sender).Content as Node)?.Focuse();
        }
    }
}
