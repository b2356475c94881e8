/*
 * Models one communication line: its drawing segments, the equipment that the database links to
 * the line's Name, and the teleports that join segments across points or drawings. Equipment, the
 * main device and the teleport dictionary are each loaded lazily and cached on the instance, so
 * repeated calls reuse the first result. Routines that follow the line pick a start point, either
 * the main device's insertion point or a segment point from MyExtensions.PointFrequence. They then
 * run Algorithms.ObhodInDeep, which sets watched flags on segments and teleports, and afterwards
 * reset those flags for the next traversal. Renumber builds on GetEquipSequence to rename devices
 * in traversal order. The remaining members serialize the line to XML, update or delete its
 * database records keyed by Name, and compute lengths.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.Names;
using static ModulesLibrary.Names.TypicalFloorsData;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Пространство имен содержит элементы для работы с линией связи в целом и трасса как элемент
/// </summary>
namespace ModulesLibrary.LsItems
{
    /// <summary>
    /// Линия связи
    /// </summary>
    public class Ls
    {
        /// <summary>
        /// Cache behind MainEquip. It is filled on the first successful lookup, and no member shown
        /// here clears it, including InitEquipInfo.
        /// </summary>
        private BaseItemDb _maintEquip;

        /// <summary>
        /// Cache of teleports grouped by TelepId, built by GetTeleports on the first call made
        /// while Segments is non-empty. Later calls return this same dictionary whatever arguments
        /// they pass.
        /// </summary>
        private Dictionary<string, List<Teleport>> _teleportDict;

        /// <summary>
        /// Equipment loaded by GetEquipments for this line's Name. Null means not loaded yet, and
        /// InitEquipInfo sets it back to null to force a fresh read.
        /// </summary>
        private List<BaseItemDb> _equipments;

        /// <summary>
        /// Смотрели линия или еще нет
        /// </summary>
        public bool IsWatched { get; set; } = false;

        /// <summary>
        /// Пользовательское имя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Системное имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Тип
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// дескриптор Главного ОУ
        /// </summary>
        public string MainHandle { get; set; }

        /// <summary>
        /// ID копии
        /// </summary>
        public string CopyGroupId { get; set; }

        /// <summary>
        /// Путь к БД
        /// </summary>
        public string DbLsPath { get; set; }

        /// <summary>
        /// Загружен из базы в первую очередь
        /// </summary>
        public bool IsPriorUserLsName { get; set; } = false;
        /// <summary>
        /// Сегменты линии связи
        /// </summary>
        public List<LsSegment> Segments { get; set; } = new List<LsSegment>();

        /// <summary>
        /// Если линия связи зарезервированная - то какие адреса под нее
        /// </summary>
        public List<int> AddressReserve { get; set; } = new List<int>();

        /// <summary>
        /// "Инициализация объекта линии связи
        /// </summary>
        /// <param name="userName">Пользовательское имя линии связи</param>
        /// <param name="name">Системное имя линии связи</param>
        /// <param name="type">Тип линии связи</param>
        /// <param name="mainHandle">Главное управляющее устройство</param>
        /// <param name="copyGroupId">ID копии</param>
        /// <param name="segments">Сегменты линии связи</param>
        /// <param name="isInitSegments">Инициализировать все сегменты как объект  Autocad</param>
        /// <param name="isPriorUserLsName">Загружен из базы в первую очередь</param>
        /// <param name="addressReserve">Дополнительный адрес</param>
        public Ls(string userName, string name, string type, string mainHandle = "", string copyGroupId = "", List<LsSegment> segments = null, bool isInitSegments = true,
            bool isPriorUserLsName = false, string addressReserve = "")
        {
            UserName = userName;
            Name = name;
            Type = type;
            MainHandle = mainHandle;
            CopyGroupId = copyGroupId;
            IsPriorUserLsName = isPriorUserLsName;
            // The reserved addresses arrive as text and are converted into the integer list by the
            // StrRangeToInt extension.
            AddressReserve = addressReserve.StrRangeToInt();
            // When no segments are passed, Segments keeps its initializer, so it is an empty list
            // rather than null after construction.
            if (segments != null)
            {
                // The caller's list is stored by reference, so the RemoveAll below also removes
                // entries from the list the caller holds.
                Segments = segments;
                if (isInitSegments)
                {
                    AcDbHelper.InitLines(Segments);
                    // Segments for which InitLines attached no line object (_line still null) are
                    // dropped. This leaves only segments with geometry for the later point and
                    // teleport code.
                    Segments.RemoveAll(x => x._line == null);
                }
            }
        }

        public void InitEquipInfo()
        {
            // Only the equipment cache is cleared, so the next GetEquipments call reads the
            // database again.
            _equipments = null;
        }

        public string GetIdSameEquipPrefix()
        {
            // Als lines always use the user name.
            if (this is Als)
            {
                return UserName;
            }

            // The main device is left out so that its own naming does not affect the shared
            // prefix.
            var equip = GetEquipments().Except(new List<BaseItemDb> { MainEquip });
            var prefixes = equip.Select(x => x.ModelPositName("").PrefixPosName().ToString()).Distinct().ToList();
            // A single distinct prefix among the other devices is returned as is. With several
            // prefixes, or with no devices besides the main one (count 0), the user name is
            // returned instead.
            if (prefixes.Count() == 1)
            {
                return prefixes.First();
            }

            return UserName;
        }

        /// <summary>
        /// Главное устройство линии связи
        /// </summary>
        public BaseItemDb MainEquip
        {
            get
            {
                if (_maintEquip == null)
                {
                    // The rule for picking the main device depends on the line Type, and the first
                    // matching device in equipment order wins.
                    if (Type == "address")
                    {
                        _maintEquip = GetEquipments().FirstOrDefault(x => x.IsMainAddressEquip);
                    }
                    else if (Type == "interface_usb")
                    {
                        _maintEquip = GetEquipments().FirstOrDefault(x => x.IsPс);
                    }
                    else if (Type == "feedback")
                    {
                        _maintEquip = GetEquipments().FirstOrDefault(x => x.IsSonarMainEquip || x.Article == "$$$1004");
                    }
                    else if (Type == "notif_voice")
                    {
                        _maintEquip = GetEquipments().FirstOrDefault(x => x.IsSonarMainEquip);
                    }
                    else if (Type == "notif_voice_low")
                    {
                        _maintEquip = GetEquipments().FirstOrDefault(x => x.IsMro);
                    }
                    else if (Type != "address")
                    {
                        // Fallback for all other types: the first BaseFullEquipment flagged
                        // IsAddress. A null result is not remembered, so the search repeats on
                        // each get until a device matches.
                        _maintEquip = GetEquipments().OfType<BaseFullEquipment>().FirstOrDefault(x => x.IsAddress);
                    }
                }

                return _maintEquip;
            }
        }

        /// <summary>
        /// Если хвост одного прибора
        /// </summary>
        /// <param name="compareLs"></param>
        /// <param name="equipHandles"></param>
        /// <returns></returns>
        public bool IsCompositEqual(Ls compareLs, List<string> equipHandles)
        {
            // если: совпал адрес, сегменты(5), состав (устройства)
            // то: линия может быть одной
            if (compareLs == null)
            {
                return false;
            }

            // The checks run from cheapest to costliest: Name, then segment count, then segment
            // handles, then equipment. The first mismatch returns false.
            if (Name != compareLs.Name)
            {
                return false;
            }

            if (Segments.Count != compareLs.Segments.Count)
            {
                return false;
            }

            var segmHandles = compareLs.Segments.Select(x => x.Handle);
            // Every handle of this line must occur among the other line's segment handles.
            // Together with the equal count, this makes the segment sets match when there are no
            // duplicate handles.
            if (Segments.Any(segm => !segmHandles.Contains(segm.Handle)))
            {
                return false;
            }

            var equips = GetEquipments();

            // Equipment is compared with the caller's handle list rather than with compareLs, so
            // the caller decides which devices belong to the other line.
            if (equips.Count != equipHandles.Count)
            {
                return false;
            }

            if (equips.Any(equip => !equipHandles.Contains(equip.Handle)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Используются ли выделенные для линии адреса другими ЛС
        /// </summary>
        /// <param name="newAddressReserve"></param>
        /// <param name="allLsAddress"></param>
        /// <returns></returns>
        public List<int> GetBusyAddress(List<int> newAddressReserve, out List<int> allLsAddress)
        {
            // Collects the trailing number of every position name of every named device except the
            // one whose handle equals MainHandle. If LastNum yields 5 and 7, allLsAddress is [5,
            // 7], and a request of [7, 8] returns [7]. Intersect also drops duplicate numbers.
            allLsAddress = GetEquipments().OfType<BaseNamedEquipment>().Where(x => x.Handle != MainHandle)
                .SelectMany(x => x.PositionNames().Where(y => y.LastNum() != null).Select(y => y.LastNum().Value)).ToList();
            return allLsAddress.Intersect(newAddressReserve).ToList();
        }

        /// <summary>
        /// Определить состав линии, начиная с любого ОУ в линии и находить концевик
        /// НЕ ИСПОЛЬЗОВАТЬ ПРИ ПОЛУЧЕНИИ ТРАССЫ
        /// </summary>
        public List<BaseItemDb> GetEquipSequence(Dictionary<Point3d, string> drawSegmPointsInfo, List<BaseEquipment> allEquips = null,
            List<Box> allBox = null, List<Box> boxSequence = null, string positType = "", bool isCabChanging = true, Dictionary<string, List<Teleport>> telepsLs = null)
        {
            List<BaseItemDb> sequenceEquip = null;
            // A supplied allEquips list replaces the database list, and positType applies only
            // when the database list is used.
            sequenceEquip = allEquips == null ? GetEquipments(positType).ToList() : allEquips.OfType<BaseItemDb>().ToList();
            if (sequenceEquip.Count == 1)
            {
                // A lone device is recorded as the last item on its branch for this line before
                // any traversal.
                sequenceEquip.First().LsNamesIsLastItemOnBranch.Add(Name);
            }

            // With at most one device and no box collection requested there is nothing to order,
            // so the list (possibly empty) is returned directly.
            if (sequenceEquip.Count <= 1 && boxSequence == null) return sequenceEquip;

            // Teleports passed in by the caller are reused. Otherwise GetTeleports is asked for
            // connected teleports only when isCabChanging is false.
            var teleports = telepsLs ?? GetTeleports(!isCabChanging);

            KeyValuePair<Point3d, string> drawingSegmentPoint = new KeyValuePair<Point3d, string>();

            var isActiveSegm = false;
            // Stage one: the first entry whose point lies at an end of a segment in the same
            // drawing (matched by DwgId) becomes the traversal start.
            foreach (var drawingSegmentPoint0 in drawSegmPointsInfo)
            {
                bool isAnyPointOnEnd = Segments.Where(x => x.DwgId == drawingSegmentPoint0.Value).Select(x => x.Line).IsAnyPointOnEnd(new List<Point3d> { drawingSegmentPoint0.Key });
                if (isAnyPointOnEnd)
                {
                    isActiveSegm = true;
                    drawingSegmentPoint = drawingSegmentPoint0;
                    break;
                }
            }

            // Поиск на середине
            if (!isActiveSegm)
            {
                // Stage two runs only when no end point matched, and accepts a point lying
                // anywhere on a segment of the same drawing.
                foreach (var drawingSegmentPoint0 in drawSegmPointsInfo)
                {
                    var lses = Segments.Where(x => x.DwgId == drawingSegmentPoint0.Value).Select(x => x.Line).ToList();
                    foreach (var ls in lses)
                    {
                        if (ls.IsPointOnLine(drawingSegmentPoint0.Key))
                        {
                            isActiveSegm = true;
                            drawingSegmentPoint = drawingSegmentPoint0;
                            break;
                        }

                        if (isActiveSegm)
                        {
                            break;
                        }
                    }
                }
            }

            // Поиск по тепелепортам
            if (!isActiveSegm && teleports.Count > 0)
            {
                // Stage three accepts a point that coincides, within tolerance, with a connection
                // point of a teleport from the same drawing.
                foreach (var drawingSegmentPoint0 in drawSegmPointsInfo)
                {
                    bool isAnyTeleport = teleports.Values.Any(telepTeleport => telepTeleport.Any(x => x.DwgId == drawingSegmentPoint0.Value && x.ConnectionPoints(drawSegmPointsInfo.Keys.ToList()).Any(y => y.IsToleranEqualTo(drawingSegmentPoint0.Key))));
                    if (isAnyTeleport)
                    {
                        isActiveSegm = true;
                        drawingSegmentPoint = drawingSegmentPoint0;
                    }

                    if (isActiveSegm) break;
                }

            }

            // Only Als lines and interface_485 lines that contain IEquipTelep devices take the
            // extra stage below. The combined flag is also passed on to the traversal.
            var isAddrEquipType = this is Als;
            var isNetv485EquipType = this.Type == "interface_485";
            var isAddrNetv485EquipType = isAddrEquipType || isNetv485EquipType;
            var isercheisIEquipTelep = sequenceEquip.Any(x => x is IEquipTelep);
            var isIisIEquipTelep = isAddrNetv485EquipType && isercheisIEquipTelep;
            if (isIisIEquipTelep)
            {
                // Devices are grouped by TelepId, and the stage runs only when some TelepId is
                // shared by two or more devices.
                var telepsEquipById = Enumerable.OfType<IEquipTelep>(sequenceEquip).GroupBy(x => x.TelepId).ToDictionary(group => group.Key, group => group.ToList());
                if (telepsEquipById.Any(x => x.Value.Count > 1))
                {
                    // If an earlier stage already set isActiveSegm, this loop checks only the
                    // first entry, replacing the chosen point when that entry matches a device
                    // connection point.
                    foreach (var drawingSegmentPoint0 in drawSegmPointsInfo)
                    {
                        var isAnyEquipPoint = telepsEquipById.Values.Any(telepEquips => telepEquips.Any(x => x.DwgId == drawingSegmentPoint0.Value && x.ConnectionPoints(drawSegmPointsInfo.Keys.ToList()).Any(y => y.IsToleranEqualTo(drawingSegmentPoint0.Key))));
                        if (isAnyEquipPoint)
                        {
                            isActiveSegm = true;
                            drawingSegmentPoint = drawingSegmentPoint0;
                        }

                        if (isActiveSegm) break;
                    }
                }
            }

            if (!isActiveSegm)
            {
                // When no stage finds a start, an empty list is returned rather than null.
                return new List<BaseItemDb>();
            }
            var equipSequence = new List<BaseItemDb>();

            if (allBox != null)
            {
                // Boxes are added as candidates so the traversal can pass through them. They are
                // filtered out of the returned list further down.
                sequenceEquip.AddRange(allBox);
            }

            // The traversal appends devices to equipSequence in the order they are reached from
            // drawingSegmentPoint.
            Algorithms.ObhodInDeep(Name, teleports, drawingSegmentPoint, Segments, equipSequence, sequenceEquip, isIisIEquipTelep, false, null, isCabChanging, true, false);
            // The traversal leaves watched flags set on segments and on the cached teleports.
            // Clearing them here lets the next traversal on the same objects start fresh.
            Segments.ResetIsWatched();
            teleports.SelectMany(teleportInfo => teleportInfo.Value).ResetIsWatched();
            // Boxes met during the traversal are appended to the caller's boxSequence, skipping
            // boxes it already holds.
            boxSequence?.AddRange(equipSequence.Except(boxSequence).OfType<Box>());
            return equipSequence.Where(x => !(x is Box)).ToList();
        }

        /// <summary>
        /// Перенумеровать устройства
        /// </summary>
        /// <returns></returns>
        public virtual bool Renumber(List<Box> allBox = null, List<Box> boxSequence = null, bool isReorder = false, List<Ls> samePrefixEquipLs = null, List<string> busyNames = null, bool boxRenumOnly = false)
        {
            // In box-only mode no devices are passed, so the traversal only fills boxSequence.
            var allEquips = boxRenumOnly ? new List<BaseItemDb>() : GetEquipments();
            // With isWatchMain true, the start is the main device's insertion point whenever a
            // main device exists and the line has segments.
            KeyValuePair<Point3d, string> mainPointInfo = GetStartPointObhod2(MainEquip, true);
            // Only NOADDRESS devices are ordered. Passing isCabChanging false makes
            // GetEquipSequence request connected teleports only.
            List<BaseNamedEquipment> orderedEquips = GetEquipSequence(
                    new Dictionary<Point3d, string> { { mainPointInfo.Key, mainPointInfo.Value } },
                    allEquips.OfType<BaseNamedEquipment>().Where(x => x.PositType == PositionTypes.NOADDRESS)
                        .OfType<BaseEquipment>().ToList(),
                allBox, boxSequence, "", false)
                .OfType<BaseNamedEquipment>().ToList();

            if (boxRenumOnly)
            {
                return true;
            }

            // Главное упр. имеет го же префикса
            if (MainEquip != null)
            {
                // The main device is excluded so that it keeps its own name.
                orderedEquips.RemoveAll(x => x.Handle == MainEquip.Handle);
            }

            if (orderedEquips.Any())
            {
                List<int> allNums = new List<int>();
                string prefix = string.Empty;
                // Every device must end in a number and share one prefix. For example, D3 and D4
                // give prefix "D", while D3 followed by E4 logs an error and returns false before
                // any device is renamed.
                foreach (var equip in orderedEquips)
                {
                    var num = equip.FirstPositionName.LastNum();
                    if (num == null)
                    {
                        ErrorInfo.Add("У позиционного обозначения устройства " + equip.FirstPositionName + " не найден порядковый номер");
                        return false;
                    }

                    allNums.Add(num.Value);

                    var equipPrefix = equip.FirstPositionName.RemoveFromEnd(num.ToString());

                    if (prefix == string.Empty)
                    {
                        prefix = equipPrefix;
                    }
                    else if (prefix != equipPrefix)
                    {
                        ErrorInfo.Add("Не у всех перенумеруемых устройства на линии связи " + UserName + " совпадают префиксы: (" + equipPrefix + " ≠ " + prefix + ")");
                        return false;
                    }
                }

                var newEquipNames = new Dictionary<string, string>();
                if (isReorder)
                {
                    // Reorder mode reuses the existing numbers, sorted, along the traversal order.
                    // Devices met in the order D7, D2, D5 get numbers [2, 5, 7], so they become
                    // D2, D5 and D7 in that order.
                    allNums = allNums.OrderBy(x => x).ToList();
                    for (int i = 0; i < orderedEquips.Count; i++)
                    {
                        newEquipNames.Add(orderedEquips[i].Handle, prefix + allNums[i]);
                    }
                }
                else
                {
                    // Devices on same-prefix lines not yet marked IsWatched are excluded from the
                    // taken names below, so their current names do not block numbers here.
                    var sameFrefixEquip = samePrefixEquipLs == null ? new List<BaseItemDb>() : samePrefixEquipLs.Where(x => !x.IsWatched).SelectMany(x => x.GetEquipments()).ToList();

                    // Taken names are the first position names of all non-ADDRESS devices in the
                    // database that start with the prefix, excluding this line's devices and the
                    // excluded lines above.
                    var allPositionNames = GenXmlHelper.GetEquipments()
                        .OfType<BaseNamedEquipment>().Where(x => x.PositType != PositionTypes.ADDRESS && x.FirstPositionName.StartsWith(prefix)
                        && !orderedEquips.Concat(sameFrefixEquip).Contains(x)).Select(x => x.FirstPositionName).ToList();

                    var prefixEquipNames = new List<string>();
                    var busyNames2 = new List<string>();
                    for (var j = 0; j < orderedEquips.Count; j++)
                    {
                        // Each device gets the smallest free number from 1 that is neither taken
                        // nor already handed out. With prefix "D", three devices and taken names
                        // D1 and D3, the results are D2, D4 and D5. If no number below 100000 is
                        // free, that device gets no entry.
                        for (int i = 1; i < 100000; i++)
                        {
                            var newName = prefix + i;
                            if (allPositionNames.Contains(newName))
                            {
                                if (!busyNames2.Contains(newName))
                                {
                                    busyNames2.Add(newName);
                                }
                                continue;
                            }

                            if (prefixEquipNames.Contains(newName))
                            {
                                continue;
                            }

                            newEquipNames.Add(orderedEquips[j].Handle, newName);
                            prefixEquipNames.Add(newName);
                            break;
                        }
                    }

                    var allBusyNames = busyNames2;
                    // Names held by this line's devices, and by all devices on the same-prefix
                    // lines (watched or not), are not reported as conflicts.
                    List<string> existNames = samePrefixEquipLs != null ? samePrefixEquipLs.SelectMany(x => x.GetEquipments()).Concat(allEquips).OfType<BaseNamedEquipment>().Select(y => y.FirstPositionName).ToList() : new List<string>();

                    busyNames2 = allBusyNames.Except(existNames).ToList();
                    if (busyNames2.Any())
                    {
                        // The remaining taken names that blocked numbering are appended to the
                        // caller's busyNames list, when one is given.
                        busyNames?.AddRange(busyNames2);
                    }
                }

                // Only BaseFullEquipment devices receive the names computed here.
                orderedEquips.OfType<BaseFullEquipment>().SetPositNames(newEquipNames, false, true);
            }

            return true;
        }

        /// <summary>
        /// Сформировать линию связи в xml
        /// </summary>
        /// <returns></returns>
        public XElement ToXelement()
        {
            // The attribute names here match those used by the database helpers, for example
            // lsName in UpdateInDb and GetFreeName.
            var xml = new XElement("CommunicLine", new XAttribute("lsName", Name),
                new XAttribute("userLsName", UserName), new XAttribute("type", Type),
                new XAttribute("handleMainEqip", MainHandle));
            if (IsPriorUserLsName)
            {
                // Optional attributes are written only when set, so default lines keep a shorter
                // element.
                xml.SetAttributeValue("isPriorUserLsName", IsPriorUserLsName);
            }
            if (CopyGroupId != string.Empty)
            {
                xml.SetAttributeValue("copyGroupId", CopyGroupId);
            }

            foreach (var segment in Segments)
            {
                // AddFirst puts each segment before the previous one, so segment elements appear
                // in reverse order of Segments.
                xml.AddFirst(segment.ToXelement());
            }

            return xml;
        }

        /// <summary>
        /// False for address and the listed interface types, and false for every type when
        /// BaseTypicalFloor.HasUserLsMask is false.
        /// </summary>
        public bool HasUserLsMask => !(Type == "address" || Type == "interface_485" || Type == "interface_eth" || Type == "interface_usb" ||
                                       Type == "interface_wiegand" || !BaseTypicalFloor.HasUserLsMask);

        /// <summary>
        /// Атрибут для дерева
        /// </summary>
        public XElement TreeXElement()
        {
            // The uid is derived from the system Name, and lines built here are always marked
            // non-virtual.
            return new XElement("ls", new XAttribute("type", Type), new XAttribute("lsName", Name),
                new XAttribute("userlsName", UserName), new XAttribute("uid", UidHelper.GetUid(Name)),
                new XAttribute("isVirt", false));
        }

        /// <summary>
        /// Словарь интеллектуальных телепортов на линии
        /// </summary>
        public Dictionary<string, List<Teleport>> GetTeleports(bool justConnectedTeleps = false, List<Point3d> eraseCabPoint = null, List<Teleport> allTeleports = null)
        {
            // Teleports supplied by the caller are reset first, whether or not they end up in the
            // result.
            allTeleports?.ForEach(x => x.Reset());
            var dwgIds = Segments.Select(x => x.DwgId).Distinct().ToList();
            if (!justConnectedTeleps)
            {
                // Unless only connected teleports are wanted, the current drawing is searched even
                // when the line has no segment in it.
                var dwgId = DwgHelper.GetDwgId();
                if (!dwgIds.Contains(dwgId))
                {
                    dwgIds.Add(dwgId);
                }
            }

            var teleports = allTeleports == null ? GenFittingHelper.GetAllTeleports(dwgIds) : allTeleports.Where(x => dwgIds.Contains(x.DwgId)).ToList();

            foreach (var teleport in teleports)
            {
                // Each teleport is handed this line's segments from its own drawing. This runs on
                // every call, even when the cached dictionary is returned.
                teleport.FilterSegments = Segments.Where(x => x.DwgId == teleport.DwgId).ToList();
            }

            if (_teleportDict == null && Segments.Any())
            {
                // The dictionary is built only once. Later calls change only the reset and
                // FilterSegments steps above, not which teleports are listed.
                Segments.ForEach(x => x.IsEnableLineIfErased = false);

                // Candidate points are the distinct segment start and end points, plus any points
                // passed in eraseCabPoint.
                var points = Segments.Select(x => x.Line.StartPoint).Concat(Segments.Select(x => x.Line.EndPoint)).Distinct().ToList();
                if (eraseCabPoint != null)
                {
                    points.AddRange(eraseCabPoint);
                }

                // A TelepId qualifies when any teleport with that id has a connection point within
                // tolerance of a candidate point.
                var teleportIds = teleports.Where(x => x.ConnectionPoints().Any(y => points.Any(z => y.IsToleranEqualTo(z)))).Select(x => x.TelepId).Distinct();
                _teleportDict = new Dictionary<string, List<Teleport>>();
                foreach (var telepId in teleportIds)
                {
                    // Each entry holds every teleport sharing the id, from any drawing searched.
                    // In connected-only mode it keeps just the teleports touching a candidate
                    // point.
                    _teleportDict.Add(telepId, teleports.Where(x => x.TelepId == telepId && (!justConnectedTeleps || points.Any(y => x.ConnectionPoints().Any(z => z.IsToleranEqualTo(y))))).ToList());
                }
            }

            if (_teleportDict == null)
            {
                // A line without segments gets an empty dictionary, which is then cached and
                // returned by later calls.
                _teleportDict = new Dictionary<string, List<Teleport>>();
            }

            return _teleportDict;
        }

        /// <summary>
        /// Объединить с другой линией связи
        /// </summary>
        public virtual void Join(Ls lsSlave, Line drawingLine, string dwgId)
        {
            GenXmlHelper.Join(this, lsSlave, drawingLine, dwgId);
        }

        /// <summary>
        /// Удалить сегмент линии связи из БД
        /// </summary>
        public void Remove(LsSegment segment)
        {
            // Only the database record is removed; the segment stays in the in-memory Segments
            // list.
            GenXmlHelper.DeleteSegmemntLsDb(GlobalNames.LsDbFilePath, Name, segment.Handle);
        }

        /// <summary>
        /// Удалить линию связи из БД
        /// </summary>
        public void DeleteFromDb()
        {
            // Removes the line record, then clears the line name from the ports of its devices.
            // For Als lines it also restores default position names on the full devices.
            GenXmlHelper.DeleteLsFromDb(GlobalNames.LsDbFilePath, Name);
            var equipments = GetEquipments();
            GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, string.Empty, Name, equipments);
            if (this is Als)
            {
                equipments.OfType<BaseFullEquipment>().SetDefaultPositNames(true);
            }
        }

        /// <summary>
        /// Получить начальную точку обхода
        /// </summary>
        public KeyValuePair<Point3d, string> GetStartPointObhod(List<Teleport> teleps, bool isGetError = false)
        {
            if (MainHandle != string.Empty && Segments.Any())
            {
                var mainEquip = GenXmlHelper.GetItemByHandle(MainHandle, GlobalNames.EquipDbFilePath, false, false);
                if (mainEquip != null)
                {
                    // The main device counts only when its insertion point lies at an end of a
                    // segment from the same drawing.
                    bool isMainConnected = Segments.Where(x => x.DwgId == mainEquip.DwgId).Select(x => x.Line).IsAnyPointOnEnd(new List<Point3d> { mainEquip.InsertPoint });
                    if (isMainConnected)
                    {
                        return new KeyValuePair<Point3d, string>(mainEquip.InsertPoint, mainEquip.DwgId);
                    }

                    if (isGetError)
                    {
                        ErrorInfo.Add("Ни один сегмент линии связи " + UserName + " не подключен к ПКП.  Проверьте подключение ПКП и адресного шлейфа");
                    }
                }
                else if (isGetError)
                {
                    ErrorInfo.Add("Не найден ПКП для линии связи " + UserName + ". Вставьте данный ПКП на чертеж.");
                }
            }

            // Fallback start: segment points in ascending Cnt order, skipping any point that
            // coincides with a teleport connection point in the same drawing. The first remaining
            // point is used.
            foreach (var pointCntInfo in MyExtensions.PointFrequence(Segments).OrderBy(kvp => kvp.Cnt))
            {
                if (!teleps.Any(x => x.ConnectionPoints().Any(y => y.IsToleranEqualTo(pointCntInfo.InsertPoint) && pointCntInfo.DwgId == x.DwgId)))
                {
                    return new KeyValuePair<Point3d, string>(pointCntInfo.InsertPoint, pointCntInfo.DwgId);
                }
            }

            // With no usable point, the default point and an empty drawing id are returned, and
            // callers receive them as is.
            return new KeyValuePair<Point3d, string>(default(Point3d), string.Empty);
        }

        /// <summary>
        /// Получить начальную точку обхода с учетом главного устройства
        /// </summary>
        public KeyValuePair<Point3d, string> GetStartPointObhod2(BaseItemDb mainEquip, bool isWatchMain, List<Teleport> teleps = null)
        {
            // Unlike GetStartPointObhod, the main device's connection to a segment is not checked
            // here.
            if (isWatchMain && mainEquip != null && Segments.Any())
            {
                return new KeyValuePair<Point3d, string>(mainEquip.InsertPoint, mainEquip.DwgId);
            }

            var pointsInfo = MyExtensions.PointFrequence(Segments).OrderBy(kvp => kvp.Cnt).ToList();
            if (teleps != null)
            {
                // Teleport filtering applies only when teleps is given.
                foreach (var pointCntInfo in pointsInfo)
                {
                    if (!teleps.Any(x => x.ConnectionPoints().Any(y => y.IsToleranEqualTo(pointCntInfo.InsertPoint) && pointCntInfo.DwgId == x.DwgId)))
                    {
                        return new KeyValuePair<Point3d, string>(pointCntInfo.InsertPoint, pointCntInfo.DwgId);
                    }
                }
            }

            if (pointsInfo.Any())
            {
                // If every point touches a teleport, or teleps is null, the point with the
                // smallest Cnt is used anyway.
                return new KeyValuePair<Point3d, string>(pointsInfo.First().InsertPoint, pointsInfo.First().DwgId);
            }

            return new KeyValuePair<Point3d, string>(default(Point3d), string.Empty);
        }

        /// <summary>
        /// Обновить атрибут линии связи в БД
        /// </summary>
        public void UpdateInDb(string attrName, string attrValue, bool createIfNotExist = false)
        {
            // Sets one attribute on the CommunicLine element whose lsName equals Name.
            // createIfNotExist is passed through to the helper.
            GenXmlHelper.SetAttrByKey(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>(attrName, attrValue),
                new KeyValuePair<string, string>("lsName", Name), "CommunicLines", "CommunicLine", createIfNotExist, false);
        }

        /// <summary>
        /// Обновить атрибуты линии связи в БД
        /// </summary>
        public void UpdateInDb(Dictionary<string, string> attrKeyValueDict, bool createIfNotExist = false)
        {
            GenXmlHelper.SetAttrsByKey(GlobalNames.LsDbFilePath, attrKeyValueDict,
                new KeyValuePair<string, string>("lsName", Name), "CommunicLines", "CommunicLine", createIfNotExist);
        }

        /// <summary>
        /// Получить сегменты линии связи между блоками
        /// </summary>
        public string GetLsSegmBetwBlocks(string segmHandle, KeyValuePair<Point3d, string> point1, KeyValuePair<Point3d, string> point2, string dwgPath)
        {
            var segmHandles = new List<string>();
            var equipments = GetEquipments();
            // Only teleports connected to the line are requested, unless _teleportDict was already
            // cached by an earlier call.
            var teleports = GetTeleports(true);
            // A traversal from point1 collects segments. If it collects none, the flags are reset
            // and point2 is tried; if that also yields none, the input handle is returned alone.
            var segmentsFromFirst = Algorithms.ObhodInDeep(Name, teleports, point1, Segments, new List<BaseItemDb>(), equipments, false, true, null, false, false, false);
            if (segmentsFromFirst.Count == 0)
            {
                Segments.ResetIsWatched();
                teleports.SelectMany(teleportInfo => teleportInfo.Value).ResetIsWatched();
                var segmentsFromSecond = Algorithms.ObhodInDeep(Name, teleports, point2, Segments, new List<BaseItemDb>(), equipments, false, true, null, false, false, false);
                if (segmentsFromSecond.Count == 0)
                {
                    return segmHandle;
                }

                segmHandles.AddRange(segmentsFromSecond.Select(x => x.Handle).ToList());
            }
            else
            {
                segmHandles.AddRange(segmentsFromFirst.Select(x => x.Handle).ToList());
            }

            Segments.ResetIsWatched();
            teleports.SelectMany(teleportInfo => teleportInfo.Value).ResetIsWatched();
            // Handles are joined with "||", so segments A1 and B2 give "A1||B2".
            return string.Join("||", segmHandles.ToArray());
        }

        /// <summary>
        /// Устройства на линии связи
        /// </summary>
        public List<BaseItemDb> GetEquipments(string positType = "", bool isReadSpeshInfo = false)
        {
            if (_equipments == null)
            {
                // The positType and isReadSpeshInfo of the first call are the values used for the
                // database read. Later calls reuse that list and only filter it.
                _equipments = GenXmlHelper.GetEquipmentByLsName(Name, positType, isReadSpeshInfo);
            }

            if (positType != string.Empty)
            {
                // Only BaseNamedEquipment devices can match a non-empty positType, so other device
                // kinds are left out of the filtered result.
                return _equipments.OfType<BaseNamedEquipment>().Where(x => x.PositType == positType).OfType<BaseItemDb>().ToList();
            }

            return _equipments;
        }

        /// <summary>
        /// Получить длину линии в вертикальной плоскости
        /// </summary>
        /// <returns></returns>
        public double GetVerticalLength(bool isAccurateCalc = true)
        {
            // Each full device's vertical cable length is computed against the line's segments
            // from that device's drawing, and the results are summed.
            var allVertGabLengh = GetEquipments().OfType<BaseFullEquipment>().Sum(equipment => equipment.GetAllVertialCabLength(Segments.Where(x => x.DwgId == equipment.DwgId).ToList(), isAccurateCalc));

            return allVertGabLengh;
        }

        /// <summary>
        /// для рассчета длинны выделенного кабеля рассчитать длинну в этом кабеле телепортов
        /// </summary>
        /// <returns></returns>
        public double GetTeleportsLength(bool justConnectedTeleps = false)
        {
            double teleportsLength = 0;
            var teleports = GetTeleports(justConnectedTeleps);
            foreach (var telepId in teleports)
            {
                // Groups with fewer than two teleports contribute nothing, and only groups whose
                // first teleport is a Riser or a Break are counted.
                if (telepId.Value.Count < 2) continue;
                if (telepId.Value.First() is Riser || telepId.Value.First() is Break)
                {
                    // Only teleports attached to a segment of this line count, and at least two
                    // are needed.
                    var teleportRiser = telepId.Value.Where(x => x.ConnectedLsSegments.Any(y => y.LsName == Name)).ToList();
                    if (teleportRiser.Count < 2)
                    {
                        continue;
                    }

                    if (teleportRiser.First() is Riser)
                    {
                        var riserMinHeight = teleportRiser.Min(x => x.Distance);
                        var riserMaxHeight = teleportRiser.Max(x => x.Distance);
                        // For a riser, the length is the spread of Distance values: distances 0,
                        // 3000 and 6000 add 6000.
                        teleportsLength += Math.Abs(riserMaxHeight - riserMinHeight);
                    }
                    else
                    {
                        // For a break, the Distance of the first connected teleport is added.
                        teleportsLength += teleportRiser.First().Distance;
                    }
                }
            }

            return teleportsLength;
        }

        /// <summary>
        /// Получить случайное имя линии связи
        /// </summary>
        public static string GetFreeName(string lsType, List<string> busyNames = null, string firstName = "", bool isUserLsName = false)
        {
            // The name prefix is element 1 of the configuration array for lsType.
            string lsPrefix = XmlConfigWorker.ReadArray(lsType, SettingsNames.SectionCommLines)[1];
            // Names are checked against user names or system names depending on isUserLsName.
            string attrName = isUserLsName ? "userLsName" : "lsName";
            var names = GenXmlHelper.GetAttrListTag(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine", attrName);
            string newName = "";
            for (var i = 0; i < 10000; i++)
            {
                var contains = false;
                if (i == 0)
                {
                    // Candidate 0 is firstName and is skipped when none is given. Later candidates
                    // are the prefix plus i, trimmed, so with prefix "L" and existing L1 and L2
                    // the result is "L3".
                    if (firstName == "")
                    {
                        continue;
                    }
                    newName = firstName;
                }
                else
                {
                    newName = (lsPrefix + i).Trim();
                }
                if (names != null && names.Contains(newName))
                {
                    contains = true;
                }
                else if (busyNames != null && busyNames.Contains(newName))
                {
                    contains = true;
                }

                if (!contains)
                {
                    return newName;
                }
            }

            // Null is returned when every candidate up to i = 9999 is taken in the database or in
            // busyNames.
            return null;
        }
    }
}
