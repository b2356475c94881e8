/*
 * Walks networks of Ls lines and their LsSegment pieces to produce two things: an XML tree of
 * equipment and the lines hanging off it, and the order in which one line's segments, equipment
 * and teleports are reached, with optional cable-journal records. EquipTreeObhod recurses from
 * equipment to the lines connected to it, then through each line's equipment sequence back to more
 * equipment. A shared list of visited line names keeps it from re-entering a line. ObhodInDeep is
 * an iterative depth-first walk over a stack of point/DwgId pairs that jumps through teleports and
 * telep-equipment copies. It calls itself in a measuring mode to weigh competing branches so that
 * lighter ones are expanded first. Both keep their state on the objects passed in: IsWatched flags
 * on segments and teleports, the watched name list, and the caller's ordered-equipment and journal
 * lists, which are filled in place.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.LsItems;
using NLog;
using NLog.Fluent;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Static only, with no fields, so every bit of traversal state arrives through parameters or
    /// lives on the objects they reference.
    /// </summary>
    public static class Algorithms
    {
        /// <summary>
        /// Appends one element per equipment to rootXelement and nests under it the lines that
        /// equipment feeds, recursing into each line's own equipment. The caller owns
        /// watchedLsNames, and entries added here persist across sibling calls, so each line
        /// appears at most once in the whole tree. lsPriorityIndex is the parent line's position in
        /// GenLsHelper.LsTypePriority.
        /// </summary>
        public static void EquipTreeObhod(string rootLsType, XElement rootXelement,
            List<BaseEquipment> equipments, List<Ls> allLs, List<BaseEquipment> allEquip,
            List<string> watchedLsNames, int lsPriorityIndex, ProgressMeterWrapper pm, List<Teleport> allTeleps)
        {
            // Ticks the progress meter once per call, that is once for the root call and once more
            // for every line descended into.
            pm.MeterProgress();
            foreach (BaseEquipment equip in equipments)
            {
                // The equipment element is built and appended to the root even when no child lines
                // qualify, so childless equipment still shows up as a leaf.
                var ET = equip.ToTreeXElement();
                // Only these eight line types let their equipment expand further. Equipment
                // reached through a line of any other type stays a leaf.
                if (rootLsType == "address"
                    || rootLsType == "interface_eth"
                    || rootLsType == "interface_usb"
                    || rootLsType == "interface_485"
                    || rootLsType == "control"
                    || rootLsType == "noaddress"
                    || rootLsType == "power12"
                    || rootLsType == "interface_modbus"
                    )
                {
                    // Lines wired to any image mate count as connected to this equipment too. The
                    // Concat is lazy, so the sequence is re-enumerated each time it is used below.
                    var imageEquips = equip.ImageMate.OfType<BaseEquipment>()
                        .Concat(new List<BaseEquipment>() {equip});

                    // Candidate lines are those named by any equipment in the image group and not
                    // visited yet, put in order by SortByTypeAndSystemLsNum before the loop walks
                    // them.
                    foreach (var x in allLs
                        .Where(x => imageEquips.SelectMany(y => y.ConnectedLsNames)
                                        .Contains(x.Name)
                                    && !watchedLsNames.Contains(x.Name))
                        .SortByTypeAndSystemLsNum())
                    {
                        // Earlier iterations and their recursive calls keep adding names to
                        // watchedLsNames, so a line that passed the filter may already have been
                        // visited by the time it is reached here.
                        if (watchedLsNames.Contains(x.Name)) continue;

                        // IndexOf gives -1 for a type missing from the priority list. Such a line
                        // then passes the check below only when lsPriorityIndex is also -1 or
                        // less.
                        var curLsTypeIndex = GenLsHelper.LsTypePriority.IndexOf(x.Type);
                        // A line is descended into only when its type sits at or after the
                        // parent's position in the priority list, and never from flap equipment.
                        // Example: parent index 2, candidate type at index 3 descends; at index 1
                        // it is skipped.
                        if (!equip.IsFlap && lsPriorityIndex <= curLsTypeIndex)
                        {
                            // The name is recorded before recursing so the child call and later
                            // siblings cannot come back into this line and loop.
                            watchedLsNames.Add(x.Name);
                            // Picks the member of the image group actually wired to this line, so
                            // that its insertion point can seed the line's equipment sequence.
                            var ec = imageEquips.FirstOrDefault(y => y.ConnectedLsNames.Contains(x.Name));
                            if (ec != null)
                            {
                                var xe = x.TreeXElement();
                                // The sequence starts from ec's insertion point and DwgId, and the
                                // line's teleports are passed in so the walk can cross them.
                                var equipSeq = x.GetEquipSequence(new Dictionary<Point3d, string>() {{ec.InsertPoint, ec.DwgId}}, allEquip, null, null,
                                    "", false, x.GetTeleports(true,null,allTeleps));
                                // ec is dropped so the equipment does not reappear under its own
                                // line, and OfType discards sequence items that are not equipment.
                                var otherEquips = equipSeq.Except(new List<BaseItemDb>() {ec}).OfType<BaseEquipment>().ToList();
                                // The child line's type becomes the new root type and its priority
                                // index becomes the new threshold, so deeper levels can only move
                                // forward in the priority list.
                                EquipTreeObhod(x.Type, xe, otherEquips, allLs, allEquip,
                                    watchedLsNames, curLsTypeIndex, pm, allTeleps);
                                // The line element, already filled with its equipment by the
                                // recursive call, is nested under the equipment element.
                                ET.Add(xe);
                            }
                        }
                    }
                }

                // Equipment elements are appended to the root in the order of the equipments list.
                rootXelement.Add(ET);
            }
        }

        /// <summary>
        /// Returns the segments of lsName in traversal order and appends encountered equipment to
        /// orderedEquipmentOnLs. It marks IsWatched on segments and teleports as it goes. When
        /// cabJourbItemInfos is given, it also records journal items, each made of a first item, a
        /// last item and the segments between them. A non-null wathedTeleports switches on
        /// measuring mode, used by the recursive calls below: Krk reordering, editor messages,
        /// curOrderedEquips and last-item marking are skipped, and touched teleports are collected
        /// so the caller can reset them.
        /// </summary>
        public static List<LsSegment> ObhodInDeep(string lsName,
            Dictionary<string, List<Teleport>> teleportsDictionary,
            KeyValuePair<Point3d, string> startPointInfo,
            IEnumerable<LsSegment> lsSegmList,
            List<BaseItemDb> orderedEquipmentOnLs,
            List<BaseItemDb> allEquipmentOnLs,
            bool hasTelepEquip,
            bool onBlockExit = false,
            List<Teleport> wathedTeleports = null,
            bool isCabChanging = false,
            bool isLessBranchObhod = false,
            bool canHaveDublicates = false,
            List<CabJournItemInfo> cabJourbItemInfos = null)
        {
            // Segments are appended here when they are pushed, not when they are popped.
            var blockSectionSegms = new List<LsSegment>();
            // Стэк id
            var segments = new Stack<KeyValuePair<Point3d, string>>();
            // Kept in step with segments: each push or pop on one is matched on the other. The
            // entry is the segment used to reach the point, and null for the starting point.
            var prevSegms = new Stack<LsSegment>();
            segments.Push(startPointInfo);
            prevSegms.Push(null);

            CabJournItemInfo cabJourbItemInfo = null;
            // Each iteration takes one point off the stack, records what sits there, and pushes
            // the unwatched segments leaving it and any points it teleports to.
            while (segments.Count > 0)
            {
                var curStartPointInfo = segments.Pop();
                var prevSegm = prevSegms.Pop();
                // Points whose unwatched segments are candidates for the next step. The list
                // starts with the popped point and grows with teleport and telep-copy points.
                var prevSegmConnPointInfos  = new List<KeyValuePair<Point3d, string>>() { curStartPointInfo};
                var curOrderedEquips = new List<BaseItemDb>();
                // Holds the previous segment's flag from before it is set below, because
                // curSectionSuits needs to know whether this segment had already been walked.
                var prevIsWatched = false;
                if (prevSegm != null)
                {
                    prevIsWatched = prevSegm.IsWatched;
                    // Segments are marked when their far end is popped, not when pushed. A segment
                    // pushed twice can therefore be expanded twice before either copy is marked.
                    prevSegm.IsWatched = true;

                    // Top-level walk only. The equipment at the far end of the arriving segment is
                    // found, and if it is a Krk it is moved to the end of the ordered list, so a
                    // Krk ends up placed at the last time it was passed.
                    if (wathedTeleports == null)
                    {
                        var prevPoint = curStartPointInfo.Key.IsToleranEqualTo(prevSegm.Line.StartPoint)
                            ? prevSegm.Line.EndPoint
                            : prevSegm.Line.StartPoint;
                        var prevEquip = allEquipmentOnLs.FirstOrDefault(x => x.InsertPoint.IsToleranEqualTo(prevPoint));
                        
                        if (prevEquip is Krk)
                        {
                            if (orderedEquipmentOnLs.Contains(prevEquip))
                            {
                                orderedEquipmentOnLs.Remove(prevEquip);
                            }

                            orderedEquipmentOnLs.Add(prevEquip);
                        }

                    }
                }

                // Stays true when no journal is being built, so the equipment and teleport
                // handling below run without restriction.
                var curSectionSuits = true;
                var isFirstCabJournItem = false;
                // Journaling: decides whether the arriving segment starts a new journal record,
                // based on what sits at its far end prevPoint.
                if (cabJourbItemInfos != null && prevSegm != null)
                {
                    var prevPoint = curStartPointInfo.Key.IsToleranEqualTo(prevSegm.Line.StartPoint)
                        ? prevSegm.Line.EndPoint
                        : prevSegm.Line.StartPoint;
                    var itemIsFinded = false;
                    // Counts the segments in the previous segment's DwgId that touch prevPoint.
                    // Three or more means prevPoint is a branching junction. Example: a tee where
                    // three segments meet gives 3.
                    var prevSegmWithSamePntCount = lsSegmList.Where(x => x.DwgId == prevSegm.DwgId).Count(x =>
                        x.Line.StartPoint.IsToleranEqualTo(prevPoint) || x.Line.EndPoint.IsToleranEqualTo(prevPoint));
                    // The section counts when an unwatched segment of the current DwgId still
                    // touches the current point, or when the arriving segment had not been walked
                    // before this pop.
                    curSectionSuits = lsSegmList.Where(x => x.DwgId == curStartPointInfo.Value)
                        .Count(x => !x.IsWatched &&
                                    (x.Line.StartPoint.IsToleranEqualTo(curStartPointInfo.Key) ||
                                     x.Line.EndPoint.IsToleranEqualTo(curStartPointInfo.Key))) > 0 || !prevIsWatched;
                    
                    if (curSectionSuits)
                    {

                        // Equipment at prevPoint opens a new record with that equipment as its
                        // first item. Only the first match is used.
                        foreach (var item in allEquipmentOnLs)
                        {
                            if (prevPoint.IsToleranEqualTo(item.InsertPoint))
                            {
                                itemIsFinded = true;
                                cabJourbItemInfo = new CabJournItemInfo{ FirstItem = item};
                                cabJourbItemInfos.Add( cabJourbItemInfo );
                                break;
                            }
                        }     
                    if (!itemIsFinded)
                    {
                        
                            // With no equipment there, a teleport touching prevPoint is looked
                            // for. Only a Riser or a Cupboard opens a record. Any other teleport
                            // still sets itemIsFinded, which stops the junction record below.
                            foreach (var teleportItem in teleportsDictionary)
                            {
                                if (teleportItem.Value.SelectMany(x => x.ConnectionPoints())
                                    .Any(x => x.IsToleranEqualTo(prevPoint)))
                                {
                                    itemIsFinded = true;
                                    var item = teleportItem.Value.First(x => x.ConnectionPoints()
                                        .Any(y => y.IsToleranEqualTo(prevPoint)));
                                    if (!(item is Riser || item is Cupboard))
                                        break;
                                    cabJourbItemInfo = new CabJournItemInfo { FirstItem = item };
                                    cabJourbItemInfos.Add(cabJourbItemInfo);
                                    break;
                                }
                            }
                        }

                        // A bare junction with nothing placed on it opens a record whose first
                        // item is a virtual item tagged XD.
                        if (!itemIsFinded && prevSegmWithSamePntCount >= 3)
                        {
                            cabJourbItemInfo = new CabJournItemInfo { FirstItem = new VirtualItemDwg(prevSegm.DwgId, "XD") }; 
                            cabJourbItemInfos.Add(cabJourbItemInfo);
                        }
                        

                        // cabJourbItemInfo lives outside the loop, so when no new record was
                        // opened the arriving segment joins whichever record was opened most
                        // recently.
                        if (cabJourbItemInfo != null)
                        {
                            cabJourbItemInfo.Segments.Add(prevSegm);
                        }
                        else
                        {
                            // Reached only before any record exists: the segment starts an
                            // anonymous record with no first item.
                            cabJourbItemInfo = new CabJournItemInfo {Segments = new List<LsSegment>() {prevSegm}};
                            cabJourbItemInfos.Add(cabJourbItemInfo);
                        }
                    }
                }

                // В случае кабельного журнала ищем изделие, которое принадлежит ли начальной точке,
                // если его нет, то по телепортам                    
                var itemFinded = false;
                // Set only when onBlockExit is on and equipment sits at the current point.
                // Expansion then stops at that equipment.
                var onBlockExitItemFinded = false;
                // Equipment matches on both DwgId and a tolerance-equal insertion point. Only the
                // first match is handled because every path below breaks.
                foreach (var equipment in allEquipmentOnLs)
                {
                    if (curStartPointInfo.Value == equipment.DwgId
                        && curStartPointInfo.Key.IsToleranEqualTo(equipment.InsertPoint))
                    {
                        itemFinded = true;
                        // With canHaveDublicates off, equipment already in the ordered list is not
                        // added again. The non-short-circuit | on two bools gives the same result
                        // as ||.
                        if (!orderedEquipmentOnLs.Contains(equipment) | canHaveDublicates)
                        {
                            orderedEquipmentOnLs.Add(equipment);
                            // In a suitable section, the equipment closes the current journal
                            // record as its last item.
                            if (cabJourbItemInfos != null &&
                                curSectionSuits && cabJourbItemInfo != null)
                            {
                                cabJourbItemInfo.LastItem = equipment;                                
                            }

                            if (hasTelepEquip)
                            {
                                if (equipment is IEquipTelep telepEquip)
                                {
                                    var telepEquipCopies = allEquipmentOnLs.OfType<IEquipTelep>() // все, у которых достаточно TelepId и эквивалентный тип
                                        .Where(x => x.TelepId == telepEquip.TelepId
                                                    && x != telepEquip
                                                    && telepEquip.GetType() == x.GetType()
                                        ) // продублированные по 
                                        .OfType<BaseItemDb>()
                                        .OrderBy(x => x.ModelPositName("").LastNum())
                                        .ToList();
                                    // The other copies of the same telep equipment go into the
                                    // ordered list right after it, sorted by the trailing number
                                    // of their position name. Example: copies ending 3 and 1 are
                                    // added as 1 then 3.
                                    orderedEquipmentOnLs.AddRange(telepEquipCopies);
                                    // Only the local list changes here: a master Krk goes last
                                    // among its copies, anything else goes first.
                                    if (telepEquip is Krk curKrk && curKrk.IsMaster)
                                    {
                                        telepEquipCopies.Add(telepEquip as BaseItemDb);
                                    }
                                    else
                                    {
                                        telepEquipCopies.Insert(0, telepEquip as BaseItemDb);
                                    }

                                    // Each groupmate found among the copies receives Location and
                                    // Brand from the matching list entry.
                                    foreach (var mate in telepEquip.Groupmate)
                                    {
                                        var mateEquip = telepEquipCopies.FirstOrDefault(x => x.Equals(mate)) as BaseEquipment;
                                        if (mateEquip != null && mate is BaseEquipment mateBaseEquip)
                                        {
                                            mateBaseEquip.Location = mateEquip.Location;
                                            mateBaseEquip.Brand = mateEquip.Brand;
                                        }
                                    }
                                    // Traversal continues from every copy's insertion point as if
                                    // the copies were one teleport. Because these go to the front
                                    // and the list is reversed later, they are scanned last, so
                                    // their segments are pushed last and popped first.
                                    prevSegmConnPointInfos.InsertRange(0,
                                        telepEquipCopies.Select(x => new KeyValuePair<Point3d, string>(x.InsertPoint, x.DwgId)));
                                }
                            }

                            // Only equipment newly added at this point in a top-level walk can be
                            // marked as last on branch at the end of the iteration.
                            if (wathedTeleports == null)
                            {
                                curOrderedEquips.Add(equipment);
                            }
                        }

                        // The equipment loop ends after the first match in both cases. The flag
                        // only records that onBlockExit cut expansion here.
                        if (!onBlockExit)
                        {
                            break;
                        }

                        onBlockExitItemFinded = true;
                        break;
                    }
                }


                // Если изделие в начале отрезка не нашлось
                if (!(onBlockExitItemFinded && onBlockExit))
                {
                    // Teleport targets reachable from the current point, with their DwgIds and
                    // distances. The Riser handling and the VertLength step below use them.
                    var curRisers = new List<TeleportInfo>();
                    foreach (var teleportGroup in teleportsDictionary)
                    {
                        // Если есть телепорт, совпадающий по точке и dwgId
                        if (teleportGroup.Value
                            .Where(x => x.DwgId == curStartPointInfo.Value)
                            .SelectMany(x => x.ConnectionPoints())
                            .Any(x => x.IsToleranEqualTo(curStartPointInfo.Key)))
                        {
                            // The first teleport of the group that lies in the current DwgId and
                            // has a connection point at the current point.
                            var curTeleport = teleportGroup.Value.First(x => x.DwgId == curStartPointInfo.Value
                                                                       && x.ConnectionPoints().Any(y =>
                                                                           y.IsToleranEqualTo(curStartPointInfo.Key)));
                            // A teleport counts as a found item, so the dead-end and junction
                            // marks below are not applied.
                            itemFinded = true;
                            if (teleportGroup.Value.Count <= 0) break;

                            // Если найденны телепорт, является зэтом, тогда нужно добавить его
                            // и все связанные точки в startSegments
                            if (curTeleport is Riser)
                            {
                                // For a Riser, the sorted riser infos for this line give the
                                // points to continue from. Each one is added unless an entry with
                                // the same DwgId and a tolerance-equal point is already listed.
                                curRisers = MyExtensions.GetSortedRiserInfo(teleportGroup.Value, curTeleport, lsName);
                                // Добавляем из полученного списка другие точки, которые требуют обработки
                                foreach (var telepInfo in curRisers)
                                {
                                    // Костыль
                                    if (!prevSegmConnPointInfos
                                        .Where(x => x.Value == telepInfo.DwgId)
                                        .Select(x => x.Key)
                                        .Any(x => x.IsToleranEqualTo(telepInfo.InsertPoint)))
                                    {
                                        prevSegmConnPointInfos.Add(new KeyValuePair<Point3d, string>(telepInfo.InsertPoint, telepInfo.DwgId));
                                    }
                                }

                                // A Riser closes the current journal record. With no record open
                                // yet, a new one holding only the last item is added, but it does
                                // not become the current record.
                                if (cabJourbItemInfos != null && curSectionSuits)
                                {
                                    if (cabJourbItemInfo != null)
                                    {
                                        cabJourbItemInfo.LastItem = curTeleport;
                                    }
                                    else
                                    {
                                        cabJourbItemInfos.Add(new CabJournItemInfo
                                        {
                                            LastItem = curTeleport
                                        });
                                    }
                                }

                                // Leaves the teleport search, so for a Riser none of the
                                // group-wide connection points below are added.
                                break;
                            }
                            else if (curTeleport is Cupboard)
                            {
                                // A Cupboard closes the record the same way but, unlike a Riser,
                                // falls through to the group-wide expansion.
                                if (cabJourbItemInfos != null && curSectionSuits)
                                {
                                    if (cabJourbItemInfo != null)
                                    {
                                        cabJourbItemInfo.LastItem = curTeleport;
                                    }
                                    else
                                    {
                                        cabJourbItemInfos.Add(new CabJournItemInfo
                                        {
                                            LastItem = curTeleport
                                        });
                                    }
                                }
                            }

                            // Every connection point of every teleport in the group becomes a
                            // target. Points are deduplicated by position alone, whatever their
                            // DwgId.
                            foreach (var neighbTelep in teleportGroup.Value) {
                                foreach (var point in neighbTelep.ConnectionPoints())
                                {
                                    if (curRisers.Any(x=> x.InsertPoint.IsToleranEqualTo(point)))
                                    {
                                        continue;
                                    }
                                    curRisers.Add(new TeleportInfo(point, neighbTelep.DwgId, neighbTelep.Distance));
                                }
                            }

                            // All group connection points are queued at the front, including those
                            // of the teleport just entered.
                            prevSegmConnPointInfos.InsertRange(0, teleportGroup.Value.SelectMany(x => 
                                x.ConnectionPoints().Select(y => 
                                    new KeyValuePair<Point3d, string>(y, x.DwgId))));
                            // Убираем выходящую точку из перечня тех точек, которые требуется обойти
                            foreach (var point in curTeleport.ConnectionPoints())
                            {
                                // FirstOrDefault searches from the front, so it finds the entries
                                // just inserted for curTeleport rather than the popped point at
                                // the end, and removes one entry per connection point.
                                var prevSegPointInfoInCurTelep = prevSegmConnPointInfos
                                    .FirstOrDefault(x => x.Value == curTeleport.DwgId 
                                                         && x.Key.IsToleranEqualTo(point));
                                prevSegmConnPointInfos.Remove(prevSegPointInfoInCurTelep);
                            }

                            // Для break, area и риса с заглушкой
                            // надо произвести добавление всех точек выхода в любом случае
                            // За исключением зачащищенного телепорта (он защищен, и нам ничего с ним делать не требуется)
                            if (curTeleport is AreaTeleport teleport && teleport.IsBorder)
                            {
                                break;
                            }

                            // Точки входа в телепорт не требуется обрабатывать дважды, поэтому будем
                            // использовать ConnectionPoints() только для тех точек, где телепорт является Exit
                            prevSegmConnPointInfos.AddRange(curTeleport.ConnectionPoints()
                                .Select(x => new KeyValuePair<Point3d, string>(x, curTeleport.DwgId)));

                            // Only the first group containing a matching teleport is processed.
                            break;
                        }
                    }

                    // Если найденного сегмента нет ни в изделиях, ни телепортах
                    if (!itemFinded)
                    {
                        if (curSectionSuits && cabJourbItemInfos != null)
                        {
                            // Ищем следующий сегмент на линии
                            var curDwgSegmWithStartPnt = lsSegmList
                                .Where(x => x.DwgId == curStartPointInfo.Value
                                            && (x.Line.StartPoint.IsToleranEqualTo(curStartPointInfo.Key)
                                                || x.Line.EndPoint.IsToleranEqualTo(curStartPointInfo.Key)))
                                .ToList();
                            // Three or more segments at the point make a junction and close the
                            // record with an XD virtual item. Exactly one segment makes a dead end
                            // and closes it with an untagged virtual item. Two segments are a
                            // plain bend and leave the record open.
                            if (curDwgSegmWithStartPnt.Count() >= 3)
                            {
                                var tempItem = new VirtualItemDwg(curDwgSegmWithStartPnt.First().DwgId, "XD");
                                if (cabJourbItemInfo != null)
                                {
                                    cabJourbItemInfo.LastItem = tempItem;
                                }
                            }
                            else if (curDwgSegmWithStartPnt.Count() == 1)
                            {
                                var tempItem = new VirtualItemDwg(curDwgSegmWithStartPnt.First().DwgId, string.Empty);
                                if (cabJourbItemInfo != null)
                                {
                                    cabJourbItemInfo.LastItem = tempItem;
                                }                                
                            }
                            
                            
                        }
                    }

                    // Reversed so that points queued at the front are scanned last. Their segments
                    // are then pushed last and expanded first.
                    prevSegmConnPointInfos.Reverse();
                    var watchedTele = false;
                    // Each queued point contributes its unwatched leaving segments. watchedTele
                    // becomes true if any point has none.
                    foreach (var startPntInfo in prevSegmConnPointInfos)
                    {
                        // Rebuilt for every point because the measuring calls below flip IsWatched
                        // while they run.
                        var connectedSegm = lsSegmList.Where(lsSegm => !lsSegm.IsWatched).ToList();
                        if (connectedSegm.Any())
                        {
                            var endConnectedSegments = connectedSegm.Where(x =>
                                    x.DwgId == startPntInfo.Value &&
                                    (x.Line.StartPoint.IsToleranEqualTo(startPntInfo.Key) ||
                                     x.Line.EndPoint.IsToleranEqualTo(startPntInfo.Key)))
                                .ToList();

                            // A teleport in the same DwgId whose connection points, as filtered by
                            // the given point, include this point.
                            var curTeleport = teleportsDictionary.Values
                                .ToList()
                                .SelectMany(x => x)
                                .ToList()
                                .FirstOrDefault(x =>
                                    // Для случаев, когда ls касается start_point телепорта, то его 
                                    // необходимо удалить.  
                                    x.DwgId == startPntInfo.Value && x.ConnectionPoints(
                                            new List<Point3d>() {startPntInfo.Key})
                                        .Any(y => y.IsToleranEqualTo(startPntInfo.Key)));

                            // Если это на стыке зэтов по равной длине, то скорее всего
                            // сегмент будет один
                            // В остальных случаях все равно будет один сегмент, только не на зэту
                            // ВАЖНО: Для Z12-1 American использовать обход другой, для того, чтобы все
                            // работало нормально, нужно удалить Z12-1 совмещенную со всеми линиями
                            if (curTeleport != null && endConnectedSegments.Count > 1)
                            {
                                // At a teleport with several touching segments, only those sharing
                                // the first segment's Handle are kept.
                                endConnectedSegments.RemoveAll(x =>
                                    x.Handle != endConnectedSegments.First().Handle);

                                if (prevSegm != null)
                                {
                                    // If the arriving segment also touches this teleport's
                                    // connection point, all candidates are dropped so the walk
                                    // does not go straight back out through the teleport it came
                                    // by.
                                    if (curTeleport.ConnectionPoints(
                                            new List<Point3d>() {startPntInfo.Key}).Any(x => 
                                            prevSegm.DwgId == curTeleport.DwgId &&
                                            (prevSegm.Line.StartPoint.IsToleranEqualTo(x) ||
                                             prevSegm.Line.EndPoint.IsToleranEqualTo(x))))
                                    {
                                        endConnectedSegments.Clear();
                                    }
                                }
                            }

                            var onBlockExitSegments = new List<LsSegment>();
                            // When cabling may change and no segment ends here, segments that
                            // merely pass through the point are taken as exits from the block.
                            if (!endConnectedSegments.Any() && isCabChanging)
                            {
                                onBlockExitSegments = connectedSegm.Where(x => x.DwgId == startPntInfo.Value
                                                                               && x.Line.IsPointOnLine(startPntInfo
                                                                                   .Key)).ToList();
                            }

                            // консоль стоит в прошлом конце, теперь секция конча обрезана
                            // мы ее обходим и стираем
                            // консоль висит в начале обреза, концам стена
                            // мы проходим и в конце возвращаем свою консоль
                            var bodies = new Dictionary<LineSegment3d, double>();
                            // bodies maps each candidate line to a weight. Lighter lines are
                            // expanded first.
                            if (endConnectedSegments.Concat(onBlockExitSegments).Any())
                            {
                                // Every weight stays 0 when branch comparison is off, when already
                                // measuring, or when exactly one segment ends here. Exit segments
                                // are then split from the point to their EndPoint.
                                if (!isLessBranchObhod || wathedTeleports != null
                                    || endConnectedSegments.Any() && endConnectedSegments.Count() == 1)
                                {
                                    foreach (var lsSegm in endConnectedSegments)
                                    {
                                        bodies.Add(lsSegm.Line, 0);
                                    }

                                    foreach (var lsSegm in onBlockExitSegments)
                                    {
                                        bodies.Add(new LineSegment3d(startPntInfo.Key, lsSegm.Line.EndPoint), 0);
                                    }
                                }
                                else
                                {
                                    // Branch comparison: each candidate branch is walked in
                                    // measuring mode to weigh it.
                                    foreach (var lsSegm in endConnectedSegments)
                                    {
                                        // Marked for the duration of the measurement so the nested
                                        // walk cannot come back through the branch's own first
                                        // segment.
                                        lsSegm.IsWatched = true;
                                        var teleports = new List<Teleport>();
                                        // The nested walk starts from the segment's far end. It
                                        // gets a fresh ordered list, only Krk equipment, and a
                                        // teleport list that collects what it marks.
                                        var body = ObhodInDeep(
                                            lsName,
                                            teleportsDictionary,
                                            lsSegm.Line.StartPoint.IsToleranEqualTo(startPntInfo.Key)
                                                ? new KeyValuePair<Point3d, string>(lsSegm.Line.EndPoint,
                                                    lsSegm.DwgId)
                                                : new KeyValuePair<Point3d, string>(lsSegm.Line.StartPoint,
                                                    lsSegm.DwgId),
                                            lsSegmList,
                                            new List<BaseItemDb>(),
                                            allEquipmentOnLs.Where(x => x is Krk).ToList(),
                                            hasTelepEquip,
                                            onBlockExit,
                                            teleports,
                                            false,
                                            isLessBranchObhod
                                        );
                                        // Example: a branch whose walk returns segments of
                                        // priority length 10 and 5, with a first segment of 4,
                                        // weighs 19.
                                        var bodyCount = body.Sum(x => x.PriorityLength()) + lsSegm.PriorityLength();
                                        var otherSegm = endConnectedSegments.Where(x =>
                                            x.Handle != lsSegm.Handle && !x.Line.StartPoint.IsEqualTo(x.Line.EndPoint));
                                        // When exactly one walked segment shares a Handle with
                                        // another candidate and its line equals this candidate's
                                        // line, the weight becomes twice the candidate's own
                                        // priority length.
                                        if (body.Where(x => otherSegm.Any(y =>
                                                y.Handle == x.Handle && y.Line.IsToleranEqualTo(lsSegm.Line)))
                                                .ToList().Count() == 1)
                                        {
                                            bodyCount = lsSegm.PriorityLength() * 2d;
                                        }

                                        bodies.Add(lsSegm.Line, bodyCount);
                                        // Every flag set by the measurement is cleared so the real
                                        // walk still finds these segments unwatched.
                                        body.ResetIsWatched();
                                        teleports.ResetIsWatched();
                                        lsSegm.IsWatched = false;
                                    }

                                    // Для подключения к бывшим концам
                                    foreach (var lsSegm in onBlockExitSegments)
                                    {
                                        // An exit segment is measured in both directions from the
                                        // point it passes through.
                                        lsSegm.IsWatched = true;
                                        var teleports = new List<Teleport>();
                                        var body1 = ObhodInDeep(
                                            lsName,
                                            teleportsDictionary,
                                            new KeyValuePair<Point3d, string>(
                                                lsSegm.Line.EndPoint,
                                                lsSegm.DwgId
                                            ),
                                            lsSegmList,
                                            new List<BaseItemDb>(),
                                            allEquipmentOnLs.Where(x => x is IEquipTelep).ToList(),
                                            hasTelepEquip,
                                            onBlockExit,
                                            teleports,
                                            false,
                                            isLessBranchObhod
                                        );
                                        var bodyCount1 = body1.Sum(x => x.PriorityLength());
                                        // Cleared before the second walk so both directions may
                                        // cover the same segments.
                                        body1.ResetIsWatched();
                                        // бывший конец
                                        var body2 = ObhodInDeep(
                                            lsName,
                                            teleportsDictionary,
                                            new KeyValuePair<Point3d, string>(
                                                lsSegm.Line.StartPoint,
                                                lsSegm.DwgId
                                            ),
                                            lsSegmList,
                                            new List<BaseItemDb>(),
                                            allEquipmentOnLs.Where(x => x is IEquipTelep).ToList(),
                                            hasTelepEquip,
                                            onBlockExit,
                                            teleports,
                                            false,
                                            isLessBranchObhod
                                        );
                                        var bodyCount2 = body2.Sum(x => x.PriorityLength());
                                        body2.ResetIsWatched();
                                        teleports.ResetIsWatched();
                                        // The lighter direction wins, and ties go to the EndPoint
                                        // side. Example: 8 toward StartPoint and 12 toward
                                        // EndPoint gives a line to StartPoint weighted 8.
                                        if (bodyCount2 < bodyCount1)
                                        {
                                            bodies.Add(new LineSegment3d(startPntInfo.Key, lsSegm.Line.StartPoint),
                                                bodyCount2);
                                        }
                                        else
                                        {
                                            bodies.Add(new LineSegment3d(startPntInfo.Key, lsSegm.Line.EndPoint),
                                                bodyCount1);
                                        }

                                        lsSegm.IsWatched = false;
                                    }
                                }

                                // Ascending weight order, so the lightest matching segment is the
                                // first to claim the teleport at this point.
                                foreach (var line in bodies.OrderBy(x =>
                                                            x.Value)
                                                        .ThenBy(x => x.Key.ToString())
                                                        .ThenBy(x => x.Key.EndPoint.ToString())
                                                        .Select(x => x.Key))
                                {
                                    var lsSegm = endConnectedSegments.FirstOrDefault(x =>
                                        x.Line.IsToleranEqualTo(line) && !x.IsWatched);
                                    if (lsSegm != null)
                                    {
                                        // The point is compared with == here, not with the
                                        // tolerance test used elsewhere.
                                        var curTeleports = curRisers.Where(x => x.DwgId == startPntInfo.Value
                                                                                && x.InsertPoint == startPntInfo.Key)
                                            .ToList();

                                        if (curTeleport != null)
                                        {
                                            var curTeleportWatchedFlag = curTeleport.IsWatched;
                                            if (curTeleports.Any())
                                            {
                                                // At top level the teleport is handled only while
                                                // unwatched. In measuring mode every candidate is
                                                // handled, but the teleport enters the list only
                                                // once.
                                                if (!curTeleport.IsWatched || wathedTeleports != null)
                                                {
                                                    if (!curTeleportWatchedFlag)
                                                    {
                                                        wathedTeleports?.Add(curTeleport);
                                                    }

                                                    if (wathedTeleports == null)
                                                    {
                                                        // Top level: the riser distance goes to the first,
                                                        // lightest segment only, because the teleport is
                                                        // marked watched right after.
                                                        lsSegm.VertLength = curTeleports.First().DistBetweenRisers;
                                                    }
                                                    else if (curTeleport is Riser)
                                                    {
                                                        // Measuring mode: a riser adds a fixed 1000 to the
                                                        // segment's priority, which weighs branches through
                                                        // risers heavily.
                                                        lsSegm.PriorityAdditive += 1000;
                                                    }
                                                    else if (curTeleport is Break)
                                                    {
                                                        // A Break adds its distance, truncated to an int.
                                                        lsSegm.PriorityAdditive += (int)curTeleport.Distance;
                                                    }

                                                    curTeleport.IsWatched = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Pushed in descending weight order so the lightest segment is
                                // popped first. Example: weights 5 and 12 push 12, then 5, and 5
                                // is expanded next.
                                foreach (var line in bodies.OrderBy(x =>
                                                            x.Value)
                                                        .ThenBy(x => x.Key.ToString())
                                                        .ThenBy(x => x.Key.EndPoint.ToString())
                                                        .Reverse()
                                                        .Select(x => x.Key))
                                {
                                    var lsSegm = endConnectedSegments.FirstOrDefault(x =>
                                        x.Line.IsToleranEqualTo(line) && !x.IsWatched);
                                    if (lsSegm != null)
                                    {
                                        // The result therefore lists segments in push order, which
                                        // is heaviest first within each point.
                                        blockSectionSegms.Add(lsSegm); // Этот список с насыщенными данными
                                        // The far end is pushed, with the segment as the one used
                                        // to reach it.
                                        var prevSegment = startPntInfo.Key.IsToleranEqualTo(lsSegm.Line.StartPoint)
                                            ? lsSegm.Line.EndPoint
                                            : lsSegm.Line.StartPoint;
                                        segments.Push(
                                            new KeyValuePair<Point3d, string>(prevSegment, lsSegm.DwgId));
                                        prevSegms.Push(lsSegm);
                                    }
                                    else if (onBlockExitSegments.Any())
                                    {
                                        // A line with no unwatched ending segment came from an
                                        // exit segment. That segment is found by the end the line
                                        // was drawn to.
                                        var lsExitSegm = onBlockExitSegments.FirstOrDefault(x =>
                                            x.Line.StartPoint.IsToleranEqualTo(line.EndPoint) ||
                                            x.Line.EndPoint.IsToleranEqualTo(line.EndPoint));
                                        if (lsExitSegm != null)
                                        {
                                            if (wathedTeleports == null)
                                            {
                                                // Top-level walks print the exit segment's handle to
                                                // the active document's editor.
                                                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("handle = " + lsExitSegm.Handle + "\n");
                                            }
                                            blockSectionSegms.Add(lsExitSegm);
                                            // Both ends of the exit segment are pushed with the
                                            // same arriving segment. The end opposite the chosen
                                            // one is pushed last and popped first.
                                            segments.Push(new KeyValuePair<Point3d, string>(line.EndPoint, lsExitSegm.DwgId));
                                            segments.Push(line.EndPoint.IsToleranEqualTo(lsExitSegm.Line.EndPoint)
                                                ? new KeyValuePair<Point3d, string>(lsExitSegm.Line.StartPoint, lsExitSegm.DwgId)
                                                : new KeyValuePair<Point3d, string>(lsExitSegm.Line.EndPoint, lsExitSegm.DwgId));
                                            prevSegms.Push(lsExitSegm);
                                            prevSegms.Push(lsExitSegm);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No unwatched segment ends at this point, so this point ends a
                                // branch.
                                watchedTele = true;
                            }
                        }
                        else
                        {
                            // No unwatched segment remains anywhere on the line, which also counts
                            // as a branch end.
                            watchedTele = true;
                        }
                    }

                    // Top level only: equipment newly added at this pop is flagged as the last
                    // item on a branch of lsName when any scanned point had nowhere further to go.
                    if (watchedTele && wathedTeleports == null)
                    {
                        // Отмечваем последнее изделие на перегоне
                        foreach (var curOrderedEquip in curOrderedEquips)
                        {
                            curOrderedEquip.LsNamesIsLastItemOnBranch.Add(lsName);
                        }
                    }
                }
            }

            // Only pushed segments are returned. Equipment and journal results reach the caller
            // through the lists passed in.
            return blockSectionSegms;
        }

        /*
        Конец алгоритма определения порядка сегментов и изделий 
        */
    }
}
