/*
 * Works out electrical resistance and traversal order for one line by walking its drawn geometry
 * depth-first from a start point. FillNodeWires walks line segments and teleports (risers and
 * breaks). It records each node it reaches in orderedNodes, together with the segments that led to
 * it, and it can detect one ring segment. GetResistance walks Wire objects, so it can run after
 * the nodes have PreviousWire set. It either pushes a voltage through the nodes or folds the
 * resistances of the branches below each node in parallel. Both methods share the IsWatched flags
 * on wires, segments and teleports, plus the static BranchCnt counter and Wire.RingSegment.
 * Callers should keep those flags consistent between runs.
 */
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;

using WELLATIA.Models;

using System.Collections.Generic;
using System.Linq;

namespace WELLATIA.Helpers;

internal static class CalcHelper
{
    /// <summary>
    /// Recursive walk from startPoint over wires not yet watched; each wire taken is marked watched
    /// and appended to orderedWireList. With previusVoltage set, the walk only updates node
    /// parameters and returns 0. Without it, the result is the parallel combination of the child
    /// branches, passed through the node at startPoint if there is one. With isWatchOnlyLength,
    /// node handling and resistance are skipped, so the call only collects reachable wires.
    /// </summary>
    public static double GetResistance(Point3d startPoint, List<Wire> orderedWireList, List<Wire> allWires, List<Node> orderedNodes, List<Node> allNodesOnLs, double? previusVoltage, double inputVoltage, bool isLessBranchObhod = false, bool isWatchOnlyLength = false)
    {
        double resistance = 0;
        var nextPointList = new List<Point3d> { startPoint };

        if (!isWatchOnlyLength)
        {
            foreach (var unit in allNodesOnLs)
            {
                if (startPoint.IsToleranEqualTo(unit.InsertPoint))
                {
                    // A node already in orderedNodes is not processed twice, so its voltage step
                    // runs only once.
                    if (!orderedNodes.All(x => x.Id != unit.Id)) break;

                    // The updated voltage is passed to the recursive calls below, so each
                    // downstream node receives the value produced by the nodes above it.
                    if (previusVoltage is not null) previusVoltage = unit.CalcParams((double)previusVoltage);
                    orderedNodes.Add(unit);
                    break;
                }
            }
        }

        List<double> resistances = new();
        foreach (var startPnt in nextPointList)
        {
            // Rebuilt for every start point, because recursion marks more wires as watched.
            var nextWirList = allWires.Where(x => !x.IsWatched).ToList();
            if (nextWirList.Any())
            {
                var replWirList = nextWirList
                    .Where(x => x.StartPoint.IsToleranEqualTo(startPnt) || x.EndPoint.IsToleranEqualTo(startPnt))
                    .ToList();
                Dictionary<Wire, double> priorityWir = new();

                // Branch ordering only matters when there is a real choice, so with one candidate,
                // or with the mode off, every priority is 0.
                if (!isLessBranchObhod || (replWirList.Any() && replWirList.Count() == 1))
                {
                    foreach (var item in replWirList)
                    {
                        if (!priorityWir.ContainsKey(item)) priorityWir.Add(item, 0);
                    }
                }
                else
                {
                    // Each candidate is measured by a length-only probe. The candidate is marked
                    // watched first so the probe cannot walk back through it, and all flags the
                    // probe set are cleared afterwards so the real walk sees the original state.
                    foreach (var item in replWirList)
                    {
                        item.IsWatched = true;
                        List<Wire> lessPriorityWirs = new();
                        GetResistance(item.StartPoint.IsToleranEqualTo(startPnt) ? item.EndPoint : item.StartPoint, lessPriorityWirs, allWires, new(), new(), previusVoltage, inputVoltage, isWatchOnlyLength: true);
                        var wirLengh = lessPriorityWirs.Sum(x => x.PriorityLength);
                        if (!priorityWir.ContainsKey(item)) priorityWir.Add(item, wirLengh);
                        lessPriorityWirs.ResetIsWatched();
                        item.IsWatched = false;
                    }
                }

                // Ascending priority, so shorter branches are walked first. OrderBy is stable, so
                // equal priorities keep their discovery order.
                var wirList = priorityWir.OrderBy(x => x.Value).Select(x => x.Key).ToList();

                foreach (var wire in wirList)
                {
                    if (wire != null)
                    {
                        // Branch names are assigned only during the resistance pass, and only for
                        // wires that do not start and end at the same point.
                        if (isLessBranchObhod && !isWatchOnlyLength && !previusVoltage.HasValue && !wire.StartPoint.IsToleranEqualTo(wire.EndPoint))
                        {
                            // The first (shortest) branch continues the current name. Each further
                            // branch takes the next counter value, e.g. Branch_3, and the node at
                            // the wire start lists it as a sub-branch.
                            if (wirList.First().Equals(wire)) wire.BranchName = $"Branch_{BranchCnt}";
                            else
                            {
                                var branchName = $"Branch_{++BranchCnt}";
                                wire.BranchName = branchName;
                                orderedNodes.FirstOrDefault(x => x.InsertPoint.IsToleranEqualTo(wire.StartPoint))?.SubBranches.Add(branchName);
                            }
                        }

                        // Marked before recursing so the far side cannot come back along this
                        // wire.
                        wire.IsWatched = true;
                        orderedWireList.Add(wire);
                        resistances.Add(
                                GetResistance(wire.StartPoint.IsToleranEqualTo(startPnt) ? wire.EndPoint : wire.StartPoint, orderedWireList, allWires, orderedNodes, allNodesOnLs, previusVoltage, inputVoltage, isLessBranchObhod)
                            );
                    }
                }
            }
        }

        // Without a voltage the walk aggregates resistance bottom-up. With a voltage it leaves
        // resistance at 0.
        if (!previusVoltage.HasValue && !isWatchOnlyLength)
        {
            resistance = GetParallelResistance(resistances);

            // The node's own CalcResistance is applied only if this node was registered in
            // orderedNodes on this walk. If no node matches, the parallel value is returned
            // unchanged.
            foreach (var equipmentOnLs in allNodesOnLs)
            {
                if (startPoint.IsToleranEqualTo(equipmentOnLs.InsertPoint))
                {
                    var nextEquipment = orderedNodes.FirstOrDefault(x => x.Id == equipmentOnLs.Id);
                    if (nextEquipment is null) break;
                    resistance = nextEquipment.CalcResistance(resistance, inputVoltage);
                    break;
                }
            }
        }

        return resistance;
    }

