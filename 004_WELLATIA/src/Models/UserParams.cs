using System;

namespace WELLATIA.Models
{
    /// <summary>
    /// Параметры расчета резервного питания, заданные пользователем: общие (окна) или линии
    /// питания (Key - ключ линии). Запасы в процентах, время в часах, как введены в поля.
    /// </summary>
    [Serializable]
    public class UserParams
    {
        public string Key { get; set; }
        public string CurrentReserveValue { get; set; } = "0";
        public string TimeReserveValue { get; set; } = "0";
        public bool Formula24Plus1IsChecked { get; set; } = true;
        public bool Formula24Plus3IsChecked { get; set; }
        public bool FormulaUserDefinedIsChecked { get; set; }
        public string UserDefinedOrderTime { get; set; } = "24";
        public string UserDefinedAlarmTime { get; set; } = "1";
        public bool Ivepr12AddrIsSelected { get; set; } = true;
        public bool Ivepr12NoaddrIsSelected { get; set; }
        public bool Ivepr24IsSelected { get; set; }

        /// <summary>
        /// Копирует значения параметров; ключ остается своим.
        /// </summary>
        public void CopyParams(UserParams source)
        {
            CurrentReserveValue = source.CurrentReserveValue;
            TimeReserveValue = source.TimeReserveValue;
            Formula24Plus1IsChecked = source.Formula24Plus1IsChecked;
            Formula24Plus3IsChecked = source.Formula24Plus3IsChecked;
            FormulaUserDefinedIsChecked = source.FormulaUserDefinedIsChecked;
            UserDefinedOrderTime = source.UserDefinedOrderTime;
            UserDefinedAlarmTime = source.UserDefinedAlarmTime;
            Ivepr12AddrIsSelected = source.Ivepr12AddrIsSelected;
            Ivepr12NoaddrIsSelected = source.Ivepr12NoaddrIsSelected;
            Ivepr24IsSelected = source.Ivepr24IsSelected;
        }
    }
}
