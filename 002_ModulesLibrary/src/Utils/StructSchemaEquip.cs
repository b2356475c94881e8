using System.Collections.Generic;
using System.Linq;
using ModulesLibrary.StructSchema;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Необходим для реализации группировки
    /// Object не подходит, так как список, можеть вмещать как BlockInfo, Так и StructSchemaEquip 
    /// </summary>
    public class StructSchemaEquip
    {
        /// <summary>
        /// Место установки
        /// </summary>
        public BuildingLocation Location { get; set; }

        public string TelepId { get; set; }

        /// <summary>
        /// Артикл телепортера
        /// </summary>
        public string Article { get; set; }

        /// <summary>
        /// Хэндл телепортера, используется для присваивания брэйков одинадковым телепортерам в одной сс
        /// </summary>
        public string Handle { get; set; }

        /// <summary>
        /// Позиционное обозначение телепортера
        /// </summary>
        public string PositName { get; set; }

        /// <summary>
        /// Угйошка телепортера 
        /// </summary>
        public string UgoName { get; set; }

        /// <summary>
        /// Список линий связи, которые являются концевыми линиями связи на данной ветви
        /// </summary>
        public List<string> LsNamesIsLastItemOnBranch { get; set; }

        public string Brand { get; set; }

        /// <summary>
        /// Такая чехарда во взаимных брэках нужна для того, чтобы в связанных таблицах производился
        /// их перенос
        /// </summary>
        public EquipBreakInfo BreakFromInfo { get; set; }

        public EquipBreakInfo BreakToInfo { get; set; }

        public string ShortCount { get; set; }
        public List<string> ConnectedLsNames { get; private set; }

        public bool IsAlsConnectible { get; private set; }
        /// <summary>
        /// id-катлога
        /// </summary>
        public string IdCat { get; private set; }
        
        public string ParentUserLsName { get; set; }

        /// <summary>
        /// isAlsConnectible must be "True" or "False", because bool.Parse throws otherwise. The
        /// last-item string is split on "##". An empty location falls back to an outside-building
        /// location with level -100.
        /// </summary>
        public StructSchemaEquip(string location, string article, string handle, string positName, string ugoName,
            string lsNamesIsLastItemOnBranchStr, List<string> connectedLsNames, string isAlsConnectible, string idCat,
            string brand, string parentUserLsName, string telepId)
        {
            IsAlsConnectible = bool.Parse(isAlsConnectible);
            IdCat = idCat;
            Article = article;
            Handle = handle;
            PositName = positName;
            UgoName = ugoName;
            LsNamesIsLastItemOnBranch = lsNamesIsLastItemOnBranchStr != string.Empty 
                ? lsNamesIsLastItemOnBranchStr.Split(new[] { "##" }, System.StringSplitOptions.None).ToList() 
                : new List<string>();
            Location = location != string.Empty 
                ? new BuildingLocation(location) 
                : new BuildingLocation("Вне здания", "", -100);
            BreakFromInfo = new EquipBreakInfo("", "", null);
            BreakToInfo = new EquipBreakInfo("", "", null);
            ShortCount = string.Empty;
            ConnectedLsNames = connectedLsNames;
            Brand = brand;
            ParentUserLsName = parentUserLsName;
            TelepId = telepId;
        }

        /// <summary>
        /// This is a shallow copy. The lists, Location and the break infos are shared with the
        /// source.
        /// </summary>
        public StructSchemaEquip(StructSchemaEquip equipInfo)
        {
            IsAlsConnectible = equipInfo.IsAlsConnectible;
            IdCat = equipInfo.IdCat;
            Article = equipInfo.Article;
            Handle = equipInfo.Handle;
            PositName = equipInfo.PositName;
            UgoName = equipInfo.UgoName;
            LsNamesIsLastItemOnBranch = equipInfo.LsNamesIsLastItemOnBranch;
            Location = equipInfo.Location;
            BreakFromInfo = equipInfo.BreakFromInfo;
            BreakToInfo = equipInfo.BreakToInfo;
            ShortCount = equipInfo.ShortCount;
            Brand = equipInfo.Brand;
            ConnectedLsNames = equipInfo.ConnectedLsNames;
            ParentUserLsName = equipInfo.ParentUserLsName;
            TelepId = equipInfo.TelepId;
        }

        /// <summary>
        /// Equality and the hash code depend only on Handle, so grouping and Distinct merge entries
        /// with the same handle. Handle must not be null for hashing.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as StructSchemaEquip;
            if (other == null)
                return false;

            return Handle == other.Handle;
        }

        public override int GetHashCode()
        {
            return Handle.GetHashCode();
        }

        public bool IsInterfaceModuleRs =>
            UgoName == "RC-UGO-MS-02" || UgoName == "RC-UGO-MS-01" || UgoName == "RC-UGO-MS-05";

        public bool IsMainAddressEquip =>
            UgoName == "RC-UGO-PPK-01" || UgoName == "RC-UGO-PPK-04" || UgoName == "RC-UGO-PPK-03";

        public bool IsMro => UgoName == "RC-UGO-PRU-01";

        public bool IsMpt => UgoName == "RC-UGO-MUP-01";

        public bool IsMdu => UgoName == "RC-UGO-MDU-01" || UgoName == "RC-UGO-MDU-02";

        /// <summary>
        /// Модуль расширения Алекса РМ
        /// </summary>
        public bool IsAleksaRm => UgoName.StartsWith("RC-UGO-MRRK-");

        public bool IsAkp => UgoName == "RC-UGO-AKP-01";

        public bool IsMrk30AMaster => UgoName == "RC-UGO-MRK-01";

        /// <summary>
        /// Любое устройство системы, кроме главного контроллера
        /// </summary>
        public bool IsAleksaSlave => IsAleksaAutonom || IsAleksaRm || IsAleksaAm;

        /// <summary>
        /// Устройство Алекса АМ
        /// </summary>
        public bool IsAleksaAm => UgoName.StartsWith("RC-UGO-MSHS-");

        public bool IsRmModule => UgoName.StartsWith("RC-UGO-RM-") || IsAleksaRm;

        public bool IsAddressLabel => UgoName.StartsWith("RC-UGO-AM-") || IsAleksaAm;

        /// <summary>
        /// Сонары - устройства Алекса    
        ///</summary>
        public bool IsSonarMainEquip => UgoName.StartsWith("RC-UGO-SNR-");

        /// <summary>
        /// Устройство Алекса системы RC и присоединено к Алекса (все кроме РМ, МРК и АМ)
        /// </summary>
        public bool IsAleksaAutonom => TelepId != string.Empty && (
            UgoName.StartsWith("RC-UGO-IDTR-") || UgoName.StartsWith("RC-UGO-ITTR-") ||
            UgoName.StartsWith("RC-UGO-IRR-") || UgoName.StartsWith("RC-UGO-OS-") ||
            UgoName.StartsWith("RC-UGO-OZ-") || UgoName.StartsWith("RC-UGO-OK-"));

        /// <summary>
        /// Оборудование стойки Sonar (главный блок и блоки стойки).
        /// </summary>
        public bool IsSonarRack => UgoName.StartsWith("RC-UGO-SNR");

        /// <summary>
        /// Оборудование вне рамок этажей: место установки не задано (вне здания, этаж -100).
        /// </summary>
        public bool IsOutOfFloorFrames => Location.Equals(new BuildingLocation());

        /// <summary>
        /// Автоматика здания (клапаны, собранные шкафы): показывается на схеме по месту установки.
        /// </summary>
        public bool IsBuildingAuto => IsFlap || IsCupboardAssembled;

        public bool IsPowerSourse => UgoName == "RC-UGO-IP12-01" || UgoName == "RC-UGO-IP24-01";

        public bool IsPowerBr => UgoName == "RC-UGO-BRP-01";

        public bool IsFlap => UgoName.StartsWith("RC-UGO-KLAP-");

        /// <summary>
        /// Собранный узел:
        /// - шкаф общий, шкаф зам.
        /// </summary>
        public bool IsCupboardAssembled => UgoName.StartsWith("RC-UGO-SHUNV-") || UgoName.StartsWith("RC-UGO-SHUZ-");

        /// <summary>
        /// Equipment matched here is marked "0" in the Small schema string. All other equipment is
        /// marked "1".
        /// </summary>
        public bool IsBGrouping => IsRmModule || IsMro || IsAddressLabel || IsMpt || IsSonarMainEquip ||
                                   IsPowerSourse || IsMdu || IsAkp || IsCupboardAssembled;

        /// <summary>
        /// Fields are joined with "&amp;&amp;". Break info appears depending on IsShowBreakInfo,
        /// ShortCount only for Small and Middle, and the "$brand$flag" suffix only for Small. The
        /// field order has to match whatever parses this string.
        /// </summary>
        public string ToString(SsType ssType)
        {
            return Handle + "&&" +
                   (IsShowBreakInfo(ssType) ? BreakToInfo.ToString() : string.Empty) + "&&" +
                   (IsShowBreakInfo(ssType) ? BreakFromInfo.ToString() : string.Empty) + "&&" +
                   (ssType == SsType.Small || ssType == SsType.Middle ? ShortCount : string.Empty) +
                   (ssType != SsType.Small ? string.Empty : "$" + Brand + "$" + (!IsBGrouping ? "1" : "0"));
        }

        public bool IsShowBreakInfo(SsType ssType)
        {
            // Break info is always shown except for the Small type, where it appears only if one
            // of the two break infos is not empty.
            return ssType != SsType.Small ||
                   (ssType == SsType.Small && (BreakFromInfo.ToString() != string.Empty || BreakToInfo.ToString() != string.Empty));
        }
    }
}