    /// <summary>
    /// Zero entries are dropped, then reciprocals are summed: [0, 4, 4] gives 1/(1/4 + 1/4) = 2. An
    /// empty list, or only zeros, gives 0, and a single value is returned as it is. The caller's
    /// list is modified in place.
    /// </summary>
    public static double GetParallelResistance(List<double> resistances)
    {
        resistances.RemoveAll(x => x == 0);

        if (!resistances.Any()) return 0;
        if (resistances.Count == 1) return resistances.First();

        double resist = 0;
        foreach (var item in resistances)
        {
            resist += 1 / item;
        }

        return 1 / resist;
    }

    /// <summary>
    /// Clears the flag on the listed wires only, used to undo a probe walk.
    /// </summary>
    public static void ResetIsWatched(this List<Wire> items)
    {
        foreach (var item in items)
        {
            item.IsWatched = false;
        }
    }

    /// <summary>
    /// Shared by every walk and never reset here, so branch numbers keep counting across calls.
    /// </summary>
    public static int BranchCnt { get; set; } = 1;

    /// <summary>
    /// Recursive walk over line segments. With watchedTeleports null it is the main pass: it
    /// registers nodes and builds each node's PreviousWire from the segments met since the previous
    /// node. With watchedTeleports given it is a probe: it only collects segments into
    /// orderedLsSegmList and teleports into watchedTeleports. exitOnBlock stops a walk that reaches
    /// any point of allNodesOnLs.
    /// </summary>
    public static void FillNodeWires(
                                        string lsName, Dictionary<string, List<Teleport>> teleportsDictionary, 
                                        Point3d startPoint, Wire? curWire, List<LsSegment> orderedLsSegmList, List<LsSegment> lsSegmList, 
                                        List<Node> orderedNodes, List<Node> allNodesOnLs, List<Teleport>? watchedTeleports = null, 
                                        bool isLessBranchObhod = false, bool exitOnBlock = false
                                    )
    {
        var nextPointList = new List<Point3d> { startPoint };

        // Used by the ring probe, which passes only the nodes at its origin, so it stops when it
        // returns there.
        if (exitOnBlock && allNodesOnLs.Any(x => x.InsertPoint.IsToleranEqualTo(startPoint)))
        {
            return;
        }

        List<TeleportInfo> teleportInfos = new();
        // If startPoint lies on a teleport, the walk also continues from the other ends of that
        // teleport group. Only the first matching group is used.
        foreach (var keyValue in teleportsDictionary)
        {
            if (keyValue.Value.SelectMany(x => x.ConnectionPoints()).Any(x => x.IsToleranEqualTo(startPoint)))
            {
                var curTeleport = keyValue.Value.First(x => x.ConnectionPoints().Any(y => y.IsToleranEqualTo(startPoint)));
                if (keyValue.Value.Count <= 0) break;
                // For a riser, the group's sorted riser info supplies the extra points and the
                // vertical distances used below.
                if (curTeleport is Riser)
                {
                    teleportInfos = keyValue.Value.GetSortedRiserInfo(curTeleport, lsName);

                    nextPointList.AddRange(teleportInfos.Select(x => x.InsertPoint));
                    break;
                }
                else
                {

                    // Other teleports get one info entry per distinct connection point, carrying
                    // the teleport's Distance.
                    foreach (var teleport in keyValue.Value)
                    {
                        foreach (var point in teleport.ConnectionPoints())
                        {
                            if (!teleportInfos.Any(x => x.InsertPoint.IsToleranEqualTo(point)))
                            {
                                teleportInfos.Add(new(point, teleport.DwgId, teleport.Distance));
                            }
                        }
                    }
                    
                    // Group points are placed ahead of the start point, and the current teleport's
                    // own points are moved to the end, so they are walked last.
                    nextPointList.InsertRange(0, keyValue.Value.SelectMany(x => x.ConnectionPoints()));
                    foreach (var point in curTeleport.ConnectionPoints())
                    {
                        nextPointList.Remove(point);
                        nextPointList.Add(point);
                    }
                    break;
                }
            }
        }
        foreach (var startPnt in nextPointList)
        {
            // The teleport, if any, at this point, looked up again for each point because the list
            // can span several teleports.
            Teleport? curTeleport = teleportsDictionary.Values.SelectMany(x => x).ToList().FirstOrDefault(x => x.ConnectionPoints(new() { startPnt }).Any(y => y.IsToleranEqualTo(startPnt)));
            if (watchedTeleports is null)
            {
                foreach (var node in allNodesOnLs)
                {
                    if (startPnt.IsToleranEqualTo(node.InsertPoint))
                    {
                        if (!orderedNodes.All(x => x.Id != node.Id)) break;
                        // A node reached directly through a riser or break, with no wire in
                        // progress, gets a fake segment from the previous teleport's point. It
                        // copies line data from the first segment leading to the last registered
                        // node, so orderedNodes must already hold a node with a PreviousWire.
                        if (curWire is null && (curTeleport is Riser or Break))
                        {
                            //Создание fake сегмента
                            curWire = new(curTeleport.PrevTeleportInsPoint);
                            var sourceLsSegm = orderedNodes.Last().PreviousWire.SegmBetweenNodes.First();
                            LsSegment fakeSegm = new(
                                                       sourceLsSegm.LsName,
                                                       sourceLsSegm.UserLsName,
                                                       sourceLsSegm.LsType,
                                                       "",
                                                       sourceLsSegm.IdDescr,
                                                       "",
                                                       "",
                                                       sourceLsSegm.DwgId
                                                    )
                            {
                                Line = new(curTeleport.PrevTeleportInsPoint, startPnt),
                                IsFake = true,
                            };
                            var curTel = teleportInfos.Where(x => x.InsertPoint == startPnt).ToList();
                            curWire.SegmBetweenNodes.Add(fakeSegm);
                            if (curTel.Any() && !curTeleport.IsWatched)
                            {
                                watchedTeleports?.Add(curTeleport);
                                fakeSegm.VertLength = curTel.First().DistBetweenRisers;
                                
                                curTeleport.IsWatched = true;
                            }
                        }
                        // Without a wire there is nothing to attach, so the node is left
                        // unregistered.
                        if (curWire is null) break;
                        // A real first segment that starts at a teleport takes that teleport's
                        // vertical distance; a matching info entry must exist.
                        if (curTeleport is not null && !curWire.SegmBetweenNodes.First().IsFake)
                        {
                            var curTel = teleportInfos.Where(x => x.InsertPoint.IsToleranEqualTo(curTeleport.InsertPoint)).ToList();
                            curWire.SegmBetweenNodes.First().VertLength = curTel.First().DistBetweenRisers;
                        }

                        // The node gets its own copy of the segment list. curWire is then cleared,
                        // so segments after this node start a new wire.
                        node.PreviousWire = new(curWire.StartPoint) 
                        {
                            EndPoint = startPnt,
                            SegmBetweenNodes = new(curWire.SegmBetweenNodes)
                        };
                        orderedNodes.Add(node);
                        curWire = null;
                        break;
                    }
                }
            }
            var nextLsList = lsSegmList.Where(lsSegm => !lsSegm.IsWatched).ToList();

            if (nextLsList.Any())
            {
                var replLs = nextLsList.Where( x => x.Line.StartPoint.IsToleranEqualTo(startPnt) || x.Line.EndPoint.IsToleranEqualTo(startPnt)).ToList();
                Dictionary<LineSegment3d, double> priorityLine = new();

                // Probes and single-choice points skip prioritising; probes never recurse into
                // further probes.
                if (!isLessBranchObhod || watchedTeleports is not null || (replLs.Any() && replLs.Count() == 1))
                {
                    foreach (var item in replLs)
                    {
                        priorityLine.Add(item.Line, 0);
                    }
                }
                else
                {
                    // As in GetResistance, each candidate branch is measured by a probe from its
                    // far end, with this segment temporarily watched and the probe's flags cleared
                    // after.
                    foreach (var lsSegm in replLs)
                    {
                        lsSegm.IsWatched = true;
                        List<Teleport> lessTeleports = new();
                        List<LsSegment> lessLsSegm = new();
                        Wire lessWire = new(default);
                        FillNodeWires(lsName, teleportsDictionary, lsSegm.Line.StartPoint.IsToleranEqualTo(startPnt) ? lsSegm.Line.EndPoint : lsSegm.Line.StartPoint, lessWire , lessLsSegm, lsSegmList, new(), new(), lessTeleports, isLessBranchObhod);
                        lessLsSegm.ResetIsWatched();
                        lessTeleports.ResetIsWatched();
                        // Sum of PriorityLength over all segments the probe reached.
                        var wirLengh = lessLsSegm.Sum(x => x.PriorityLength());

                        var firstLsPnt = lsSegm.Line.StartPoint;
                        // Ring check: if the probe reaches another candidate segment at this same
                        // point, the branch loops back here.
                        if (!firstLsPnt.IsEqualTo(lsSegm.Line.EndPoint))
                        {
                            var otherSegm = replLs.Where(x => x.Handle != lsSegm.Handle && !x.Line.StartPoint.IsEqualTo(x.Line.EndPoint));
                            var sharedSegm = lessLsSegm.FirstOrDefault(x => otherSegm.Any(y => y.Handle == x.Handle));
                            if (sharedSegm is not null && Wire.RingSegment is null)
                            {
                                lessLsSegm.Clear();

                                var previousNodes = allNodesOnLs.Where(x => x.InsertPoint.IsToleranEqualTo(startPnt)).ToList();
                                // A second probe measures just the loop: it stops at the nodes on
                                // startPoint.
                                FillNodeWires(lsName, teleportsDictionary, lsSegm.Line.StartPoint.IsToleranEqualTo(startPnt) ? lsSegm.Line.EndPoint : lsSegm.Line.StartPoint, lessWire, lessLsSegm, lsSegmList, new(), previousNodes, lessTeleports, false, true);
                                // A loop made only of this segment itself does not count.
                                if (lessLsSegm.Count != 1 || !lessLsSegm.First().Line.IsToleranEqualTo(lsSegm.Line))
                                {
                                    var sourceDwg = DwgHelper.GetProjectDwgsInfo(new() { lsSegm.DwgId }).First();
                                    // The loop becomes the ring only if it is long enough: with
                                    // ScaleCoeff 100, probe length plus this segment must reach
                                    // 800. Only the first ring found is kept.
                                    if (lessLsSegm.Sum(x => x.Length()) + lsSegm.Length() >= 8 * sourceDwg.ScaleCoeff)
                                        Wire.RingSegment = sharedSegm;
                                }
                                lessLsSegm.ResetIsWatched();
                                lessTeleports.ResetIsWatched();
                            }
                        }

                        priorityLine.Add(lsSegm.Line, wirLengh);
                        lsSegm.IsWatched = false;
                    }
                }

                // Shortest probed branch first.
                var lineList = priorityLine.OrderBy(x => x.Value).Select(x => x.Key).ToList();
                foreach (var line in lineList)
                {
                    // Branches from a point share the wire in progress, or each starts a new one
                    // at this point.
                    var wire = curWire ?? new(startPnt);
                    // Skipped when deeper recursion has already consumed this segment.
                    var lsSegm = replLs.FirstOrDefault(x => x.Line.IsToleranEqualTo(line) && !x.IsWatched);
                    if (lsSegm is not null)
                    {
                        wire.SegmBetweenNodes.Add(lsSegm);
                        var curTel = teleportInfos.Where(x => x.InsertPoint.IsEqualTo(startPnt)).ToList();
                        if (curTeleport is not null && curTel.Any())
                        {
                            // A riser adds its vertical distance only once; other teleports add
                            // theirs whenever reached.
                            if (!curTeleport.IsWatched || curTeleport is not Riser)
                            {
                                if (watchedTeleports is null)
                                {
                                    var allTeleportPoints = allNodesOnLs.Select(x => x.InsertPoint).ToList();
                                    // Vertical length is added only when the teleport itself is
                                    // not at a node position. If the riser's previous point is a
                                    // node, the wire is also re-anchored to start there.
                                    if (!allTeleportPoints.Contains(curTeleport.InsertPoint))
                                    {
                                        if (curTeleport is Riser)
                                        {
                                            if (allTeleportPoints.Contains(curTeleport.PrevTeleportInsPoint))
                                            {
                                                lsSegm.VertLength = curTel.First().DistBetweenRisers;
                                                wire.StartPoint = curTeleport.PrevTeleportInsPoint;
                                            }
                                            else if (allNodesOnLs.All(x => x.Brand != "telep"))
                                            {
                                                lsSegm.VertLength = curTel.First().DistBetweenRisers;
                                            }
                                        }
                                        else
                                        {
                                            lsSegm.VertLength = curTel.First().DistBetweenRisers;
                                        }
                                    }
                                }
                                watchedTeleports?.Add(curTeleport);
                                // Probes add 1000 to PriorityAdditive on segments leaving a riser.
                                lsSegm.PriorityAdditive += (watchedTeleports is not null && curTeleport is Riser) ? 1000 : 0;
                                curTeleport.IsWatched = true;
                            }
                        }

                        // Marked before recursing so the far end cannot walk back along it.
                        lsSegm.IsWatched = true;
                        orderedLsSegmList.Add(lsSegm);
                        FillNodeWires(lsName, teleportsDictionary, lsSegm.Line.StartPoint.IsToleranEqualTo(startPnt) ? lsSegm.Line.EndPoint : lsSegm.Line.StartPoint, wire, orderedLsSegmList, lsSegmList, orderedNodes, allNodesOnLs, watchedTeleports, isLessBranchObhod, exitOnBlock);
                    }
                }
            }
        }
    }
}
