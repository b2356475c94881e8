/*
 * Builds position labels for equipment items from the item's position type and the shared static
 * Condition. GetPositName chooses the label format by PositType and calls GetPrefix for the INCR
 * and NOADDRESS types. GetNextName finds the first free numbered name for a prefix. Condition must
 * be assigned before the label methods run on those types. GetPrefix also writes a normalized
 * PositionFirstNum back into Condition as a side effect.
 */
using ModulesLibrary.Names;
using DRALAZA.Models;
using DRALAZA.Models.DatabaseModels;
using System.Collections.Generic;
using System.Linq;
using ModulesLibrary.utils;

namespace DRALAZA.Misc
{
    public class Methods
    {
        /// <summary>
        /// This is shared state read by GetPositName and GetPrefix. If it is null, every position
        /// type except NONE fails when dereferenced.
        /// </summary>
        public static ViewConditionModel Condition;

        public static string GetPositName(BaseEquipmentItem item)
        {
            var positionName = string.Empty;
            if (item.PositType == PositionTypes.ADDRESS)
            {
                // For example, PositionText "5" on a non-Krk item gives "x5y.z". When designations
                // are removed or the text is empty, it gives "x.y.z". A Krk item in group 3 gets
                // ".3" appended.
                positionName = "x" +
                               (Condition.RemoveDesignations || Condition.PositionText == "" ? "." : Condition.PositionText)
                               + "y.z" +
                               (item.Type.ToLower() == ItemTypes.Krk ? "." + Condition.CurrentGroupNumber : "");
            }
            else if (item.PositType == PositionTypes.INCR || item.PositType == PositionTypes.NOADDRESS)
            {
                // For example, prefix "HL" with PositionLastNum "4" gives "HL4".
                positionName = GetPrefix(item) + Condition.PositionLastNum;
            }
            else if (item.PositType == PositionTypes.NONE)
            {
                positionName = "none";
            }

            // Any position type not matched above yields an empty string.
            return positionName;
        }

        public static string GetPrefix(BaseEquipmentItem item)
        {
            var prefix = string.Empty;
            if (item.PositType == PositionTypes.INCR)
            {
                prefix = item.PositText;
            }
            else if (item.PositType == PositionTypes.NOADDRESS)
            {
                if (item.Type.ToLower() == ItemTypes.Krk || item.Type.ToLower() == ItemTypes.Msr)
                {
                    prefix = item.PositText + Condition.CurrentGroupNumber + ".";
                }
                else
                {
                    if (string.IsNullOrEmpty(Condition.PositionUserNum))
                    {
                        // PositionFirstNum has spaces stripped, goes through
                        // ReplaceManySequenCharToOne('.'), has dots trimmed at both ends, and is
                        // stored back into Condition before use.
                        Condition.PositionFirstNum = Condition.PositionFirstNum?.Replace(" ", "").ReplaceManySequenCharToOne('.').Trim('.');
                        prefix = Condition.PositionFirstNum + item.PositText;
                    }
                    else
                    {
                        // The user part also drops underscores and turns commas into dots. If
                        // anything remains, it gets one trailing dot. For example, first "1",
                        // PositText "K" and user "7" give "1K7.".
                        var userPart = Condition.PositionUserNum.Replace(" ", "").Replace("_", "").Replace(",", ".").ReplaceManySequenCharToOne('.').Trim('.');
                        Condition.PositionFirstNum = Condition.PositionFirstNum?.Replace(" ", "").ReplaceManySequenCharToOne('.').Trim('.');
                        prefix = Condition.PositionFirstNum + item.PositText + (userPart.Trim() == "." || userPart.Trim() == "" ? "" : userPart.Trim('.') + ".");

                    }
                }
                
            }
            // Commas anywhere in the final prefix become dots.
            return prefix.Replace(",", ".");
        }

        public static string GetNextName(IEnumerable<string> namesList, string prefix)
        {
            // Suffixes 1 to 99999 are tried in order and the first one not in the list wins. For
            // example, existing {"U1","U2"} with prefix "U" gives "U3". Each step re-scans the
            // list.
            for (int i = 1; i < 100000; i++)
            {
                var name = prefix + i;
                if (!namesList.Contains(name))
                {
                    return name;
                }
            }

            // An empty string means every suffix up to 99999 is taken.
            return "";
        }
    }
}
