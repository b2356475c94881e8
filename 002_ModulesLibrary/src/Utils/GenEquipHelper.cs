/*
 * Keeps the project's copies of the XML libraries in step with the base set, and does the
 * bookkeeping for objects copied in the drawing. UpdateProjectLibs copies a base library into the
 * project folder when its version attribute differs. CopyItem runs for each copied drawing object:
 * it gives the copy a new key and handle, files cable segments as line copies in
 * GlobalNames.CopyLsList, and queues other items' old/new handle pairs in
 * GlobalNames.CopyEquipsHandlePairs. CopyEquips takes pairs of that shape, picks new position
 * names, writes them to block attributes through SetPositNames, and copies the equipment records
 * in the equipment database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;

namespace ModulesLibrary.utils
{
    public static class GenEquipHelper
    {
        public static List<BaseNamedEquipment> EquipMainPosNameInfos { get; set; } =
            new List<BaseNamedEquipment>();

        public static List<BaseNamedEquipment> EquipToUpdatePosName { get; set; } =
            new List<BaseNamedEquipment>();

        /// <summary>
        /// The file named "_" is a key file and is copied unconditionally. It is copied only when
        /// the equipment-library step returned true, which happens when a project is open and the
        /// base equipment library exists, even if that library's versions already matched.
        /// </summary>
        public static void UpdateProjectLibs(bool isUpdateAnyWay = false)
        {
            if (UpdateProjectLib("db_equip.xml", isUpdateAnyWay, false))
            {
                UpdateProjectLib("_", isUpdateAnyWay, true);
            }

            UpdateProjectLib("db_scheme.xml", isUpdateAnyWay);
            UpdateProjectLib("db_fittings.xml", isUpdateAnyWay);
        }

        /// <summary>
        /// Returns false when no project is open (CurrentProjectDirPath is "none") or when the base
        /// file in the _RCL folder under Utils.AssemblyDirectoryParent is missing. Otherwise it
        /// returns true, whether or not a copy was made.
        /// </summary>
        private static bool UpdateProjectLib(string fileName, bool isUpdateAnyWay, bool isKeyFile = false)
        {
            var baseLibPath = Path.Combine(Path.Combine(Utils.AssemblyDirectoryParent, "_RCL"), fileName);

            if (GlobalNames.CurrentProjectDirPath == "none")
                return false;

            if (!File.Exists(baseLibPath))
            {
                Application.DocumentManager.MdiActiveDocument.Editor
                    .WriteMessage("Не найден файл библиотеки.\n" + baseLibPath + "\n");
                Logger.Info("Не найден файл библиотеки.\n" + baseLibPath);
                return false;
            }

            var projectLibPath = Path.Combine(GlobalNames.ProjectLibDirectoryPath, fileName);

            // Key files skip the version check and are overwritten every time.
            if (isKeyFile)
            {
                File.Copy(baseLibPath, projectLibPath, true);
                Logger.Info("Файл ключ " + fileName + " успешно обновлен.");
            }
            else
            {
                // Stays empty when the project file is missing, so it differs from any non-empty
                // base version and the file gets copied. Both files need a root element with a
                // version attribute, because otherwise Attribute returns null and .Value throws.
                var projectLibVersion = "";
                if (File.Exists(projectLibPath))
                {
                    projectLibVersion = XDocument.Load(projectLibPath).Root.Attribute("version").Value;
                }

                var baseLibVersion = XDocument.Load(baseLibPath).Root.Attribute("version").Value;

                // Versions are compared as plain strings, not as numbers. Base "4" against project
                // "3" triggers a copy and logs "from 3 to 4", and so would "4" against "04".
                if (isUpdateAnyWay || projectLibVersion != baseLibVersion)
                {
                    File.Copy(baseLibPath, projectLibPath, true);

                    if (isUpdateAnyWay)
                        Application.DocumentManager.MdiActiveDocument.Editor
                            .WriteMessage("Библиотека проекта " + fileName + " успешно обновлена \n");
                    else
                        Application.DocumentManager.MdiActiveDocument.Editor
                            .WriteMessage(string.Format(
                                "Библиотека проекта " + fileName + " успешно обновлена с версии {0} до версии {1}. \n", projectLibVersion, baseLibVersion));

                    Logger.Info(string.Format("Библиотека проекта " + fileName + " успешно обновлена с версии {0} до версии {1}.", projectLibVersion, baseLibVersion));
                }
            }

            return true;
        }

        /// <summary>
        /// Takes pairs of (source handle, new handle). An empty list returns at once.
        /// </summary>
        public static void CopyEquips(List<KeyValuePair<string, string>> copyEquipsHandlePairs)
        {
            if (!copyEquipsHandlePairs.Any())
                return;

            // One query fetches all source records by handle. Pairs whose source is not found are
            // skipped in the loop below.
            var equips = GenXmlHelper.GetEquipments(new List<SearchCondit>
            {
                new SearchCondit("handle", copyEquipsHandlePairs.Select(x => x.Key).ToList())
            });

            var copyEqipInfos = new List<CopyEqipInfo>();

            var equipHandlePosNameDict = new Dictionary<string, string>();

            // Existing position names are read only when at least one fetched item is named
            // equipment that is not an address, because only those add their new name to this list
            // below.
            var exsitingEquipsPosNames = equips.Any() && equips.Any(x => x is BaseNamedEquipment && !((BaseNamedEquipment)x).IsAddress)
                ? GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "positName")
                : new List<string>();

            foreach (var copyEquipsHandlePair in copyEquipsHandlePairs)
            {
                var newEquipHandle = copyEquipsHandlePair.Value;

                var equip = equips.FirstOrDefault(x => x.Handle == copyEquipsHandlePair.Key);
                if (equip == null)
                    continue;

                var attrs = new List<KeyValuePair<string, string>>();

                if (equip is BaseNamedEquipment baseNamedEquipment)
                {
                    string newAdressName = "";
                    // The list passed in grows with each new name, so later copies in the same
                    // batch see names chosen earlier. Address-type equipment does not add its
                    // name.
                    var newPosName = baseNamedEquipment.GetCopyPositName(out newAdressName, exsitingEquipsPosNames);

                    if(!baseNamedEquipment.IsAddress)
                        exsitingEquipsPosNames.Add(newPosName);

                    // Keyed by the new handle. Dictionary.Add throws if the same new handle
                    // appears twice in the input.
                    equipHandlePosNameDict.Add(newEquipHandle, equip.ModelPositName(newPosName));

                    // These overrides travel with the copy to CopyItemsInDb. Image, copy group and
                    // location are passed as null. id gets the new address name only for
                    // IEquipTelep items, and positName gets the new name. Unnamed equipment is
                    // copied with an empty list.
                    attrs.AddRange(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("ImageId", null),
                        new KeyValuePair<string, string>("copyGroupId", null),
                        new KeyValuePair<string, string>("location", null),
                        new KeyValuePair<string, string>("id", equip is Interfaces.IEquipTelep ? newAdressName : null),
                        new KeyValuePair<string, string>("positName", newPosName)
                    });

                }

                // A port-connectible item has its new entity queued in
                // AcDbHelper.InsertEquipObjectIds, but only when segments are not being copied and
                // the new handle resolves to an entity.
                if (equip is Interfaces.IPortConnectible && !GlobalNames.IsCopySegments &&
                    newEquipHandle.IsHandleValid(out var ent))
                {
                        AcDbHelper.InsertEquipObjectIds.Add(ent);
                }

                copyEqipInfos.Add(new CopyEqipInfo(equip.Handle, copyEquipsHandlePair.Value, attrs));
            }

            // Block attributes are set first, then the database records for the whole batch are
            // copied in one call.
            SetPositNames(equipHandlePosNameDict);
            GenXmlHelper.CopyItemsInDb(copyEqipInfos, GlobalNames.EquipDbFilePath);
        }

        /// <summary>
        /// Writes position-name attributes in the active document with undo recording switched off.
        /// DisableUndoRecording(!isUndoRecording) restores the earlier state: if recording was on
        /// it passes false and turns recording back on, and if it was off it stays off.
        /// </summary>
        public static void SetPositNames(Dictionary<string, string> posNamesDict)
        {
            var docName = Application.DocumentManager.MdiActiveDocument.Name;
            var dwg = HostApplicationServices.WorkingDatabase;
            var isUndoRecording = dwg.UndoRecording;
            dwg.DisableUndoRecording(true);
            AcDbHelper.SetBlocksAttr(AcDbHelper.AttrNamePositName, docName, posNamesDict);
            dwg.DisableUndoRecording(!isUndoRecording);        
        }

        /// <summary>
        /// Shared by all CopyItem calls. Each call that reaches the key step takes the next value,
        /// reduced modulo 99 to 0..98, so up to 99 consecutive copies made under the same clock
        /// reading still get different keys.
        /// </summary>
        private static int _handlePartCounter = 0;

        /// <summary>
        /// Handles one object copied into the drawing. It returns early unless a transaction can be
        /// opened, the object lies in model space, it carries the project marker and a handled type
        /// tag, and it has a TimeFirstInsert value. That value links the object to its database
        /// record. The copy gets a fresh key and a new handle of the form handle#key.
        /// </summary>
        public static void CopyItem(string dwgPath, DBObject dbObj, bool isCopyFloors = false,
            bool isCopyImage = false)
        {
            var curDwg = HostApplicationServices.WorkingDatabase;

            var result = true;
            // An empty transaction is started and committed. If either step throws, the method
            // returns without doing anything.
            try
            {
                var tr = curDwg.TransactionManager.StartTransaction();
                using (tr)
                    tr.Commit();
            }
            catch (Exception)
            {
                result = false;
            }
            if (!result)
                return;
            if (SymbolUtilityServices.GetBlockModelSpaceId(curDwg) != (dbObj.OwnerId))
                return;
            // Removing the handler before adding it keeps a single EntOnErased subscription when
            // the same object passes through here more than once.
            dbObj.Erased -= AcDbHelper.EntOnErased;
            dbObj.Erased += AcDbHelper.EntOnErased;
            var project = XData.Get(dbObj, XDataTypeCode.ProjectInfo, "selvetra");
            if (project == null || project.ToLower().Trim() != "selvetra")
                return;
            var thisXdata = XData.Get(dbObj, XDataTypeCode.SomeXdata);
            if (thisXdata == null)
                return;
            var xData = thisXdata.ToLower().Trim();
            // Only these tags pass: exactly "ugo", ItemTypes.Box or ItemTypes.Break, or a tag that
            // starts with ItemTypes.Riser, "cable", ItemTypes.Unit, ItemTypes.Cabinet or
            // ItemTypes.Floor.
            if (xData != "ugo" && xData != ItemTypes.Box &&
                xData != ItemTypes.Break && !xData.StartsWith(ItemTypes.Riser) &&
                !xData.StartsWith("cable") &&
                !xData.StartsWith(ItemTypes.Unit) && !xData.StartsWith(ItemTypes.Cabinet) &&
                !xData.StartsWith(ItemTypes.Floor))
                return;
            var docId = DwgHelper.GetDwgId(dwgPath);
            var baseTimeFirstInsert = XData.Get(dbObj, XDataTypeCode.TimeFirstInsert);
            if (baseTimeFirstInsert == null)
            {
                return;
            }

            // CDATE is AutoCAD's current date and time as a real number, and with the invariant
            // culture its text splits on '.' into two digit groups. Any other number of parts,
            // such as a value with no fraction, stops the copy.
            var cdate = Convert.ToString(Application.GetSystemVariable("CDATE"), CultureInfo.InvariantCulture).Split('.');
            if (cdate.Count() != 2)
                return;
            // The modulo binds before the concatenation. Fraction digits "1234" with counter 7
            // give "1" + "1234" + "7" = "112347". The leading 1 keeps any leading zeros of the
            // fraction when the key is later parsed as an int.
            var timeFirstInsert = "1" + cdate[1] + _handlePartCounter++ % 99;
            var newHandle = dbObj.Handle + "#" + timeFirstInsert;

            // Undo bookkeeping is updated only for documents already registered in
            // CurrentDwgUndoBlockInfos, and a null entry is replaced by a fresh DwgUndoBlockInfo.
            // Cable handles and all other handles go to separate lists.
            if (UndoHelper.CurrentDwgUndoBlockInfos.ContainsKey(docId))
            {
                var undoBlockInfo = UndoHelper.CurrentDwgUndoBlockInfos[docId] ?? new DwgUndoBlockInfo(docId);

                if (xData.StartsWith("cable"))
                    undoBlockInfo.HandlesCables.Add(newHandle);
                else
                    undoBlockInfo.HandlesNotCables.Add(newHandle);

                UndoHelper.CurrentDwgUndoBlockInfos[docId] = undoBlockInfo;
            }

            // Every copy that gets this far is queued in HandlesToFlattenZ, including ones whose
            // database lookup fails below.
            GlobalNames.HandlesToFlattenZ.Add(newHandle);

            if (xData.StartsWith("cable"))
            {
                // Typical-floor copy: the source line in TypicalFloorsData.BaseLsList is found by
                // matching the key after '#' in a segment handle. The copied segment is filed
                // under the new line name that NewLsInfoDict maps for that line.
                if (isCopyFloors)
                {
                    var floor =
                        TypicalFloorsData.BaseLsList.FirstOrDefault(
                            x => x.Segments.Any(y => y.Handle.Split('#')[1] == baseTimeFirstInsert));
                    if (floor != null && TypicalFloorsData.NewLsInfoDict.ContainsKey(floor.Name))
                    {
                        var newLsInfo = TypicalFloorsData.NewLsInfoDict[floor.Name];

                        // A line with no copy group gets one from Utils.GetFirstFreeName over the
                        // copyGroupId values already in the line database. It is written back, so
                        // later segments of the same line reuse it.
                        if (floor.CopyGroupId == string.Empty)
                        {
                            var exsitingLinesGroupIds = GenXmlHelper.GetAttrListTag(GlobalNames.LsDbFilePath,
                                "CommunicLines", "CommunicLine", "copyGroupId");
                            floor.CopyGroupId = Utils.GetFirstFreeName(10000, exsitingLinesGroupIds.ToList(), "");
                            floor.UpdateInDb("copyGroupId", floor.CopyGroupId);
                        }

                        var copySegment = new LsSegment(floor.Segments.First(y =>
                            y.Handle.Split('#')[1] == baseTimeFirstInsert))
                        {
                            LsName = newLsInfo.Name,
                            Handle = newHandle,
                            CopyGroupId = floor.CopyGroupId,
                            DwgId = docId,
                            Location = TypicalFloorsData.CurTypicalFloor.Location,
                            IsChangeUserLsName = floor.HasUserLsMask,
                        };

                        // GlobalNames.CopyLsList holds one Ls per name, and segments copied for
                        // the same line name collect on the first entry created.
                        Ls copyLsInfo = null;

                        if (GlobalNames.CopyLsList.Any(x => x.Name == newLsInfo.Name))
                        {
                            copyLsInfo = GlobalNames.CopyLsList.First(x => x.Name == newLsInfo.Name);
                        }
                        else
                        {
                            copyLsInfo = new Ls(newLsInfo.UserName, newLsInfo.Name,
                                newLsInfo.Type, string.Empty, floor.CopyGroupId,
                                new List<LsSegment>(), false,
                                floor.HasUserLsMask, "");
                            GlobalNames.CopyLsList.Add(copyLsInfo);
                        }

                        copyLsInfo.Segments.Add(copySegment);
                    }
                }
                else
                {
                    // Ordinary copy: the full segment handle is looked up in the line database by
                    // its key part. If none is found, the drawing is flagged for cleanup and the
                    // method returns before the new key is written to the object.
                    var fullHandle = GenXmlHelper.GetHandleByPart(GlobalNames.LsDbFilePath, baseTimeFirstInsert);

                    if (fullHandle == string.Empty)
                    {
                        GlobalNames.IsNeedCleanFromBadObjects = true;
                        return;
                    }

                    var baseSegment = GenXmlHelper.GetLsSegmByCableHandle(GlobalNames.LsDbFilePath,
                        fullHandle);

                    if (baseSegment != null)
                    {
                        if (!GlobalNames.CopyLsNames.Contains(baseSegment.LsName))
                            GlobalNames.CopyLsNames.Add(baseSegment.LsName);

                        // The copy keeps its source's line name, so it joins that line. Copy group
                        // and location are cleared, and the line name is recorded once in
                        // CopyLsNames.
                        var copySegment = new LsSegment(baseSegment)
                        {
                            Handle = newHandle,
                            CopyGroupId = string.Empty,
                            DwgId = docId,
                            Location = null,
                        };

                        Ls copyLsInfo = null;

                        if (GlobalNames.CopyLsList.Any(x => x.Name == baseSegment.LsName))
                        {
                            copyLsInfo = GlobalNames.CopyLsList.First(x => x.Name == baseSegment.LsName);
                        }
                        else
                        {
                            copyLsInfo = new Ls(string.Empty, baseSegment.LsName,
                                baseSegment.LsType, string.Empty, string.Empty,
                                new List<LsSegment>(), false, false, "");
                            GlobalNames.CopyLsList.Add(copyLsInfo);
                        }

                        copyLsInfo.Segments.Add(copySegment);
                    }
                }
            }
            else
            {
                // Ugo and cabinet items are read from the equipment database, and all other
                // non-cable types from the fittings database.
                var itemDbPath = (xData == "ugo" || xData.StartsWith(ItemTypes.Cabinet))
                    ? GlobalNames.EquipDbFilePath
                    : GlobalNames.FittingsDbFilePath;

                var itemInfo = GenXmlHelper.GetItemByHandle(baseTimeFirstInsert, itemDbPath, false, true);
                if (itemInfo != null)
                {
                    // Floor copies skip this queue. Otherwise the pair (source handle, new handle)
                    // is saved in the form CopyEquips takes.
                    if (!isCopyFloors)
                        GlobalNames.CopyEquipsHandlePairs.Add(new KeyValuePair<string, string>(itemInfo.Handle, newHandle));

                    itemInfo.Copy(isCopyImage, isCopyFloors, newHandle);
                }
                else
                {
                    // A missing item does not return, unlike a missing segment, so the new key is
                    // still written below.
                    GlobalNames.IsNeedCleanFromBadObjects = true;
                }
            }

            // The object's TimeFirstInsert is replaced by the new key with undo recording off, and
            // recording is restored as in SetPositNames. From here on the object points at its own
            // record handle#key rather than the source's.
            var undoEnabled = curDwg.UndoRecording;
            curDwg.DisableUndoRecording(true);
            XData.Set(dbObj.ObjectId, XDataTypeCode.TimeFirstInsert, int.Parse(timeFirstInsert));
            curDwg.DisableUndoRecording(!undoEnabled);
        }

    }

    /// <summary>
    /// Describes one equipment copy: the source handle, the new handle, and the attribute overrides
    /// built in CopyEquips.
    /// </summary>
    public class CopyEqipInfo
    {
        public CopyEqipInfo(string oldHandle, string newHandle, List<KeyValuePair<string, string>> newAttr)
        {
            OldHandle = oldHandle;
            NewHandle = newHandle;
            NewAttr = newAttr;
        }
        public List<KeyValuePair<string, string>> NewAttr { get; private set; }
        public string NewHandle { get; private set; }
        public string OldHandle { get; private set; }
    }
}
