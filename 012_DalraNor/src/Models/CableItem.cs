using System;

namespace DalraNor.Models
{
    /// <summary>
    /// One row of the cable journal. Length is a number in metres; every other column is kept as
    /// text.
    /// </summary>
    public class CableItem
    {
        /// <summary>
        /// Маркировка кабеля
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Кабельная трасса - Начало
        /// </summary>
        public string CableStart { get; set; }
        /// <summary>
        /// Кабельная трасса - Конец
        /// </summary>
        public string CableEnd { get; set; }
        /// <summary>
        /// Тип линии связи
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Марка кабеля
        /// </summary>
        public string CableName { get; set; }
        /// <summary>
        /// Количество кабелей и число жил, сечение
        /// </summary>
        public string NumCable { get; set; }
        /// <summary>
        /// Длина, м
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Примечание
        /// </summary>
        public string Note { get; set; }
    }
}
