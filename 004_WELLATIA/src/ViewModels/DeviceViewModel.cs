/*
 * Represents one device row that carries per-unit order and alarm currents, a count and a list of
 * accepted voltages, and derives totals from shared reserve and time parameters. Count is checked
 * in two ways: its setter drives a visibility flag for an error marker, and the IDataErrorInfo
 * indexer reports a 1 to 1000 range message to WPF and sets IsValid. Totals are not kept live.
 * UpdateValues must run after Count or either current changes, and its parameterless form reuses
 * the parameters stored by the last call that passed them. Voltage checks are separate and only
 * set IsVoltageValid.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.WPF;
using WELLATIA.Models;

namespace WELLATIA.ViewModels
{
    public class DeviceViewModel:BaseViewModel,IDataErrorInfo
    {
        public DeviceViewModel()
        {
            IsNew = true;
            IsEditable = false;
            IsVoltageValid = true;
            Article = string.Empty;
            AlarmCurrent = 0;
            AlarmCurrentTotal = 0;
            IsBold = false;
            IsExpanded = false;
            Name = string.Empty;
            // Set through the property, so Count validation runs here and NumberErrorVisibility
            // starts out collapsed.
            Count = 1;
            IsCountEditable = true;
            OrderCurrent = 0;
            OrderCurrentTotal = 0;
            ResultCurrent = 0;
            IsVisible = true;
            // An empty list makes Validate(string) reject every voltage. Only a null list accepts
            // any voltage.
            Voltage = new List<string>();
        }

        #region Fields

        private bool _isVisible;
        private bool _isEditable;
        private bool _isVoltageValid;
        private bool _isValid;
        private bool _isExpanded;
        private string _name;
        private double _orderCurrent;
        private double _alarmCurrent;
        private int _count;
        private double _orderCurrentTotal;
        private double _alarmCurrentTotal;
        private double _resultCurrent;
        private Visibility _numberErrorVisibility;
        private List<string> _voltage;
        /// <summary>
        /// Null until UpdateValues(UserParamsResult) runs. The parameterless UpdateValues reads it
        /// without a null check.
        /// </summary>
        private UserParamsResult _result;
        private bool _isCountEditable;

        #endregion

        #region Properties

        /// <summary>
        /// These three are set without OnPropertyChanged, so a bound view does not see changes made
        /// after it first reads them.
        /// </summary>
        public string Article { get; set; }
        public bool IsBold { get; set; }
        public bool IsNew { get; set; }
        public bool IsCountEditable
        {
            get { return _isCountEditable; }
            set
            {
                _isCountEditable = value;
                OnPropertyChanged(()=>IsCountEditable);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(()=>IsVisible);
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                OnPropertyChanged(() => IsEditable);
            }
        }

        public bool IsVoltageValid
        {
            get
            {
                return _isVoltageValid;
            }
            set
            {
                _isVoltageValid = value;
                OnPropertyChanged(()=>IsVoltageValid);
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                _isValid = value;
                OnPropertyChanged(() => IsValid);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged(()=>IsExpanded);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value; 
                OnPropertyChanged(()=>Name);

            }
        }

        public double OrderCurrent
        {
            get
            { 
                return _orderCurrent;
            }
            set
            {
                _orderCurrent = value; 
                OnPropertyChanged(()=>OrderCurrent);

            }
        }

        public double AlarmCurrent
        {
            get
            {
                return _alarmCurrent;
            }
            set
            {
                _alarmCurrent = value;
                OnPropertyChanged(()=>AlarmCurrent);
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                // Validate runs before the Count notification, so the error marker is already
                // current when the view reacts. The totals are not recomputed here.
                Validate();
                OnPropertyChanged(()=>Count);
            }
        }

        public double OrderCurrentTotal
        {
            get
            {
                return _orderCurrentTotal;
            }
            set
            {
                _orderCurrentTotal = value; 
                OnPropertyChanged(()=>OrderCurrentTotal);

            }
        }

        public double AlarmCurrentTotal
        {
            get
            {
                return _alarmCurrentTotal;
            }
            set
            {
                _alarmCurrentTotal = value;
                OnPropertyChanged(()=>AlarmCurrentTotal);
            }
        }

        public double ResultCurrent
        {
            get
            {
                return _resultCurrent;
            }
            set
            {
                _resultCurrent = value;
                OnPropertyChanged(()=>ResultCurrent);
            }
        }

        public Visibility NumberErrorVisibility
        {
            get { return _numberErrorVisibility; }
            set
            {
                _numberErrorVisibility = value;
                OnPropertyChanged(()=>NumberErrorVisibility);
            }
        }

        public List<string> Voltage
        {
            get
            {
                return _voltage;
            }
            set
            {
                _voltage = value;
                OnPropertyChanged(()=>Voltage);
            }
        }
        #endregion

        #region Methods

        public void Validate()
        {
            // Only the lower bound is checked here. A count above 1000 hides the marker and is
            // flagged only through the indexer.
            NumberErrorVisibility = Count < 1 ? Visibility.Visible : Visibility.Collapsed;
        }
        public void Validate(string iveprVoltage)
        {
            // A null Voltage means no restriction. Otherwise the given voltage must equal a list
            // entry exactly, as List.Contains compares.
            IsVoltageValid = Voltage == null || Voltage.Contains(iveprVoltage);
        }
        #endregion

        #region IDataErrorInfo Implementation

        /// <summary>
        /// Read by WPF bindings per column; only Count is checked, and IsValid follows the Count
        /// range whichever column is read.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                IsValid = Count >= 1 && Count <= 1000;
                string result = string.Empty;
                // An empty string tells WPF that the column has no error.
                if (columnName != "Count") return result;
                if (Count > 1000 || Count < 1)
                {
                    IsValid = false;
                    result = "Количество устройств должно находиться в пределах от 1 до 1000";
                }
                else
                {
                    IsValid = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Has no setter or initializer, so it always returns null and no whole-object error is
        /// reported.
        /// </summary>
        public string Error { get; }
        #endregion

        #region External

        public void UpdateValues(UserParamsResult result)
        {
            // Stored so that later parameterless calls reuse the same reserves and times.
            _result = result;
            UpdateValues();
        }

        public void UpdateValues()
        {
            // Each current is raised by CurrentReserve and weighted by its time, then the two are
            // summed, multiplied by Count and raised by TimeReserve. Take Count 2, OrderCurrent
            // 0.1, AlarmCurrent 0.5, CurrentReserve 0.2, OrderTime 24, AlarmTime 1 and TimeReserve
            // 0.25: the result is (0.1 x 1.2 x 24 + 0.5 x 1.2 x 1) x 2 x 1.25 = 3.48 x 2.5 = 8.7.
            ResultCurrent = Count * (OrderCurrent * (1 + _result.CurrentReserve) * _result.OrderTime + AlarmCurrent * (1 + _result.CurrentReserve) * _result.AlarmTime) * (1 + _result.TimeReserve);
            // With the same numbers this gives 2 x 0.5 x 1.2 = 1.2, and the order total below
            // gives 2 x 0.1 x 1.2 = 0.24. TimeReserve is not applied to either total.
            AlarmCurrentTotal = Count * AlarmCurrent * (1 + _result.CurrentReserve);
            OrderCurrentTotal = Count * OrderCurrent * (1 + _result.CurrentReserve);
        }
        #endregion
    }
}
