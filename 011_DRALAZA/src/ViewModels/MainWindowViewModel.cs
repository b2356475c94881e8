/*
 * Runs the main equipment picker window. It filters a shared equipment catalog by tree category or
 * by text search, tracks the selected item and its parameters, and sends the chosen item to
 * AutoCAD through a temp file and a command string. Every UI action arrives through a RelayCommand
 * wired in the constructor and works on one shared ViewConditionModel, which is also handed to
 * Methods. After changing that model, handlers raise a change notice on Condition so bindings
 * refresh. Favorites, the last-inserted list, the last category and the tree's expanded nodes are
 * restored from FavoriteAndLastInserted and ExpandedTreeHelper at startup and saved as the user
 * changes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Helpers.AutoCad;
using Common.WPF;
using ModulesLibrary.Utils;
using ModulesLibrary.utils;
using DRALAZA.Misc;
using DRALAZA.Models;
using DRALAZA.Models.DatabaseModels;
using DRALAZA.Models.ProjectModels;
using DRALAZA.Views;


namespace DRALAZA.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Folder one level above the assembly directory, ending in a separator, so OnShowPassport
        /// can append a file name and ".pdf" to it.
        /// </summary>
        private static readonly string PassportsDirectoryPath = Utils.AssemblyDirectoryParent + @"\Passports\";

        /// <summary>
        /// Scratch file under the local application data Temp folder. OnInsert deletes it before
        /// WriteInsertFile runs, so the AutoCAD command reads only the current insert.
        /// </summary>
        public static readonly string
            UgoTempFilePath = Utils.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "UGO.tmp");

        /// <summary>
        /// Last category passed to OnSelectedCategoryChanged. OnInsert reuses it to rebuild the
        /// list after an insert when no search text is set.
        /// </summary>
        private EquipTreeXmlItem _currentSelectedCategory;

        /// <summary>
        /// Commands are created before Condition is set up. RestoreState runs last because it reads
        /// Condition's equipment and tree items, and it selects a category through
        /// OnSelectedCategoryChanged.
        /// </summary>
        public MainWindowViewModel()
        {           
            SelectedCategoryChangedCommand = new RelayCommand<EquipTreeXmlItem>(OnSelectedCategoryChanged);
            SelectedItemChangedCommand = new RelayCommand<BaseEquipmentItem>(OnSelectedItemChanged);
            SaveParamsAndValidate = new RelayCommand<string>(OnSaveParamsAndValidate);
            GroupNumberChangeCommand = new RelayCommand(HandleGroupNumberChange);
            DeleteFromLastInserted = new RelayCommand(OnDeleteFromLastInserted);
            RemoveFromFavoriteCommand = new RelayCommand(OnDeleteFromFavorite);
            CloseSaveCondition = new RelayCommand(SaveTreeExpandedCondition);
            AddToFavoriteCommand = new RelayCommand(OnAddToFavorite);
            MinimizeCommand = new RelayCommand<Window>(OnMinimize);
            MaximizeCommand = new RelayCommand<Window>(OnMaximize);
            PassportCommand = new RelayCommand(OnShowPassport);
            CloseCommand = new RelayCommand<Window>(OnClose);
            SearchCommand = new RelayCommand(OnSearch);
            InsertCommand = new RelayCommand(OnInsert);

            // Condition comes from GetInstance, is reset and then initialized with this view
            // model. The same instance is assigned to the static Methods.Condition, so both share
            // one state object.
            Condition = ViewConditionModel.GetInstance();
            Condition.Reset();
            Condition.Initialize(this);
            Methods.Condition = Condition;
            RestoreState();
        }


        /// <summary>
        /// Raises a single change notice for the whole Condition object, so every binding to its
        /// members is re-read at once.
        /// </summary>
        private void UpdateCondition()
        {
            OnPropertyChanged(() => Condition);
        }

        /// <summary>
        /// The command parameter arrives as text. bool.Parse accepts "True" or "False" in any case
        /// and throws on anything else.
        /// </summary>
        private void OnSaveParamsAndValidate(string isLastNumUpdates)
        {
            if (Condition.CurrentEquipItem != null)
            {
                // Copies the values edited in Condition back onto the current item before any
                // number is derived or validated.
                Condition.CurrentEquipItem.GetPropertiesFromCondition(Condition);
                if (bool.Parse(isLastNumUpdates))
                {
                    // The next free position name is computed from the names already used in the
                    // project equipment. The prefix is then removed, leaving only the number part;
                    // for example, with prefix "A" and a result "A12", PositionLastNum becomes
                    // "12". Replace strips every occurrence of the prefix, not just the leading
                    // one. With an empty prefix, PositionLastNum is left unchanged here.
                    var prefix = Methods.GetPrefix(Condition.CurrentEquipItem);
                    var lastPositionName = Methods.GetNextName(Condition.ProjectEquip.Select(x => x.PositName), prefix);
                    if (!string.IsNullOrEmpty(prefix))
                        Condition.PositionLastNum = lastPositionName.Replace(prefix, "");
                }

                (Condition.CurrentEquipItem as CameraItem)?.SetCameraParameters(Condition);

                // Validation runs after camera parameters are applied, so it checks the final
                // values.
                Condition.CurrentEquipItem.Validate(Condition);
                UpdateCondition();
            }
        }

        /// <summary>
        /// A null argument keeps the previously current item. SetCondition and UpdateCondition run
        /// twice: once before and once after visibility and validation are applied to Condition.
        /// </summary>
        private void OnSelectedItemChanged(BaseEquipmentItem item)
        {
            Condition.Reset();

            Condition.CurrentEquipItem = item ?? Condition.CurrentEquipItem;
            SetCondition();
            // The description shown in the window is taken from Condition after SetCondition has
            // filled it from the item.
            MainWindow.SetDescription(Condition.Description);
            Condition.CurrentEquipItem.SetVisibility(Condition);
            Condition.CurrentEquipItem.Validate(Condition);
            UpdateCondition();
            SetCondition();
            UpdateCondition();
        }


        /// <summary>
        /// Nothing happens unless an item is selected and passes validation. Otherwise the item is
        /// recorded in the last-inserted list first, and its insert file is written fresh.
        /// </summary>
        private void OnInsert()
        {
            if (Condition.CurrentEquipItem == null || !Condition.CurrentEquipItem.Validate(Condition)) return;
            OnAddToLastInserted();
            if (File.Exists(UgoTempFilePath)) File.Delete(UgoTempFilePath);
            Condition.CurrentEquipItem.WriteInsertFile(Condition);
            // The window is minimized through Condition before the AutoCAD command is sent, so the
            // drawing stays in view while inserting.
            Condition.WindowState = WindowState.Minimized;
            UpdateCondition();
            AutocadCommand.Execute("(RC-OPS-UGO-INSERT) ");
            // After the insert, the visible list is rebuilt the way it was produced. With blank
            // search text (after Trim) the last category is reloaded; otherwise the search is run
            // again.
            if (string.IsNullOrEmpty(Condition.SearchRow.Trim()))
                OnSelectedCategoryChanged(_currentSelectedCategory);
            else OnSearch();
            // Index 0 of the last-inserted list is the entry OnAddToLastInserted flags as last
            // inserted.
            MainWindow.SelectInLastInserted(0);
        }

        /// <summary>
        /// Rebuilds CurrentEquipment for a tree category. Only items with IsInpVis set are
        /// considered, and an item is kept when its IdCat is in the category's IdCat list. Obsolete
        /// categories keep only obsolete items, favorite categories keep only favorites, and any
        /// other category excludes obsolete items.
        /// </summary>
        private void OnSelectedCategoryChanged(EquipTreeXmlItem item)
        {
            _currentSelectedCategory = item;
            Condition.CurrentEquipment.Clear();
            FavoriteAndLastInserted.Load();
            Condition.EquipmentVisibility = Visibility.Collapsed;
            Condition.FittingsVisibility = Visibility.Collapsed;
            Condition.PassportEnabled = false;
            // LastCategory is set on Current after Load; this method does not call Save, so the
            // value is stored when a later Save call writes Current.
            FavoriteAndLastInserted.Current.LastCategory = item.Name;
            if (item.IsObsolete)
            {
                foreach (var equipment in Condition.Equipment.Where(x => x.IsInpVis))
                {
                    if (equipment.IsObsolete)
                        if (item.IdCat.Contains(equipment.IdCat))
                            Condition.CurrentEquipment.Add(equipment);
                }
            }
            else if (item.IsFavorite)
            {
                foreach (var equipment in Condition.Equipment.Where(x => x.IsInpVis))
                {
                    if (equipment.IsFavorite)
                        if (item.IdCat.Contains(equipment.IdCat))
                            Condition.CurrentEquipment.Add(equipment);
                }
            }
            else
            {
                foreach (var equipment in Condition.Equipment.Where(x => x.IsInpVis && !x.IsObsolete))
                {
                    if (item.IdCat.Contains(equipment.IdCat))
                        Condition.CurrentEquipment.Add(equipment);
                }
            }

            // For this hard-coded category, OrderBy on a bool places false before true, so items
            // whose Manufacturer contains the given text move to the end. The stable sort keeps
            // the original order within each group.
            if (item.Name == "Оповещение")
            {
                var lis = Condition.CurrentEquipment.OrderBy(x => x.Manufacturer.Contains("Сонар")).ToList();
                Condition.CurrentEquipment.Clear();
                Condition.CurrentEquipment.InsertRange(0, lis);
            }
            else if (item.IdCat.Count == 1 && item.IdCat[0] == "35")
            {
                // For a category with exactly this one id, items with empty Brand, Manufacturer
                // and Description come first. Next come those whose Name contains the given text,
                // then the rest. The collection is cleared and refilled so the existing instance
                // keeps its bindings.
                var lis = Condition.CurrentEquipment
                    .OrderByDescending(x =>
                        string.IsNullOrEmpty(x.Brand) && string.IsNullOrEmpty(x.Manufacturer) &&
                        string.IsNullOrEmpty(x.Description))
                    .ThenByDescending(x => x.Name.Contains("потолоч"))
                    .ToList();
                Condition.CurrentEquipment.Clear();
                Condition.CurrentEquipment.InsertRange(0, lis);
            }

            // The item with this fixed Article value is moved to the last slot; for example, in
            // five items, index 2 moves to index 4. IndexOf of a null result gives -1, which skips
            // the move.
            var otherPos = Condition.CurrentEquipment.IndexOf(
                Condition.CurrentEquipment.FirstOrDefault(x => x.Article == "$$$1111"));
            if (otherPos != -1)
                Condition.CurrentEquipment.Move(otherPos, Condition.CurrentEquipment.Count - 1);

            // The view selects the first entry only when the filtered list is not empty.
            if (Condition.CurrentEquipment.Count > 0)
                MainWindow.GetFirstItem();
        }

        /// <summary>
        /// Reloads the project fittings, project equipment and catalog equipment from the database
        /// into Condition.
        /// </summary>
        public void RefillLibraries()
        {
            Condition.ProjectFittings = DatabaseMethods.ReadProjectFittings();
            Condition.ProjectEquip = DatabaseMethods.ReadProjectEquipment();
            Condition.Equipment = DatabaseMethods.ReadDatabaseEquipment();
        }

        /// <summary>
        /// Builds the ceiling height options for the current item. Each dictionary key is a set of
        /// UGO prefixes, and a key matches when UgoName starts with any of them. Matching values
        /// are inserted at the front, so later-enumerated keys come first; for example, matches
        /// [a1,a2] then [b1] give [b1,a1,a2].
        /// </summary>
        private void SetCondition()
        {
            Condition.CeilingHeightValues = new ObservableCollectionAdv<string>();
            foreach (var ugoPrefixes in GlobalData.CellingHeightDict.Keys)
            {
                if (ugoPrefixes.Any(ugoPrefix => Condition.CurrentEquipItem.UgoName.StartsWith(ugoPrefix)))
                {
                    Condition.CeilingHeightValues.InsertRange(0,GlobalData.CellingHeightDict[ugoPrefixes]);
                }
            }
            // The item's stored HeightValue wins; only when it is null does the first option
            // become current. With no options, the current value is left as it is.
            if (Condition.CeilingHeightValues.Count != 0)
            {
                Condition.CurrentCeilingHeightValue = Condition.CurrentEquipItem.HeightValue ??
                                                      Condition.CeilingHeightValues[0];
            }
            Condition.CurrentEquipItem.SetCondition(Condition);
        }

        /// <summary>
        /// Unlike OnSaveParamsAndValidate, this always assigns the generated name, stripping the
        /// prefix only when one exists, and then revalidates.
        /// </summary>
        public void HandleGroupNumberChange()
        {
            var alreadyUsedNames = Condition.ProjectEquip.Select(x => x.PositName);
            var prefix = Methods.GetPrefix(Condition.CurrentEquipItem);
            Condition.PositionLastNum = Methods.GetNextName(alreadyUsedNames, prefix);
            if (!string.IsNullOrEmpty(prefix))
                Condition.PositionLastNum = Condition.PositionLastNum.Replace(prefix, "");

            Condition.CurrentEquipItem.Validate(Condition);
            UpdateCondition();
        }

        /// <summary>
        /// Replaces the stored tree with the current TreeViewItems and saves it; RestoreState reads
        /// this back to re-expand nodes.
        /// </summary>
        public void SaveTreeExpandedCondition()
        {
            ExpandedTreeHelper.Current.TreeList.Clear();
            ExpandedTreeHelper.Current.TreeList.AddRange(Condition.TreeViewItems);
            ExpandedTreeHelper.Save();
        }

        /// <summary>
        /// Opens the passport PDF named by the item's DocsFileName only if that file exists in the
        /// passports folder.
        /// </summary>
        private void OnShowPassport()
        {
            if (Condition.CurrentEquipItem != null &&
                   File.Exists(Path.Combine(PassportsDirectoryPath, Condition.CurrentEquipItem.DocsFileName + ".pdf")))
            {
                Process.Start(Path.Combine(PassportsDirectoryPath, Condition.CurrentEquipItem.DocsFileName + ".pdf"));
            }
        }

        /// <summary>
        /// Case-insensitive substring match of the trimmed search text against Brand or Name, among
        /// IsInpVis items only. Items with a null Brand are skipped. Blank text matches every
        /// remaining item, because Contains("") is true.
        /// </summary>
        private void OnSearch()
        {
            if (!(Condition.Equipment is null))
            {
                Condition.CurrentEquipment.Clear();
                foreach (var item in Condition.Equipment.Where(x => x.IsInpVis))
                {
                    if (item?.Brand == null) continue;
                    if (item.Brand.ToLower().Contains(Condition.SearchRow.ToLower().Trim()) ||
                        item.Name.ToLower().Contains(Condition.SearchRow.ToLower().Trim()))
                        Condition.CurrentEquipment.Add(item);
                }

                // Same rule as in category selection: the item with the fixed Article value goes
                // to the end.
                var otherPos = Condition.CurrentEquipment.IndexOf(
                    Condition.CurrentEquipment.FirstOrDefault(x => x.Article == "$$$1111"));
                if (otherPos != -1)
                    Condition.CurrentEquipment.Move(otherPos, Condition.CurrentEquipment.Count - 1);
            }
            UpdateCondition();
        }

        /// <summary>
        /// Rebuilds the last-inserted list from a fresh database read, matched by Article. Stored
        /// favorites are flagged on Condition.Equipment, and entries whose article is no longer
        /// found are dropped silently.
        /// </summary>
        private void RestoreState()
        {
            var allEquipment = DatabaseMethods.ReadDatabaseEquipment();
            FavoriteAndLastInserted.Load();
            foreach (var equip in FavoriteAndLastInserted.Current.LastEquipment)
            {
                var item = allEquipment.FirstOrDefault(x => x.Article == equip.Article);
                if (item != null)
                {
                    item.GetPropertiesFromSerializableItem(equip);
                    Condition.LastInsertedList.Add(item);
                }
            }

            foreach (var favoriteEquipmentArticle in FavoriteAndLastInserted.Current.FavoriteEquipmentArticles)
            {
                var item = Condition.Equipment.FirstOrDefault(x => x.Article == favoriteEquipmentArticle);
                if (item != null)
                    item.IsFavorite = true;
            }

            // Collects expanded nodes from the saved tree, both top-level and their direct
            // children. Nodes in the live tree are then expanded when Name and IsFavorite both
            // match, at either level.
            ExpandedTreeHelper.Load();
            if (ExpandedTreeHelper.Current.TreeList != null && ExpandedTreeHelper.Current.TreeList.Count != 0)
            {
                var favoriteCategoriesOfTreeList = new List<EquipTreeXmlItem>();
                foreach (var eqpTreeItem in ExpandedTreeHelper.Current.TreeList)
                {
                    if (eqpTreeItem.IsExpanded)
                        favoriteCategoriesOfTreeList.Add(eqpTreeItem);
                    favoriteCategoriesOfTreeList.AddRange(eqpTreeItem.Items.Where(x => x.IsExpanded));
                }

                foreach (var favoriteCategory in favoriteCategoriesOfTreeList)
                {
                    foreach (var category in Condition.TreeViewItems)
                    {
                        if (category.Name == favoriteCategory.Name && category.IsFavorite == favoriteCategory.IsFavorite)
                            category.IsExpanded = true;
                        foreach (var eqpCategory in category.Items)
                            if (eqpCategory.Name == favoriteCategory.Name &&
                                eqpCategory.IsFavorite == favoriteCategory.IsFavorite)
                                eqpCategory.IsExpanded = true;
                    }
                }
            }

            else foreach (var category in Condition.TreeViewItems)
                if (category.Name == "Оборудование")
                    category.IsExpanded = true;

            // Searches three tree levels for the last category by name. Each break exits only the
            // loop it is in, so outer levels keep scanning. Without a stored category, the second
            // top-level item is selected, which requires at least two top-level items.
            if (FavoriteAndLastInserted.Current.LastCategory != null)
                foreach (var mainCategory in Condition.TreeViewItems)
                {
                    if (mainCategory.Name == FavoriteAndLastInserted.Current.LastCategory)
                    {
                        OnSelectedCategoryChanged(mainCategory);
                        break;
                    }

                    foreach (var eqpCategory in mainCategory.Items)
                    {
                        if (eqpCategory.Name == FavoriteAndLastInserted.Current.LastCategory)
                        {
                            OnSelectedCategoryChanged(eqpCategory);
                            break;
                        }
                        foreach (var eqpCategory1 in eqpCategory.Items)
                        {
                            if (eqpCategory1.Name == FavoriteAndLastInserted.Current.LastCategory)
                            {
                                OnSelectedCategoryChanged(eqpCategory1);
                                break;
                            }
                        }
                    }
                }
            else OnSelectedCategoryChanged(Condition.TreeViewItems[1]);
            // If several items share the stored article, the last one found becomes current.
            foreach (var item in Condition.CurrentEquipment)
            {
                if (item.Article == FavoriteAndLastInserted.Current.LastInsertedItemArticle)
                    Condition.CurrentEquipItem = item;
            }
        }

        private void OnMinimize(Window window)
        {
            if (window == null) return;
            window.WindowState = WindowState.Minimized;
            UpdateCondition();
        }

        /// <summary>
        /// Normal becomes Maximized; any other state, including Minimized, becomes Normal.
        /// </summary>
        private void OnMaximize(Window window)
        {
            if (window == null) return;
            window.WindowState = window.WindowState == System.Windows.WindowState.Normal
                ? System.Windows.WindowState.Maximized
                : System.Windows.WindowState.Normal;
        }

        private void OnClose(Window window)
        {
            window?.Close();
        }

        /// <summary>
        /// First throws if the current article is missing from Condition.Equipment, so the selected
        /// item must come from the catalog. The article is appended to the stored list and saved
        /// right away, and the two button states are swapped.
        /// </summary>
        private void OnAddToFavorite()
        {
            if (Condition.CurrentEquipItem != null)
            {
                Condition.Equipment.First(x => x.Article == Condition.CurrentEquipItem.Article)
                    .IsFavorite = true;
                FavoriteAndLastInserted.Current.FavoriteEquipmentArticles.Add(Condition.CurrentEquipItem.Article);
                Condition.AddToFavoriteEnabled = false;
                Condition.RemoveFromFavoriteEnabled = true;
                FavoriteAndLastInserted.Save();
                UpdateCondition();
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence of the article from the stored favorites.
        /// </summary>
        private void OnDeleteFromFavorite()
        {
            if (Condition.CurrentEquipItem != null)
            {
                Condition.Equipment.First(x => x.Article == Condition.CurrentEquipItem.Article)
                    .IsFavorite = false;
                FavoriteAndLastInserted.Current.FavoriteEquipmentArticles.Remove(Condition.CurrentEquipItem.Article);
                Condition.AddToFavoriteEnabled = true;
                Condition.RemoveFromFavoriteEnabled = false;
                FavoriteAndLastInserted.Save();
                UpdateCondition();
            }
        }

        /// <summary>
        /// Reloads stored state, then snapshots the current item with the insert time, ceiling
        /// height and power value. A new article is fetched from the database and added; an
        /// existing entry is updated in place.
        /// </summary>
        private void OnAddToLastInserted()
        {
            if (Condition.CurrentEquipItem != null)
            {
                FavoriteAndLastInserted.Load();
                var article = Condition.CurrentEquipItem.Article;
                var serViewConditionModel = Condition.CurrentEquipItem.GetSerializableItem();
                serViewConditionModel.InsertTime = DateTime.Now;
                serViewConditionModel.HeightValue = Condition.CurrentCeilingHeightValue;
                serViewConditionModel.PowerValue = Condition.CurrentPowerValue;
                var alreadyExist = Condition.LastInsertedList.FirstOrDefault(x => x.Article == Condition.CurrentEquipItem.Article);
                if (alreadyExist is null)
                {
                    alreadyExist = DatabaseMethods.ReadDatabaseEquipmentByArticle(serViewConditionModel.Article);
                    alreadyExist.GetPropertiesFromSerializableItem(serViewConditionModel);
                    Condition.LastInsertedList.Add(alreadyExist);
                }
                else alreadyExist.GetPropertiesFromSerializableItem(serViewConditionModel);

                // Sorting uses the items' own comparison.
                Condition.LastInsertedList.Sort();
                // Only the entry at index 0 is flagged as last inserted; every other entry is cleared.
                foreach (var lastInserted in Condition.LastInsertedList)
                    lastInserted.IsLastInserted = Condition.LastInsertedList.IndexOf(lastInserted) == 0;
                // The current item is pointed at the list's instance, so later edits and deletes
                // act on that entry.
                Condition.CurrentEquipItem =
                    Condition.LastInsertedList.FirstOrDefault(x => x.Article == article);

                // The stored list is rewritten from the sorted in-memory list rather than patched,
                // so both stay in the same order.
                FavoriteAndLastInserted.Current.LastEquipment.Clear();
                FavoriteAndLastInserted.Current.LastEquipment.AddRange(
                    Condition.LastInsertedList.Select(x => x.GetSerializableItem()));
                FavoriteAndLastInserted.Current.LastInsertedItemArticle = serViewConditionModel.Article;
                FavoriteAndLastInserted.Save();
            }
        }

        /// <summary>
        /// The view is told to select the index the removed entry had. When the article is not in
        /// the list, IndexOf returns -1 and that value is passed on. SingleOrDefault throws if the
        /// article appears more than once.
        /// </summary>
        private void OnDeleteFromLastInserted()
        {
            if (Condition.CurrentEquipItem != null)
            {
                var article = Condition.CurrentEquipItem.Article;
                var toDelete = Condition.LastInsertedList.SingleOrDefault(x => x.Article == article);
                var index = Condition.LastInsertedList.IndexOf(toDelete);
                Condition.LastInsertedList.Remove(toDelete);
                var toDeleteFromFile =
                    FavoriteAndLastInserted.Current.LastEquipment.SingleOrDefault(x => x.Article == article);
                FavoriteAndLastInserted.Current.LastEquipment.Remove(toDeleteFromFile);
                FavoriteAndLastInserted.Save();
                MainWindow.SelectInLastInserted(index);
            }
        }

        #region Commands

        public RelayCommand<Window> MinimizeCommand { get; set; }
        public RelayCommand<Window> MaximizeCommand { get; set; }
        public RelayCommand<Window> CloseCommand { get; set; }
        public RelayCommand AddToFavoriteCommand { get; set; }
        public RelayCommand RemoveFromFavoriteCommand { get; set; }
        public RelayCommand PassportCommand { get; set; }
        public RelayCommand GroupNumberChangeCommand { get; set; }
        public RelayCommand SearchCommand { get; set; }
        public RelayCommand OnGroupChanged { get; set; }
        public RelayCommand CloseSaveCondition { get; set; }

        public RelayCommand<EquipTreeXmlItem> SelectedCategoryChangedCommand { get; set; }
        public RelayCommand<BaseEquipmentItem> SelectedItemChangedCommand { get; set; }
        public RelayCommand InsertCommand { get; set; }
        public RelayCommand DeleteFromLastInserted { get; set; }
        public RelayCommand<string> SaveParamsAndValidate { get; set; }

        #endregion

        #region Properties

        public ViewConditionModel Condition { get; set; }

        #endregion
    }
}
