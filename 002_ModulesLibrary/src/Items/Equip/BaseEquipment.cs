/*
 * Describes a piece of placed equipment that is backed by a row in an XML equipment database,
 * keyed by its handle. Ports are read per handle from that database. ConnectedLsNames, ImageMate,
 * IdCat and ConnectedLsSegments are each loaded on first read and then cached, so later database
 * changes are not seen by the same instance. Equipment that shares an ImageId forms an image
 * group, and that group's occupied ports can hide this item's ports of the same name.
 * ToTreeXElement combines these values into one "dev" element.
 */
using System.Collections.Generic;
using System.Linq;
using ModulesLibrary.utils;
using System.Xml.Linq;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using System;
using ModulesLibrary.Interfaces;

namespace ModulesLibrary.Items.Equip
{

    /// <summary>
    /// Класс описания базового оборудования, имеющего свою маркировку и по сути являющегося сущностью какого-либо БДС
    /// </summary>
    public class BaseEquipment : BaseItemDb
    {
        public string Brand { get; set; }

        public BuildingLocation Location { get; set; }

        //id изображения-брат содержащегося в xml файле
        public string ImageId { get; set; }
        //id ID группы копирования 
        public string CopyGroupId { get; set; }

        public bool IsNoCabConnectible { get; set; }

        public BaseEquipment(string handle, string dwgId, string name, string brand, string article,
            string ugoName, string positionText, string location, string imageId, string copyGroupId,
            bool isNoCabConnectible)
            : base(handle, dwgId, name, positionText, ugoName, article)
        {
            Brand = brand;
            ImageId = imageId;
            IsNoCabConnectible = isNoCabConnectible;
            CopyGroupId = copyGroupId;
            // An empty location string gets a fixed out-of-building placeholder. ToTreeXElement
            // compares against this same value to write an empty location attribute, so the two
            // must stay in step.
            Location = location != string.Empty ? new BuildingLocation(location) : new BuildingLocation("Вне здания", "", -100);
        }

        /// <summary>
        /// Наименования к которым подключено обо-е
        /// </summary>
        /// 
        private List<string> _connectedLsNames;
        /// <summary>
        /// Lists the names of the lines on occupied ports. It uses the virtual GetPorts without
        /// group filtering, so a subclass override of GetPorts decides which ports count. The list
        /// is cached after the first read.
        /// </summary>
        public virtual List<string> ConnectedLsNames
        {
            get
            {
                if (_connectedLsNames == null)
                {
                    _connectedLsNames = GetPorts().Where(x => !x.IsFree).Select(y => y.ConnectedLsName).ToList();
                }

                return _connectedLsNames;
            }
        }

        public bool HasImage => ImageId != string.Empty;

        private List<BaseItemDb> _imageMate;
        public virtual List<BaseItemDb> ImageMate
        {
            get
            {
                if (_imageMate == null)
                {
                    _imageMate = new List<BaseItemDb>();
                    if (HasImage)
                    {
                        // Gets the handles of every Equipment row carrying this ImageId, this
                        // item's own row included. A count of one means only this item uses the
                        // image, and the list then stays empty.
                        var attrs = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath,
                            "EquipmentList", "Equipment",
                            new KeyValuePair<string, string>("ImageId", ImageId), "handle",
                            false);
                        //если найдено больше одного члена группы
                        if (attrs.Count() > 1)
                        {
                            //вырезаем св-во члена группы по хэндлу
                            attrs.Remove(Handle);
                            IEnumerable<BaseItemDb> groupeInfo
                            = GenXmlHelper.GetEquipments(
                                   new List<SearchCondit>() { new SearchCondit("handle", attrs, true, false, true) }
                                   ).Where(x => x.GetType() == this.GetType());
                            // Only items of exactly this runtime type are kept, so subclass or
                            // base-class items with the same image are ignored.
                            _imageMate.AddRange(groupeInfo);
                        }
                    }
                }
                return _imageMate;
            }
        }

