/*
 * Runs the user-selected drawing checks of a project and collects the problems found as TypError
 * entries for the errors window. GetAllErrors reloads the saved preferences and loads equipment,
 * teleports and communication lines (Ls) for the selected drawings. It wraps them as processed
 * items that carry points, then dispatches each checked preference by its CheckName to one private
 * check method and joins the results into GlobalVariables.Errors. Each dispatched check bumps the
 * shared check counter, opens a progress stage with SetProgressBarStatus, walks its items while
 * polling IsThreadStillRunning, closes the stage, and returns an empty list when it notices the
 * run was stopped. All progress and status text goes through the single
 * ProgressBarViewModel.Current instance, and the checks run one after another on the calling
 * thread.
 */
using System;
using System.Xml.Linq;
using Autodesk.AutoCAD.Geometry;
using Common.Helpers;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using PELTATO.Models;
using PELTATO.ViewModels;
using PELTATO.Views;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Exception = System.Exception;
using System.IO;
using System.Text.RegularExpressions;
// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable InconsistentNaming
// ReSharper disable LoopCanBePartlyConvertedToQuery
// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo
// ReSharper disable PossibleNullReferenceException

namespace PELTATO.Misc
{
    /// <summary>
    /// Holds the state of one check run: the counters shown as "(current/total)" in the status line
    /// and the stop flag polled by the check loops. GetAllErrors is the entry point, because it
    /// sets the flag and the counters that the private checks read.
    /// </summary>
    public class ErrorList
    {
        /// <summary>
        /// Number of the check now running. Each check increments it before opening its progress
        /// stage, so the first check shows 1. Only SetCheckCount resets it.
        /// </summary>
        private int _currentCheckCount;
        /// <summary>
        /// Number of checked preferences, used as the denominator of the status text; set by
        /// SetCheckCount.
        /// </summary>
        public int CheckCount;
        /// <summary>
        /// Error list shared by BlockInsertPointsLoops and the recursive CheckLsPassing, which
        /// appends to it; BlockInsertPointsLoops replaces it with a new list each time it starts.
        /// </summary>
        private List<TypError> _listtocheck = new List<TypError>();

        /// <summary>
        /// Volatile so that a write from another thread, such as a stop request, is seen by the
        /// loops here without a cached read. GetAllErrors sets it to true at the start; when it is
        /// false, the checks leave early, in most paths with an empty list.
        /// </summary>
        private volatile bool _isThreadStillRunning;
        public bool IsThreadStillRunning
        {
            get => _isThreadStillRunning;
            set => _isThreadStillRunning = value;
        }

        /// <summary>
        /// Progress callback handed to the loaders as PbIncrease: each call moves the bar one step
        /// and widens its Maximum by maxAdd, so a loader that finds more work can grow the bar as
        /// it goes. Example: Inc(5) on Value 3 and Maximum 20 gives Value 4 and Maximum 25.
        /// </summary>
        public void Inc(int maxAdd = 0)
        {
            ProgressBarViewModel.Current.ProgressBar.Value++;
            ProgressBarViewModel.Current.ProgressBar.Maximum += maxAdd;
        }

        /// <summary>
        ///     Метод для подсчета кол-ва проверок
        /// </summary>
        public void SetCheckCount()
        {
            // Zeroes both counters so a new run starts its status at 1/N. With no preference
            // checked, CheckCount stays 0 and the dispatch loop in GetAllErrors runs no check at
            // all.
            CheckCount = 0;
            _currentCheckCount = 0;
            CheckCount = StaticHelper.Current.UserPreferences.Count(x => x.IsChecked);
        }

        /// <summary>
        /// Runs a whole check pass synchronously and publishes the result. All data is loaded
        /// first, and the same equips, teleport, Ls and processed lists are passed by reference to
        /// every check that needs them. Nothing is reloaded between checks. On a stop request the
        /// method returns early without assigning GlobalVariables.Errors, so the previous result
        /// stays in place.
        /// </summary>
        public void GetAllErrors()
        {
            // Must run before anything reads StaticHelper state (the check count, the drawing list
            // and the loaders below), because it replaces that state with the saved choices.
            StaticHelper.Load();
            SetCheckCount();
            // Raised before any loading so the polling in the loaders and checks sees the run as
            // active; clearing it from outside stops the pass at the next poll.
            IsThreadStillRunning = true;

            // Wraps Inc as the progress callback that the loaders below receive.
            PbIncrease reportProgress = Inc;

            if (!IsThreadStillRunning)
                return;
            // A fresh bar and status text for the loading stage, replacing whatever the previous
            // run left.
            ProgressBarViewModel.Current.ProgressBar = new ProgressBar(1, true);
            ProgressBarViewModel.Current.CurrentCheckStatus = "Подготовка модуля проверок...";

            //раскрываем список чертежей в список ID
            var dwgIds = StaticHelper.Current.DwgList.Select(dwg => dwg.DwgId).ToList();

            //создаем общий список для всех ошибок
            var errors = new List<TypError>();

            // The loading stage starts from 20 steps. Each loaded list then widens it by its
            // count, because wrapping the items spends one step per item.
            ProgressBarViewModel.Current.ProgressBar.Maximum = 20;
            // Filled only when a checked preference needs blocks; HangingLs and InsertPointErrors
            // receive it either way.
            var proceededLsDbItems = new List<ProceededDbItem>();
            // Wrapped lines used by NotConnectedEquip, ExceededLength and DifferentCablesErrors,
            // as opposed to the raw lsList used by the other line checks.
            var proceededLs = new List<ProceededLs>();

            if (!IsThreadStillRunning)
                return;
            // Equipment is loaded with one condition on dwgId against the selected ids. The result
            // feeds NotNamedAddressDevices, NotConnectedEquip, RepeatingNames and the processed
            // block list.
            var equips = GenXmlHelper
                .GetEquipments(new List<SearchCondit>
                {
                    new SearchCondit("dwgId", dwgIds, true, false, false)
                }, false, reportProgress);

            ProgressBarViewModel.Current.ProgressBar.Maximum += equips.Count;

            if (!IsThreadStillRunning)
                return;
            // Teleports of the selected drawings, reused by HangingLs, InsertPointErrors and
            // TelepCableConnectError.
            var allTeleports = GenFittingHelper.GetAllTeleports(dwgIds, reportProgress);

            ProgressBarViewModel.Current.ProgressBar.Maximum += allTeleports.Count;

            if (!IsThreadStillRunning)
                return;

            // This loader gets no drawing filter, so its result is narrowed to the selected
            // drawings here; its count only widens the bar.
            var notAutoEquip = GenXmlHelper.GetNotAutoEquip(reportProgress).Where(x => dwgIds.Contains(x.DwgId))
                .ToList();

            ProgressBarViewModel.Current.ProgressBar.Maximum += notAutoEquip.Count;


            // Stays empty unless some checked preference sets IsLsLoadingNeeded. Otherwise every
            // line-based check receives no lines and reports nothing.
            var lsList = new List<Ls>();
            if (StaticHelper.Current.UserPreferences.Any(x => x.IsChecked && x.IsLsLoadingNeeded) &&
                IsThreadStillRunning)
                lsList = GenXmlHelper.GetLsList(null, true, true, reportProgress);

            // Processed items pair an insert point with a drawing id for the point matching in
            // HangingLs and InsertPointErrors. They are built only when a checked preference sets
            // IsBlocksLoadingNeeded; otherwise those checks get an empty list.
            if (StaticHelper.Current.UserPreferences.Any(x => x.IsChecked && x.IsBlocksLoadingNeeded) &&
                IsThreadStillRunning)
            {
                foreach (var baseDbItem in equips)
                {
                    if (!IsThreadStillRunning)
                        break;
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    proceededLsDbItems.Add(new ProceededDbItem(baseDbItem));
                }

                foreach (var teleport in allTeleports)
                {
                    if (IsThreadStillRunning)
                        break;

                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    proceededLsDbItems.Add(new ProceededDbItem(teleport));
                }
            }

            // Wraps each Ls as a ProceededLs of ProceededSegment items, keeping its name, user
            // name, type and main handle. A stop in the inner loop leaves a line with only part of
            // its segments, but the check just after this loop ends the run anyway.
            foreach (var ls in lsList)
            {
                if (!IsThreadStillRunning)
                    break;

                ProgressBarViewModel.Current.ProgressBar.Value++;
                var proceededLs1 = new ProceededLs(ls.Name, ls.UserName, ls.Type, ls.MainHandle);
                foreach (var lsSegment in ls.Segments)
                {
                    if (!IsThreadStillRunning)
                        break;
                    proceededLs1.Segments.Add(new ProceededSegment(lsSegment));
                }

                proceededLs.Add(proceededLs1);
            }

            // A stop during loading ends here, before any check runs and before
            // GlobalVariables.Errors is touched.
            if (!IsThreadStillRunning)
                return;

            //изменяем прогрессбар
            ProgressBarViewModel.Current.ProgressBar.Value = 0;
            // Resets the bar between loading and the first check; each check then sets its own
            // Maximum through SetProgressBarStatus.
            ProgressBarViewModel.Current.ProgressBar.Maximum = 1;

            // Checks run in the order of UserPreferences, not in the order of the cases below. A
            // CheckName with no matching case is skipped without any message.
            foreach (var check in StaticHelper.Current.UserPreferences.Where(x => x.IsChecked))
            {
                if (!IsThreadStillRunning)
                    break;
                //в зависимости от того какая выбрана проверка - присваиваем конкретному checkbox-у его метод проверки
                //также динамически создаем и добавляем в список ошибок
                switch (check.CheckName)
                {
                    // CableJournalErrors reads the cable journal itself, so it needs none of the
                    // loaded lists.
                    case "CableJournalErrors":
                        errors.AddRange(CableJournalErrors(dwgIds, check));
                        break;
                    case "NotNamedAddressDevices":
                        errors.AddRange(NotNamedAddressDevices(dwgIds, equips, check));
                        break;
                    case "AddressLsWithId0":
                        errors.AddRange(AddressLsWithId0(lsList, dwgIds, check));
                        break;
                    case "LsWithoutLead":
                        errors.AddRange(LsWithoutLead(lsList, dwgIds, check));
                        break;
                    case "LsWithoutEquip":
                        errors.AddRange(LsWithoutEquip(lsList, dwgIds, check));
                        break;
                    case "HangingLs":
                        errors.AddRange(HangingLs(lsList, allTeleports, dwgIds, proceededLsDbItems, check));
                        break;
                    // Equipment flagged IsNoCabConnectible or IsAleksaSlave is removed before the
                    // call, so it is never reported as unconnected.
                    case "NotConnectedEquip":
                        errors.AddRange(
                            NotConnectedEquip(proceededLs, dwgIds,
                                equips.OfType<BaseEquipment>().Where(x =>
                                    !x.IsNoCabConnectible && !x.IsAleksaSlave).ToList(), check));
                        break;
                    // Only named equipment whose FirstPositionName yields a LastNum takes part in
                    // the duplicate-name search.
                    case "RepeatingNames":
                        errors.AddRange(RepeatingNames(
                            equips.OfType<BaseNamedEquipment>().Where(x => x.FirstPositionName.LastNum() != null)
                                .ToList(), dwgIds, check));
                        break;
                    case "ExceededLength":
                        errors.AddRange(ExceededLength(proceededLs, check));
                        break;
                    case "DifferentCablesErrors":
                        errors.AddRange(DifferentCablesErrors(proceededLs, dwgIds, check));
                        break;
                    case "IveprErrors":
                        errors.AddRange(IveprErrors(lsList, dwgIds, check));
                        break;
                    case "InsertPointErrors":
                        errors.AddRange(InsertPointErrors(dwgIds, proceededLsDbItems, allTeleports, check));
                        break;
                    case "TelepCableConnectError":
                        errors.AddRange(TelepCableConnectError(dwgIds, allTeleports, lsList, check));
                        break;
                }
            }

            // Assigned even when empty, which replaces any previous run's result.
            GlobalVariables.Errors = errors;

            //иначе отображаем список ошибок
            if (GlobalVariables.Errors.Any())
            {
                // With errors the method returns here, so the progress reset below runs only after
                // the no-errors message.
                ProgressBarWindow.LaunchErrorsWindow();
                return;
            }

            ProgressBarWindow.NoErrorsFoundMsg();

            // Restores an idle bar, clears the status text and enables the check button again for
            // the next run.
            ProgressBarViewModel.Current.ProgressBar = new ProgressBar(1);
            ProgressBarViewModel.Current.CurrentCheckStatus = "";
            ProgressBarViewModel.Current.CheckButtonEnabled = true;
        }

