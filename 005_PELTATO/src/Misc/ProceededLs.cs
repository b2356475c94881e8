/*
 * Plain data holders for communication lines and drawing items. A ProceededLs groups a name, user
 * name, type and main handle with a list of ProceededSegment objects. Segments and ProceededDbItem
 * instances can be built by copying fields from the library types LsSegment and BaseItemDb, or
 * filled in by hand through their parameterless constructors.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.LsItems;
using ModulesLibrary.Items;

namespace PELTATO.Misc
{
    public class ProceededLs
    {
        public string Name;
        public string UserLsName;
        public string Type;
        public string MainHandle;
        /// <summary>
        /// Both constructors set this to an empty list, so code adding segments does not need a
        /// null check.
        /// </summary>
        public List<ProceededSegment> Segments;

        public ProceededLs()
        {
            Segments=new List<ProceededSegment>();
        }

        public ProceededLs(string name, string userLsName, string type, string mainHandle)
        {
            Segments=new List<ProceededSegment>();
            Name = name;
            UserLsName = userLsName;
            Type = type;
            MainHandle = mainHandle;    
        }
    }

    /// <summary>
    /// One line segment of a communication line, with its geometry, cable identifier, handle and
    /// drawing identifier.
    /// </summary>
    public class ProceededSegment
    {
        public string LsName { get; set; }
        public string UserLsName { get; set; }
        public LineSegment3d Line;
        public string CableId;
        public string Handle;
        public string DwgId;
        /// <summary>
        /// No constructor sets this, so it starts false.
        /// </summary>
        public bool IsWatched;

        public ProceededSegment()
        {
        }

        /// <summary>
        /// Copies the segment's fields one to one, except that the cable identifier comes from
        /// IdDescr; IsWatched is left false.
        /// </summary>
        public ProceededSegment(LsSegment lsSegment)
        {
            LsName = lsSegment.LsName;
            UserLsName = lsSegment.UserLsName;
            Line = lsSegment.Line;
            Handle = lsSegment.Handle;
            DwgId = lsSegment.DwgId;
            CableId = lsSegment.IdDescr;
        }
    }

    /// <summary>
    /// An inserted drawing item reduced to its insertion point, handle, drawing identifier and
    /// UgoName.
    /// </summary>
    public class ProceededDbItem
    {
        public Point3d InsertPoint;
        public string DwgId;
        public string Handle;
        public string UgoName;

        public ProceededDbItem(string handle, string dwgId, Point3d point, string ugoName)
        {
            InsertPoint = point;
            Handle = handle;
            DwgId = dwgId;
            UgoName = ugoName;
        }

        /// <summary>
        /// Copies the same four fields from a BaseItemDb.
        /// </summary>
        public ProceededDbItem(BaseItemDb baseItem)
        {
            InsertPoint = baseItem.InsertPoint;
            Handle = baseItem.Handle;
            DwgId = baseItem.DwgId;
            UgoName = baseItem.UgoName; 
        }

        public ProceededDbItem()
        {
        }
    }    
}
