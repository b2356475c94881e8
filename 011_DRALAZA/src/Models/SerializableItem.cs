/*
 * Holds the parameters of one inserted element as plain public read-write properties with no logic
 * of its own, so it can be written out and read back from the stored list.
 */
using System;
using Common.WPF;

namespace DRALAZA.Models
{
    /// <summary>
    /// Параметры вставленного элемента, которые хранятся в списке последних вставленных (ugo_user_data.xml).
    /// </summary>
    public class SerializableItem
    {
        public DateTime InsertTime { get; set; }
        public string Article { get; set; }
        public string MountingHeight { get; set; }
        public string CableHeight { get; set; }
        public string PositionFirstNum { get; set; }
        public string PositionUserNum { get; set; }
        public string HeightValue { get; set; }
        public string PowerValue { get; set; }
        /// <summary>
        /// The only collection member: it keeps a whole list of strings, while every other member
        /// except InsertTime is a single string.
        /// </summary>
        public ObservableCollectionAdv<string> FittingsComboBox { get; set; }
        public string FittingsLowerText { get; set; }
        public string UpperNote { get; set; }
        public string LowerNote { get; set; }
        public string Tilt { get; set; }
        public string Turn { get; set; }
        public string Heeling { get; set; }
        public string Focus { get; set; }
        public string Resolution { get; set; }
        public string Recognition { get; set; }
    }
}
