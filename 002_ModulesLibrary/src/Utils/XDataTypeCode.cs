/*
 * Xdata type codes that follow AutoCAD's DXF group codes: 1001 is the registered application name,
 * 1000 a string and 1071 a 32-bit integer.
 */
using Autodesk.AutoCAD.DatabaseServices;
using N = ModulesLibrary.Names.GlobalNames;
using X = ModulesLibrary.utils.GenXmlHelper;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;

namespace ModulesLibrary.utils
{
    public enum XDataTypeCode
    {
        ProjectInfo = 1001,
        TimeFirstInsert = 1071,
        SomeXdata = 1000
    }

}
