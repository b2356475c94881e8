/*
 * Exposes AutoLISP functions to AutoCAD that open modal WPF windows for choosing buildings,
 * typical areas and floors, prepare shared static state before a typical floor's objects are
 * copied, and build per-floor tables of address equipment and communication lines. Each function
 * checks the count and type codes of its Lisp arguments, runs inside a try/catch that logs the
 * error and prints it to the active document's editor, and returns a string to the caller.
 * FloorCopyObjects fills the static TypicalFloorsData fields and may queue warnings in ErrorInfo,
 * which ShowCopyErrors displays. Both table functions write '#' and '##' delimited text to
 * GlobalNames.DocTempFilePath and return that path.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using FENDEVEL_FLOOR_MANAGER.wpf.ViewModels;
using FENDEVEL_FLOOR_MANAGER.wpf.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Exception = System.Exception;

namespace FENDEVEL_FLOOR_MANAGER
{
    /// <summary>
    /// Holds no fields; every function gets its input from the Lisp argument buffer, static
    /// helpers, the active drawing and files on disk, and passes results back as a return value,
    /// static state or a written file.
    /// </summary>
    public class MyCommands
    {
        /// <summary>
        /// Expects exactly two string arguments, a building name and a mode flag; with any other
        /// count or type the window is not shown and an empty string goes back to Lisp.
        /// </summary>
        [LispFunctionAttribute("ShowTypicAreaEditingWindow")]
        public string ShowTypicAreaEditingWindow(ResultBuffer args)
        {
            string response = "";

            try
            {
                if (args.AsArray().Count() == 2)
                {
                    var buildingNameArg = args.AsArray()[0];
                    var addRemoveArg = args.AsArray()[1];

                    // LispDataType.Text (5005) is the type code the checks in this file accept for string arguments.
                    // Both the building name and the mode flag must arrive as strings.
                    if (buildingNameArg.TypeCode == (int)LispDataType.Text && addRemoveArg.TypeCode == (int)LispDataType.Text)
                    {
                        string curBuildName = buildingNameArg.Value.ToString();
                        // Only the exact string "0" selects adding; any other flag, such as "1" or
                        // an empty string, sets isEditingForAdd to false.
                        bool isEditingForAdd = addRemoveArg.Value.ToString() == "0";
                        TypicalAreaEditingView window = new TypicalAreaEditingView();
                        TypicalAreaEditingViewModel vm = window.DataContext as TypicalAreaEditingViewModel;
                        // Initialize runs before the window is shown so the view model already
                        // knows the building and the mode when the user sees it; if the
                        // DataContext is not a TypicalAreaEditingViewModel the call is skipped.
                        vm?.Initialize(curBuildName, isEditingForAdd);

                        // ShowModalWindow blocks until the user closes the window and parents it
                        // to the AutoCAD main window; the false argument asks AutoCAD not to keep
                        // the window's size and position.
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, window, false);

                        // Read only after the modal call returns, so it reflects what the user
                        // chose; when the view model is missing, null replaces the empty default.
                        response = vm?.Result;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and echoed to the command line, and the
                // empty default response is returned.
                Logger.Error(ex, "Ошибка метода ShowTypicAreaEditingWindow:");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowTypicAreaEditingWindow: " + ex.Message + "\n");
            }

            return response;
        }

        /// <summary>
        /// Takes one string argument, the building name, and returns the Result of
        /// TypicalFloorViewModel after the window closes; a null buffer, a wrong count or a
        /// non-string argument gives an empty string.
        /// </summary>
        [LispFunctionAttribute("ShowTypicalFloorWindow")]
        public string ShowTypicalFloorWindow(ResultBuffer args)
        {
            string response = "";

            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var arg0 = args.AsArray()[0];

                        if (arg0.TypeCode == (int)LispDataType.Text)
                        {//текст/строка
                            // The building name goes into a static property before the view is
                            // constructed, so the view model can read it at any point, including
                            // while it is being created together with the window.
                            TypicalFloorViewModel.PrevBuildingName = arg0.Value.ToString();
                            TypicalFloorView window = new TypicalFloorView();

                            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, window, false);

                            // Null if the window's DataContext is not a TypicalFloorViewModel.
                            response = (window.DataContext as TypicalFloorViewModel)?.Result;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the first handler, this log entry also records the argument buffer,
                    // so the failing input can be reproduced.
                    Logger.Error(ex, "Ошибка метода ShowTypicalFloorWindow:", args.ToStringExtended());
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowTypicalFloorWindow: " + ex.Message + "\n");
                }
            }

            return response;
        }

        /// <summary>
        /// Ignores its arguments; "exit" is returned when an exception occurs or the window has no
        /// TypicalAreaViewModel.
        /// </summary>
        [LispFunctionAttribute("ShowFloorsSelectionWindow")]
        public string ShowFloorsSelectionWindow(ResultBuffer args)
        {
            string response = "exit";

            try
            {
                TypicalAreaView window = new TypicalAreaView();
                TypicalAreaViewModel vm = window.DataContext as TypicalAreaViewModel;

                if (vm != null)
                {
                    // The view model receives the window itself, which it can use while preparing
                    // data; this call also sets NoTypAreas, which is checked next.
                    vm.Initialize(window);

                    // When there are no typical areas the window is never shown, yet the view
                    // model's Result is still returned below, so the Lisp side gets whatever
                    // Initialize left there.
                    if (!vm.NoTypAreas)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, window, false);
                    }

                    response = vm.Result;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка метода ShowFloorsSelectionWindow:");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowFloorsSelectionWindow: " + ex.Message + "\n");
            }

            return response;
        }


        /// <summary>
        /// Ignores its arguments and returns an empty string in every case; it only displays the
        /// warnings gathered in ErrorInfo, such as the name clashes recorded by FloorCopyObjects.
        /// </summary>
        [LispFunctionAttribute("ShowCopyErrors")]
        public string ShowCopyErrors(ResultBuffer args)
        {
            string response = "";
            try
            {
                ErrorInfo.ShowErrorsIfHas("Список предупреждений по итогам мультиплицирования типовых этажей", false, true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка метода ShowCopyErrors:");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowCopyErrors: " + ex.Message + "\n");
            }

            return response;
        }

        /// <summary>
        /// Returns nothing to Lisp; its effect is the reset and refill of TypicalFloorsData statics
        /// and the rewritten location attributes in the equipment and communication-line XML
        /// databases. Requires exactly ten string arguments in this order: handle file path,
        /// typical building, typical area, floor number, floor elevation, current building, current
        /// area, floor name, floor total name and mask flag. Any other count or type does nothing.
        /// </summary>
        [LispFunctionAttribute("FloorCopyObjects")]
        public void FloorCopyObjects(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 10)
                    {
                        var filePathArg = args.AsArray()[0];
                        var buildNameArg = args.AsArray()[1];
                        var typAreaNameArg = args.AsArray()[2];
                        var typFloorNumArg = args.AsArray()[3];
                        var typFloorElevArg = args.AsArray()[4];
                        var curBuildNameArg = args.AsArray()[5];
                        var curTypAreaNameArg = args.AsArray()[6];
                        var floorNameArg = args.AsArray()[7];
                        var floorTotalNameArg = args.AsArray()[8];
                        var floorIndexArg = args.AsArray()[9];


                        if (filePathArg.TypeCode == (int)LispDataType.Text && buildNameArg.TypeCode == (int)LispDataType.Text && typAreaNameArg.TypeCode == (int)LispDataType.Text && typFloorNumArg.TypeCode == (int)LispDataType.Text && curBuildNameArg.TypeCode == (int)LispDataType.Text && curTypAreaNameArg.TypeCode == (int)LispDataType.Text && floorNameArg.TypeCode == (int)LispDataType.Text && floorTotalNameArg.TypeCode == (int)LispDataType.Text && typFloorElevArg.TypeCode == (int)LispDataType.Text && floorIndexArg.TypeCode == (int)LispDataType.Text)
                        {
                            string typBuildName = buildNameArg.Value.ToString();
                            string typAreaName = typAreaNameArg.Value.ToString();
                            // The floor number is parsed with the current culture and the
                            // elevation with the invariant one, so "12" gives 12 and "3.50" gives
                            // 3.5, while "3,50" would not parse; a parse failure lands in the
                            // catch below.
                            int typFloorNum = int.Parse(typFloorNumArg.Value.ToString());
                            double typFloorElev = double.Parse(typFloorElevArg.Value.ToString(), CultureInfo.InvariantCulture);
                            string curBuildName = curBuildNameArg.Value.ToString();
                            string curTypAreaName = curTypAreaNameArg.Value.ToString();
                            string floorName = floorNameArg.Value.ToString();
                            string floorTotalName = floorTotalNameArg.Value.ToString();
                            // Only "1" sets the user mask flag; every other value, such as "0" or
                            // "2", clears it.
                            bool isSetMaskBaseFloor = floorIndexArg.Value.ToString() == "1";

                            //чистка списка свойств координат телепортов
                            AcDbHelper.TelepNamesToUpdate.Clear();

                            //чистка списка копируемых элементов
                            GlobalNames.CopyLsList.Clear();

                            // These TypicalFloorsData members are static and replaced on each
                            // call, so data from a previous floor copy cannot leak into this one;
                            // the two lists cleared just above are reset for the same reason.
                            TypicalFloorsData.IsSetUserMaskBaseFloor = isSetMaskBaseFloor;
                            TypicalFloorsData.BaseTypicalFloor = new Floor(typFloorNum, typFloorElev, typBuildName, typAreaName, DwgHelper.GetDwgId(""), string.Empty, curBuildName, curTypAreaName, floorName, floorTotalName);
                            // Fresh counters for the current and the base floor replace the
                            // previous ones on every call.
                            TypicalFloorsData.CurFloorLastNum = new NoAddressEquipLastNum();
                            TypicalFloorsData.BaseFloorLastNum = new NoAddressEquipLastNum();

                            // Trim strips spaces or line ends around the path passed from Lisp
                            // before the existence check.
                            string equipFilePath = filePathArg.Value.ToString().Trim();

                            // The statics above are already reset when this check throws, so a
                            // missing file leaves them cleared and the error only goes to the log
                            // and the command line.
                            if (!File.Exists(equipFilePath))
                            {
                                throw new Exception("Файла " + equipFilePath + " не существует");
                            }

                            string[] fileDatas = File.ReadAllLines(equipFilePath, Encoding.GetEncoding("windows-1251"));
                            if (fileDatas.Length == 5)
                            {
                                // StringSplitOptions.None keeps empty entries, so "A1||B2" yields
                                // two handles while an empty line yields a list holding one empty
                                // string.
                                List<string> cableHandles = fileDatas[0].Split(new string[] { "||" }, StringSplitOptions.None).ToList();
                                List<string> equipHandles = fileDatas[4].Split(new string[] { "||" }, StringSplitOptions.None).ToList();

                                // Every listed equipment item and segment gets this single
                                // location string of the base typical floor built above.
                                var baseLocation = TypicalFloorsData.BaseTypicalFloor.Location;

                                //оборудование
                                if (equipHandles.Any())
                                {
                                    // Collects groups of equipment linked through ImageMate,
                                    // counting only mates that are also among the loaded handles.
                                    // Example: if A lists B and C as image mates and all three
                                    // were loaded, the group becomes [B, C, A]; when B or C comes
                                    // up later it is already in a group and is skipped.
                                    TypicalFloorsData.ImageEquipGroups.Clear();  //группы взаимосвязанного по Image оборудования
                                    var equips = GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("handle", equipHandles, true, false, true) }).OfType<BaseNamedEquipment>().ToList();
                                    foreach (var equip in equips)
                                    {
                                        if (!TypicalFloorsData.ImageEquipGroups.SelectMany(x => x).Contains(equip.Handle))
                                        {//если оборудование ещё не включено во взаимосвязанную группу
                                            var imateMates = equips.Intersect(equip.ImageMate).ToList();
                                            if (imateMates.Any())
                                            {//если имеется вз.оборудование
                                                imateMates.Add(equip);
                                                TypicalFloorsData.ImageEquipGroups.Add(imateMates.Select(x => x.Handle).ToList());
                                            }
                                        }
                                    }

                                    // Same grouping as above, but only for Mrk items and through
                                    // their Groupmate links; an item with no loaded mate forms no
                                    // group at all.
                                    TypicalFloorsData.MrkEquipsGroup.Clear();  //группы взаимосвязанного по Groupamate оборудования
                                    foreach (var mrkEquip in equips.OfType<Mrk>())
                                    {
                                        if (!TypicalFloorsData.MrkEquipsGroup.SelectMany(x => x).Contains(mrkEquip.Handle))
                                        {//если оборудование ещё не включено во взаимосвязанную группу
                                            var mateMrks = equips.Intersect(mrkEquip.Groupmate).ToList();
                                            if (mateMrks.Any())
                                            {//если имеется вз.оборудование
                                                mateMrks.Add(mrkEquip);
                                                TypicalFloorsData.MrkEquipsGroup.Add(mateMrks.Select(x => x.Handle).ToList());
                                            }
                                        }
                                    }

                                    //обновление координат FullEquip
                                    var eqInfo = equips.ToDictionary(x => x.Handle, y => baseLocation.ToString());
                                    // Writes the location attribute of each Equipment element
                                    // under EquipmentList in the equipment database, matched by
                                    // handle; the dictionary built just above throws on duplicate
                                    // handles, which ends in the catch.
                                    GenXmlHelper.SetGroupAttrByKey(GlobalNames.EquipDbFilePath, "handle", "location", eqInfo, "EquipmentList", "Equipment");
                                }

                                //СС
                                List<LsSegment> lsSegms = GenXmlHelper.GetLsSegmsByCableHandles(GlobalNames.LsDbFilePath, cableHandles);
                                // Each segment handle maps to a "location" attribute with the base
                                // floor location; duplicate segment handles make ToDictionary
                                // throw.
                                var lsSegmsInfo = lsSegms.ToDictionary(x => x.Handle, y => new KeyValuePair<string, string>("location", baseLocation.ToString()));

                                //обновление координат СС
                                GenXmlHelper.SetSegmentsAttrByKeys(GlobalNames.LsDbFilePath, null, lsSegmsInfo);


                                // Segments with the same LsName form one communication line, so
                                // each key yields one Ls object below.
                                Dictionary<string, List<LsSegment>> lsList = lsSegms.GroupBy(x => x.LsName).ToDictionary(group => group.Key, group => group.ToList());

                                TypicalFloorsData.BaseLsList.Clear();
                                // Used below as a map from line type to its abbreviation; a type
                                // missing from this map makes the lookup throw
                                // KeyNotFoundException.
                                Dictionary<string, string> usedPositions = XmlConfigWorker.ReadValueDict(SettingsNames.SectionCommLines, 1);
                                foreach (var item in lsList)
                                {
                                    LsSegment curSegm = item.Value.First();
                                    // The first segment supplies the names, type and CopyGroupId
                                    // for the whole line; address-type lines become Als, all
                                    // others plain Ls, and both receive every segment of the
                                    // group.
                                    Ls curLs = curSegm.LsType == PositionTypes.ADDRESS ? new Als(curSegm.UserLsName, curSegm.LsName, curSegm.LsType, "", item.Value.First().CopyGroupId, item.Value) : new Ls(curSegm.UserLsName, curSegm.LsName, curSegm.LsType, "", item.Value.First().CopyGroupId, item.Value);
                                    TypicalFloorsData.BaseLsList.Add(curLs);

                                    //перепись для ЛС с пользовательской маской
                                    if (curLs.HasUserLsMask)
                                    {
                                        // Marks the line in the database so its user name takes
                                        // priority.
                                        curLs.UpdateInDb("isPriorUserLsName", "true", true);

                                        string lsAbbreviature = usedPositions[curLs.Type];

                                        // Counts masked lines per abbreviation: the first line
                                        // with a given abbreviation gets 1, the next 2, and so on.
                                        // The dictionary is not cleared in this method, so the
                                        // counts carry over between calls.
                                        if (TypicalFloorsData.LsByTextCntDict.ContainsKey(lsAbbreviature))
                                        {
                                            TypicalFloorsData.LsByTextCntDict[lsAbbreviature]++;
                                        }
                                        else
                                        {
                                            TypicalFloorsData.LsByTextCntDict.Add(lsAbbreviature, 1);
                                        }

                                        // The expected user name is derived from the base floor,
                                        // the abbreviation and the running count; the database is
                                        // touched only when the stored name differs.
                                        string neededUserName = TypicalFloorsData.BaseTypicalFloor.GetNoAddressLsName(lsAbbreviature, TypicalFloorsData.LsByTextCntDict[lsAbbreviature]);
                                        if (curLs.UserName != neededUserName)
                                        {
                                            //проверка свободности имени и присвоение нового, если занято
                                            string freeUserName = Ls.GetFreeName(curLs.Type, null, neededUserName);
                                            // GetFreeName returns the wanted name if it is unused,
                                            // otherwise another free name of the same type, which
                                            // is then stored.
                                            curLs.UpdateInDb("userLsName", freeUserName, false);

                                            if (freeUserName != neededUserName)
                                            {
                                                // A taken name is recorded as a warning in ErrorInfo
                                                // rather than thrown, so copying continues and
                                                // ShowCopyErrors can list it later.
                                                ModulesLibrary.utils.ErrorInfo.Add($"Имя {neededUserName} занято, ЛС на {typFloorNum} этаже было назначено имя {freeUserName}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода FloorCopyObjects:", args.ToStringExtended());
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода FloorCopyObjects: " + ex.Message + "\n");
                }
            }
        }


        /// <summary>
        /// Takes building and typical area names as strings and builds the address tab: a header of
        /// floor numbers followed by one row per equipment position, written to the temp file whose
        /// path is returned. It returns "exit" when the building has no matching equipment and an
        /// empty string on bad input, no floors or an error.
        /// </summary>
        [LispFunctionAttribute("GetAddressTabData")]
        public string GetAddressTabData(ResultBuffer args)
        {
            string response = string.Empty;

            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2)
                    {
                        var buildNameArg = args.AsArray()[0];
                        var typAreaNameArg = args.AsArray()[1];

                        if (buildNameArg.TypeCode == (int)LispDataType.Text && typAreaNameArg.TypeCode == (int)LispDataType.Text)
                        {
                            string buildingName = buildNameArg.Value.ToString();
                            string typicalAreaName = typAreaNameArg.Value.ToString();

                            // The active document's Name is used as the drawing path for reading
                            // floors, teleports and the drawing id.
                            string dwgFilePath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;

                            // Floors of the active drawing whose building and typical area match
                            // case-insensitively, reduced to their floor numbers in ascending
                            // order; these numbers are the table columns.
                            var floorNums = AcDbHelper.GetDwgAreas(dwgFilePath, ItemTypes.Floor).OfType<Floor>()
                                .Where(x => x.Location.BuildingName.ToLower() == buildingName.ToLower() &&
                                            x.Location.TypicalAreaName.ToLower() == typicalAreaName.ToLower()
                                      )
                                      .Select(y => y.Location.FloorNum)
                                      .OrderBy(x => x)
                                      .ToList();

                            Dictionary<BaseNamedEquipment, string> equipPositionsInfo = new Dictionary<BaseNamedEquipment, string>();

                            //BUILD FULL INFO ABOUT SELECTED ADDRESS EQUIPS
                            string curDwgId = DwgHelper.GetDwgId(dwgFilePath);
                            // Loads the equipment list with no search conditions, keeping only
                            // named equipment.
                            var selectedAddressEquipments = GenXmlHelper.GetEquipments().OfType<BaseNamedEquipment>().ToList();

                            if (selectedAddressEquipments.Any())
                            {
                                //телепорты текущей плиты
                                var teleports = AcDbHelper.GetDwgNoTypicalTeleps(dwgFilePath)
                                    .Where(x => x.Location.BuildingName.ToLower() == buildingName.ToLower() && x.Location.TypicalAreaName.ToLower() == typicalAreaName.ToLower())
                                    .ToList();

                                // Only items from the current drawing get their location
                                // recomputed from this area's teleports; items from other drawings
                                // keep the location they were loaded with.
                                selectedAddressEquipments.Where(x => x.DwgId == curDwgId).OfType<BaseEquipment>().ToList()
                                    .UpdateLocationInfo(dwgFilePath, teleports, new List<Floor>());

                                // Sorting by floor first means the lowest-floor member of each
                                // linked set is processed first in the loop below.
                                selectedAddressEquipments = selectedAddressEquipments.OrderBy(x => x.Location.FloorNum).ToList();


                                //ПОЛУЧИТЬ ЛОКАЛЬНОЕ И ПРИСОЕДИНЁННОЕ АДРЕСНОЕ ОБОРУДОВАНИЕ ДЛЯ ТЕКУЩЕГО ЗДАНИЯ И ТИПОВОЙ ПЛИТЫ 
                                List<BaseFullEquipment> connectEquips = new List<BaseFullEquipment>();
                                List<string> connectGroupIds = new List<string>();
                                // Keeps one visible item per image-linked set. An item that is
                                // neither already collected nor part of a registered copy group
                                // adds its ImageMates and their group ids; any later item found in
                                // those lists is moved to a placeholder location with floor -100,
                                // so the building filter below drops it. Example: A on floor 1 has
                                // image mate B on floor 2; A registers B, and B is moved out.
                                foreach (var addressEquip in selectedAddressEquipments)
                                {
                                    if ((addressEquip.CopyGroupId == string.Empty && !connectEquips.Contains(addressEquip)) ||
                                      (addressEquip.CopyGroupId != string.Empty && !connectGroupIds.Contains(addressEquip.CopyGroupId)))
                                    {
                                        var equipImates = addressEquip.ImageMate.OfType<BaseFullEquipment>().ToList();

                                        if (equipImates.Any())
                                        {
                                            connectEquips.AddRange(equipImates);

                                            foreach (var newConnectId in equipImates.Where(x => x.CopyGroupId != string.Empty).Select(x => x.CopyGroupId))
                                            {
                                                if (!connectGroupIds.Contains(newConnectId))
                                                {
                                                    connectGroupIds.Add(newConnectId);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        addressEquip.Location = new BuildingLocation("Вне здания", "", -100);
                                    }
                                }
                            }

                            //адрес. оборудование распределяем по каждой плите (для всех элементов только свои плиты, но для не удалённых копий учтётся абсол. номер)
                            var selAddrEquipByFloorsL = selectedAddressEquipments
                                .Where(x => x.Location.BuildingName.ToLower() == buildingName.ToLower())
                                .ToList();

                            // Only the building name is checked here, not the typical area; with
                            // nothing found the user is warned and "exit" tells the Lisp side to
                            // stop.
                            if (!selAddrEquipByFloorsL.Any())
                            {
                                System.Windows.Forms.MessageBox.Show($"В здании/секции \"{buildingName}\" типовой области \"{typicalAreaName}\" не найдено ни одно обрудование, которое было мультиплицировано в данной области, или добавлено в нетиповую область.", "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                return "exit";
                            }

                            //КОПИИ

                            var copyAdrEquipsL = selAddrEquipByFloorsL.Where(x => x.CopyGroupId != string.Empty).ToList();
                            // Group ids are ordered numerically, so "10" comes after "9"; a
                            // non-numeric id makes int.Parse throw into the catch.
                            foreach (var groupId in copyAdrEquipsL.Select(x => x.CopyGroupId).Distinct().OrderBy(int.Parse).ToList())
                            {
                                var gorupCopies = copyAdrEquipsL.Where(x => x.CopyGroupId == groupId).ToList();
                                List<string> usedPositionNames = new List<string>();
                                BaseNamedEquipment baseCopy = null;
                                bool isFirst = false;

                                // Builds one cell per column floor: the position name of the first
                                // copy on that floor, or " " when none exists. Example: floors [1,
                                // 2, 3] with copies named A1 on 1 and A3 on 3 give "A1# #A3", and
                                // the floor-1 copy becomes the row key.
                                foreach (int floorNum in floorNums)
                                {
                                    var floorCopy = gorupCopies.FirstOrDefault(x => x.Location.FloorNum == floorNum);

                                    usedPositionNames.Add(floorCopy != null ? floorCopy.ModelPositName() : " ");
                                    if (floorCopy != null && !isFirst)
                                    {
                                        baseCopy = floorCopy;
                                        isFirst = true;
                                    }
                                }

                                // A group with no copy on any listed floor produces no row.
                                if (baseCopy != null)
                                {
                                    equipPositionsInfo.Add(baseCopy, string.Join("#", usedPositionNames.ToArray()));
                                }
                            }

                            //ОРИГИНАЛЫ
                            var origAdrEquipsL = selAddrEquipByFloorsL.Where(x => x.CopyGroupId == string.Empty).ToList();

                            //отслеживание показа ранее внесённого в массив копий оборудования
                            List<BaseNamedEquipment> watchedEquip = new List<BaseNamedEquipment>();
                            // Originals sharing a UgoName share one row, keeping one item per
                            // floor; watchedEquip keeps each of them from starting a row of its
                            // own later.
                            foreach (var baseOrig in origAdrEquipsL)
                            {
                                if (!watchedEquip.Contains(baseOrig))
                                {
                                    var origLikes = origAdrEquipsL.Where(x => x.UgoName == baseOrig.UgoName && !watchedEquip.Contains(x)).DistinctBy(x => x.Location.FloorNum).ToList();

                                    List<string> usedPositionNames = new List<string>();
                                    BaseNamedEquipment baseItem = null;
                                    bool isFirst = false;

                                    foreach (int floorNum in floorNums)
                                    {
                                        var floorItem = origLikes.FirstOrDefault(x => x.Location.FloorNum == floorNum);

                                        usedPositionNames.Add(floorItem != null ? floorItem.ModelPositName() : " ");
                                        if (floorItem != null && !isFirst)
                                        {
                                            baseItem = floorItem;
                                            isFirst = true;
                                        }
                                    }

                                    // When no original of this kind lies on a listed floor no row
                                    // is added, yet all of them are still marked as watched.
                                    if (baseItem != null)
                                    {
                                        equipPositionsInfo.Add(baseItem, string.Join("#", usedPositionNames.ToArray()));
                                    }
                                    watchedEquip.AddRange(origLikes);
                                }
                            }

                            //ЗАГОЛОВОК СО СПИСКОМ АБСОЛЮТНЫХ ЭТАЖЕЙ И НАПРАВЛЕНИЙ, КОТОРЫЕ СООТВ. КАЖДОЙ ДОПОЛ. СТРОКЕ
                            List<string> valueStrs = new List<string>() { string.Join("#", floorNums.Select(x => x.ToString()).ToArray()) };
                            // Rows are reordered by SortEquipForAddressTab, and each row string is
                            // looked up again by its key.
                            Dictionary<BaseNamedEquipment, string> orderedEquips = equipPositionsInfo.Keys.SortEquipForAddressTab().ToDictionary(y => y, y => equipPositionsInfo[y]);
                            foreach (var item in orderedEquips)
                            {
                                valueStrs.Add(item.Value);
                            }


                            // Header and rows are joined with "##"; for floors [1, 2] and one row
                            // "A1#A2" the file line is "1#2##A1#A2".
                            string valueStr = string.Join("##", valueStrs.ToArray());
                            // With no matching floors nothing is written and the empty response is
                            // returned even though rows may have been built.
                            if (floorNums.Count > 0)
                            {
                                // The temp file is overwritten, not appended, in Windows-1251, so
                                // the Lisp reader must use the same encoding.
                                using (var writer = new StreamWriter(GlobalNames.DocTempFilePath, false, Encoding.GetEncoding("Windows-1251")))
                                {
                                    writer.WriteLine(valueStr);
                                }
                                response = GlobalNames.DocTempFilePath;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetAddressTabData:", args.ToStringExtended());
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetAddressTabData: " + ex.Message + "\n");
                }
            }

            return response;
        }



        /// <summary>
        /// Same table as the address tab, but for communication-line segments: columns are the
        /// area's floors and cells hold user line names. Returns "exit" when the building and area
        /// have no segments, otherwise the temp file path.
        /// </summary>
        [LispFunctionAttribute("GetLsTabData")]
        public string GetLsTabData(ResultBuffer args)
        {
            string response = string.Empty;

            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2)
                    {
                        var buildNameArg = args.AsArray()[0];
                        var typAreaNameArg = args.AsArray()[1];

                        if (buildNameArg.TypeCode == (int)LispDataType.Text && typAreaNameArg.TypeCode == (int)LispDataType.Text)
                        {
                            string currentDwgPath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;
                            string buildingName = buildNameArg.Value.ToString();
                            string typicalAreaName = typAreaNameArg.Value.ToString();

                            var floorNums = AcDbHelper.GetDwgAreas(currentDwgPath, ItemTypes.Floor).OfType<Floor>()
                                .Where(x => x.Location.BuildingName.ToLower() == buildingName.ToLower() &&
                                            x.Location.TypicalAreaName.ToLower() == typicalAreaName.ToLower()
                                      ).Select(y => y.Location.FloorNum).OrderBy(x => x).ToList();


                            string curDwgId = DwgHelper.GetDwgId("");
                            Dictionary<LsSegment, string> lsSegmPositionsInfo = new Dictionary<LsSegment, string>();

                            //BUILD FULL INFO ABOUT SELECTED LS
                            //не присоедин.сегм.с координатами из configXml
                            var lsList = GenXmlHelper.GetLsList(null, true, true, null, new List<string>() { curDwgId });
                            List<LsSegment> allLsSegms = lsList.SelectMany(x => x.Segments).ToList();


                            var teleports = AcDbHelper.GetDwgNoTypicalTeleps(currentDwgPath)
                                .Where(x => x.Location.BuildingName.ToLower() == buildingName.ToLower() && x.Location.TypicalAreaName.ToLower() == typicalAreaName.ToLower())
                                .ToList();

                            // Only original segments, those with no CopyGroupId, get their
                            // location recomputed from the teleports; copies keep their stored
                            // location.
                            foreach (var lsSegm in allLsSegms.Where(x => x.CopyGroupId == string.Empty))
                            {
                                lsSegm.UpdateLocationInfo(currentDwgPath, teleports);
                            }

                            // Unlike the address tab, segments are filtered by both building and
                            // typical area.
                            List<LsSegment> selectedLsSegms = allLsSegms.Where(x => x.Location.BuildingName.ToLower() == buildingName.ToLower() && x.Location.TypicalAreaName.ToLower() == typicalAreaName.ToLower()).ToList();
                            if (!selectedLsSegms.Any())
                            {
                                System.Windows.Forms.MessageBox.Show($"В здании/секции \"{buildingName}\" типовой области \"{typicalAreaName} не найдено ни одной линии связи, которая была мультиплицирована в данной области, или начерчена в нетиповой области", "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                return "exit";
                            }

                            //КОПИИ
                            List<LsSegment> copiedLsL = selectedLsSegms.Where(x => x.CopyGroupId != string.Empty).ToList();
                            // Groups are not sorted here; row order is set later by
                            // SortByTypeAndSystemLsNum.
                            foreach (var groupId in copiedLsL.Select(x => x.CopyGroupId).Distinct())
                            {
                                //все полилинии копий по групповому признаку
                                var gorupCopies = copiedLsL.Where(x => x.CopyGroupId == groupId).ToList();
                                List<string> usedPositionNames = new List<string>();
                                // A blank segment stands in until a real copy is found; isFirst,
                                // not this object, decides whether a row is added.
                                LsSegment baseCopy = new LsSegment("", "", "", "", "0", "", "", "", 0);

                                bool isFirst = false;

                                // Cells hold UserLsName of the first copy on each floor, or " ";
                                // for floors [1, 2] with only a floor-2 copy named L2 the row is "
                                // #L2".
                                foreach (int floorNum in floorNums)
                                {
                                    //выбор нужной полилинии копии по этажу -- их у групповых копий может быть несколько на одном этаже (копии внутри многоуровн.кабелей), принимается к рассмотрению первая попавша
                                    var floorCopy = gorupCopies.FirstOrDefault(x => x.Location.FloorNum == floorNum);

                                    usedPositionNames.Add(floorCopy != null ? floorCopy.UserLsName : " ");
                                    if (floorCopy != null && !isFirst)
                                    {
                                        baseCopy = floorCopy;
                                        isFirst = true;
                                    }
                                }

                                // ContainsKey keeps Dictionary.Add from throwing if the same
                                // segment were chosen as the key twice.
                                if (isFirst && !lsSegmPositionsInfo.ContainsKey(baseCopy))
                                {
                                    lsSegmPositionsInfo.Add(baseCopy, string.Join("#", usedPositionNames.ToArray()));
                                }
                            }

                            //ОРИГИНАЛЫ
                            var origAdrEquipsL = selectedLsSegms.Where(x => x.CopyGroupId == string.Empty).ToList();

                            //отслеживание показа ранее внесённого в массив копий оборудования
                            List<LsSegment> watchedLsSegms = new List<LsSegment>();
                            foreach (var baseOrig in origAdrEquipsL)
                            {
                                if (!watchedLsSegms.Contains(baseOrig))
                                {
                                    // Originals are grouped by line type, keeping one segment per
                                    // floor; segments already placed in an earlier row are
                                    // excluded.
                                    var origLikes = origAdrEquipsL.Where(x => x.LsType == baseOrig.LsType && !watchedLsSegms.Contains(x)).DistinctBy(x => x.Location.FloorNum).ToList();

                                    List<string> usedPositionNames = new List<string>();
                                    LsSegment baseItem = new LsSegment("", "", "", "", "0", "", "", "", 0);
                                    bool isFirst = false;

                                    foreach (var floorNum in floorNums)
                                    {
                                        var floorItem = origLikes.FirstOrDefault(x => x.Location.FloorNum == floorNum);

                                        usedPositionNames.Add(floorItem != null ? floorItem.UserLsName : " ");
                                        if (floorItem != null && !isFirst)
                                        {
                                            baseItem = floorItem;
                                            isFirst = true;
                                        }
                                    }

                                    // There is no isFirst check here: when no grouped original
                                    // lies on a listed floor, the blank segment becomes the key
                                    // and the row holds only " " cells. The segments are marked
                                    // watched only when their row was added.
                                    if (!lsSegmPositionsInfo.ContainsKey(baseItem))
                                    {
                                        lsSegmPositionsInfo.Add(baseItem, string.Join("#", usedPositionNames.ToArray()));
                                        watchedLsSegms.AddRange(origLikes);
                                    }
                                }
                            }

                            //ЗАГОЛОВОК СО СПИСКОМ АБСОЛЮТНЫХ ЭТАЖЕЙ И НАПРАВЛЕНИЙ, КОТОРЫЕ СООТВ. КАЖДОЙ ДОПОЛ. СТРОКЕ
                            List<string> valueStrs = new List<string>() { string.Join("#", floorNums.Select(x => x.ToString()).ToArray()) };
                            // Rows are ordered by type and system line number before the table is
                            // written.
                            Dictionary<LsSegment, string> orderedLs = lsSegmPositionsInfo.Keys.SortByTypeAndSystemLsNum().ToDictionary(z => z, z => lsSegmPositionsInfo[z]);

                            foreach (var item in orderedLs)
                            {
                                valueStrs.Add(item.Value);
                            }


                            string valueStr = string.Join("##", valueStrs.ToArray());
                            // Written even when no floors matched, in which case the header is an
                            // empty string; the file is overwritten in Windows-1251.
                            using (var writer = new StreamWriter(GlobalNames.DocTempFilePath, false, Encoding.GetEncoding("Windows-1251")))
                            {
                                writer.WriteLine(valueStr);
                            }
                            response = GlobalNames.DocTempFilePath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On error the response stays empty, so the Lisp side gets no file path.
                    Logger.Error(ex, "Ошибка метода GetLsTabData:", args.ToStringExtended());
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetLsTabData: " + ex.Message + "\n");
                }
            }

            return response;
        }
    }
}
