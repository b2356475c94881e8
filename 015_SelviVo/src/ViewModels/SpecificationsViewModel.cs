/*
 * Loads a project's specification rows into a tree, adds generated rows, and handles the add,
 * delete and move commands. The constructor reads rows through XmlWorker with the application's
 * read rule and publishes the instance as the static Current that SpecificationViewModel.Remove
 * relies on. It then runs AddPKU1, AddPCInfoifExist for each top-level row, and AddAkb, in that
 * order. The commands act on SelectedSpecificationViewModel, and their can-execute checks allow at
 * most one row in SelectedSpecificationViewModels. Assigning SelectedSpecificationViewModel clears
 * IsRowSelected across the tree and sets it only on the new row.
 */
using Common.WPF;
using Common.WPF.Controls.TreeList;
using SelviVo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace SelviVo.ViewModels
{
    public class SpecificationsViewModel : BaseViewModel
    {
        #region Fields      
        private ObservableCollectionAdv<SpecificationViewModel> _specifications;
        private SpecificationViewModel _selectedSpecificationViewModel;
        private ObservableCollectionAdv<SpecificationViewModel> _selectedSpecificationViewModels;
        #endregion

        #region Constructor
        /// <summary>
        /// Each constructor overwrites this, so rows calling Remove act on whichever instance was
        /// constructed last.
        /// </summary>
        public static SpecificationsViewModel Current { get; set; }

        public SpecificationsViewModel()
        {
            ItemsReadRule readRule = (Application.Current as App).ReadRule;
            // Set before loading, so the rest of the constructor, which goes through Current,
            // works on this instance.
            Current = this;
            Specifications = new ObservableCollectionAdv<SpecificationViewModel>();
            Specifications.InsertRange(0, XmlWorker.Read(MainWindowViewModel.CurrentProjectPath, readRule));

            AddCategoryCommand = new RelayCommand(OnAddCategory, CanAddCategory);
            AddItemCommand = new RelayCommand(OnAddItem, CanAddItem);
            DeleteItemCommand = new RelayCommand(OnDeleteItem, CanDeleteItem);
            UpItemCommand = new RelayCommand(OnMoveItemUp, CanMoveItemUp);
            DownItemCommand = new RelayCommand(OnMoveItemDown, CanMoveItemDown);

            SelectedSpecificationViewModels = new ObservableCollectionAdv<SpecificationViewModel>();

            // AddPKU1 runs first, so its programmer row is already in the tree when the PC and
            // battery passes walk it. That row has no UgoName, so both passes skip it.
            AddPKU1();
            // Only the children of each top-level row are regrouped; a PC row that sits at the top
            // level itself is not converted.
            foreach (var item in Current.Specifications)
            {
                AddPCInfoifExist(item);
            }

            // Unlike the PC pass, this pass starts with the top-level list itself and recurses
            // into categories.
            AddAkb(Current.Specifications);
        }
        #endregion

        /// <summary> Добавление подкатегории ПО</summary>
        /// <param name="parentItem">родительский элемент спецификации</param>
        private void AddPCInfoifExist(SpecificationViewModel parentItem)
        {
            // Within one parent, the first PC row becomes a non-bold category holding four fixed
            // part rows, and the other PC rows are dropped. The two-entry HaspInfo lists of all PC
            // rows become rows in a software category placed after it. Sub-categories are handled
            // by recursion, each with its own lists.
            var haspInfos = new List<SpecificationViewModel>();
            // Stays true until the first PC row is met; only that row is converted.
            var pcAdded = true;
            List<SpecificationViewModel> pcItems = new List<SpecificationViewModel>();
            foreach (var item in parentItem.Children)
            {
                if (item.IsCategory)
                {
                    AddPCInfoifExist(item);
                    continue;
                }

                if (!item.IsPc)
                    continue;

                if (pcAdded)
                {
                    pcAdded = false;
                    List<SpecificationViewModel> pcItemsCurrent = parentItem.Children.Where(x => x.IsPc).ToList();
                    // The part rows get the total quantity of every PC row under this parent, so
                    // PCs of 1 and 2 give four part rows of 3 each.
                    int quantity = pcItemsCurrent.Sum(x => x.Quantity);
                    // The other PC rows are collected here and removed after the loop rather than
                    // during it.
                    pcItems = pcItemsCurrent.Except(new List<SpecificationViewModel> { item }).ToList();
                    item.IsCategory = true;
                    item.IsNew = true;
                    item.AddChild(new SpecificationViewModel { Name = "Системный блок", IsNew = true, Units = item.Units, Quantity = quantity });
                    item.AddChild(new SpecificationViewModel { Name = "Монитор", IsNew = true, Units = item.Units, Quantity = quantity });
                    item.AddChild(new SpecificationViewModel { Name = "Клавиатура", IsNew = true, Units = item.Units, Quantity = quantity });
                    item.AddChild(new SpecificationViewModel { Name = "Мышь", IsNew = true, Units = item.Units, Quantity = quantity });
                    // Units were copied to the part rows before being cleared here, so the
                    // category row itself shows no unit.
                    item.Units = string.Empty;
                    item.IsNotBoldCategory = true;
                    item.Name = "Персональный компьютер в составе";
                }

                if (item.HaspInfo != null && item.HaspInfo.Count == 2)
                {
                    var article = item.HaspInfo[0];
                    var name = item.HaspInfo[1];
                    var specItem = new SpecificationViewModel
                    {
                        IsNew = false,
                        Quantity = item.Quantity,
                        Brand = string.Empty,
                        Units = "шт.",
                        Name = name,
                        Article = article,
                        Manufacturer = "АО \"Сигнал-Завод\"",
                    };

                    // Software rows are merged by article: a second PC with the same article adds
                    // its quantity instead of adding a row, so 1 and 2 give one row of 3.
                    var haspCurrent = haspInfos.FirstOrDefault(x => x.Article == article);
                    if (haspCurrent != null)
                    {
                        haspCurrent.Quantity += specItem.Quantity;
                        continue;
                    }

                    haspInfos.Add(specItem);
                }
            }

            if (pcItems.Any())
            {
                // Walks backwards so that removing a child does not shift the positions still to
                // be visited. Rows are matched by Handle, so any child sharing a Handle with one
                // of the extra PC rows is removed.
                for (int i = parentItem.ChildrenCount - 1; i >= 0; i--)
                {
                    var specItem = parentItem.Children.ElementAt(i);
                    if (pcItems.Any(x => x.Handle == specItem.Handle))
                        parentItem.RemoveChild(specItem);
                }
            }

            if (haspInfos.Any())
            { 
                // The converted row keeps its UgoName and so still passes IsPc. Removing and
                // re-adding the last such row moves it to the end, so the software category added
                // next follows it.
                var pc = parentItem.Children.Last(x => x.IsPc);
                parentItem.RemoveChild(pc);
                parentItem.AddChild(pc);
                var catSource = new SpecificationItem();
                catSource.Name = "Программное обеспечение";
                var catItem = new SpecificationViewModel(catSource)
                {
                    IsNotBoldCategory = true,
                    Units = string.Empty,
                    IsCategory = true
                };

                parentItem.AddChild(catItem);
                foreach (var item in haspInfos)
                    catItem.AddChild(item);
            }
        }

        /// <summary> Добавление ПКУ-1 протокола R3 (программатор адрес устройств)</summary>
        private void AddPKU1()
        {
            bool isEquip = false;
            var pku = new SpecificationViewModel
            {
                IsNew = true,
                Quantity = 1,
                Brand = "ПКУ-1 прот.R3",
                Units = "шт.",
                Name = "Программатор адресных устройств",
                Article = "RBZ-172778",
                Manufacturer = "АО \"Сигнал-Завод\"",
            };

            // The programmer row goes under the first top-level row whose trimmed Name equals the
            // equipment category name; with no such row it is appended to the top level. Only one
            // row is added either way.
            foreach (var item in Specifications)
            {
                if (item.Name?.Trim() == "Оборудование")
                {
                    isEquip = true;
                    item.AddChild(pku);
                    break;
                }
            }

            if (!isEquip)
                Specifications.Add(pku);
        }

        /// <summary> Добавление подкатегории АКБ к источникам питания</summary>
        /// <param name="specItems">родительский элемент спецификации</param>
        private void AddAkb(IEnumerable<SpecificationViewModel> specItems)
        {
            var akbInfos = new List<SpecificationViewModel>();
            foreach (var item in specItems)
            {
                if (item.IsCategory)
                {
                    AddAkb(item.Children);
                    continue;
                }

                if (!item.IsPowerSourse && !item.IsPowerBr)
                    continue;

                // Battery count comes from the first space-separated Brand token containing 'х'
                // (the Cyrillic letter, not Latin x), e.g. "2х7" gives 2; a Brand with no such
                // token adds no battery. A token whose part before 'х' is not a number also
                // adds no battery.
                var quantityStr = item.Brand.Split(' ').FirstOrDefault(x => x.Contains('х'));
                if (quantityStr == null || item.AkbInfo == null || item.AkbInfo.Count != 2)
                    continue;

                int quantityAkb;
                if (!int.TryParse(quantityStr.Split('х')[0], out quantityAkb))
                    continue;
                var article = item.AkbInfo[0];
                var name = item.AkbInfo[1];
                // The row's quantity is batteries per unit times the unit's Quantity, so a "2х7"
                // token with Quantity 3 gives 6.
                var akbItem = new SpecificationViewModel
                {
                    IsNew = false,
                    Quantity = quantityAkb * item.Quantity,
                    Brand = "PTK-BATTERY 12V-" + name + "Ah",
                    Units = "шт.",
                    Name = "Аккумуляторная батарея " + name + " Ач",
                    Article = article,
                    Manufacturer = "ООО \"ПожТехКабель\"",
                };

                // Batteries with the same article merge into one row, so two units each giving 6
                // make a single row of 12.
                var akbCurrent = akbInfos.FirstOrDefault(x => x.Article == article);
                if (akbCurrent != null)
                {
                    akbCurrent.Quantity += akbItem.Quantity;
                    continue;
                }

                akbInfos.Add(akbItem);
            }

            if (akbInfos.Any())
            {
                // Battery rows are inserted relative to the last power source or backup unit in
                // the same list, with one InsertTo call per merged article, in first-seen order.
                var powerAndBr = specItems.Last(x => x.IsPowerSourse || x.IsPowerBr);
                foreach (var item in akbInfos)
                    powerAndBr.InsertTo(item, true);
            }
        }

        /// <summary>
        /// Deletion is allowed only for rows added in the program or flagged IsSpecDel; other rows
        /// cannot be deleted.
        /// </summary>
        private bool CanDeleteItem() => (SelectedSpecificationViewModel?.IsNew ?? false) || (SelectedSpecificationViewModel?.IsSpecDel ?? false);
        private void OnDeleteItem()
        {
            // In the single-selection path, the row's position among its parent's children is
            // recorded before Remove. If a child now sits at that position, it replaces the
            // selection Remove chose, so the following sibling becomes selected. Otherwise control
            // falls through to the loop below, which does nothing while the list is empty.
            if (SelectedSpecificationViewModels.Count == 0)
            {
                var parent = SelectedSpecificationViewModel.Parent;
                var index = -1;
                if (SelectedSpecificationViewModel.Parent != null)
                    index = SelectedSpecificationViewModel.Parent.Children.ToList().IndexOf(SelectedSpecificationViewModel);

                SelectedSpecificationViewModel.Remove();
                if (parent != null && parent.ChildrenCount != 0 && index != -1 && index < parent.ChildrenCount)
                {
                    SelectedSpecificationViewModel = parent.Children.ToList()[index];
                    return;
                }
            }

            // Removes only rows passing the same IsNew/IsSpecDel test as CanDeleteItem; the
            // filtered list is built before any removal starts.
            foreach (var item in SelectedSpecificationViewModels.Where(x => x.IsNew || x.IsSpecDel).ToList())
            {
                item.Remove();
            }
        }
        /// <summary>
        /// Items can be added only under a category, with at most one row in the multi-selection.
        /// </summary>
        private bool CanAddItem() => SelectedSpecificationViewModel != null && SelectedSpecificationViewModel.IsCategory && SelectedSpecificationViewModels.Count <= 1;
        private void OnAddItem()
        {
            SelectedSpecificationViewModel.AddChild(new SpecificationViewModel
            {
                Name = "Новый элемент",
                IsNew = true
            });
        }

        /// <summary>
        /// With nothing selected, a category is appended to the top level; otherwise it becomes the
        /// first child of the selected category.
        /// </summary>
        private bool CanAddCategory() => SelectedSpecificationViewModel == null || (SelectedSpecificationViewModel.IsCategory && SelectedSpecificationViewModels.Count <= 1);
        private void OnAddCategory()
        {
            if (SelectedSpecificationViewModel == null)
            {
                Specifications.Add(new SpecificationViewModel
                {
                    Name = "Новая категория",
                    IsCategory = true,
                    IsNew = true
                });
            }
            else
            {
                SelectedSpecificationViewModel.AddChildFirst(new SpecificationViewModel
                {
                    Name = "Новая категория",
                    IsCategory = true,
                    IsNew = true
                });
            }
        }

        /// <summary>
        /// Clears the highlight flag on every row at every depth.
        /// </summary>
        void ResetSelection(IEnumerable<SpecificationViewModel> specs)
        {
            foreach (var spec in specs)
            {
                spec.IsRowSelected = false;
                if (spec.Children.Any())
                {
                    ResetSelection(spec.Children);
                }
            }
        }

        #region Properties
        public ObservableCollectionAdv<SpecificationViewModel> Specifications
        {
            get { return _specifications; }
            set
            {
                _specifications = value;
                OnPropertyChanged(() => Specifications);
            }
        }

        public SpecificationViewModel SelectedSpecificationViewModel
        {
            get { return _selectedSpecificationViewModel; }
            set
            {
                // The field is stored before the reset, so the tree-wide clear also unflags the
                // previous row and only the new row is flagged afterwards; null leaves no row
                // flagged.
                _selectedSpecificationViewModel = value;
                ResetSelection(Specifications);
                if (_selectedSpecificationViewModel != null)
                {
                    _selectedSpecificationViewModel.IsRowSelected = true;
                }
                OnPropertyChanged(() => SelectedSpecificationViewModel);
            }
        }
        public ObservableCollectionAdv<SpecificationViewModel> SelectedSpecificationViewModels
        {
            get { return _selectedSpecificationViewModels; }
            set
            {
                _selectedSpecificationViewModels = value;
                OnPropertyChanged(() => SelectedSpecificationViewModels);
            }
        }
        #endregion

        #region Commands
        public RelayCommand AddCategoryCommand { get; set; }

        public RelayCommand AddItemCommand { get; set; }

        public RelayCommand DeleteItemCommand { get; set; }

        public RelayCommand UpItemCommand { get; set; }

        public RelayCommand DownItemCommand { get; set; }
        #endregion

        #region MoveItems
        /// <summary>
        /// Moving down is possible unless the row is already last among its siblings: the top-level
        /// list for a root row, the parent's Nodes otherwise.
        /// </summary>
        bool CanMoveItemDown()
        {
            if (SelectedSpecificationViewModel == null || SelectedSpecificationViewModels.Count > 1)
                return false;

            int index = 0;
            int count = 0;
            if (SelectedSpecificationViewModel.Parent == null)
            {
                index = Specifications.IndexOf(SelectedSpecificationViewModel);
                count = Specifications.Count;
            }
            else
            {
                index = ((TreeNodeViewModel)SelectedSpecificationViewModel.Parent).Nodes.IndexOf(SelectedSpecificationViewModel);
                count = ((TreeNodeViewModel)SelectedSpecificationViewModel.Parent).Nodes.Count;
            }

            return index < count - 1;
        }
        void OnMoveItemDown()
        {
            if (SelectedSpecificationViewModels.Count == 0)
            {
                SpecificationViewModel item = SelectedSpecificationViewModel;
                if (item.Parent == null)
                    MoveItem(Specifications, item, 1);
                else
                    MoveItem(((TreeNodeViewModel)SelectedSpecificationViewModel.Parent).Nodes, item, 1);

                // Reassigning the same row runs the selection setter again, re-flagging the row
                // and raising the change notice after its position changed.
                SelectedSpecificationViewModel = item;
                return;
            }
            // Reached only when the multi-selection holds exactly one row, since CanMoveItemDown
            // rejects more than one.
            foreach (var item in SelectedSpecificationViewModels)
            {
                if (item.Parent == null)
                    MoveItem(Specifications, item, 1);
                else
                    MoveItem(((TreeNodeViewModel)item.Parent).Nodes, item, 1);
            }
        }

        /// <summary>
        /// Moving up is possible unless the row is already first among its siblings.
        /// </summary>
        bool CanMoveItemUp(object obj)
        {
            if (SelectedSpecificationViewModel == null || SelectedSpecificationViewModels.Count > 1)
                return false;

            if (SelectedSpecificationViewModel.Parent == null)
                return Specifications.IndexOf(SelectedSpecificationViewModel) > 0;

            return ((TreeNodeViewModel)SelectedSpecificationViewModel.Parent).Nodes.IndexOf(SelectedSpecificationViewModel) > 0;
        }
        void OnMoveItemUp()
        {
            if (SelectedSpecificationViewModels.Count == 0)
            {
                SpecificationViewModel item = SelectedSpecificationViewModel;
                if (item.Parent == null)
                    MoveItem(Specifications, item, -1);
                else
                    MoveItem(((TreeNodeViewModel)SelectedSpecificationViewModel.Parent).Nodes, item, -1);

                SelectedSpecificationViewModel = item;
                return;
            }
            // As in OnMoveItemDown, CanMoveItemUp lets this loop run only with exactly one row in
            // the multi-selection.
            foreach (var item in SelectedSpecificationViewModels)
            {
                if (item.Parent == null)
                    MoveItem(Specifications, item, -1);
                else
                    MoveItem(((TreeNodeViewModel)item.Parent).Nodes, item, -1);
            }
        }
        /// <summary>
        /// Removes the item and reinserts it at its old index plus increment. In [A, B, C], moving
        /// B by 1 gives [A, C] and then [A, C, B], while moving B by -1 gives [B, A, C]. The item
        /// must be in the list and the target index must fit the shortened list, which the can-move
        /// checks ensure for the selected row.
        /// </summary>
        static void MoveItem<T>(IList<T> parent, T item, int increment)
        {
            int index = parent.IndexOf(item);
            var remItem = item;
            parent.RemoveAt(index);
            parent.Insert(index + increment, remItem);
        }
        #endregion
    }
}
