/*
 * Holds a first item, a last item and the list of segments as one mutable record.
 */
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using System.Collections.Generic;

namespace ModulesLibrary.utils
{
    public class CabJournItemInfo
    {
        public CabJournItemInfo(BaseItemDwg firstItem, BaseItemDwg lastItem, List<LsSegment> segments)
        {
            FirstItem = firstItem;
            LastItem = lastItem;
            Segments = segments;
        }
        public CabJournItemInfo()
        {
            // Only Segments is set here, so FirstItem and LastItem stay null while the list is
            // empty and ready to use.
            Segments = new List<LsSegment>();
        }
        public BaseItemDwg FirstItem { get; set; }
        public BaseItemDwg LastItem { get; set; }
        public List<LsSegment> Segments { get; set; }
    }
}
