/*
 * One project drawing shown as a row in the list of drawings to check. Every set of IsChecked
 * raises a change notification, so a bound check box follows changes made in code.
 */
using Common.WPF;

namespace PELTATO.ViewModels
{
    /// <summary>
    /// Чертеж проекта в списке выбора чертежей для проверки.
    /// </summary>
    public class DwgItemViewModel : BaseViewModel
    {
        private bool _isChecked;

        public string DwgId { get; set; }

        public string DwgPath { get; set; }

        public string Name { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged(() => IsChecked);
            }
        }
    }
}
