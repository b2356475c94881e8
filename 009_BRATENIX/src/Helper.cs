/*
 * Builds equipment position names from a prefix and a number, and finds the first unused number by
 * looking up each candidate name in the equipment XML list. GetFreePositionName picks a result by
 * position type, calls GetFreePositionNum from 1, and turns SearchRezult codes into "-".
 */
using ModulesLibrary.Names;
using System.Linq;
using ModulesLibrary.utils;

namespace BRATENIX
{
    public static class Helper
    {
        public static string GetPositionName(string positionNamePrefix, int positionNum, string positType)
        {
            // Any type other than NOADDRESS, INCR or NONE, such as ADDRESS, leaves the name empty.
            string positionName = string.Empty;
            if (positType == PositionTypes.NOADDRESS || positType == PositionTypes.INCR)
            {
                // Example: prefix "P" and number 3 give "P3".
                positionName = positionNamePrefix + positionNum.ToString();
            }
            else if (positType == PositionTypes.NONE)
            {
                positionName = positionNamePrefix + positionNum.ToString();
            }
            return positionName;
        }
        public static string GetFreePositionName(string positionName, string positionNamePrefix, int limit, string positType)
        {
            if (positType == PositionTypes.NONE)
            {
                return "none";
            }
            if (positType == PositionTypes.ADDRESS)
            {
                return positionName;
            }
            // The search always starts at 1, so a limit of 5 checks P1 through P5 against the
            // equipment file.
            int freePosNum = GetFreePositionNum(positionNamePrefix, 1, limit, positType, GlobalNames.EquipDbFilePath);
            string freePosName = "-";
            if (freePosNum == SearchRezult.ErrorEquipType || freePosNum == SearchRezult.NoFound || freePosNum == SearchRezult.AdressEquip)
            {
                freePosName = "-";
            }
            else
            {
                freePosName = GetPositionName(positionNamePrefix, freePosNum, positType);
            }
            return freePosName;
        }
        public static int GetFreePositionNum(string positionNamePrefix, int startNum, int limit, string positType, string projectDbFilePath)
        {
            if (positionNamePrefix == "")
            {
                // An empty prefix yields AdressEquip.
                return SearchRezult.AdressEquip;
            }
            if (positionNamePrefix == "-")
            {
                return SearchRezult.ErrorEquipType;
            }
            // A limit of zero or less runs no iterations and returns NoFound.
            for (int i = startNum; i < startNum + limit; i++)
            {
                string pozName = GetPositionName(positionNamePrefix, i, positType);
                // A number counts as free when no EquipmentList entry's positName matches the
                // candidate name.
                if (!GenXmlHelper.SearchAttrInfoListTagBySubstring(projectDbFilePath, "EquipmentList", new System.Collections.Generic.List<string> { "positName" }, pozName, true, null).Any()) return i;
            }
            return SearchRezult.NoFound;
        }
    }
    /// <summary>
    /// The codes are zero or negative, so they stay apart from any number found when the search
    /// starts at 1.
    /// </summary>
    public static class SearchRezult
    {
        public static int ErrorEquipType = 0;
        public static int AdressEquip = -1;
        public static int NoFound = -2;
    }
}
