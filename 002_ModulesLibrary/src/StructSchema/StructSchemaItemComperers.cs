/*
 * Sort comparers for schema data. Line items, building names and equipment are compared through
 * Utils helpers, and points are compared by row and then column. StructSchemaLsItemComparer orders
 * line items in stages. Special type names come first, then break-text presence, then floor and
 * name suffix for items of the same type, then the LsTypePriority list; the first stage that
 * decides returns.
 */
namespace ModulesLibrary.StructSchema
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.Geometry;
    using ModulesLibrary.utils;

    public class SsUserLsNameComperers : IComparer<StructSchemaLsItem>
    {
        public int Compare(StructSchemaLsItem ls1, StructSchemaLsItem ls2)
        {
			return Utils.CompareUserLsNames(ls1.UserLsName, ls2.UserLsName);
		}
    }

    /// <summary>
    /// Orders points by Y and then X, using exact floating-point equality and ignoring Z.
    /// </summary>
    public class InsertPointComparer : IComparer<Point3d>
    {
        public int Compare(Point3d p1, Point3d p2)
        {
            if ((p1.Y > p2.Y) || ((p1.Y == p2.Y) && (p1.X > p2.X))) return 1;
            if ((p1.X == p2.X) && (p1.Y == p2.Y)) return 0;
            return -1;
        }
    }
    /// <summary>
    /// Building names use the same comparison as line user names.
    /// </summary>
    public class SsBuildingNamesComparer : IComparer<string>
    {
        public int Compare(string buildName1, string buildName2)
        {
			return Utils.CompareUserLsNames(buildName1, buildName2);
		}
    }

    public class SsEquipPosnameComparer : IComparer<StructSchemaEquip>
    {
        public int Compare(StructSchemaEquip equip1, StructSchemaEquip equip2)
        {
			return Utils.CompareEquipPosname(equip1.PositName, equip2.PositName);
		}
    }

    /// <summary>
    /// A negative result puts the first item earlier. By the first stages, "none2" comes first, and
    /// then come the other types. After those come "address", then "interface_485", and "none1"
    /// comes last; the earlier checks win, so "none2" against "none1" puts "none2" first.
    /// </summary>
    public class StructSchemaLsItemComparer : IComparer<StructSchemaLsItem>
    {
        public int Compare(StructSchemaLsItem schemaLsItem1, StructSchemaLsItem schemaLsItem2)
        {
            if (schemaLsItem1.LsType == "none2" && schemaLsItem2.LsType != "none2")
            {
                return -1;
            } else
            if (schemaLsItem2.LsType == "none2" && schemaLsItem1.LsType != "none2")
            {
                return 1;
            }
            else
            if (schemaLsItem1.LsType == "none1" && schemaLsItem2.LsType != "none1")
            {
                return 1;
            }
            else
            if (schemaLsItem2.LsType == "none1" && schemaLsItem1.LsType != "none1")
            {
                return -1;
            }
            else
            if (schemaLsItem1.LsType == "interface_485" && schemaLsItem2.LsType != "interface_485")
            {
                return 1;
            }
            else
            if (schemaLsItem2.LsType == "interface_485" && schemaLsItem1.LsType != "interface_485")
            {
                return -1;
            }
            else
            if (schemaLsItem1.LsType == "address" && schemaLsItem2.LsType != "address")
            {
                return 1;
            }
            else
            if (schemaLsItem2.LsType == "address" && schemaLsItem1.LsType != "address")
            {
                return -1;
            }
            else
            if (schemaLsItem1.LsType == "power12" && 
                schemaLsItem2.LsType != "power12" &&
                schemaLsItem1.EquipInfos.Any() && schemaLsItem2.EquipInfos.Any())
            {
                return string.CompareOrdinal(schemaLsItem1.EquipInfos.First().UgoName, schemaLsItem2.EquipInfos.First().UgoName);
            } else
            if (schemaLsItem2.LsType == "power12" && schemaLsItem1.LsType != "power12" &&
                schemaLsItem1.EquipInfos.Any() && schemaLsItem2.EquipInfos.Any())
            {
                return string.CompareOrdinal(schemaLsItem1.EquipInfos.First().UgoName, schemaLsItem2.EquipInfos.First().UgoName);
            }

            // All is true on an empty collection, so an item with no begin breaks counts as having
            // no begin text and sorts after an item that has some.
            if (schemaLsItem1.BeginBreakInfo.All(x => x.ToString(null) == string.Empty))
            {
                if (schemaLsItem2.BeginBreakInfo.Any(x => x.ToString(null) != string.Empty))
                {
                    return 1;
                }
            }

            if (schemaLsItem2.BeginBreakInfo.All(x => x.ToString(null) == string.Empty))
            {
                if (schemaLsItem1.BeginBreakInfo.Any(x => x.ToString(null) != string.Empty))
                {
                    return -1;
                }
            }

            // End break text is ranked the same way: items without it sort later.
            if (schemaLsItem1.EndBreakInfo.ToString(null) == string.Empty && schemaLsItem2.EndBreakInfo.ToString(null) != string.Empty)
            {
                return 1;
            }
            else
            if (schemaLsItem2.EndBreakInfo.ToString(null) == string.Empty && schemaLsItem1.EndBreakInfo.ToString(null) != string.Empty)
            {
                return -1;
            }
            else if ((schemaLsItem2.LsType == schemaLsItem1.LsType) &&
                (schemaLsItem1.LsType != "address" &&
                schemaLsItem1.LsType != "interface_485"))
            {
                if (schemaLsItem1.BeginBreakInfo.All(x => x.ToString(null) == string.Empty))
                {
                    if (schemaLsItem2.BeginBreakInfo.All(x => x.ToString(null) == string.Empty))
                    {
                        if (schemaLsItem1.FloorNumGoTo == schemaLsItem2.FloorNumGoTo)
                        {
                            var indexGroup1 =
                                schemaLsItem1.UserLsName.LastIndexOf('.');
                            var indexGroup2 =
                                schemaLsItem2.UserLsName.LastIndexOf('.');
                            if (indexGroup2 > -1 && indexGroup1 > -1)
                            {
                                return string.CompareOrdinal(schemaLsItem2.UserLsName.Substring(indexGroup2 + 1),
                                    schemaLsItem1.UserLsName.Substring(indexGroup1 + 1));
                            }
                        }
                        else
                        {
                            if (schemaLsItem1.FloorNumGoTo >= schemaLsItem2.FloorNumGoTo)
                            {
                                return -1;
                            }
                            return 1;
                        }
                    }
                }
            }

            // A type at a lower index in LsTypePriority sorts after one at a higher index; equal
            // indices give 0.
            if (GenLsHelper.LsTypePriority.IndexOf(schemaLsItem1.LsType) < GenLsHelper.LsTypePriority.IndexOf(schemaLsItem2.LsType))
            {
                return 1;
            }
            if (GenLsHelper.LsTypePriority.IndexOf(schemaLsItem1.LsType) > GenLsHelper.LsTypePriority.IndexOf(schemaLsItem2.LsType))
            {
                return -1;
            }

            return 0;
        }
    }
}
