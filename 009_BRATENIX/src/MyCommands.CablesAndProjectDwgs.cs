/*
 * Exposes AutoCAD LISP functions and commands that read communication-line segments of project
 * items, queue segment deletions, recalculate segment lengths, and save or close the project's
 * drawings. GetOutputCables finds an item by handle in the fittings database, then in the
 * equipment database. It gathers the segments connected to that item, or, for a teleport, to its
 * whole group. It filters them by the kind of item and returns them as one "||"-joined string.
 * ProjectClose asks which modified project drawings to keep, kills the listed helper processes,
 * and closes every editable project drawing. Each entry point logs an exception and echoes it to
 * the editor instead of letting it escape to AutoCAD.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using BRATENIX.ViewModels;
using BRATENIX.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRATENIX
{
    public partial class MyCommands
    {


        /// <summary>
        /// Expects exactly one text argument, an item handle. It returns an empty string when args
        /// is null, the count or type is wrong, or no item is found. After an exception it still
        /// returns whatever segments were gathered before the failure.
        /// </summary>
        [LispFunction(nameof(GetOutputCables))]
        public static string GetOutputCables(ResultBuffer args)
        {
            // Accumulates the segments to return; only the final Distinct and "||" join shape the
            // output.
            var lsInfo = new List<LsSegment>();
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var arg = args.AsArray()[0];

                        if (arg.TypeCode == (Int16)LispDataType.Text)
                        {
                            var handle = arg.Value.ToString();
                            // The fittings database is tried first and the equipment database only
                            // when it yields null, so a handle found in both resolves to the
                            // fitting.
                            var item = GenXmlHelper.GetItemByHandle(handle, GlobalNames.FittingsDbFilePath) 
                                ?? GenXmlHelper.GetItemByHandle(handle, GlobalNames.EquipDbFilePath);
                            if (item == null) return string.Empty;
                            if (item is ITeleport tlp)
                            {
                                var connectedInGroupLsSegments = new List<LsSegment>();
                                // groupMembers is a deferred query over Groupmate, re-evaluated
                                // each time it is enumerated below.
                                var groupMembers = tlp.Groupmate.OfType<ITeleport>();
                                // Loads the segments of every distinct drawing holding a group
                                // member in one call; the loop then hands each member only the
                                // segments whose DwgId matches its own.
                                var projectLeadSegments = GenXmlHelper.GetLsList(dwgIds: groupMembers.Select(x => x.DwgId).Distinct().ToList())
                                    .SelectMany(x => x.Segments).ToList();
                                foreach (var groupMember in groupMembers)
                                {
                                    //Заполнение FilterSegments у каждого члена группы
                                    groupMember.FilterSegments = projectLeadSegments.Where(x => x.DwgId == groupMember.DwgId).ToList();
                                    connectedInGroupLsSegments.AddRange(groupMember.ConnectedLsSegments);
                                }
                                // For a border area teleport in the group, only segments lying
                                // between two of its connection points are added. A segment from
                                // connection point A to connection point B qualifies; one with an
                                // end elsewhere does not.
                                var borderTelep = tlp.Groupmate.OfType<AreaTeleport>().FirstOrDefault(x => x.IsBorder);
                                if (borderTelep != null)
                                {
                                    connectedInGroupLsSegments.AddRange(
                                        borderTelep.ConnectedLsSegments.Where(x =>
                                    borderTelep.ConnectionPoints().Any(y => y.IsEqualTo(x.Line.StartPoint)) &&
                                    borderTelep.ConnectionPoints().Any(y => y.IsEqualTo(x.Line.EndPoint)))
                                        .ToList());
                                }
                                // Equipment teleports are processed even when the group yielded no
                                // segments, so they still report their own lines; other teleports
                                // with an empty group return nothing.
                                if (connectedInGroupLsSegments.Count > 0 || tlp is IEquipTelep)
                                {
                                    var tlpLsSegments = tlp.ConnectedLsSegments;
                                    // A riser returns the group segments whose line name is not
                                    // among its own segments, i.e. lines present elsewhere in the
                                    // group but not at the riser itself.
                                    if (tlp is Riser)
                                    {
                                        var lsNames = new List<string>();
                                        foreach (var segm in tlpLsSegments)
                                        {
                                            if (!lsNames.Contains(segm.LsName))
                                                lsNames.Add(segm.LsName);
                                        }
                                        foreach (var segm in connectedInGroupLsSegments)
                                        {
                                            if (!lsNames.Contains(segm.LsName))
                                                lsInfo.Add(segm);
                                        }
                                    }
                                    else if (tlp is Break || tlp is AreaTeleport)
                                    {
                                        // A border area teleport adds its own segments that run
                                        // between two of its connection points. This lets them
                                        // cancel matching group segments in the loop below.
                                        if (tlp is AreaTeleport areaTlp && areaTlp.IsBorder)
                                        {
                                            tlpLsSegments.AddRange(((Teleport)tlp).ConnectedLsSegments.Where(x =>
                                            tlp.ConnectionPoints().Any(y => y.IsEqualTo(x.Line.StartPoint)) &&
                                            tlp.ConnectionPoints().Any(y => y.IsEqualTo(x.Line.EndPoint)))
                                               .ToList());
                                        }
                                        // Removes only the first group segment per matching name.
                                        // If the group holds two segments named L1 and the
                                        // teleport has one L1 segment, one L1 segment remains.
                                        foreach (var mainLsSegm in tlpLsSegments)
                                        {
                                            var sameLsSegment = connectedInGroupLsSegments.FirstOrDefault(x => x.LsName == mainLsSegm.LsName);
                                            if (sameLsSegment != null)
                                            {
                                                connectedInGroupLsSegments.Remove(sameLsSegment);
                                            }
                                        }

                                        //Если граничная телепорта найдена и если параметр текуш телепорта  IsBorder=false
                                        //то для этого элемента к ее коннектирующим линиям связи добавляем коннект.линии связи от всех элементов в грп (кроме текущего объекта)
                                        var areaTeleport = tlp as AreaTeleport;
                                        // For a non-border area teleport, every group segment
                                        // sharing a name with a segment of any non-border
                                        // groupmate is dropped; RemoveAll removes all matches,
                                        // unlike the single Remove above.
                                        if (areaTeleport != null && !areaTeleport.IsBorder)
                                        {

                                            foreach (var groupmate in areaTeleport.Groupmate.Where(x => !(x as AreaTeleport).IsBorder))
                                            {
                                                foreach (var lsSegm in (groupmate as AreaTeleport).ConnectedLsSegments)
                                                {
                                                    connectedInGroupLsSegments.RemoveAll(x => x.LsName == lsSegm.LsName);
                                                }
                                            }
                                        }
                                        // What is left are group lines not already carried by this
                                        // teleport.
                                        lsInfo.AddRange(connectedInGroupLsSegments);
                                    }
                                    else if (tlp is IEquipTelep)
                                    {
                                        // Equipment teleports take their own segments plus at most
                                        // one group segment: the first of type "address" for Krk,
                                        // otherwise the first of type "interface_485".
                                        LsSegment needLsSegment;
                                        if (tlp is Krk)
                                        {
                                            needLsSegment = connectedInGroupLsSegments.FirstOrDefault(x => x.LsType == "address");
                                        }
                                        else
                                        {
                                            needLsSegment = connectedInGroupLsSegments.FirstOrDefault(x => x.LsType == "interface_485");
                                        }
                                        if (needLsSegment != null)
                                        {
                                            tlpLsSegments.Add(needLsSegment);
                                        }
                                        // Deduplicates by LsName keeping the first occurrence. Own
                                        // segments precede the added group segment, so a group
                                        // segment whose name the teleport already has is not added
                                        // again.
                                        var lsNames = new List<string>();
                                        foreach (var segm in tlpLsSegments)
                                        {
                                            if (!lsNames.Contains(segm.LsName))
                                            {
                                                lsInfo.Add(segm);
                                                lsNames.Add(segm.LsName);
                                            }
                                        }
                                    }
                                }
                                // When exactly one line results, the editor shows its user-facing
                                // name; zero or several results print nothing.
                                if (lsInfo.Count == 1)
                                {
                                    Application.DocumentManager.MdiActiveDocument.Editor
                                        .WriteMessage($" \n Ведется линия связи {lsInfo.First().UserLsName}\n");
                                }
                            }
                            else if (item is IConnectible connectible)
                            {
                                // Items that are connectible but not teleports return their own
                                // segments, one per LsName, first occurrence kept. Items that are
                                // neither return an empty string.
                                var lsNames = new List<string>();
                                foreach (var segm in connectible.ConnectedLsSegments)
                                {
                                    if (!lsNames.Contains(segm.LsName))
                                    {
                                        lsInfo.Add(segm);
                                        lsNames.Add(segm.LsName);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // The raw LISP arguments are logged with the error to help reproduce the
                    // failing call.
                    Logger.Error(e, "Ошибка метода GetOutputCables:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetOutputCables: " + e.Message + "\n");
                }
            }

            // Distinct relies on LsSegment's own equality, so it is separate from the by-name
            // deduplication above. An empty list joins to an empty string.
            return string.Join("||", lsInfo.Distinct().Select(x => x.ToString()).ToArray());
        }


        /// <summary>
        /// Expects a text value and two 3D points; any other shape is ignored silently, and nothing
        /// is returned to LISP.
        /// </summary>
        [LispFunction(nameof(DeleteLsSegment))]
        public void DeleteLsSegment(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Length == 3)
                    {
                        var arg0 = args.AsArray()[0];
                        var arg1 = args.AsArray()[1];
                        var arg2 = args.AsArray()[2];

                        if (arg0.TypeCode == (Int32)LispDataType.Text &&
                            arg1.TypeCode == (Int32)LispDataType.Point3d &&
                            arg2.TypeCode == (Int32)LispDataType.Point3d)
                        {
                            // The text must split on "##" into exactly two parts with a non-empty
                            // first part. For "A1##2F3" the segment handle taken is "2F3".
                            var handleAndDocName = arg0.Value.ToString().Trim().Split(new string[] { "##" }, StringSplitOptions.None);

                            if (handleAndDocName.Count() != 2) return;
                            if (handleAndDocName[0] == "") return;

                            var segmHandle = handleAndDocName[1];
                            var p1 = (Point3d)arg1.Value;
                            var p2 = (Point3d)arg2.Value;
                            // The handle is always recorded for erasure. The line between the two
                            // points is queued in ChangedCabLines only when automatic line update
                            // is enabled.
                            GlobalNames.EraseSegmentHandles.Add(segmHandle);
                            var segmLine = new LineSegment3d(p1, p2);
                            if (UserOptions.IsAutoUpdateLead)
                            {
                                GenLsHelper.ChangedCabLines.Add(segmLine);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(e, "Ошибка метода DeleteLsSegm:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода DeleteLsSegm: " + e.Message + "\n");
                }
            }
        }


        /// <summary>
        /// Returns the result of Utils.SetActiveIfAlreadyRun for the given text; it returns 0 when
        /// the argument is missing, not text, or the call throws.
        /// </summary>
        [LispFunction(nameof(SetActiveIfAlreadyRun))]
        public static int SetActiveIfAlreadyRun(ResultBuffer args)
        {
            var ret = 0;
            if (args != null && args.AsArray().Count() == 1)
            {
                try
                {
                    var arg = args.AsArray()[0];
                    if (arg.TypeCode == (Int32)LispDataType.Text)
                    {
                        ret = Utils.SetActiveIfAlreadyRun(arg.Value.ToString());
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(e, "Ошибка метода SetActiveIfAlreadyRun:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SetActiveIfAlreadyRun: " + e.Message + "\n");
                }
            }
            return ret;
        }


        /// <summary>
        /// Arguments are ignored; the fixed process name from GlobalNames is passed, and the
        /// returned value is discarded.
        /// </summary>
        [LispFunction(nameof(UnwrapUgoWindow))]
        public static void UnwrapUgoWindow(ResultBuffer args)
        {
            try
            {
                Utils.SetActiveIfAlreadyRun(GlobalNames.UgoProcessName);
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Ошибка метода UnwrapUgoWindow:", args.ToStringExtended());
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода UnwrapUgoWindow: " + e.Message + "\n");
            }
        }


        /// <summary>
        /// Runs only when called with no arguments; any argument makes it a no-op.
        /// </summary>
        [LispFunction(nameof(CalcCableSegmentsLength))]
        public static void CalcCableSegmentsLength(ResultBuffer args)
        {
            if (args == null)
            {
                try
                {
                    // Backup creation is switched off for the batch and switched back on in both
                    // the success and catch paths, so a failure does not leave backups disabled.
                    BackupHelper.IsBackupCreationEnabled = false;
                    // Zero-length lines are erased before the lengths are computed, and the
                    // in-memory database is written to disk only after the calculation.
                    AcDbHelper.EraseZeroLengthLineInProject("");
                    GenLsHelper.CalcLsLengthAccurate(GlobalNames.LsDbFilePath, null);
                    GenXmlHelper.SaveDbMemToDisk(true, true);
                    BackupHelper.IsBackupCreationEnabled = true;
                }
                catch (System.Exception e)
                {
                    BackupHelper.IsBackupCreationEnabled = true;
                    Logger.Error(e, "Ошибка метода CalcCableSegmentsLength:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CalcCableSegmentsLength: " + e.Message + "\n");
                }
            }
        }


        /// <summary>
        /// The backup and the timer restart follow the save, so if saving throws, neither happens
        /// and the last-save time is unchanged.
        /// </summary>
        [CommandMethod(nameof(SaveAllProjectDwgs), CommandFlags.UsePickSet)]
        public static void SaveAllProjectDwgs()
        {
            try
            {
                DwgHelper.SaveProjectDwgs();
                BackupHelper.CreateBackup(isFullBackup: false, isNewState: true);
                BackupHelper.Stopwatch.Restart();//Утановить "время последнего сохранения" равным текущему времени.
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Ошибка метода SaveAllProjectDwgs:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SaveAllProjectDwgs: " + e.Message + "\n");
            }
        }


        /// <summary>
        /// The LISP-visible name "DeleteDwgFromDbs" differs from the C# method name; LISP code must
        /// call the former.
        /// </summary>
        [LispFunction("DeleteDwgFromDbs")]
        public static void DeleteDwgFromDb(ResultBuffer args)
        {
            if (args != null && args.AsArray().Count() == 1)
            {
                try
                {
                    var arg = args.AsArray()[0];
                    if (arg.TypeCode == (Int32)LispDataType.Text)
                    {
                        var dwgName = arg.Value.ToString();
                        GenXmlHelper.DeleteDwgFromDb(dwgName);
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(e, "Ошибка метода DeleteDwgFromDbs:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода DeleteDwgFromDbs: " + e.Message + "\n");
                }
            }
        }


        /// <summary>
        /// The Session flag runs the command in application context, which is required to switch
        /// the active document and close drawings from within it.
        /// </summary>
        [CommandMethod(nameof(ProjectClose), CommandFlags.UsePickSet | CommandFlags.Session)]
        public static void ProjectClose()
        {
            try
            {
                var docs = Application.DocumentManager;
                var modifiedDocs = new List<Document>();
                var projectDocCount = 0;
                // The first pass counts editable project drawings and activates each one before
                // reading DBMOD, because Application.GetSystemVariable reads the active document's
                // value; non-zero means unsaved changes.
                foreach (Document dwg in docs)
                {
                    if (DwgHelper.IsDwgInProject(dwg.Name) && !dwg.IsReadOnly)
                    {
                        projectDocCount++;
                        if (docs.MdiActiveDocument != null && docs.MdiActiveDocument != dwg)
                        {
                            docs.MdiActiveDocument = dwg;
                        }
                        var dbmod = Convert.ToInt16(Application.GetSystemVariable("DBMOD"));
                        if (dbmod != 0)
                        {
                            modifiedDocs.Add(dwg);
                        }
                    }
                }
                // With no modified drawings the dialog is skipped and dwgsToSave stays empty, so
                // the split yields only an empty name and every drawing is closed without saving.
                var dwgsToSave = "";
                if (modifiedDocs.Count != 0)
                {
                    var saveDlg = new SaveProjectDwgWindow();
                    var vm = saveDlg.DataContext as SaveProjectDwgViewModel;
                    vm?.Initialize(modifiedDocs.Select(dwg => dwg.Name).ToList());
                    saveDlg.ShowDialog();
                    dwgsToSave = vm?.SelectionInfo;
                    // "exit" cancels before any process is killed or any drawing is closed.
                    if (dwgsToSave == "exit") return;
                }
                // Every process whose name appears in ComProcessNames is killed before the
                // drawings are closed.
                var comProcesses = GlobalNames.ComProcessNames.SelectMany(x => Process.GetProcessesByName(x));
                foreach (var comProcess in comProcesses)
                {
                    comProcess.Kill();
                }

                // SelectionInfo is read as "||"-separated drawing names compared exactly with
                // Document.Name, so a name must match the full document name to be saved.
                var dwgsToSaveList = dwgsToSave.Split(new string[] { "||" }, StringSplitOptions.None);
                foreach (Document dwg in docs)
                {
                    if (DwgHelper.IsDwgInProject(dwg.Name) && !dwg.IsReadOnly)
                    {
                        if (docs.MdiActiveDocument != null && docs.MdiActiveDocument != dwg)
                        {
                            docs.MdiActiveDocument = dwg;
                        }
                        if (dwgsToSaveList.Contains(dwg.Name))
                        {
                            dwg.CloseAndSave(dwg.Name);
                        }
                        else
                        {
                            // Set before each discard, so it holds the name of the drawing
                            // currently being closed without saving.
                            GlobalNames.CloseWithoutSaveDocName = dwg.Name;
                            dwg.CloseAndDiscard();
                        }
                    }
                }

                // Only when no editable project drawing was open does the current project become
                // "none" and the project manager executable start. It is looked up under the
                // Modules folder of the assembly directory's parent, with backslashes turned into
                // slashes, and started only if the file exists.
                if (projectDocCount == 0)
                {
                    XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, "none", SettingsNames.SectionPaths);

                    var filePath = Utils.AssemblyDirectoryParent.Replace("\\", "/") + "/Modules/" + GlobalNames.ProjManagProcessName + ".exe";
                    if (File.Exists(filePath))
                    {
                        Process.Start(filePath);
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Ошибка метода ProjectClose:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ProjectClose: " + e.Message + "\n");
            }
        }
    }
}