        public virtual List<Port> GetPorts(bool isWatchGroup = false)
        {
            List<Port> ports =  GenXmlHelper.GetEquipPorts(Handle);

            List<Port> portsKrk = new List<Port>();
            // With group watching on, an own port is dropped when any image mate already occupies
            // a port of the same name. For example, a mate using port "2" hides this item's port
            // "2". Otherwise the raw list from the database is returned.
            if (HasImage & isWatchGroup)
            {
                // Gathers the occupied ports of all port-connectible image mates. Each mate is
                // asked with group watching off, so it reports only its own ports.
                var allEqInGrp = ImageMate.OfType<IPortConnectible>().SelectMany(x => x.GetPorts(false)).Where(x => !x.IsFree).ToList();


                foreach (var port in ports)
                {

                    if(allEqInGrp.Any())
                    {
                        if (allEqInGrp.Select(y => y.Name).Contains(port.Name))continue;
                    }

                    portsKrk.Add(port);
                }
            }
            else
            {
                portsKrk = ports;
            }

            return portsKrk; 
        }

        /// <summary>
        /// Возвращает ассацированный tree элемент
        /// </summary>
        /// <returns></returns>
        public virtual XElement ToTreeXElement()
        {
            // Builds the tree node. XElement skips null content, so ConnectedLsNames appears only
            // for the listed kinds and GroupId only for telep equipment. IsAlsConnectible is true
            // when any port of this item or of its image mates supports the "address" line type.
            return new XElement("dev",
                                new XAttribute("article", Article),
                                new XAttribute("positName", ModelPositName()),
                                new XAttribute("uid", UidHelper.GetUid(Handle)),
                                new XAttribute("location", !Location.Equals(new BuildingLocation("Вне здания", "", -100)) ? Location.ToString() : string.Empty),
                                new XAttribute("ugoName", UgoName),
                                new XAttribute("handle", Handle),
                                this.IsInterfaceMainModuleRs || this.IsRmModule || this.IsAddressLabel || this.IsAkp || this.IsMro || this.IsMdu || this.IsMpt || this.IsPowerSourse
                                || this.IsCupboardAssembled || this.IsSonarMainEquip
                                ? new XAttribute("ConnectedLsNames", string.Join(";", ConnectedLsNames)) : null,
                                new XAttribute("lsNamesIsLastItemOnBranch", string.Join("##", LsNamesIsLastItemOnBranch)), 
                                new XAttribute("IsAlsConnectible", ImageMate.Concat(new List<BaseItemDb>() { this }).OfType<BaseEquipment>().SelectMany(x => x.GetPorts()).Any(x => x.SupportedLsTypes.Contains("address"))),
                                new XAttribute("idCat", IdCat), 
                                new XAttribute("brand", Brand), 
                                this is IEquipTelep? new XAttribute("GroupId", (this as IEquipTelep).TelepId):null
                                );
        }

        /// <summary>
        /// Equality rests on Handle alone and accepts any BaseItemDb, so an item of another type
        /// with the same handle counts as equal. GetHashCode uses the same Handle to keep hashing
        /// consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            BaseItemDb item = obj as BaseItemDb;
            if (item == null)
            {
                return false;
            }

            return Handle == item.Handle;
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return Handle.GetHashCode();
        }

        private string _idCat;
        /// <summary>
        /// Looks up the catalogue id by Article in the equipment library file and keeps it after
        /// the first lookup.
        /// </summary>
        public string IdCat => _idCat ?? (_idCat = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath,
                                new KeyValuePair<string, string>("article", Article), "idCat", "EquipmentList", "Equipment"));

        private List<LsSegment> _connectedLsSegments;
        public virtual List<LsSegment> ConnectedLsSegments
        {
            get
            {
                if (_connectedLsSegments == null)
                {
                    // FilterSegments is read only on this first call. Setting it after the list
                    // has been built has no effect on this instance.
                    _connectedLsSegments = AcDbHelper.GetLsSegmentInPoint(DwgId, InsertPoint, FilterSegments);

                }
                return _connectedLsSegments;
            }
        }

        public virtual void SetLsOnPort(Dictionary<string,string> portLsInfo, bool isRepeate = true)
        {
            // Writes the port-to-line mapping for this handle into the item's database file,
            // passing isRepeate on unchanged.
            GenXmlHelper.SetLsOnPort(portLsInfo, DbSourseFilePath, Handle, isRepeate);
        }
    }
}
