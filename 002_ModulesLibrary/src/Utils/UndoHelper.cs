/*
 * Holds static undo state for each drawing, keyed by drawing id: the block being recorded now, a
 * stack of finished blocks, cable replacement maps and lists of handles to erase on redo.
 * InitDwgUndoData creates any entries that are missing. SetUndoBlockState opens a block with true
 * and closes it with false; closing pushes the current block onto that drawing's stack.
 * ClearAllUndoStack resets one drawing and can leave a single block that holds only a message.
 */
using System.Collections.Generic;

namespace ModulesLibrary.utils
{
    public static class UndoHelper
    {
        public static List<string> IgnoreCommandUndoList { get; set; } = new List<string> { "u", "undo" };
        public static Dictionary<string, List<string>> EraseHandlesOnRedo  { get; set; } = new Dictionary<string, List<string>>();
        public static bool IsEnabledAddStackCommand  { get; set; } = true;
        /// <summary>
        /// The outer key is the drawing id. The inner map goes from a cable handle to the handles
        /// that replaced it, and DwgUndoBlockInfo reads it and removes entries as it uses them.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<string>>> ReplaceCabDict { get; set; } = new Dictionary<string, Dictionary<string, List<string>>>();
        public static Dictionary<string, ExtendedStack<DwgUndoBlockInfo>> UndoBlocksStackDict { get; set; } = new Dictionary<string, ExtendedStack<DwgUndoBlockInfo>>();
        public static Dictionary<string, DwgUndoBlockInfo> CurrentDwgUndoBlockInfos { get; set; } = new Dictionary<string, DwgUndoBlockInfo>();

        /// <summary>
        /// The value "all" clears every drawing. Any other id removes only that drawing's entries,
        /// and keys that are not present are skipped.
        /// </summary>
        public static void ClearUndoData(string dwgId = "all")
        {
            if (dwgId == "all")
            {
                CurrentDwgUndoBlockInfos.Clear();
                ReplaceCabDict.Clear();
                UndoBlocksStackDict.Clear();
                EraseHandlesOnRedo.Clear();
                return;
            }
            if (CurrentDwgUndoBlockInfos.ContainsKey(dwgId))
                CurrentDwgUndoBlockInfos.Remove(dwgId);
            if (ReplaceCabDict.ContainsKey(dwgId))
                ReplaceCabDict.Remove(dwgId);
            if (UndoBlocksStackDict.ContainsKey(dwgId))
                UndoBlocksStackDict.Remove(dwgId);
            if (EraseHandlesOnRedo.ContainsKey(dwgId))
                EraseHandlesOnRedo.Remove(dwgId);
        }

        /// <summary>
        /// Adds only missing entries, so calling it again keeps existing stacks and maps. The
        /// current block starts as null.
        /// </summary>
        public static void InitDwgUndoData(string dwgId)
        {
            if (!CurrentDwgUndoBlockInfos.ContainsKey(dwgId))
                CurrentDwgUndoBlockInfos.Add(dwgId, null);
            if (!ReplaceCabDict.ContainsKey(dwgId))
                ReplaceCabDict.Add(dwgId, new Dictionary<string, List<string>>());
            if (!UndoBlocksStackDict.ContainsKey(dwgId))
                UndoBlocksStackDict.Add(dwgId, new ExtendedStack<DwgUndoBlockInfo>());
            if (!EraseHandlesOnRedo.ContainsKey(dwgId))
                EraseHandlesOnRedo.Add(dwgId, new List<string>());
        }

        public static void SetUndoBlockState(bool isStartRecordUndoBlock, string dwgId, string langugeCall = "C#", string commandName="")
        {
            // This is false only when a block is opened from a lisp call; any other open, and
            // every close, sets it to true.
            IsEnabledAddStackCommand = langugeCall != "lisp" || !isStartRecordUndoBlock;
            // Opening a block sets the current info to null, so a block that was never closed is
            // dropped.
            if (isStartRecordUndoBlock)
            {
                if (CurrentDwgUndoBlockInfos.ContainsKey(dwgId))
                    CurrentDwgUndoBlockInfos[dwgId] = null;
                else
                    CurrentDwgUndoBlockInfos.Add(dwgId, null);
            }
            else if (CurrentDwgUndoBlockInfos.ContainsKey(dwgId) && UndoBlocksStackDict.ContainsKey(dwgId))
            {
                // Pushes the current info even if it is still null. This needs entries in both
                // dictionaries; if either is missing, nothing is pushed.
                UndoBlocksStackDict[dwgId].Push(CurrentDwgUndoBlockInfos[dwgId]);
                CurrentDwgUndoBlockInfos[dwgId] = null;
            }
        }

        /// <summary>
        /// The order matters. Clearing and then calling InitDwgUndoData makes sure the entries
        /// exist before SetUndoBlockState and the indexer below use them. Given a message, the
        /// stack ends up with exactly one block, which has no handles.
        /// </summary>
        public static void ClearAllUndoStack(string dwgId, string message = null)
        {
            ClearUndoData(dwgId);
            InitDwgUndoData(dwgId);
            AcDbHelper.ClearAcadUndoStack();
            if (message != null)
            {
                SetUndoBlockState(true, dwgId);
                CurrentDwgUndoBlockInfos[dwgId] = new DwgUndoBlockInfo(dwgId) { Message = message };
                SetUndoBlockState(false, dwgId);
            }
        }
    }
    
}
