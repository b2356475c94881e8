using System.Windows.Media;
using Common.WPF;

namespace BRATENIX.Model
{
    /// <summary>
    /// Строка списка с флажком (чертеж или область) в окнах выбора
    /// </summary>
    public class CheckedItem : BaseViewModel
    {
        private bool _isChecked;

        public string Name { get; set; }

        public ImageSource Image { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged(); }
        }
    }
}
