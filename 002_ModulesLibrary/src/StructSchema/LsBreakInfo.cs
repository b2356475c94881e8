/*
 * Builds the text that labels where a line breaks off on a schema. The text names the building,
 * floor and position it comes from (start break) or goes to (end break). IsBegStart picks the
 * case, and null yields an empty string. IsShowBuildBreakInfo gates text about another building,
 * IsShowInBuildBreakInfo gates text within the same building, and SsType.Small drops the position
 * names.
 */
using System.Linq;
using System.Collections.Generic;
using ModulesLibrary.utils;

namespace ModulesLibrary.StructSchema
{

    public class LsBreakInfo
    {
        public LsBreakInfo(bool? isBegStart = null, List<StructSchemaEquip> equipsGoTo = null,
            StructSchemaEquip equipGoFrom = null, SsType ssType = SsType.Full, StructSchemaEquip speshEquipGoFrom = null, bool isShowBuildBreakInfo = false, bool isShowInBuildBreakInfo = false)
        {
            IsBegStart = isBegStart;
            EquipsGoTo = equipsGoTo ?? new List<StructSchemaEquip>();
            EquipGoFrom = equipGoFrom;
            SsType = ssType;
            SpeshEquipGoFrom = speshEquipGoFrom;
            IsShowBuildBreakInfo = isShowBuildBreakInfo;
            IsShowInBuildBreakInfo = isShowInBuildBreakInfo;
        }

        /// <summary>
        /// Null means no break label; true describes the source; false lists the targets.
        /// </summary>
        public bool? IsBegStart { get; set; }
        public bool IsShowBuildBreakInfo { get; set; }
        public bool IsShowInBuildBreakInfo { get; set; }

        public List<StructSchemaEquip> EquipsGoTo { get; set; }
        public StructSchemaEquip EquipGoFrom { get; set; }

        public SsType SsType { get; set; }

        /// <summary>
        /// When set, its position name replaces EquipGoFrom's in the start-break text; building and
        /// floor still come from EquipGoFrom.
        /// </summary>
        public StructSchemaEquip SpeshEquipGoFrom { get; set; }

        /// <summary>
        /// When sortedUserNames is given, the end-break branch replaces EquipsGoTo with a reordered
        /// list, so the property changes as a side effect of rendering.
        /// </summary>
        public string ToString(List<string> sortedUserNames = null)
        {
            string result = string.Empty;
            if (IsBegStart != null)
            {
                if ((bool) IsBegStart)
                {
                    // The start case needs a non-empty EquipsGoTo and a non-null EquipGoFrom;
                    // First throws on an empty list. Only the first target is compared with the
                    // source.
                    bool isFirstEquipInSameBuilding = EquipsGoTo.First().Location.BuildingName ==
                                                      EquipGoFrom.Location.BuildingName;
                    // Compares whole Location strings, so it is true only when both building and
                    // floor agree.
                    bool isSameFloor = EquipsGoTo.First().Location.ToString() ==
                                       EquipGoFrom.Location.ToString();

                    // A source outside any building yields only the OutsideBuilding text. A source
                    // in another building than the first target yields "Из B, эт. F, от P". The
                    // same building and floor yields " От P" with a leading space. The same
                    // building on another floor yields "С эт. F, от P". Each of these is empty
                    // when its show flag is off.
                    result = (EquipGoFrom.Location.BuildingName == BuildingLocation.OutsideBuilding)
                        ? BuildingLocation.OutsideBuilding
                        : (!isFirstEquipInSameBuilding
                            ? !IsShowBuildBreakInfo
                                ? string.Empty
                                : "Из " + EquipGoFrom.Location.BuildingName + ", эт. " +
                                  EquipGoFrom.Location.FloorNum + (SsType == SsType.Small
                                      ? string.Empty
                                      : ", от " + (SpeshEquipGoFrom == null
                                            ? EquipGoFrom.PositName
                                            : SpeshEquipGoFrom.PositName))
                            : !IsShowInBuildBreakInfo
                                ? string.Empty
                                : isSameFloor
                                    ? " От " + (SpeshEquipGoFrom == null
                                          ? EquipGoFrom.PositName
                                          : SpeshEquipGoFrom.PositName)
                                    : "С эт. " + EquipGoFrom.Location.FloorNum +
                                      (SsType == SsType.Small
                                          ? string.Empty
                                          : ", от " + (SpeshEquipGoFrom == null
                                                ? EquipGoFrom.PositName
                                                : SpeshEquipGoFrom.PositName)));
                }
                else
                {
                    string previousBuild = string.Empty;
                    if (sortedUserNames != null)
                    {
                        // Targets whose ParentUserLsName is absent from the list get index -1 and
                        // move to the front; OrderBy keeps the original order among equal keys.
                        EquipsGoTo = EquipsGoTo.OrderBy(x => sortedUserNames.IndexOf(x.ParentUserLsName)).ToList();
                    }

                    foreach (StructSchemaEquip equip in EquipsGoTo)
                    {
                        // Consecutive targets in one building repeat only the floor. With targets
                        // in B2 on floors 3 and 5 from B1, the result is "В B2, эт. 3, к P1,  эт.
                        // 5, к P2" (double space).
                        bool isFirstEquipInSameBuilding = previousBuild == equip.Location.BuildingName;
                        result += equip.Location.BuildingName == BuildingLocation.OutsideBuilding
                            ? BuildingLocation.OutsideBuilding
                            : (equip.Location.BuildingName != EquipGoFrom.Location.BuildingName
                                ? !IsShowBuildBreakInfo
                                    ? string.Empty
                                    : (isFirstEquipInSameBuilding ? " эт. " : "В " + equip.Location.BuildingName + ", эт. ") +
                                      equip.Location.FloorNum + (SsType == SsType.Small
                                          ? string.Empty
                                          : ", к " + equip.PositName)
                                : !IsShowInBuildBreakInfo
                                    ? string.Empty
                                    : (isFirstEquipInSameBuilding ? " эт. " : "На эт. ") +
                                      equip.Location.FloorNum + (SsType == SsType.Small
                                          ? string.Empty
                                          : ", к " + equip.PositName));
                        // The separator is added even when a segment is empty, so hidden segments
                        // leave runs of ", " in the middle that the final Trim does not remove.
                        result += ", ";
                        previousBuild = equip.Location.BuildingName;
                    }

                    // Removes the trailing ", " and any leading spaces or commas.
                    result = result.Trim(new[] {' ', ','});
                }
            }

            return result;
        }


    }
}
