using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DALVORIX.Models;

namespace DALVORIX.Views
{
    /// <summary>
    /// Логика взаимодействия для LsTableView.xaml
    /// </summary>
    public partial class LsTableView
    {
        public LsTableView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Обработка двойного щелчка по строке таблицы для выделения (снятия) фидера
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            // Content is the row's data item. Rows that are not BaseTabItem ignore the
            // double-click.
            if (((ListViewItem)sender).Content is BaseTabItem item)
            {
                item.IsChecked = !item.IsChecked;
            }
        }

        private void TBoxAddressReserve_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a character outside digits, dash, comma or space is
            // rejected as a whole.
            var regex = new Regex(@"[^\d|\-|,| ]");
            if (regex.IsMatch(e.Text))
                e.Handled = true;
        }
    }
}
