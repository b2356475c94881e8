/*
 * Exposes functions to AutoLISP for updating risers, looking up teleport ids, querying drawing
 * objects and toggling copy-related flags. Each function checks the count and LISP type of its
 * ResultBuffer arguments and returns early, or returns an empty or false result, when they do not
 * match. Work goes through GenXmlHelper against XML databases, or through static state in
 * TypicalFloorsData and GlobalNames that other code reads during copying. FloorCopy is meant to be
 * called with "start" before a floor copy and "end" after it: "start" fills TypicalFloorsData with
 * new line names and free equipment ids, and "end" clears them. Exceptions are logged and echoed
 * to the editor, not passed back to LISP.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

using System;
using System.Collections.Generic;
using System.Linq;

using ModulesLibrary.DWG;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using BRATENIX.forms;

namespace BRATENIX
{
    public partial class MyCommands
    {
        /// <summary>
        /// Takes four text arguments: old handle, new handle, new name and new manufacturer. It
        /// updates the riser record in the fittings database that is found by the old handle.
        /// </summary>
        [LispFunction("UpdateObjectInDb")]
        public void UpdateObjectInDb(ResultBuffer args)
        {
            try
            {
                if (args.AsArray().Count() != 4)
                    return;
                var arg1 = args.AsArray()[0];
                var arg2 = args.AsArray()[1];
                var arg3 = args.AsArray()[2];
                var arg4 = args.AsArray()[3];
                // All four arguments must be text; one non-text argument makes the call do
                // nothing.
                if (arg1.TypeCode != (short)LispDataType.Text || arg2.TypeCode != (short)LispDataType.Text
                    || arg3.TypeCode != (short)LispDataType.Text || arg4.TypeCode != (short)LispDataType.Text)
                    return;
                string oldHandle = arg1.Value.ToString();
                string newHandle = arg2.Value.ToString();
                string newName = arg3.Value.ToString();
                string newManufacturer = arg4.Value.ToString();

                // The article is looked up in the fittings library by the new name, so the stored
                // article matches the newly chosen library entry and not the old one.
                string libraryArticle = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsLibFilePath, new KeyValuePair<string, string>("ugoName", newName), "article", "EquipmentList", "Equipment");

                // The cast with "as" yields null for a missing record or for an item that is not a
                // Riser, and such items are left unchanged.
                Riser riser = GenXmlHelper.GetItemByHandle(oldHandle, GlobalNames.FittingsDbFilePath, false, false) as Riser;
                if (riser != null)
                {
                    // Name, article and brand are written in one call, and the handle is written
                    // after them.
                    riser.UpdateInDb(new Dictionary<string, string> { { "ugoName", newName }, { "article", libraryArticle }, { "brand", newManufacturer } }, false);
                    riser.UpdateInDb("handle", newHandle, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Ошибка метода {nameof(UpdateObjectInDb)}:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(UpdateObjectInDb)}: {ex.Message}\n");
            }
        }

        /// <summary>
        /// The first argument is a text flag. "start" also needs a second text argument holding the
        /// target floor number, and "end" takes no further value. Any other flag or argument count
        /// does nothing.
        /// </summary>
        [LispFunction("FloorCopy")]
        public void FloorCopy(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() != 1 && args.AsArray().Count() != 2)
                        return;
                    var arg = args.AsArray()[0];
                    if (arg.TypeCode != (short)LispDataType.Text)
                        return;
                    var flag = arg.Value.ToString().Trim();
                    // A "start" call without the floor number does not enter this branch and does
                    // not match "end" either, so it is silently ignored.
                    if (flag == "start" && args.AsArray().Count() == 2)
                    {
                        var arg2 = args.AsArray()[1];
                        if (arg2.TypeCode != (short)LispDataType.Text)
                            return;
                        // Int32.Parse throws on non-numeric text. That happens before any shared
                        // state is changed, so the catch below only logs it.
                        int belongsToNum = Int32.Parse(arg2.Value.ToString().Trim());

                        // The new Floor becomes the current typical floor, and the naming steps
                        // below read its HasUserLsMask, Location and GetNoAddressLsName.
                        TypicalFloorsData.CurTypicalFloor = new Floor(belongsToNum, TypicalFloorsData.BaseTypicalFloor, DwgHelper.GetDwgId());
                        // Per-copy collections are emptied so names and counters from a previous
                        // copy do not carry over into this one.
                        TypicalFloorsData.NewLsInfoDict.Clear();
                        TypicalFloorsData.ImageEquipDict.Clear();
                        TypicalFloorsData.ImageEquipPosNames.Clear();
                        GlobalNames.NewTelepIds.Clear();
                        // IsFloorCopy stays true until a later "end" call resets it.
                        TypicalFloorsData.IsFloorCopy = true;
                        TypicalFloorsData.CurFloorLastNum.Clear();
                        TypicalFloorsData.LsByTextCntDict.Clear();

                        // copy ls info
                        List<string> freeLsNames = new List<string>();
                        // freeLsNames and freeUserNames collect names already handed out in this
                        // run. They are merged with the names in CopyLsList, so two base lines
                        // never receive the same new name.
                        List<string> freeUserNames = new List<string>();

                        // This type-to-text map is used only in the last naming branch. A line
                        // type missing from it raises KeyNotFoundException, which stops the loop
                        // with NewLsInfoDict only partly filled.
                        var lsNameByTypeTextDictInProgram = XmlConfigWorker.ReadValueDict(SettingsNames.SectionCommLines, 1);
                        foreach (var lsCur in TypicalFloorsData.BaseLsList)
                        {
                            // The internal name is always a free name for the line type, whatever
                            // branch picks the user name below.
                            string freeLsName = Ls.GetFreeName(lsCur.Type, freeLsNames.Concat(GlobalNames.CopyLsList.Select(x => x.Name)).ToList());
                            freeLsNames.Add(freeLsName);

                            string freeUserName;
                            // Three ways to pick the user name: an Als reuses the free internal
                            // name; interface types, or a floor without a user mask, shift the
                            // trailing number by the floor difference; all others get a numbered
                            // name per line text from the current floor.
                            if (lsCur is Als) // если адресный
                            {
                                freeUserName = Ls.GetFreeName(lsCur.Type, freeUserNames.Concat(GlobalNames.CopyLsList.Select(x => x.UserName)).ToList(), freeLsName, true);
                            }
                            else if (lsCur.Type == "interface_485" || lsCur.Type == "interface_eth" ||
                                     lsCur.Type == "interface_usb" || lsCur.Type == "interface_wiegand" ||
                                     !TypicalFloorsData.CurTypicalFloor.HasUserLsMask)
                            {
                                // Worked case: base floor 2, current floor 5, user name "Line3"
                                // gives lastNum 3 and floorDif 3, so the requested name is "Line"
                                // + 6 = "Line6". A name whose LastNum is null counts as 0.
                                int lastNum = lsCur.UserName.LastNum() ?? 0;
                                int floorDif = TypicalFloorsData.CurTypicalFloor.Location.FloorNum -
                                               TypicalFloorsData.BaseTypicalFloor.Location.FloorNum;
                                // The test is on the shifted number, so a result of exactly 0 is
                                // still accepted. For base floor 5, current floor 2 and "Line1",
                                // the sum is 1 - 3 = -2, and the else branch is taken.
                                if (lastNum + floorDif >= 0) // если текущий этаж - высота ориентира > 0
                                {
                                    string addUserName = lsCur.UserName.RemoveFromEnd(lastNum.ToString()) +
                                                         (floorDif + lastNum);
                                    freeUserName = Ls.GetFreeName(lsCur.Type,
                                        freeUserNames.Concat(
                                            GlobalNames.CopyLsList.Select(x => x.UserName)).ToList(),
                                        addUserName, true);
                                    // GetFreeName may return a different name when the requested
                                    // one is taken. That change is only reported in ErrorInfo; it
                                    // does not stop the copy.
                                    if (freeUserName != addUserName)
                                    {
                                        ErrorInfo.Add($"Имя {addUserName} занято, ЛС на {belongsToNum} этаже было назначено имя {freeUserName}");
                                    }
                                }
                                else // если же  < 0, то назначим не адресное имя
                                {
                                    // The fallback asks for the internal name as the user name, so
                                    // the line still gets a unique, if non-numbered, name.
                                    freeUserName = Ls.GetFreeName(lsCur.Type,
                                        freeUserNames.Concat(
                                            GlobalNames.CopyLsList.Select(x => x.UserName)).ToList(),
                                        freeLsName, true);
                                    ErrorInfo.Add($"Для ЛС {lsCur.UserName} на базовом этаже не может быть назначено подходящее имя на {belongsToNum} этаже, поэтому было назначено имя {freeUserName}");
                                }
                            }
                            else
                            {
                                // The counter per line text numbers lines that share a text on
                                // this floor. Two base lines of types mapped to the same text get
                                // counts 1 and 2, and so different requested names.
                                string lsText = lsNameByTypeTextDictInProgram[lsCur.Type];
                                if (TypicalFloorsData.LsByTextCntDict.ContainsKey(lsText))
                                {
                                    TypicalFloorsData.LsByTextCntDict[lsText] += 1;
                                }
                                else
                                {
                                    TypicalFloorsData.LsByTextCntDict.Add(lsText, 1);
                                }

                                string addUserName = TypicalFloorsData.CurTypicalFloor.GetNoAddressLsName(lsText, TypicalFloorsData.LsByTextCntDict[lsText]);
                                freeUserName = Ls.GetFreeName(lsCur.Type,
                                    freeUserNames.Concat(GlobalNames.CopyLsList.Select(x => x.UserName)).ToList(),
                                    addUserName, true);
                                if (freeUserName != addUserName)
                                {
                                    ErrorInfo.Add($"Имя {addUserName} занято, ЛС на {belongsToNum} этаже было назначено имя {freeUserName}");
                                }
                            }
                            freeUserNames.Add(freeUserName);
                            // Keyed by the base line's internal name so that later copy steps can
                            // map each base line to its new names. A duplicate base name would
                            // make Dictionary.Add throw.
                            TypicalFloorsData.NewLsInfoDict.Add(lsCur.Name, new Ls(freeUserName, freeLsName, lsCur.Type));
                        }

                        //copy equip info
                        var imageIdList = TypicalFloorsData.ImageEquipGroups.Any()
                            ? GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment",
                                "ImageId")
                            : new List<string>();
                        foreach (List<string> equipGroup in TypicalFloorsData.ImageEquipGroups)
                        {
                            // Each chosen id is added to the taken list right away, so the next
                            // group cannot get the same id.
                            string freeStringId = Utils.GetFirstFreeName(numLength: 10000, freeNames: imageIdList);
                            imageIdList.Add(freeStringId);
                            // The guard skips a group instead of throwing when its id is already a
                            // key.
                            if (!TypicalFloorsData.ImageEquipDict.ContainsKey(freeStringId))
                                TypicalFloorsData.ImageEquipDict.Add(freeStringId, equipGroup);
                        }

                        // Same allocation for marker groups, using the "id" attribute.
                        // MrkEquipDict is not emptied in this branch, so keys left from an earlier
                        // "start" cause those groups to be skipped.
                        var stringIdList = TypicalFloorsData.MrkEquipsGroup.Any()
                            ? GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "id")
                            : new List<string>();
                        foreach (List<string> equipGroup in TypicalFloorsData.MrkEquipsGroup)
                        {
                            string freeStringId = Utils.GetFirstFreeName(numLength: 10000, freeNames: stringIdList);
                            stringIdList.Add(freeStringId);
                            if (!TypicalFloorsData.MrkEquipDict.ContainsKey(freeStringId))
                                TypicalFloorsData.MrkEquipDict.Add(freeStringId, equipGroup);
                        }
                    }
                    else if (flag == "end")
                    {
                        // Resets the copy flag and clears the per-copy maps. CurTypicalFloor,
                        // NewTelepIds and CurFloorLastNum are not touched here; they are replaced
                        // or cleared by the next "start".
                        TypicalFloorsData.IsFloorCopy = false;
                        TypicalFloorsData.NewLsInfoDict.Clear();
                        TypicalFloorsData.ImageEquipDict.Clear();
                        TypicalFloorsData.MrkEquipDict.Clear();
                        TypicalFloorsData.ImageEquipPosNames.Clear();
                        TypicalFloorsData.LsByTextCntDict.Clear();
                        TypicalFloorsData.BaseFloorLastNum = null;
                    }
                }
                catch (Exception ex)
                {
                    // The arguments are logged with the error so a failed call can be reproduced.
                    Logger.Error(ex, $"Ошибка метода {nameof(FloorCopy)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(FloorCopy)}: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Only the exact text "1" or "0" changes GlobalNames.IsNativeCopy. Any other text leaves
        /// it as it was, and there is no trimming, unlike in FloorCopy.
        /// </summary>
        [LispFunction("SetNativeCopyFlag")]
        public void SetNativeCopyFlag(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 1)
                        return;
                    TypedValue arg = args.AsArray()[0];
                    if (arg.TypeCode != (short)LispDataType.Text)
                        return;
                    var flag = arg.Value.ToString();

                    if (flag == "1")
                    {
                        GlobalNames.IsNativeCopy = true;
                    }
                    else if (flag == "0")
                    {
                        GlobalNames.IsNativeCopy = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(SetNativeCopyFlag)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(SetNativeCopyFlag)}: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Returns the id of the record with the given handle, searching the fittings database
        /// first and the equipment database second. It returns an empty string for bad arguments,
        /// for a missing record or after an error.
        /// </summary>
        [LispFunction("GetTelepNameByHandle")]
        public string GetTelepNameByHandle(ResultBuffer args)
        {
            string telepName = String.Empty;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 1)
                        return telepName;
                    TypedValue arg = args.AsArray()[0];
                    if (arg.TypeCode != (short)LispDataType.Text)
                        return telepName;
                    string oldHandle = arg.Value.ToString();
                    
                    telepName = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsDbFilePath, 
                        new KeyValuePair<string, string>("handle", oldHandle), "id", "EquipmentList", "Equipment");
                    // The equipment database is searched only when the fittings lookup gives
                    // exactly an empty string.
                    if (telepName == String.Empty)
                    {
                        telepName = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipDbFilePath,
                            new KeyValuePair<string, string>("handle", oldHandle), "id", "EquipmentList", "Equipment");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(GetTelepNameByHandle)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(GetTelepNameByHandle)}: {ex.Message}\n");
                }
            }
            return telepName;
        }

        /// <summary>
        /// Runs only when called with no arguments; a call with any arguments does nothing. The
        /// update is forced through the isUpdateAnyWay flag.
        /// </summary>
        [LispFunction("rc-update-project-lib")]
        public void UpdateEquipLib(ResultBuffer args)
        {
            if (args == null)
            {
                try
                {
                    GenEquipHelper.UpdateProjectLibs(isUpdateAnyWay: true);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода rc-update-project-lib: ");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода rc-update-project-lib: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Returns false for bad arguments or after an error, as well as for a line found on one
        /// drawing or none.
        /// </summary>
        [LispFunction("IsOnSeveralDwg")]
        public static bool IsOnSeveralDwg(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 1)
                        return false;
                    TypedValue arg = args.AsArray()[0];
                    if (arg.TypeCode != (short)LispDataType.Text)
                        return false;
                    string handle = arg.Value.ToString();
                    // This is true only when the line of the cable with this handle has segments on
                    // more than one drawing in the lines database.
                    var dwgIdList = GenXmlHelper.GetDwgIdList(GlobalNames.LsDbFilePath, GenXmlHelper.GetAttrValueByCableHandle(GlobalNames.LsDbFilePath, handle, "lsName"));
                    // A line whose segments lie on two drawings returns true; one drawing, or none
                    // found, returns false.
                    return dwgIdList.Count > 1;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(IsOnSeveralDwg)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(IsOnSeveralDwg)}: {ex.Message}\n");
                }
            }

            return false;
        }


        /// <summary>
        /// Opens only when called with no arguments. ShowDialog is modal, so the LISP call returns
        /// only after the window is closed.
        /// </summary>
        [LispFunction("ShowHelpWindow")]
        public static void ShowHelpWindow(ResultBuffer args)
        {
            if (args == null)
            {
                try
                {
                    HelpForm helpForm = new HelpForm();
                    helpForm.ShowDialog();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(ShowHelpWindow)}:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(ShowHelpWindow)}: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// The LISP arguments are ignored. Errors from the cleanup are logged and shown in the
        /// editor instead of being thrown.
        /// </summary>
        [LispFunction("EraseBadObjects")]
        public static void EraseBadObjects(ResultBuffer args)
        {
            try
            {
                EraseBadObjects();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Ошибка метода {nameof(EraseBadObjects)}:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(EraseBadObjects)}: {ex.Message}\n");
            }
        }

        public static void EraseBadObjects()
        {
            // Nothing is erased for a drawing that is not part of a project.
            if (DwgHelper.IsDwgInProject())
            {
                // The drawing is cleaned first, and then the database records that belong to this
                // drawing's id.
                AcDbHelper.EraseBadObjDwg();
                string dwgId = DwgHelper.GetDwgId();
                //удаление объектов в проекте только на этой 1 машине, чтобы не было проблем с открытыми dwg у других пользователей
                AcDbHelper.EraseBadObjDb(new List<string> {dwgId});
            }
        }


        /// <summary>
        /// Takes a handle and a source flag: "1" selects the fittings database and anything else
        /// the equipment database. It returns the paired teleport's handle, cut at the first '#',
        /// as a single text value, or an empty buffer.
        /// </summary>
        [LispFunction("GetTelepPairObjectId")]
        public static ResultBuffer GetTelepPairObjectId(ResultBuffer args)
        {
            ResultBuffer retBufferObj = new ResultBuffer();
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 2)
                        return retBufferObj;
                    TypedValue arg0 = args.AsArray()[0];
                    TypedValue arg1 = args.AsArray()[1];
                    if (arg0.TypeCode != (short)LispDataType.Text || arg1.TypeCode != (short)LispDataType.Text)
                        return retBufferObj;
                    string handle = arg0.Value.ToString();
                    string src = arg1.Value.ToString();

                    Teleport telep = GenXmlHelper.GetItemByHandle(handle, src == "1" ? GlobalNames.FittingsDbFilePath : GlobalNames.EquipDbFilePath) as Teleport;
                    if (telep != null)
                    {
                        var groupmates = telep.Groupmate;
                        string idFromGroup = String.Empty;
                        // Only area teleports can produce a result. For other teleport kinds
                        // idFromGroup stays empty, and the buffer is returned empty.
                        AreaTeleport areaTeleport = telep as AreaTeleport;
                        if (areaTeleport != null)
                        {
                            var areaGroupmates = groupmates.OfType<AreaTeleport>().ToList();
                            // Worked cases: a border teleport with groupmates A (not border) and B
                            // (border) returns A, the first area groupmate. A non-border teleport
                            // with the same groupmates returns B, the first border groupmate. A
                            // non-border teleport with no border groupmates returns nothing.
                            if ((areaTeleport.IsBorder && areaGroupmates.Any())|| areaGroupmates.Any(x => x.IsBorder))
                            {
                                // Split('#')[0] keeps the part before the first '#'. A handle
                                // without '#' is returned whole.
                                idFromGroup = areaTeleport.IsBorder
                                    ? areaGroupmates.First().Handle.Split('#')[0]
                                    : areaGroupmates.First(x => x.IsBorder).Handle.Split('#')[0];
                            }
                        }

                        if (idFromGroup != String.Empty)
                        {
                            retBufferObj.Add(new TypedValue((short) LispDataType.Text, idFromGroup));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(GetTelepPairObjectId)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(GetTelepPairObjectId)}: {ex.Message}\n");
                }
            }
            return retBufferObj;
        }

        /// <summary>
        /// Takes one 3D point and returns the line segments found at that point in the current
        /// drawing as a LISP list of object ids. It returns an empty buffer when nothing is found
        /// or the argument is bad.
        /// </summary>
        [LispFunction("GetObjectIdsInPoint")]
        public static ResultBuffer GetObjectIdsInPoint(ResultBuffer args)
        {
            ResultBuffer retBufferObj = new ResultBuffer();
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 1)
                        return retBufferObj;
                    TypedValue arg0 = args.AsArray()[0];
                    if (arg0.TypeCode != (short)LispDataType.Point3d)
                        return retBufferObj;
                    Point3d point = (Point3d)arg0.Value;

                    List<string> handles = AcDbHelper.GetLsSegmentHandlesInPoint(DwgHelper.GetDwgId(), point);

                    // The list markers are added only when some handle was found. If every handle
                    // fails validation, the result is an empty list rather than an empty buffer.
                    if (handles.Count > 0)
                    {
                        retBufferObj.Add(new TypedValue((short)LispDataType.ListBegin));
                        foreach (string segmentHandle in handles)
                        {
                            ObjectId tmpId;
                            // Handles that do not resolve to an object id in the drawing are
                            // skipped, so the list can be shorter than the handle list.
                            if (segmentHandle.IsHandleValid(out tmpId))
                            {
                                retBufferObj.Add(new TypedValue((short)LispDataType.ObjectId, tmpId));
                            }
                        }
                        retBufferObj.Add(new TypedValue((short)LispDataType.ListEnd));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(GetObjectIdsInPoint)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(GetObjectIdsInPoint)}: {ex.Message}\n");
                }
            }
            return retBufferObj;
        }

        /// <summary>
        /// Only "1" or "0" changes IsCopyImage; any other text leaves the flag unchanged.
        /// </summary>
        [LispFunction("SetImageCopyFlag")]
        public void SetImageCopyFlag(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 1)
                        return;
                    TypedValue arg = args.AsArray()[0];
                    if (arg.TypeCode != (short)LispDataType.Text)
                        return;
                    var flag = arg.Value.ToString();

                    if (flag == "1")
                    {
                        IsCopyImage = true;
                    }
                    else if (flag == "0")
                    {
                        IsCopyImage = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(SetImageCopyFlag)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(SetImageCopyFlag)}: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Only "0" or "1" changes ToolTipIsEnabled; any other text leaves the setting unchanged.
        /// </summary>
        [LispFunction("TlTipIsEnabled")]
        public void TlTipIsEnabled(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length != 1)
                        return;
                    TypedValue arg = args.AsArray()[0];
                    if (arg.TypeCode != (short)LispDataType.Text)
                        return;
                    var flag = arg.Value.ToString();

                    if (flag == "0")
                    {
                        ToolTipIsEnabled = false;
                    }
                    else if (flag == "1")
                    {
                        ToolTipIsEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода {nameof(TlTipIsEnabled)}:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода {nameof(TlTipIsEnabled)}: {ex.Message}\n");
                }
            }
        }
    }
}
