/*
 * Records one undo block for a drawing: the handles of non-cable objects, the handles of cables
 * and an optional message, all keyed by the drawing id. ToMyString joins these handles into one
 * string. Cable handles first go through UndoHelper.ReplaceCabDict for the same drawing, so a
 * cable that was replaced is reported by the handles that replaced it. Each replacement entry it
 * follows is removed from that shared map.
 */
using System.Collections.Generic;
using System.Linq;

namespace ModulesLibrary.utils
{
    public class DwgUndoBlockInfo
    {
        public string Message { get; set; }
        public List<string> HandlesCables { get; set; }
        public string DwgId { get; set; }
        public List<string> HandlesNotCables { get; set; }

        public DwgUndoBlockInfo(List<string> handlesNotCables, List<string> handlesCables, string dwgPath, string message=null)
        {
            HandlesNotCables = handlesNotCables;
            HandlesCables = handlesCables;
            DwgId = dwgPath;
            Message = message;
        }

        public DwgUndoBlockInfo(string dwgId, string message=null)
        {
            HandlesNotCables = new List<string>();
            HandlesCables = new List<string>();
            DwgId = dwgId;
            Message = message;
        }

        /// <summary>
        /// Example: HandlesNotCables ["A"], HandlesCables ["C1"], and the map holds C1→[C2,C3]; the
        /// result is "A||C3||C2". With no handles at all, the result is "none".
        /// </summary>
        public string ToMyString()
        {
            string returnString = "none";
            var handles = HandlesNotCables.Concat(GetExistsCabHandles(HandlesCables)).ToList();
            if (handles.Any())
            {
                returnString = string.Join("||", handles);
            }
            return returnString;
        }

        /// <summary>
        /// Treats a working copy as a stack and takes handles from its end. A replaced handle is
        /// swapped for its replacements, which are then resolved in turn, so chains are followed to
        /// the end. Each key is removed once it is used, so the loop ends even if replacements
        /// point back to earlier handles.
        /// </summary>
        private List<string> GetExistsCabHandles(List<string> cabHandles)
        {
            var existsCabHandles = new List<string>();
            if (UndoHelper.ReplaceCabDict.ContainsKey(DwgId))
            {
                // Works on a copy so that HandlesCables is not changed.
                var tempCabHandles = new List<string>(cabHandles);
                var replaceCabDict = UndoHelper.ReplaceCabDict[DwgId];
                while (tempCabHandles.Any())
                {
                    if (replaceCabDict.ContainsKey(tempCabHandles.Last()))
                    {
                        var replaceHandles = replaceCabDict[tempCabHandles.Last()];
                        replaceCabDict.Remove(tempCabHandles.Last());
                        tempCabHandles.Remove(tempCabHandles.Last());
                        tempCabHandles.AddRange(replaceHandles);
                    }
                    else
                    {
                        existsCabHandles.Add(tempCabHandles.Last());
                        tempCabHandles.Remove(tempCabHandles.Last());
                    }
                }
            }
            else
            {
                // If the drawing has no replacement map, the cable handles are returned unchanged,
                // as a new list.
                existsCabHandles = new List<string>(cabHandles);
            }
            return existsCabHandles;
        }
    }
}
