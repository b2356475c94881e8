/*
 * Describes one building floor: its number, height and location, plus user masks for naming
 * no-address equipment and lines. The second constructor takes height, masks and building location
 * from a typical floor and changes only the number. The two name builders put the floor number
 * into the prefix and suffix masks and append a dot and an item index.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.utils;
using System;
using ModulesLibrary.DWG;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;

namespace ModulesLibrary.Items
{
    public class Floor : BaseItemDwg
    {
        public string NoaddressPosNamePrefix { get; set; }
        public string NoaddressPosNameSufix { get; set; }

        public string NoaddressLsNamePrefix { get; set; }
        public string NoaddressLsNameSufix { get; set; }
        public double Height { get; set; }
        public BuildingLocation Location { get; set; }

        /// <summary>
        /// The display name is built from the number, and num also becomes the floor number inside
        /// Location.
        /// </summary>
        public Floor(int num, double height, string buildingName, string typicalAreaName, string dwgId, string handle = "",
            string noaddressPosNamePrefix = "", string noaddressPosNameSufix = "",
            string noaddressLsNamePrefix = "", string noaddressLsNameSufix = "") : base(handle, dwgId, "Этаж № " + num)
        {
            NoaddressPosNamePrefix = noaddressPosNamePrefix;
            NoaddressPosNameSufix = noaddressPosNameSufix;
            NoaddressLsNamePrefix = noaddressLsNamePrefix;
            NoaddressLsNameSufix = noaddressLsNameSufix;
            Location = new BuildingLocation(buildingName, typicalAreaName, num);
            Height = height;
        }

        /// <summary>
        /// Takes the masks, building name, typical area name and height of the given floor; only
        /// the number and display name are new.
        /// </summary>
        public Floor(int num, Floor baseTypicalFloor, string dwgId, string handle = "") : 
            base(handle, dwgId, "Этаж № " + num)
        {
            NoaddressPosNamePrefix = baseTypicalFloor.NoaddressPosNamePrefix;
            NoaddressPosNameSufix = baseTypicalFloor.NoaddressPosNameSufix;
            NoaddressLsNamePrefix = baseTypicalFloor.NoaddressLsNamePrefix;
            NoaddressLsNameSufix = baseTypicalFloor.NoaddressLsNameSufix;

            Location = new BuildingLocation(baseTypicalFloor.Location.BuildingName, 
                baseTypicalFloor.Location.TypicalAreaName, num);
            Height = baseTypicalFloor.Height;
        }
        /// <summary>
        /// A mask counts as user-defined when either its prefix or its suffix is not empty.
        /// </summary>
        public bool HasUserLsMask { get { return NoaddressLsNamePrefix != string.Empty || NoaddressLsNameSufix!= string.Empty; } }
        public bool HasUserEquipMask { get { return NoaddressPosNamePrefix != string.Empty || NoaddressPosNameSufix != string.Empty; } }

        public string GetNoAddressPositName(string positionText, int itemIndex)
        {
            // Every letter s or S in the masks becomes the floor number, even inside a word; e.g.
            // floor 3, prefix "Ps-", empty suffix, text "AB", index 2 gives "P3-AB.2".
            var prefix = NoaddressPosNamePrefix.Replace("s", Location.FloorNum.ToString()).Replace("S", Location.FloorNum.ToString());
            var sufix = NoaddressPosNameSufix.Replace("s", Location.FloorNum.ToString()).Replace("S", Location.FloorNum.ToString());
            return prefix + positionText + sufix + "." + itemIndex;
        }

        public string GetNoAddressLsName(string positionText, int itemIndex)
        {
            // Same substitution as for equipment names, applied to the line-name masks.
            var prefix = NoaddressLsNamePrefix.Replace("s", Location.FloorNum.ToString()).Replace("S", Location.FloorNum.ToString());
            var sufix = NoaddressLsNameSufix.Replace("s", Location.FloorNum.ToString()).Replace("S", Location.FloorNum.ToString());
            return prefix + positionText + sufix + "." + itemIndex;
        }

        public override string ToolTipDescription(bool isShowNote = true)
        {
            // The typical-area line is added only when the location has a non-empty typical area
            // name.
            return "<Bold>" + Name + "</Bold><LineBreak/>" +
                   "<Underline>Имя здания/секции:</Underline> " + Location.BuildingName + "<LineBreak/>" +
                   "<Underline>Высота:</Underline> " + Height + " м." +
                   (Location.TypicalAreaName != string.Empty ?
                       ("<LineBreak/><Underline>Типовая область:</Underline> " + Location.TypicalAreaName) : string.Empty);
        }

        public override string ToString()
        {
            // Space-separated dump of location, height and the four masks.
            return Location + " " + Height + " " + NoaddressPosNamePrefix + " "
                   + NoaddressPosNameSufix + " " + NoaddressLsNamePrefix + " " + NoaddressLsNameSufix;
        }
    }
}
