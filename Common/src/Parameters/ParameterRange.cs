using System.Collections.Generic;
using System.Linq;

namespace Common.Parameters
{
    /// <summary> Строковый параметр - диапазон адресов, например "1-20, 50, 100-120" </summary>
    public class ParameterRange : ParameterString
    {
        // Адреса устройств ЛС
        private const int MinAddress = 1;
        private const int MaxAddress = 250;

        public ParameterRange(string name, string value) : base(name, value)
        {
        }

        /// <summary>
        /// Значение записано в формате диапазона (числа и пары "a-b" через запятую, пробелы не важны)
        /// и все адреса в пределах 1-250. hasErrAddress - формат верен, но есть адреса вне этих пределов.
        /// </summary>
        public bool IsFormatRange(out bool hasErrAddress)
        {
            hasErrAddress = false;
            var addresses = new List<int>();
            foreach (var part in Value.Replace(" ", "").Split(','))
            {
                var bounds = part.Split('-');
                if (bounds.Length > 2)
                    return false;

                foreach (var bound in bounds)
                {
                    if (!int.TryParse(bound, out var address))
                        return false;
                    addresses.Add(address);
                }
            }

            hasErrAddress = addresses.Any(x => x < MinAddress || x > MaxAddress);
            return !hasErrAddress;
        }
    }
}
