using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.LsItems
{
    /// <summary>
    /// Адресная линия связи (шлейф) приёмно-контрольного прибора. Системное имя линии, подключенной
    /// к прибору, оканчивается на "x.y" (x - номер прибора, y - номер шлейфа), а устройства на ней
    /// получают адреса "x.y.z", где z - адрес устройства на шлейфе.
    /// </summary>
    public class Als : Ls
    {
        public Als(string userName, string name, string type, string mainHandle = "", string copyGroupId = "", List<LsSegment> segments = null, bool isInitSegments = true,
            bool isPriorUserLsName = false, string addressReserve = "")
            : base(userName, name, type, mainHandle, copyGroupId, segments, isInitSegments, isPriorUserLsName, addressReserve)
        {
        }

        /// <summary>
        /// Перенумеровать адреса устройств по порядку обхода кабеля от прибора, начиная с 1 и
        /// пропуская адреса резерва линии. Устройство с несколькими адресами занимает их подряд.
        /// </summary>
        public override bool Renumber(List<Box> allBox = null, List<Box> boxSequence = null, bool isReorder = false, List<Ls> samePrefixEquipLs = null, List<string> busyNames = null, bool boxRenumOnly = false)
        {
            var allEquips = boxRenumOnly ? new List<BaseItemDb>() : GetEquipments();
            KeyValuePair<Point3d, string> mainPointInfo = GetStartPointObhod2(MainEquip, true);
            List<BaseFullEquipment> orderedEquips = GetEquipSequence(
                    new Dictionary<Point3d, string> { { mainPointInfo.Key, mainPointInfo.Value } },
                    allEquips.OfType<BaseFullEquipment>().Where(x => x.IsAddress).OfType<BaseEquipment>().ToList(),
                    allBox, boxSequence, "", false)
                .OfType<BaseFullEquipment>().ToList();

            if (boxRenumOnly)
            {
                return true;
            }

            if (MainEquip == null)
            {
                ErrorInfo.Add("Адресная линия связи " + UserName + " не подключена к приёмно-контрольному прибору");
                return false;
            }

            orderedEquips.RemoveAll(x => x.Handle == MainEquip.Handle);
            return SetFreeAddrPosName(orderedEquips);
        }

        /// <summary>
        /// Дать устройствам свободные адреса линии по порядку списка. Свободен адрес, которого нет
        /// в резерве линии и который не занят другими устройствами линии (не из списка). Поиск для
        /// следующего устройства продолжается после адресов предыдущего, начиная с firstAddress.
        /// С isPostWriteInDb имена ставятся в очередь GenEquipHelper.EquipToUpdatePosName и пишутся в
        /// базу после прокладки кабеля.
        /// </summary>
        public bool SetFreeAddrPosName(IEnumerable<BaseEquipment> equips, bool isSetDwg = true, int firstAddress = 1, bool isPostWriteInDb = false)
        {
            var addressEquips = equips.OfType<BaseFullEquipment>().Where(x => x.IsAddress).Distinct().ToList();
            if (!addressEquips.Any())
            {
                return true;
            }

            var lineNum = Name.LastNumPrefix(true);
            if (!lineNum.Contains('.'))
            {
                ErrorInfo.Add("Адресная линия связи " + UserName + " не подключена к приёмно-контрольному прибору");
                return false;
            }

            // The devices being numbered give their own addresses up; the main unit has none on
            // the line. A device whose name is queued and not yet written counts with that name.
            var handles = addressEquips.Select(x => x.Handle).ToList();
            var othersAddress = GetEquipments().OfType<BaseNamedEquipment>()
                .Where(x => x.Handle != MainHandle && !handles.Contains(x.Handle))
                .Select(x => GenEquipHelper.EquipMainPosNameInfos.FirstOrDefault(y => y.Handle == x.Handle) ?? x)
                .SelectMany(x => x.PositionNames().Where(y => y.LastNum() != null).Select(y => y.LastNum().Value));
            var busy = new HashSet<int>(othersAddress.Concat(AddressReserve));

            var posNames = new Dictionary<string, string>();
            var address = firstAddress;
            foreach (var equip in addressEquips)
            {
                var cnt = equip.AddressCnt > 0 ? equip.AddressCnt : 1;
                while (Enumerable.Range(address, cnt).Any(busy.Contains))
                {
                    address++;
                }

                posNames.Add(equip.Handle, GetAddressPrefix(equip, lineNum) + address);
                foreach (var used in Enumerable.Range(address, cnt))
                {
                    busy.Add(used);
                }

                address += cnt;
            }

            addressEquips.SetPositNames(posNames, isPostWriteInDb, isSetDwg);
            return true;
        }

        /// <summary>
        /// "x.y." for the device; when the device's name carries its position text between the
        /// panel and the line number ("x" + PositionText + "y.z"), that form is kept.
        /// </summary>
        private static string GetAddressPrefix(BaseNamedEquipment equip, string lineNum)
        {
            var dot = lineNum.IndexOf('.');
            var ppkNum = lineNum.Substring(0, dot);
            var alsNum = lineNum.Substring(dot + 1);
            var separator = equip.PositionText != string.Empty && equip.FirstPositionName.Contains(equip.PositionText)
                ? equip.PositionText
                : ".";
            return ppkNum + separator + alsNum + ".";
        }
    }
}
