/*
 * Holds a progress bar's value, maximum and visibility for binding, raising a change notification
 * on each set.
 */
using Common.WPF;

namespace Common.Helpers
{
    /// <summary> Индикатор выполнения окна: текущее значение, максимум и видимость </summary>
    public class ProgressBar : BaseViewModel
    {
        private int _value;
        private int _maximum;
        private bool _isVisible;

        /// <summary>
        /// Defaults to a maximum of 100 and a hidden bar.
        /// </summary>
        public ProgressBar() : this(100)
        {
        }

        public ProgressBar(int maximum) : this(maximum, false)
        {
        }

        /// <summary>
        /// Fields are set directly, so construction raises no change notifications.
        /// </summary>
        public ProgressBar(int maximum, bool isVisible)
        {
            _maximum = maximum;
            _isVisible = isVisible;
        }

        public int Value
        {
            get { return _value; }
            set
            {
                // Stored without being clamped to the range 0 to Maximum.
                _value = value;
                OnPropertyChanged(() => Value);
            }
        }

        public int Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                OnPropertyChanged(() => Maximum);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(() => IsVisible);
            }
        }
    }
}