        /// <summary>
        /// Reports every item whose ModelPositName matches the regex below, one BlockError per
        /// item, using the item's handle and drawing for zooming.
        /// </summary>
        private List<TypError> NotNamedAddressDevices(List<string> dwgIds, List<BaseItemDb> equips,
            CheckItemViewModel check)
        {
            // Errors gathered by this check. They are returned as they stand when an exception is
            // caught, while a stop request returns a new empty list instead.
            var listtocheck = new List<TypError>();
            try
            {
                if (IsThreadStillRunning == false) return new List<TypError>();
                _currentCheckCount++;
                // The whole title must be one 'x', then any word characters, then "y.z" at the
                // end. Example: "xy.z" and "xA1y.z" match, while "xA1y.2" and "Ax1y.z" do not.
                var devicesRegEx = new Regex(@"^[x]{1}\w*[y]{1}[\.]{1}[z]{1}$");
                if (!SetProgressBarStatus(equips.Count, check.Content)) return new List<TypError>();

                // Drawing info for the selected ids supplies each error's drawing name and zoom
                // size. First throws when an item's drawing is missing from it, which ends the
                // check through the catch with the errors found so far.
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var equip in equips)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    ProgressBarViewModel.Current.ProgressBar.Value++;

                    var title = equip.ModelPositName();
                    if (devicesRegEx.IsMatch(title))
                    {
                        var currentProjDWG = projDWGs.First(x => x.Id == equip.DwgId);
                        listtocheck.Add(new BlockError
                        {
                            ObjectHandle = equip.Handle,
                            ErrorText = $"Не пронумеровано адресное оборудование",
                            DwgId = equip.DwgId,
                            Title = title,
                            DwgName = currentProjDWG.Name,
                            Size = currentProjDWG.GetZoomWindowHalfSize
                        });
                    }
                }

                // Closes the stage. It also returns false when the run was stopped after the loop,
                // which throws away the collected errors.
                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Finds line segments whose IdDescr is "0" and groups them into one LineError per line and
        /// drawing. Each error is titled with the line's UserName and centred on the first such
        /// segment.
        /// </summary>
        private List<TypError> AddressLsWithId0(List<Ls> lsList, List<string> dwgIds, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;

                if (!SetProgressBarStatus(lsList.Count, check.Content)) return new List<TypError>();

                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var ls in lsList)
                {
                    if (IsThreadStillRunning == false)
                        break;

                    // Only segments lying in the selected drawings are considered.
                    var segments = ls.Segments.Where(lsSegment => dwgIds.Contains(lsSegment.DwgId)).ToList();

                    ProgressBarViewModel.Current.ProgressBar.Value++;

                    // Distinct drawing ids in first-seen order. Where reads uniqueDwg lazily, so a
                    // drawing added in one step is already excluded in the next. Example: segments
                    // in A, A, B give [A, B].
                    var uniqueDwg = new List<string>();
                    foreach (var lsSegment in segments.Where(lsSegment => !uniqueDwg.Contains(lsSegment.DwgId)))
                        uniqueDwg.Add(lsSegment.DwgId);

                    // Example: segments A("0"), A("5"), B("0") give two errors, one holding A's
                    // "0" segment and one holding B's. A drawing with no "0" segment adds nothing,
                    // because of the Count check below.
                    foreach (var dwg in uniqueDwg)
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        var error = new LineError
                        {
                            SingleLsHandles = new List<string[]>()
                        };
                        foreach (var lsSegment in segments)
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            // The drawing lookup runs for every segment, not only the matching
                            // ones, so any segment whose drawing lacks info ends the check through
                            // the catch.
                            var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                            if (lsSegment.DwgId == dwg && lsSegment.IdDescr == "0")
                            {
                                error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                                error.DwgId = lsSegment.DwgId;
                                error.DwgName = currentProjDWG.Name;
                            }
                        }

