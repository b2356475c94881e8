/*
 * Exposes AutoLISP-callable functions for an AutoCAD plugin. Each function accepts a ResultBuffer
 * only when it has the expected count of text arguments, and otherwise does nothing. It splits the
 * delimited handle strings, loads lines (Ls) or equipment through GenXmlHelper, and then records
 * erase actions, deletes records, or opens modal dialogs. Results go back to LISP as strings:
 * "exit", "next", dialog selection info, or empty. Each entry point catches every exception, logs
 * it, and echoes its message to the active editor. EditBlockWindow passes its gathered data to
 * EditBlockMainWindowViewModel through static properties before it builds the window.
 */
#region Usings

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;
using DALVORIX.forms;
using DALVORIX.Models;
using DALVORIX.ViewModels;
using DALVORIX.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;
using ModulesLibrary.Names;

#endregion Usings

namespace DALVORIX
{
    public class MyCommands
    {
        #region Properties



        /// <summary>
        /// Holds the last window opened by EditBlockWindow, so a later call can close it first if
        /// it is still open.
        /// </summary>
        public EditBlockMainWindow EditWindow;
        /// <summary>
        /// Marker used in EditBlockWindow labels in place of a value when the selected items
        /// disagree on it, for example heights 2.5 and 3.
        /// </summary>
        public static string DifferentValues { get; set; } = "*Различные*";

        #endregion Properties

        #region CommonMethods

