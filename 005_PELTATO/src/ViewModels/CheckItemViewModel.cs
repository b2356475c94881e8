/*
 * View model for one selectable check. The copy constructor duplicates all eight properties, which
 * lets a list of checks be cloned. Only IsChecked raises a change notification, so changes to the
 * other properties after binding do not refresh the UI.
 */
using Common.WPF;

namespace PELTATO.ViewModels
{
    public class CheckItemViewModel : BaseViewModel
    {
        public CheckItemViewModel()
        {
        }

        public CheckItemViewModel(CheckItemViewModel model)
        {
            CheckName = model.CheckName;
            IsChecked = model.IsChecked;
            IsEnabled = model.IsEnabled;
            Content = model.Content;
            ToolTip = model.ToolTip;
            IsDwgOpeningNeeded = model.IsDwgOpeningNeeded;
            IsLsLoadingNeeded = model.IsLsLoadingNeeded;
            IsBlocksLoadingNeeded = model.IsBlocksLoadingNeeded;
        }

        public string CheckName { get; set; }

        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The field is assigned before notifying, so bound controls read the new value.
                _isChecked = value;
                OnPropertyChanged(() => IsChecked);
            }
        }

        public bool IsEnabled { get; set; }

        public string ToolTip { get; set; }

        public string Content { get; set; }

        public bool IsDwgOpeningNeeded { get; set; }

        public bool IsLsLoadingNeeded { get; set; }

        public bool IsBlocksLoadingNeeded { get; set; }
    }
}
