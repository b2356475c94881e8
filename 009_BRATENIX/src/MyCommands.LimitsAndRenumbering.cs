/*
 * Lisp functions and commands behind network-line and equipment editing. CheckLimits checks
 * address limits when two RS-485 (Modbus) pieces are joined. Other members renumber a line, write
 * an equipment tree file, show building-selection and structure-scheme dialogs, zoom to an object
 * found by handle or attribute, and refresh leaders. Each entry point checks its argument count
 * and types first and returns an empty, cancel or default value when they don't match. Each
 * catches exceptions, logs them with the arguments where available, and echoes the message to the
 * active editor, so Lisp callers get a return value instead of an exception.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.LsItems;
using ModulesLibrary;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using utils = ModulesLibrary.utils;

namespace BRATENIX
{
    public partial class MyCommands
    {
        /// <summary>
        /// Takes three text arguments: a flag, a line name, and either a second line name (flag
        /// "1") or an equipment handle (any other flag). Returns utils.Result.Ok,
        /// utils.Result.Cancel, or the name of an address line whose positions the user agreed to
        /// reorder. Only lines of type "interface_modbus" are checked; any other type returns Ok.
        /// The checks run in order: loop, two AKP devices, AKP slave limit, then limit of the
        /// address line the AKP hangs on, then clashes between position numbers.
        /// </summary>
        [LispFunction("CheckLimits")]
        public string CheckLimits(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    // A wrong count or a non-text argument falls through to the final Cancel
                    // without any message.
                    if (args.AsArray().Count() == 3)
                    {
                        TypedValue rbAkp = args.AsArray()[0];
                        TypedValue rbLs1 = args.AsArray()[1];
                        TypedValue rbLs2 = args.AsArray()[2];

                        if (rbLs1.TypeCode == (int)LispDataType.Text && rbAkp.TypeCode == (int)LispDataType.Text && rbLs2.TypeCode == (int)LispDataType.Text)
                        {
                            string akp = rbAkp.Value.ToString();
                            string ls1 = rbLs1.Value.ToString();
                            string ls2 = rbLs2.Value.ToString();

                            // If the first line is not in the database, the join is cancelled
                            // before any check on its type.
                            Ls tls1 = GenXmlHelper.Read(ls1);
                            if (tls1 == null)
                            {
                                _ = MessageBox.Show("Линия связи №1 с системным именем " + ls1 + " не найдена в БД!", "Сообщение SelvetraCAD",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return utils.Result.Cancel;
                            }


                            if (tls1.Type == "interface_modbus")
                            {
                                // With flag "1", the same name on both sides means a line joined
                                // to itself, which would close a ring.
                                if (ls2 == ls1 && akp == "1")
                                {
                                    _ = MessageBox.Show("В линии связи RS-485 не может быть кольца/петли.", "Сообщение SelvetraCAD",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return utils.Result.Cancel;
                                }

                                int cntSlavesFirst = 0;

                                // The first line is described by two values: any AKP already on
                                // it, and the sum of AddressCnt over its slave devices.
                                var tmpAkp = tls1.GetEquipments().OfType<BaseNamedEquipment>();

                                var alreadyExistAkpInLs = tmpAkp.FirstOrDefault(x => x is Akp);
                                var cntSlaves = tmpAkp.Where(x => x.IsAkpSlave).Sum(x => x.AddressCnt);
                                BaseNamedEquipment newAkpIn2 = null;

                                int newSumAddrCnt;

                                BaseNamedEquipment curAkp;
                                // The second piece is a whole line here, so both its slave
                                // addresses and its own AKP count toward the merged result.
                                if (akp == "1")
                                {
                                    var tls2 = GenXmlHelper.Read(ls2);
                                    if (tls2 == null)
                                    {
                                        _ = MessageBox.Show("Линия связи №2 с системным именем " + ls2 + " не найдена в БД!", "Сообщение SelvetraCAD",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return utils.Result.Cancel;
                                    }

                                    var tmpAkp2 = tls2.GetEquipments().OfType<BaseNamedEquipment>();
                                    cntSlavesFirst = tmpAkp2.Where(x => x.IsAkpSlave).Sum(x => x.AddressCnt);

                                    newAkpIn2 = tmpAkp2.FirstOrDefault(x => x is Akp);
                                }
                                else
                                {
                                    // The second piece is a single device looked up by handle in
                                    // the equipment database. If it can't be resolved, the join is
                                    // cancelled.
                                    var tmpItem = GenXmlHelper.GetItemByHandle(ls2, GlobalNames.EquipDbFilePath) as BaseNamedEquipment;
                                    if (tmpItem == null)
                                    {
                                        return utils.Result.Cancel;
                                    }

                                    // A device that is neither an AKP nor an AKP slave does not
                                    // affect AKP limits, so the join is accepted at once.
                                    if (!(tmpItem is Akp) && tmpItem.IsAkpSlave == false)
                                    {
                                        return utils.Result.Ok;
                                    }

                                    // When the device is an AKP, its own AddressCnt is added as if
                                    // it were a slave count. newAkpIn2 becomes null for a plain
                                    // slave device.
                                    cntSlavesFirst = tmpItem.AddressCnt;
                                    newAkpIn2 = tmpItem as Akp;
                                }

                                // Both sides bringing an AKP would put two on one loop, so this is
                                // rejected before any address arithmetic.
                                if (alreadyExistAkpInLs != null && newAkpIn2 != null)
                                {
                                    _ = MessageBox.Show("Два АКП-1 не могут быть на одном шлейфе.", "Сообщение SelvetraCAD"
                                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return utils.Result.Cancel;
                                }

                                // Example: 10 slave addresses on the first line plus 5 from the
                                // second piece give 15. If that is above Akp.MaxSlaveCount, the
                                // message reports the excess, the sum minus the maximum.
                                newSumAddrCnt = cntSlaves + cntSlavesFirst;
                                if (newSumAddrCnt > Akp.MaxSlaveCount)
                                {
                                    _ = MessageBox.Show("Превышение максимума адресов для АКП (" + Akp.MaxSlaveCount
                                        + ") на " + (newSumAddrCnt - Akp.MaxSlaveCount) + ".", "Сообщение SelvetraCAD"
                                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return utils.Result.Cancel;
                                }

                                // The AKP from the second piece wins when present; otherwise the
                                // one already on the first line is used. If neither side has one,
                                // curAkp is null, seg is null, and the method returns Ok.
                                curAkp = newAkpIn2 ?? alreadyExistAkpInLs;

                                // Only the first segment of type "address" is followed. This is
                                // the address line the AKP itself is connected to, and that line's
                                // own limit must also be met.
                                var seg = curAkp?.ConnectedLsSegments.FirstOrDefault(x => x.LsType == "address");

                                if (seg != null)
                                {
                                    var als2Ls = GenXmlHelper.Read(seg.LsName) as Als;
                                    if (als2Ls?.MainEquip != null)
                                    {
                                        // Devices on the address line's address positions other
                                        // than this AKP, skipping Mrk devices unless they are 30A
                                        // masters. Their AddressCnt sum is the load already on
                                        // that line.
                                        List<BaseNamedEquipment> eqs = als2Ls.GetEquipments(PositionTypes.ADDRESS)
                                            .Where(x => x.IsMrk30AMaster || !(x is Mrk)).Except(new List<BaseItemDb> { curAkp }).OfType<BaseNamedEquipment>().ToList();
                                        int sumAddrCnt = eqs.Sum(x => x.AddressCnt);
                                        var maxAddrCntStr = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath,
                                            new KeyValuePair<string, string>("article", als2Ls.MainEquip.Article), "maxAddressCnt", "EquipmentList", "Equipment");
                                        // maxAddressCnt comes from the equipment library by the
                                        // main device's article. If the value is missing or not an
                                        // integer, maxAddrCnt stays 0 and any positive total is
                                        // reported as an excess.
                                        int.TryParse(maxAddrCntStr, out int maxAddrCnt);
                                        // The AKP's own AddressCnt is set on the object to its
                                        // slaves plus one for itself. Example: 15 slave addresses
                                        // give 16, and 240 already used on the line gives 256;
                                        // with a limit of 250 the message reports 6 too many.
                                        curAkp.AddressCnt = newSumAddrCnt + 1;
                                        int sumAddrCntNum = curAkp.AddressCnt + sumAddrCnt;
                                        if (sumAddrCntNum > maxAddrCnt)
                                        {
                                            _ = MessageBox.Show("Превышение максимума адресов для " + als2Ls.MainEquip.ModelPositName()
                                                + " (" + maxAddrCnt
                                                + ") на " + (sumAddrCntNum - maxAddrCnt) + " адресов.", "Сообщение SelvetraCAD"
                                                , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return utils.Result.Cancel;
                                        }

                                        // Compares the trailing numbers of the AKP's position
                                        // names with those of every other device on the address
                                        // line. Any shared number means the AKP's addresses would
                                        // collide.
                                        var posNamesNums = curAkp.PositionNames().Select(x => x.LastNum()).ToList();

                                        var existsPosNumsInLs = eqs.SelectMany(x => x.PositionNames().Select(y => y.LastNum()))
                                            .ToList();

                                        if (posNamesNums.Intersect(existsPosNumsInLs).Any())
                                        {
                                            if (MessageBox.Show("Адреса дочерних устройств, подключенных к АКП-1, должны идти последовательно."
                                          + " Найдены другие адресные устройства занимающие данные адреса."
                                          + " Продолжить операцию и упорядочить адреса устройств"
                                          + " в " + als2Ls.Name + "?", "Сообщение SelvetraCAD"
                                          , MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
                                            {
                                                // On OK the address line name is returned instead of
                                                // Ok, so the Lisp caller gets the line to reorder.
                                                // Cancel aborts the join.
                                                return als2Ls.Name;
                                            }

                                            return utils.Result.Cancel;
                                        }
                                        else (curAkp as Akp)?.UpdatePosName();
                                    }
                                }
                            }
                            // Reached for non-Modbus lines, for joins that pass every check, and
                            // when no AKP or address segment applies.
                            return utils.Result.Ok;

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged with the full argument list and reported in the
                    // editor. Control then falls to the Cancel below, so an error never approves a
                    // join.
                    Logger.Error(ex, "Ошибка метода CheckLimits:", args.ToStringExtended());
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CheckLimits: " + ex.Message + "\n");
                }
            }
            return utils.Result.Cancel;
        }

        /// <summary>
        /// Takes one text argument, a line name. It reads the line with the second argument of
        /// GenXmlHelper.Read set to true and runs its Renumber. A false result is shown to the
        /// user; exceptions are logged and echoed.
        /// </summary>
        [LispFunction("Renumber")]
        public void Renumber(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        TypedValue lsNameArg = args.AsArray()[0];
                        if (lsNameArg.TypeCode == (int)LispDataType.Text)
                        {
                            string ls1 = lsNameArg.Value.ToString();
                            Ls tls1 = GenXmlHelper.Read(ls1, true);
                            if (!tls1.Renumber()) MessageBox.Show("Перенумерация для линии связи " + tls1.Name + " не была выполнена."
                                , "Сообщение SelvetraCAD" ,MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода Renumber:", args.ToStringExtended());
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода Renumber: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Command that builds the equipment tree file through DocsHelper, using a progress meter
        /// shown while it works, and prints the resulting path.
        /// </summary>
        [CommandMethod("CreateEquipTree")]
        public void CreateEquipTree()
        {
            try
            {
                var progress = new utils.ProgressMeterWrapper(30, "Формирование дерева устройств:", true);
                string treeFilePath = utils.DocsHelper.CreateEquipTreeFile(progress);

                // The success message is written only when the helper returns a path; an empty
                // string means the file was not made.
                if (treeFilePath != string.Empty)
                {
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Файл с деревом устройств успешно сформирован: " + treeFilePath);
                }
            }
            catch (Exception ex)
            {
                utils.Logger.Error(ex, "Ошибка метода CreateEquipTree:");
                DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CreateEquipTree: " + ex.Message + "\n");
            }
        }

        /// <summary>
        /// Takes one text argument and returns a building name, a "building##typicalArea" pair,
        /// "exit" when no floors qualify, the dialog's Result, or an empty string on bad input or
        /// error. The dialog is skipped when the answer is unambiguous.
        /// </summary>
        [LispFunction("ShowBuildingSelectionWindow")]
        public string ShowBuildingSelectionWindow(ResultBuffer args)
        {
            string result = "";
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var rbIsShowTypicalArea = args.AsArray()[0];
                        if (rbIsShowTypicalArea.TypeCode == (int)LispDataType.Text)
                        {
                            string isShowTypicalArea_temp = rbIsShowTypicalArea.Value.ToString().Trim();
                            // isShowTypicalArea is true only for the exact text "0", after
                            // trimming; "1", "" or anything else gives false.
                            bool isShowTypicalArea = isShowTypicalArea_temp == "0";

                            var window = new BRATENIX.Views.BuildingSelectionWindow();
                            var vm = window.DataContext as BRATENIX.ViewModels.BuildingSelectionViewModel;
                            if (vm != null)
                            {
                                // When isShowTypicalArea is true, only floors whose
                                // TypicalAreaName is not empty are kept; otherwise every Floor
                                // area of the current drawing is a candidate.
                                var floors = utils.AcDbHelper.GetDwgAreas(DocumentManager.MdiActiveDocument.Name, ItemTypes.Floor)
                                    .OfType<Floor>().Where(x => x.Location.TypicalAreaName != string.Empty || !isShowTypicalArea).ToList();

                                if (!floors.Any())
                                {
                                    _ = MessageBox.Show("На текущем чертеже не найдено подходящих секций/зданий", "Внимание"
                                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    // "exit" is a distinct return value from the empty string, so
                                    // the caller can tell "no candidates" apart from a dialog
                                    // closed without choice.
                                    return "exit";
                                }


                                var buildings = floors
                                        .Where(x => x.Location.BuildingName != null)
                                        .Select(x => x.Location.BuildingName).Distinct().ToList();

                                // One distinct building name needs no dialog when typical areas
                                // are not wanted. When they are, a single distinct typical area is
                                // also needed; otherwise the dialog still opens.
                                if (buildings.Count() == 1)
                                {
                                    if (!isShowTypicalArea) return buildings.First();
                                    var typicalAreas = floors
                                        .Where(x => x.Location.TypicalAreaName != null)
                                        .Select(x => x.Location.TypicalAreaName).Distinct().ToList();

                                    if (typicalAreas.Count() == 1)
                                        return buildings.First() + "##" + typicalAreas.First();
                                }

                                // The view model gets the already-filtered floors, so its choices
                                // match the checks above. Its Result is read after the modal
                                // window closes.
                                vm.Initialize(isShowTypicalArea, floors);

                                ShowModalWindow(MainWindow.Handle, window, false);
                                result = vm.Result;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода ShowBuildingSelectionWindow:");
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowBuildingSelectionWindow: " + ex.Message + "\n");
                }
            }
            return result;
        }

        /// <summary>
        /// Runs only when called with no arguments; any argument makes it return an empty string.
        /// Returns whatever the dialog's view model holds in Result after the modal window closes.
        /// </summary>
        [LispFunction("ShowStructSchemeCreateWindow")]
        public string ShowStructSchemeCreateWindow(ResultBuffer args)
        {
            string result = "";
            if (args == null)
            {
                try
                {
                    var window = new BRATENIX.Views.StructSchemeCreateWindow();
                    var vm = window.DataContext as BRATENIX.ViewModels.StructSchemeCreateViewModel;
                    if (vm != null)
                    {
                        ShowModalWindow(MainWindow.Handle, window, false);
                        result = vm.Result;

                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода ShowStructSchemeCreateWindow:");
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowStructSchemeCreateWindow: " + ex.Message + "\n");
                }
            }
            return result;
        }

        /// <summary>
        /// Takes three text arguments: a selector for the database, a key attribute name and its
        /// value. It finds the drawing object's handle, highlights the object and zooms to it.
        /// Nothing visible happens when no handle is found or the object is neither a block
        /// reference nor a line.
        /// </summary>
        [LispFunction("FocuseBy")]
        public void FocuseBy(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 3)
                    {
                        TypedValue rbTl = args.AsArray()[0];
                        TypedValue rbP1 = args.AsArray()[1];
                        TypedValue rbP2 = args.AsArray()[2];
                        if (rbTl.TypeCode == (int)LispDataType.Text && rbP1.TypeCode == (int)LispDataType.Text && rbP2.TypeCode == (int)LispDataType.Text)
                        {
                            string tl_temp = rbTl.Value.ToString().Trim();
                            // "1" selects the equipment database and "2" the line database; any
                            // other value, after trimming, selects the fittings database.
                            var dbFilePath = tl_temp == "1" ? GlobalNames.EquipDbFilePath :
                                tl_temp == "2" ? GlobalNames.LsDbFilePath : GlobalNames.FittingsDbFilePath;

                            string p1_temp = rbP1.Value.ToString().Trim();
                            string p2_temp = rbP2.Value.ToString().Trim();

                            // A key name of "handle", in any letter case, means the value is
                            // already the handle. Otherwise the handle attribute is looked up by
                            // the key/value pair in the chosen database.
                            var handle = p1_temp.ToLower() == "handle" ? p2_temp : GenXmlHelper.GetAttrValueByKeyAttr(dbFilePath,
                                new KeyValuePair<string, string>(p1_temp, p2_temp), "handle", "EquipmentList", "Equipment");

                            // An empty handle, from a failed lookup or an empty argument, skips
                            // the drawing work silently.
                            if (handle != string.Empty)
                            {
                                var db = utils.AcDbHelper.GetDb(DocumentManager.MdiActiveDocument.Name);
                                if (db != null)
                                {
                                    using (var transaction = db.TransactionManager.StartTransaction())
                                    {
                                        try
                                        {
                                            // IsHandleValid both checks the handle string and
                                            // gives back the ObjectId needed to open the object in
                                            // this transaction.
                                            if (handle.IsHandleValid(out var objId, db))
                                            {
                                                var dbObj = transaction.GetObject(objId, OpenMode.ForRead);
                                                Autodesk.AutoCAD.Geometry.Point3d p1 = new Autodesk.AutoCAD.Geometry.Point3d();
                                                Autodesk.AutoCAD.Geometry.Point3d p2 = new Autodesk.AutoCAD.Geometry.Point3d();
                                                if (dbObj is BlockReference bRef)
                                                {
                                                    // The zoom window is a square centred on the
                                                    // insertion point, with a half-size of twice the
                                                    // block's width. Example: width 10 at (100,50) gives
                                                    // sideLen 20, corners (80,70) and (120,30).
                                                    double sideLen = (bRef.GeometricExtents.MaxPoint.X - bRef.GeometricExtents.MinPoint.X) * 2;
                                                    p1 = new Autodesk.AutoCAD.Geometry.Point3d(bRef.Position.X - sideLen, bRef.Position.Y + sideLen, 0);
                                                    p2 = new Autodesk.AutoCAD.Geometry.Point3d(bRef.Position.X + sideLen, bRef.Position.Y - sideLen, 0);
                                                    bRef.Highlight();
                                                }
                                                else if (dbObj is Autodesk.AutoCAD.DatabaseServices.Line l)
                                                {
                                                    double sideLen = l.Length * 5;
                                                    p1 = new Autodesk.AutoCAD.Geometry.Point3d(l.StartPoint.X - sideLen, l.StartPoint.Y + sideLen, 0);
                                                    p2 = new Autodesk.AutoCAD.Geometry.Point3d(l.StartPoint.X + sideLen, l.StartPoint.Y - sideLen, 0);
                                                    l.Highlight();
                                                }

                                                // p1 and p2 stay at the origin for other object
                                                // types, so zooming is limited to the two handled
                                                // types.
                                                if (dbObj is BlockReference || dbObj is Autodesk.AutoCAD.DatabaseServices.Line)
                                                {
                                                    ZoomClass.Zoom(p1, p2, default(Autodesk.AutoCAD.Geometry.Point3d), 1);
                                                }
                                            }
                                            // The object was opened only for read, so committing
                                            // changes no data; it ends the transaction normally.
                                            transaction.Commit();
                                        }
                                        catch (Exception ex)
                                        {
                                            // Inner failures abort the transaction and are only
                                            // logged, without an editor message; the outer catch
                                            // handles errors before the transaction starts.
                                            transaction.Abort();
                                            Logger.Error(ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода FocuseByHandle:", args.ToStringExtended());
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода FocuseByHandle: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Runs only when called with no arguments. The leader refresh for cable lines happens only
        /// when the user option IsAutoUpdateLead is on.
        /// </summary>
        [LispFunction("UpdateMLeads")]
        public void UpdateMLeads(ResultBuffer args)
        {
            if (args == null)
            {
                try
                {
                    if (UserOptions.IsAutoUpdateLead)
                    {
                        GenLsHelper.UpdateLeadForGlobChangCabLines();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода UpdateMLeads:");
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода UpdateMLeads: " + ex.Message + "\n");
                }
            }
        }
    }
}
