/*
 * Models an equipment entry built from an XML element, taking position text and the mounting and
 * cable heights from the matching UGO settings entry. SetCondition and SetVisibility push the
 * item's values and the needed controls into the shared ViewConditionModel.
 * GetPropertiesFromCondition reads the edited values back, and Validate marks errors there and
 * enables or disables insertion. WriteInsertFile writes the item as a seven-line temporary file,
 * with a shorter layout for terminal equipment. GetSerializableItem and
 * GetPropertiesFromSerializableItem save and restore heights, position numbers, height value and
 * insert time.
 */
namespace DRALAZA.Models.DatabaseModels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;
    using ModulesLibrary;
    using ModulesLibrary.Names;
    using ModulesLibrary.utils;
    using ModulesLibrary.Utils;
    using DRALAZA.Misc;
    using DRALAZA.ViewModels;
    using DRALAZA.Views;

    /// <summary>
    /// Класс элементов на основе которых строятся вставляемые элементы основного и вспомогательного оборудования
    /// </summary>
    public class EquipmentItem : BaseEquipmentItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentItem" /> class.
        /// </summary>
        /// <param name="element">
        /// Переменная для хранения элемента
        /// </param>
        public EquipmentItem(XElement element)
            : base(element)
        {
            // Underscores and hyphens are treated as the same character when matching the UGO
            // name. With no match the three values stay null, and SingleOrDefault throws if more
            // than one settings entry matches.
            var ugoSettings = BaseEquipmentItem.UgoSettingsList.SingleOrDefault(o => o.UgoName.Replace("_", "-") == this.UgoName.Replace("_", "-"));
            this.PositText = ugoSettings?.PositText;
            this.MountingHeight = ugoSettings?.InstallHeight;
            this.CableHeight = ugoSettings?.CableHeight;
        }

        /// <summary>
        /// Gets or sets значение высоты установки оборудования
        /// </summary>
        public string MountingHeight { get; set; }

        /// <summary>
        /// Gets or sets значение высоты подвода кабеля
        /// </summary>
        public string CableHeight { get; set; }

        /// <summary>
        /// Gets or sets первая часть числовой части позиционного обозначения, нужна для "СП-16"
        /// </summary>
        public string PositionFirstNum { get; set; }

        /// <summary>
        /// Gets or sets полный позиционный номер, для типа позиционного обозначения "СП-16"
        /// </summary>
        public string PositionUserNum { get; set; }

        /// <summary>
        /// Gets or sets числовая часть позиционного обозначения выбранного оборудования
        /// </summary>
        public string PositionLastNum { get; set; }

        /// <summary>
        /// Заполняем свойства элемента на основе элемента базы данных
        /// </summary>
        /// <param name="item">
        /// Переменная для хранения элемента базы данных
        /// </param>
        public override void GetPropertiesFromSerializableItem(SerializableItem item)
        {
            // Does not call the base. Restores every stored field that GetSerializableItem writes
            // except Article.
            this.MountingHeight = item.MountingHeight;
            this.CableHeight = item.CableHeight;
            this.PositionFirstNum = item.PositionFirstNum;
            this.PositionUserNum = item.PositionUserNum;
            this.HeightValue = item.HeightValue;
            this.InsertTime = item.InsertTime;
        }

        /// <summary>
        /// Метод валидации выбранных данных на корректность
        /// </summary>
        /// <param name="condition">
        /// Входная переменная, для хранения условия
        /// </param>
        /// <returns>
        /// Результат, возвращаем true, если ошибок не обнаружено и false в противном случае
        /// </returns>
        public override bool Validate(ViewConditionModel condition)
        {
            // All error markers and the insert button are reset first, so errors from a previous
            // check do not linger once the input is valid.
            condition.CableHeightErrorVisibility = Visibility.Hidden;
            condition.CableHeightToolTip = null;

            condition.MountingHeightErrorVisibility = Visibility.Hidden;
            condition.MountingHeightToolTip = null;

            condition.PositTextErrorVisibility = Visibility.Hidden;
            condition.PositTextToolTip = null;

            condition.InsertButtonEnabled = true;
            var result = true;

            // Nothing is checked unless the fittings or equipment panel is visible. SetVisibility
            // hides both for PositionTypes.NONE, so after it such items pass.
            if (condition.FittingsVisibility == Visibility.Visible || condition.EquipmentVisibility == Visibility.Visible)
            {
                // Heights are checked only for items with ports, matching SetVisibility, which
                // hides the height controls when PortsCount is "0".
                if (this.PortsCount != "0")
                {
                    // A comma decimal is accepted and cable height must lie in 0 to 100, so "2,5"
                    // passes while "-1" or "abc" fails. Each check runs even if an earlier one
                    // failed, so several errors can show at once.
                    if (!double.TryParse(this.CableHeight.Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out var value) || value < 0 || value > 100.0)
                    {
                        condition.CableHeightErrorVisibility = Visibility.Visible;
                        condition.CableHeightToolTip = "Неверно задана высота прокладки кабеля! \n Диапазон допустимых значений от 0 до 100 м";
                        condition.InsertButtonEnabled = false;
                        result = false;
                    }

                    // Mounting height has a lower bound of 1, so "0,5" fails here though it would
                    // pass as a cable height.
                    if (!double.TryParse(this.MountingHeight.Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out value) || value < 1 || value > 100.0)
                    {
                        condition.MountingHeightErrorVisibility = Visibility.Visible;
                        condition.MountingHeightToolTip = "Неверно задана высота установки оборудования! \n Диапазон допустимых значений от 1 до 100 м";
                        condition.InsertButtonEnabled = false;
                        result = false;
                    }
                }

                // Position checks apply only to position types other than NONE and ADDRESS, and
                // only once the equipment database file exists.
                if (this.PositType != PositionTypes.NONE && this.PositType != PositionTypes.ADDRESS && File.Exists(GlobalNames.EquipDbFilePath))
                {
                    // Rejects a position name that the helper finds among the positName attributes
                    // under EquipmentList in the database file.
                    if (GenXmlHelper.SearchAttrInfoListTagBySubstring(GlobalNames.EquipDbFilePath, "EquipmentList", new List<string>() { "positName" }, Methods.GetPositName(this), true).Any())
                    {
                        condition.PositTextErrorVisibility = Visibility.Visible;
                        condition.PositTextToolTip = "Оборудование с таким позиционным обозначением уже вставлено";
                        condition.InsertButtonEnabled = false;
                        result = false;
                    }

                    // Both position errors share one tooltip, so when both fail this message
                    // replaces the duplicate-name one.
                    if (string.IsNullOrEmpty(condition.PositionLastNum) || condition.PositionLastNum == "0")
                    {
                        condition.PositTextErrorVisibility = Visibility.Visible;
                        condition.PositTextToolTip = "Неверно задано позиционное обозначение оборудования";
                        condition.InsertButtonEnabled = false;
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Создаем файл для вставки
        /// </summary>
        /// <param name="condition">
        /// Объект имеющий текущее состояние программы
        /// </param>
        public override void WriteInsertFile(ViewConditionModel condition)
        {
            // Backslashes are doubled in the library path written to the file. CreateNew throws if
            // the temporary file already exists, so the previous one has to be gone first.
            var db2Path = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");
            using (var sw = new StreamWriter(new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), System.Text.Encoding.Default))
            {
                var posName = Methods.GetPositName(this);
                if (this.Type.ToLower() == ItemTypes.TermEquipment)
                {
                    sw.WriteLine(this.IdCat);
                    sw.WriteLine(this.UgoName);
                    sw.WriteLine(posName);
                    sw.WriteLine("0");
                    sw.WriteLine(this.Type.ToLower());
                    sw.WriteLine(this.Article + "###" + db2Path);
                    sw.WriteLine("0");
                }
                else
                {
                    // Empty unless the UGO name starts with a prefix from a key of
                    // CellingHeightDict. Then it is the 1-based index of the current ceiling
                    // height in that key's list: the second entry gives "2", a missing height
                    // gives "0", and the last matching key wins.
                    var heightValue = string.Empty;
                    foreach (var prefixList in GlobalData.CellingHeightDict.Keys)
                    {
                        if (prefixList.Any(ugoPrefix => this.UgoName.StartsWith(ugoPrefix)))
                        {
                            heightValue = (GlobalData.CellingHeightDict[prefixList].IndexOf(condition.CurrentCeilingHeightValue) + 1).ToString();
                        }
                    }

                    double cableHeight = 0, mountingHeight = 0;
                    // Empty or "*" heights become 0. Otherwise the comma is turned into a dot
                    // before invariant parsing, so "2,5" gives 2.5, and a non-numeric value makes
                    // double.Parse throw.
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
                    sw.WriteLine(Methods.GetPositName(this));
                    sw.WriteLine(Methods.GetPositName(this));
                    sw.WriteLine(this.Type.ToLower());

                    // Записываем свойства оборудования
                    sw.WriteLine(cableHeight.ToString(NumberFormatInfo.InvariantInfo) + "###" + mountingHeight.ToString(NumberFormatInfo.InvariantInfo) + "###" + this.Article + "###" + Methods.GetPrefix(this) + "###" + db2Path + "###" + this.PositType + "###" + condition.PositionText + "###" + (this.PortsCount == "0").ToString() + "###" + condition.CurrentPowerValue + "###" + this.UgoName + "###" + heightValue);
                    sw.WriteLine("0");
                }
            }
        }

        /// <inheritdoc/>
        public override void SetCondition(ViewConditionModel condition)
        {
            // Null heights are shown as "0", so the height fields in the condition always hold
            // text.
            condition.MountingHeight = this.MountingHeight ?? "0";
            condition.CableHeight = this.CableHeight ?? "0";
            condition.PositionFirstNum = this.PositionFirstNum;
            condition.PositionText = this.PositText;
            condition.PositionUserNum = this.PositionUserNum;
            // This value is overwritten below by the next number computed from the project's
            // existing positions.
            condition.PositionLastNum = this.PositionLastNum;
            condition.RemoveDesignations = this.RemoveDesignations;
            condition.ConsiderFloorsAndSections = this.ConsiderFloorsAndSections;
            condition.AddToFavoriteEnabled = !this.IsFavorite;
            condition.RemoveFromFavoriteEnabled = this.IsFavorite;
            condition.Description = this.GetDescription();

            var posPrefix = Methods.GetPrefix(this);
            // Methods.GetNextName receives every PositName already in the project along with the
            // prefix. When a prefix is set, all its occurrences are stripped, so a returned "HL3"
            // with prefix "HL" leaves "3".
            condition.PositionLastNum = Methods.GetNextName(condition.ProjectEquip.Select(x => x.PositName), posPrefix);
            if (!string.IsNullOrEmpty(posPrefix))
            {
                condition.PositionLastNum = condition.PositionLastNum.Replace(posPrefix, string.Empty);
            }
        }

        /// <inheritdoc/>
        public override void SetVisibility(ViewConditionModel condition)
        {
            // Устанавливаем видимость элементов для управления
            condition.EquipmentVisibility = Visibility.Visible;

            // These controls are made visible for every equipment item; the checks below only hide
            // or add controls by position type and ports.
            condition.PositionSignAllVisibility = Visibility.Visible;
            condition.MountingHeightVisibility = Visibility.Visible;
            condition.CableHeightVisibility = Visibility.Visible;
            condition.PositionTextVisibility = Visibility.Visible;

            // The passport button is enabled only if a PDF named after DocsFileName exists in the
            // passports directory; nothing here disables it.
            if (File.Exists(Path.Combine(BaseEquipmentItem.PassportsDirectoryPath, DocsFileName + ".pdf")))
            {
                condition.PassportEnabled = true;
            }

            // Position text mode is reset to false first and switched to true only for
            // address-type positions.
            MainWindow.SetPositionText(false);

            if (this.PositType == PositionTypes.ADDRESS)
            {
                MainWindow.SetPositionText(true);
                condition.PositionUserNumEnabled = false;
                condition.RemoveDesignationsVisibility = Visibility.Visible;
            }

            if (this.PositType == PositionTypes.INCR)
            {
                condition.PositionLastNumVisibility = Visibility.Visible;
            }

            if (this.PositType == PositionTypes.NOADDRESS)
            {
                condition.PositionUserNumEnabled = true;
                condition.PositionFirstNumVisibility = Visibility.Visible;
                condition.PositionLastNumVisibility = Visibility.Visible;
                condition.PositionUserNumVisibility = Visibility.Visible;
            }

            // NONE hides both panels, which also makes Validate skip all its checks.
            if (this.PositType == PositionTypes.NONE)
            {
                condition.EquipmentVisibility = Visibility.Hidden;
                condition.FittingsVisibility = Visibility.Hidden;
            }

            // Для оборудования без порта убираем визуальные компоненты, отвечающие за высоту
            if (this.PortsCount == "0")
            {
                // Along with Validate skipping heights and WriteInsertFile flagging the item,
                // PortsCount "0" means the heights are neither shown nor checked.
                condition.MountingHeightVisibility = Visibility.Hidden;
                condition.CableHeightVisibility = Visibility.Hidden;
                condition.MountingHeightErrorVisibility = Visibility.Hidden;
                condition.CableHeightErrorVisibility = Visibility.Hidden;
            }

            // The ceiling height selector appears when the UGO name contains any of these five
            // codes; its value feeds the height index that WriteInsertFile writes.
            if (new List<string>() { "RC-UGO-IDT", "RC-UGO-IDN", "RC-UGO-IKA", "RC-UGO-IKN", "RC-UGO-ITT" }.Any(x => this.UgoName.Contains(x)))
            {
                condition.CeilingHeightVisibility = Visibility.Visible;
            }
        }

        /// <inheritdoc/>
        public override void GetPropertiesFromCondition(ViewConditionModel condition)
        {
            // Copies the edited values back, reversing SetCondition for the shared fields.
            this.ConsiderFloorsAndSections = condition.ConsiderFloorsAndSections;
            this.RemoveDesignations = condition.RemoveDesignations;
            this.PositText = condition.PositionText;
            this.MountingHeight = condition.MountingHeight;
            this.CableHeight = condition.CableHeight;
            this.PositionFirstNum = condition.PositionFirstNum;
            this.PositionUserNum = condition.PositionUserNum;
            this.PositionLastNum = condition.PositionUserNum;
        }

        /// <inheritdoc/>
        public override SerializableItem GetSerializableItem()
        {
            // Article and InsertTime are stored along with the fields
            // GetPropertiesFromSerializableItem reads back; position text and the last number are
            // not stored.
            return new SerializableItem()
            {
                InsertTime = this.InsertTime,
                Article = this.Article,
                CableHeight = this.CableHeight,
                MountingHeight = this.MountingHeight,
                PositionFirstNum = this.PositionFirstNum,
                PositionUserNum = this.PositionUserNum,
                HeightValue = this.HeightValue
            };
        }
    }
}
