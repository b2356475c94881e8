/*
 * Models one schema line with its equipment and turns it into grouping keys and a delimited text
 * record. The constructor sets the equipment order and attaches break labels according to the line
 * type string. In the "power220" case it also reads a static filter setting that is shared by all
 * instances. GroupingKey returns a string that is equal for lines which should be treated alike at
 * the chosen detail level. ToString picks which equipment to print at that level, condenses
 * repeats, and joins location, names, break texts and equipment with "##", "$" and "||"
 * separators. Both methods and BuildingName read the first equipment item with First(), so they
 * throw on an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulesLibrary.utils;

namespace ModulesLibrary.StructSchema
{
    public class StructSchemaLsItem
    {
        /// <summary>
        /// Static, so one value is shared by every line; it must be set before construction because
        /// the "power220" branch reads it inside the constructor.
        /// </summary>
        public static SsFilterSystemsType SsFilterSystemsType { get; set; }
        public StructSchemaLsItem(StructSchemaEquip parentEquip,
            string lsName, 
            string userLsName, 
            string lsType, 
            List<StructSchemaEquip> equipInfos, 
            int floorNumGoTo = -1,
            LsBreakInfo beginBreakInfo = null,
            LsBreakInfo endBreakInfo = null)
        {
            LsName = lsName;
            UserLsName = userLsName;
            LsType = lsType;
            EquipInfos = equipInfos;
            ParentEquip = parentEquip;

            // Picked before any reordering: the first address label or RM module on the line; the
            // "control"/"noaddress" branch reuses it further down.
            var sonarEquip = EquipInfos.FirstOrDefault(x => x.IsAddressLabel || x.IsRmModule);
            BeginBreakInfo = beginBreakInfo == null ? new List<LsBreakInfo>() : new List<LsBreakInfo> { beginBreakInfo };

            // When the parent is sonar main equipment and the line holds such a label or module,
            // the item order is reversed and the parent becomes a new StructSchemaEquip built from
            // that item; Reverse acts in place on the caller's list, since EquipInfos holds that
            // same reference.
            if (sonarEquip != null && ParentEquip != null && ParentEquip.IsSonarMainEquip)
            {
                EquipInfos.Reverse();
                ParentEquip = new StructSchemaEquip(sonarEquip);
            }
            
            // Never null after construction, so ToString can format it without a null check.
            EndBreakInfo = endBreakInfo ?? new LsBreakInfo();
            MergedLsItems = new List<StructSchemaLsItem>();
            FloorNumGoTo = floorNumGoTo;

            // Labels are added only when the line has a power source and no IsPowerBr item: the
            // source gets a blank from-label, and every item with a different Handle gets a
            // to-label naming the source's PositName.
            if (LsType == "power12")
            {
                var powerSource = EquipInfos.FirstOrDefault(x => x.IsPowerSourse);
                var pwBr = EquipInfos.FirstOrDefault(x => x.IsPowerBr);
                if (powerSource != null && pwBr == null)
                {
                    powerSource.BreakFromInfo = new EquipBreakInfo(LsType, " ");
                    foreach (var equipInfo in EquipInfos.Where(x => x.Handle != powerSource.Handle))
                    {
                        equipInfo.BreakToInfo = new EquipBreakInfo(LsType, "От " + powerSource.PositName);
                    }
                }
            }
            else if (LsType == "power220")
            {
                // Labels are set only when the shared filter is at its default value and every
                // item is ALS-connectible; a single incompatible item leaves all of them
                // unlabelled.
                if (SsFilterSystemsType == default(SsFilterSystemsType))
                {
                    if (EquipInfos.All(x => x.IsAlsConnectible))
                    {
                        foreach (var equipInfo in EquipInfos)
                        {
                            equipInfo.BreakToInfo = new EquipBreakInfo(LsType, "Ввод 220 В");
                        }
                    }
                }
            }
            else if (LsType == "interface_usb" || LsType == "interface_eth")
            {
                // Moves the first RS interface module to the head of the line and keeps the other
                // items in their order.
                var moduleRs = EquipInfos.FirstOrDefault(x => x.IsInterfaceModuleRs);
                if (moduleRs != null)
                {
                    var index = EquipInfos.IndexOf(moduleRs);
                    EquipInfos.RemoveAt(index);
                    EquipInfos.Insert(0, moduleRs);
                }
            }
            else if (LsType == "interface_485")
            {
                // OrderByDescending on a bool puts main address items first; the sort is stable,
                // so order inside each group is kept, and EquipInfos becomes a new list that is no
                // longer the caller's.
                EquipInfos = EquipInfos.OrderByDescending(x => x.IsMainAddressEquip).ToList();
            }
            else if (LsType == "control" || LsType == "noaddress")
            {
                // Cross-labels the label/module found earlier and the sonar main item, so that
                // each one's break text names the other's PositName.
                var remoteControl = EquipInfos.FirstOrDefault(x => x.IsSonarMainEquip);
                if (sonarEquip != null && remoteControl != null)
                {
                    sonarEquip.BreakFromInfo = new EquipBreakInfo(LsType, "K " + remoteControl.PositName);
                    remoteControl.BreakToInfo = new EquipBreakInfo(LsType, "От " + sonarEquip.PositName);
                }
            }
            else if (LsType == "notif_sound" || LsType == "notif_light")
            {
                var maeq = EquipInfos.FirstOrDefault(x => x.IsMainAddressEquip);
            }
        }

        public StructSchemaEquip ParentEquip { get; set; }
        public string UserLsName { get; set; }
        public int FloorNumGoTo { get; set; }
        public List<StructSchemaLsItem> MergedLsItems { get; set; }
        public string LsName { get; private set; }
        public string LsType { get; set; }
        public List<StructSchemaEquip> EquipInfos { get; set; }
        public List<LsBreakInfo> BeginBreakInfo { get; set; }
        public LsBreakInfo EndBreakInfo { get; set; }

        /// <summary>
        /// Здание линии: здание ее первого устройства.
        /// </summary>
        public string BuildingName => EquipInfos.First().Location.BuildingName;

        public string GroupingKey(SsType ssType)
        {
            var builder = string.Empty;
            if (ssType == SsType.Middle || ssType == SsType.Full)
            {
                // The parent part stays empty when there is no parent, or for a "none3" line that
                // carries sonar main equipment.
                if (ParentEquip == null || (LsType == "none3" && EquipInfos.Any(x => x.IsSonarMainEquip)))
                {
                    builder += string.Empty;
                }
                else
                {
                    builder += ParentEquip.Handle;
                }
                builder += string.Join(", ", BeginBreakInfo.Select(x => x.ToString(null)).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
                builder += EquipInfos.First().Location;
                // Sorting by Handle makes the key independent of the order of items on the line.
                builder += string.Join("", EquipInfos.Where(x => !x.IsAddressLabel && !x.IsRmModule).OrderBy(x => x.Handle).Select(x => x.Handle));
            }
            else
            {
                // Other levels key on kinds rather than identities: the parent Article followed by
                // booleans, which concatenate as "True"/"False". For example, parent "X", other
                // items present, not "none3", location L, no sonar main item and no label gives
                // "XTrueFalse" + L + "FalseFalse".
                if (ParentEquip == null || (LsType == "none3" && EquipInfos.Any(x => x.IsSonarMainEquip)))
                {
                    builder += string.Empty;
                }
                else
                {
                    builder +=  ParentEquip.Article;
                }
                // Except with the parent tells whether the line holds any item besides its parent.
                builder += EquipInfos.Except(new List<StructSchemaEquip>
                {
                    ParentEquip
                }).Any();
                builder += (LsType == "none3");
                builder += EquipInfos.First().Location;
                builder += EquipInfos.Any(x => x.IsSonarMainEquip);
                builder += string.Empty;
                builder += EquipInfos.Any(x => x.IsRmModule || x.IsAddressLabel);
            }

            return builder;
        }

        public string ToString(SsType ssType, List<StructSchemaLsItem> allLsItems)
        {
            var location = EquipInfos.First().Location;
            var equipInfosForSaveText = new List<StructSchemaEquip>();

            // At Full, or at Middle with at most three items, every item is printed; this branch
            // uses EquipInfos itself, not a copy.
            if (ssType == SsType.Full || (ssType == SsType.Middle && EquipInfos.Count() <= 3))
            {
                equipInfosForSaveText = EquipInfos;
            }
            else if (ssType == SsType.Middle)
            {
                if (LsType == "none1" || LsType == "interface_485")
                {
                    equipInfosForSaveText.AddRange(EquipInfos);
                }
                else
                {
                    // A Middle run is a stretch of consecutive items with the same Article. A run
                    // longer than three collapses to its first and last items, with the first
                    // item's ShortCount holding the run length. An item connected to more than one
                    // line forces a flush before it, and a run containing such an item is printed
                    // in full. For example, A,A,A,A,B flushes at B: the first A gets ShortCount
                    // "4", and the first and fourth A are printed, then B.
                    StructSchemaEquip prevEquip = null;
                    var parts = new List<StructSchemaEquip>();
                    foreach (var equipInfo in EquipInfos)
                    {
                        if (prevEquip != null)
                        {
                            if (equipInfo.Article != prevEquip.Article || equipInfo.ConnectedLsNames.Count > 1)
                            {
                                if (parts.Count > 3 && !parts.Any(x => x.ConnectedLsNames.Count > 1))
                                {
                                    parts.First().ShortCount = parts.Count.ToString();
                                    equipInfosForSaveText.Add(parts.First());
                                    equipInfosForSaveText.Add(parts.Last());
                                }
                                else
                                {
                                    equipInfosForSaveText.AddRange(parts);
                                }

                                parts = new List<StructSchemaEquip>();
                            }


                            // The last item joins the open run, which is flushed here because no
                            // later item would trigger the flush; five A's yield the first A
                            // (ShortCount "5") and the fifth.
                            if (EquipInfos.Last() == equipInfo)
                            {
                                parts.Add(equipInfo);

                                if (equipInfo.Article == prevEquip.Article && parts.Count > 3 && !parts.Any(x => x.ConnectedLsNames.Count > 1))
                                {
                                    parts.First().ShortCount = parts.Count.ToString();
                                    equipInfosForSaveText.Add(parts.First());
                                    equipInfosForSaveText.Add(parts.Last());
                                }
                                else
                                {
                                    equipInfosForSaveText.AddRange(parts);
                                }
                            }
                        }

                        parts.Add(equipInfo);
                        prevEquip = equipInfo;
                    }
                }
            }
            else if (ssType == SsType.Small)
            {
                if (LsType == "none1" || LsType == "interface_485")
                {
                    equipInfosForSaveText.AddRange(EquipInfos.Where(x => !Equals(x, ParentEquip)));
                }
                else
                {
                    // At Small, the items other than the parent are split by IsBGrouping. The
                    // non-B items are grouped by Article, and the first item of each group stands
                    // for it, with ShortCount set to the group size.
                    foreach (var eqGroup in EquipInfos.Except(new List<StructSchemaEquip> { ParentEquip }).Where(x => x.IsBGrouping == false)
                        .GroupBy(x => x.Article).ToDictionary(x => x, x => x))
                    {
                        var eq = eqGroup.Value.First();
                        eq.ShortCount = eqGroup.Value.Count().ToString();
                        equipInfosForSaveText.Add(eq);
                    }

                    // B-grouping items are also grouped by Article, but those for which
                    // IsShowBreakInfo(ssType) is true add their Handle to the key, so they merge
                    // only with items of the same handle.
                    foreach (var eqGroup in EquipInfos.Except(new List<StructSchemaEquip> { ParentEquip }).Where(x => x.IsBGrouping == true)
                        .GroupBy(x => x.Article + (x.IsShowBreakInfo(ssType) ? x.Handle : string.Empty)).ToDictionary(x => x, x => x))
                    {
                        var eq = eqGroup.Value.First();
                        eq.ShortCount = eqGroup.Value.Count().ToString();
                        equipInfosForSaveText.Add(eq);

                        // When several B-grouping items collapse into one, any line in allLsItems
                        // whose parent has a dropped item's handle takes the kept item's Handle;
                        // this mutates those parent objects so the other lines point at the
                        // printed item.
                        if (eqGroup.Value.Count() > 1)
                        {
                            var handles = eqGroup.Value.Skip(1).Select(x => x.Handle).ToList();

                            foreach (var ls in allLsItems.Select(x => x.ParentEquip))
                            {
                                if (ls != null && handles.Contains(ls.Handle))
                                {
                                    ls.Handle = eq.Handle;
                                }
                            }
                        }
                    }
                }

                // добавление прибора управления в производный шлейф
                if (ParentEquip != null && EquipInfos.Contains(ParentEquip))
                {
                    // The parent is printed first, but only when it is itself on this line.
                    equipInfosForSaveText.Insert(0, ParentEquip);
                    if (LsType == "interface_usb" || LsType == "interface_eth")
                    {
                        var module = equipInfosForSaveText.FirstOrDefault(x => x.IsInterfaceModuleRs);
                        if (ParentEquip.IsInterfaceModuleRs == false && module != null)
                        {
                            // For USB/Ethernet lines whose parent is not an RS module, the RS
                            // module is removed and a new StructSchemaEquip built from it goes to
                            // the very front, ahead of the parent.
                            var eq = new StructSchemaEquip(module);
                            equipInfosForSaveText.Remove(module);
                            equipInfosForSaveText.Insert(0, eq);
                        }
                    }
                }
            }

            // Joins the distinct, non-blank begin break texts with ", ".
            string prefBreakInfo = string.Join(", ", BeginBreakInfo.Select(x => x.ToString(null)).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
            string sufBreakInfo = string.Empty;

            if (LsType == "interface_485")
            {
                // On RS-485 lines with a main address item, the begin break text moves to the
                // first printed item's BreakToInfo, tagged with UserLsName, and is then cleared so
                // the header does not repeat it.
                if (equipInfosForSaveText.Any(x => x.IsMainAddressEquip) && equipInfosForSaveText.Any() && prefBreakInfo != string.Empty)
                {
                    equipInfosForSaveText.First().BreakToInfo.AddBreakInfo(new EquipBreakInfo("interface_485", prefBreakInfo, new List<string> { UserLsName }));
                    prefBreakInfo = string.Empty;
                }
            }

            // The floor is left blank for OutsideBuilding; building B on floor 2 gives "B##2##".
            var locationPart = location.BuildingName + "##" + (location.BuildingName == BuildingLocation.OutsideBuilding ? string.Empty : location.FloorNum.ToString()) + "##";
            List<string> names;
            // The user names of the merged lines and of this line are grouped by GroupUserLsNames
            // and joined with "$". That call also outputs names, which the end break formatting
            // below needs, so it must run first.
            var namesPart = string.Join("$", MergedLsItems.Concat(new List<StructSchemaLsItem> { this }).Select(x=>x.UserLsName).ToList().GroupUserLsNames(out names)) + "##" + LsType + "||" + (prefBreakInfo != string.Empty ? "$" + prefBreakInfo + "##" : string.Empty);

            sufBreakInfo = EndBreakInfo.ToString(names);
            if (LsType == "interface_485")
            {
                if (equipInfosForSaveText.Any(x => x.IsMainAddressEquip) && equipInfosForSaveText.Any() && sufBreakInfo != string.Empty)
                {
                    // Same transfer as for the begin text, but the end break text goes to the last
                    // printed item's BreakFromInfo.
                    equipInfosForSaveText.Last().BreakFromInfo.AddBreakInfo(new EquipBreakInfo("interface_485", sufBreakInfo, new List<string> { UserLsName }));
                    sufBreakInfo = string.Empty;
                }
            }

            // Items are joined with "##"; any end break text that remains follows as "##$" plus
            // that text.
            var equipsPart = string.Join("##", equipInfosForSaveText.Select(x => x.ToString(ssType)));
            var endBreakPart = sufBreakInfo != string.Empty ? "##$" + sufBreakInfo : string.Empty;

            return locationPart + namesPart + equipsPart + endBreakPart;
        }
    }
}
