/*
 * Models a device that belongs to a numbered group given by TelepId: one master plus slaves whose
 * database rows share the same id. Group members are found through the equipment XML and cached in
 * Groupmate. That list drives port merging, the spreading of address lines to mates, connection
 * points, and the collection of shared lines on delete. Position names depend on role: masters
 * append the group number to the base name, while slaves carry PositionText, group number and
 * slot. GetCopyPositName picks a free group or slot for a copy.
 */
using System.Collections.Generic;
using System.Linq;

using ModulesLibrary.Names;
using ModulesLibrary.utils;
using ModulesLibrary.LsItems;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;

namespace ModulesLibrary.Items.Equip
{
    public class Krk : BaseFullEquipment, IEquipTelep, ITeleport, IConnectible, IPortConnectible, IMasterable
    {
        /// <summary>
        /// Sets the slot limit per group. Slave names run from group.1 to group.MaxCountInGroup,
        /// and the master tooltip shows this value as the capacity.
        /// </summary>
        public static int MaxCountInGroup = 4;
        public string TelepId { get; set; }
        public bool IsMaster { get; set; }

        private List<BaseItemDb> _groupmate;

        private List<Point3d> _connectionPoints;

        public Krk(string telepId, string positionText, string positionName, string handle, string positType,
            string dwgId, string name, string brand, string manufacturer, double cablingHeight, double mountingHeight,
            int addressCnt, bool isMaster, string article, string copyGroupId, string location, string ugoName)
            : base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer,
            cablingHeight, mountingHeight, addressCnt, string.Empty, article, copyGroupId, location, ugoName, string.Empty, string.Empty, false)
        {
            TelepId = telepId;
            IsMaster = isMaster;
        }



        public override string ModelPositName(string positionName = "")
        {
            if (positionName != string.Empty) FirstPositionName = positionName;
            string name = string.Empty;
            if (IsMaster) name =  base.ModelPositName() + "." + TelepId ;
            else name = FirstPositionName;
            return name;
        }



        public override string ToolTipDescription(bool isShowNote = true)
        {
            if (IsMaster)
            {
                // Masters show the number of group mates against the limit, for example "3 из 4".
                // The base tooltip is asked without its own note in both branches, so only the
                // role-specific note can appear.
                return base.ToolTipDescription(false) +
               "<LineBreak/><Underline>Кол-во подключенных слейвов:</Underline> " + Groupmate.Count() + " из " + MaxCountInGroup +
               (!isShowNote ? "" : "<LineBreak/><Underline>Примечание:</Underline> x" + PositionText + "y.z.k, где " +
               " x - номер приёмно-контрольного прибора, y - номер адресой линии связи, z - порядковый номер устройства, k - номер группы KRK");
            }
            else
            {
                return base.ToolTipDescription(false) + (!isShowNote ? "" : "<LineBreak/><Underline>Примечание:</Underline> "
                    + PositionText + "k.w, где " +
                         " k - номер группы КРК, w - порядковый номер КРК приёмника");
            }
        }

        /// <summary>
        /// Base ports are taken without image-group filtering. With isWatchGroup, each Krk mate
        /// holding an occupied address port replaces every address port in the list with that one
        /// port. When several mates hold one, the last mate in Groupmate order wins.
        /// </summary>
        public override List<Port> GetPorts(bool isWatchGroup = false)
        {
            var ports = base.GetPorts();
            if (isWatchGroup)
            {
                foreach (var item in Groupmate.OfType<Krk>())
                {
                    var addressPort = item.GetPorts().FirstOrDefault(x => x.SupportedLsTypes.Contains("address")  &&  !x.IsFree);
                    if(addressPort != null)
                    {
                        ports.RemoveAll(x => x.SupportedLsTypes.Contains("address"));
                        ports.Add(addressPort);
                    }
                }
            }
            return ports;
        }

