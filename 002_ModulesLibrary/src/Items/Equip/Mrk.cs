/*
 * Models grouped equipment in which one master and its slaves share an id (TelepId), with "-1"
 * meaning no group. Group mates are found in the equipment XML by that id and ImageId, then
 * cached. Both the master's address count and its shown name range derive from the mate count.
 * Deleting a master ungroups its slaves. Deleting a slave moves the highest-numbered slave into
 * the freed name, then refreshes the master's name through UpdatePosName.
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
    /// <summary>
    /// Класс содержащий информацию о размещении всего МРК и его компонентов, таких как АРКС, или адресных плат .
    /// </summary>
    public class Mrk : BaseFullEquipment, IEquipTelep, ITeleport, IConnectible, IPortConnectible, IMasterable
    {
        public static int MaxSlaveCount = 32;
        /// <summary>
        /// Marks an item as not grouped. For this id, Groupmate returns a fresh empty list without
        /// querying the database or caching.
        /// </summary>
        public static string NoGroupNum = "-1";
        public bool IsMaster { get; set; }
        public string TelepId { get; set; }
        public bool IsAleksa { get; set; } = true;

        private List<BaseItemDb> _groupmate;

        private List<Point3d> _connectionPoints;


        public Mrk(string telepId, string positionText, string positionName, string handle, string positType,
            string dwgId, string name, string brand, string manufacturer, double cablingHeight, double mountingHeight,
            int addressCnt, string imageId, bool isMaster, string article, string copyGroupId, string location,
            string ugoName, string ceilingHeightIndex, bool isNoCabConnectible)
            : base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer,
            cablingHeight, mountingHeight, addressCnt, imageId, article, copyGroupId, location, ugoName, string.Empty, ceilingHeightIndex, isNoCabConnectible)
        {
            IsMaster = isMaster;
            TelepId = telepId;

            if (IsMaster)
            {
                // A master counts one address for itself plus one per mate, so three mates give 4.
                // This queries the database during construction.
                AddressCnt = Groupmate.Count + 1;
            }
        }

        public override string ModelPositName(string positionName = "")
        {
            if (positionName != string.Empty) FirstPositionName = positionName;
            string name = string.Empty;
            // Masters with mates and a name not starting with "x" show a range from their last
            // number up to that number plus the mate count. For example, "1.2.5" with three mates
            // becomes "1.2.5..8" if LastNum reads 5. When LastNum gives no number, the name stays
            // empty.
            if (IsMaster & Groupmate.Any() && !FirstPositionName.StartsWith("x"))
            {
                var i = FirstPositionName.LastNum() + Groupmate.Count;
                if (i != null)
                    name = FirstPositionName + ".." + i;
            }
            else
                name = FirstPositionName;
            return name;
        }

        public void UpdatePosName()
        {
            // The cache is cleared first, so the renaming sees the current group.
            InitGroupmateInfo();
            SetPositName(FirstPositionName);
        }

        public List<BaseItemDb> Groupmate
        {
            get
            {
                if (TelepId == NoGroupNum) return new List<BaseItemDb>();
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
                        // Mates must match one of the other handles, must also meet an ImageId
                        // condition, and must have exactly this runtime type.
                        _groupmate = GenXmlHelper.GetEquipments(
                            new List<SearchCondit>() {
                            new SearchCondit("handle", attrs, true,false,true),
                            new SearchCondit("ImageId",new List<string>{ImageId},false,true,true)
                            }).Where(x => x.GetType() == this.GetType()).ToList();
                    }
                }
                return _groupmate;
            }
        }

        public void InitGroupmateInfo()
        {
            // Forces the next Groupmate read to query the database again; ConnectionPoints keeps
            // its own cache.
            _groupmate = null;
        }
        /// <summary>
        /// additionalPoints is not used. The cached list is this item's insert point followed by
        /// the mates' insert points.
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

        public override void Delete()
        {
            bool isBaseDelete = true;
            if (Groupmate.Any())
            {
                if (IsMaster)
                {
                    // Deleting a master ungroups its slaves. Each slave gets its default position
                    // name, and each Mrk mate's id is set to NoGroupNum in the equipment database.
                    foreach (var item in Groupmate)
                    {
                        (item as BaseNamedEquipment)?.SetDefaultPositName(false);
                    }
                    var groupInfo = Groupmate.OfType<Mrk>().ToDictionary(x => x.Handle, y => NoGroupNum);
                    GenXmlHelper.SetGroupAttrByKey(GlobalNames.EquipDbFilePath, "handle", "id",
                        groupInfo, "EquipmentList", "Equipment", false);
                }
                else if (!FirstPositionName.StartsWith("x"))
                {
                    // For a slave, the group includes this item. The slave with the highest last
                    // number takes the deleted slave's name; for example, deleting .5 from slaves
                    // .5, .6 and .7 renames .7 to .5, so the numbers have no gaps.
                    var group = Groupmate.OfType<Mrk>().Concat(new List<Mrk>() { this }).ToList();
                    if (Groupmate.Count >= 1)
                    {
                        var master = group.First(x => x.IsMaster);
                        var lastSlave = group.Where(x => !x.IsMaster)
                            .Aggregate((i1, i2) => i1.FirstPositionName.LastNum() > i2.FirstPositionName.LastNum() ? i1 : i2);
                        if (FirstPositionName != lastSlave.FirstPositionName)
                        {
                            lastSlave.SetPositName(FirstPositionName);
                            lastSlave.FirstPositionName = FirstPositionName;
                        }
                        // This item is deleted before the master refresh, so the master's re-read
                        // group no longer includes it. isBaseDelete stops a second delete below.
                        base.Delete();
                        isBaseDelete = false;
                        master.UpdatePosName();
                    }
                }
            }
            if (isBaseDelete) base.Delete();
        }

        public override void SetPositName(string newPositName, bool isChangeImagePosName = true, Database db = null)
        {
            //если  обо-е МРК превращается в одиночный МРК т.е. туда приаттачиваются слейвы
            if (IsMaster && newPositName.Contains(".."))
                newPositName = newPositName.PrefixPosName().RemoveFromEnd(".");

            // A master name carrying a ".." range is reduced through PrefixPosName and a trailing
            // dot trim before it is stored, so ModelPositName can rebuild the range.
            base.SetPositName(newPositName, isChangeImagePosName,db);
        }

        public override string GetCopyPositName(out string telepId, List<string> busyPositNames = null)
        {
            // Collects the TelepId of every master Mrk. A master copy gets a free id below 10000
            // among them, and a slave copy is left ungrouped. The returned name is the default one
            // in both cases, and busyPositNames is not used.
            var busyTelepId = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList", "Equipment",
                new KeyValuePair<string, string>("type", ItemTypes.Mrk), "handle", false)
                .Select(handle => GenXmlHelper.GetItemByHandle(handle, DbSourseFilePath)).OfType<Mrk>().Where(mrk => mrk.IsMaster).Select(mrk => mrk.TelepId).ToList();
            telepId = IsMaster? utils.Utils.GetFirstFreeName(10000, busyTelepId) : NoGroupNum;
            return GetDefaultPositName();
        }
    }
}