        /// <summary>
        /// Expects exactly one text argument of handles joined by "##", not the "||" used by the
        /// other functions. A wrong count or a non-text argument is ignored silently.
        /// </summary>
        [LispFunction("ErasePostAction")]
        public void ErasePostAction(ResultBuffer args)
        {
            if (args != null && args.AsArray().Count() == 1)
            {
                try
                {
                    var resbuf = args.AsArray()[0];
                    if (resbuf.TypeCode == (int)LispDataType.Text)
                    {
                        // StringSplitOptions.None keeps empty pieces, so "a####b" yields "a", "",
                        // "b". The pieces and the three global erase handle collections are handed
                        // to GenLsHelper.ErasePostAction.
                        GenLsHelper.ErasePostAction(((string)resbuf.Value).ToString().Split(new[] { "##" }, StringSplitOptions.None).ToList(),
                            GlobalNames.EraseSegmentHandles, GlobalNames.EraseEquipHandles, GlobalNames.EraseFittingHandles);
                    }
                }
                catch (System.Exception ex)
                {
                    // The exception is not rethrown. It is only logged and written to the command
                    // line.
                    Logger.Error(ex, "Ошибка метода ErasePostAction:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ErasePostAction: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Takes three text arguments: line handles joined by "||", equipment handles joined by
        /// "||", and an auto-OK flag. Returns "exit" unless the renumbering window sets another
        /// result, or "next" when auto-OK is on and nothing qualifies.
        /// </summary>
        [LispFunction("AddressRenumbering")]
        public string ShowEnumerationWindow(ResultBuffer args)
        {
            string res = "exit";
            if (args != null && args.AsArray().Count() == 3)
            {
                try
                {
                    var resbuf1 = args.AsArray()[0];
                    var resbuf2 = args.AsArray()[1];
                    var resbuf3 = args.AsArray()[2];
                    if (resbuf1.TypeCode == (int)LispDataType.Text && resbuf2.TypeCode == (int)LispDataType.Text && resbuf3.TypeCode == (int)LispDataType.Text)
                    {
                        var lsStrings = ((string)resbuf1.Value).ToString().Trim();
                        var eqpStrings = ((string)resbuf2.Value).ToString().Trim();
                        // Only an exact "1" after trimming enables auto-OK. Values such as "true"
                        // or "01" leave it off.
                        var needAutoOk = ((string)resbuf3.Value).ToString().Trim() == "1";
                        // An empty string becomes null rather than a list, because splitting ""
                        // would give one empty handle.
                        List<string> lsHandles = lsStrings == string.Empty ? null :
                            lsStrings.Split(new[] { "||" }, StringSplitOptions.None).ToList();
                        List<string> eqpHandles = eqpStrings == string.Empty ? null :
                            eqpStrings.Split(new[] { "||" }, StringSplitOptions.None).ToList();
                        List<Ls> ls = new List<Ls>();
                        // Lines are skipped when only equipment handles were passed. When both
                        // strings are empty, GetLsList is called with null.
                        if (lsHandles != null || eqpHandles == null)
                        {
                            ls = GenXmlHelper.GetLsList(lsHandles);
                        }
                        List<BaseNamedEquipment> eqps = new List<BaseNamedEquipment>();
                        if (eqpHandles != null)
                        {
                            var eqps2 = GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("handle", eqpHandles, true, false, true) }).OfType<BaseNamedEquipment>();
                            // Keeps only equipment flagged IsNoCabConnectible, excluding Mrk
                            // items. These become the autonomous tab.
                            eqps = eqps2.Where(x => x.IsNoCabConnectible && (!(x is Mrk))).ToList();
                        }

                        // This early exit returns "exit" whatever the auto-OK flag is, unlike the
                        // empty-tabs case below.
                        if (!ls.Any() && !eqps.Any())
                        {
                            return res;
                        }
                        // For lines whose Type is in this list, LsTabItem gets false as its second
                        // argument. Every other type gets true.
                        List<string> equipRenumEnabledLsTypes = new List<string>()
                        {
                            "address", "noaddress", "notif_light",
                            "notif_sound", "notif_voice", "notif_voice_low",
                            "feedback", "control", "interface_eth", "interface_ethpoe", "interface_modbus",
                        };
                        // Als lines with an empty MainHandle are dropped here entirely. The rest
                        // are sorted by SortByTypeAndSystemLsNum before being wrapped.
                        var enumerationItemsLs = ls.Where(x => x is Als && x.MainHandle != string.Empty).SortByTypeAndSystemLsNum().Select(x => new AlsTabItem(x)).ToList();
                        var enumerationItems = ls.Where(x => !(x is Als)).SortByTypeAndSystemLsNum().Select(x => new LsTabItem(x, !equipRenumEnabledLsTypes.Contains(x.Type))).ToList();
                        // All autonomous devices share one tab, backed by a synthetic Ls of type
                        // "autonom" whose title carries the count. Three devices give "(3 шт.)".
                        var enumerationItemsAutonome = eqps.Any() ?
                            new List<BaseTabItem>()
                            {
                                new AutonomTabItem(eqps,new Ls($"Автономные устройства ({eqps.Count} шт.)",string.Empty,"autonom"))
                            }
                            : new List<BaseTabItem>();

                        // The tab order is fixed: Als tabs first, then the other lines, then the
                        // autonomous tab.
                        var enumerationAllItems = new List<BaseTabItem>();
                        enumerationAllItems.AddRange(enumerationItemsLs);
                        enumerationAllItems.AddRange(enumerationItems);
                        enumerationAllItems.AddRange(enumerationItemsAutonome);
                        // The list can be empty even though lines were loaded, for example when
                        // every line is an Als with an empty MainHandle.
                        if (!enumerationAllItems.Any())
                        {
                            // In auto-OK mode there is no message box, and "next" is returned so
                            // the caller can continue.
                            if (!needAutoOk)
                            {
                                System.Windows.Forms.MessageBox.Show("Не выбрано подходящих ЛС для перенумерации!",
                                        "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            }
                            return needAutoOk ? "next" : "exit";
                        }
                        var window = new MainWindow();
                        // If the window's DataContext is not this view model, nothing is shown and
                        // "exit" is returned.
                        if (window.DataContext is RenumberMainWindowViewModel vm)
                        {
                            vm.Initialize(enumerationAllItems, needAutoOk);
                            // ShowModalWindow blocks until the window closes, so vm.Result is read
                            // only after the user has finished.
                            Autodesk.AutoCAD.ApplicationServices.Core.Application.
                            ShowModalWindow(Application.MainWindow.Handle, window, false);
                            res = vm.Result;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The raw arguments are added to the log entry to help reproduce the failure.
                    Logger.Error(ex, "Ошибка метода ShowEnumerationWindow:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowEnumerationWindow: " + ex.Message + "\n");
                }
            }
            return res;
        }

        /// <summary>
        /// Takes one text argument of segment descriptions joined by "||". Each description is
        /// parsed by the LsSegment constructor. Returns the dialog's SelectionInfo, or an empty
        /// string.
        /// </summary>
        [LispFunction("CablesEdit")]
        public string CablesEdit(ResultBuffer args)
        {
            string res = string.Empty;
            if (args != null && args.AsArray().Count() == 1)
            {
                try
                {
                    var resbuf = args.AsArray()[0];
                    if (resbuf.TypeCode == (int)LispDataType.Text)
                    {
                        // The empty check runs before Trim. A string of only spaces passes it and
                        // reaches LsSegment as a single empty piece.
                        if (((string)resbuf.Value).ToString() == "")
                        {
                            return res;
                        }
                        var segmentsStrings = ((string)resbuf.Value).ToString().Trim().Split(new[] { "||" }, StringSplitOptions.None);
                        var segments = segmentsStrings.Select(cablesInfo => new LsSegment(cablesInfo)).ToList();

                        // In a new expression only types are looked up, so this names the dialog
                        // type, not the EditWindow field.
                        var cablesStruct = new EditWindow(segments);
                        // ShowDialog is modal, so SelectionInfo is read only after the dialog
                        // closes.
                        cablesStruct.ShowDialog();
                        res = cablesStruct.SelectionInfo;
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода CablesEdit:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CablesEdit: " + ex.Message + "\n");
                }
            }
            return res;
        }

        /// <summary>
        /// Deletes each "||"-separated line handle from the database in turn. The loop sits inside
        /// the try, so a failure keeps the earlier deletions and skips the remaining handles.
        /// </summary>
        [LispFunction("DeleteLsFromDb")]
        public void DeleteLsFromDb(ResultBuffer args)
        {
            if (args != null && args.AsArray().Count() == 1)
            {
                try
                {
                    var resbuf = args.AsArray()[0];
                    if (resbuf.TypeCode == (int)LispDataType.Text)
                    {
                        foreach (string lsHandle in ((string)args.AsArray()[0].Value).ToString().Split(new[] { "||" }, StringSplitOptions.None))
                        {
                            // GenXmlHelper.Read loads the line first, so its Segments are still
                            // available on the loaded object after DeleteFromDb.
                            var ls = GenXmlHelper.Read(lsHandle);
                            ls.DeleteFromDb();
                            // With automatic lead updating on, the cable lines of the deleted
                            // segments are queued in GenLsHelper.ChangedCabLines.
                            if (ModulesLibrary.UserOptions.IsAutoUpdateLead)
                            {
                                GenLsHelper.ChangedCabLines.AddRange(ls.Segments.Select(x => x.Line));
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода DeleteLsFromDb:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода DeleteLsFromDb: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// The single argument is the path of a temporary file holding the handles, not the handles
        /// themselves. The function always returns an empty string. Its result is the modal edit
        /// window filled with per-group labels.
        /// </summary>
        [LispFunction("EditBlockWindow")]
        public string EditBlockWindow(ResultBuffer args)
        {
            if (args != null && args.AsArray().Count() == 1)
            {
                try
                {
                    var resbuf = args.AsArray()[0];
                    if (resbuf.TypeCode == (int)LispDataType.Text)
                    {
                        var tempFilePath = ((string)args.AsArray()[0].Value).ToString();
                        if (!File.Exists(tempFilePath))
                        {
                            // Thrown into the catch below, so a missing file is only logged and
                            // echoed.
                            throw new System.Exception($"Файла {tempFilePath} не существует");
                        }
                        var handlers = File.ReadAllLines(tempFilePath);
                        // The file is deleted right after reading, so it is consumed even if later
                        // steps fail.
                        FileSystem.DeleteFile(tempFilePath);
                        // Only a file with exactly one line of "||"-joined handles is processed.
                        // Any other line count does nothing.
                        if (handlers.Length == 1)
                        {
                            // kvpGroupHandle maps a group key (equipment, break or riser) to its
                            // handles. groupHandleValuesText maps the same key to that group's
                            // label string.
                            var kvpGroupHandle = new Dictionary<string, List<string>>();
                            var groupHandleValuesText = new Dictionary<string, string>();

                            foreach (var handle in handlers[0].Split(new[] { "||" }, StringSplitOptions.None))
                            {
                                // The equipment database is searched first. Equipment, Msr, Krk
                                // and Mrk types all fall into the single Equipment group.
                                var itemType = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipDbFilePath, new KeyValuePair<string, string>("handle", handle), "type", "EquipmentList", "Equipment");
                                if (itemType.ToLower() == ItemTypes.Equipment || itemType.ToLower() == ItemTypes.Msr || itemType.ToLower() == ItemTypes.Krk || itemType.ToLower() == ItemTypes.Mrk)
                                {
                                    if (!kvpGroupHandle.ContainsKey(ItemTypes.Equipment))
                                    {
                                        kvpGroupHandle.Add(ItemTypes.Equipment, new List<string> { handle });
                                    }
                                    else
                                    {
                                        kvpGroupHandle[ItemTypes.Equipment].Add(handle);
                                    }
                                }
                                else if (itemType == string.Empty) //если устройство найдено, то не будем производить поиск в списке фитингов
                                {
                                    // The fittings database is searched only when the equipment
                                    // database returned no type. A found type that is not listed
                                    // above is ignored.
                                    itemType = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsDbFilePath, new KeyValuePair<string, string>("handle", handle), "type", "EquipmentList", "Equipment");
                                    if (itemType.ToLower() == ItemTypes.Break || itemType.ToLower() == ItemTypes.Riser)
                                    {
                                        var handles = new List<string> { handle };
                                        // A selected break pulls in every fitting that shares its
                                        // id, so the edit applies to all of them.
                                        if (itemType.ToLower() == ItemTypes.Break)
                                        {
                                            //если колодец, то нужно найти для него базовый аналог, и получить список всех хэндлов
                                            var itemId = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsDbFilePath, new KeyValuePair<string, string>("handle", handle), "id", "EquipmentList", "Equipment");
                                            handles = GenXmlHelper.GetAttrListTagByKey(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", new KeyValuePair<string, string>("id", itemId), "handle", false);
                                        }

                                        // Handles already in the group are skipped, so two
                                        // selected breaks with the same id do not double the list.
                                        foreach (var handlerr in handles)
                                        {
                                            if (!kvpGroupHandle.ContainsKey(itemType.ToLower()))
                                            {
                                                kvpGroupHandle.Add(itemType.ToLower(), new List<string> { handlerr });
                                            }
                                            else if (!kvpGroupHandle[itemType.ToLower()].Contains(handlerr))
                                            {
                                                kvpGroupHandle[itemType.ToLower()].Add(handlerr);
                                            }
                                        }
                                    }
                                }
                            }

                            // Both lists are passed to the view model later. mrks is filled only
                            // in the equipment branch.
                            var eqps = new List<BaseNamedEquipment>();
                            var mrks = new List<Mrk>();
                            foreach (var keyValuePair in kvpGroupHandle)
                            {
                                // Used only in the break and riser label, after break expansion.
                                int count = keyValuePair.Value.Count;

                                if (keyValuePair.Key == ItemTypes.Equipment)
                                {
                                    eqps.AddRange(GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("handle", keyValuePair.Value, true, false, true) }, true).OfType<BaseNamedEquipment>().ToList());
                                    var eqpFulls = eqps.OfType<BaseFullEquipment>().ToList();
                                    string cablingHeight = string.Empty;
                                    string mountingHeight = string.Empty;

                                    // Heights come only from cable-connectible items.
                                    // Distinct().Skip(1).Any() is true for two or more distinct
                                    // values, which gives the marker. Otherwise the single value
                                    // is formatted invariantly: 2.5 and 2.5 give "2.5".
                                    var eqpFulls1 = eqpFulls.Where(x => !x.IsNoCabConnectible).ToList();
                                    if (eqpFulls1.Any())
                                    {
                                        cablingHeight = eqpFulls1.Select(x => x.CablingHeight).Distinct().Skip(1).Any() ? DifferentValues : eqpFulls1.Select(x => x.CablingHeight).First().ToString(CultureInfo.InvariantCulture);
                                        mountingHeight = eqpFulls1.Select(x => x.MountingHeight).Distinct().Skip(1).Any() ? DifferentValues : eqpFulls1.Select(x => x.MountingHeight).First().ToString(CultureInfo.InvariantCulture);
                                    }

                                    string ceilingHeight = string.Empty;
                                    // Only items with a non-empty CeilingHeightIndex take part in
                                    // the ceiling label.
                                    var ceilingHeightEquips = eqpFulls.Where(x => x.CeilingHeightIndex != string.Empty).ToList();
                                    if (ceilingHeightEquips.Any())
                                    {
                                        // A key of CellingHeightDict is a set of UGO prefixes. It
                                        // matches when one of its prefixes starts the UgoName of
                                        // every such item.
                                        var matchingPrefixKeys = ModulesLibrary.Utils.GlobalData.CellingHeightDict.Keys.Where(ugoPrefixes => ugoPrefixes.Any(x => ceilingHeightEquips.All(y => y.UgoName.StartsWith(x)))).ToList();

                                        // Zero or several matching keys leave the ceiling label
                                        // empty.
                                        if (matchingPrefixKeys.Count == 1)
                                        {
                                            // When the indexes differ, this part is empty rather
                                            // than the marker. The label then has the form
                                            // "index##v1;v2;...".
                                            var equipCeilHeightPart1 = ceilingHeightEquips.Select(x => x.CeilingHeightIndex).Distinct().Skip(1).Any() ? string.Empty : ceilingHeightEquips.Select(x => x.CeilingHeightIndex).First();
                                            var equipCeilHeightPart2 = ModulesLibrary.Utils.GlobalData.CellingHeightDict[matchingPrefixKeys.First()];
                                            ceilingHeight = $"{equipCeilHeightPart1}##{string.Join(";", equipCeilHeightPart2.ToArray())}";
                                        }
                                    }

                                    string speachPower = string.Empty;
                                    var speachPowers = new Dictionary<string, List<double>>();
                                    var speachColumns = eqps.OfType<SpeachColumn>();
                                    // Powers are grouped by Article. The loop stops once a second
                                    // article appears, because only a single-article selection is
                                    // labelled.
                                    foreach (var speachColumn in speachColumns)
                                    {
                                        if (speachPowers.ContainsKey(speachColumn.Article))
                                        {
                                            speachPowers[speachColumn.Article].Add(speachColumn.Power);
                                        }
                                        else
                                        {
                                            speachPowers.Add(speachColumn.Article, new List<double> { speachColumn.Power });
                                            if (speachPowers.Keys.Count > 1)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (speachPowers.Keys.Count == 1)
                                    {
                                        // The common power is shown if all are equal, and left
                                        // empty if not. It is followed by the first column's
                                        // PowerValues in descending order, so 6, 6 with values {3,
                                        // 6, 10} gives "6##10;6;3".
                                        speachPower = $"{(speachPowers.First().Value.Distinct().Count() == 1 ? speachPowers.First().Value.First().ToString(CultureInfo.InvariantCulture) : "")}##{string.Join(";", speachColumns.First().PowerValues.OrderByDescending(x => x))}";
                                    }

                                    var cameras = eqps.OfType<Camera>().ToList();
                                    string cameraLabels = string.Empty;
                                    if (cameras.Any())
                                    {
                                        var cameraArticles = cameras.Select(x => x.Article);
                                        string resol = string.Empty;
                                        string focusLength = string.Empty;
                                        // Resolution and focus length are filled only when all
                                        // cameras share one article. Tilt and recognition are
                                        // compared in every case.
                                        if (cameraArticles.Distinct().Count() == 1)
                                        {
                                            resol = cameras.Select(x => x.Resolution).Distinct().Skip(1).Any() ? DifferentValues :
                                                cameras.Select(x => x.Resolution).First().ToString(CultureInfo.InvariantCulture);
                                            focusLength = cameras.Select(x => x.FocusLength).Distinct().Skip(1).Any() ? DifferentValues :
                                                cameras.Select(x => x.FocusLength).First().ToString(CultureInfo.InvariantCulture);
                                        }
                                        string tilt = cameras.Select(x => x.Tilt).Distinct().Skip(1).Any() ? DifferentValues :
                                               cameras.Select(x => x.Tilt).First().ToString(CultureInfo.InvariantCulture);
                                        string recogn = cameras.Select(x => x.Recognition).Distinct().Skip(1).Any() ? DifferentValues :
                                         cameras.Select(x => x.Recognition).First().ToString(CultureInfo.InvariantCulture);
                                        // The first camera's resolutions are reversed and joined
                                        // with "$$". The camera label has six "##"-separated
                                        // parts.
                                        var resols = cameras.First().Resolutions.ToList();
                                        resols.Reverse();
                                        cameraLabels = $"{resol}##{string.Join("$$", resols)}##{focusLength}##{cameras.First().FocuseLengthRange}##{tilt}##{recogn}";
                                    }
                                    var lsLabels = string.Empty;
                                    // Only equipment with the NOADDRESS position type contributes
                                    // the position-name label.
                                    var lsEquip = eqps.Where(x => x.PositType == PositionTypes.NOADDRESS).ToList();
                                    if (lsEquip.Any())
                                    {
                                        // Part one is the text before PositionText in
                                        // FirstPositionName: "A-HL5" split on "HL" gives "A-".
                                        // Part two is the text after the last PositionText with
                                        // the value of LastNum removed from its end.
                                        var lsLabelPart1 = lsEquip.Select(x => x.FirstPositionName.Split(new[] { x.PositionText }, StringSplitOptions.None).First()).Distinct().Skip(1).Any() ? DifferentValues :
                                        lsEquip.Select(x => x.FirstPositionName.Split(new[] { x.PositionText }, StringSplitOptions.None).First()).First();
                                        var lsLabelPart2 = lsEquip.Select(x => x.FirstPositionName.Split(new[] { x.PositionText }, StringSplitOptions.None).Last().RemoveFromEnd(x.FirstPositionName.LastNum().ToString())).Distinct().Skip(1).Any() ? DifferentValues : lsEquip.Select(x => x.FirstPositionName.Split(new[] { x.PositionText }, StringSplitOptions.None).Last().RemoveFromEnd(x.FirstPositionName.LastNum().ToString())).First();
                                        lsLabels = $"{lsLabelPart1}##{lsLabelPart2}";
                                    };

                                    // Loads every Mrk in the project by type, not just the
                                    // selection. The IsAleksa ones are kept for the view model.
                                    IEnumerable<Mrk> mrkStanSoed = GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("type", new List<string> { ItemTypes.Mrk }, true, false, false) }).OfType<Mrk>();
                                    mrks = mrkStanSoed.Where(x => x.IsAleksa).ToList();
                                    string mrkStanSoedLabel = string.Empty;
                                    var telepedMrks = mrks.Where(x => x.IsMaster);
                                    var mrkSlave = eqps.OfType<Mrk>().Where(x => !x.IsMaster).ToList();
                                    // The slave label is set only when the selection has
                                    // non-master Mrk items and the project has a master among the
                                    // kept ones. It shows their common TelepId or the marker.
                                    if (mrkSlave.Any() && telepedMrks.Any())
                                    {
                                        mrkStanSoedLabel = mrkSlave.Select(x => x.TelepId).Distinct().Skip(1).Any() ? DifferentValues : mrkSlave.Select(x => x.TelepId).First().ToString(CultureInfo.InvariantCulture);
                                    }
                                    var equipLabels = $"{cablingHeight}##{mountingHeight}";
                                    // The equipment label has six "||"-separated parts: heights,
                                    // speech power, ceiling, position names, cameras and Mrk link.
                                    // Inapplicable parts stay empty.
                                    groupHandleValuesText.Add(keyValuePair.Key, $"{equipLabels}||{speachPower}||{ceilingHeight}||{lsLabels}||{cameraLabels}||{mrkStanSoedLabel}");
                                }
                                else if (keyValuePair.Key == ItemTypes.Break || keyValuePair.Key == ItemTypes.Riser)
                                {
                                    var distances = GenXmlHelper.GetAttrListTagByKeyList(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "handle", kvpGroupHandle[keyValuePair.Key], "distance");
                                    // Distances for all handles in the group collapse to one
                                    // common value or the marker.
                                    string break_riserLabel = distances.Distinct().Skip(1).Any() ? DifferentValues : distances.First().ToString(CultureInfo.InvariantCulture);
                                    string riserBrand = string.Empty;
                                    if (keyValuePair.Key == ItemTypes.Riser)
                                    {
                                        var brands = GenXmlHelper.GetAttrListTagByKeyList(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "handle", kvpGroupHandle[keyValuePair.Key], "brand");
                                        // Differing brands give an empty string here, not the
                                        // marker.
                                        riserBrand = brands.Distinct().Skip(1).Any() ? string.Empty : brands.First().ToString(CultureInfo.InvariantCulture);
                                    }
                                    // Three risers with distance 1.2 and brand X give "1.2##3##X".
                                    // Breaks omit the brand part.
                                    groupHandleValuesText.Add(keyValuePair.Key, $"{break_riserLabel}##{count}{(keyValuePair.Key == ItemTypes.Riser ? $"##{riserBrand}" : string.Empty)}");
                                }
                            }

                            // The window opens only if at least one group produced a label.
                            if (groupHandleValuesText.Count > 0)
                            {
                                // The static view-model properties are set before the window is
                                // constructed so that it can read them.
                                EditBlockMainWindowViewModel.ItemsEditParameters = groupHandleValuesText;
                                EditBlockMainWindowViewModel.ItemsGroupHandles = kvpGroupHandle;
                                EditBlockMainWindowViewModel.SelectedEquips = eqps;
                                EditBlockMainWindowViewModel.ProjMrk30AEquips = mrks;
                                // A still-open window from an earlier call is closed before the
                                // new one replaces the field.
                                if (EditWindow != null && !EditWindow.IsClosed)
                                {
                                    EditWindow.Close();
                                }
                                EditWindow = new EditBlockMainWindow();
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.
                                    ShowModalWindow(Application.MainWindow.Handle, EditWindow, false);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода EditBlockWindow:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода EditBlockWindow: " + ex.Message + "\n");
                }
            }
            return string.Empty;
        }

        #endregion CommonMethods
    }
}
