/*
 * Builds and reads XML descriptions of how the project's equipment is wired through communication
 * lines. CreateEquipTreeFile opens the project drawings and gives segments and devices their floor
 * locations. It then writes EquipTree.xml with three subtrees: a device tree rooted at
 * workstations and PCs, a line tree built through Algorithms.EquipTreeObhod, and a list of
 * autonomous devices. RecursiveReadTree walks "ls"/"dev" elements of such a tree and flattens them
 * into StructSchemaLsItem entries, split by location. GetCabJornalXmlData traces each line from
 * its start point with Algorithms.ObhodInDeep and emits segment groups between devices.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.StructSchema;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ModulesLibrary.utils
{
    public static class DocsHelper
    {
        /// <summary>
        /// Appends to structSchemaLsItems, which acts as the output accumulator, then recurses into
        /// every "dev" child. When isBadParent is true, the element itself is not converted, and
        /// the parent of each real line is looked up in equipList instead. Recursive calls leave
        /// isBadParent at its default of false, so equipList is consulted only at the level where
        /// the caller set the flag.
        /// </summary>
        public static void RecursiveReadTree(XElement curEquipXelem, List<StructSchemaLsItem> structSchemaLsItems,
            SsType ssType, SsFilterSystemsType ssFilterSystemsType, 
            List<StructSchemaEquip> equipList, bool isBadParent = false)
        {
            // With isBadParent set, the parent is null, so items emitted for virtual lines at this
            // level carry a null parent equipment.
            StructSchemaEquip curStructSchemaEquip = isBadParent ? null : curEquipXelem.ToStructSchemaEquip();

            foreach (XElement subLsXelem in curEquipXelem.Elements("ls"))
            {
                // An "ls" element without "dev" children yields no items, and the recursion loop
                // below has nothing to visit.
                List<XElement> subDevXelems = subLsXelem.Elements("dev").ToList();

                if (subDevXelems.Any())
                {
                    // The isVirt and type attributes must be present, because .Value and
                    // bool.Parse throw on a missing or non-boolean attribute. Real lines also need
                    // userlsName and lsName.
                    var curLsIsVirt = bool.Parse(subLsXelem.Attribute("isVirt").Value);
                    var curLsType = subLsXelem.Attribute("type").Value;
                    // Virtual lines have no user name, so their devices are converted with a null
                    // line name.
                    string curLsUserName = curLsIsVirt ? null : subLsXelem.Attribute("userlsName").Value;
                    List<StructSchemaEquip> structSchemaEquips =
                        subDevXelems.Select(x => x.ToStructSchemaEquip(curLsUserName)).ToList();

                    // Virtual lines produce one item per location group, with empty names and a
                    // placeholder type, sorted descending by position name. Any other virtual type
                    // produces no items here.
                    if (curLsIsVirt)
                    {
                        if (curLsType == "interface_485")
                        {
                            foreach (var group in structSchemaEquips.GroupBy(x => x.Location.ToString()))
                            {
                                structSchemaLsItems.Add(new StructSchemaLsItem(curStructSchemaEquip,
                                    string.Empty, string.Empty, "none1",
                                    group.OrderByDescending(x => x, new SsEquipPosnameComparer()).ToList()));
                            }
                        }
                        else if (curLsType == "address")
                        {
                            // Address groups keep only IsMro devices, and a group left empty after
                            // filtering is dropped.
                            foreach (var group in structSchemaEquips.GroupBy(x => x.Location.ToString()))
                            {
                                var newItemsList = group.Where(x => x.IsMro)
                                    .OrderByDescending(x => x, new SsEquipPosnameComparer()).ToList();

                                if (newItemsList.Any())
                                {
                                    structSchemaLsItems.Add(new StructSchemaLsItem(curStructSchemaEquip,
                                        string.Empty, string.Empty, "none3", newItemsList));
                                }
                            }
                        }
                        else if (curLsType == "control")
                        {
                            // Control groups keep only IsSonarMainEquip devices, and empty groups
                            // are dropped, as in the address branch.
                            foreach (var group in structSchemaEquips.GroupBy(x => x.Location.ToString()))
                            {
                                var newItemsList = group.Where(x => x.IsSonarMainEquip)
                                    .OrderByDescending(x => x, new SsEquipPosnameComparer()).ToList();

                                if (newItemsList.Any())
                                {
                                    structSchemaLsItems.Add(new StructSchemaLsItem(curStructSchemaEquip,
                                        string.Empty, string.Empty, "none3", newItemsList));
                                }
                            }
                        }
                    }
                    else
                    {
                        var curLsName = subLsXelem.Attribute("lsName").Value;
                        // The parent is found among equipList entries that list this line name.
                        // The first match goes to the head of the list and any further matches go
                        // to the end. Example: matches A and B with devices d1, d2 give [A, d1,
                        // d2, B]. With no match, the list has no parent at its head.
                        if (isBadParent)
                        {
                            var parentEquips =
                                equipList.Where(x => x.ConnectedLsNames.Contains(curLsName)).ToList();
                            if (parentEquips.Any())
                            {
                                structSchemaEquips.Insert(0, parentEquips.First());
                            }

                            structSchemaEquips.AddRange(parentEquips.Skip(1));
                        }
                        else
                        {
                            // Outside the isBadParent case, the head of the list is always the
                            // element's own equipment. The Middle reordering below relies on that
                            // head staying first.
                            structSchemaEquips.Insert(0, curStructSchemaEquip);
                        }

                        StructSchemaEquip prevItem = null;
                        var curOnBdStructSchemaEquips = new List<StructSchemaEquip>();
                        // Start-break information for the first run. It is replaced each time a
                        // location change closes a run.
                        var curLsBreakInfo = new LsBreakInfo(null, null, null, SsType.Full, null, false, false);

                        // The first RM module on non-address lines. It becomes the post-break
                        // equipment when a run that ends at its location is closed.
                        StructSchemaEquip rmFromFlags = null;
                        if (curLsType != "address")
                        {
                            rmFromFlags = structSchemaEquips.FirstOrDefault(x => x.IsRmModule);
                        }

                        var newSecStructSchemaEquips = new List<StructSchemaEquip>();

                        // For RS-485 lines that contain a main address device, the whole list,
                        // head included, is re-sorted. The keys are building name, then floor
                        // descending, then main address devices first, then position name
                        // descending. This sort can move the head away from index 0.
                        if (ssFilterSystemsType != SsFilterSystemsType.Notification && curLsType == "interface_485" &&
                            structSchemaEquips.Any(x => x.IsMainAddressEquip))
                        {
                            structSchemaEquips = structSchemaEquips.OrderBy(y => y.Location.BuildingName,
                                    new SsBuildingNamesComparer()).ThenByDescending(y => y.Location.FloorNum)
                                .ThenByDescending(x => x.IsMainAddressEquip)
                                .ThenByDescending(x => x, new SsEquipPosnameComparer()).ToList();
                        }
                        else if (ssType == SsType.Middle)
                        {
                            foreach (var curLocItemsGroup in structSchemaEquips.Skip(1).GroupBy(y => y.Location))
                            {
                                var groupingLsEqs = curLocItemsGroup.ToList().Where(x => x.IsBGrouping);
                                var z1 = groupingLsEqs.Concat(curLocItemsGroup.ToList().Where(x => !x.IsBGrouping)
                                    .OrderBy(x => x.Article));

                                newSecStructSchemaEquips.AddRange(z1);
                            }

                            newSecStructSchemaEquips.Insert(0, structSchemaEquips.First());
                            structSchemaEquips = newSecStructSchemaEquips;
                        }

                        //Вычисление 
                        foreach (var curStructSchemaEquip2 in structSchemaEquips)
                        {
                            if (prevItem != null)
                            {
                                // power12 lines never split on location. power220 lines split only
                                // if any device on the line is a flap.
                                if (!prevItem.Location.Equals(curStructSchemaEquip2.Location) && curLsType != "power12")
                                {
                                    if (curLsType != "power220" || structSchemaEquips.Any(x => x.IsFlap))
                                    {
                                        var onFloorNum = curStructSchemaEquip2.Location.FloorNum;
                                        // For address lines, the end break's last flag is true
                                        // only when the current start break renders a non-empty
                                        // string.
                                        var curLsBreakInfo2 = new LsBreakInfo(false, 
                                            new List<StructSchemaEquip> {curStructSchemaEquip2}, prevItem,
                                            ssType, null,
                                            GlobalNames.IsShowBuildBreaks, curLsType != "address" || curLsBreakInfo.ToString(null) != string.Empty);

                                        structSchemaLsItems.Add(new StructSchemaLsItem(curStructSchemaEquip,
                                            curLsName, curLsUserName, curLsType, curOnBdStructSchemaEquips, onFloorNum,
                                            curLsBreakInfo, curLsBreakInfo2));

                                        // The new start break carries the RM module only when the
                                        // run just closed sits at that module's location.
                                        var postBdId = rmFromFlags != null && prevItem.Location.Equals(rmFromFlags.Location)
                                            ? rmFromFlags
                                            : null;
                                        curLsBreakInfo = new LsBreakInfo(true, 
                                            new List<StructSchemaEquip> {curStructSchemaEquip2}, prevItem,
                                            ssType, postBdId, GlobalNames.IsShowBuildBreaks, curLsType != "address");
                                        curOnBdStructSchemaEquips = new List<StructSchemaEquip>();
                                    }
                                }
                            }

                            curOnBdStructSchemaEquips.Add(curStructSchemaEquip2);

                            // The last device is recognised by comparing Handle with the list's
                            // final element, and this flushes the open run.
                            if (structSchemaEquips.Last().Handle == curStructSchemaEquip2.Handle)
                            {
                                structSchemaLsItems.Add(new StructSchemaLsItem(curStructSchemaEquip,
                                    curLsName, curLsUserName, curLsType, curOnBdStructSchemaEquips, -1,
                                    curLsBreakInfo, null));
                            }

                            // Only the Location of prevItem is read on the next pass, to detect a
                            // run boundary.
                            prevItem = new StructSchemaEquip(curStructSchemaEquip2);
                        }
                    }
                }

                // Recursion visits every device of the line, whether or not items were emitted for
                // it, and always with isBadParent false.
                foreach (XElement subDevXelem in subLsXelem.Elements("dev"))
                {
                    RecursiveReadTree(subDevXelem, structSchemaLsItems, ssType, ssFilterSystemsType, equipList);
                }
            }
        }

        /// <summary>
        /// Returns the path of the tree file, or an empty string when the drawings fail to open or
        /// any exception is thrown. pm is advanced once after each major stage.
        /// </summary>
        public static string CreateEquipTreeFile(ProgressMeterWrapper pm)
        {
            var equipTreeFilePath = string.Empty;
            try
            {
                // Collects floors from every project drawing. Only drawings that contain at least
                // one floor are opened afterwards.
                var dwgs = DwgHelper.GetProjectDwgsInfo();

                var roomIds = new List<Floor>();
                foreach (var dwg in dwgs)
                {
                    roomIds.AddRange(AcDbHelper.GetDwgAreas(dwg.Path, ItemTypes.Floor).OfType<Floor>());
                }

                var allDwgIds = roomIds.Select(x => x.DwgId).Distinct();
                var rpMatrixs = dwgs.Where(x => allDwgIds.Contains(x.Id)).ToList();

                // If the needed drawings cannot be opened, nothing is written and an empty path is
                // returned.
                if (!AcDbHelper.OpenAllDwg(rpMatrixs.Select(x => x.Path).ToList(), true))
                {
                    return string.Empty;
                }

                UidHelper.Clear();
                var xdevTree = new XElement("device_tree");
                var allEquips = GenXmlHelper.GetEquipments().OfType<BaseEquipment>().ToList();
                // Non-autonomous devices are those that are not IsNoCabConnectible, plus any Mrk
                // regardless of that flag. All remaining devices end up in autonom_tree.
                var allNotAutonEquips = allEquips.Where(x => !x.IsNoCabConnectible || x is Mrk).ToList();

                // OrderBy on "is Als" places non-Als lines before Als lines, because false sorts
                // before true. SortByTypeAndSystemLsNum is then applied to that sequence.
                var allLss = GenXmlHelper.GetLsList().OrderBy(x => x is Als).SortByTypeAndSystemLsNum().ToList();

                // Workstation, RS-485 main module, PC and RS-485 line sequences are each ordered
                // by the trailing number of their name.
                var armEl = allNotAutonEquips.Where(x => x.IsArm).OrderBy(x => x.ModelPositName().LastNum());
                var rs485RmEl = allNotAutonEquips.Where(x => x.IsInterfaceMainModuleRs).OrderBy(x => x.ModelPositName().LastNum());
                var pcEl = allNotAutonEquips.Where(x => x.IsPс).OrderBy(x => x.ModelPositName().LastNum());
                var rs485Lss = allLss.Where(x => x.Type == "interface_485").OrderBy(x => x.Name.LastNum());
                var allTeleps = GenFittingHelper.GetAllTeleports();

                // Floors with an empty typical-area name are treated as simple floors. Every other
                // floor goes into otherFloors below.
                var allSimpleFloors = roomIds.Where(x => x.Location.TypicalAreaName == string.Empty).ToList();

                foreach (var simpleFloor in allSimpleFloors)
                {
                    // First cannot miss here, because rpMatrixs was built from the DwgIds of these
                    // same floors.
                    var curCab = rpMatrixs.First(x => x.Id == simpleFloor.DwgId);
                    var cabHandles = new List<string>();
                    var equipHandles = new List<string>();
                    AcDbHelper.GetFloorCabEquipHandles(simpleFloor.Handle, out cabHandles, out equipHandles, curCab.Name);

                    // Cable segments and devices found on a simple floor take that floor's
                    // Location. Their CopyGroupId is cleared so the pass below treats them as
                    // non-typical.
                    if (cabHandles.Any())
                    {
                        allLss.SelectMany(x => x.Segments).Where(x => cabHandles.Contains(x.Handle))
                            .ToList().ForEach(i =>
                            {
                                i.Location = simpleFloor.Location;
                                i.CopyGroupId = string.Empty;
                            });
                    }

                    if (equipHandles.Any())
                    {
                        allEquips.Where(x => equipHandles.Contains(x.Handle)).ToList().ForEach(i =>
                        {
                            i.Location = simpleFloor.Location;
                            i.CopyGroupId = string.Empty;
                        });
                    }
                }

                pm.MeterProgress();

                var otherFloors = roomIds.Except(allSimpleFloors);
                // Covers every project drawing, not only the opened ones. Devices with an empty
                // CopyGroupId, including those cleared just above, get their location refreshed
                // from the drawing's non-typical teleports and typical floors.
                foreach (var rpCab in dwgs)
                {
                    var noEquips = allEquips.Where(x => x.CopyGroupId == string.Empty && x.DwgId == rpCab.Id).ToList();

                    if (noEquips.Any())
                    {
                        var dwgTeleports = AcDbHelper.GetDwgNoTypicalTeleps(rpCab.Path);
                        noEquips.UpdateLocationInfo(rpCab.Path, dwgTeleports, otherFloors.Where(x => x.DwgId == rpCab.Id).ToList());
                    }
                }

                //Обход устройств
                var listWatchedLss = new List<string>();
                // Each workstation and PC becomes a root. Under it go its USB/Ethernet lines
                // ordered by type and number, under each line the RS-485 main modules on it, and
                // under each module its RS-485 lines.
                if (armEl.Any() || pcEl.Any())
                {
                    foreach (BaseEquipment baseEquipment in armEl)
                    {
                        var curRootXel = baseEquipment.ToTreeXElement();
                        foreach (var segm in allLss.Where(x => baseEquipment.ConnectedLsNames.Contains(x.Name))
                            .Where(x => x.Type == "interface_usb" || x.Type == "interface_eth")
                            .OrderBy(x => x.Type)
                            .ThenBy(x => x.Name.LastNum()))
                        {
                            var segmXel = segm.TreeXElement();
                            // Only the workstation pass records USB/Ethernet line names as
                            // watched. Both passes record RS-485 line names.
                            listWatchedLss.Add(segm.Name);

                            foreach (var rs485RmEquip in rs485RmEl.Where(x => x.ConnectedLsNames.Contains(segm.Name)))
                            {
                                var curRs485RmXel = rs485RmEquip.ToTreeXElement();

                                foreach (var rs485Ls in rs485Lss.Where(x => rs485RmEquip.ConnectedLsNames.Contains(x.Name)))
                                {
                                    curRs485RmXel.Add(rs485Ls.TreeXElement());
                                    listWatchedLss.Add(rs485Ls.Name);
                                }

                                segmXel.Add(curRs485RmXel);
                            }

                            curRootXel.Add(segmXel);
                        }

                        xdevTree.Add(curRootXel);
                    }

                    pm.MeterProgress();

                    foreach (BaseEquipment baseEquipment in pcEl)
                    {
                        var curRootXel = baseEquipment.ToTreeXElement();
                        foreach (var segm in allLss.Where(x => baseEquipment.ConnectedLsNames.Contains(x.Name))
                            .Where(x => x.Type == "interface_usb" || x.Type == "interface_eth")
                            .OrderBy(x => x.Type)
                            .ThenBy(x => x.Name.LastNum()))
                        {
                            var segmXel = segm.TreeXElement();

                            foreach (var rs485RmEquip in rs485RmEl.Where(x => x.ConnectedLsNames.Contains(segm.Name)))
                            {
                                var curRs485RmXel = rs485RmEquip.ToTreeXElement();

                                foreach (var rs485Ls in rs485Lss.Where(x => rs485RmEquip.ConnectedLsNames.Contains(x.Name)))
                                {
                                    curRs485RmXel.Add(rs485Ls.TreeXElement());
                                    listWatchedLss.Add(rs485Ls.Name);
                                }

                                segmXel.Add(curRs485RmXel);
                            }

                            curRootXel.Add(segmXel);
                        }

                        xdevTree.Add(curRootXel);
                    }

                    pm.MeterProgress();
                }

                var rootLsXelem = new XElement("ls_tree");

                //Дерево ШС 485
                listWatchedLss.AddRange(rs485Lss.Select(x => x.Name));
                var alsNames = allLss.Where(x => x is Als).Select(x => x.Name).ToList();
                foreach (Ls rs485Ls in rs485Lss)
                {
                    var rs485TreeElem = rs485Ls.TreeXElement();
                    var rs485TeleportsDict = rs485Ls.GetTeleports(true, null, allTeleps);

                    //Получение главного устройства кольца
                    var ringParentEquip =
                        allNotAutonEquips.Where(x => x.IsInterfaceMainModuleRs)
                            .FirstOrDefault(x => x.ConnectedLsNames.Contains(rs485Ls.Name));

                    KeyValuePair<Point3d, string> nextSearchPointNVertexCounter = ringParentEquip != null ?
                        new KeyValuePair<Point3d, string>(ringParentEquip.InsertPoint, ringParentEquip.DwgId) :
                        rs485Ls.GetStartPointObhod(rs485TeleportsDict.SelectMany(x => x.Value).ToList());
                    
                    // The line's devices are collected in traversal order from that start, and the
                    // main modules themselves are excluded.
                    var bdEquipments = rs485Ls.GetEquipSequence(new Dictionary<Point3d, string>() {
                        { nextSearchPointNVertexCounter.Key, nextSearchPointNVertexCounter.Value } },
                        allNotAutonEquips, null, null, "", false, rs485TeleportsDict).OfType<BaseEquipment>()
                        .Where(x => !x.IsInterfaceMainModuleRs).ToList();
                    
                    // Devices connected to more ALS lines come first, then the rest by trailing
                    // position number. The traversal priority is the type's index in
                    // LsTypePriority.
                    Algorithms.EquipTreeObhod(rs485Ls.Type, rs485TreeElem, bdEquipments.
                            OrderByDescending(x => x.ConnectedLsNames.Count(y => alsNames.Contains(y)))
                            .ThenBy(x=> x.ModelPositName().LastNum()).ToList(),
                        allLss, allNotAutonEquips, listWatchedLss, GenLsHelper.LsTypePriority.IndexOf(rs485Ls.Type), pm, allTeleps);
                   
                    rootLsXelem.Add(rs485TreeElem);
                }

                // Address and notification lines not yet placed that have a main address device
                // are gathered under one virtual RS-485 root.
                var addressLstNames = allLss.Where(x => (x.Type == "address" || 
                                      x.Type == "notif_sound" || x.Type == "notif_light") &&
                                      !listWatchedLss.Contains(x.Name) &&
                                      allNotAutonEquips.Any(y => y.ConnectedLsNames.Contains(x.Name) && y.IsMainAddressEquip)).
                    OrderBy(x=> x.Name.LastNum()).ToList();

                if (addressLstNames.Any())
                {
                    var addressLsTreeRoot = new XElement("ls", new XAttribute("type", "interface_485"),
                        new XAttribute("isVirt", true));
                    foreach (var als in addressLstNames)
                    {
                        // This is re-checked inside the loop because listWatchedLss is handed to
                        // every EquipTreeObhod call.
                        if (!listWatchedLss.Contains(als.Name))
                        {
                            var addressRootEquip = allNotAutonEquips.FirstOrDefault(y => y.ConnectedLsNames.Contains(als.Name) &&
                                                                                        y.IsMainAddressEquip);

                            if (addressRootEquip != null)
                            {
                                Algorithms.EquipTreeObhod("interface_485", addressLsTreeRoot, 
                                    new List<BaseEquipment>() { addressRootEquip }, allLss, allNotAutonEquips, listWatchedLss,
                                    GenLsHelper.LsTypePriority.IndexOf("interface_485"), pm, allTeleps);
                            }
                        }
                    }

                    rootLsXelem.Add(addressLsTreeRoot);
                }

                // Unplaced control lines with an RM module, and unplaced low-voice notification
                // lines with an MRO device, go under one virtual "address" root. The low-voice
                // lines are processed first because of the Concat order.
                var mainLss = allLss.Where(x => x.Type == "control" && !listWatchedLss.Contains(x.Name) &&
                                                allNotAutonEquips.Any(y => y.ConnectedLsNames.Contains(x.Name) && y.IsRmModule))
                    .OrderBy(x => x.Name.LastNum()).ToList();
                var notifVoiceLowLss = allLss.Where(x => x.Type == "notif_voice_low" && !listWatchedLss.Contains(x.Name) &&
                                                         allNotAutonEquips.Any(y => y.ConnectedLsNames.Contains(x.Name) && y.IsMro))
                    .OrderBy(x => x.Name.LastNum()).ToList();
                if (mainLss.Any() || notifVoiceLowLss.Any())
                {
                    var addressMainLsTreeRoot = new XElement("ls", new XAttribute("type", "address"),
                        new XAttribute("isVirt", true));

                    foreach (var als in notifVoiceLowLss.Concat(mainLss))
                    {
                        if (!listWatchedLss.Contains(als.Name))
                        {
                            // Control lines start from their first RM module and low-voice lines
                            // from their first MRO device. Both are traversed as "address", and a
                            // line without the required device is skipped.
                            if (als.Type == "control")
                            {
                                var addressMainRootEquip = allNotAutonEquips.FirstOrDefault(x => x.IsRmModule &&
                                                                           x.ConnectedLsNames.Contains(als.Name));
                            
                                if (addressMainRootEquip != null)
                                {
                                    Algorithms.EquipTreeObhod("address", addressMainLsTreeRoot, new List<BaseEquipment>()
                                            { addressMainRootEquip }, allLss, 
                                        allNotAutonEquips, listWatchedLss,
                                        GenLsHelper.LsTypePriority.IndexOf("address"), pm, allTeleps);
                                }
                            }
                            else
                            {
                                var addressNotifOther = allNotAutonEquips.FirstOrDefault(x => x.IsMro &&
                                                                           x.ConnectedLsNames.Contains(als.Name));
                                if (addressNotifOther != null)
                                {
                                    Algorithms.EquipTreeObhod("address", 
                                        addressMainLsTreeRoot, new List<BaseEquipment>() 
                                            { addressNotifOther }, allLss, allNotAutonEquips, listWatchedLss,
                                        GenLsHelper.LsTypePriority.IndexOf("address"), pm, allTeleps);
                                }
                            }
                        }
                    }

                    rootLsXelem.Add(addressMainLsTreeRoot);
                }

                // Feedback and notification lines still unplaced that connect to a sonar main
                // device or an RM module are gathered under a virtual "control" root.
                var notifFeedbackLsNames = allLss.Where(x => (x.Type == "feedback" || 
                                       x.Type == "notif_voice" || x.Type == "notif_voice_low" || 
                                       x.Type == "notif_light" || x.Type == "notif_sound") &&
                                       !listWatchedLss.Contains(x.Name) &&
                                       allNotAutonEquips.Any(y => y.ConnectedLsNames.Contains(x.Name) &&
                                                                  (y.IsSonarMainEquip || y.IsRmModule)))
                    .OrderBy(x => x.Name.LastNum()).ToList();

                if (notifFeedbackLsNames.Any())
                {
                    var adres485VirtualRootLsXelem =
                        new XElement("ls", new XAttribute("type", "control"),
                            new XAttribute("isVirt", true));
                    foreach (Ls notifFeedbackLs in notifFeedbackLsNames)
                    {
                        if (!listWatchedLss.Contains(notifFeedbackLs.Name))
                        {
                            BaseEquipment addressControlRootEquip;
                            // notif_voice and feedback lines start from a sonar main device and
                            // are traversed as "control". The other types start from an RM module
                            // and are traversed as "address". A line lacking the needed device is
                            // silently skipped, and the virtual root is still added.
                            if (notifFeedbackLs.Type == "notif_voice" || notifFeedbackLs.Type == "feedback")
                            {
                                addressControlRootEquip = allNotAutonEquips.FirstOrDefault(x => x.IsSonarMainEquip &&
                                    x.ConnectedLsNames.Contains(notifFeedbackLs.Name));

                                if (addressControlRootEquip != null)
                                {
                                    Algorithms.EquipTreeObhod("control", adres485VirtualRootLsXelem,
                                        new List<BaseEquipment>() { addressControlRootEquip }, allLss,
                                        allNotAutonEquips, listWatchedLss,
                                        GenLsHelper.LsTypePriority.IndexOf("control"), pm, allTeleps);
                                }
                            }
                            else
                            {
                                addressControlRootEquip = allNotAutonEquips.FirstOrDefault(x => x.IsRmModule &&
                                    x.ConnectedLsNames.Contains(notifFeedbackLs.Name));

                                if (addressControlRootEquip != null)
                                {
                                    Algorithms.EquipTreeObhod("address", adres485VirtualRootLsXelem,
                                        new List<BaseEquipment>()  { addressControlRootEquip }, 
                                        allLss, allNotAutonEquips, listWatchedLss,
                                        GenLsHelper.LsTypePriority.IndexOf("address"), pm, allTeleps);
                                }
                            }
                        }
                    }

                    rootLsXelem.Add(adres485VirtualRootLsXelem);
                }

                var autonomTreeRoot = new XElement("autonom_tree");

                //Все остальные автономные устройства
                foreach (var eq in allEquips.Except(allNotAutonEquips).ToList())
                {
                    autonomTreeRoot.Add(eq.ToTreeXElement());  
                }

                pm.MeterProgress();
                // The document declares windows-1251 encoding. It holds the device tree, the line
                // tree and the autonomous tree under one versioned root.
                var allDataDoc = new XDocument(new XDeclaration("1.0", "windows-1251", "yes"),
                    new XElement("SelvetraCADTree",
                        new XAttribute("Version", "1.0"), xdevTree, rootLsXelem, autonomTreeRoot));

                var xmlFilePath = System.IO.Path.Combine(GlobalNames.ProjectDbDirectoryPath, "EquipTree.xml");
                allDataDoc.Save(xmlFilePath);
                // The XML is saved as EquipTree.xml. The returned value is whatever
                // Utils.ChangeFileExtension gives for that path with the "rdt" extension.
                equipTreeFilePath = Utils.ChangeFileExtension(xmlFilePath, "rdt");
            }
            catch (System.Exception ex)
            {
                // Failures are logged and echoed to the active document's command line, and the
                // caller receives an empty path.
                equipTreeFilePath = string.Empty;
                Logger.Error(ex, "Ошибка метода CreateEquipTreeFile:");
                Application.DocumentManager.MdiActiveDocument.Editor.
                    WriteMessage("Ошибка метода CreateEquipTreeFile: " + 
                                 ex.Message + "\n");
            }
            return equipTreeFilePath;
        }

        /// <summary>
        /// Emits one CommunicLine per line that has segments, a start point and a matching start
        /// segment. Each CommunicLine holds SegmsBetweenBlocks entries produced from the traversal
        /// results.
        /// </summary>
        public static XDocument GetCabJornalXmlData()
        {
            XDocument curCabDoc = new XDocument();
            curCabDoc.Add(new XElement("CommunicLines"));

            var cjInfoList = new List<CabJournItemInfo>();

            var allLss = GenXmlHelper.GetLsList().SortByTypeAndSystemLsNum().ToList();
            // The meter is sized by the line count. It is advanced once after setup and once per
            // fully processed line.
            var pm = new ProgressMeterWrapper(allLss.Count, "Создание КЖ:");
            var allTeleps = GenFittingHelper.GetAllTeleports();
            var boxItems = GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath);
            pm.MeterProgress();

            foreach (var curLs in allLss)
            {
                if (curLs.Segments.Count == 0) continue;

                var lsEquips = curLs.GetEquipments();
                // Box positions from the fittings database are added to the line's devices as
                // candidate items for the traversal.
                var lsEquipsWithBox = lsEquips.Concat(boxItems).ToList();
                var rmTelephDict = curLs.GetTeleports(true, null, allTeleps);

                KeyValuePair<Point3d, string> startPointInfo = curLs.GetStartPointObhod2(curLs.MainEquip, 
                    true, rmTelephDict.SelectMany(x => x.Value).ToList());

                // A start point equal, within tolerance, to the origin means none was found, and
                // the line is skipped without a node.
                if (startPointInfo.Key.IsToleranEqualTo(new Point3d())) continue;
                // cjInfoList is reused across lines. It is cleared here, filled by ObhodInDeep
                // through its last argument, then read below.
                cjInfoList.Clear();

                // The start segment is the one in the start point's drawing whose start or end
                // point coincides with that point.
                var startSegm = curLs.Segments.Where(x => x.DwgId == startPointInfo.Value).
                    FirstOrDefault(x => x.Line.StartPoint.IsToleranEqualTo(startPointInfo.Key) ||
                                        x.Line.EndPoint.IsToleranEqualTo(startPointInfo.Key));

                if (startSegm == null) continue;

                var hasTelepEquips = lsEquips.Any(x => x is IEquipTelep);

                Algorithms.ObhodInDeep(curLs.Name, rmTelephDict, startPointInfo, curLs.Segments,
                    new List<BaseItemDb>(), lsEquipsWithBox, hasTelepEquips, false, null, false, true, true, cjInfoList);

                XElement curCommunicLineNode = new XElement("CommunicLine");
                curCommunicLineNode.SetAttributeValue("userLsName", curLs.UserName);

                // The type is read from the line database file by lsName, not taken from
                // curLs.Type.
                string curLsTypeKj = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath,
                    new KeyValuePair<string, string>("lsName", curLs.Name), "type", "CommunicLines", "CommunicLine");

                curCommunicLineNode.SetAttributeValue("type", curLsTypeKj);

                var mainEquip = GenXmlHelper.GetItemByHandle(curLs.MainHandle, GlobalNames.EquipDbFilePath, false, false);
                curCommunicLineNode.SetAttributeValue("mainName", mainEquip != null ?
                    mainEquip.ModelPositName() : "");

                // curGpId and prevSegmIdDescr restart for each line. A group id increases whenever
                // the last segment's IdDescr changes. Example: IdDescr values A, A, B give
                // GroupIds 1, 1, 2, with isFirst set on the first and third nodes.
                XElement curSegmGrNode = null;
                int curGpId = 0;
                string prevSegmIdDescr = "";

                foreach (CabJournItemInfo cjItem in cjInfoList)
                {
                    string firstItemPosName = cjItem.FirstItem != null ?
                         cjItem.FirstItem.ModelPositName() : string.Empty;
                    string lastItemPosName = cjItem.LastItem != null ? 
                        cjItem.LastItem.ModelPositName() : string.Empty;

                    curSegmGrNode = new XElement("SegmsBetweenBlocks");
                    curSegmGrNode.SetAttributeValue("firstEquip", firstItemPosName);
                    curSegmGrNode.SetAttributeValue("lastEquip", lastItemPosName);

                    // Traversal entries without segments produce no node, although their device
                    // names are read.
                    if (cjItem.Segments.Any())
                    {
                        var segm = cjItem.Segments.Last();
                        if (prevSegmIdDescr != segm.IdDescr)
                        {
                            curGpId++;
                            curSegmGrNode.SetAttributeValue("isFirst", true);
                            prevSegmIdDescr = segm.IdDescr;
                        }

                        // Length is the sum of DbLength over all segments in the entry. dwgId,
                        // handle and id come from its last segment.
                        var groupSum = cjItem.Segments.Sum(x => x.DbLength);
                        curSegmGrNode.SetAttributeValue("dwgId", segm.DwgId);
                        curSegmGrNode.SetAttributeValue("handle", segm.Handle);
                        curSegmGrNode.SetAttributeValue("id", segm.IdDescr);
                        curSegmGrNode.SetAttributeValue("length", groupSum);
                        curSegmGrNode.SetAttributeValue("GroupId", curGpId);
                        curCommunicLineNode.Add(curSegmGrNode);
                    }
                }

                if (curSegmGrNode != null && !curSegmGrNode.Attributes("lastEquip").Any())
                {
                    curSegmGrNode.SetAttributeValue("lastEquip", "");
                    curCommunicLineNode.Add(curSegmGrNode);
                }

                // The line node is appended even when it has no segment groups.
                curCabDoc.Elements("CommunicLines").First().Add(curCommunicLineNode);
                pm.MeterProgress();
            }

            // Closes the progress meter before returning the assembled document.
            pm.Stop();
            return curCabDoc;
        }
    }
}