                        if (error.SingleLsHandles.Count == 0) continue;
                        // Every matching segment has DwgId equal to dwg, so the name and the zoom
                        // size come from the same drawing.
                        var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                        {
                            error.ObjectHandle = error.SingleLsHandles[0][0];
                            error.Title = ls.UserName;
                            error.ErrorText = $"Не назначена марка кабеля для линии связи";
                            error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                        }
                        listtocheck.Add(error);
                    }
                }


                if (IsThreadStillRunning == false) return new List<TypError>();
                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Among Als lines, reports each line with an empty MainHandle as one LineError that covers
        /// all its segments in the selected drawings. A line with no segment in those drawings
        /// yields no error.
        /// </summary>
        private List<TypError> LsWithoutLead(List<Ls> lsList, List<string> dwgIds, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                // Only Als instances are checked; other Ls types are ignored by this check.
                var filteredLslist = lsList.Where(x => x is Als).ToList();
                _currentCheckCount++;

                if (!SetProgressBarStatus(filteredLslist.Count, check.Content)) return new List<TypError>();

                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var ls in filteredLslist)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();

                    var segments = ls.Segments.Where(lsSegment => dwgIds.Contains(lsSegment.DwgId)).ToList();
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    // Only the exact empty string enters this branch; a null MainHandle does not.
                    if (ls.MainHandle == string.Empty)
                    {
                        var error = new LineError
                        {
                            SingleLsHandles = new List<string[]>()
                        };
                        // DwgId and DwgName are overwritten for each segment, so they end up
                        // naming the last segment's drawing, while ObjectHandle below takes the
                        // first segment's handle.
                        foreach (var lsSegment in segments)
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                            error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                            error.DwgId = lsSegment.DwgId;
                            error.DwgName = currentProjDWG.Name;
                        }

                        if (error.SingleLsHandles.Count == 0) continue;
                        var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                        {
                            error.ObjectHandle = error.SingleLsHandles[0][0];
                            error.Title = ls.UserName;
                            error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                            error.ErrorText = $"Адресная линия связи не подключена к ППК";
                        }
                        listtocheck.Add(error);
                    }
                }


                if (IsThreadStillRunning == false) return new List<TypError>();
                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Reports each line for which GetEquipments("", false) returns nothing, putting all its
        /// segments from the selected drawings into one LineError. Lines with at least one device,
        /// or with no segment in the selected drawings, are skipped.
        /// </summary>
        private List<TypError> LsWithoutEquip(List<Ls> lsList, List<string> dwgIds, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;
                if (!SetProgressBarStatus(lsList.Count, check.Content)) return new List<TypError>();

                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var ls in lsList)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    // The equipment test comes before the segment filter, so a line with devices
                    // costs no segment work.
                    if (ls.GetEquipments("", false).Count != 0) continue;
                    var segments = ls.Segments.Where(lsSegment => dwgIds.Contains(lsSegment.DwgId)).ToList();
                    var error = new LineError
                    {
                        SingleLsHandles = new List<string[]>()
                    };
                    foreach (var lsSegment in segments)
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                        error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                        error.DwgId = lsSegment.DwgId;
                        error.DwgName = currentProjDWG.Name;
                    }

                    if (error.SingleLsHandles.Count == 0) continue;
                    var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                    {
                        error.ObjectHandle = error.SingleLsHandles[0][0];
                        error.Title = ls.UserName;
                        error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                        error.ErrorText = $"К линии связи не подключено оборудование";
                    }
                    listtocheck.Add(error);
                }

                if (IsThreadStillRunning == false) return new List<TypError>();
                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Reports segments with a loose end, meaning an end that meets neither another segment of
        /// the same line nor any processed block's insert point in the same drawing. Segments
        /// connected to a teleport of the line are not checked. Each loose segment becomes its own
        /// LineError.
        /// </summary>
        private List<TypError> HangingLs(List<Ls> lsList, List<Teleport> allTeleports, List<string> dwgIds,
            List<ProceededDbItem> proceededBlockList, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;

                if (!SetProgressBarStatus(lsList.Count, check.Content)) return new List<TypError>();
                if (IsThreadStillRunning == false) return new List<TypError>();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var ls in lsList)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    var segments = ls.Segments.Where(lsSegment => dwgIds.Contains(lsSegment.DwgId)).ToList();
                    ProgressBarViewModel.Current.ProgressBar.Value++;

                    // Teleports of this line in groups. Every segment that any of them lists as
                    // connected is collected so that it can be skipped below.
                    var teleports = ls.GetTeleports(true, null, allTeleports);

                    var segmentFormTeleports = new List<LsSegment>();

                    foreach (var teleport in teleports)
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        foreach (var teleport1 in teleport.Value)
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            segmentFormTeleports.AddRange(teleport1.ConnectedLsSegments);
                        }
                    }

                    // Pool of points to match against: both ends of every segment of this line in
                    // the selected drawings, plus every processed block's insert point, each
                    // tagged with its drawing id.
                    var proceededSegments = new List<KeyValuePair<Point3d, string>>();
                    if (IsThreadStillRunning == false) return new List<TypError>();

                    proceededSegments.AddRange(segments.Select(segment => new KeyValuePair<Point3d, string>(
                        segment.Line.StartPoint, segment.DwgId)));

                    proceededSegments.AddRange(segments.Select(segment => new KeyValuePair<Point3d, string>(segment.Line.EndPoint,
                        segment.DwgId)));

                    // The block points are added for every line, so the pool is rebuilt per line.
                    // When block loading was not requested the list is empty and only segment ends
                    // count.
                    proceededSegments.AddRange(proceededBlockList.Select(item =>
                        new KeyValuePair<Point3d, string>(item.InsertPoint, item.DwgId)));

                    // Example: segments P-Q and Q-R with a block at P. P counts 2 (its own end and
                    // the block) and Q counts 2 for both segments (their own end and the other's),
                    // but R counts only 1, so Q-R is reported.
                    foreach (var lsSegment in segments.Where(x => !segmentFormTeleports.Contains(x)))
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        // A segment's own ends are in the pool, so a count of 1 means nothing else
                        // touches that end; a connected end counts at least 2.
                        var countStartPoints = 0;
                        var countEndPoints = 0;
                        foreach (var item in proceededSegments)
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            //кол-во вхождений начала этого участка в проверяемый список точек 
                            if (item.Key.IsToleranEqualTo(lsSegment.Line.StartPoint) && item.Value == lsSegment.DwgId)
                                countStartPoints++;

                            //кол-во вхождений конца этого участка в проверяемый список точек 
                            if (item.Key.IsToleranEqualTo(lsSegment.Line.EndPoint) && item.Value == lsSegment.DwgId)
                                countEndPoints++;
                        }

                        //если концов отрезка меньше 2-х - значит что-либо не соединено, делаем соотв. проверку!
                        if (countStartPoints < 2 || countEndPoints < 2)
                        {
                            var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                            var error = new LineError {SingleLsHandles = new List<string[]>()};
                            error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                            error.DwgId = lsSegment.DwgId;
                            error.DwgName = currentProjDWG.Name;
                            if (error.SingleLsHandles.Count == 0) continue;
                            {
                                error.ObjectHandle = error.SingleLsHandles[0][0];
                                error.Title = ls.UserName;
                                error.Size = currentProjDWG.GetZoomWindowHalfSize;
                                error.ErrorText = $"Участок линии связи ни к чему не подключен";
                            }
                            listtocheck.Add(error);
                        }
                    }
                }


                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Matches each connectible device of the selected drawings against the ends of processed
        /// segments at its insert point. A device that no segment touches gets a not-connected
        /// error. A device touched by segments of lines missing from its ConnectedLsNames gets an
        /// error that lists those lines by UserLsName.
        /// </summary>
        private List<TypError> NotConnectedEquip(List<ProceededLs> lsList, List<string> dwgIds,
            List<BaseEquipment> equips, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;
                // The equipment database, loaded from the path GetPathToBakupIfExist returns for
                // EquipDbFilePath, supplies the positName used as each error's Title.
                var dbFile = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));

                if (IsThreadStillRunning == false) return new List<TypError>();
                // Flattens every processed segment of every line, keeping those in the selected
                // drawings.
                var segmentsList = lsList
                    .SelectMany(lse => lse.Segments, (lse, lsSegment) => new {lse, lsSegment})
                    .Where(b => dwgIds.Contains(b.lsSegment.DwgId))
                    .Select(b => b.lsSegment).ToList();

                var equipsTup = equips.Where(x => dwgIds.Contains(x.DwgId)).ToList();

                // Devices without an image are kept as they are; devices sharing an ImageId
                // collapse to the one with the most ConnectedLsNames. Example: three devices with
                // ImageId 7 and 0, 2 and 1 connected names leave only the one with 2, so the image
                // is checked once.
                equipsTup = equipsTup
                    .Where(x => !x.HasImage).Concat(equipsTup.Where(x => x.HasImage).GroupBy(x => x.ImageId,
                        (key, g) => g.OrderByDescending(e => e.ConnectedLsNames.Count).First())).ToList();

                if (!SetProgressBarStatus(equipsTup.Count, check.Content)) return new List<TypError>();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var equip in equipsTup)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    // A segment touches the device when either of its ends is within tolerance of
                    // the insert point in the same drawing.
                    var lsSegments = segmentsList.Where(x =>
                        equip.DwgId == x.DwgId && (x.Line.StartPoint.IsToleranEqualTo(equip.InsertPoint) ||
                                                   x.Line.EndPoint.IsToleranEqualTo(equip.InsertPoint)));
                    var currentProjDWG = projDWGs.First(x => x.Id == equip.DwgId);
                    // Where never returns an array, so the cast fails and ToArray runs once, which
                    // keeps Any and the later Where from scanning segmentsList again.
                    var enumerable = lsSegments as ProceededSegment[] ?? lsSegments.ToArray();

                    //Если к устройства не подключена ни одна линия связи
                    if (!enumerable.Any())
                    {
                        // Title is the positName of the database element with the same handle.
                        // SingleOrDefault gives null when none matches and throws when several do,
                        // which the catch turns into a logged partial result.
                        listtocheck.Add(new BlockError
                        {
                            ObjectHandle = equip.Handle,
                            ErrorText = "Не подключенное неавтономное устройство",
                            DwgId = equip.DwgId,
                            Title = dbFile.Root?.Elements().Where(element =>
                                        element.Attribute("handle")?.Value == equip.Handle)
                                    .Select(element =>
                                        element.Attribute("positName") != null
                                            ? element.Attribute("positName").Value
                                            : "")
                                    .SingleOrDefault(),
                            DwgName = currentProjDWG.Name,
                            Size = currentProjDWG.GetZoomWindowHalfSize
                        });
                    }
                    else
                    {
                        //Если к устройству подключена линия связи которой нет в бд
                        var connLsNamesDb = equip.ConnectedLsNames.Distinct().ToList();
                        // Segments at the device whose LsName is not among the device's recorded
                        // lines, one per line name. Example: recorded [L1] with touching segments
                        // of L1, L2, L2 gives a single entry for L2.
                        var connectedLsSegmBlock = enumerable.Where(x => !connLsNamesDb.Contains(x.LsName))
                            .DistinctBy(x => x.LsName);
                        if (connectedLsSegmBlock.Any())
                        {
                            var uniqLsNames = string.Join(", ",
                                connectedLsSegmBlock.Select(x => x.UserLsName));
                            listtocheck.Add(new BlockError
                            {
                                ObjectHandle = equip.Handle,
                                ErrorText = $"К устройству {equip.ModelPositName()} некорректно подключены линии связи: {uniqLsNames}. Переподключите устройство",
                                DwgId = equip.DwgId,
                                Title = dbFile.Root?.Elements().Where(element =>
                                            element.Attribute("handle")?.Value == equip.Handle)
                                        .Select(element =>
                                            element.Attribute("positName") != null
                                                ? element.Attribute("positName").Value
                                                : "")
                                        .SingleOrDefault(),
                                DwgName = currentProjDWG.Name,
                                Size = currentProjDWG.GetZoomWindowHalfSize
                            });
                        }
                    }
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Reports every device that shares at least one position name with another device. Each
        /// pair is examined from both sides, so both members of a clash are reported, each handle
        /// only once.
        /// </summary>
        private List<TypError> RepeatingNames(List<BaseNamedEquipment> equips, List<string> dwgIds,
            CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;
                if (IsThreadStillRunning == false) return new List<TypError>();
                if (!SetProgressBarStatus(equips.Count, check.Content)) return new List<TypError>();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);
                foreach (var baseDbItem in equips)
                {
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    var listPositionNames = baseDbItem.PositionNames();
                    // Candidates share a position name with baseDbItem and are not baseDbItem
                    // itself. Items with baseDbItem's ImageId are skipped unless the item has no
                    // image, so blocks of one image do not count as duplicates of each other.
                    foreach (var item in equips.Where(item => listPositionNames.Intersect(item.PositionNames()).Any())
                        .Where(item => item.Handle != baseDbItem.Handle)
                        .Where(item => item.ImageId != baseDbItem.ImageId || !item.HasImage)
                        .OrderBy(x => x.FirstPositionName))
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        var currentProjDWG = projDWGs.First(x => x.Id == item.DwgId);
                        // Skips a handle already reported. SingleOrDefault returns null when it is
                        // absent and Contains(null) is false, so the item is added. Example: A and
                        // B both named 1.1; processing A adds B, processing B adds A, and later
                        // visits skip both.
                        if (listtocheck.Contains(listtocheck.SingleOrDefault(o => o.ObjectHandle == item.Handle))) continue;
                        listtocheck.Add(new BlockError
                        {
                            ObjectHandle = item.Handle,
                            DwgId = item.DwgId,
                            DwgName = currentProjDWG.Name,
                            ErrorText = $"Повторяющиеся имена оборудования",
                            Size = currentProjDWG.GetZoomWindowHalfSize,
                            Title = item.ModelPositName()
                        });
                    }
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// For each line with a MainHandle, finds the head device's article and drawing in the
        /// equipment database, then its maxLsLength in the equipment library. The line is reported
        /// when its computed length exceeds that limit. Only the line's segments in the head
        /// device's drawing are reported.
        /// </summary>
        private List<TypError> ExceededLength(List<ProceededLs> lsList, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            // Both files load outside the try, so a load failure propagates to GetAllErrors
            // instead of being logged here.
            var equipFile = XDocument.Load(GlobalNames.EquipLibFilePath);
            var dbFile = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));

            try
            {
                _currentCheckCount++;
                var filteredLsList = lsList.Where(ls => ls.MainHandle != "").ToList();
                if (!SetProgressBarStatus(lsList.Count + filteredLsList.Count, check.Content)) return new List<TypError>();
                if (IsThreadStillRunning == false) return new List<TypError>();

                // Lengths for all kept lines come from one call against the Ls database file and
                // are then looked up by line name.
                var lsLengths = GenLsHelper.CalcLsLength(
                    GlobalNames.LsDbFilePath, filteredLsList.Select(ls => ls.Name).ToList());

                // Called without ids, so the drawing info is not limited to the selected drawings;
                // the reported segments are picked by the head device's dwgId instead.
                var projDWGs = DwgHelper.GetProjectDwgsInfo();

                foreach (var ls in filteredLsList)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    ProgressBarViewModel.Current.ProgressBar.Value++;

                    var mainEquipArticle = "";
                    var maxLength = "";
                    var mainEquipHandle = ls.MainHandle;
                    var dwgId = "";

                    // SingleOrDefault throws when two database elements share the handle, which
                    // ends the check through the catch.
                    var equip = dbFile.Root?.Elements()
                        .SingleOrDefault(item => item.Attribute("handle")?.Value == mainEquipHandle);
                    if (equip != null)
                    {
                        dwgId = equip.Attribute("dwgId")?.Value;
                        mainEquipArticle = equip.Attribute("article")?.Value;
                    }

                    // A head device missing from the database leaves the article empty, so no
                    // limit is read and the line is skipped below.
                    if (mainEquipArticle != "")
                    {
                        var equipLib = equipFile.Root?.Elements()
                            .SingleOrDefault(item => item.Attribute("article")?.Value == mainEquipArticle);

                        var maxLengthXAttribute = equipLib?.Attribute("maxLsLength");
                        if (maxLengthXAttribute != null)
                            maxLength = maxLengthXAttribute.Value;
                    }


                    // A missing, empty or unparsable attribute leaves the limit at 0. The test
                    // below skips any limit within 0.01 of zero, so such lines are never reported.
                    // The value is parsed with the invariant culture.
                    var maxLengthDouble = 0d;
                    if (!string.IsNullOrEmpty(maxLength))
                        double.TryParse(maxLength, NumberStyles.Any, CultureInfo.InvariantCulture,
                            out maxLengthDouble);

                    // The library limit is scaled by 1000 before it is compared with the computed
                    // length.
                    if (lsLengths[ls.Name] <= maxLengthDouble * 1000 || Math.Abs(maxLengthDouble) <= 0.01) continue;
                    // Only segments in the head device's drawing are gathered; if there are none,
                    // the Count check below drops the error.
                    var segments = ls.Segments.Where(seg => seg.DwgId == dwgId).ToList();
                    var error = new LineError
                    {
                        SingleLsHandles = new List<string[]>()
                    };
                    foreach (var lsSegment in segments)
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                        error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                        error.DwgId = lsSegment.DwgId;
                        error.DwgName = currentProjDWG.Name;
                    }

                    if (error.SingleLsHandles.Count == 0) continue;
                    var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                    {
                        error.ObjectHandle = error.SingleLsHandles[0][0];
                        error.Title = ls.UserLsName;
                        error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                        // Example: a limit of 120 and a length of 125400 give (int)5400 / 1000 = 5
                        // by integer division, so any excess under 1000 shows as 0.
                        error.ErrorText =
                            $"Длина линии связи превышает максимально допустимую на {(int) (lsLengths[ls.Name] - maxLengthDouble * 1000) / 1000} м.";
                    }
                    listtocheck.Add(error);
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Ошибка метода ExceededLength:");
            }

            return listtocheck;
        }

        /// <summary>
        /// Looks for lines that leave a block's insert point and come back to it. For each pair of
        /// block and line with two or more segments ending at the insert point, each of those
        /// segments is followed from its far end by CheckLsPassing, which adds any loop it finds to
        /// _listtocheck.
        /// </summary>
        private List<TypError> BlockInsertPointsLoops(List<ProceededLs> lsList, List<ProceededDbItem> blockPointList,
            List<string> dwgIds, CheckItemViewModel check)
        {
            _listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;
                // One bar step per pair of block and line, so the stage size is their product.
                if (!SetProgressBarStatus(blockPointList.Count * lsList.Count, "Петли в местах вставки блоков"))
                    return new List<TypError>();

                foreach (var block in blockPointList)
                {
                    foreach (var ls in lsList)
                    {
                        ProgressBarViewModel.Current.ProgressBar.Value++;

                        var lsSegmentsConnectedToBlock = new List<ProceededSegment>();

                        foreach (var segment in ls.Segments)
                        {
                            if (!block.InsertPoint.IsToleranEqualTo(segment.Line.StartPoint) &&
                                !block.InsertPoint.IsToleranEqualTo(segment.Line.EndPoint)) continue;
                            lsSegmentsConnectedToBlock.Add(segment);
                        }

                        // A single segment at the block cannot close a loop there.
                        if (lsSegmentsConnectedToBlock.Count <= 1) continue;
                        foreach (var segment in lsSegmentsConnectedToBlock)
                        {
                            CheckLsPassing(ls, segment,
                                segment.Line.StartPoint.IsToleranEqualTo(block.InsertPoint)
                                    ? segment.Line.EndPoint
                                    : segment.Line.StartPoint,
                                block.InsertPoint);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Ошибка метода ExceededLength:");
            }

            return _listtocheck;
        }

        /// <summary>
        /// Depth-first walk over the line's segments, starting at startingSegmentEndPoint. Segments
        /// touching that point are marked IsWatched and collected. If one of them also touches
        /// blockPoint, the path has returned to the block, one error is added and the walk stops;
        /// otherwise the walk continues from each collected segment's other end.
        /// </summary>
        private void CheckLsPassing(ProceededLs ls, ProceededSegment startingSegment,
            Point3d startingSegmentEndPoint, Point3d blockPoint)
        {
            var lsSegmentsConnectedToEndPoints = new List<ProceededSegment>();

            foreach (var segment in ls.Segments)
            {
                // Nothing in this class clears IsWatched, so a segment visited once is skipped in
                // every later walk over the same ProceededLs objects. This also bounds the
                // recursion, since each segment is entered at most once.
                if (segment.IsWatched || segment.Handle == startingSegment.Handle)
                    continue;

                if (!segment.Line.StartPoint.IsToleranEqualTo(startingSegmentEndPoint) &&
                    !segment.Line.EndPoint.IsToleranEqualTo(startingSegmentEndPoint))
                    continue;
                segment.IsWatched = true;
                lsSegmentsConnectedToEndPoints.Add(segment);
            }

            // No unvisited neighbour at this point: the path ends here without closing a loop.
            if (lsSegmentsConnectedToEndPoints.Count == 0)
                return;
            var projDWGs = DwgHelper.GetProjectDwgsInfo();
            foreach (var segment in lsSegmentsConnectedToEndPoints)
            {
                // Example: a block at P with segments P-Q, Q-R and R-P. Starting from Q, Q-R is
                // collected and does not touch P, so the walk moves on to R, finds R-P, which
                // touches P, and reports R-P.
                if (segment.Line.EndPoint.IsToleranEqualTo(blockPoint) ||
                    segment.Line.StartPoint.IsToleranEqualTo(blockPoint))
                {
                    var currentProjDWG = projDWGs.First(x => x.Id == segment.DwgId);
                    var error = new LineError
                    {
                        SingleLsHandles = new List<string[]> {new[] {segment.Handle, segment.DwgId}},
                        DwgId = segment.DwgId,
                        DwgName = currentProjDWG.Name
                    };
                    if (error.SingleLsHandles.Count != 0)
                    {
                        error.ObjectHandle = error.SingleLsHandles[0][0];
                        error.Title = ls.Name;
                        error.Size = currentProjDWG.GetZoomWindowHalfSize;
                        error.ErrorText = "Петли в местах вставки блоков";
                    }
                    _listtocheck.Add(error);
                    // Returns after the first closing segment found from this point, so neighbours
                    // not yet followed are not walked.
                    return;
                }
            }

            foreach (var segment in lsSegmentsConnectedToEndPoints)
            {
                // The next point is the end of the segment that is not the shared point.
                CheckLsPassing(ls, segment,
                    startingSegmentEndPoint.IsToleranEqualTo(segment.Line.EndPoint)
                        ? segment.Line.StartPoint
                        : segment.Line.EndPoint,
                    blockPoint);
            }
        }

        /// <summary>
        /// Reads the cable journal XML: each root child is a line with a userLsName, and each of
        /// its children is a piece with handle, dwgId, firstEquip and lastEquip. A piece in a
        /// selected drawing is reported when an end device is missing, or when both ends name the
        /// same device, except when both are "XD" or both end in "z".
        /// </summary>
        private List<TypError> CableJournalErrors(List<string> dwgIds, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;
                // The stage has two steps and is set to full right after loading; the piece loop
                // does not move the bar.
                if (!SetProgressBarStatus(2, check.Content)) return new List<TypError>();
                var cabelJournalXml = DocsHelper.GetCabJornalXmlData();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);
                ProgressBarViewModel.Current.ProgressBar.Value = 2;
                if (cabelJournalXml.Root != null)
                    foreach (var ls in cabelJournalXml.Root.Elements())
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        var userLsName = ls.Attribute("userLsName");
                        foreach (var pt in ls.Elements())
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            var handle = pt.Attribute("handle")?.Value;
                            var dwgId = pt.Attribute("dwgId")?.Value;
                            // Pieces without a handle or drawing id cannot be zoomed to and are
                            // skipped, as are pieces in drawings that are not selected.
                            if (string.IsNullOrEmpty(handle) || string.IsNullOrEmpty(dwgId)) continue;
                            if (!dwgIds.Contains(dwgId)) continue;

                            var lsFirstEquip = pt.Attribute("firstEquip")?.Value;
                            var lsLastEquip = pt.Attribute("lastEquip")?.Value;
                            // Example: "A1"/"A1" is reported as coinciding, "A1z"/"A1z" and
                            // "XD"/"XD" pass, and "A1"/"" is reported as a missing end.
                            if (string.IsNullOrEmpty(lsFirstEquip) || string.IsNullOrEmpty(lsLastEquip) ||
                                (lsFirstEquip == lsLastEquip &&
                                 !(lsFirstEquip == "XD" && lsLastEquip == "XD") &&
                                 !(lsFirstEquip.EndsWith("z") && lsLastEquip.EndsWith("z"))))
                            {
                                var currentProjDWG = projDWGs.First(x => x.Id == dwgId);
                                var error = new LineError
                                {
                                    SingleLsHandles = new List<string[]> {new[] {handle, dwgId}},
                                    DwgId = dwgId,
                                    DwgName = DwgHelper.GetDwgNameById(dwgId)
                                };
                                if (error.SingleLsHandles.Count != 0)
                                {
                                    error.ObjectHandle = error.SingleLsHandles[0][0];
                                    error.Title = userLsName?.Value;
                                    error.Size = currentProjDWG.GetZoomWindowHalfSize;
                                    error.ErrorText = lsFirstEquip == lsLastEquip
                                        ? "КЖ - Начальное и конечное устройства отрезка совпадают"
                                        : "КЖ - Отрезок не имеет начального или конечного устройства";
                                }
                                listtocheck.Add(error);
                            }
                        }
                    }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// On address lines only, reports segments in the selected drawings whose CableId differs
        /// from the rest of the line. Lines with a single cable id are skipped.
        /// </summary>
        private List<TypError> DifferentCablesErrors(List<ProceededLs> lsList, List<string> dwgIds,
            CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();

            try
            {
                _currentCheckCount++;

                var addressLsList = lsList.Where(ls => ls.Type == "address").ToList();

                if (!SetProgressBarStatus(addressLsList.Count(), check.Content)) return new List<TypError>();

                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);
                foreach (var ls in addressLsList)
                {
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    var segments = ls.Segments.Where(x => dwgIds.Contains(x.DwgId)).ToList();
                    // Distinct keeps first-seen order, so index 0 is the cable of the earliest
                    // segment.
                    var uniqueCableIdsOnLs = segments.Select(x => x.CableId).Distinct().ToList();
                    if (uniqueCableIdsOnLs.Count <= 1) continue;

                    if (uniqueCableIdsOnLs.Count == 2)
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        var segments1 = segments.Where(x => x.CableId == uniqueCableIdsOnLs[0]).ToList();
                        var segments2 = segments.Where(x => x.CableId == uniqueCableIdsOnLs[1]).ToList();

                        // Picks the smaller group, and segments1 on a tie. Example: 5 segments on
                        // cable A and 2 on cable B report the 2 segments on B in one error.
                        var moreSegments = segments1.Count > segments2.Count ? segments2 : segments1;

                        var error = new LineError
                        {
                            SingleLsHandles = new List<string[]>()
                        };
                        foreach (var lsSegment in moreSegments)
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                            error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                            error.DwgId = lsSegment.DwgId;
                            error.DwgName = currentProjDWG.Name;
                        }

                        if (error.SingleLsHandles.Count == 0) continue;
                        var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                        error.ObjectHandle = error.SingleLsHandles[0][0];
                        error.Title = ls.UserLsName;
                        error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                        error.ErrorText = $"Отличается марка кабеля на участке АЛС";
                        listtocheck.Add(error);
                    }
                    else
                    {
                        // With three or more cables, each cable's group becomes its own error, so
                        // every segment of the line in the selected drawings is reported.
                        foreach (var cableId in uniqueCableIdsOnLs)
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();
                            var segs = segments.Where(x => x.CableId == cableId).ToList();

                            var error = new LineError
                            {
                                SingleLsHandles = new List<string[]>()
                            };
                            foreach (var lsSegment in segs)
                            {
                                if (IsThreadStillRunning == false) return new List<TypError>();
                                var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                                error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                                error.DwgId = lsSegment.DwgId;
                                error.DwgName = currentProjDWG.Name;
                            }

                            if (error.SingleLsHandles.Count == 0) continue;
                            var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                            error.ObjectHandle = error.SingleLsHandles[0][0];
                            error.Title = ls.UserLsName;
                            error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                            error.ErrorText = "На разных участках АЛС используется разная марка кабеля";
                            listtocheck.Add(error);
                        }
                    }
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Ошибка метода DifferentCablesErrors:");
            }

            return listtocheck;
        }

        /// <summary>
        /// Checks power12 lines against the project's equipment type file. Each line needs exactly
        /// one device from iveprList. When it has exactly one, power boxes must not share the line
        /// with other devices, and each listed power12 device must support the source's output
        /// voltage. Lines holding both an IsSonarMainEquip and an IsPowerBr device, or both an
        /// IsMdu and an IsFlap device, are skipped.
        /// </summary>
        private List<TypError> IveprErrors(List<Ls> lsList, List<string> dwgIds, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                // Loads db_equip.xml from the project's RCL folder; it lists device types with
                // their ugoName, ports and voltage attributes.
                var eqTypeFile = XDocument.Load(
                    Path.Combine(Path.Combine(GlobalNames.CurrentProjectDirPath, "RCL"), "db_equip.xml"));
                // Position names (the error titles) are looked up by handle in the project base.
                var dbFile = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));
                // Pairs of (article, outputVoltage) for the elements with one of the two listed
                // ugoName values; a line's equipment is matched to it by Article.
                var iveprList = eqTypeFile.Root?.Elements()
                    .Where(el => el.Attribute("ugoName") is {Value: "RC-UGO-IP12-01" or "RC-UGO-IP24-01"})
                    .Select(el => new Tuple<string, string>(el.Attribute("article")?.Value,
                        el.Attribute("outputVoltage")?.Value)).ToList();
                // Every other element with a port whose supportedLsType is power12, with its
                // voltages split on "/". Elements whose ugoName is RC-UGO-BRP-01 take them from
                // outputVoltage, the rest from voltage. Entries without an article are dropped.
                var incorrectEquipList = eqTypeFile.Root?.Elements()
                    .Where(el =>
                    {
                        var eelement = el.Attribute("ugoName");
                        if (eelement != null && (eelement.Value == "RC-UGO-IP12-01" ||
                                                 eelement.Value == "RC-UGO-IP24-01"))
                            return false;
                        var subel = el.Element("ports");
                        return (subel?.Elements().Count(e =>
                            e.Attribute("supportedLsType")?.Value == "power12")) > 0;
                    }
                    )
                    .Select(el => new
                    {   
                        Article = el.Attribute("article")?.Value, CurConsumpStandBy = el.Attribute("сurConsumpStandby")?.Value,
                        CurConsumpAlarm = el.Attribute("сurConsumpAlarm")?.Value,
                        Voltages = el.Attribute(el.Attribute("ugoName")?.Value == "RC-UGO-BRP-01"
                                ? "outputVoltage"
                                : "voltage")
                            ?.Value.Split(new[] { "/" }, StringSplitOptions.None).ToList()
                    })
                    .Where(el => el.Article != null)
                    .ToList();
                _currentCheckCount++;

                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                if (!SetProgressBarStatus(lsList.Count, check.Content)) return new List<TypError>();
                // iveprList is null only when the file has no root, in which case no line is
                // checked.
                if (iveprList != null)
                    foreach (var ls in lsList.Where(ls => ls.Type == "power12"))
                    {
                        if (IsThreadStillRunning == false) break;
                        var lsEquips = ls.GetEquipments("", false);
                        var iveprArticlesList = iveprList.Select(x => x.Item1);
                        var iveprs = lsEquips.Where(itemDb => iveprArticlesList.Contains(itemDb.Article)).ToList();

                        //Проверка, если на линии связи есть СОУЭ или СИТ и ФлАП или М (или бокса блокировки), то пропускаем линию связи
                        if (lsEquips.Any(x => x.IsSonarMainEquip) && lsEquips.Any(x => x.IsPowerBr)) ;
                        else if (lsEquips.Any(x => x.IsMdu) && lsEquips.Any(x => x.IsFlap)) ;
                        else
                        {
                            // Exactly one source leads to the box and voltage checks; zero or
                            // several sources go to the else branch and flag the whole line.
                            if (iveprs.Count == 1)
                            {
                                if (IsThreadStillRunning == false) return new List<TypError>();
                                //получаем напряжение ивепра, который подключен к АЛС
                                var voltage = iveprList.FirstOrDefault(x => iveprs.First().Article == x.Item1)
                                    ?.Item2;

                                var currentLsEquipArticles = lsEquips.Select(x => x.Article);
                                var incorrectLsEquip =
                                    incorrectEquipList.Where(x => currentLsEquipArticles.Contains(x.Article))
                                        .ToList();

                                // Each power box is reported when the line also has any device
                                // that is neither a power source nor a power box.
                                var powerBoxes = lsEquips.Where(x => x.IsPowerBr);
                                if (powerBoxes.Any())
                                    if (lsEquips.Any(x => !x.IsPowerSourse && !x.IsPowerBr))
                                    {
                                        foreach (var equip in powerBoxes)
                                        {
                                            var currentProjDWG1 = projDWGs.First(x => x.Id == equip.DwgId);
                                            listtocheck.Add(new BlockError
                                            {
                                                ObjectHandle = equip.Handle,
                                                ErrorText =
                                                    "На одной линии связи с боксом резервного питания (БР) не должно быть устойств помимо БР и источников питания",
                                                DwgId = equip.DwgId,
                                                Title = dbFile.Root?.Elements().Where(element =>
                                                            element.Attribute("handle")?.Value == equip.Handle)
                                                        .Select(element =>
                                                            element.Attribute("positName") != null
                                                                ? element.Attribute("positName").Value
                                                                : "")
                                                        .SingleOrDefault(),
                                                DwgName = currentProjDWG1.Name,
                                                Size = currentProjDWG1.GetZoomWindowHalfSize
                                            });
                                        }
                                    }

                                //проверяем напряжения на оборудовании в детекторах ивепра
                                if (voltage != null)
                                    foreach (var lsequip in incorrectLsEquip)
                                    {
                                        // Example: source voltage "12" with a device voltage of
                                        // "24" is reported, while "12/24" splits into [12, 24] and
                                        // passes.
                                        if (IsThreadStillRunning == false) break;

                                        //если нет такого напряжения, делаем ошибку
                                        if (lsequip.Voltages.Contains(voltage))
                                            continue;

                                        // One error per library entry, placed on the first device
                                        // of the line with that article, even when several devices
                                        // share it.
                                        var baseDbItem = lsEquips.First(x => x.Article == lsequip.Article);
                                        var currentProjDWG2 = projDWGs.First(x => x.Id == baseDbItem.DwgId);
                                        listtocheck.Add(new BlockError
                                        {
                                            ObjectHandle = baseDbItem.Handle,
                                            ErrorText =
                                                "Величина напряжения устройства не соответствует величине напряжения подключенного источника питания",
                                            DwgId = baseDbItem.DwgId,
                                            Title = dbFile.Root?.Elements().Where(element =>
                                                        element.Attribute("handle")?.Value == baseDbItem.Handle)
                                                    .Select(element =>
                                                        element.Attribute("positName") != null
                                                            ? element.Attribute("positName").Value
                                                            : "")
                                                    .SingleOrDefault(),
                                            DwgName = currentProjDWG2.Name,
                                            Size = currentProjDWG2.GetZoomWindowHalfSize
                                        });
                                    }
                            }
                            else
                            {
                                // The line's segments in the selected drawings form one LineError;
                                // the message separates a missing source from several sources.
                                var segments = ls.Segments.Where(lsSegment => dwgIds.Contains(lsSegment.DwgId))
                                    .ToList();
                                var error = new LineError
                                {
                                    SingleLsHandles = new List<string[]>()
                                };
                                foreach (var lsSegment in segments)
                                {
                                    if (IsThreadStillRunning == false) break;
                                    var currentProjDWG = projDWGs.First(x => x.Id == lsSegment.DwgId);
                                    error.SingleLsHandles.Add(new[] {lsSegment.Handle, lsSegment.DwgId});
                                    error.DwgId = lsSegment.DwgId;
                                    error.DwgName = currentProjDWG.Name;
                                }

                                if (error.SingleLsHandles.Count == 0) continue;
                                var currentProjDWG2 = projDWGs.First(x => x.Id == error.DwgId);
                                error.ObjectHandle = error.SingleLsHandles[0][0];
                                error.Title = ls.UserName;
                                error.Size = currentProjDWG2.GetZoomWindowHalfSize;
                                error.ErrorText = !iveprs.Any()
                                    ? "К низковольтной линии связи не подключен источник питания"
                                    : "К низковольтной линии связи подключено более одного источника питания";
                                listtocheck.Add(error);
                            }
                        }
                    }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Reports devices and teleports whose insert points coincide in the same drawing.
        /// Teleports with the three listed articles are left out. Titles come from the fittings
        /// database id, or else from the equipment positName, looked up by handle.
        /// </summary>
        private List<TypError> InsertPointErrors(List<string> dwgIds, List<ProceededDbItem> proceededBlockList,
            List<Teleport> teleports, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                var blockTitles = new Dictionary<string, string>();
                var proceededItems = new List<ProceededDbItem>();

                _currentCheckCount++;
                var toExclude = new List<string>
                {
                    "$$$20011",
                    "$$$20000",
                    "$$$75"
                };

                // Excluded teleports never enter the comparison, so they can share a point with
                // anything.
                foreach (var teleport in teleports.Where(x => !toExclude.Contains(x.Article)).ToList())
                {
                    proceededItems.Add(new ProceededDbItem(teleport));
                }

                // Processed blocks follow the teleports, so a block can be reported only when it
                // comes before its partner in this order.
                foreach (var proceededBlock in proceededBlockList)
                {
                    proceededItems.Add(proceededBlock);
                }

                // Fittings ids are added first, so for a handle present in both files the fittings
                // id wins.
                var equipFile = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.FittingsDbFilePath));
                var equipDbFile = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));
                if (equipFile.Root != null)
                    foreach (var el in equipFile.Root.Elements())
                    {
                        var id = el.Attribute("id");
                        var handle = el.Attribute("handle");
                        if (id != null && handle != null && !blockTitles.ContainsKey(handle.Value))
                            blockTitles.Add(handle.Value, id.Value);
                    }

                if (equipDbFile.Root != null)
                    foreach (var el in equipDbFile.Root.Elements())
                    {
                        var id = el.Attribute("positName");
                        var handle = el.Attribute("handle");
                        if (id != null && handle != null && !blockTitles.ContainsKey(handle.Value))
                            blockTitles.Add(handle.Value, id.Value);
                    }

                if (!SetProgressBarStatus(proceededItems.Count, check.Content)) return new List<TypError>();

                if (IsThreadStillRunning == false) return new List<TypError>();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);
                // Each pair is compared once (j > i) and only item i is reported. Example: three
                // items a, b, c at one point give two errors for a, one for b and none for c.
                for (var i = 0; i < proceededItems.Count - 1; i++)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    var block = proceededItems[i];
                    ProgressBarViewModel.Current.ProgressBar.Value++;
                    for (var j = i + 1; j < proceededItems.Count; j++)
                    {
                        if (IsThreadStillRunning == false) return new List<TypError>();
                        if (proceededItems[j].DwgId != block.DwgId ||
                            !proceededItems[j].InsertPoint.IsToleranEqualTo(block.InsertPoint)) continue;
                        var currentProjDWG = projDWGs.First(x => x.Id == block.DwgId);
                        {
                            var title = blockTitles.ContainsKey(block.Handle)
                                ? blockTitles[block.Handle]
                                : "";
                            var error = new BlockError
                            {
                                ObjectHandle = block.Handle,
                                ErrorText = "Точка вставки совпадает у двух и более устройств",
                                DwgId = block.DwgId,
                                Title = title,
                                DwgName = currentProjDWG.Name,
                                Size = currentProjDWG.GetZoomWindowHalfSize
                            };
                            listtocheck.Add(error);
                        }
                    }
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// For each line touching a selected drawing, checks the line's teleport groups. In a
        /// one-teleport group, the line's segment there is reported as entering and never leaving.
        /// In a non-Riser group of two teleports, segments are paired across the two teleports by
        /// LsName and LsType, and each unpaired segment is reported.
        /// </summary>
        private List<TypError> TelepCableConnectError(List<string> dwgIds, List<Teleport> allTeleports,
            List<Ls> lsList, CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                _currentCheckCount++;

                // A line counts when any one of its segments lies in a selected drawing.
                var filteredLss = lsList.Where(y => y.Segments.Any(x => dwgIds.Contains(x.DwgId))).ToList();

                if (!SetProgressBarStatus(filteredLss.Count, check.Content))
                    return new List<TypError>();

                if (IsThreadStillRunning == false) return new List<TypError>();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);

                foreach (var ls in filteredLss)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    {

                        foreach (var forTest1 in ls.GetTeleports(true, null, allTeleports))
                        {
                            if (IsThreadStillRunning == false) return new List<TypError>();

                            {
                                // The first teleport of a group is used as telep and, for a pair,
                                // the last one as telep2; groups of other sizes, and Riser pairs,
                                // produce no error.
                                var telep = forTest1.Value.First();

                                //Если вывод из телефонного модуля заведен
                                if (forTest1.Value.Count == 1)
                                {
                                    // Only the first segment of this line at the teleport is
                                    // reported.
                                    var connSegm =
                                        telep.ConnectedLsSegments.FirstOrDefault(x => x.LsName == ls.Name);
                                    if (connSegm != null)
                                    {
                                        var error = new LineError
                                        {
                                            SingleLsHandles = new List<string[]>()
                                        };
                                        if (IsThreadStillRunning == false) return new List<TypError>();
                                        var currentProjDWG = projDWGs.First(x => x.Id == connSegm.DwgId);
                                        {
                                            error.SingleLsHandles.Add(new[] {connSegm.Handle, connSegm.DwgId});
                                            error.DwgId = connSegm.DwgId;
                                            error.DwgName = currentProjDWG.Name;
                                        }

                                        error.ObjectHandle = error.SingleLsHandles[0][0];
                                        error.Title = ls.UserName;
                                        error.Size = currentProjDWG.GetZoomWindowHalfSize;
                                        error.ErrorText =
                                            $"Линии связи {ls.UserName} заведена в {telep.Name.ToLower()} {telep.TelepId} и нигде не выведена";
                                        listtocheck.Add(error);
                                    }
                                }
                                else if (telep is not Riser && forTest1.Value.Count == 2)
                                {
                                    var telep2 = forTest1.Value.Last();

                                    //если список линий связи выведенных из ТМ или ТПЖ больше одного - делаем доп проверку
                                    if (telep is AreaTeleport {IsBorder: true})
                                    {
                                        foreach (var lsSegment in telep.ConnectedLsSegments
                                            .Where(x => telep.ConnectionPoints()
                                                            .Any(y =>
                                                                y.IsToleranEqualTo(x.Line.StartPoint)) &&
                                                        telep.ConnectionPoints()
                                                            .Any(y => y.IsToleranEqualTo(x.Line.EndPoint))).ToList())
                                            telep.ConnectedLsSegments.Add(lsSegment);
                                    }


                                    if (telep2 is AreaTeleport {IsBorder: true})
                                    {
                                        foreach (var lsSegment in telep2.ConnectedLsSegments
                                            .Where(x => telep2.ConnectionPoints()
                                                            .Any(y =>
                                                                y.IsToleranEqualTo(x.Line.StartPoint)) &&
                                                        telep2.ConnectionPoints()
                                                            .Any(y => y.IsToleranEqualTo(x.Line.EndPoint))).ToList())
                                            telep2.ConnectedLsSegments.Add(lsSegment);
                                    }

                                    var notMatched = new List<LsSegment>();

                                    // Pairs off segments: each match removes one entry from
                                    // telep2, so duplicates are paired one to one. Example: telep
                                    // has L1, L1, L2 and telep2 has L1, L3. The first L1 pairs,
                                    // the second L1 and L2 stay unmatched, and the leftover L3 is
                                    // added, giving three errors.
                                    foreach (var segm in telep.ConnectedLsSegments)
                                    {
                                        var sk = telep2.ConnectedLsSegments.FirstOrDefault(x =>
                                            x.LsName == segm.LsName && x.LsType == segm.LsType);

                                        if (sk != null)
                                        {
                                            // This removes from the teleport's own list; the next
                                            // line's GetTeleports resets it and reads it again.
                                            telep2.ConnectedLsSegments.Remove(sk);
                                        }
                                        else
                                        {
                                            notMatched.Add(segm);
                                        }
                                    }

                                    // Whatever remains in telep2 had no partner on telep's side
                                    // and is reported as well.
                                    notMatched.AddRange(telep2.ConnectedLsSegments);

                                    foreach (var connSegm in notMatched)
                                    {
                                        var error = new LineError
                                        {
                                            SingleLsHandles = new List<string[]>()
                                        };
                                        if (IsThreadStillRunning == false) return new List<TypError>();
                                        var currentProjDWG = projDWGs.First(x => x.Id == connSegm.DwgId);
                                        {
                                            error.SingleLsHandles.Add(new[] {connSegm.Handle, connSegm.DwgId});
                                            error.DwgId = connSegm.DwgId;
                                            error.DwgName = currentProjDWG.Name;
                                        }

                                        error.ObjectHandle = error.SingleLsHandles[0][0];
                                        error.Title = ls.UserName;
                                        error.Size = currentProjDWG.GetZoomWindowHalfSize;
                                        error.ErrorText =
                                            $"Линии связи {ls.UserName} заведена в {telep.Name} {telep.TelepId} большее кол-во раз чем выведена";
                                        listtocheck.Add(error);
                                    }
                                }
                            }
                        }
                    }
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }

        /// <summary>
        /// Compares each processed block's UgoName with the block name that AcDbHelper reads from
        /// the drawing for the same handle, and reports mismatches titled with the equipment
        /// positName. Blocks that the drawing lookup does not return are skipped.
        /// </summary>
        private List<TypError> UgoNameError(List<string> dwgIds, List<ProceededDbItem> proceededBlockList,
            CheckItemViewModel check)
        {
            var listtocheck = new List<TypError>();
            try
            {
                var blockTitles = new Dictionary<string, string>();
                _currentCheckCount++;

                var equipDbFile = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));
                if (equipDbFile.Root != null)
                    foreach (var el in equipDbFile.Root.Elements())
                    {
                        var id = el.Attribute("positName");
                        var handle = el.Attribute("handle");
                        if (id != null && handle != null && !blockTitles.ContainsKey(handle.Value))
                            blockTitles.Add(handle.Value, id.Value);
                    }

                if (!SetProgressBarStatus(proceededBlockList.Count, check.Content)) return new List<TypError>();

                if (IsThreadStillRunning == false) return new List<TypError>();
                var projDWGs = DwgHelper.GetProjectDwgsInfo(dwgIds);
                // Handles are grouped per drawing, so the lookup gets one handle list per dwgId;
                // the result maps each handle to the block name found.
                var blocksUgoNames = AcDbHelper.GetBlocksUgoName(
                    proceededBlockList
                        .GroupBy(x => x.DwgId).ToDictionary(x => x.Key,
                            x => x.Select(y => y.Handle).ToList()), projDWGs);

                for (var i = 0; i < proceededBlockList.Count - 1; i++)
                {
                    if (IsThreadStillRunning == false) return new List<TypError>();
                    var block = proceededBlockList[i];
                    ProgressBarViewModel.Current.ProgressBar.Value++;

                    // Blocks missing from the lookup, and blocks whose names agree, produce no
                    // error.
                    if (!blocksUgoNames.ContainsKey(block.Handle) || block.UgoName == blocksUgoNames[block.Handle])
                        continue;
                    var currentProjDWG = projDWGs.First(x => x.Id == block.DwgId);
                    {
                        var title = blockTitles.ContainsKey(block.Handle)
                            ? blockTitles[block.Handle]
                            : "";
                        var error = new BlockError
                        {
                            ObjectHandle = block.Handle,
                            ErrorText = "Имя блока УГО на чертеже не соответствует имени блока в БД",
                            DwgId = block.DwgId,
                            Title = title,
                            DwgName = currentProjDWG.Name,
                            Size = currentProjDWG.GetZoomWindowHalfSize
                        };
                        listtocheck.Add(error);
                    }
                }

                if (!SetProgressBarStatus()) return new List<TypError>();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Ошибка метода: {check.CheckName}");
            }

            return listtocheck;
        }


        // ReSharper disable once FunctionComplexityOverflow
        private bool SetProgressBarStatus(int max = 0, string title = null)
        {
            // Two modes: without arguments it closes a stage by resetting the bar to 0 of 1; with
            // a size or a title it opens a stage at 1 of max and writes the status with the
            // current and total check numbers. Example: in the third of five checks, a call with
            // 40 shows "(3/5)" with the bar at 1 of 40. Once the run is stopped it changes nothing
            // and returns false.
            if (IsThreadStillRunning == false)
                return false;

            // Only the two defaults together close a stage. A call with max 0 and a title still
            // opens one, with Maximum 0.
            if (max == 0 && title == null)
            {
                ProgressBarViewModel.Current.ProgressBar.Value = 0;
                ProgressBarViewModel.Current.ProgressBar.Maximum = 1;
            }
            else
            {
                ProgressBarViewModel.Current.ProgressBar.Value = 1;
                ProgressBarViewModel.Current.ProgressBar.Maximum = max;
                ProgressBarViewModel.Current.CurrentCheckStatus =
                    $"Текущая проверка({_currentCheckCount}/{CheckCount}): {title}";
                ProgressBarViewModel.Current.ProgressBar.IsVisible = true;
            }

            return true;
        }
    }
}
