/*
 * A fitting of the unit type. It proposes a default unit name, checks the entered name, and writes
 * the insert file. SetCondition fills FittingsLowerText with the next free name built from the
 * unit item's PositText. Validate rejects an empty name or one that already exists as an id in the
 * fittings database. WriteInsertFile then writes seven lines to the temp insert file. Several
 * overrides only delegate to the base class.
 */
using ModulesLibrary.utils;
using DRALAZA.Misc;
using DRALAZA.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ItemTypes = ModulesLibrary.Names.ItemTypes;
using GlobalNames = ModulesLibrary.Names.GlobalNames;

namespace DRALAZA.Models.DatabaseModels
{
    public class UnitItem : FittingItem
    {
        public UnitItem(XElement element) : base(element)
        {
            this.FittingsComboBox = new Common.WPF.ObservableCollectionAdv<string>();
            // UgoName is matched against the settings list with underscores and hyphens treated as
            // equal. PositText stays null when nothing matches, and SingleOrDefault throws if more
            // than one entry matches.
            this.PositText = BaseEquipmentItem.UgoSettingsList.SingleOrDefault(o => o.UgoName.Replace("_", "-") == this.UgoName.Replace("_", "-"))?.PositText;
        }

        public override void GetPropertiesFromSerializableItem(SerializableItem item)
        {
            base.GetPropertiesFromSerializableItem(item);
        }

        public override bool Validate(ViewConditionModel condition)
        {
            var valid = base.Validate(condition);
            if (!valid)
            {
                return false;
            }

            // A null FittingsLowerText throws here, before any check runs.
            var name = condition.FittingsLowerText.Trim();

            // Both checks run even after the first fails. Each one shows the error, sets the
            // tooltip and disables the insert button, so the second tooltip replaces the first
            // when both apply.
            if (name.Trim() == "")
            {
                condition.FittingsLowerTextErrorVisibility = System.Windows.Visibility.Visible;
                condition.FittingsLowerToolTip = "Неверно задано наименование узла!";
                condition.InsertButtonEnabled = false;
                valid = false;
            }
            // The name is compared case-insensitively with the id attribute of Equipment elements
            // under EquipmentList in the fittings database file.
            if (GenXmlHelper.GetAttrListTag(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "id").Where(x => x.ToLower() == name.ToLower()).Any())
            {
                condition.FittingsLowerTextErrorVisibility = System.Windows.Visibility.Visible;
                condition.FittingsLowerToolTip = "Узел с именем \"" + name + "\" уже существует в проекте!";
                condition.InsertButtonEnabled = false;
                valid = false;
            }

            return valid;
        }

        public override void WriteInsertFile(ViewConditionModel condition)
        {
            var TablePath = GlobalNames.FittingsLibFilePath.Replace(@"\", @"\\");
            // FileMode.CreateNew throws if the temp file already exists, so any earlier temp file
            // has to be gone before this call. The writer disposes this stream.
            var cc = new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write);
            using (StreamWriter file = new StreamWriter(cc, Encoding.Default))
            {
                //1 - IDCAT
                file.WriteLine(this.IdCat);
                //2 - Name
                file.WriteLine(this.UgoName);
                //3 - Id
                file.WriteLine(condition.FittingsLowerText);

                //4 - Всегда 0 
                file.WriteLine("0");
                //5 - Type
                file.WriteLine(this.Type.ToLower());
                //6 - atrElem
                file.WriteLine(this.Article + "###" + TablePath + "###" + this.PositText);
                //7 - Всегда 0
                file.WriteLine("0");
            }
        }

        public override void SetCondition(ViewConditionModel condition)
        {
            base.SetCondition(condition);
            // Ids of unit fittings already in the project are collected so that the proposed name
            // does not repeat one of them.
            var Fittings = condition.ProjectFittings.Where(x => x.Type.ToLower() == ItemTypes.Unit).ToList();

            // First throws if condition.Equipment has no unit-type item. That item's PositText
            // becomes the name prefix, so prefix "U" with existing "U1" gives "U2".
            var article = condition.Equipment.First(x => x.Type.ToLower() == ItemTypes.Unit).PositText;

            condition.FittingsLowerText = Methods.GetNextName(Fittings.Select(x => x.Id), article);
        }

        public override void SetVisibility(ViewConditionModel condition)
        {
            base.SetVisibility(condition);
            // This sets the label shown above the name field for units.
            condition.FittingsLowerTextBlock = "Наименование узла:";
        }


        public override void GetPropertiesFromCondition(ViewConditionModel condition)
        {
            base.GetPropertiesFromCondition(condition);
        }

        public override SerializableItem GetSerializableItem()
        {
            return base.GetSerializableItem();
        }
    }
}
