/*
 * Orders named equipment by first position name through CompareEquipPosname. A null on either side
 * counts as equal instead of throwing.
 */
using System.Collections.Generic;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items.Equip
{
    public class EquipPositNameComparer : IComparer<BaseNamedEquipment>
    {
        public int Compare(BaseNamedEquipment equip1, BaseNamedEquipment equip2)
        {
            if (equip1 == null || equip2 == null)
                return 0;
            else
                return utils.Utils.CompareEquipPosname(equip1.FirstPositionName, equip2.FirstPositionName);
        }
    }
}
