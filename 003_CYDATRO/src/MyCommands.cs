/*
 * Exposes AutoLISP-callable functions, registered through the CommandClass attribute, that connect
 * the drawing routines to XML databases of communication lines, equipment and fittings. Each LISP
 * function checks its ResultBuffer, mostly by argument count and LispDataType code, then reads or
 * writes a database file through GenXmlHelper and returns a LISP value or nothing. Any exception
 * is logged and echoed to the active document's command line, and the function's default value is
 * returned instead. The system variable USERS3 carries pending port-to-line records between calls:
 * StartCabling and SetNewPortConnectionInfo write it, RemoveLastPortInfoOnError trims it, and
 * SetLsOnPort clears it before applying the string passed to it. Static collections such as
 * GenLsHelper.ChangedCabLines, GenEquipHelper.EquipToUpdatePosName and UndoHelper.ReplaceCabDict
 * are filled or drained here and shared with other helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.LsItems;
using System.Windows.Forms;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Interfaces;
using ModulesLibrary.utils;
using ModulesLibrary.Names;
using ModulesLibrary.DWG;
using ModulesLibrary;
using CYDATRO.forms;
using CYDATRO.Views;
using CYDATRO.ViewModels;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;


[assembly: CommandClass(typeof(CYDATRO.MyCommands))]
namespace CYDATRO
{
    /// <summary>
    /// Класс содержит команды для меню AutoCAD
    /// </summary>
    public class MyCommands
    {
        /// <summary>
        /// Takes one text argument, the line name, and returns how many values its "addressReserve"
        /// attribute in the communication-line database expands to. Any other argument shape, a
        /// null argument list or an error returns 0.
        /// </summary>
        [LispFunction("GetReserveAddressCnt")]
        public int GetReserveAddressCnt(ResultBuffer args)
        {
            int res = 0;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1 && args.AsArray()[0].TypeCode == (int)LispDataType.Text)
                    {
                        string lsName = args.AsArray()[0].Value.ToString();
                        string reserveAddress = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>("lsName", lsName), "addressReserve", "CommunicLines", "CommunicLine");
                        // A blank or whitespace-only reserve gives 0 without parsing. Otherwise
                        // the count is the number of items StrRangeToInt produces from the
                        // attribute text.
                        res = reserveAddress.Trim() == string.Empty ? 0 : reserveAddress.StrRangeToInt().Count();
                    }
                }
                catch(Exception ex)
                {
                    // The log entry includes the full argument list through ToStringExtended. The
                    // editor message holds only the exception text, and the method still returns
                    // 0.
                    Logger.Error(ex, "Ошибка метода GetReserveAddressCnt:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetReserveAddressCnt: " + ex.Message + "\n");
                }
            }
            return res;
        }

        /// <summary>
        /// Runs only when called with no arguments, and any argument makes it do nothing. It writes
        /// the position names that were collected during drawing back into the equipment database
        /// in one batch, then empties the pending lists.
        /// </summary>
        [LispFunction("DrawAlsCabPostAction")]
        public void DrawAlsCabPostAction(ResultBuffer args)
        {
            if (args == null)
            {
                try
                {
                    if (GenEquipHelper.EquipToUpdatePosName.Any())
                    {
                        // Maps each equipment handle to its first position name. ToDictionary
                        // throws if two pending entries share a Handle, and in that case the catch
                        // runs and neither list is cleared.
                        var handlePosNames = GenEquipHelper.EquipToUpdatePosName.ToDictionary(equip => equip.Handle, equip => equip.FirstPositionName);
                        // Sets the "positName" attribute of every Equipment element whose "handle"
                        // key is in the dictionary, as a single call for the whole group.
                        GenXmlHelper.SetGroupAttrByKey(GlobalNames.EquipDbFilePath, "handle", "positName", handlePosNames, "EquipmentList", "Equipment");
                        // Both static lists are emptied only after the database write returns, so
                        // a failed write leaves them intact for a later call.
                        GenEquipHelper.EquipMainPosNameInfos.Clear();
                        GenEquipHelper.EquipToUpdatePosName.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода DrawAlsCabPostAction:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода DrawAlsCabPostAction: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// The LISP name is AddNewBoxToDb while the C# method is AddNextBoxToDb, and the log
        /// messages use the C# name. It takes exactly one text argument and passes it with the
        /// fittings database path to GenXmlHelper.AddNewBoxToDb.
        /// </summary>
        [LispFunction("AddNewBoxToDb")]
        public string AddNextBoxToDb(ResultBuffer args)
        {
            string res = string.Empty;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1 && args.AsArray()[0].TypeCode == (int)LispDataType.Text)
                    {
                        // Returns whatever string the helper produces. An empty string comes back
                        // when the argument check fails or an exception is caught.
                        res = GenXmlHelper.AddNewBoxToDb(args.AsArray()[0].Value.ToString(), GlobalNames.FittingsDbFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода AddNextBoxToDb:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода AddNextBoxToDb: " + ex.Message + "\n");
                }

            }
            return res;
        }

        /// <summary>
        /// Takes no arguments. USERS3 holds pending port records joined by "$$", and this undoes
        /// the record added last. With one record, USERS3 is cleared. With more, all but the last
        /// are kept.
        /// </summary>
        [LispFunction("RemoveLastPortInfoOnError")]
        public string RemoveLastPortInfoOnError(ResultBuffer args)
        {
            string res = string.Empty;
            if (args == null)
            {
                try
                {
                    // The variable's value is taken as text through ToString before it is split
                    // into records.
                    string lastUsers3 = Application.GetSystemVariable("USERS3").ToString();
                    // StringSplitOptions.None keeps empty pieces, so an empty USERS3 still yields
                    // one element and is set to "" again. Example: "A!!P1##L1$$B!!P2##L2" splits
                    // into two records and becomes "A!!P1##L1".
                    string[] portInfosFromUsers3 = lastUsers3.Split(new string[] { "$$" }, StringSplitOptions.None);
                    // With two or more records, every record except the last is kept.
                    if (portInfosFromUsers3.Count() == 1)
                    {
                        Application.SetSystemVariable("USERS3", "");
                    }
                    else if (portInfosFromUsers3.Count() >= 2)
                    {
                        Application.SetSystemVariable("USERS3", string.Join("$$", portInfosFromUsers3.Take(portInfosFromUsers3.Count() - 1)));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода RemoveLastPortInfoOnError:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода RemoveLastPortInfoOnError: " + ex.Message + "\n");
                }
            }
            return res;
        }


        /// <summary>
        /// Expects three arguments: a text "handle##name" and two Point3d values. It returns the
        /// string that the line object builds for the segments between the two points, and an empty
        /// string on any mismatch or error.
        /// </summary>
        [LispFunction("GetLsSegmentsBetweenBlocks")]
        public string GetLsSegmentsBetweenBlocks(ResultBuffer args)
        {
            string res = string.Empty;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 3)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        var thirdArg = args.AsArray()[2];
                        if (firstArg.TypeCode == (int)LispDataType.Text && secondArg.TypeCode == (int)LispDataType.Point3d && thirdArg.TypeCode == (int)LispDataType.Point3d)
                        {
                            // The text is trimmed and split on "##". For example, "2F0##L1" gives
                            // handle "2F0" and name "L1". Anything that does not split into
                            // exactly two parts returns the empty result.
                            var lsExtInfo = args.AsArray()[0].Value.ToString().Trim().Split(new string[] { "##"}, StringSplitOptions.None);
                            if(lsExtInfo.Count() != 2)
                            {
                                return res;
                            }
                            string lsHandle = lsExtInfo[0];
                            string lsName = lsExtInfo[1];
                            var firstPoint = (Point3d)args.AsArray()[1].Value;
                            var secondPoint = (Point3d)args.AsArray()[2].Value;
                            // The active document's name is used twice: to derive the drawing id
                            // paired with both points, and as the drawing name passed to
                            // GetLsSegmBetwBlocks.
                            string dwgName = Application.DocumentManager.MdiActiveDocument.Name;
                            // The line is loaded by its name, not by the handle, and the handle is
                            // used only inside GetLsSegmBetwBlocks.
                            var ls = GenXmlHelper.Read(lsName, true, true);
                            string dwgId = DwgHelper.GetDwgId(dwgName);
                            res = ls.GetLsSegmBetwBlocks(lsHandle, new KeyValuePair<Point3d, string>(firstPoint, dwgId), new KeyValuePair<Point3d, string>(secondPoint, dwgId), dwgName);
                            // With automatic leader update enabled, the drawn line of every
                            // segment of this communication line, in every drawing, is queued in
                            // ChangedCabLines. Other code then refreshes the leaders.
                            if (UserOptions.IsAutoUpdateLead)
                            {
                                GenLsHelper.ChangedCabLines.AddRange(ls.Segments.Select(x => x.Line));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetLsSegmentsBetweenBlocks:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetLsSegmentsBetweenBlocks: " + ex.Message + "\n");
                }
            }
            return res;
        }

        /// <summary>
        /// Expects one text argument of the form "lineHandle##type##portHandle". It writes the
        /// main-equipment link through GenXmlHelper.SetHandleMainEquip using both the equipment and
        /// the line databases.
        /// </summary>
        [LispFunction("SetHandleMainEquip")]
        public void SetHandleMainEquip(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1 && args.AsArray()[0].TypeCode == (int)LispDataType.Text)
                    {
                        var lsExtInfo = args.AsArray()[0].Value.ToString().Trim().Split(new string[] { "##" }, StringSplitOptions.None);
                        // A string that does not split into exactly three parts returns silently,
                        // with no log and no message.
                        if (lsExtInfo.Count() != 3)
                        {
                            return;
                        }
                        string lsHandle = lsExtInfo[0];
                        string type = lsExtInfo[1];
                        string portHandle = lsExtInfo[2];
                        // Only the "address" type goes on to the database call, and every other
                        // type returns without any change.
                        if (type != "address")
                            return;

                        GenXmlHelper.SetHandleMainEquip(GlobalNames.EquipDbFilePath, GlobalNames.LsDbFilePath, portHandle, type, lsHandle);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода SetHandleMainEquip:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SetHandleMainEquip: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Applies pending port connections. The single argument has the form
        /// "equip!!port##line||port##line", with records for several devices joined by "$$", which
        /// is the same layout StartCabling builds in USERS3.
        /// </summary>
        [LispFunction("SetLsOnPort")]
        public void SetLsOnPort(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        // USERS3 is cleared before parsing, so the pending records are consumed
                        // even if parsing stops early or throws.
                        Application.SetSystemVariable("USERS3", "");
                        var portInfos = args.AsArray()[0].Value.ToString().Trim().Split(new string[] { "$$" }, StringSplitOptions.None);
                        foreach (var portInfo in portInfos)
                        {
                            // Each record must hold exactly one "!!" separator, between the
                            // equipment handle and its port list.
                            var portInfoSplitted = portInfo.Trim().Split(new string[] { "!!" }, StringSplitOptions.None);
                            if (portInfoSplitted.Count() != 2)
                            {
                                // This return leaves the whole method, so records after the
                                // malformed one are not applied.
                                return;
                            }
                            var equipHandle = portInfoSplitted[0];
                            var close = portInfoSplitted[1].Split(new string[] { "||" }, StringSplitOptions.None);
                            var ports = new Dictionary<string, string>();
                            foreach (var portEq in close)
                            {
                                var portEqSplitted = portEq.Split(new string[] { "##" }, StringSplitOptions.None);
                                // Pairs that do not split into exactly two parts are skipped. If a
                                // port name repeats, the first line given for it wins.
                                if (portEqSplitted.Count() == 2 && !ports.ContainsKey(portEqSplitted[0]))
                                {
                                    ports.Add(portEqSplitted[0], portEqSplitted[1]);
                                }
                                var dev = GenXmlHelper.GetItemByHandle(equipHandle, GlobalNames.EquipDbFilePath) as BaseEquipment;
                                dev?.SetLsOnPort(ports, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода SetLsOnPort:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SetLsOnPort: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Takes two text arguments in the order (line name, equipment handle). It returns 1 if any
        /// port of that equipment is connected to the named line, and 0 otherwise.
        /// </summary>
        [LispFunction("IsAnyPortBusy")]
        public int IsAnyPortBusy(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        if (secondArg.TypeCode == (int)LispDataType.Text && firstArg.TypeCode == (int)LispDataType.Text)
                        {
                            var equipHandle = secondArg.Value.ToString();
                            var lsName = firstArg.Value.ToString();
                            // An item that is missing or does not implement IPortConnectible gives
                            // null here, and the method then returns 0.
                            var dev = GenXmlHelper.GetItemByHandle(equipHandle, GlobalNames.EquipDbFilePath) as IPortConnectible;
                            if (dev != null)
                            {
                                // The match is exact and case-sensitive on ConnectedLsName.
                                if(dev.GetPorts().Any(x => x.ConnectedLsName == lsName))
                                {
                                    return 1;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода IsAnyPortBusy:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода IsAnyPortBusy: " + ex.Message + "\n");
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes two text arguments and forwards them to GenXmlHelper.IsPortByTypeLs in reverse
        /// order (second, first), with the equipment database path. A true result maps to 1, and
        /// false, bad arguments or an error map to 0.
        /// </summary>
        [LispFunction("IsPortByTypeLs")]
        public int IsPortByTypeLs(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        if (secondArg.TypeCode == (int)LispDataType.Text && firstArg.TypeCode == (int)LispDataType.Text)
                        {
                            if(GenXmlHelper.IsPortByTypeLs(secondArg.Value.ToString(), firstArg.Value.ToString(), GlobalNames.EquipDbFilePath))
                            {
                                return 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода IsPortByTypeLs:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода IsPortByTypeLs: " + ex.Message + "\n");
                }
            }
            return 0;
        }


        /// <summary>
        /// The LISP name is DeleteEmptyLs. It runs only when called with no arguments and has the
        /// helper remove empty communication lines from the line database.
        /// </summary>
        [LispFunction("DeleteEmptyLs")]
        public void DeleteEpmtyLs(ResultBuffer args)
        {
            if (args == null)
            {
                try
                {
                    GenXmlHelper.DeleteEmptyLs(GlobalNames.LsDbFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода DeleteEmptyLs:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода DeleteEmptyLs: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Takes one text argument, a line handle, and returns the insertion points of its
        /// equipment as a single LISP list of 3D points. A wrong argument shape returns an empty
        /// ResultBuffer.
        /// </summary>
        [LispFunction("GetLsEquipInsPoints")]
        public ResultBuffer GetLsEquipInsPoints(ResultBuffer args)
        {
            ResultBuffer resultBuffer = new ResultBuffer();
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var firstArg = args.AsArray()[0];
                        if (firstArg.TypeCode == (int)LispDataType.Text)
                        {
                            var lsHandle = firstArg.Value.ToString();
                            // The ListBegin and ListEnd markers wrap the points so LISP receives
                            // one list and not separate values. With no points, only the two
                            // markers are sent.
                            resultBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (var p in AcDbHelper.GetEquipInsertPoints(lsHandle))
                            {
                                resultBuffer.Add(new TypedValue((int)LispDataType.Point3d, p));
                            }
                            resultBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetLsEquipInsPoints:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetLsEquipInsPoints: " + ex.Message + "\n");
                }

            }
            return resultBuffer;
        }

        /// <summary>
        /// Unlike the other point getters it ignores its arguments completely, and it always tries
        /// to build the list of telephone insertion points.
        /// </summary>
        [LispFunction("GetTelepInsPoints")]
        public ResultBuffer GetTelepInsPoints(ResultBuffer args)
        {
            ResultBuffer resultBuffer = new ResultBuffer();
            try
            {
                resultBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                foreach (var p in AcDbHelper.GetTelepInsertPoints())
                {
                    resultBuffer.Add(new TypedValue((int)LispDataType.Point3d, p));
                }
                resultBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка метода GetTelepInsPoints:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetTelepInsPoints: " + ex.Message + "\n");
            }
            return resultBuffer;
        }

        /// <summary>
        /// Builds the same kind of point list as GetTelepInsPoints, but only when called with no
        /// arguments. Any argument gives an empty buffer.
        /// </summary>
        [LispFunction("GetBoxInsPoints")]
        public ResultBuffer GetBoxInsPoints(ResultBuffer args)
        {
            ResultBuffer resultBuffer = new ResultBuffer();
            if (args == null)
            {
                try
                {
                    resultBuffer.Add(new TypedValue((int)LispDataType.ListBegin));
                    foreach (var p in AcDbHelper.GetBoxInsertPoints())
                    {
                        resultBuffer.Add(new TypedValue((int)LispDataType.Point3d, p));
                    }
                    resultBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetBoxInsPoints:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetBoxInsPoints: " + ex.Message + "\n");
                }
            }
            return resultBuffer;
        }

        /// <summary>
        /// Takes two "##"-separated texts describing two picked lines, where field 3 holds a line
        /// name or "0". The one with a name is taken as the cable. Type and handle come from the
        /// other text, the record is updated, and the cable's line name is returned.
        /// </summary>
        [LispFunction("GetJoinCableInfo")]
        public string GetJoinCableInfo(ResultBuffer args)
        {
            string res = "0";
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        if (firstArg.TypeCode == (int)LispDataType.Text && secondArg.TypeCode == (int)LispDataType.Text)
                        {
                            // Each text needs at least four fields. A shorter one throws on index
                            // 3, is caught and logged, and "0" is returned.
                            string[] equipLsSelectInfo = firstArg.Value.ToString().Trim().Split(new string[] { "##" }, StringSplitOptions.None);
                            string[] onCabSelectInfo = secondArg.Value.ToString().Trim().Split(new string[] { "##" }, StringSplitOptions.None);
                            // If neither pick carries a line name, nothing is written and "0" is
                            // returned.
                            if (equipLsSelectInfo[3] == "0" && onCabSelectInfo[3] == "0")
                            {
                                return res;
                            }
                            // When both carry names, the first text is the cable. Example: first
                            // "x##address##1F##0", second "y##address##2C##L3" gives type
                            // "address", handle "1F", and the result "L3".
                            string[] selectCabLineInfo = equipLsSelectInfo[3] != "0" ? equipLsSelectInfo : onCabSelectInfo;
                            string[] selectEqLineInfo = (equipLsSelectInfo[3] != "0" ? onCabSelectInfo : equipLsSelectInfo);
                            string lsType = selectEqLineInfo[1];
                            string lsHandle = selectEqLineInfo[2];
                            string lsName = selectCabLineInfo[3];
                            res = lsName;
                            GenXmlHelper.SetLsInfoByLsName(GlobalNames.LsDbFilePath, lsType, lsHandle, lsName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetJoinCableInfo:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetJoinCableInfo: " + ex.Message + "\n");
                }

            }
            return res;
        }

        /// <summary>
        /// Takes three arguments: line name, line type and handle. Only the first two are
        /// type-checked, and the third is turned into text with ToString before the database
        /// update.
        /// </summary>
        [LispFunction("SetCableInfoByLsName")]
        public void SetCableInfoByLsName(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 3)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        var thirdArg = args.AsArray()[2];
                        if (firstArg.TypeCode == (int)LispDataType.Text && secondArg.TypeCode == (int)LispDataType.Text)
                        {

                            string lsName = firstArg.Value.ToString();
                            string lsType = secondArg.Value.ToString();
                            string handle = thirdArg.Value.ToString();
                            GenXmlHelper.SetLsInfoByLsName(GlobalNames.LsDbFilePath, lsName, lsType, handle);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода SetCableInfoByLsName:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SetCableInfoByLsName: " + ex.Message + "\n");
                }

            }
        }

        /// <summary>
        /// Joins two communication lines read from the two text arguments. The two Point3d
        /// arguments mark where they meet. Identical texts or a line that cannot be read make it do
        /// nothing.
        /// </summary>
        [LispFunction("JoinLsByNames")]
        public void JoinLsByNames(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() ==4)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        var thirdArg = args.AsArray()[2];
                        var fourthArg = args.AsArray()[3];
                        if (firstArg.TypeCode == (int)LispDataType.Text && secondArg.TypeCode == (int)LispDataType.Text && thirdArg.TypeCode == (int)LispDataType.Point3d && fourthArg.TypeCode == (int)LispDataType.Point3d)
                        {
                            string lsHandle1 = firstArg.Value.ToString();
                            string lsHandle2 = secondArg.Value.ToString();

                            // Passing the same value twice is ignored, so a line is never joined
                            // to itself here.
                            if (lsHandle1 != lsHandle2)
                            {
                                var ls1 = GenXmlHelper.Read(lsHandle1, true, true);
                                var ls2 = GenXmlHelper.Read(lsHandle2, true, true);
                                if (ls1 != null && ls2 != null)
                                {
                                    Point3d p1 = (Point3d)thirdArg.Value;
                                    Point3d p2 = (Point3d)fourthArg.Value;
                                    // A Line built from the two picked points is passed to Join as
                                    // the connection between them, together with the id GetDwgId
                                    // returns for an empty name.
                                    Line lineBetwLs = new Line(p1, p2);
                                    string curDwg = DwgHelper.GetDwgId("");
                                    ls1.Join(ls2, lineBetwLs, curDwg);
                                    if (UserOptions.IsAutoUpdateLead)
                                    {
                                        // With automatic leader update enabled, the leaders
                                        // refreshed are those of ls2's segments when the user
                                        // names differ, and of ls1's when they match. In both
                                        // cases only segments whose DwgId equals the current id
                                        // are used.
                                        var lsSegs = (ls1.UserName != ls2.UserName ? ls2 : ls1).Segments.Where(x => x.DwgId == DwgHelper.GetDwgId("")).ToList();
                                        if (lsSegs.Count > 0)
                                        {
                                            AcDbHelper.UpdateOrDeleteMLeaders(lsSegs.Select(x => x.Line));
                                        }
                                    }
                                    // When ls2 is an Als and its segments span more than one
                                    // drawing id, those drawings are subscribed for regeneration.
                                    var lsDwgs = ls2.Segments.Select(x => x.DwgId).Distinct().ToList();
                                    if (lsDwgs.Count() > 1 && ls2 is Als)
                                    {
                                        AcDbHelper.SubscribeToRegenDwgs(lsDwgs);
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода JoinLsByNames:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода JoinLsByNames: " + ex.Message + "\n");
                }

            }
        }

        /// <summary>
        /// Takes four text arguments: source handle, user name, line name and new port handle. It
        /// records in the line database that the cable named by the third argument is split into
        /// the source and new handles.
        /// </summary>
        [LispFunction("SplitCable")]
        public void SplitCable(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 4)
                    {
                        var firstArg = args.AsArray()[0];
                        var secondArg = args.AsArray()[1];
                        var thirdArg = args.AsArray()[2];
                        var fourthArg = args.AsArray()[3];
                        if (firstArg.TypeCode == (int)LispDataType.Text && secondArg.TypeCode == (int)LispDataType.Text
                            && thirdArg.TypeCode == (int)LispDataType.Text && fourthArg.TypeCode == (int)LispDataType.Text)
                        {

                            string sourceHandle = firstArg.Value.ToString();
                            string userName = secondArg.Value.ToString();
                            string name = thirdArg.Value.ToString();
                            string newPortHandle = fourthArg.Value.ToString();

                            // The handle list passed to the helper always holds the source handle
                            // first and the new handle second. The same pair is stored in the undo
                            // record below.
                            GenXmlHelper.SplitCable(GlobalNames.LsDbFilePath, name, sourceHandle, new List<string> { sourceHandle, newPortHandle });
                            var dwgId = DwgHelper.GetDwgId("");
                            // The split is recorded for undo only if this drawing already has an
                            // entry. Dictionary.Add throws if sourceHandle is already recorded for
                            // this drawing. The split is already saved by then, and only the log
                            // shows the error.
                            if (UndoHelper.ReplaceCabDict.ContainsKey(dwgId))
                            {
                                UndoHelper.ReplaceCabDict[dwgId].Add(sourceHandle, new List<string> { sourceHandle, newPortHandle });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода SplitCable:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SplitCable: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Takes one text argument, a line name, and returns its "userLsName" attribute from the
        /// line database. Bad arguments or an error return an empty string.
        /// </summary>
        [LispFunction("GetUserLsName")]
        public string GetUserLsName(ResultBuffer args)
        {
            string res = "";
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var firstArg = args.AsArray()[0];
                        if (firstArg.TypeCode == (int)LispDataType.Text)
                        {
                            string lsName = firstArg.Value.ToString();
                            res = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>("lsName", lsName), "userLsName", "CommunicLines", "CommunicLine");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetUserLsName:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetUserLsName: " + ex.Message + "\n");
                }

            }
            return res;
        }

        /// <summary>
        /// Adds segments to the line database from one text argument. Segments are separated by
        /// "||", each has the form "type##port##userName[##loc[##id]]" with an optional "$$1" flag.
        /// Example: "address##P1##L1##2AF##7$$1" adds a segment on port P1 with id "7", flagged as
        /// a preferred user name.
        /// </summary>
        [LispFunction("FillLs")]
        public void FillLs(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    // With exactly one argument, the enumerator loop below visits a single value,
                    // and that value is ignored unless it is text.
                    if (args.AsArray().Count() == 1)
                    {
                        ResultBufferEnumerator enumerator = args.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            TypedValue current = enumerator.Current;
                            if (current.TypeCode == (int)LispDataType.Text)
                            {
                                string lsAll = current.Value.ToString();
                                foreach (var lsSegm in lsAll.Trim().Split(new string[] { "||" }, StringSplitOptions.None))
                                {
                                    var cableInfo = lsSegm.Trim().Split(new string[] { "$$" }, StringSplitOptions.None);
                                    var supportInfo = cableInfo[0].Trim().Split(new string[] { "##" }, StringSplitOptions.None);
                                    string lsType = "";
                                    string portId = "";
                                    string userLsName = "";
                                    string locInfo = "";
                                    string id = "0";
                                    // Only three, four or five fields are accepted. Any other
                                    // count leaves type and port empty, so the segment is skipped
                                    // by the check further down, while the id defaults to "0".
                                    if (supportInfo.Count() == 3)
                                    {
                                        lsType = supportInfo[0];
                                        portId = supportInfo[1];
                                        userLsName = supportInfo[2];
                                    }
                                    else if (supportInfo.Count() == 4)
                                    {
                                        lsType = supportInfo[0];
                                        portId = supportInfo[1];
                                        userLsName = supportInfo[2];
                                        locInfo = supportInfo[3];
                                    }
                                    else if (supportInfo.Count() == 5)
                                    {
                                        lsType = supportInfo[0];
                                        portId = supportInfo[1];
                                        userLsName = supportInfo[2];
                                        locInfo = supportInfo[3];
                                        id = supportInfo[4];
                                    }
                                    if(locInfo != string.Empty && UserOptions.IsAutoUpdateLead)
                                    {
                                        // A throwaway LsSegment is built only to obtain the drawn
                                        // line for locInfo, which is queued for leader refresh.
                                        // Its other fields are left empty.
                                        LsSegment tmpSegm = new LsSegment("","","", locInfo, "0","","",DwgHelper.GetDwgId(""));
                                        GenLsHelper.ChangedCabLines.Add(tmpSegm.Line);
                                    }
                                    // Segments without a type or a port are not added to the
                                    // database.
                                    if (lsType != "" && portId != "")
                                    {
                                        var userAttrs = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("userLsName", userLsName), new KeyValuePair<string, string>("type", lsType) };
                                        // Only a second "$$" part equal to "1" sets
                                        // isPriorUserLsName, and any other value leaves the
                                        // attribute out.
                                        if (cableInfo.Length == 2 && cableInfo[1] == "1")
                                        {
                                            userAttrs.Add(new KeyValuePair<string, string>("isPriorUserLsName", "true"));
                                        }
                                        // Each new segment starts with length "0" and is tied to
                                        // the current drawing. locInfo is the cable's handle, and
                                        // the location attribute starts empty, for the typical-floor
                                        // copy (FloorCopyObjects) to fill.
                                        GenXmlHelper.AddSegment(portId, userAttrs, locInfo, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("id", id), new KeyValuePair<string, string>("length", "0"), new KeyValuePair<string, string>("dwgId", DwgHelper.GetDwgId("")), new KeyValuePair<string, string>("location", "") });
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода FillLs:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода FillLs: " + ex.Message + "\n");
                }

            }
        }

        /// <summary>
        /// Chooses what the cabling routine does next from the number of arguments: none, one, two
        /// or three. It returns segment strings joined by "||" or the word "exit". A cancelled
        /// dialog, failed validation or an error also returns "exit".
        /// </summary>
        [LispFunction("StartCabling")]
        public string StartCabling(ResultBuffer args)
        {
            string res = "exit";
            try
            {
                // Backup creation is switched on at every call, before the arguments are examined.
                BackupHelper.IsBackupCreationEnabled = true;
                if (args == null)
                {
                    StartCablingShortForm startCablingShortForm = new StartCablingShortForm();
                    startCablingShortForm.ShowDialog();
                    // With no arguments the user picks cables in a short form. Each chosen segment
                    // is returned as "segment##1" or "segment##0" depending on IsChangeUserLsName,
                    // and closing without a choice returns "exit".
                    res = startCablingShortForm.SelectedCables != null ? string.Join("||", startCablingShortForm.SelectedCables.Select(x => x.ToString() + "##" + (x.IsChangeUserLsName ? 1 : 0)).ToArray()) : "exit";
                }
                else if (args.AsArray().Count() == 1)
                {
                    var firstArg = args.AsArray()[0];
                    if (firstArg.TypeCode == (int)LispDataType.Text && firstArg.Value.ToString() != "")
                    {
                        // One text argument holds segment strings joined by "||". An empty string
                        // leaves the result as "exit".
                        List<LsSegment> existedLineInfos = firstArg.Value.ToString().Trim().Split(new string[] { "||" }, StringSplitOptions.None).Select(cablesInfo => new LsSegment(cablesInfo)).ToList();
                        List<LsSegment> lsDistinct = new List<LsSegment>();
                        // Removes duplicates by the pair of line type and line name, keeping the
                        // first occurrence. Segments of one line drawn in several places are then
                        // offered only once.
                        foreach (var ls in existedLineInfos)
                        {
                            bool isExisted = false;
                            foreach (var item in lsDistinct)
                            {
                                if (item.LsType == ls.LsType && item.LsName == ls.LsName)
                                {
                                    isExisted = true;
                                    break;
                                }
                            }
                            if (!isExisted)
                            {
                                lsDistinct.Add(ls);
                            }
                        }
                        existedLineInfos = lsDistinct;
                        // A single distinct line is returned directly, and the group window
                        // appears only when there is a choice to make.
                        if (existedLineInfos.Count == 1)
                        {
                            res = existedLineInfos[0].ToString();
                        }
                        else
                        {
                            res = ShowGroupCabView(existedLineInfos, res);
                        }
                    }
                }
                else if (args.AsArray().Count() == 2)
                {
                    var firstArg = args.AsArray()[0];
                    var secondArg = args.AsArray()[1];
                    // An empty second argument returns "exit" before any type check is made.
                    if (args.AsArray()[1].Value.ToString() == "")
                    {
                        return "exit";
                    }
                    if (secondArg.TypeCode == (int)LispDataType.Text && (firstArg.TypeCode == (int)LispDataType.Int16 || firstArg.TypeCode == (int)LispDataType.Int32))
                    {
                        List<LsSegment> existedLineInfos = secondArg.Value.ToString().Trim().Split(new string[] { "||" }, StringSplitOptions.None).Select(cablesInfo => new LsSegment(cablesInfo)).ToList();
                        // The integer code is compared as text against the SelectedVariant values,
                        // so a code matching neither leaves the result as "exit".
                        var supportCode = firstArg.Value.ToString();
                        if (supportCode == SelectedVariant.ConnectCableTo)
                        {
                            ConnectCablesForm connectForm = new ConnectCablesForm(existedLineInfos);
                            connectForm.ShowDialog();
                            res = connectForm.SelectedCablesInfo;
                        }
                        else if (supportCode == SelectedVariant.RouteCablesFrom)
                        {
                            res = ShowGroupCabView(existedLineInfos, res);
                        }
                    }
                }
                else if (args.AsArray().Count() == 3)
                {
                    var firstArg = args.AsArray()[0];
                    var secondArg = args.AsArray()[1];
                    var thirdArg = args.AsArray()[2];
                    if (thirdArg.TypeCode == (int)LispDataType.Text && secondArg.TypeCode == (int)LispDataType.Text)
                    {
                        if (firstArg.TypeCode == (int)LispDataType.Int16 || firstArg.TypeCode == (int)LispDataType.Int32)
                        {
                            string supportCode = firstArg.Value.ToString();
                            string equipHandle = secondArg.Value.ToString();
                            List<LsSegment> existedLineInfos = new List<LsSegment>();

                            // The third argument may be empty, meaning the equipment has no lines
                            // yet. Otherwise it is split and made unique exactly as in the
                            // one-argument case.
                            if (thirdArg.Value.ToString() != "")
                            {
                                existedLineInfos = thirdArg.Value.ToString().Trim().Split(new string[] { "||" }, StringSplitOptions.None).Select(cablesInfo => new LsSegment(cablesInfo)).ToList();
                                List<LsSegment> lsDistinct = new List<LsSegment>();
                                foreach (var ls in existedLineInfos)
                                {
                                    bool isExisted = false;
                                    foreach (var item in lsDistinct)
                                    {
                                        if (item.LsType == ls.LsType && item.LsName == ls.LsName)
                                        {
                                            isExisted = true;
                                            break;
                                        }
                                    }
                                    if (!isExisted)
                                    {
                                        lsDistinct.Add(ls);
                                    }
                                }
                                existedLineInfos = lsDistinct;
                            }
                            // The equipment is read with the extra flag set. Missing equipment,
                            // equipment without port support, or equipment with no ports each show
                            // a message box and return "exit".
                            var equip = GenXmlHelper.GetItemByHandle(equipHandle, GlobalNames.EquipDbFilePath, true) as BaseEquipment;
                            if(equip == null)
                            {
                                MessageBox.Show("Устройство было удалено из БД, удалите его с чертежа");
                                return "exit";
                            }
                            var equipCon = equip as IPortConnectible;
                            if (equipCon == null)
                            {
                                MessageBox.Show("Устройство не поддерживает подключение линии связи");
                                return "exit";
                            }
                            var allPorts = equipCon.GetPorts(true);
                            if (!allPorts.Any())
                            {
                                MessageBox.Show("Устройство не поддерживает подключение линии связи");
                                return "exit";
                            }
                            // The control-panel number read for this equipment is passed on to
                            // every line-name generator and form below.
                            string ppkNum = GenXmlHelper.GetPpkNum(equipHandle, GlobalNames.EquipDbFilePath);
                            if (supportCode == SelectedVariant.ConnectCableTo)
                            {
                                // USERS1 must hold exactly one segment string, with no "||"
                                // separator. An empty value or several clicked lines return
                                // "exit".
                                var lastClickedLines = Application.GetSystemVariable("USERS1");
                                string[] lastClickedLinesSplitted = lastClickedLines.ToString().Split(new string[] { "||" }, StringSplitOptions.None);
                                if (lastClickedLinesSplitted.Count() != 1 || (string)lastClickedLines == "")
                                {
                                    return "exit";
                                }
                                LsSegment curLsSegment = new LsSegment(lastClickedLinesSplitted.First());
                                // Names of existing lines on this equipment whose type differs
                                // from the clicked line. Ports already connected to one of those
                                // are excluded from the choice.
                                var otherTypeLimitLsNames = existedLineInfos.Where(x => x.LsType != curLsSegment.LsType).Select(x => x.LsName);
                                // Candidate ports must support the clicked line's type. For
                                // example, with ports P1 (address, free) and P2 (address, holding
                                // an interface line), only P1 remains.
                                var otherTypeLimitports = allPorts.Where(x => x.SupportedLsTypes.Contains(curLsSegment.LsType) && !otherTypeLimitLsNames.Contains(x.ConnectedLsName)).ToList();
                                if (otherTypeLimitports.Count == 0)
                                {
                                    MessageBox.Show("Подходящий порт устройства занят линией связи другого типа.", "Ошибка подключения", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return "exit";
                                }
                                // The existing lines on this equipment that have the same type as
                                // the clicked one. They are reused, or they are passed as taken
                                // names when a new name is generated.
                                List<LsSegment> limitLsSegments = existedLineInfos.Where(x => x.LsType == curLsSegment.LsType).ToList();
                                bool isPortLineExisted = false;
                                // For address lines with GlobalNames.IsRsr3 set, a port already
                                // connected to the clicked line returns that line unchanged and
                                // adds no USERS3 record.
                                if (GlobalNames.IsRsr3 && curLsSegment.LsType == "address")
                                {
                                    foreach (var port in otherTypeLimitports)
                                    {
                                        if (port.ConnectedLsName == curLsSegment.LsName)
                                        {
                                            res = curLsSegment.ToString();
                                            isPortLineExisted = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isPortLineExisted)
                                {
                                    // With exactly one candidate port, no dialog is shown. A new
                                    // line is created if none of this type exists, and otherwise
                                    // the first existing one is reused.
                                    if (otherTypeLimitports.Count == 1)
                                    {
                                        if (limitLsSegments.Count == 0)
                                        {
                                            // The name prefix is element 1 of the array read from
                                            // the communication-line settings section for this
                                            // line type.
                                            string prefix = XmlConfigWorker.ReadArray(curLsSegment.LsType, SettingsNames.SectionCommLines)[1];
                                            var namedEquip = equipCon as BaseNamedEquipment;
                                            string lsName = GenLsHelper.GetFreeLsNameEquip(prefix, curLsSegment.LsType, ppkNum, "", false, limitLsSegments.Select(x => x.LsName).ToList(), namedEquip);
                                            // A null name means no free name could be produced.
                                            // The method returns the current result, which is
                                            // still "exit" at this point.
                                            if (lsName == null)
                                            {
                                                return res;
                                            }
                                            // The user-visible name is generated second, from the
                                            // internal name just chosen and the user names already
                                            // taken.
                                            string cabUserName = GenLsHelper.GetFreeLsNameEquip(prefix, curLsSegment.LsType, ppkNum, lsName, true, limitLsSegments.Select(x => x.UserLsName).ToList());
                                            if (cabUserName == null)
                                            {
                                                return res;
                                            }
                                            LsSegment newSegm = new LsSegment(lsName, cabUserName, curLsSegment.LsType, "", "0", "", "", "");
                                            res = newSegm.ToString();
                                            var lastPortInfos = Application.GetSystemVariable("USERS3");
                                            // Appends "equip!!port##line" to USERS3, adding a "$$"
                                            // separator only when USERS3 already holds something.
                                            // This lets RemoveLastPortInfoOnError drop exactly
                                            // this record later.
                                            Application.SetSystemVariable("USERS3", lastPortInfos + ($"{ ((string)lastPortInfos == "" ? "" : "$$")}" + equipHandle + "!!" + otherTypeLimitports.First().Name + "##" + newSegm.LsName));
                                        }
                                        else
                                        {
                                            res = limitLsSegments[0].ToString();
                                            var lastPortInfos = Application.GetSystemVariable("USERS3");
                                            Application.SetSystemVariable("USERS3", lastPortInfos + ($"{ ((string)lastPortInfos == "" ? "" : "$$")}" + equipHandle + "!!" + otherTypeLimitports.First().Name + "##" + limitLsSegments[0].LsName));
                                        }
                                    }
                                    else
                                    {
                                        // With several candidate ports, the new line goes onto the
                                        // first free port automatically only when the user option
                                        // allows it. Otherwise ConnectEqForm lets the user choose.
                                        var firstFree = otherTypeLimitports.FirstOrDefault(x => x.IsFree);
                                        if (firstFree != null && UserOptions.IsConnectoOnFirstFreePort)
                                        {
                                            string prefix = XmlConfigWorker.ReadArray(curLsSegment.LsType, SettingsNames.SectionCommLines)[1];
                                            // Unlike the single-port branch, no BaseNamedEquipment
                                            // is passed to the name generator here.
                                            string lsName = GenLsHelper.GetFreeLsNameEquip(prefix, curLsSegment.LsType, ppkNum, "", false, limitLsSegments.Select(x => x.LsName).ToList());
                                            if (lsName == null)
                                            {
                                                return res;
                                            }
                                            string cabUserName = GenLsHelper.GetFreeLsNameEquip(prefix, curLsSegment.LsType, ppkNum, lsName, true, limitLsSegments.Select(x => x.UserLsName).ToList());
                                            if (cabUserName == null)
                                            {
                                                return res;
                                            }
                                            LsSegment newSegm = new LsSegment(lsName, cabUserName, curLsSegment.LsType, "", "0", "", "", "");
                                            res = newSegm.ToString();
                                            var lastPortInfos = Application.GetSystemVariable("USERS3");
                                            Application.SetSystemVariable("USERS3", lastPortInfos + ($"{ ((string)lastPortInfos == "" ? "" : "$$")}" + equipHandle + "!!" + firstFree.Name + "##" + newSegm.LsName));
                                        }
                                        else
                                        {
                                            ConnectEqForm connectEqForm = new ConnectEqForm(limitLsSegments, otherTypeLimitports, ppkNum, equip, curLsSegment);
                                            connectEqForm.ShowDialog();
                                            // The form's SelectedCablesInfo becomes the result as
                                            // it stands, and this branch writes nothing to USERS3.
                                            res = connectEqForm.SelectedCablesInfo;
                                        }
                                    }
                                }
                            }
                            else if (supportCode == SelectedVariant.RouteCablesFrom)
                            {
                                // Routing starts by discarding any pending port records.
                                // SetNewPortConnectionInfo later writes the records for this
                                // equipment only.
                                Application.SetSystemVariable("USERS3", "");
                                List<LsSegment> userSelectedSegments = new List<LsSegment>();
                                if (allPorts.Count == 1)
                                {
                                    var onlyPort = allPorts.First();
                                    if (existedLineInfos.Count == 0)
                                    {
                                        bool isOnlyPortSegmentCreated = false;
                                        // Automatic creation is possible only for these six line
                                        // types. Any other type supported by the single port leads
                                        // to the dialog.
                                        if (onlyPort.SupportedLsTypes.Contains("address") ||
                                            onlyPort.SupportedLsTypes.Contains("interface_485") ||
                                            onlyPort.SupportedLsTypes.Contains("interface_eth") ||
                                            onlyPort.SupportedLsTypes.Contains("interface_wiegand") ||
                                            onlyPort.SupportedLsTypes.Contains("interface_usb") ||
                                            onlyPort.SupportedLsTypes.Contains("interface_modbus"))
                                        {
                                            // A port that accepts several types needs a choice, so
                                            // only a port with exactly one supported type gets a
                                            // line created without asking.
                                            if (onlyPort.SupportedLsTypes.Count == 1)
                                            {
                                                string lsType = onlyPort.SupportedLsTypes.First();
                                                string prefix = XmlConfigWorker.ReadArray(lsType, SettingsNames.SectionCommLines)[1];
                                                string lsName = GenLsHelper.GetFreeLsNameEquip(prefix, lsType, ppkNum, "", false, existedLineInfos.Select(x => x.LsName).ToList());
                                                if (lsName == null)
                                                {
                                                    return res;
                                                }
                                                string cabUserName = GenLsHelper.GetFreeLsNameEquip(prefix, lsType, ppkNum, lsName, true, existedLineInfos.Select(x => x.UserLsName).ToList());
                                                if (cabUserName == null)
                                                {
                                                    return res;
                                                }
                                                LsSegment newSegm = new LsSegment(lsName, cabUserName, lsType, "", "0", "", "", "");
                                                // The port name is stored on the segment so
                                                // SetNewPortConnectionInfo can record which port the
                                                // new line uses.
                                                newSegm.PortName = onlyPort.Name;
                                                userSelectedSegments.Add(newSegm);
                                                res = newSegm.ToString();
                                                isOnlyPortSegmentCreated = true;
                                            }
                                        }
                                        // This covers a single port without a listed type, or with
                                        // more than one supported type. The user then picks in the
                                        // full cabling form, and a cancelled form returns "exit".
                                        if (!isOnlyPortSegmentCreated)
                                        {
                                            StartCablingEqForm startCablingForm = new StartCablingEqForm(existedLineInfos, ppkNum, equipCon, allPorts);
                                            startCablingForm.ShowDialog();
                                            userSelectedSegments = startCablingForm.SelectedSegments;
                                            res = userSelectedSegments != null ? string.Join("||", userSelectedSegments.Select(x => x.ToString() + "##" + (x.IsChangeUserLsName ? 1 : 0)).ToArray()) : "exit";
                                        }
                                    }
                                    else
                                    {
                                        // A single port that already has a line returns the first
                                        // existing line. The selection list stays empty, so no
                                        // USERS3 record is written.
                                        res = existedLineInfos[0].ToString();
                                    }
                                }
                                else
                                {
                                    StartCablingEqForm startCablingForm = new StartCablingEqForm(existedLineInfos, ppkNum, equipCon, allPorts);
                                    startCablingForm.ShowDialog();
                                    userSelectedSegments = startCablingForm.SelectedSegments;
                                    res = userSelectedSegments != null ? string.Join("||", userSelectedSegments.Select(x => x.ToString() + "##" + (x.IsChangeUserLsName ? 1 : 0)).ToArray()) : "exit";
                                }
                                // For Krk, address lines and for Msr, interface_485 lines are
                                // dropped from the exclusion list. Selected lines of those types
                                // are then recorded in USERS3 even if they were already present.
                                if (equipCon is Krk)
                                {
                                    existedLineInfos.RemoveAll(x => x.LsType == "address");
                                }
                                else if (equipCon is Msr)
                                {
                                    existedLineInfos.RemoveAll(x => x.LsType == "interface_485");
                                }
                                // Writes the USERS3 records for the lines the user chose that are
                                // not already on the equipment.
                                SetNewPortConnectionInfo(userSelectedSegments, existedLineInfos, equipHandle);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка метода StartCabling:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода StartCabling: " + ex.Message + "\n");
            }

            return res;
        }

        /// <summary>
        /// The group window has a method of its own, so the WPF types load only when it is shown and
        /// the other modes of StartCabling run where WPF is absent. Without a view model res is
        /// returned as it came.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ShowGroupCabView(List<LsSegment> existedLineInfos, string res)
        {
            StartCablingGroupCabView startCablingGroupCabView = new StartCablingGroupCabView();
            // The view is expected to create its own view model as DataContext. If it is of
            // another type, the window is never shown.
            StartCablingGroupCabViewModel windowVm = startCablingGroupCabView.DataContext as StartCablingGroupCabViewModel;
            if (windowVm != null)
            {
                windowVm.Initialize(existedLineInfos);
                // The window is shown modally over the AutoCAD main window, and its result is read
                // only after it closes.
                Application.ShowModalWindow(Application.MainWindow.Handle, startCablingGroupCabView, false);
                res = windowVm.Result;
            }
            return res;
        }

        /// <summary>
        /// Builds one record of the form "equip!!port##line||port##line" from the selected segments
        /// whose line name is not in limitLsSegms, then stores it in USERS3. Example: equipment
        /// "3B", selections (P1,L1) and (P2,L2), with L1 already present, gives "3B!!P2##L2".
        /// </summary>
        public void SetNewPortConnectionInfo(List<LsSegment> userSelectedSegments, List<LsSegment> limitLsSegms, string equipHandle)
        {
            // A null selection, such as a cancelled form, writes nothing, so USERS3 keeps whatever
            // the caller left there.
            if (userSelectedSegments != null)
            {
                // Without an equipment handle a record cannot be addressed, so nothing is written.
                if (equipHandle == "")
                {
                    return;
                }
                string sendedString = "";
                // The list of names is evaluated lazily and checked for each selected segment.
                // Comparison is by line name only, regardless of type.
                var limitLsNames = limitLsSegms.Select(x => x.LsName);
                foreach (var ls in userSelectedSegments.Where(x => !limitLsNames.Contains(x.LsName)))
                {
                    if (sendedString == "")
                    {
                        sendedString = equipHandle + "!!";
                    }
                    sendedString = sendedString + ls.PortName + "##" + ls.LsName + "||";
                }
                if (sendedString != "")
                {
                    // USERS3 is replaced, not appended, and only when at least one segment
                    // qualified. TrimEnd removes the separator that follows the last pair.
                    Application.SetSystemVariable("USERS3", sendedString.TrimEnd(new char[] { '|' }));
                }

            }
        }
    }
}
