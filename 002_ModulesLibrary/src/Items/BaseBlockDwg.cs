/*
 * Adds a lazily loaded block insertion point to a drawing item, read from the item's drawing by
 * its handle.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items
{
    public class BaseBlockDwg : BaseItemDwg
    {
        Autodesk.AutoCAD.Geometry.Point3d _insertPoint;

        public BaseBlockDwg(string handle, string dwgId, string name) : base(handle, dwgId, name)
        {
            _insertPoint = new Autodesk.AutoCAD.Geometry.Point3d();
        }

        public virtual Autodesk.AutoCAD.Geometry.Point3d InsertPoint
        {
            get
            {
                // The origin doubles as the not-yet-read marker, so a block inserted exactly at
                // the origin is looked up again on every read.
                if (_insertPoint == new Autodesk.AutoCAD.Geometry.Point3d())
                {
                    _insertPoint = AcDbHelper.BlockInsertionPoint(Handle, DwgHelper.GetDwgPathById(DwgId));
                }
                return _insertPoint;
            }

        }
    }
}
