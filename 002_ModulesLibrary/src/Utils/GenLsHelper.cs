/*
 * Keeps the stored ls records, equipment port links and drawing in step after edits, and computes
 * ls cable lengths. CopyPostAction and ErasePostAction first update the XML databases for copied
 * or erased objects, then reload the affected ls records and pass them to UpdateLs. UpdateLs walks
 * each ls's segments from a start point with Algorithms.ObhodInDeep, moves disconnected pieces to
 * new free names and detaches equipment left without segments. Static state is shared between
 * calls: ChangedCabLines collects lines touched while splitting until
 * UpdateLeadForGlobChangCabLines consumes and disposes them, and LsLengths keeps lengths written
 * by CalcLsLength when drawing. The remaining methods look up address ls records, group teleports
 * per ls, pick free ls names and pass points and handles to a LISP function for segment removal.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.Interfaces;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ModulesLibrary.utils
{
    public static class GenLsHelper
    {        
        /// <summary>
        /// Lazily built cache behind LsTypePriority; null means not yet read, and once set it is
        /// never rebuilt by this class, so later config edits are not reflected.
        /// </summary>
        static List<String> _lsTypePriority = null;
        /// <summary>
        /// Lines of segments moved to new ls names while IsAutoUpdateLead is on; Except keeps
        /// duplicates out on add, and only UpdateLeadForGlobChangCabLines empties the list,
        /// disposing each line as it does.
        /// </summary>
        public static List<LineSegment3d> ChangedCabLines = new List<LineSegment3d>();
        public static List<String> LsTypePriority
        {
            get
            {
                if (_lsTypePriority == null)
                {
                    _lsTypePriority = XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionCommLines).ToList();
                    // interface_485 is removed and then reinserted at index 0, so it ends up first
                    // whether or not the config listed it.
                    _lsTypePriority.Remove("interface_485");
                    _lsTypePriority.Insert(0, "interface_485");
                    // power12 and power220 are pulled out and reinserted right after
                    // notif_voice_low; inserting power220 and then power12 at the same index
                    // gives, e.g., keys [x, notif_voice_low, y] the order [interface_485, x,
                    // notif_voice_low, power12, power220, y].
                    _lsTypePriority.RemoveAll(x => x == "power12" || x == "power220");
                    // If notif_voice_low is absent, IndexOf gives -1, so both power entries are
                    // inserted at index 0, ahead of interface_485.
                    var index = _lsTypePriority.IndexOf("notif_voice_low");
                    _lsTypePriority.Insert(index + 1, "power220");
                    _lsTypePriority.Insert(index + 1, "power12");
                }
                return _lsTypePriority;
            }
        }

        /// <summary>
        /// Written by CalcLsLength only when isDrawLs is true; entries are overwritten per ls name
        /// and never removed here.
        /// </summary>
        public static Dictionary<string, double> LsLengths { get; set; } = new Dictionary<string, double>();        

        /// <summary>
        /// prevlsNames holds the names before the edit; any of them not present with segments in
        /// lsList counts as fully erased. Each passed ls has its Segments removed as they are
        /// traversed, and the caller's prevlsNames is cleared at the end.
        /// </summary>
        public static void UpdateLs(List<String> prevlsNames, List<Ls> lsList, List<Teleport> allTeleports)
        {
            // Without previous names nothing is reconciled and lsList is left untouched.
            if (!prevlsNames.Any())
                return;

            //лс, которые были удалены полностью
            var erasedLsNames = prevlsNames.Except(lsList.Where(x => x != null && x.Segments.Count > 0).Select(x => x.Name).ToList());

            // Equipment gathered across all ls for one SetDefaultPositNames call at the end.
            var allAddEquips = new List<BaseItemDb>();

            foreach (var ls in lsList)
            {
                if (ls == null || !ls.Segments.Any())
                    continue;

                // The first traversal of each ls keeps its current name; every later traversal
                // handles a piece not reached from the earlier start points and is moved to a new
                // name.
                var isFirstMain = true;
                var existingEquip = ls.GetEquipments("", false);
                var lsTeleportsByTelepId = ls.GetTeleports(false, null, allTeleports); //группируем по ид теле-та, чтоб не делать развозок
                // An empty MainHandle means there is no main equipment to seed the start point.
                var mainBaseEquip = ls.MainHandle == String.Empty ? null : existingEquip.FirstOrDefault(x => x.Handle == ls.MainHandle);
                var withTelepEquip = existingEquip.Any(x => x is IEquipTelep);
                var allTeleps = lsTeleportsByTelepId.SelectMany(x => x.Value);
                // Each pass drops the segments and equipment it reached, so the loop repeats while
                // any segments or equipment of this ls remain.
                while (ls.Segments.Any() || existingEquip.Any())
                {
                    var orderedEquipmentOnLs = new List<BaseItemDb>();
                    var pathSegments = new List<LsSegment>();
                    if (ls.Segments.Any())
                    {
                        //ищу начальную точку обхода по-моему наиболее вероятное начало ЛС
                        var cabStartPoint = ls.GetStartPointObhod2(mainBaseEquip, isFirstMain && ls is Als, allTeleps.ToList());

                        var allConnectionPoints = new List<KeyValuePair<Point3d, string>> { cabStartPoint }; //точки для идентификации тех-ов для соединения с ЛС
                        //на телепортах
                        if (lsTeleportsByTelepId.Any())
                            allConnectionPoints.AddRange(lsTeleportsByTelepId.GetConnectionPoints(cabStartPoint));
                        //на оборудовании с телепортом (включая таковые со зн телепорта -- без телепорта)
                        if (withTelepEquip)
                        {
                            // Connection points from equipment are added only when at least one
                            // TelepId is shared by two or more items.
                            var iTeleps = existingEquip.OfType<IEquipTelep>().GroupBy(x => x.TelepId).ToDictionary(group => group.Key, group => group.ToList());
                            if (iTeleps.Any(x => x.Value.Count > 1))
                                allConnectionPoints.AddRange(iTeleps.GetConnectionPoints(cabStartPoint));
                        }

                        // ObhodInDeep is given this list to fill with the equipment reached and
                        // returns the traversed segments.
                        orderedEquipmentOnLs = new List<BaseItemDb>();
                        pathSegments = Algorithms.ObhodInDeep(ls.Name, lsTeleportsByTelepId, cabStartPoint, ls.Segments, orderedEquipmentOnLs, existingEquip, withTelepEquip);

                        // Pieces after the first move to a new free name of the same type: segment
                        // records via MergeLs, then equipment ports, both in the XML databases.
                        if (!isFirstMain)
                        {
                            var newlsName = Ls.GetFreeName(ls.Type);
                            if (pathSegments.Any()) //если что-то нашли
                            {
                                //ДОБАВЛЕНИЕ
                                //обновление ссылок на лс в сегментах
                                GenXmlHelper.MergeLs(GlobalNames.LsDbFilePath, ls.Name, newlsName, pathSegments.Select(x => x.Handle).ToList());

                                //обновление ссылок на лс в оборудовании
                                GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, newlsName, ls.Name, orderedEquipmentOnLs);

                                //обновление длин вертикальных отрезков на чертеже
                                if (UserOptions.IsAutoUpdateLead)
                                    ChangedCabLines.AddRange(pathSegments.Select(x => x.Line).Except(ChangedCabLines));

                                //назначение новой основной точки пои отрисовке
                                if (ls.MainHandle != String.Empty && ls is Als)
                                    allAddEquips.AddRange(orderedEquipmentOnLs);
                            }
                        }
                        else if (!pathSegments.Any()) //ОБРЕЗАНИЕ
                            GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, String.Empty, ls.Name, orderedEquipmentOnLs);
                        // Cleared after the first traversal, so every later pass on this ls takes
                        // the rename branch.
                        isFirstMain = false;
                    }
                    // With segments left, only the equipment reached in this pass is considered;
                    // otherwise all remaining equipment is.
                    var equipForChange = ls.Segments.Any() ? orderedEquipmentOnLs : existingEquip;

                    if (ls.Type == "interface_modbus")
                    {
                        if (equipForChange.Any(x => x is Akp))
                        {
                            var akp = equipForChange.FirstOrDefault(x => x is Akp) as Akp;
                            // The count is rebuilt as 1 plus each slave's AddressCnt, e.g. slaves
                            // with 2 and 3 give 6, and the position name is refreshed from it.
                            var slaves = equipForChange.OfType<BaseNamedEquipment>().Where(x => x.IsAkpSlave).ToList();
                            akp.AddressCnt = 1; //т.к. этим занимается акп сам
                            slaves.ForEach(x =>
                            {
                                akp.AddressCnt += x.AddressCnt;
                            });
                            akp.UpdatePosName();
                        }                      
                    }

                    // Without segments all remaining equipment is detached at once and the list
                    // emptied, which ends the while loop since Segments is empty too.
                    if (!ls.Segments.Any() && existingEquip.Any())
                    {
                        //оставшееся без сегментов оборудование отвязываем от ЛС
                        if (ls.MainHandle != String.Empty && ls is Als)
                            allAddEquips.AddRange(existingEquip);
                        GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, String.Empty, ls.Name, existingEquip);
                        existingEquip.Clear();
                    }
                    else
                        existingEquip.RemoveAll(x=> orderedEquipmentOnLs.Select(y => y.Handle).Contains(x.Handle));
                    // Removing the traversed segments by Handle is what moves the loop forward;
                    // the next start point is chosen among what is left.
                    ls.Segments.RemoveAll(x=> pathSegments.Select(y => y.Handle).Contains(x.Handle));
                    var existDwgIds = ls.Segments.Select(x => x.DwgId).Distinct().ToList();
                    if (existDwgIds.Count() > 1 && ls is Als)
                        AcDbHelper.SubscribeToRegenDwgs(existDwgIds);
                }
            }

            //ls которые стали пустые чистим ссылки на оборудование
            foreach (String erLs in erasedLsNames)
            {
                // Erased names have no usable entry in lsList, so their equipment is looked up by
                // name in the equipment database.
                var existingEquip = GenXmlHelper.GetEquipmentByLsName(erLs);                
                if (existingEquip.Any())
                {
                    GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, String.Empty, erLs, existingEquip);
                    var existDwgIds = existingEquip.Select(x => x.DwgId).Distinct().ToList();
                    // The type is read before DeleteEmptyLs below is called on the same file.
                    var lsType = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>("lsName", erLs), "type", "CommunicLines", "CommunicLine");
                    if (lsType == "interface_modbus")
                    {
                        if (existingEquip.Any(x => x is Akp))
                        {
                            // With the ls erased there are no slaves to count, so the count falls
                            // back to 1.
                            var akp = existingEquip.FirstOrDefault(x => x is Akp) as Akp;
                            akp.AddressCnt = 1; //т.к. этим занимается акп сам
                            akp.UpdatePosName();
                        }
                    }
                    if (lsType == "address")
                    {
                        // For address-type ls, only equipment with IsAddress is queued for new
                        // position names.
                        allAddEquips.AddRange(existingEquip.OfType<BaseFullEquipment>().Where(x => x.IsAddress));
                        if (existDwgIds.Count() > 1)
                            AcDbHelper.SubscribeToRegenDwgs(existDwgIds);
                    };
                }
            }            
            // Runs once after every ls is handled; position names are then reset in one batch and
            // prevlsNames is emptied last.
            GenXmlHelper.DeleteEmptyLs(GlobalNames.LsDbFilePath);
            allAddEquips.OfType<BaseFullEquipment>().SetDefaultPositNames(true);
            prevlsNames.Clear();
        }

        /// <summary>
        /// Copied ls records in GlobalNames.CopyLsList are written to the database before teleport
        /// names are updated and port links cleared; both passed lists end up empty, lsNames
        /// through UpdateLs.
        /// </summary>
        public static void CopyPostAction(List<String> lsNames, List<KeyValuePair<string, string>> copyEquipsHandles) 
        {
            AcDbHelper.FlattenZToObjects();
            GenXmlHelper.AppendToDb(GlobalNames.CopyLsList); //добавляем в базу данных скопированных ЛСов
            GlobalNames.CopyLsList.Clear();
            AcDbHelper.UpdateTelepsNames(false);
            
            //чистка ЛС у ек-та
            GenXmlHelper.ClearLsOnPorts(copyEquipsHandles.Select(x=>x.Value).ToList(), GlobalNames.EquipDbFilePath, lsNames);
            copyEquipsHandles.Clear();

            if (lsNames.Any())
            {
                var lsList = GenXmlHelper.GetLsList(lsNames, true, true);
                var allTeleports = GenFittingHelper.GetAllTeleports(null, null);
                UpdateLs(lsNames, lsList, allTeleports);
                // Regen runs only after UpdateLs has changed the database and drawing.
                Application.DocumentManager.MdiActiveDocument.Editor.Regen();
            }                

            // Runs whether or not any ls names were given.
            AcDbHelper.InsertEquipOnLs();

            // The flag is reset after one cleanup, so later copies skip it until it is set again.
            if (GlobalNames.IsNeedCleanFromBadObjects)
            {
                AcDbHelper.EraseBadObjDwg(null);
                GlobalNames.IsNeedCleanFromBadObjects = false;
            }
        }

        /// <summary>
        /// Stored records for erased fittings, equipment and segments are removed and those handle
        /// lists cleared; the affected ls are reloaded, leftover segments near equipment and area
        /// teleports on the current drawing are erased through EraseNearestSegments, and UpdateLs
        /// reconciles the rest.
        /// </summary>
        public static void ErasePostAction(List<String> lsNames, List<String> erasedSegmentHandles, List<String> erasedEquipHandles, List<String> erasedFittingHandles)
        {
            var curDwgId = DwgHelper.GetDwgId();
            GenFittingHelper.AllBoxInsertPoints = null;
            List<String> enableRemovingLsNames = new List<string>();

            //чистка db от удаленных фитингов            
            if (erasedFittingHandles.Any())
            {
                GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.FittingsDbFilePath, "handle", erasedFittingHandles, "EquipmentList", "Equipment");
                erasedFittingHandles.Clear();
            }
            //чистка db от удаленных оборудований
            if (erasedEquipHandles.Any())
            {
                GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.EquipDbFilePath, "handle", erasedEquipHandles, "EquipmentList", "Equipment");
                erasedEquipHandles.Clear();
            }            
            //чистка db от удаленных сегментов и пересчитывание длины ЛС
            if (erasedSegmentHandles.Any())
            {
                // Segment removal reports ls names into enableRemovingLsNames, which are added to
                // lsNames so those ls are reconciled too.
                GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.LsDbFilePath, "handle", erasedSegmentHandles, "CommunicLines", "CommunicLine", true, enableRemovingLsNames, false);  //для возм объединения
                erasedSegmentHandles.Clear();
            }

            lsNames.AddRange(enableRemovingLsNames);

            if (lsNames.Any())
            {
                var db = HostApplicationServices.WorkingDatabase;
                // Undo recording is switched off around the segment erasing;
                // DisableUndoRecording(!isUndoRecording) then restores the earlier state, e.g.
                // recording on before gives DisableUndoRecording(false).
                var isUndoRecording = db.UndoRecording;
                db.DisableUndoRecording(true);
                var lsList = GenXmlHelper.GetLsList(lsNames, true, true);
                var allTeleports = GenFittingHelper.GetAllTeleports(null, null);
                //удаление ближайших сегментов у оборудования и телепортов на текущем чертеже
                foreach (var ls in lsList)
                {
                    // Only segments on the active drawing, identified by curDwgId, are collected.
                    var curDwgSegments = ls.Segments.Where(x => x.DwgId == curDwgId).ToList();
                    if (curDwgSegments.Any())
                    {
                        // Points are the insert points of this ls's equipment and of its
                        // non-border AreaTeleport items, both limited to the current drawing.
                        var equipAndAreaTeleps = ls.GetEquipments("", false)
                            .Where(x => x.DwgId == curDwgId)
                            .Select(x => x.InsertPoint)
                            .Concat(ls.GetTeleports(false, null, allTeleports).Values.SelectMany(x=>x).OfType<AreaTeleport>()
                            .Where(x => !x.IsBorder && x.DwgId == curDwgId)
                            .Select(x => x.InsertPoint))
                            .ToList();
                        // Only the part before the first '#' of each handle is sent, e.g. '1A2B#3'
                        // becomes '1A2B'.
                        var delSegmentHandles = curDwgSegments.Select(x => x.Handle.Split('#')[0]).ToList();
                        EraseNearestSegments(equipAndAreaTeleps, delSegmentHandles);
                    }
                }
                db.DisableUndoRecording(!isUndoRecording);
                
                //чистка db от удаленных сегментов и пересчитывание длины ЛС (вторая очистка нужна, т.к. иногда удалялись не все)
                if (erasedSegmentHandles.Any())
                    GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.LsDbFilePath, "handle", erasedSegmentHandles, "CommunicLines", "CommunicLine", true, null, false);
                //чистка ls-ов от сегментов удаленных
                lsList.ForEach(x => x.Segments.RemoveAll(y => erasedSegmentHandles.Contains(y.Handle)));
                erasedSegmentHandles.Clear();
                // UpdateLs clears lsNames when done.
                UpdateLs(lsNames, lsList, allTeleports);
            }           
        }

        /// <summary>
        /// Reads the lsName attribute of every CommunicLine whose type is 'address' and loads each
        /// through GenXmlHelper.Read.
        /// </summary>
        public static List<Ls> GetAddressLsList()
        {
            return GenXmlHelper.GetAttrListTagByKey(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine", new KeyValuePair<string, string>("type", "address"), "lsName")
                 .Select(x => GenXmlHelper.Read(x)).ToList();
        }

        /// <summary>
        /// Leaders are updated or deleted for the collected lines, then each line is disposed and
        /// the list emptied, so the lines must not be used after this call.
        /// </summary>
        public static void UpdateLeadForGlobChangCabLines()
        {
            if (ChangedCabLines.Count > 0)
            {
                AcDbHelper.UpdateOrDeleteMLeaders(ChangedCabLines);
                ChangedCabLines.ForEach(x => x.Dispose());
                ChangedCabLines.Clear();
            }
        }

        /// <summary>
        /// Each segment contributes its line length times its drawing's ScaleDwg plus an equal
        /// share of the ls's vertical and teleport lengths; an empty dictionary is returned when
        /// project drawing info is unavailable.
        /// </summary>
        public static Dictionary<string, double> CalcLsLength(string pathToDbFile, List<string> limitLsNames = null, bool isDrawLs = false)
        {
            var lsLengths = new Dictionary<string, double>(); //имя ЛС, длина

            var projectDwgsInfo = DwgHelper.GetProjectDwgsInfo(); //берем на проект, т.к. могут быть ссылки не на одном уровне
            if (projectDwgsInfo == null)
                return lsLengths;
            //определяем "среднюю" длину вертикального участка ЛС
            var lsList = GenXmlHelper.GetLsList(limitLsNames, true, true);
            foreach (var ls in lsList)
            {
                // E.g. vertical 2.5 and teleport 0.5 over 4 segments give round(3.0 * 1000 / 4) =
                // 750 added to each segment; an ls with no segments gets 0.
                var aveLsVert = ls.Segments.Any() ? Math.Round((ls.GetVerticalLength(!isDrawLs) + ls.GetTeleportsLength(!isDrawLs)) * 1000 / ls.Segments.Count()) : 0; //средняя длина вертикального участка на сегмент
                var len = 0.0;
                foreach (var segment in ls.Segments)
                {
                    // First throws if a segment's DwgId is missing from the project drawing info.
                    var scale = projectDwgsInfo.First(x=>x.Id == segment.DwgId).ScaleDwg;
                    var length = segment.Line.Length * scale + aveLsVert;
                    len += length;
                }                
                lsLengths.Add(ls.Name, len);
                //занесение длин ЛС в рамках фитингов, КБ при отрисовке длин
                if (isDrawLs)
                {
                    if (LsLengths.ContainsKey(ls.Name))
                        LsLengths[ls.Name] = len;
                    else
                        LsLengths.Add(ls.Name, len);
                }                
            }
            return lsLengths;
        }

        /// <summary>
        /// Equipment vertical lengths are first added to their connected segments, ObhodInDeep runs
        /// from the start point, and each segment's rounded Length() is written back as its length
        /// attribute in pathToDbFile; errors gathered in ErrorInfo are shown at the end.
        /// </summary>
        public static void CalcLsLengthAccurate(string pathToDbFile, List<string> limitLsNames = null)
        {
            ErrorInfo.Clear();
            var lsList = GenXmlHelper.GetLsList(limitLsNames, true, true);
            // Progress steps are taken after loading box infos, after each ls that has segments
            // and once at the end.
            var meter = new ProgressMeterWrapper(lsList.Count + 1, "Пересчет длины кабеля:");

            var allBoxInfos = GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath, "");
            meter.MeterProgress();
            var allTeleports = GenFittingHelper.GetAllTeleports();
            foreach (var ls in lsList)
            {
                if (ls.Segments.Count == 0)
                    continue;                
                var existingEquip = ls.GetEquipments("", false);
                foreach (var equip in existingEquip.OfType<BaseFullEquipment>())
                {
                    // FilterSegments is set before ConnectedLsSegments is read, so the equipment's
                    // VertLength is added only to segments of this ls.
                    equip.FilterSegments = ls.Segments; //только к конкретному кабелю!
                    equip.ConnectedLsSegments.ForEach(x => x.VertLength += equip.VertLength); //вертикальный эквейп
                }                
                var allEquip = existingEquip.Concat(allBoxInfos).ToList(); //о боксах обновляем, т.к. может быть перемещен их контур
                var lsTeleportsByTelepId = ls.GetTeleports(true, null, allTeleports);
                var segmentsAdr = new List<BaseItemDb>();
                var teleports = lsTeleportsByTelepId.SelectMany(x => x.Value).ToList();                
                var cabStartPoint = ls.GetStartPointObhod(teleports, true);                
                var modLenSegmDic = new Dictionary<string, KeyValuePair<string, string>>(); //handle, (атрибут, значение)
                // A start point equal to the origin means none was found; the traversal is skipped
                // and an empty dictionary is passed on.
                if (!cabStartPoint.Key.IsToleranEqualTo(new Point3d()))
                {
                    var needCheckMainLsWithKrk = ls is Als && existingEquip.Any(x => x is Krk);
                    Algorithms.ObhodInDeep(ls.Name, lsTeleportsByTelepId, cabStartPoint, ls.Segments, segmentsAdr, allEquip, needCheckMainLsWithKrk, false, null, false, true);
                    teleports.ResetIsWatched();   
                    foreach (var segment in ls.Segments)
                    {
                        // Math.Round rounds halves to even and the invariant culture fixes the
                        // format, e.g. 1234.6 is stored as '1235' and 1234.5 as '1234'.
                        var length = Math.Round(segment.Length()).ToString(CultureInfo.InvariantCulture); //учтены еще длины вертикальных с ek-та
                        // A handle already present keeps its first length.
                        if(!modLenSegmDic.ContainsKey(segment.Handle))
                            modLenSegmDic.Add(segment.Handle, new KeyValuePair<string, string>("length", length));
                    }
                }
                GenXmlHelper.SetSegmentsAttrByKeys(pathToDbFile, ls.Name, modLenSegmDic, false);                
                meter.MeterProgress();
            }
            meter.MeterProgress();
            meter.Stop();
            ErrorInfo.ShowErrorsIfHas("В ходе пересчета длины кабеля найдены ошибки", true, true);
            return;
        }

        /// <summary>
        /// A TelepId group is included for an ls when any teleport in it connects to a segment of
        /// that ls; with justConnectedTeleps the group keeps only those connected teleports,
        /// otherwise the whole group, and teleports of the current drawing are loaded too.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<Teleport>>> GetLsTeleportsDict(List<Ls> lsList, bool justConnectedTeleps = true)
        {
            Dictionary<string, Dictionary<string, List<Teleport>>> lsTeleports = new Dictionary<string, Dictionary<string, List<Teleport>>>();
            var allSegments = lsList.SelectMany(x => x.Segments).ToList();
            // IsEnableLineIfErased is set to false on every segment of the passed ls objects, and
            // the change stays on them after return.
            allSegments.ForEach(x => x.IsEnableLineIfErased = false);
            var segmDwgIds = allSegments.Select(x => x.DwgId).Distinct().ToList();
            if(!justConnectedTeleps)
            {
                var curDwgId = DwgHelper.GetDwgId();
                if (!segmDwgIds.Contains(curDwgId))
                    segmDwgIds.Add(curDwgId);
            }
            var teleports = GenFittingHelper.GetAllTeleports(segmDwgIds);
            var allGroupTelepsDict = teleports.GroupBy(t => t.TelepId).ToDictionary(group => group.Key, group => group.ToList());
            // Each teleport is limited to segments on its own drawing before ConnectedLsSegments
            // is queried below.
            teleports.ForEach(x => x.FilterSegments = allSegments.Where(y => y.DwgId == x.DwgId).ToList());
            foreach (var ls in lsList)
                lsTeleports.Add(ls.Name, allGroupTelepsDict.Where(kv => kv.Value.Any(y => y.ConnectedLsSegments.Any(x => x.LsName == ls.Name))).ToDictionary(x => x.Key, z =>
                z.Value.Where(y => !justConnectedTeleps || y.ConnectedLsSegments.Any(x => x.LsName == ls.Name)).ToList()));               
             return lsTeleports;
        }

        /// <summary>
        /// For address type with a non-empty ppkNum, tries firstName when given, then defLsNameText
        /// + ppkNum + '.' + i, returning the first name not busy; e.g. 'K-', '2' with busy
        /// ['K-2.1'] gives 'K-2.2'. Null if i from 1 to 9999 are all busy; other cases defer to
        /// Ls.GetFreeName.
        /// </summary>
        public static string GetFreeLsNameEquip(string defLsNameText, string lsType, string ppkNum, string firstName = "",
            bool isUserLsName = false, List<string> busyNames = null, BaseNamedEquipment equip = null)
        {
            if (ppkNum != "" && lsType == "address")
            {                
                if (equip != null)
                {
                    if (busyNames == null)
                        busyNames = new List<string>();
                    // Names on occupied address ports of the equipment's ImageMate items count as
                    // busy; when the caller passed busyNames, they are appended to that same list.
                    var lsNames = equip.ImageMate.OfType<IPortConnectible>().SelectMany(x => x.GetPorts())
                        .Where(x => !x.IsFree && x.SupportedLsTypes.Contains("address")).Select(x=>x.ConnectedLsName);
                    busyNames.AddRange(lsNames);
                }
                for (int i = 0; i < 10000; i++)
                {
                    bool isBusy = false;
                    var freeName = "";
                    if (i == 0)
                    {
                        if (firstName != "")
                            freeName = firstName;
                        else
                            continue;
                    }
                    else
                        freeName = (defLsNameText + ppkNum + "." + i).Trim(); //если без trim то "КРУСН-48 90-1.1 "
                    if (busyNames != null && busyNames.Contains(freeName))
                        isBusy = true;
                    if (!isBusy)
                        return freeName;
                }
            }
            else
                return Ls.GetFreeName(lsType, busyNames, "", isUserLsName);
            return null;
        }

        /// <summary>
        /// Sends a text name, a list of the insert points and the segment handles joined by '##' to
        /// the LISP function called through Application.Invoke; nothing is sent when either list is
        /// empty.
        /// </summary>
        public static void EraseNearestSegments(List<Point3d> equipInsPoints, List<string> segmHandles)
        {
            if (equipInsPoints.Any() && segmHandles.Any())
            {
                var rb = new ResultBuffer(new TypedValue((int)LispDataType.Text, "c:rc-delete-usik"), 
                    new TypedValue((int)LispDataType.ListBegin));
                foreach (var ip in equipInsPoints)
                    rb.Add(new TypedValue((int)LispDataType.Point3d, ip));
                rb.Add(new TypedValue((int)LispDataType.ListEnd));
                rb.Add(new TypedValue((int)LispDataType.Text, String.Join("##", segmHandles.ToArray())));
                Application.Invoke(rb);
                rb.Dispose();
            }
        }
    }
}
