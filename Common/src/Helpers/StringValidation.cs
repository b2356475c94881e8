using System.Globalization;

namespace Common.Helpers
{
    /// <summary> Приведение введённых строк к числам для записи в настройки </summary>
    public static class StringValidation
    {
        /// <summary> Вещественное число с точкой (запятая допускается при вводе); "0", если строка не число </summary>
        public static string ValidateDouble(this string value)
        {
            return double.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
                ? result.ToString(CultureInfo.InvariantCulture)
                : "0";
        }

        /// <summary> Целое число; "0", если строка не целое число </summary>
        public static string ValidateInt(this string value)
        {
            return int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)
                ? result.ToString(CultureInfo.InvariantCulture)
                : "0";
        }
    }
}
