/*
 * Exposes drawing settings, XML configuration values and communication-line data to AutoLISP by
 * registering methods of MyCommands as LISP functions. Each function checks the shape and types of
 * its LISP arguments and calls a DwgHelper, GenXmlHelper, XmlConfigWorker or GenLsHelper lookup.
 * It turns the answer into a LISP value: a list, a string, or 1/0 standing in for true/false. Bad
 * input yields nil, an empty string or 0, and any exception is logged and printed to the active
 * document's command line instead of reaching LISP. Lists inside strings use "||" between items
 * and "##" inside an item. GetCurrentLsLength also writes to the shared GenLsHelper.LsLengths
 * cache, so its results depend on earlier calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.DWG;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items;
using Exception = System.Exception;

namespace BRATENIX
{
    public partial class MyCommands
    {
        /// <summary>
        /// Takes one text argument and answers with a two-element LISP list of ratio values read
        /// from the drawing's stored data. "scale1" gives the drawing ratio pair and "scale2" the
        /// print ratio pair, for example (1.0 100.0). Any other key, a wrong argument count, a
        /// non-text argument or a stored value that does not parse leaves the buffer empty, which
        /// LISP sees as nil.
        /// </summary>
        [LispFunction("Scale")]
        public ResultBuffer Scale(ResultBuffer args)
        {
            var res = new ResultBuffer();
            if (args != null)
            {
                try
                {
                    // AsArray is called again for each check, so the count and type tests run
                    // against fresh arrays of the same arguments.
                    if (args.AsArray().Count() == 1 &&
                        args.AsArray()[0].TypeCode == (int)LispDataType.Text)
                    {
                        var str = args.AsArray()[0].Value.ToString();
                        // Both values must parse before anything is added. If only one of them
                        // parses, the result stays empty rather than becoming a half-filled list.
                        if (str == "scale1" &&
                            double.TryParse(DwgHelper.GetDwgDataByKey("DrawingRatioFrom"), NumberStyles.Any,
                                CultureInfo.InvariantCulture, out var drawingRatioFrom) &&
                            double.TryParse(DwgHelper.GetDwgDataByKey("DrawingRatioTo"), NumberStyles.Any,
                                CultureInfo.InvariantCulture, out var drawingRatioTo))
                        {
                            // The ListBegin and ListEnd markers wrap the two doubles so LISP
                            // receives a single list value instead of two separate return values.
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            res.Add(new TypedValue((int)LispDataType.Double, drawingRatioFrom));
                            res.Add(new TypedValue((int)LispDataType.Double, drawingRatioTo));
                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else if (str == "scale2" &&
                                 double.TryParse(DwgHelper.GetDwgDataByKey("PrintRatioFrom"), NumberStyles.Any,
                                     CultureInfo.InvariantCulture, out var printRatioFrom) &&
                                 double.TryParse(DwgHelper.GetDwgDataByKey("PrintRatioTo"), NumberStyles.Any,
                                     CultureInfo.InvariantCulture, out var printRatioTo))
                        {
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            res.Add(new TypedValue((int)LispDataType.Double, printRatioFrom));
                            res.Add(new TypedValue((int)LispDataType.Double, printRatioTo));
                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The caught exception is logged together with the arguments, so a failing
                    // call can be traced back to the input that caused it.
                    Logger.Error(ex, "Ошибка метода Scale:", args.ToStringExtended());
                    // After reporting, the method falls through and returns whatever was added
                    // before the failure. Because both Add calls come after parsing, this is
                    // normally the empty buffer.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода Scale: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Answers 1 when the active document is open read-only and 0 otherwise. The check runs
        /// only when the function is called with no arguments; passing any argument returns 0
        /// without looking at the document.
        /// </summary>
        [LispFunction("IsCurDocReadOnly")]
        public int IsCurDocReadOnly(ResultBuffer args)
        {
            var res = 0;
            if (args == null)
            {
                try
                {
                    res = Application.DocumentManager.MdiActiveDocument.IsReadOnly ? 1 : 0;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода IsCurDocReadOnly:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода IsCurDocReadOnly: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Scans the arguments for the first text value, treats it as a cable handle and returns
        /// that cable's "lsName" attribute from the line database file. Non-text arguments before
        /// it are skipped, and everything after it is ignored. With no text argument, or after an
        /// exception, it returns an empty string.
        /// </summary>
        [LispFunction("GetLsNameByCableHandle")]
        public string GetLsNameByCableHandle(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    var en = args.GetEnumerator();
                    while (en.MoveNext())
                    {
                        if (en.Current.TypeCode == (int)LispDataType.Text)
                        {
                            var str = en.Current.Value.ToString();
                            return GenXmlHelper.GetAttrValueByCableHandle(GlobalNames.LsDbFilePath, str, "lsName");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetLsNameByCableHandle:",
                        args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetLsNameByCableHandle: {ex.Message}\n");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Answers 1 or 0 from DwgHelper.IsDwgInProject for the current drawing. As with
        /// IsCurDocReadOnly, the check runs only when no arguments are passed.
        /// </summary>
        [LispFunction("IsCurrentDwgInProject")]
        public int IsCurrentDwgInProject(ResultBuffer args)
        {
            var res = 0;
            if (args == null)
            {
                try
                {
                    res = DwgHelper.IsDwgInProject("") ? 1 : 0;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода IsCurrentDwgInProject:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода IsCurrentDwgInProject: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Reads a single configuration value with XmlConfigWorker.Read. The first LISP argument is
        /// the section and is passed as Read's second parameter, while the second LISP argument
        /// goes first. Both must be text; otherwise the result is an empty string.
        /// </summary>
        [LispFunction("GetAttributeFromXml")]
        public string GetAttributeFromXml(ResultBuffer args)
        {
            var res = "";
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2 &&
                        args.AsArray()[0].TypeCode == (int)LispDataType.Text &&
                        args.AsArray()[1].TypeCode == (int)LispDataType.Text)
                    {
                        var section = args.AsArray()[0].Value.ToString();
                        // The arguments are swapped on the way in, so callers must keep the LISP
                        // order (section, key) even though Read takes them the other way round.
                        res = XmlConfigWorker.Read(args.AsArray()[1].Value.ToString(), section);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetAttributeFromXml:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetAttributeFromXml: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Takes the same two text arguments in the same order as GetAttributeFromXml, but uses
        /// ReadArray and returns every value as a LISP list of strings. If ReadArray finds nothing,
        /// only the list markers are written, which LISP reads as an empty list.
        /// </summary>
        [LispFunction("GetAttributesFromXml")]
        public ResultBuffer GetAttributesFromXml(ResultBuffer args)
        {
            var res = new ResultBuffer();
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2 &&
                        args.AsArray()[0].TypeCode == (int)LispDataType.Text &&
                        args.AsArray()[1].TypeCode == (int)LispDataType.Text)
                    {
                        var section = args.AsArray()[0].Value.ToString();
                        var sectionKeys =
                            XmlConfigWorker.ReadArray(args.AsArray()[1].Value.ToString(), section);
                        res.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (var sectionKey in sectionKeys) res.Add(new TypedValue((int)LispDataType.Text, sectionKey));
                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetAttributesFromXml:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetAttributesFromXml: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Takes one text argument and returns the keys that XmlConfigWorker.ReadSectionKeys finds
        /// for it as a LISP list of strings. A wrong argument count or type returns an empty
        /// buffer.
        /// </summary>
        [LispFunction("GetSectionKeysFromXml")]
        public ResultBuffer GetSectionKeysFromXml(ResultBuffer args)
        {
            var res = new ResultBuffer();
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1 &&
                        args.AsArray()[0].TypeCode == (int)LispDataType.Text)
                    {
                        var sectionKeys =
                            XmlConfigWorker.ReadSectionKeys(args.AsArray()[0].Value.ToString());
                        res.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (var sectionKey in sectionKeys) res.Add(new TypedValue((int)LispDataType.Text, sectionKey));
                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetSectionKeysFromXml:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetSectionKeysFromXml: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Takes a "||"-separated list of line names and a filter flag, and returns each line's
        /// handles joined by "##", with lines separated by "||". With the flag "1", only handles
        /// whose paired value equals the current drawing's id are kept. For example, if L1 has h1
        /// in drawing d1 and h2 in d2, L2 has h3 in d2, and the current drawing is d1, the input
        /// "L1||L2" gives "h1" with the filter and "h1##h2||h3" without it.
        /// </summary>
        [LispFunction("GetLsHandlers")]
        public string GetLsHandlers(ResultBuffer args)
        {
            var res = string.Empty;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2 &&
                        args.AsArray()[0].TypeCode == (int)LispDataType.Text &&
                        args.AsArray()[1].TypeCode == (int)LispDataType.Text)
                    {
                        // StringSplitOptions.None keeps empty entries, so a doubled or trailing
                        // separator produces an empty name that is still looked up.
                        var lsNames = args.AsArray()[0].Value.ToString().Split(new[] { "||" }, StringSplitOptions.None);
                        var isFilterActive = args.AsArray()[1].Value.ToString();
                        var currentDwgId = DwgHelper.GetDwgId("");
                        foreach (var lsName in lsNames)
                        {
                            var lsRes = string.Empty;
                            var lsHandlersByDwgId = GenXmlHelper.GetHandlersSegmentLs(GlobalNames.LsDbFilePath,
                                lsName, null);
                            // In each pair the key is the handle that gets appended, and the value
                            // is the drawing id compared with currentDwgId. Any flag other than
                            // "1" disables the filter.
                            foreach (var lsHandlerByDwgId in lsHandlersByDwgId)
                                if (isFilterActive != "1" || currentDwgId == lsHandlerByDwgId.Value)
                                    lsRes += $"{lsHandlerByDwgId.Key}##";
                            // Trim removes the "##" left after the last handle. It also removes
                            // any '#' at the very start or end of the joined text.
                            lsRes = lsRes.Trim('#');
                            // A line with no remaining handles is left out entirely, so the output
                            // groups do not line up one-to-one with the input names.
                            if (lsRes != string.Empty)
                                res += $"{lsRes}||";
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetLsHandlers:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetLsHandlers: {ex.Message}\n");
                }
            }

            // TrimEnd drops the final "||". When no line produced handles, the result is an empty
            // string.
            return res.TrimEnd('|');
        }

        /// <summary>
        /// Returns the "handleMainEqip" attribute of the CommunicLine element whose "lsName"
        /// matches the single text argument, read from the line database file. A missing argument
        /// or a non-text argument returns an empty string.
        /// </summary>
        [LispFunction("GetMainByLsName")]
        public string GetMainByLsName(ResultBuffer args)
        {
            var res = string.Empty;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var typedValue = args.AsArray()[0];
                        if (typedValue.TypeCode == (int)LispDataType.Text)
                        {
                            var lsName = typedValue.Value.ToString();
                            res = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath,
                                new KeyValuePair<string, string>("lsName", lsName), "handleMainEqip",
                                "CommunicLines", "CommunicLine");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetMainByLsName:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetMainByLsName: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Runs the same lookup as GetMainByLsName, with the same arguments and the same result,
        /// under a second LISP name.
        /// </summary>
        [LispFunction("GetLsMainHandle")]
        public string GetLsMainHandle(ResultBuffer args)
        {
            var res = string.Empty;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var typedValue = args.AsArray()[0];
                        if (typedValue.TypeCode == (int)LispDataType.Text)
                        {
                            var lsName = typedValue.Value.ToString();
                            res = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath,
                                new KeyValuePair<string, string>("lsName", lsName), "handleMainEqip",
                                "CommunicLines", "CommunicLine");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetLsMainHandle:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetLsMainHandle: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Resolves the limit in two steps. The equipment handle is first looked up in the project
        /// equipment database to get its "article", and that article is then looked up in the
        /// equipment library to read "maxAddressCnt". int.TryParse writes 0 into res when the
        /// library value is missing or not an integer, so an unknown device gives 0.
        /// </summary>
        [LispFunction("GetMaxAddressCnt")]
        public int GetMaxAddressCnt(ResultBuffer args)
        {
            var res = 0;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var typedValue = args.AsArray()[0];
                        if (typedValue.TypeCode == (int)LispDataType.Text)
                        {
                            var equipHandle = typedValue.Value.ToString();
                            var article = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipDbFilePath,
                                new KeyValuePair<string, string>("handle", equipHandle), "article", "EquipmentList",
                                "Equipment");
                            int.TryParse(GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath,
                                new KeyValuePair<string, string>("article", article), "maxAddressCnt",
                                "EquipmentList", "Equipment"), out res);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetMaxAddressCnt:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetMaxAddressCnt: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Counts the addresses used on a line. With one argument (the line name), it sums
        /// AddressCnt over all the line's named equipment. Mrk devices are skipped unless
        /// IsMrk30AMaster is set. With a second argument, a new equipment handle, it sums only
        /// equipment in ADDRESS positions and adds the new device's own "addressCnt" from the
        /// equipment database.
        /// </summary>
        [LispFunction("GetCurrentAddressCnt")]
        public int GetCurrentAddressCnt(ResultBuffer args)
        {
            var res = 0;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var typedValue = args.AsArray()[0];
                        if (typedValue.TypeCode == (int)LispDataType.Text)
                        {
                            var lsName = typedValue.Value.ToString();
                            // A null result from GenXmlHelper.Read means the line could not be
                            // loaded, and the count stays 0.
                            var ls = GenXmlHelper.Read(lsName, false, true);
                            if (ls != null)
                                res = ls.GetEquipments("", false)
                                    .OfType<BaseNamedEquipment>()
                                    .Where(x => x.IsMrk30AMaster || !(x is Mrk))
                                    .Sum(x => x.AddressCnt);
                        }
                    }
                    else if (args.AsArray().Count() == 2)
                    {
                        var typedValue1 = args.AsArray()[0];
                        var typedValue2 = args.AsArray()[1];
                        if (typedValue1.TypeCode == (int)LispDataType.Text &&
                            typedValue2.TypeCode == (int)LispDataType.Text)
                        {
                            var lsName = typedValue1.Value.ToString();
                            var newEquipHandle = typedValue2.Value.ToString();
                            var ls = GenXmlHelper.Read(lsName, false, true);
                            if (ls != null)
                            {
                                var equipments = ls.GetEquipments(PositionTypes.ADDRESS, false)
                                    .Where(x => x.IsMrk30AMaster || !(x is Mrk))
                                    .ToList();
                                res = equipments.OfType<BaseNamedEquipment>().Sum(x => x.AddressCnt);
                                // The new device is added only when it is not already on the line,
                                // so it is not counted twice. For example, an existing total of 10
                                // and a new device with addressCnt 4 gives 14 if the handle is
                                // absent and 10 if it is present.
                                if (equipments.All(x => x.Handle != newEquipHandle))
                                {
                                    var newEquipAddressCntAttr =
                                        GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipDbFilePath,
                                            new KeyValuePair<string, string>("handle", newEquipHandle), "addressCnt",
                                            "EquipmentList",
                                            "Equipment");
                                    // If the stored addressCnt does not parse as an integer,
                                    // nothing is added and the existing total is returned.
                                    if (int.TryParse(newEquipAddressCntAttr, out var newEquipAddressCnt))
                                        res += newEquipAddressCnt;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetCurrentAddressCnt:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetCurrentAddressCnt: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Follows the same two-step lookup as GetMaxAddressCnt, from handle to article to library
        /// entry, but reads "maxLsLength". An unknown device or a value that does not parse as an
        /// integer returns 0.
        /// </summary>
        [LispFunction("GetMaxLsLength")]
        public int GetMaxLsLength(ResultBuffer args)
        {
            var res = 0;
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 1)
                    {
                        var typedValue = args.AsArray()[0];
                        if (typedValue.TypeCode == (int)LispDataType.Text)
                        {
                            var equipHandle = typedValue.Value.ToString();
                            var article = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipDbFilePath,
                                new KeyValuePair<string, string>("handle", equipHandle), "article", "EquipmentList",
                                "Equipment");
                            int.TryParse(GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath,
                                new KeyValuePair<string, string>("article", article), "maxLsLength", "EquipmentList",
                                "Equipment"), out res);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetMaxLsLength:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetMaxLsLength: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Takes three arguments: a cable handle, an integer recalculation flag and an integer
        /// length to add. It finds the cable's line, scales the added length by the current
        /// drawing's ScaleDwg and adds it to that line's total in GenLsHelper.LsLengths. It then
        /// returns the new total divided by 1000 and rounded. The argument count is checked outside
        /// the try block, so any count other than three returns 0 without logging.
        /// </summary>
        [LispFunction("GetCurrentLsLength")]
        public int GetCurrentLsLength(ResultBuffer args)
        {
            var res = 0;
            if (args != null && args.AsArray().Count() == 3)
            {
                try
                {
                    var typedValue1 = args.AsArray()[0];
                    var typedValue2 = args.AsArray()[1];
                    var typedValue3 = args.AsArray()[2];
                    if (typedValue1.TypeCode == (int)LispDataType.Text)
                        if (typedValue2.TypeCode == (int)LispDataType.Int16 ||
                            typedValue2.TypeCode == (int)LispDataType.Int32)
                            if (typedValue3.TypeCode == (int)LispDataType.Int16 ||
                                typedValue3.TypeCode == (int)LispDataType.Int32)
                            {
                                var lsName = GenXmlHelper.GetAttrValueByCableHandle(GlobalNames.LsDbFilePath, typedValue1.Value.ToString(), "lsName");
                                // The third argument has already been checked to be an integer, so
                                // this parse does not fail with the current culture. It still
                                // gives 0 if it does.
                                double.TryParse(typedValue3.Value.ToString(), out var lsLength);
                                var recalcFlag = typedValue2.Value.ToString();
                                // Only the current drawing's id is requested, which is why only
                                // the first entry is used below.
                                var projectDwgsInfo = DwgHelper.GetProjectDwgsInfo(new List<string> { DwgHelper.GetDwgId("") });
                                // Only "1" in the second argument recalculates this line's length
                                // before the addition. Any other integer keeps the cached total,
                                // and a line not yet in the cache then returns 0.
                                if (recalcFlag == "1")
                                    GenLsHelper.CalcLsLength(GlobalNames.LsDbFilePath, new List<string> { lsName }, true);
                                if (GenLsHelper.LsLengths.ContainsKey(lsName))
                                {
                                    // If the drawing info list comes back empty, First throws
                                    // before the cache is touched, and the catch block leaves the
                                    // result at 0.
                                    var dwgScale = projectDwgsInfo.First().ScaleDwg;
                                    lsLength *= dwgScale;
                                    // The scaled length is written back into the shared cache, so
                                    // every call grows the stored total, and repeating a call with
                                    // the same length counts it again.
                                    GenLsHelper.LsLengths[lsName] += lsLength;
                                    lsLength = GenLsHelper.LsLengths[lsName];
                                    // For example, a cached 120000 plus 500 at scale 2 becomes
                                    // 121000, which returns 121. Math.Round uses banker's rounding
                                    // by default, so a total of 2500 gives 2, not 3.
                                    res = (int)Math.Round(lsLength / 1000);
                                }
                            }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetCurrentLsLength:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetCurrentLsLength: {ex.Message}\n");
                }
            }

            return res;
        }

        /// <summary>
        /// Takes a "||"-separated list of cable handles and an optional second argument, and
        /// returns the line segments found for those cables, joined by "||". Repeated segments are
        /// kept only when the second argument is "all" in any letter case; otherwise each segment
        /// text appears once, in order of first appearance. For example, segments S1, S2, S1 give
        /// "S1||S2", or "S1||S2||S1" with "all".
        /// </summary>
        [LispFunction("GetCablesInfoByHandles")]
        public string GetCablesInfoByHandles(ResultBuffer args)
        {
            var res = string.Empty;
            if (args != null && args.AsArray().Count() > 0 && args.AsArray().Count() <= 2)
            {
                try
                {
                    var typedValue = args.AsArray()[0];
                    if (typedValue.TypeCode == (int)LispDataType.Text)
                    {
                        // The second argument is converted with ToString without a type check, so
                        // a non-text value is compared by its text form.
                        var printAll = args.AsArray().Count() == 2 &&
                                       args.AsArray()[1].Value.ToString().ToLower() == "all";
                        // Trim applies to the whole input string only. Spaces around individual
                        // handles inside the list stay as they are.
                        var cables = typedValue.Value.ToString().Trim().Split(new[] { "||" }, StringSplitOptions.None)
                            .ToList();
                        var lsSegms = new List<string>();

                        // Segments are compared by their ToString text, so two segment objects
                        // with the same text count as duplicates.
                        foreach (var lsSegm in GenXmlHelper.GetLsSegmsByCableHandles(GlobalNames.LsDbFilePath, cables))
                            if (printAll || !lsSegms.Contains(lsSegm.ToString()))
                                lsSegms.Add(lsSegm.ToString());
                        res = string.Join("||", lsSegms.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода GetCablesInfoByHandles:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода GetCablesInfoByHandles: {ex.Message}\n");
                }
            }

            return res;
        }
    }
}
