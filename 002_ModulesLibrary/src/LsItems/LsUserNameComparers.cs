using System.Collections.Generic;
using ModulesLibrary.utils;

namespace ModulesLibrary.LsItems
{
    /// <summary>
    /// Orders lines by their user names with Utils.CompareUserLsNames, whose sign is reversed, so
    /// callers sort with OrderByDescending.
    /// </summary>
    public class LsUserNameComparer : IComparer<Ls>
    {
        public int Compare(Ls ls1, Ls ls2)
        {
            return utils.Utils.CompareUserLsNames(ls1?.UserName, ls2?.UserName);
        }
    }

    /// <summary>
    /// The same ordering for segments, by the user name of their line.
    /// </summary>
    public class LsSegmentUserNameComparer : IComparer<LsSegment>
    {
        public int Compare(LsSegment segment1, LsSegment segment2)
        {
            return utils.Utils.CompareUserLsNames(segment1?.UserLsName, segment2?.UserLsName);
        }
    }
}
