/*
 * Holds one cable library entry as strings and builds display forms of its brand and size; an Id
 * of "0" means no cable is assigned and short-circuits both display properties.
 */
using System;

namespace ModulesLibrary.LsItems
{
    public class Cable
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Manufacturer { get; set; }
        public string Standard { get; set; }
        public string Article { get; set; }
        public string GroupCnt { get; set; }
        public string CoresCount { get; set; }
        public string CrossSectionCore { get; set; }
        public string CrossSectionCable { get; set; }
        public string Units { get; set; }
        public string Weight { get; set; }
        /// <summary>
        /// Shared, settable text used as the full brand of the unassigned cable; it begins with a
        /// space.
        /// </summary>
        public static string NoBrand = " не назначено";

        public Cable(string id, string name, string brand, string manufacturer, string standard, string article, string groupCnt, string coresCount, string crossSectionCore, string crossSectionCable, string units = "м", string weight="")
        {
            Id = id;
            Name = name;
            Brand = brand;
            Manufacturer = manufacturer;
            Standard = standard;
            Article = article;
            GroupCnt = groupCnt;
            CoresCount = coresCount;
            CrossSectionCore = crossSectionCore;
            CrossSectionCable = crossSectionCable;
            Units = units;
            Weight = weight;
        }

        public string FullBrand
        {
            get
            {
                return (Id == "0") 
                    ? NoBrand 
                    : Brand + " " + Manufacturer + " " + SizeDescr;
            }
        }

        public string SizeDescr
        {
            get
            {
                // Size is an optional group count, then cores and core cross-section with the
                // decimal point turned into a comma, e.g. group "2", cores "4", section "1.5"
                // gives "2x4x1,5".
                return (Id == "0") 
                    ? string.Empty 
                    : ((GroupCnt != "") ? (GroupCnt + "x") : "") +
                      CoresCount + "x" + CrossSectionCore.Replace('.', ',');
            }
        }

        /// <summary>
        /// Unlike FullBrand this does not test for Id "0"; it gives brand, size and the
        /// manufacturer in parentheses.
        /// </summary>
        public string FullBrandToolTip()
        {
            return Brand + " " + SizeDescr + " (" + Manufacturer + ")";
        }
    }
}
