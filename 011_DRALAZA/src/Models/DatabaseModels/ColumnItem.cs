/*
 * Extends the equipment model with a list of power values read from the element's powerValues
 * attribute and sorted numerically, plus the chosen power kept in saved records. SetCondition
 * offers the list through the shared ViewConditionModel and picks a default, and SetVisibility
 * shows the power selector only when the list is not empty. WriteInsertFile writes the selected
 * power into both the position line and the property line of the temporary insert file. Validate
 * adds nothing to the base checks.
 */
namespace DRALAZA.Models.DatabaseModels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ModulesLibrary;
    using ModulesLibrary.Names;
    using ModulesLibrary.Utils;
    using DRALAZA.Misc;
    using DRALAZA.Models.ProjectModels;
    using DRALAZA.ViewModels;

    /// <summary>
    /// Модель колонн, от которых не переносится оборудование
    /// </summary>
    public class ColumnItem : EquipmentItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnItem" /> class.
        /// </summary>
        /// <param name="element">
        /// Переменная для хранения элемента
        /// </param>
        public ColumnItem(XElement element)
            : base(element)
        {
            // Without a powerValues attribute PowerValues stays null; SetCondition and
            // SetVisibility both handle that case.
            var attr = element.Attribute("powerValues");
            if (attr != null)
            {
                // Splitting keeps empty entries, so an empty attribute gives one empty string and
                // "40;;60" gives three items.
                this.PowerValues = attr.Value.Split(new[] { ';' }).ToList();
                // Sorts ascending by numeric value with invariant culture, so "100;40;60" becomes
                // 40, 60, 100. Text that fails to parse counts as 0, and values within 0.001 of
                // each other compare as equal.
                this.PowerValues.Sort((value1, value2) =>
                {
                    double.TryParse(value1, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out var double1);
                    double.TryParse(value2, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out var double2);
                    if (double2 > double1)
                    {
                        return -1;
                    }
                    else
                    {
                        if (Math.Abs(double2 - double1) < 0.001)
                        {
                            return 0;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets коллекция значений мощностей
        /// </summary>
        public List<string> PowerValues { get; set; }

        /// <summary>
        /// Gets or sets значение текущей мощности
        /// </summary>
        public string PowerValue { get; set; }

        /// <inheritdoc/>
        public override void GetPropertiesFromSerializableItem(SerializableItem item)
        {
            // The base copies heights, position numbers, height value and insert time; only the
            // chosen power is added here.
            base.GetPropertiesFromSerializableItem(item);
            this.PowerValue = item.PowerValue;
        }

        /// <inheritdoc/>
        public override bool Validate(ViewConditionModel condition)
        {
            return base.Validate(condition);
        }

        /// <inheritdoc/>
        public override SerializableItem GetSerializableItem()
        {
            // Adds the chosen power to the record built by the base, so
            // GetPropertiesFromSerializableItem can restore it.
            var item = base.GetSerializableItem();
            item.PowerValue = this.PowerValue;
            return item;
        }

        /// <inheritdoc/>
        public override void WriteInsertFile(ViewConditionModel condition)
        {
            // Stays empty if the UGO name starts with none of the prefixes. On a match it becomes
            // the 1-based position of the current ceiling height in that key's list, or "0" if the
            // height is absent. A later matching key overwrites an earlier one.
            var heightValue = string.Empty;
            foreach (var prefixList in GlobalData.CellingHeightDict.Keys)
            {
                if (prefixList.Any(ugoPrefix => this.UgoName.StartsWith(ugoPrefix)))
                {
                    heightValue = (GlobalData.CellingHeightDict[prefixList].IndexOf(condition.CurrentCeilingHeightValue) + 1).ToString();
                }
            }

            var db2Path = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");
            // CreateNew throws if the temporary file already exists.
            using (var sw = new StreamWriter(new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), System.Text.Encoding.Default))
            {
                double cableHeight = 0, mountingHeight = 0;
                // Empty or "*" heights are written as 0. Otherwise a comma decimal is accepted, so
                // "2,5" becomes 2.5, and text that is not a number makes double.Parse throw.
                if (!string.IsNullOrEmpty(this.CableHeight) && this.CableHeight != "*")
                {
                    cableHeight = double.Parse(this.CableHeight.Replace(",", "."), NumberFormatInfo.InvariantInfo);
                }

                if (!string.IsNullOrEmpty(this.MountingHeight) && this.MountingHeight != "*")
                {
                    mountingHeight = double.Parse(this.MountingHeight.Replace(",", "."), NumberFormatInfo.InvariantInfo);
                }

                sw.WriteLine(this.IdCat);
                sw.WriteLine(this.UgoName);
                sw.WriteLine(Methods.GetPositName(this) + "\\" + condition.CurrentPowerValue + "Вт");
                sw.WriteLine(Methods.GetPositName(this));
                sw.WriteLine(this.Type.ToLower());

                // Записываем свойства оборудования
                sw.WriteLine(cableHeight.ToString(NumberFormatInfo.InvariantInfo) + "###" + mountingHeight.ToString(NumberFormatInfo.InvariantInfo) + "###" + this.Article + "###" + Methods.GetPrefix(this) + "###" + db2Path + "###" + this.PositType + "###" + condition.PositionText + "###" + false.ToString() + "###" + condition.CurrentPowerValue + "###" + this.UgoName + "###" + heightValue);
                sw.WriteLine("0");
            }
        }

        /// <inheritdoc/>
        public override void SetCondition(ViewConditionModel condition)
        {
            // The base fills heights, position fields and favorite flags and already computes
            // PositionLastNum; the same computation is repeated below.
            base.SetCondition(condition);
            // Shares the item's list with the condition, or supplies an empty one when the element
            // had no powerValues.
            condition.PowerValues = this.PowerValues ?? new List<string>();
            var posPrefix = Methods.GetPrefix(this);

            condition.PositionLastNum = (Methods.GetNextName(condition.ProjectEquip.Select(x => x.PositName), posPrefix));
            if (!string.IsNullOrEmpty(posPrefix))
            {
                condition.PositionLastNum = condition.PositionLastNum.Replace(posPrefix, string.Empty);
            }

            // The default choice is the first value, the numerically smallest after the
            // constructor's sort. With an empty list, CurrentPowerValue keeps whatever it held.
            if (condition.PowerValues.Count > 0)
            {
                condition.CurrentPowerValue = condition.PowerValues[0];
            }

            // A remembered power overrides the default only for the last inserted item, and only
            // when it is still one of the offered values.
            if (this.IsLastInserted && !string.IsNullOrEmpty(this.PowerValue) && condition.PowerValues.Contains(this.PowerValue))
            {
                condition.CurrentPowerValue = this.PowerValue;
            }
        }

        /// <inheritdoc/>
        public override void SetVisibility(ViewConditionModel condition)
        {
            base.SetVisibility(condition);
            // The power selector is made visible only when there is at least one value.
            if (this.PowerValues != null && this.PowerValues.Count > 0)
            {
                condition.PowerValuesVisibility = System.Windows.Visibility.Visible;
            }
        }

        /// <inheritdoc/>
        public override void GetPropertiesFromCondition(ViewConditionModel condition)
        {
            // Mirrors the base method, which it does not call, and also takes back the condition's
            // power list.
            this.ConsiderFloorsAndSections = condition.ConsiderFloorsAndSections;
            this.RemoveDesignations = condition.RemoveDesignations;
            this.PositText = condition.PositionText;
            this.MountingHeight = condition.MountingHeight;
            this.CableHeight = condition.CableHeight;
            this.PositionFirstNum = condition.PositionFirstNum;
            this.PositionUserNum = condition.PositionUserNum;
            this.PositionLastNum = condition.PositionUserNum;
            this.PowerValues = condition.PowerValues;
        }
    }
}
