/*
 * Builds a catalogue equipment record from one XML element, copying each attribute that is present
 * into a string or bool property and then picking a preview picture from the shared static
 * ImagesList. ImagesList, UgoSettingsList and PassportsDirectoryPath are static, so every instance
 * shares them, and ImagesList has to be filled before the first constructor call. The virtual
 * methods that take a ViewConditionModel or a SerializableItem are hooks whose base versions
 * accept everything and do nothing. GetDescription formats the text fields for display, and
 * CompareTo orders items by InsertTime, newest first.
 */
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using DRALAZA.Misc;

namespace DRALAZA.Models.DatabaseModels
{
    public class BaseEquipmentItem : IComparable
    {
        /// <summary>
        /// Full paths of the available pictures. The constructor scans this array on every call, so
        /// it must be assigned before any item is created.
        /// </summary>
        public static string[] ImagesList { get; set; }
        public static List<UgoSettingsItem> UgoSettingsList { get; set; }
        /// <summary>
        /// Computed once when the class is first used. It ends in a backslash, so a passport file
        /// name appended to it lands inside that folder.
        /// </summary>
        public static string PassportsDirectoryPath = Utils.AssemblyDirectoryParent + "\\Passports\\";
        /// <summary>
        /// An absent attribute leaves its property at the default: strings stay null and IsObsolete
        /// stays false, but IsInpVis defaults to true. The isObsol and isInpVis attributes must
        /// hold text that bool.Parse accepts, such as true or false, or construction throws.
        /// </summary>
        public BaseEquipmentItem(XElement element)
        {
            var idCatAttribute = element.Attribute("idCat");
            var articleAttribute = element.Attribute("article");
            var typeAttribute = element.Attribute("type");
            var brandAttribute = element.Attribute("brand");
            var manufacturerAttribute = element.Attribute("manufacturer");
            var positTypeAttribute = element.Attribute("positType");
            var nameAttribute = element.Attribute("name");
            var ugoNameAttribute = element.Attribute("ugoName");
            var isSpecDelAttribute = element.Attribute("isSpecDel");
            var descriptionAttribute = element.Attribute("description");
            var schemeNameAttribute = element.Attribute("schemeName");
            var docsFileNameAttribute = element.Attribute("docsFileName");
            var unitsAttribute = element.Attribute("units");
            // The port count is read from a nested ports element. The null-conditional keeps a
            // missing ports child from throwing and leaves PortsCount null.
            var portsAttribute = element.Element("ports")?.Attribute("count");
            var isObsolAttribute = element.Attribute("isObsol");
            var isInpVisAttribute = element.Attribute("isInpVis");


            if (idCatAttribute != null)
            {
                IdCat = idCatAttribute.Value;
            }
            if (articleAttribute != null)
            {
                Article = articleAttribute.Value;
            }
            if (typeAttribute != null)
            {
                Type = typeAttribute.Value;
            }
            if (brandAttribute != null)
            {
                Brand = brandAttribute.Value;
            }
            if (manufacturerAttribute != null)
            {
                Manufacturer = manufacturerAttribute.Value;
            }
            if (positTypeAttribute != null)
            {
                PositType = positTypeAttribute.Value;
            }
            if (nameAttribute != null)
            {
                Name = nameAttribute.Value;
            }
            if (ugoNameAttribute != null)
            {
                UgoName = ugoNameAttribute.Value;
            }
            if (isSpecDelAttribute != null)
            {
                IsSpecDel = isSpecDelAttribute.Value;
            }
            if (descriptionAttribute != null)
            {
                Description = descriptionAttribute.Value;
            }
            if (schemeNameAttribute != null)
            {
                SchemeName = schemeNameAttribute.Value;
            }
            if (docsFileNameAttribute != null)
            {
                DocsFileName = docsFileNameAttribute.Value;
            }
            if (unitsAttribute != null)
            {
                Units = unitsAttribute.Value;
            }
            if (portsAttribute != null)
            {
                PortsCount = portsAttribute.Value;
            }
            if (isObsolAttribute != null)
            {
                IsObsolete = bool.Parse(isObsolAttribute.Value);
            }

            // A missing isInpVis counts as true; only an explicit false makes IsInpVis false.
            IsInpVis = isInpVisAttribute == null || bool.Parse(isInpVisAttribute.Value);

            // Takes the first path that contains UgoName with dashes turned into underscores,
            // followed by .png; for example, UgoName CAM-01 matches a path ending in CAM_01.png.
            // The test is a substring match, and UgoName must be set by this point because Replace
            // is called on it. With no match, Image stays null. The return exits the constructor,
            // so this loop has to stay its final step.
            foreach (var s in ImagesList)
            {
                if (s.Contains(UgoName.Replace("-", "_") + ".png"))
                {
                    Image = new BitmapImage(new Uri(s));
                    return;
                }
            }
        }

