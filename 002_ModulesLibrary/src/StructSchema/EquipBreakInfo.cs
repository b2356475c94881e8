/*
 * Collects break texts and names for one type, can absorb other instances of itself, and renders
 * them as one string. The string is the distinct break texts joined by ", ", then, only if any
 * text exists, the type between "$" signs and the distinct names grouped by GroupUserLsNames.
 */
namespace ModulesLibrary.StructSchema
{
    using System.Collections.Generic;
    using System.Linq;
    using utils;

    public class EquipBreakInfo
    {
        public EquipBreakInfo(string lsType = "", string initBreakText = "",
            List<string> lsNameList = null)
        {
            LsType = lsType;
            LsNameList = lsNameList ?? new List<string>();
            BreakTextList = new List<string>();
            // An empty initBreakText is not stored, so an instance built with defaults has no
            // break text and renders as empty.
            if (initBreakText != string.Empty)
            {
                BreakTextList.Add(initBreakText);
            }
        }

        public string LsType { get; set; }
        public List<string> BreakTextList { get; set; }
        public List<string> LsNameList { get; set; }

        public void AddBreakInfo(EquipBreakInfo other)
        {
            // ToString is empty only when BreakTextList is empty, so an instance with no break
            // text is skipped and its names and type are not merged.
            if (other == null || other.ToString() == string.Empty)
            {
                return;
            }

            LsNameList.AddRange(other.LsNameList);
            BreakTextList.AddRange(other.BreakTextList);
            // The type is overwritten by the last merged instance's type.
            LsType = other.LsType;
        }

        public override string ToString()
        {
            List<string> sorted;
            // Duplicates are removed only in the output; both lists keep them. The sorted output
            // of GroupUserLsNames is discarded.
            return string.Join(", ", BreakTextList.Distinct()) +
                   (!BreakTextList.Any()
                       ? string.Empty
                       : "$" + LsType + "$" +
                         string.Join(" ", LsNameList.Distinct().ToList().GroupUserLsNames(out sorted)));
        }
    }
}
