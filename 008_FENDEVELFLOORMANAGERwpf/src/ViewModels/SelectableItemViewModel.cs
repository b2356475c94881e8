/*
 * Holds a text number and a checked flag for one selectable entry. Each setter stores the value
 * and raises a change notification through the base class, even when the value is unchanged.
 */
using Common.WPF;

namespace FENDEVEL_FLOOR_MANAGER.wpf.ViewModels
{
    public class SelectableItemViewModel : BaseViewModel
    {
        private string _number;
        private bool _isChecked;

        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged(() => Number);
            }
        }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(() => IsChecked);
            }
        }
    }
}
