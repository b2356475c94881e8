/*
 * Two tab-item models plug into the renumbering window through the Renumber and Validate overrides
 * of BaseTabItem. AlsTabItem treats AddressReserve as a text list of address ranges. Validate
 * checks it against the 1-250 address space and the addresses already in use, and Renumber stores
 * it on the Ls object before calling Ls.Renumber. AutonomTabItem needs no addresses: it renames a
 * fixed set of equipment to the lowest free numbers after a shared position-name prefix. Both
 * constructors default RenumberType to the last entry of RenumberTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Parameters;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.StructSchema;
using ModulesLibrary.utils;

namespace DALVORIX.Models
{
    public class AlsTabItem : BaseTabItem
    {
        public AlsTabItem(Ls ls) : base(ls)
        {
            RenumberType.Value = RenumberTypes.Last();
        }

        public override bool Renumber(
            List<Box> allBox = null,
            List<Box> boxSequence = null,
            List<Ls> samePrefixEquipLs = null,
            List<string> busyNames = null)
        {
            var result = false;
            // Parses the reserve text into single addresses, e.g. "1-20, 50" gives 21 values.
            var address = AddressReserve.Value.StrRangeToInt();
            Ls.GetBusyAddress(address, out var busyAddresses);
            // Proceeds only if the addresses in use plus the reserve fit into 250. For example,
            // 230 in use plus 21 reserved is 251, so nothing on Ls changes and the method returns
            // false.
            if (busyAddresses.Count() + address.Count() <= 250)
            {
                // The reserve is stored on Ls before Ls.Renumber is called, so the renumbering
                // works with this reserve. The box lists are passed only when IsRenumBox is set.
                Ls.AddressReserve = address;
                result = Ls.Renumber(IsRenumBox.Value ? allBox : null,
                    IsRenumBox.Value ? boxSequence : null, false);
                AddressReserve.Update();
            }

            return result;
        }
        /// <summary>
        /// The changed Parameter is the sender. Its earlier error state is cleared first, and only
        /// AddressReserve gets further checks.
        /// </summary>
        public override void Validate(object sender, EventArgs e)
        {
            var par = (Parameter)sender;
            par.ResetValidation();

            switch (par.Name)
            {
                case nameof(AddressReserve):
                    {
                        var reserv = AddressReserve.Value.StrRangeToInt();
                        var equips = Ls.GetBusyAddress(reserv, out var busyAddr);
                        // A blank or whitespace-only reserve is accepted with no error, even
                        // though it has already been parsed above.
                        var isEmpty = AddressReserve.Value.Trim() == string.Empty;
                        if (isEmpty)
                            return;

                        // hasErrAddress tells the two failures apart: well-formed values outside
                        // 1-250, or text that is not a range list at all.
                        if (!AddressReserve.IsFormatRange(out var hasErrAddress))
                        {
                            AddressReserve.SetErrInfo(hasErrAddress
                                ? "Среди введенных адресов есть адреса не попадающие в диапазон возможных: 1-250."
                                : "Ошибка формата резерва адресов. (Пример: \"1-20, 50, 100-120\").");
                            return;
                        }

                        // Spare capacity after renumbering, e.g. 240 in use and 15 reserved gives
                        // -5, and the message asks to remove 5 addresses.
                        var diff = 250 - busyAddr.Count - reserv.Count;
                        if (diff < 0)
                        {
                            AddressReserve.SetErrInfo(
                                $"В случае запуска перенумерации некоторые устройства на чертеже получат адрес старше 250.\n Для перенумерации требуется убрать из резерва следующее кол-во адресов: {Math.Abs(diff)}",
                                Status.Error);
                            return;
                        }

                        // Reached only when capacity fits. equips holds the reserved addresses
                        // that are already in use on this Ls, shown back as a range string.
                        if (equips.Any())
                        {
                            AddressReserve.SetErrInfo(
                                $"Адреса из резерва ({equips.IntRangeToStr()}) пересекается с уже занятыми адресами у данной ЛС.\n Для сохранения требуется либо убрать данные адреса из резерва, либо запустить перенумерацию шлейфа",
                                Status.Error);
                        }
                    }

                    break;
            }
        }
    }
    public class AutonomTabItem : BaseTabItem
    {
        public List<BaseNamedEquipment> Equips { get; set; }

        public AutonomTabItem(List<BaseNamedEquipment> equips, Ls ls) : base(ls)
        {
            RenumberType.Value = RenumberTypes.Last();
            // Sorting by InsertPointComparer fixes the order in which the new numbers are handed
            // out below.
            Equips = equips.OrderBy(x => x.InsertPoint, new InsertPointComparer()).ToList();
#pragma warning disable CS0618 // Тип или член устарел
            IsRenumBox.IsVisible = false;//реестр боксов не перенумеровывается для автономок
#pragma warning restore CS0618 // Тип или член устарел
        }

        public override bool Renumber(
            List<Box> allBox = null,
            List<Box> boxSequence = null,
            List<Ls> samePrefixEquipLs = null,
            List<string> busyNames = null)
        {
            var nums = new List<int>();
            string prefix = string.Empty;
            // Splits each name into prefix and trailing number, e.g. "X12" gives prefix "X" and
            // 12. The method aborts with an ErrorInfo entry, renaming nothing, if any name lacks a
            // number or the prefixes differ.
            foreach (var eq in Equips)
            {
                var num = eq.FirstPositionName.LastNum();
                if (!num.HasValue)
                {
                    ErrorInfo.Add($"У позиционного обозначения устройства {eq.FirstPositionName} не найден порядковый номер");
                    return false;
                }

                nums.Add(num.Value);
                var pref = eq.FirstPositionName.RemoveFromEnd(num.ToString());
                if (prefix == string.Empty)
                    prefix = pref;
                else if(prefix != pref)
                {
                    ErrorInfo.Add($"Не у всех перенумеруемых автономных устройства совпадают префиксы: ({pref} != {prefix})");
                    return false;
                }
            }


            var dict = new Dictionary<string, string>();
            // Position names held by all other named equipment in the project. The items being
            // renumbered are left out, so their own current names do not block reuse.
            var allPos = GenXmlHelper.GetEquipments()
                .OfType<BaseNamedEquipment>()
                .Where(x => !Equips.Contains(x))
                .SelectMany(x=> x.PositionNames())
                .ToList();
            var busy = new List<string>();
            var busy2 = new List<string>();
            // Each item takes the lowest prefix+y not held by other equipment and not already
            // given in this loop. With "X1" and "X3" taken elsewhere, three items get X2, X4 and
            // X5, and busy2 records X1 and X3.
            for (var i = 0; i < Equips.Count; i++)
            {
                for (int y = 1; y < 100000; y++)
                {
                    var newName = prefix + y;
                    if (allPos.Contains(newName))
                    {
                        if (!busy2.Contains(newName))
                            busy2.Add(newName);
                        continue;
                    }

                    if (busy.Contains(newName))
                        continue;
                    dict.Add(Equips[i].Handle, newName);
                    busy.Add(newName);
                    break;
                }
            }

            // Taken names that were skipped are handed to the caller's list for reporting, if one
            // was passed.
            if(busy2.Any())
                busyNames?.AddRange(busy2);
            // Applies the new names keyed by equipment Handle.
            Equips.SetPositNames(dict);
            
            return true;
        }
    }
}