        /// <summary>
        /// Holds every other Equipment row whose id equals TelepId, masters and slaves alike,
        /// limited to the same runtime type. A group with only this row yields an empty list. The
        /// list is cached on first read.
        /// </summary>
        public List<BaseItemDb> Groupmate
        {
            get
            {
                if (_groupmate == null)
                {
                    _groupmate = new List<BaseItemDb>();
                    var attrs = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList", "Equipment",
                        new KeyValuePair<string, string>("id", TelepId), "handle", false);

                    //если в группе несколько об-ов
                    if (attrs.Count() > 1)
                    {
                        //вырезаем св-во члена группы по хэндлу
                        attrs.Remove(Handle);
                        _groupmate.AddRange
                            (GenXmlHelper.GetEquipments(
                            new List<SearchCondit>() { new SearchCondit("handle", attrs, true, false, true) }
                            ).Where(x => x.GetType() == this.GetType())
                        );
                    }
                }
                return _groupmate;
            }
        }

        /// <summary>
        /// additionalPoints is not used. The cached list is this item's insert point followed by
        /// each mate's insert point, in Groupmate order.
        /// </summary>
        public virtual List<Point3d> ConnectionPoints(List<Point3d> additionalPoints = null)
        {
            if (_connectionPoints == null)
            {
                _connectionPoints = new List<Point3d>() { InsertPoint };
                _connectionPoints.AddRange(Groupmate.Select(x => x.InsertPoint));
            }
            return _connectionPoints;
        }

        public override void SetLsOnPort(Dictionary<string, string> portLsInfo, bool isRepeate = true)
        {
            // The base call runs with its default repeat flag of true, whatever isRepeate is.
            base.SetLsOnPort(portLsInfo);

            if (isRepeate)
            {
                // Entries whose line, looked up by name in the line database, is not of type
                // "address" are removed. Only address lines then pass on to group mates.
                portLsInfo.RemoveAll((key, value) => GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>("lsName", value),
                    "type", "CommunicLines", "CommunicLine") != "address");

                if (portLsInfo.Any())
                {
                    // Mates are called with isRepeate false, so they do not send the mapping back
                    // through their own group, which includes this item.
                    foreach (Krk spike in Groupmate.OfType<Krk>())
                    {
                        spike.SetLsOnPort(portLsInfo, false);
                    }
                }
            }
        }

        public override void Delete()
        {   
            // Before deletion, lines that this item shares with any group mate are queued in
            // GlobalNames.EraseLsNames. Nothing is queued when there are no connected segments or
            // no mates.
            if (ConnectedLsSegments.Any())
            {
                List<LsSegment> grpLs = new List<LsSegment>();
                if (Groupmate.Any())
                {
                  
                    // Loads line segments only for the mates' drawings. Each mate's FilterSegments
                    // is then set to the segments of its own drawing before ConnectedLsSegments is
                    // read, because that list is built from FilterSegments on first read.
                    var lsSegments = GenXmlHelper.GetLsList(null, true, 
                        dwgIds: Groupmate.Select(x => x.DwgId).ToList())
                        .SelectMany(x => x.Segments).ToList();
                    foreach (ITeleport tlp in Groupmate.OfType<ITeleport>())
                    {
                        tlp.FilterSegments = lsSegments.Where(x => x.DwgId == tlp.DwgId).ToList();
                        grpLs.AddRange(tlp.ConnectedLsSegments);
                    }
                    //пересечение со всеми телепортами
                    var recIntersectLs = grpLs.Select(x => x.LsName).Intersect(ConnectedLsSegments.Select(x => x.LsName)).Distinct();

                    // Queues the distinct names of lines found both among the mates' segments and
                    // among this item's segments.
                    GlobalNames.EraseLsNames.AddRange(recIntersectLs);
                }
            }
           
            base.Delete();
        }

        public override string GetCopyPositName(out string telepId, List<string> busyPositNames = null)
        {
            telepId = "";
            
            string posit = "";

            #region Первериться свободным номер телепорта и если свободен вернуть по номеру

            // Gathers every Krk in the database. Masters add their TelepId to busyTelepId, and
            // slaves add their first position name under their TelepId in busyInfo.
            var attrs = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList", "Equipment",
                new KeyValuePair<string, string>("type", ItemTypes.Krk), "handle", false);

            Dictionary<string,List<string>> busyInfo =  new Dictionary<string, List<string>>();
            List<string> busyTelepId = new List<string>();

            foreach (var handle in attrs)
            {
                if (GenXmlHelper.GetItemByHandle(handle, DbSourseFilePath) is Krk krk)
                {
                    if (!krk.IsMaster)
                    {
                        if (busyInfo.ContainsKey(krk.TelepId))
                        {
                            busyInfo[krk.TelepId].Add(krk.PositionNames().First());
                        }
                        else
                        {
                            busyInfo.Add(krk.TelepId, new List<string>() { krk.PositionNames().First() });
                        }
                    }
                    else
                    {
                        busyTelepId.Add(krk.TelepId);
                    }
                }
            }

            #endregion

            //Мастеры получают свой номер Только через сортировку номера занятости
            if (IsMaster)
            {
                // A master takes a free group number, with 10000 as the limit, among the master
                // ids. Its name is the default name plus "." and that number.
                var freeTelp = utils.Utils.GetFirstFreeName(10000, busyTelepId);
                posit = GetDefaultPositName() + "." + freeTelp;
                telepId = freeTelp;
            }
            else
            {
                // A slave first tries its own group, then restarts from group 1 and counts up. In
                // an existing group it takes the first slot from 1 to MaxCountInGroup whose name
                // is free; a group with no slaves yet gives slot 1. For example, with PositionText
                // "x", group "3" full and group 1 holding only x1.1, the result is x1.2 with
                // telepId "1". TelepId must parse as an integer.
                int numGroup = int.Parse(TelepId);
                bool isOut = true;
                while (numGroup < 10000)
                {
                    if (busyInfo.ContainsKey(numGroup.ToString()))
                    {
                        for (int j = 1; j <= MaxCountInGroup; j++)
                        {
                            string tmpPositName = PositionText + numGroup + "." + j;
                            if(!busyInfo[numGroup.ToString()].Contains(tmpPositName))
                            {
                                posit = tmpPositName;
                                telepId = numGroup.ToString();
                                break;
                            }
                        }
                    }
                    else
                    {
                        posit = PositionText + numGroup + "." + 1;
                        telepId = numGroup.ToString();
                        break;
                    }
                    if(posit != string.Empty) break;
                    // After the first failed group the search jumps to 1, so the item's own group
                    // comes up again later in the count.
                    if (isOut)
                    {
                        isOut = false;
                        //если номер занят переходим к поиску новой свободной группы
                        numGroup = 1;
                    }
                    else
                    {
                        numGroup++;
                    }
                }              
            }
            // If no slot is found below group 10000, both posit and telepId stay empty.
            return posit;
        }

        public override void SetPositName(string newPositName, bool isChangeImagePosName = true, Database db = null)
        {
            if (IsMaster)
            {
                // A master's name goes through PrefixPosName and has a trailing dot trimmed before
                // it is stored. ModelPositName appends "." and TelepId again when it builds the
                // shown name.
                newPositName = newPositName.PrefixPosName().RemoveFromEnd(".");
            }
            base.SetPositName(newPositName, isChangeImagePosName, db);
        }
    }
}