        /// <summary>
        /// The base version accepts every condition. The hooks below do nothing in this class, and
        /// GetSerializableItem returns a fresh, empty SerializableItem.
        /// </summary>
        public virtual bool Validate(ViewConditionModel condition)
        {
            return true;
        }

        public virtual void WriteInsertFile(ViewConditionModel condition)
        {

        }

        public virtual void SetCondition(ViewConditionModel condition)
        {

        }

        public virtual void SetVisibility(ViewConditionModel condition)
        {

        }
        public virtual void GetPropertiesFromCondition(ViewConditionModel condition)
        {

        }


        public virtual void GetPropertiesFromSerializableItem(SerializableItem item)
        {

        }

        public virtual SerializableItem GetSerializableItem()
        {
            return new SerializableItem();
        }

        /// <summary>
        /// Adds one labelled line for each non-empty field among Name, Brand, Manufacturer and
        /// Description, in that order, each ending in a newline. Every line after the Name line
        /// also starts with &amp;. If all four fields are empty, the result is an empty string.
        /// </summary>
        public string GetDescription()
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(Name))
            {
                result += $"Наименование: &{Name}\n";
            }
            if (!string.IsNullOrEmpty(Brand))
            {
                result += $"&Марка: &{Brand}\n";
            }
            if (!string.IsNullOrEmpty(Manufacturer))
            {
                result += $"&Производитель: &{Manufacturer}\n";
            }
            if (!string.IsNullOrEmpty(Description))
            {
                // Every @ in the description becomes a newline in the output.
                result += $"&Дополнительная информация: &{Description.Replace("@", "\n")}\n";
            }
            return result;
        }
        /// <summary>
        /// A later InsertTime sorts first. An item inserted at 10:05, compared with one inserted at
        /// 10:00, returns -1, so sorting a list puts the newest item first. obj must be a
        /// BaseEquipmentItem for the cast to succeed.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (InsertTime > ((BaseEquipmentItem)obj).InsertTime)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        public bool IsLastInserted { get; set; }
        public bool IsFavorite { get; set; }
        public bool RemoveDesignations { get; set; }
        public bool IsObsolete { get; set; }
        public string HeightValue { get; set; }

        public bool ConsiderFloorsAndSections { get; set; }
        public BitmapImage Image { get; set; }

        public string IdCat { get; set; }
        public string Article { get; set; }
        public string Type { get; set; }
        public string Manufacturer { get; set; }
        public string PositType { get; set; }
        public string PositText { get; set; }
        public string Name { get; set; }
        public string UgoName { get; set; }
        public string Brand { get; set; }
        public string Description { get; set; }
        public string SchemeName { get; set; }
        public string DocsFileName { get; set; }
        public string IsSpecDel { get; set; }
        public bool IsInpVis { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// In this class only CompareTo reads it, and the constructor never sets it.
        /// </summary>
        public DateTime InsertTime { get; set; }
        public string PortsCount { get; set; }
    }
}
