using WELLATIA.Helpers;

namespace WELLATIA.Models
{
    /// <summary>
    /// Параметры расчета в числах: запасы долями (20 % - 0.2), время дежурного режима и режима
    /// тревоги в часах по выбранной формуле (24 + 1, 24 + 3 или заданное пользователем).
    /// </summary>
    public class UserParamsResult
    {
        public double CurrentReserve { get; set; }
        public double TimeReserve { get; set; }
        public double OrderTime { get; set; }
        public double AlarmTime { get; set; }

        /// <summary>
        /// Значение, которое не читается как число, считается нулем.
        /// </summary>
        public void GetDataFromUserParams(UserParams userParams)
        {
            IveprHelper.ParseDouble(userParams.CurrentReserveValue, out var currentReserve);
            IveprHelper.ParseDouble(userParams.TimeReserveValue, out var timeReserve);
            CurrentReserve = currentReserve / 100;
            TimeReserve = timeReserve / 100;

            if (userParams.FormulaUserDefinedIsChecked)
            {
                IveprHelper.ParseDouble(userParams.UserDefinedOrderTime, out var orderTime);
                IveprHelper.ParseDouble(userParams.UserDefinedAlarmTime, out var alarmTime);
                OrderTime = orderTime;
                AlarmTime = alarmTime;
            }
            else
            {
                OrderTime = 24;
                AlarmTime = userParams.Formula24Plus3IsChecked ? 3 : 1;
            }
        }
    }
}
