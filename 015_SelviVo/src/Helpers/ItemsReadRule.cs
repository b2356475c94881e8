/*
 * Decides which drawing elements belong to which specification category. The constructors parse
 * selection parameters and files into PermittedValuesDict, which maps a category name to its
 * allowed element handles plus a nested rule for cabinets. IsPermitted then checks an XML node's
 * KeyName attribute against the handles of CurrentCategory. UnicHandles keeps a handle from being
 * assigned to more than one category of the same rule. The static ImageIds list lets only the
 * first accepted node per image id pass, across every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System.IO;
using System.Text;

namespace SelviVo.Helpers
{
    public class ItemsReadRule
    {
        /// <summary>
        /// Parsed from the first '##' field of the command parameter; a number outside 1–3 matches
        /// no branch of the constructor and leaves the dictionary empty.
        /// </summary>
        public enum SelectionArea
        {
            AllProject = 1,
            SelectedDwgs = 2,
            SelectedAreas = 3
        }

        public SelectionArea SelectArea { get; set; }
        public string KeyName { get; set; }
        /// <summary>
        /// Key into PermittedValuesDict read by IsPermitted; it must name an existing entry or the
        /// dictionary lookup throws.
        /// </summary>
        public string CurrentCategory { get; set; }
        public Dictionary<string, SpecInfo> PermittedValuesDict { get; set; } = new Dictionary<string, SpecInfo>();
        /// <summary>
        /// Handles already assigned to some category of this rule; later groups receive only
        /// handles not listed here, so the first group claiming a handle keeps it.
        /// </summary>
        public List<string> UnicHandles { get; set; } = new List<string>();
        /// <summary>
        /// Static, so shared by all rules: once a node with a given ImageId is accepted, every
        /// later node with that id is refused by any rule.
        /// </summary>
        public static List<string> ImageIds { get; set; } = new List<string>();

        /// <summary>
        /// Pairs a category's permitted handles with the rule used for cabinets inside it.
        /// </summary>
        public class SpecInfo
        {
            public ItemsReadRule CupboardReadRule { get; set; }
            public List<string> Handles { get; set; }

            public SpecInfo(List<string> handles, ItemsReadRule readRule)
            {
                CupboardReadRule = readRule;
                Handles = handles;
            }
        }

        /// <summary>
        /// Leaves KeyName and CurrentCategory null and the dictionary empty; it is used as a
        /// placeholder nested rule.
        /// </summary>
        public ItemsReadRule()
        {

        }

        /// <summary>
        /// Input is a '||'-separated list of cabinets, each a '$$'-separated handle list whose
        /// first handle is the cabinet's own. Each cabinet becomes a category named after its id
        /// from db_proj_equip.xml. Example: "H1$$a$$b||H2$$b$$c" gives H1's category [H1, a, b] and
        /// H2's [H2, c], since b was already claimed.
        /// </summary>
        public ItemsReadRule(string cupboardInfo, string projectPath)
        {
            var dataArr = cupboardInfo.Split(new[] { $"||" }, StringSplitOptions.None).ToList();
            var equipDbPath = Path.Combine(projectPath, "RCPD", "db_proj_equip.xml");
            foreach (var data in dataArr)
            {
                var cabinetDataArr = data.Split(new[] { "$$" }, StringSplitOptions.None).ToList();
                var cabinetHandle = cabinetDataArr.First();
                var handles = cabinetDataArr.Where(x => !UnicHandles.Contains(x)).ToList();
                UnicHandles.AddRange(handles);
                var cabinetId = GenXmlHelper.GetAttrValueByKeyAttr(equipDbPath, new KeyValuePair<string, string>("handle", cabinetHandle), "id", @"EquipmentList", @"Equipment");
                var categoryName = "Щит металлический " + cabinetId;
                // When two cabinets resolve to the same id, only the first entry is stored, though
                // the second cabinet's handles are still marked as claimed.
                if (!PermittedValuesDict.ContainsKey(categoryName))
                {
                    PermittedValuesDict.Add(categoryName, new SpecInfo(handles, new ItemsReadRule()));
                }
            }
            KeyName = "handle";
        }

        /// <summary>
        /// cmdPrms[0] holds '##'-separated fields. The first is the area number. AllProject and
        /// SelectedDwgs then take a selection file path; SelectedAreas takes a per-group flag and
        /// then the file path. An unparsable area number keeps AllProject.
        /// </summary>
        public ItemsReadRule(string[] cmdPrms, string projectPath)
        {
            SelectArea = SelectionArea.AllProject;
            CurrentCategory = "defCateg";
            if (cmdPrms != null && cmdPrms.Length > 0)
            {
                var paramsAr = cmdPrms[0].Split(new[] { $"##" }, StringSplitOptions.None);
                if (int.TryParse(paramsAr[0], out int selVal))
                    SelectArea = (SelectionArea)selVal;
                if (SelectArea == SelectionArea.AllProject || SelectArea == SelectionArea.SelectedDwgs)
                {
                    var tFilePath = paramsAr[1];
                    if (!File.Exists(tFilePath))
                    {
                        throw new Exception(@"Файла " + tFilePath + @" не существует");
                    }
                    var select = File.ReadAllLines(tFilePath, Encoding.GetEncoding(1251));
                    // The file must hold exactly one line; otherwise the rule stays with an empty
                    // dictionary and a null KeyName.
                    if (select.Count() != 1)
                        return;

                    var equipDbPath = Path.Combine(projectPath, "RCPD", "db_proj_equip.xml");
                    var lsDbPath = Path.Combine(projectPath, "RCPD", "db_proj_ls.xml");
                    var fittingsDbPath = Path.Combine(projectPath, "RCPD", "db_proj_fittings.xml");
                    var equipmentHandles = new List<string>();
                    var commLinesHandles = new List<string>();
                    var fittingsHandles = new List<string>();
                    // The line has the form '<drawings>CABINET<cabinet>CABINET...'. The first part
                    // lists drawing file names separated by '||', and each later part is a
                    // '$$'-separated cabinet handle list.
                    var cabinetSelect = select.First().Split(new[] { @"CABINET" }, StringSplitOptions.None).ToList();
                    if (SelectArea == SelectionArea.SelectedDwgs)
                    {
                        // Drawing names are resolved against the project drawing folder to drawing
                        // ids, which select records by their dwgId attribute in each of the three
                        // databases.
                        var dwgParamsAr = cabinetSelect[0].Split(new[] { $"||" }, StringSplitOptions.None).Select(x => XmlWorker.GetDwgId(Path.Combine(GlobalNames.ProjectDwgDirectoryPath, x))).ToList();

                        foreach (var dwgId in dwgParamsAr)
                        {
                            equipmentHandles.AddRange(GenXmlHelper.GetAttrListTagByKey(equipDbPath, @"EquipmentList", @"Equipment", new KeyValuePair<string, string>("dwgId", dwgId), "handle", false));
                            commLinesHandles.AddRange(GenXmlHelper.GetAttrListTagByKey(lsDbPath, @"CommunicLines", @"CommunicLine", new KeyValuePair<string, string>("dwgId", dwgId), "handle", false));
                            fittingsHandles.AddRange(GenXmlHelper.GetAttrListTagByKey(fittingsDbPath, @"EquipmentList", @"Equipment", new KeyValuePair<string, string>("dwgId", dwgId), "handle", false));
                        }
                    }
                    else
                    {
                        // For the whole project, every handle in the equipment, communication line
                        // and fittings databases is taken.
                        equipmentHandles = GenXmlHelper.GetAttrListTag(equipDbPath, @"EquipmentList", @"Equipment", @"handle");
                        commLinesHandles = GenXmlHelper.GetAttrListTag(lsDbPath, @"CommunicLines", @"CommunicLine", @"handle");
                        fittingsHandles = GenXmlHelper.GetAttrListTag(fittingsDbPath, @"EquipmentList", @"Equipment", @"handle");
                    }
                    var eqpCommFittingsHandles = equipmentHandles.Concat(commLinesHandles).Concat(fittingsHandles).ToList();
                    var cupboardReadRule = new ItemsReadRule();
                    if (cabinetSelect.Count != 0)
                    {
                        // Drops the drawings part so only cabinet descriptors remain.
                        cabinetSelect.RemoveAt(0);
                        cupboardReadRule = new ItemsReadRule(String.Join(@"||", cabinetSelect.ToArray()), projectPath);

                        var eventualHands = new List<string>();
                        // Collects handles to exclude from the main category: for each cabinet
                        // found in the equipment database, the other equipment records sharing its
                        // id. Cabinets whose id lookup returns empty are skipped.
                        foreach (var x in cabinetSelect)
                        {
                            var xar = x.Split(new[] { @"$$" }, StringSplitOptions.None).ToList();
                            var cupboardId = GenXmlHelper.GetAttrValueByKeyAttr(equipDbPath, new KeyValuePair<string, string>("handle", xar.First()), "id", @"EquipmentList", @"Equipment");
                            if (cupboardId == string.Empty)
                                continue;
                            var handles = GenXmlHelper.GetAttrListTagByKey(equipDbPath, @"EquipmentList", @"Equipment", new KeyValuePair<string, string>("id", cupboardId), "handle", false);
                            if (handles.Count >= 2)
                            {
                                handles.Remove(xar.First());
                                eventualHands.AddRange(handles);
                            }
                        }
                        // Also excludes every handle listed in the cabinet descriptors themselves;
                        // joining with '$$' and then splitting flattens all descriptors into one
                        // list.
                        eventualHands.AddRange(string.Join("$$", cabinetSelect.ToArray()).Split(new[] { @"$$" }, StringSplitOptions.None).ToList());
                        // Except also drops duplicate handles, so the main category holds each
                        // remaining handle once, while cabinet contents are reported through
                        // cupboardReadRule.
                        eqpCommFittingsHandles = eqpCommFittingsHandles.Except(eventualHands).ToList();
                    }
                    PermittedValuesDict.Add("defCateg", new SpecInfo(eqpCommFittingsHandles, cupboardReadRule));
                    KeyName = "handle";
                }
                else if (SelectArea == SelectionArea.SelectedAreas)
                {
                    var tFilePath = paramsAr[2];
                    if (!File.Exists(tFilePath))
                    {
                        throw new Exception(@"Файла " + tFilePath + @" не существует");
                    }
                    var select = File.ReadAllLines(tFilePath, Encoding.GetEncoding(1251));
                    // Field 1 equal to '1' gives each selection line its own category; anything
                    // else merges all lines into defCateg.
                    var allowPerGroup = paramsAr[1] == "1";
                    var selectionGuids = new List<string>();
                    // Each line is '<group>||<handles>' or just '<handles>', optionally followed
                    // by 'CABINET' parts whose first one carries a guid in its second '$$' field.
                    foreach (var s in select)
                    {
                        var cupboardPlusCabinetsParam = s.Split(new[] { @"CABINET" }, StringSplitOptions.None).ToList();
                        var cupbPlusOtherParams = cupboardPlusCabinetsParam[0].Split(new[] { $"||" }, StringSplitOptions.None).ToList();


                        var cupboardReadRule = new ItemsReadRule();

                        if (cupboardPlusCabinetsParam.Count > 0)
                        {
                            cupboardPlusCabinetsParam.RemoveAt(0);
                            // Requires the first cabinet part to have at least two '$$' fields;
                            // with no cabinet parts the guid is empty.
                            var cupbGuid = cupboardPlusCabinetsParam.Count > 0 ? cupboardPlusCabinetsParam[0].Split(new[] { $"$$" }, StringSplitOptions.None)[1] : string.Empty;
                            // A nested cabinet rule is built only the first time a guid is seen;
                            // later lines with the same guid get a blank rule.
                            if (!selectionGuids.Contains(cupbGuid))
                            {
                                selectionGuids.Add(cupbGuid);
                                cupboardReadRule = new ItemsReadRule(String.Join(@"||", cupboardPlusCabinetsParam.ToArray()), projectPath);
                            }
                        }
                        // Without '||', the whole first part is the handle list and also serves as
                        // the group name below.
                        var handles = (cupbPlusOtherParams.Count == 1 ? cupbPlusOtherParams[0] : cupbPlusOtherParams[1]).Split(new[] { $"$$" }, StringSplitOptions.None).ToList();
                        if (allowPerGroup)
                        {
                            var unicHandles = handles.Where(x => !UnicHandles.Contains(x)).ToList();
                            UnicHandles.AddRange(unicHandles);

                            // Dictionary.Add throws if two lines share a group name.
                            PermittedValuesDict.Add(cupbPlusOtherParams[0], new SpecInfo(unicHandles, cupboardReadRule));
                        }
                        else
                        {
                            // In merged mode handles are appended without de-duplication, and only
                            // the first line's cabinet rule is kept.
                            if (PermittedValuesDict.ContainsKey("defCateg"))
                            {
                                PermittedValuesDict["defCateg"].Handles.AddRange(handles);
                            }
                            else
                            {
                                PermittedValuesDict.Add("defCateg", new SpecInfo(handles, cupboardReadRule));
                            }
                        }
                    }
                    KeyName = "handle";
                }
            }
        }

        /// <summary>
        /// Nodes without attributes pass. Otherwise the node must carry the KeyName attribute,
        /// because its value is read without a null check. A refused node does not record its
        /// ImageId, so a later node with the same id can still be accepted.
        /// </summary>
        public bool IsPermitted(XmlNode xmlElement)
        {
            if (xmlElement.Attributes != null)
            {
                var imageId = xmlElement.Attributes["ImageId"]?.Value;
                if (imageId != null && ImageIds.Contains(imageId))
                    return false;

                var flag = PermittedValuesDict[CurrentCategory].Handles.Contains(xmlElement.Attributes[KeyName].Value);
                if (imageId != null && flag && !ImageIds.Contains(imageId))
                    ImageIds.Add(imageId);

                return flag;
            }
            else
                return true;
        }
    }
}
