/*
 * Event handlers for AutoCAD application, editor, document and database events that act only on
 * drawings belonging to the current project. EdPointMonitor records the handles under the cursor,
 * and ComponentManager_ToolTipOpened later turns them into tooltip markup built from entity xdata
 * and the project XML databases. ed_SelectionAdded prunes the selection during COPY, CUTCLIP and
 * ERASE and may switch undo recording off; doc_CommanEnded, doc_CommandCancelled and
 * db_OnObjectErased switch it back on. doc_CommandWillStart stores the current command name, which
 * db_OnObjectErased reads, and it opens an undo block that the end and cancel handlers close.
 * db_BeginSave sets a flag on autosave that db_SaveCopmlete consumes to decide whether to create a
 * backup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Internal.Windows;
using JetBrains.Annotations;
using Microsoft.VisualBasic.FileIO;
using ModulesLibrary;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRATENIX
{
    public static class MyEvents
    {
        /// <summary>
        /// Tooltip markup wrapped in a root element, built in ComponentManager_ToolTipOpened and
        /// reset to empty by EdPointMonitor whenever the cursor is over at least one picked entity.
        /// </summary>
        public static string AppendTooltipText { get; set; } = string.Empty;
        /// <summary>
        /// Handle strings of the entities under the cursor, filled by EdPointMonitor and cleared
        /// both there and after each tooltip is built, so a tooltip is built only from the most
        /// recent hover.
        /// </summary>
        private static List<string> PointedObjectsHandles { get; } = new List<string>();

        /// <summary>
        /// Runs on every main window resize, but acts only when AutoCAD is minimized; any process
        /// whose name is in ComProcessNames and has a main window is minimized with it.
        /// </summary>
        public static void appEventMgr_ApplicationMainWindowSized([NotNull] object sender, EventArgs e)
        {
            // при минимизации AutoCAD сворачиваем окна com процессов
            if (Application.MainWindow.WindowState == Autodesk.AutoCAD.Windows.Window.State.Minimized)
                foreach (var proc in GlobalNames.ComProcessNames.SelectMany(Process.GetProcessesByName))
                    if (proc.MainWindowHandle != IntPtr.Zero)
                        Utils.ShowWindow(proc.MainWindowHandle, Utils.SW.SW_SHOWMINIMIZED);
        }

        public static void EdPointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Nothing is collected when tooltips are off in the plugin, when no point was
            // computed, or when the ROLLOVERTIPS system variable is 0, so the previous handle list
            // is kept in those cases.
            if (!MyCommands.ToolTipIsEnabled || !e.Context.PointComputed ||
                Application.GetSystemVariable("ROLLOVERTIPS").ToString() == "0") return;
            // Points typed at the keyboard are ignored, so only cursor hover feeds the tooltip.
            if ((e.Context.History & PointHistoryBits.FromKeyboard) == PointHistoryBits.FromKeyboard)
                return;
            // Cleared before the picked-entity check, so moving the cursor onto empty space leaves
            // the list empty and ComponentManager_ToolTipOpened then returns early.
            PointedObjectsHandles.Clear();
            var pickedEntities = e.Context.GetPickedEntities();
            if (pickedEntities == null || pickedEntities.Length == 0) return;
            // Reset only once there is something under the cursor, so old markup stays in place
            // while the cursor is over nothing.
            AppendTooltipText = string.Empty;
            foreach (var fsp in pickedEntities)
            {
                var ids = fsp.GetObjectIds();
                if (ids == null || ids.Length == 0)
                    continue;
                // Only valid ids are kept, stored as handle strings;
                // ComponentManager_ToolTipOpened resolves each one again in the working database
                // and skips any that no longer resolve.
                PointedObjectsHandles.AddRange(ids.Where(x => x.IsValid).Select(x => x.Handle.ToString()).ToList());
            }
        }

        public static void ComponentManager_ToolTipOpened([NotNull] object sender, EventArgs e)
        {
            // Requires ROLLOVERTIPS to be exactly "1", tooltips enabled, and at least one handle
            // collected by EdPointMonitor.
            if (Application.GetSystemVariable("ROLLOVERTIPS").ToString() != "1" || !MyCommands.ToolTipIsEnabled ||
                !PointedObjectsHandles.Any()) return;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = HostApplicationServices.WorkingDatabase;
            try
            {
                // The outer try covers drawings outside the project and a sender that is not a
                // ToolTip; both return without clearing the collected handles.
                if (!DwgHelper.IsDwgInProject(doc.Name)) return;
                if (!(sender is Autodesk.Internal.Windows.ToolTip tt)) return;
                var toolTip = string.Empty;
                var layersStr = string.Empty;
                var usedLayers = new List<string>();
                // The document is locked and a transaction opened only to read entities, so the
                // transaction is committed without changes, or aborted on error.
                using (doc.LockDocument())
                using (var t = db.TransactionManager.StartTransaction())
                    try
                    {
                        var lsSegments = new List<LsSegment>();
                        // Each handle must pass three xdata checks in turn (the project marker, a
                        // non-empty item type and a non-empty first-insert value), otherwise it is
                        // skipped silently.
                        foreach (var handle in PointedObjectsHandles)
                        {
                            if (!handle.IsHandleValid(out var id, db, false)) continue;
                            var ent = t.GetObject(id, OpenMode.ForRead) as Entity;
                            if (ent == null) continue;
                            var xDataList2 = XData.Get(ent, XDataTypeCode.ProjectInfo, "selvetra");
                            if (string.IsNullOrEmpty(xDataList2) || xDataList2.ToLower().Trim() != "selvetra")
                                continue;
                            var xDataList3 = XData.Get(ent, XDataTypeCode.SomeXdata);
                            if (string.IsNullOrEmpty(xDataList3))
                                continue;
                            var itemType = xDataList3.ToLower().Trim();
                            var xDataList4 = XData.Get(ent, XDataTypeCode.TimeFirstInsert);
                            if (string.IsNullOrEmpty(xDataList4))
                                continue;
                            // Key used in the XML databases: the entity handle, '#', and the
                            // first-insert xdata value; for example, handle 2A3F with value X
                            // gives "2A3F#X".
                            var gluedHandle = $@"{ent.Handle}#{xDataList4}";
                            // The layer header is added once, when the first entity passes the
                            // xdata checks, so its layer is listed even if the database lookup
                            // below finds nothing.
                            if (layersStr == string.Empty) layersStr = "<LineBreak/><Underline>Слои: </Underline>";
                            if (!usedLayers.Contains(ent.Layer))
                            {
                                usedLayers.Add(ent.Layer);
                                layersStr += ent.Layer + "<LineBreak/>";
                            }

                            // Each equipment or fitting item assigns toolTip, replacing earlier
                            // text, while floor polylines append to it; with several items under
                            // the cursor, the text comes from the last one matched.
                            if (itemType == "ugo" || itemType == ItemTypes.Break ||
                                itemType.StartsWith(ItemTypes.Riser) ||
                                itemType.StartsWith(ItemTypes.Unit) || itemType.StartsWith(ItemTypes.Cabinet))
                            {
                                // Cabinets and "ugo" items are looked up in the equipment
                                // database; breaks, risers and units are looked up in the fittings
                                // database.
                                var dbPath = itemType.StartsWith(ItemTypes.Cabinet) || itemType == "ugo"
                                    ? GlobalNames.EquipDbFilePath
                                    : GlobalNames.FittingsDbFilePath;
                                // A handle with no matching item record is skipped and leaves
                                // toolTip unchanged.
                                if (!(GenXmlHelper.GetItemByHandle(gluedHandle, dbPath, true) is BaseItemDb item)) continue;
                                toolTip = item.ToolTipDescription();
                            }
                            else if (itemType.StartsWith("cable"))
                            {
                                // Cable entities do not produce text here; their segments are
                                // gathered and rendered together after the loop.
                                var segment = GenXmlHelper.GetLsSegmByCableHandle(GlobalNames.LsDbFilePath, gluedHandle);
                                if (segment != null) lsSegments.Add(segment);
                            }
                            else if (id.ObjectClass == RXObject.GetClass(typeof(Polyline)))
                            {
                                var docName = doc.Name;
                                // Polyline xdata holds fields separated by "##": the type comes
                                // first, then type-specific values; an area needs only its name in
                                // field 1.
                                var param = xDataList3.Split(new[] {"##"}, StringSplitOptions.None);
                                var type = param[0].ToLower();
                                if (type == ItemTypes.Area)
                                    toolTip = new Area(param[1], docName).ToolTipDescription();
                                else if (type == ItemTypes.Floor && param.Length >= 5)
                                {
                                    var name = param[1];
                                    var addData = param[2];
                                    // Floor fields are name, extra data, an integer floor type and
                                    // an invariant-culture altitude; for example, parts name,
                                    // data, "2", "3.5" give floorType 2 and altitude 3.5, and a
                                    // failed parse of either one adds nothing.
                                    if (double.TryParse(param[4], NumberStyles.Any, CultureInfo.InvariantCulture,
                                            out var alt) && int.TryParse(param[3], out var floorType))
                                        toolTip += new Floor(floorType, alt, name, addData, DwgHelper.GetDwgId(docName))
                                            .ToolTipDescription();
                                }
                            }
                        }

                        // When any cable segment was found, toolTip is restarted with the cables
                        // header, so cable text replaces any item or floor text built above.
                        if (lsSegments.Count > 0)
                        {
                            toolTip = "<Bold>Кабели</Bold>";
                            // Segments are sorted by type and number, then reduced to one per
                            // LsName, so the same line reached through several cable entities is
                            // listed once.
                            var readyToShowList = lsSegments.SortByTypeAndSystemLsNum().DistinctBy(x => x.LsName);
                            foreach (var segment in readyToShowList)
                                toolTip += segment.ToolTipDescription();
                        }

                        t.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        // A failure inside the transaction is logged, and the text gathered before
                        // the failure is still shown below.
                        t.Abort();
                        Logger.Error(ex);
                    }

                // Handles are consumed here, so the next tooltip waits for a new hover.
                PointedObjectsHandles.Clear();
                // When no description was produced, the tooltip content is left as AutoCAD built
                // it.
                if (toolTip != string.Empty)
                {
                    // The trailing line break is stripped from the layer list before the markup is
                    // closed; the display object is created only after AppendTooltipText is
                    // assigned.
                    AppendTooltipText = "<root>" + toolTip + layersStr.RemoveFromEnd("<LineBreak/>") + "</root>";
                    var toolTipDisplay = new SuperToolTipDisplay {MaxWidth = 600d};
                    tt.Content = toolTipDisplay;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода ComponentManager_ToolTipOpened:");
            }
        }

        public static void doc_ImpliedSelectionChanged([NotNull] object sender, EventArgs e)
        {
        }

        public static void ed_SelectionAdded([NotNull] object sender, SelectionAddedEventArgs e)
        {
            // Acts only in project drawings and only while CMDNAMES starts with COPY (COPYCLIP
            // included), CUTCLIP or ERASE; selections made by other commands pass through
            // untouched.
            if (!DwgHelper.IsDwgInProject()) return;
            var cmdName = (string) Application.GetSystemVariable("CMDNAMES");
            if (!cmdName.StartsWith("COPY") && !cmdName.StartsWith("CUTCLIP") && !cmdName.StartsWith("ERASE")) return;
            try
            {
                var db = HostApplicationServices.WorkingDatabase;
                // ERASE changes nothing in the selection; it only prepares the selected project
                // entities for erasure.
                if (cmdName.StartsWith("ERASE"))
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                        try
                        {
                            foreach (SelectedObject selectedObject in e.AddedObjects)
                            {
                                // Only polylines, lines and block references are inspected;
                                // objects of other classes are left alone.
                                if (selectedObject.ObjectId.ObjectClass != RXObject.GetClass(typeof(Polyline)) &&
                                    selectedObject.ObjectId.ObjectClass != RXObject.GetClass(typeof(Line)) &&
                                    selectedObject.ObjectId.ObjectClass != RXObject.GetClass(typeof(BlockReference)))
                                    continue;
                                // Opened for write because an Erased handler is attached and undo
                                // recording changed on the object itself.
                                var obj = tr.GetObject(selectedObject.ObjectId, OpenMode.ForWrite);
                                // проверяем из нашего ли приложения отбираемый примитив
                                var layer = (obj as Entity)?.Layer.ToLower();
                                // Only layers whose lowercase name starts with "rc-" are treated
                                // as objects of the application.
                                if (layer == null || !layer.StartsWith("rc-")) continue;
                                var xDataList1 = XData.Get(obj, XDataTypeCode.ProjectInfo, "selvetra");
                                if (string.IsNullOrEmpty(xDataList1))
                                    continue;
                                // Removing the handler before adding it keeps a single
                                // subscription even when the same object is selected several
                                // times.
                                obj.Erased -= AcDbHelper.EntOnErased;
                                obj.Erased += AcDbHelper.EntOnErased;
                                // The Erased handler is attached to any object with a non-empty
                                // project marker, before the marker value itself is compared.
                                if (xDataList1.ToLower().Trim() != "selvetra") continue;
                                var xDataList2 = XData.Get(obj, XDataTypeCode.SomeXdata);
                                if (string.IsNullOrEmpty(xDataList2))
                                    continue;
                                var itemType = xDataList2.ToLower().Trim();
                                if (itemType != "ugo" && itemType != ItemTypes.Box &&
                                    !itemType.StartsWith(ItemTypes.Riser) && itemType != ItemTypes.Break &&
                                    !itemType.StartsWith("cable") && !itemType.StartsWith(ItemTypes.Unit) &&
                                    !itemType.StartsWith(ItemTypes.Cabinet)) continue;
                                // Runs only for the listed item types; other selvetra objects keep
                                // undo recording.
                                obj.DisableUndoRecording(
                                    true); // позволяет очистить действие выбранной команды из таблицы последних действий
                                // Erasing a cable drops the cached box insert points, setting them
                                // to null.
                                if (itemType.StartsWith("cable"))
                                    GenFittingHelper.AllBoxInsertPoints = null;
                            }

                            tr.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            tr.Abort();
                            Logger.Error(ex);
                        }

                    // Ends here so the ERASE path never reaches the copy handling below.
                    return;
                }

                if (cmdName.StartsWith("COPY") || cmdName.StartsWith("CUTCLIP"))
                {
                    // Reset for each selection; it is set to true further down when a unit,
                    // cabinet, break or riser has no teleport record.
                    GlobalNames.IsNeedCleanFromBadObjects = false;
                    // когда происходит обычное копирование карта копирования не создается
                    if (GlobalNames.IsNativeCopy) return;
                    // Position in e.AddedObjects, advanced for every object (skipped classes and
                    // failed transactions included), so it matches the index later passed to
                    // e.Remove.
                    var indexInSelected = 0;
                    // Selection positions to drop from the copy; duplicates are possible and are
                    // removed before use.
                    var indexesToDelete = new List<int>();
                    var imageIndexesToDelete = new List<int>();
                    if (cmdName.StartsWith("COPY") && cmdName != "CUTCLIP")
                        GlobalNames.IsCopySegments = false;
                    var teleports = new List<Teleport>();
                    // Address-cable lines keyed by their segment, with their selection position,
                    // checked after the loop against riser insert points.
                    var rysLineSegms = new Dictionary<LineSegment3d, int>();
                    var isDisabledUndorecord = false;
                    foreach (SelectedObject selectedObject in e.AddedObjects)
                    {
                        if (selectedObject.ObjectId.ObjectClass != RXObject.GetClass(typeof(Line)) &&
                            selectedObject.ObjectId.ObjectClass != RXObject.GetClass(typeof(BlockReference)) &&
                            selectedObject.ObjectId.ObjectClass != RXObject.GetClass(typeof(Polyline)))
                        {
                            indexInSelected++;
                            continue;
                        }

                        // A separate transaction for each object, so one failing object is logged
                        // and skipped without losing the indexes gathered for the others.
                        using (var tr = db.TransactionManager.StartTransaction())
                            try
                            {
                                var obj = tr.GetObject(selectedObject.ObjectId, OpenMode.ForRead);
                                var layer = (obj as Entity)?.Layer.ToLower();
                                if (layer != null && layer.StartsWith("rc-"))
                                {
                                    var xDataList1 = XData.Get(obj, XDataTypeCode.ProjectInfo, "selvetra");
                                    if (!string.IsNullOrEmpty(xDataList1) && xDataList1.ToLower().Trim() == "selvetra")
                                    {
                                        // Undo recording is switched off at most once per
                                        // selection, on the first selvetra line seen during COPY; it
                                        // is switched back on in doc_CommanEnded or
                                        // doc_CommandCancelled.
                                        if (!isDisabledUndorecord && cmdName.StartsWith("COPY") &&
                                            selectedObject.ObjectId.ObjectClass == RXObject.GetClass(typeof(Line)))
                                        {
                                            // для того чтобы не попал отрезок в стек команд
                                            HostApplicationServices.WorkingDatabase.DisableUndoRecording(true);
                                            isDisabledUndorecord = true;
                                        }

                                        var xDataList2 = XData.Get(obj, XDataTypeCode.SomeXdata);
                                        if (!string.IsNullOrEmpty(xDataList2))
                                        {
                                            var itemType = xDataList2.ToLower().Trim();
                                            // Decides whether a project object may stay in the
                                            // copy; the listed types are kept for COPY, and
                                            // anything else on an rc- layer with the marker is
                                            // dropped.
                                            var isCopyItem = !cmdName.StartsWith("CUTCLIP") &&
                                                             (itemType == ItemTypes.Lead || itemType == "text" ||
                                                              itemType == "ugo" || itemType == "arc-cable" ||
                                                              itemType.StartsWith(ItemTypes.Riser) ||
                                                              itemType.StartsWith("cable") ||
                                                              itemType == ItemTypes.Box ||
                                                              itemType.StartsWith(ItemTypes.Unit) ||
                                                              itemType.StartsWith(ItemTypes.Cabinet) ||
                                                              itemType == ItemTypes.Break ||
                                                              (MyCommands.IsCopyImage &&
                                                               itemType.StartsWith(ItemTypes.Unit) &&
                                                               selectedObject.ObjectId.ObjectClass ==
                                                               RXObject.GetClass(typeof(BlockReference))));
                                            // CUTCLIP never marks an item as copyable, so every
                                            // selvetra object on an rc- layer is removed from a cut
                                            // selection.
                                            if (!isCopyItem)
                                                indexesToDelete.Insert(0, indexInSelected);
                                            else if (!TypicalFloorsData.IsFloorCopy)
                                            {
                                                if (itemType.StartsWith("cable") || itemType == "arc-cable" ||
                                                    itemType == ItemTypes.Box)
                                                {
                                                    // Only lines are recorded here, so an address cable
                                                    // that is not a Line is not tested against risers.
                                                    if (itemType.StartsWith("cable") && itemType.Contains("address"))
                                                        if (obj is Line line)
                                                            rysLineSegms.Add(
                                                                new LineSegment3d(line.StartPoint, line.EndPoint),
                                                                indexInSelected);
                                                    // Marks that the copy includes cable, arc-cable or
                                                    // box segments; this later decides whether image
                                                    // blocks are dropped.
                                                    GlobalNames.IsCopySegments = true;
                                                }
                                                else if (itemType == "ugo")
                                                {
                                                    var name = ((BlockReference) obj).Name;
                                                    // Block references with these five names are noted
                                                    // as image blocks and dropped only when segments are
                                                    // also copied.
                                                    if (name == "RC-UGO-PPK-01" || name == "RC-UGO-PPK-04" ||
                                                        name == "RC-UGO-PPK-03" || name == "RC-UGO-KRK-01" ||
                                                        name == "RC-UGO-KRK-02")
                                                        imageIndexesToDelete.Add(indexInSelected);
                                                }
                                                else if (itemType.StartsWith(ItemTypes.Unit) ||
                                                         itemType.StartsWith(ItemTypes.Cabinet) ||
                                                         itemType == ItemTypes.Break ||
                                                         itemType.StartsWith(ItemTypes.Riser))
                                                {
                                                    // Teleport records are keyed the same way as in the
                                                    // tooltip: handle, '#', and the first-insert xdata
                                                    // value.
                                                    var gluedHandle = XData.Get(obj, XDataTypeCode.TimeFirstInsert);
                                                    if (!string.IsNullOrEmpty(gluedHandle))
                                                    {
                                                        gluedHandle = $@"{obj.Handle}#{gluedHandle}";
                                                        var dbPath = itemType.StartsWith(ItemTypes.Cabinet)
                                                            ? GlobalNames.EquipDbFilePath
                                                            : GlobalNames.FittingsDbFilePath;
                                                        // A unit, cabinet, break or riser that resolves to a
                                                        // teleport keeps its selection position for the
                                                        // grouping after the loop.
                                                        if (GenXmlHelper.GetItemByHandle(gluedHandle, dbPath, false) is Teleport tel)
                                                        {
                                                            tel.SelectionIndex = indexInSelected;
                                                            teleports.Add(tel);
                                                        }
                                                        else
                                                        {
                                                            // Without a teleport record the object is dropped
                                                            // from the selection, and the flag asks for a later
                                                            // clean-up of bad objects.
                                                            indexesToDelete.Insert(0, indexInSelected);
                                                            GlobalNames.IsNeedCleanFromBadObjects = true;
                                                        }
                                                    }
                                                }

                                                // Arc cables mark the copy as having segments but
                                                // are always removed from the selection themselves.
                                                if (itemType == "arc-cable")
                                                    indexesToDelete.Insert(0, indexInSelected);
                                            }
                                        }
                                    }
                                }

                                tr.Commit();
                            }
                            catch (System.Exception exception)
                            {
                                tr.Abort();
                                Logger.Error(exception);
                            }

                        indexInSelected++;
                    }

                    // Typical-floor copies and image copies skip the teleport pruning and the
                    // reset of the copy bookkeeping.
                    if (!TypicalFloorsData.IsFloorCopy && !MyCommands.IsCopyImage)
                    {
                        // копирование
                        AcDbHelper.TelepNamesToUpdate.Clear();
                        // TelepIdCopyCount may be null here; it is cleared only if present and is
                        // reassigned below when teleports were found.
                        GlobalNames.TelepIdCopyCount?.Clear();
                        GlobalNames.NewTelepIds.Clear();
                        GlobalNames.CopyLsList.Clear();
                        if (teleports.Any())
                        {
                            var risInsPoints = teleports.Where(x => x is Riser).Select(x => x.InsertPoint).ToList();
                            // An address-cable line whose start or end point matches a riser
                            // insert point within tolerance is dropped, so it is not copied along
                            // with the riser.
                            foreach (var index in rysLineSegms.Where(x =>
                                    risInsPoints.Any(y => y.IsToleranEqualTo(x.Key.StartPoint)) ||
                                    risInsPoints.Any(y => y.IsToleranEqualTo(x.Key.EndPoint)))
                                .Select(x => x.Value)) indexesToDelete.Insert(0, index);
                            rysLineSegms.Clear();
                            var genericTels = teleports.Except(teleports.Where(x => x is Riser)).ToList();
                            // Non-riser teleports are grouped by TelepId; a group is kept only if
                            // it has at least two members and one of them is a Break or a border
                            // area teleport.
                            var bordersOrBreaks = genericTels.GroupBy(x => x.TelepId).Where(x =>
                                    x.Count() >= 2 && x.Any(y => y is Break || (y as AreaTeleport).IsBorder))
                                .SelectMany(group => group).ToList();
                            // For example, two teleports with TelepId 7, one of them a Break, are
                            // both kept and give TelepIdCopyCount[7] = CopyData(2); a lone
                            // teleport with TelepId 9 is dropped.
                            GlobalNames.TelepIdCopyCount = bordersOrBreaks.GroupBy(x => x.TelepId)
                                .ToDictionary(x => x.Key, y => new GlobalNames.CopyData(y.Count()));
                            foreach (var i in genericTels.Except(bordersOrBreaks))
                                indexesToDelete.Insert(0, i.SelectionIndex);
                        }

                        // IsCopySegments persists from earlier selections unless the COPY reset
                        // above ran, and image blocks are dropped only while it is true.
                        if (GlobalNames.IsCopySegments)
                            foreach (var index in imageIndexesToDelete)
                                indexesToDelete.Insert(0, index);
                    }

                    // indexesToDelete is filled with Insert(0, ...), but riser lines and image
                    // indexes are added after the loop, so positions are removed from last to
                    // first, once each, so that removing one does not shift the rest.
                    foreach (var index in indexesToDelete.Distinct().OrderByDescending(x => x)) e.Remove(index);
                }
            }
            catch (System.Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs before a document closes; the active document is taken as the one being closed, and
        /// anything outside the project is ignored.
        /// </summary>
        public static void doc_BeginDocumentClose([NotNull] object sender, DocumentBeginCloseEventArgs e)
        {
            try
            {
                var curDwgName = Application.DocumentManager.MdiActiveDocument.Name;
                if (!DwgHelper.IsDwgInProject(curDwgName)) return;
                Logger.Info($@"Событие начала закрытия чертежа: {Path.GetFileName(Application.DocumentManager.MdiActiveDocument.Name)}");
                // A modified drawing (DBMOD not zero) or one flagged to close without saving has
                // its in-memory database written out, each backed-up database synchronised, and
                // the memory copy reloaded.
                if (Convert.ToInt32(Application.GetSystemVariable("DBMOD")) != 0 ||
                    curDwgName == GlobalNames.CloseWithoutSaveDocName)
                {
                    GlobalNames.CloseWithoutSaveDocName = string.Empty;
                    GenXmlHelper.SaveDbMemToDisk();
                    foreach (var dbPath in GlobalNames.DbForBakList())
                        GenXmlHelper.SynkBakDbIfCloseDwgWithoutSave(dbPath);
                    GenXmlHelper.LoadDbInMemory();
                }

                // The count still includes the closing document, so 1 means this is the last open
                // project drawing and project-wide shutdown follows.
                if (Application.DocumentManager.OfType<Document>()
                        .Count(doc => DwgHelper.IsDwgInProject(doc.Name)) == 1)
                {
                    try
                    {
                        // Every COM helper process except the project manager is killed; a failure
                        // is logged and does not stop the rest of the shutdown.
                        foreach (var proc in GlobalNames.ComProcessNames.SelectMany(Process.GetProcessesByName))
                            if (proc.ProcessName != GlobalNames.ProjManagProcessName)
                                proc.Kill();
                    }
                    catch (System.Exception exception)
                    {
                        Logger.Error(exception, "Ошибка при закрытии com процессов: ");
                    }

                    //сохраняем dwgs, которые закрылись, когда работал менеджер
                    var docsToSave = DwgHelper.GetProjectDwgsInfo().Select(x => x.Path).ToList()
                        .Except(Application.DocumentManager.OfType<Document>().Select(x => x.Name).ToList());
                    if (docsToSave.Any()) GenXmlHelper.SaveDbMemToDisk();
                    foreach (var dwgName in docsToSave)
                    {
                        var dwgId = DwgHelper.GetDwgId(dwgName);
                        foreach (var dbPath in GlobalNames.DbForBakList())
                        {
                            // The flag is true only for the database at LsDbFilePath.
                            var isEquipDb = dbPath == GlobalNames.LsDbFilePath;
                            GenXmlHelper.SaveDbChanges(dbPath, dwgId, isEquipDb);
                        }
                    }

                    // удаляем все бак файлы
                    foreach (var file in Directory.GetFiles(GlobalNames.ProjectDbDirectoryPath, "*.bak"))
                        FileSystem.DeleteFile(file);
                    // The current-project setting is set to "none" once the last project drawing
                    // closes.
                    XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, "none", SettingsNames.SectionPaths);
                    //если все dwgs закрыты запускаем менеджер, если он не запущен
                    if (Utils.SetActiveIfAlreadyRun(GlobalNames.ProjManagProcessName) == 0)
                    {
                        var managerPath = Utils.AssemblyDirectoryParent.Replace("\\", "/") + "/Modules/" +
                                          GlobalNames.ProjManagProcessName + ".exe";
                        if (File.Exists(managerPath)) Process.Start(managerPath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода BeginDocumentClose:");
            }
        }

        /// <summary>
        /// Set by db_BeginSave when a save targets a file other than the active drawing outside a
        /// backup save; db_SaveCopmlete reads it and resets it.
        /// </summary>
        private static bool _isAcadAutoSaveCalled = false;

        public static void db_BeginSave([NotNull] object sender, DatabaseIOEventArgs e)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (!DwgHelper.IsDwgInProject(doc.Name)) return;
                // A save to a file name different from the active drawing is treated as an
                // autosave; only the flag is set, and no database work is done.
                if (doc.Name != e.FileName)
                {
                    Logger.Info(
                        $"Текущий документ {Path.GetFileName(doc.Name)}, Cохраняемый документ {Path.GetFileName(e.FileName)}, IsNowBackupSave={GlobalNames.IsNowBackupSave}");
                    if (!GlobalNames.IsNowBackupSave)
                    {
                        _isAcadAutoSaveCalled = true;
                        Logger.Info($@"Событие автосохранения в sv файл чертежа {Path.GetFileName(e.FileName)}");
                    }
                }
                else
                {
                    Logger.Info($@"Событие сохранения чертежа {Path.GetFileName(e.FileName)}");
                    // On a normal save the in-memory database is written to disk, changes for this
                    // drawing id are saved in each backed-up database, and then everything is
                    // reloaded into memory.
                    GenXmlHelper.SaveDbMemToDisk();
                    var dwgId = DwgHelper.GetDwgId(doc.Name);
                    foreach (var dbPath in GlobalNames.DbForBakList())
                    {
                        var isEquipDb = dbPath == GlobalNames.LsDbFilePath;
                        GenXmlHelper.SaveDbChanges(dbPath, dwgId, isEquipDb);
                    }

                    GenXmlHelper.LoadDbInMemory();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода BeginSave:");
            }
        }

        public static void db_SaveCopmlete([NotNull] object sender, [CanBeNull] DatabaseIOEventArgs e)
        {
            try
            {
                // Only a save flagged as autosave can trigger a backup, and the flag is cleared
                // first so each autosave is counted once.
                if (_isAcadAutoSaveCalled)
                {
                    _isAcadAutoSaveCalled = false;
                    var intervalInMinutes =
                        BackupHelper.GetRightInterval(
                            int.Parse(Application.GetSystemVariable("SAVETIME").ToString()));
                    // The interval is shortened a little so a backup is not missed by a small
                    // timing drift: 30 becomes 28, 15 becomes 14, and 5 stays 5.
                    if (intervalInMinutes > 20) intervalInMinutes -= 2;
                    else if (intervalInMinutes >= 10) intervalInMinutes -= 1;

                    // The backup runs only when backups are enabled and the stopwatch shows at
                    // least the adjusted interval; the stopwatch restarts before the backup is
                    // made.
                    if (TimeSpan.FromMinutes(intervalInMinutes) <= BackupHelper.Stopwatch.Elapsed &&
                        BackupHelper.IsBackupCreationEnabled)
                    {
                        BackupHelper.Stopwatch.Restart();
                        // Both backup flags are true only when the project has at most one
                        // drawing.
                        var isMultyDwg = DwgHelper.GetProjectDwgsInfo().Count > 1;
                        BackupHelper.CreateBackup(!isMultyDwg, !isMultyDwg);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода SaveCopmlete:");
            }
        }

        public static void db_OnObjectErased([NotNull] object sender, ObjectErasedEventArgs e)
        {
            try
            {
                // Unerase notifications are ignored; only actual erasure is handled.
                if (e.Erased)
                {
                    var isGenerToDelete = false;
                    var layer = (e.DBObject as Entity)?.Layer.ToLower();
                    // Entities on layers that do not start with "rc-" are flagged; a Polyline so
                    // flagged is ignored, and a block reference still gets undo recording restored
                    // first.
                    if (layer != null && !layer.StartsWith("rc-")) isGenerToDelete = true;
                    // Continues only while CurrentCmdName, set in doc_CommandWillStart, is ERASE,
                    // U or UNDO in any case; erasures from any other command, or with no command
                    // recorded, are ignored.
                    if (GlobalNames.CurrentCmdName == null || GlobalNames.CurrentCmdName.ToUpper() != "ERASE" &&
                        GlobalNames.CurrentCmdName.ToUpper() != "U" && GlobalNames.CurrentCmdName.ToUpper() != "UNDO")
                        return; // при очистке чертежа тоже вызывается это событие
                    var obj = e.DBObject;
                    if (obj.ObjectId.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                    {
                        if (!DwgHelper.IsDwgInProject()) return;
                        // Turns undo recording back on for the database after it was switched off
                        // for a block in ed_SelectionAdded.
                        HostApplicationServices.WorkingDatabase.DisableUndoRecording(false);
                        if (isGenerToDelete) return;
                    }
                    else if (obj.ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline)))
                    {
                        if (isGenerToDelete || !DwgHelper.IsDwgInProject()) return;
                        var doc = Application.DocumentManager.MdiActiveDocument;
                        var db = HostApplicationServices.WorkingDatabase;
                        var xDataList1 = XData.Get(obj, XDataTypeCode.ProjectInfo, "selvetra");
                        if (!string.IsNullOrEmpty(xDataList1) && xDataList1.ToLower().Trim() == "selvetra")
                        {
                            // For a project polyline, undo recording is restored before the area
                            // or floor record is erased.
                            db.DisableUndoRecording(false);
                            var xDataList2 = XData.Get(obj, XDataTypeCode.SomeXdata);
                            if (!string.IsNullOrEmpty(xDataList2))
                            {
                                // Type comparison uses the first "##" field of the lowercased
                                // xdata, so only area and floor polylines reach EraseArea.
                                var param = xDataList2.ToLower().Trim().Split(new[] {"##"}, StringSplitOptions.None);
                                var itemType = param[0];
                                if (itemType == ItemTypes.Area || itemType == ItemTypes.Floor)
                                    AcDbHelper.EraseArea(obj.Handle.ToString(), doc.Name, itemType, true);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода OnObjectErased:");
            }
        }

        public static void db_OnObjectAppend([NotNull] object sender, ObjectEventArgs e)
        {
            try
            {
                // Native copies are left entirely to AutoCAD.
                if (GlobalNames.IsNativeCopy) return;
                if (e.DBObject.ObjectId.ObjectClass == RXObject.GetClass(typeof(Line)) ||
                    e.DBObject.ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline)) ||
                    e.DBObject.ObjectId.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                {
                    var layer = (e.DBObject as Entity)?.Layer.ToLower();
                    // Only lines, polylines and block references on rc- layers in a project
                    // drawing are handed to CopyItem, along with the current floor-copy and
                    // image-copy modes.
                    if (layer == null || !layer.StartsWith("rc-")) return;
                    var doc = Application.DocumentManager.MdiActiveDocument;
                    if (!DwgHelper.IsDwgInProject(doc.Name)) return;
                    GenEquipHelper.CopyItem(doc.Name, e.DBObject, TypicalFloorsData.IsFloorCopy, MyCommands.IsCopyImage);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода OnObjectAppend:");
            }
        }

        public static void doc_CommandFailed([CanBeNull] object sender, CommandEventArgs e)
        {
            // Clears the command name so db_OnObjectErased stops reacting to erasures after a
            // failed command.
            GlobalNames.CurrentCmdName = "";
            Logger.Info($"Событие CommandFailed: {e.GlobalCommandName}");
        }

        public static void doc_CommandWillStart([CanBeNull] object sender, CommandEventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // Outside the project the command name is not recorded, so CurrentCmdName keeps its
            // previous value.
            if (!DwgHelper.IsDwgInProject(doc.Name)) return;
            GlobalNames.CurrentCmdName = e.GlobalCommandName;
            // An undo block opens for each command not in the ignore list, compared in lowercase;
            // the end and cancel handlers close it with the same test.
            if (UndoHelper.IsEnabledAddStackCommand &&
                !UndoHelper.IgnoreCommandUndoList.Contains(e.GlobalCommandName.ToLower()))
            {
                var dwgId = DwgHelper.GetDwgId(doc.Name);
                UndoHelper.SetUndoBlockState(true, dwgId, "C#", e.GlobalCommandName);
            }

            Logger.Info($"Событие CommandWillStart: {e.GlobalCommandName}");
        }

        public static void doc_CommanEnded([CanBeNull] object sender, CommandEventArgs e)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (!DwgHelper.IsDwgInProject(doc.Name)) return;
                // COPYCLIP skips all post-processing here, but its undo block is still closed
                // below.
                if (e.GlobalCommandName != "COPYCLIP")
                {
                    if (e.GlobalCommandName.StartsWith("ERASE") || e.GlobalCommandName.StartsWith("PASTECLIP") ||
                        e.GlobalCommandName.StartsWith("COPY") || e.GlobalCommandName.ToLower() == "u" ||
                        e.GlobalCommandName.ToLower() == "undo")
                    {
                        if (e.GlobalCommandName.ToLower() == "u" || e.GlobalCommandName.ToLower() == "undo")
                        {
                            var dwgId = DwgHelper.GetDwgId(doc.Name);
                            if (UndoHelper.UndoBlocksStackDict.ContainsKey(dwgId))
                            {
                                // The last undo entry for this drawing is popped; an entry with a
                                // message cannot be undone and only shows a notice, while the
                                // others erase the handles it lists unless the list is "none".
                                var undoInfo = UndoHelper.UndoBlocksStackDict[dwgId].Pop();
                                if (undoInfo != null)
                                {
                                    if (undoInfo.Message != null)
                                        System.Windows.Forms.MessageBox.Show(
                                            $@"Отмена операции ""{undoInfo.Message}"" не может быть выполнена.", @"Внимание", System.Windows.Forms.MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk);
                                    else
                                    {
                                        var handles = undoInfo.ToMyString();
                                        if (handles != "none")
                                            AcDbHelper.EraseByHandles(handles);
                                    }
                                }
                            }
                        }

                        if (e.GlobalCommandName.StartsWith("ERASE") || e.GlobalCommandName.ToLower() == "u" ||
                            e.GlobalCommandName.ToLower() == "undo")
                        {
                            // Erase post-processing runs only when something was queued, and the
                            // LS names are deduplicated first.
                            if (GlobalNames.EraseLsNames.Any() || GlobalNames.EraseSegmentHandles.Any() ||
                                GlobalNames.EraseEquipHandles.Any() || GlobalNames.EraseFittingHandles.Any())
                            {
                                GlobalNames.EraseLsNames = GlobalNames.EraseLsNames.Distinct().ToList();
                                GenLsHelper.ErasePostAction(GlobalNames.EraseLsNames, GlobalNames.EraseSegmentHandles,
                                    GlobalNames.EraseEquipHandles, GlobalNames.EraseFittingHandles);
                            }
                        }
                        else if (e.GlobalCommandName.StartsWith("PASTECLIP") || e.GlobalCommandName.StartsWith("COPY"))
                        {
                            // Copy post-processing and the restoring of undo recording are skipped
                            // for typical-floor and image copies.
                            if (!TypicalFloorsData.IsFloorCopy && !MyCommands.IsCopyImage)
                            {
                                GenLsHelper.CopyPostAction(GlobalNames.CopyLsNames,
                                    GlobalNames.CopyEquipsHandlePairs);
                                HostApplicationServices.WorkingDatabase.DisableUndoRecording(false);
                            }
                        }

                        // Runs after ERASE, PASTECLIP, COPY and undo, unless a typical-floor copy
                        // is active, when lead auto-update is on.
                        if (!TypicalFloorsData.IsFloorCopy && UserOptions.IsAutoUpdateLead)
                            GenLsHelper.UpdateLeadForGlobChangCabLines();
                    }
                    else if (e.GlobalCommandName.ToLower() == "mredo")
                    {
                        var dwgId = DwgHelper.GetDwgId(doc.Name);
                        if (UndoHelper.EraseHandlesOnRedo.ContainsKey(dwgId) &&
                            UndoHelper.EraseHandlesOnRedo[dwgId].Any())
                        {
                            // Handles queued for redo in this drawing are joined with "||", erased
                            // in one call, then cleared.
                            AcDbHelper.EraseByHandles(string.Join("||", UndoHelper.EraseHandlesOnRedo[dwgId]));
                            UndoHelper.EraseHandlesOnRedo[dwgId].Clear();
                        }
                    }
                }

                if (UndoHelper.IsEnabledAddStackCommand &&
                    !UndoHelper.IgnoreCommandUndoList.Contains(e.GlobalCommandName.ToLower()))
                {
                    var dwgId = DwgHelper.GetDwgId(doc.Name);
                    UndoHelper.SetUndoBlockState(false, dwgId, "C#", e.GlobalCommandName);
                }

                // Cleared only when no exception occurred above; after an error, the old name
                // stays set.
                GlobalNames.CurrentCmdName = "";
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода doc_CommanEnded:");
            }
        }

        public static void doc_CommandCancelled([NotNull] object sender, CommandEventArgs e)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (!DwgHelper.IsDwgInProject(doc.Name)) return;
                // Cancelling COPYCLIP still needs undo recording turned back on.
                if (e.GlobalCommandName != "COPYCLIP")
                {
                    if (e.GlobalCommandName.StartsWith("COPY") || e.GlobalCommandName.StartsWith("PASTECLIP"))
                    {
                        if (e.GlobalCommandName.StartsWith("COPY"))
                        {
                            // A cancelled COPY still runs the copy post-processing, unless an
                            // image copy is active, and always restores undo recording.
                            if (!MyCommands.IsCopyImage)
                            {
                                GenLsHelper.CopyPostAction(GlobalNames.CopyLsNames,
                                    GlobalNames.CopyEquipsHandlePairs);
                                if (UserOptions.IsAutoUpdateLead)
                                    GenLsHelper.UpdateLeadForGlobChangCabLines();
                            }

                            HostApplicationServices.WorkingDatabase.DisableUndoRecording(false);
                        }

                        if (e.GlobalCommandName.StartsWith("PASTECLIP"))
                            HostApplicationServices.WorkingDatabase.DisableUndoRecording(false);
                    }
                }
                else // на случай если копирование было отменено после вызова Ctrl+C
                    HostApplicationServices.WorkingDatabase.DisableUndoRecording(false);

                if (UndoHelper.IsEnabledAddStackCommand &&
                    !UndoHelper.IgnoreCommandUndoList.Contains(e.GlobalCommandName.ToLower()))
                {
                    var dwgId = DwgHelper.GetDwgId(doc.Name);
                    UndoHelper.SetUndoBlockState(false, dwgId, "C#", e.GlobalCommandName);
                }

                // Cleared after the undo block is closed, like in doc_CommanEnded.
                GlobalNames.CurrentCmdName = "";
                Logger.Info($"Событие отмены команды: {e.GlobalCommandName}");
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода doc_CommandCancelled:");
            }
        }

        public static void db_ObjectReappended([NotNull] object sender, ObjectEventArgs e)
        {
        }

        public static void db_ObjectUnappended([NotNull] object sender, ObjectEventArgs e)
        {
        }

        internal static void docs_DocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                // A null active document is possible when this event fires, so it is checked
                // before the name is used.
                if (doc == null || !DwgHelper.IsDwgInProject(doc.Name)) return;
                Logger.Info($"Чертеж сделан текущим:{Path.GetFileName(doc.Name)}");
                var dwgId = DwgHelper.GetDwgId(doc.Name);
                // A drawing queued in DwgIdsToRegen is regenerated once, the first time it becomes
                // current, and then removed from the queue.
                if (GlobalNames.DwgIdsToRegen.Contains(dwgId))
                {
                    doc.Editor.Regen();
                    GlobalNames.DwgIdsToRegen.Remove(dwgId);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода docs_DocumentBecameCurrent:");
            }
        }
    }
}
