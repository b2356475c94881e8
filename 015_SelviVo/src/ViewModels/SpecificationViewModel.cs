/*
 * Wraps one specification row for a tree list. The constructor copies a SpecificationItem's
 * fields, and the setters raise change notices. The IsCategory and IsRegion flags blank out
 * quantities, reserve, mass and notes for grouping rows. Quantity, Reserve and DisplayQuantity
 * depend on each other, so each setter also raises notices for the values derived from it.
 * SpecificationsViewModel uses Remove and the UgoName-based row-type checks, and Remove changes
 * the collection and selection held by SpecificationsViewModel.Current.
 */
using Common.WPF.Controls.TreeList;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SelviVo.ViewModels
{
    public class SpecificationViewModel : TreeNodeViewModel<SpecificationViewModel>
    {
        public SpecificationViewModel() { }

        /// <summary>
        /// Values go through the property setters, so a Quantity or Mass that is zero or negative
        /// in the source is ignored and stays at 0 here.
        /// </summary>
        public SpecificationViewModel(SpecificationItem specificationItem)
        {
            Name = specificationItem.Name;
            Handle = specificationItem.Handle;
            Quantity = specificationItem.Quantity;
            Reserve = specificationItem.Reserve;
            Article = specificationItem.Article;
            Brand = specificationItem.Brand;
            Manufacturer = specificationItem.Manufacturer;
            Mass = specificationItem.Mass;
            UgoName = specificationItem.UgoName;
            Units = specificationItem.Units;
            IsWire = specificationItem.IsWire;
            IsSpecDel = specificationItem.IsSpecDel;
            AkbInfo = specificationItem.AkbInfo;
            HaspInfo = specificationItem.HaspInfo;
        }

        /// <summary> Является ли элемент спецификации - ПК </summary>
        public bool IsPc
        {
            get
            {
                if (UgoName == null)
                    return false;

                // This is a prefix match: every UgoName beginning with this text counts, whatever
                // follows it; the null check above keeps StartsWith from being called on null.
                return UgoName.StartsWith("RC-UGO-PC-");
            }
        }

        /// <summary> Является ли элемент спецификации - основной адресный прибор </summary>
        public bool IsMainAddressEquip
        {
            get
            {
                if (UgoName == null)
                    return false;

                // Exact match against three names only, unlike the prefix test in IsPc.
                return UgoName == "RC-UGO-PPK-01" || UgoName == "RC-UGO-PPK-04" || UgoName == "RC-UGO-PPK-03";
            }
        }

        /// <summary> Является ли элемент спецификации - ИП </summary>
        public bool IsPowerSourse => UgoName == "RC-UGO-IP12-01" || UgoName == "RC-UGO-IP24-01";

        /// <summary> Является ли элемент спецификации - Блок резервного питания </summary>
        public bool IsPowerBr => UgoName == "RC-UGO-BRP-01";

        /// <summary> Является ли элемент спецификации - модуль соединительный </summary>
        public bool IsInterfaceModule => UgoName != null && UgoName.StartsWith("RC-UGO-MS-");

        /// <summary>
        /// Detaches this row and picks the next selection. A child row is taken out of its parent's
        /// Nodes, and all its descendants are taken out of Specifications. A top-level row and its
        /// direct children are taken out of Specifications. It works through
        /// SpecificationsViewModel.Current, which must already be set.
        /// </summary>
        public void Remove()
        {
            // The row's own position picks the row selected after removal; nothing happens when no
            // row is selected.
            if (SpecificationsViewModel.Current.SelectedSpecificationViewModel == null)
                return;

            var index = Parent != null ? VisualIndex : SpecificationsViewModel.Current.Specifications.IndexOf(this);
            if (Parent != null)
            {
                var parent = Parent;
                parent.Nodes.Remove(this);
                // Clamps to the remaining children. Removing the last of three children gives
                // index 2 and ChildrenCount 2, so index 1 selects the new last child. With no
                // children left the index is -1 and the parent itself is selected.
                index = Math.Min(index, parent.ChildrenCount - 1);
                foreach (var item in GetAllChildren(true))
                    SpecificationsViewModel.Current.Specifications.Remove(item);

                SpecificationsViewModel.Current.SelectedSpecificationViewModel = index >= 0 ? parent.GetChildByVisualIndex(index) : parent;
                return;
            }

            SpecificationsViewModel.Current.Specifications.Remove(this);
            foreach (var item in Children)
                SpecificationsViewModel.Current.Specifications.Remove(item);
            // The same clamp for the top level: an emptied list leaves -1, so the selection
            // becomes null.
            index = Math.Min(index, SpecificationsViewModel.Current.Specifications.Count - 1);
            SpecificationsViewModel.Current.SelectedSpecificationViewModel = index >= 0 ? SpecificationsViewModel.Current.Specifications[index] : null;
        }

        #region Properties
        public int Order { get; set; }

        /// <summary> Имя спецификации </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary> Артикул спецификации </summary>
        private string _article;
        public string Article
        {
            get { return _article; }
            set
            {
                _article = value;
                OnPropertyChanged(() => Article);
            }
        }

        /// <summary> Наименование спецификации </summary>
        private string _brand;
        public string Brand
        {
            get { return _brand; }
            set
            {
                _brand = value;
                OnPropertyChanged(() => Brand);
            }
        }

        /// <summary> Производитель спецификации </summary>
        private string _manufacturer;
        public string Manufacturer
        {
            get { return _manufacturer; }
            set
            {
                _manufacturer = value;
                OnPropertyChanged(() => Manufacturer);
            }
        }

        /// <summary> Примечание спецификации </summary>
        public string Description
        {
            get
            {
                // The generated reserve note appears only for plain rows with a positive reserve
                // and no custom text. Custom text always wins, and wires never get the generated
                // note. A null Reserve fails the > 0 test.
                if (!(IsWire || IsCategory || IsRegion) && Reserve > 0 && string.IsNullOrEmpty(_customDescription))
                    return $"В т.ч. {ReserveQuantity} резерв";

                if (IsCategory || IsRegion)
                    return null;

                return _customDescription;
            }
        }

        /// <summary>
        /// Setting it raises the notice for Description, whose getter reads this field.
        /// </summary>
        private string _customDescription;
        public string CustomDescription
        {
            get { return _customDescription; }
            set
            {
                _customDescription = value;
                OnPropertyChanged(() => Description);
            }
        }

        /// <summary> Кол-во резервных элементов спецификации </summary>
        public int ReserveQuantity
        {
            get
            {
                // The difference between the rounded-up displayed amount and the actual amount.
                // For example, Quantity 7 with Reserve 10 displays 8, so 1 is reserve. Categories
                // and regions give 0 because their DisplayQuantity is null.
                if (DisplayQuantity.HasValue)
                    return DisplayQuantity.Value - Quantity;
                return 0;
            }
        }

        private string _units;
        /// <summary> Единица измерения </summary>
        public string Units
        {
            get { return _units; }
            set
            {
                _units = value;
                OnPropertyChanged(() => Units);
            }
        }

        private int? _reserve;
        /// <summary> Резерв спецификации</summary>
        public int? Reserve
        {
            get
            {
                // Grouping rows report no reserve even if the field holds one; the stored value
                // comes back if both flags are cleared.
                if (IsCategory || IsRegion)
                    return null;

                return _reserve;
            }
            set
            {
                _reserve = value;
                OnPropertyChanged(() => Reserve);
                OnPropertyChanged(() => DisplayQuantity);
                OnPropertyChanged(() => Description);
            }
        }

        private int _quantity;
        /// <summary> Фактическое кол-во элементов спецификации </summary>
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                // Zero and negative values are silently ignored, so once set the quantity never
                // drops below 1; the field starts at 0.
                if (value > 0)
                {
                    _quantity = value;
                    OnPropertyChanged(() => Reserve);
                    OnPropertyChanged(() => DisplayQuantity);
                    OnPropertyChanged(() => Description);
                }
            }
        }

        private int? _displayQuantity;
        /// <summary> Отображаемое кол-во элементов спецификации </summary>
        public int? DisplayQuantity
        {
            get
            {
                if (Quantity > 0 && !IsCategory && !IsRegion)
                {
                    if (Reserve > 0)
                    {
                        // Reserve is a percentage added on top of Quantity and rounded up.
                        // Quantity 7 with Reserve 10 gives 0.07 * 10 + 7 = 7.7, shown as 8.
                        var percent = Quantity / 100d;
                        var numerator = (percent * (int)Reserve) + Quantity;
                        _displayQuantity = (int)Math.Ceiling(numerator);
                        return _displayQuantity;
                    }
                    return Quantity;
                }
                return null;
            }
            set
            {
                // Editing the displayed amount clears the reserve and stores the value as the
                // actual quantity, so afterwards DisplayQuantity equals Quantity. A value of 0 or
                // less still zeroes Reserve but leaves Quantity unchanged.
                Reserve = 0;
                Quantity = (int)value;
                OnPropertyChanged(() => Reserve);
                OnPropertyChanged(() => DisplayQuantity);
                OnPropertyChanged(() => Description);
            }
        }

        private double _mass;
        public double? Mass
        {
            get
            {
                // Mass is shown only when positive and only for plain rows. The setter ignores
                // null and non-positive values, so 0 here means unset.
                if (_mass > 0 && !IsCategory && !IsRegion)
                {
                    return _mass;
                }
                return null;
            }
            set
            {
                if (value > 0)
                {
                    _mass = (double)value;
                }
            }
        }

        public string UgoName { get; set; }

        public string Handle { get; set; }

        public bool IsCategory { get; set; }

        public bool IsRegion { get; set; }

        public bool IsWire { get; set; }

        public bool IsNotBoldCategory { get; set; }

        public bool IsSpecDel { get; set; }

        public bool IsNew { get; internal set; }

        /// <summary>
        /// Only rows added in the program or flagged IsSpecDel are editable, and never category
        /// rows; CanDeleteItem in SpecificationsViewModel tests the same two flags.
        /// </summary>
        public bool IsEditable => (IsNew || IsSpecDel) && !IsCategory;

        bool _isRowSelected;
        public bool IsRowSelected
        {
            get { return _isRowSelected; }
            set
            {
                // SpecificationsViewModel's selection setter clears this flag on every row before
                // setting it on the selected one.
                _isRowSelected = value;
                OnPropertyChanged(() => IsRowSelected);
            }
        }

        public override string ToString() => Name;

        /// <summary>
        /// When the list holds exactly two entries, SpecificationsViewModel.AddAkb reads index 0 as
        /// the battery article and index 1 as the name used in the battery row's texts.
        /// </summary>
        List<string> _akbInfo;
        public List<string> AkbInfo
        {
            get { return _akbInfo; }
            set
            {
                _akbInfo = value;
                OnPropertyChanged(() => AkbInfo);
            }
        }

        List<string> _haspInfo;
        /// <summary>
        /// AddPCInfoifExist reads this list the same way: exactly two entries, article then name,
        /// become a software row.
        /// </summary>
        public List<string> HaspInfo
        {
            get { return _haspInfo; }
            set
            {
                _haspInfo = value;
                OnPropertyChanged(() => HaspInfo);
            }
        }
        #endregion
    }
}
