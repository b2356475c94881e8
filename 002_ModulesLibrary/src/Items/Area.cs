/*
 * Wraps an area block that lives in a given drawing file, resolving that file path to a drawing id
 * when the object is built.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items
{
    public class Area : BaseBlockDwg
    {
        public Area(string name, string dwgPath, string handle="") : base(handle, DwgHelper.GetDwgId(dwgPath), name)
        {
            DwgPath = dwgPath;
        }

        public string DwgPath { get; set; }

        /// <summary>
        /// Builds tooltip markup from a bold fixed title, a line break tag and the area name.
        /// </summary>
        public override string ToolTipDescription(bool isShowNote = true)
        {
            var descr = "<Bold>Область</Bold><LineBreak/>" +
                        "<Underline>Имя:</Underline> " + Name + "<LineBreak/>";
            return descr;
        }
        

    }
}
