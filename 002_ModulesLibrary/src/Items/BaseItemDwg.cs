/*
 * Holds the identity every drawing item shares, its name, block handle and drawing id, with
 * tooltip text and model position name both defaulting to the name for subclasses to override.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items
{
    public class BaseItemDwg
    {
        public string Name { get; set; }
        public string Handle { get; set; }
        public string DwgId { get; set; }

        public BaseItemDwg(string handle, string dwgId, string name)
        {
            Handle = handle;
            DwgId = dwgId;
            Name = name;
        }

        public BaseItemDwg()
        {
            // The parameterless form leaves all three strings empty instead of null.
            Handle = string.Empty;
            DwgId = string.Empty;
            Name = string.Empty;
        }

        public virtual string ToolTipDescription(bool isShowNote = true)
        {
            return Name;
        }
        
        public virtual string ModelPositName(string positionName = "")
        {
            return Name;
        }
    }

    /// <summary>
    /// An item tied to a drawing but created with an empty handle.
    /// </summary>
    public class VirtualItemDwg : BaseItemDwg
    {
        public VirtualItemDwg(string dwgId, string name) : base(string.Empty, dwgId, name)
        {
        }
    }
}
