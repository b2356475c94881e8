/*
 * Backs a dialog that lists unsaved project drawings as check items and turns the user's choice
 * into a string of paths. Initialize builds one item per path in the same order, so an item's
 * index is also its path's index, and then checks all of them through IsAllDwgChecked. OnOk
 * concatenates the checked paths into SelectionInfo, while declining leaves it at "exit".
 */
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using BRATENIX.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BRATENIX.ViewModels
{
    public class SaveProjectDwgViewModel : BaseViewModel
    {
        #region Конструктор

        public SaveProjectDwgViewModel()
        {
            UnsavedProjectDwgs = new ObservableCollectionAdv<CheckedItem>();
            DeclineCommand = new RelayCommand<Window>(OnDecline);
            OkCommand = new RelayCommand<Window>(OnOk);
        }

        public void Initialize(List<string> unsavedProjectDwgPaths)
        {
            UnsavedProjectDwgPaths = unsavedProjectDwgPaths;
            // One bitmap, loaded from the images directory, is shared by every item.
            var img = new BitmapImage(new System.Uri(Path.Combine(GlobalNames.ImagesDirectoryPath, $"DWG.png")));
            foreach (var item in unsavedProjectDwgPaths)
            {
                UnsavedProjectDwgs.Add(
                    new CheckedItem()
                    {
                        IsChecked = false,
                        Name = Path.GetFileName(item),
                        Image = img
                    });
            }
            // The setter pushes this value to every item, so the dialog opens with all drawings
            // checked.
            IsAllDwgChecked = true;
        }


        #endregion Конструктор

        //----------------------------------------

        #region Методы
        public RelayCommand SelectAllCommand { get; set; }

        #endregion Методы


        //----------------------------------------

        #region 

        private bool _isAllDwgChecked;

        /// <summary>
        /// Setting this overwrites each item's check state, including when it is set to false.
        /// </summary>
        public bool IsAllDwgChecked
        {
            get { return _isAllDwgChecked; }
            set
            {
                _isAllDwgChecked = value;
                OnPropertyChanged(() => IsAllDwgChecked);
                OnSelectAllChenged();
            }
        }

        private void OnSelectAllChenged()
        {
            foreach (var item in UnsavedProjectDwgs)
            {
                item.IsChecked = IsAllDwgChecked;
            }
        }
        #endregion

        //----------------------------------------

        #region Команды 


        private void OnDecline(Window window)
        {
            window?.Close();
        }
        /// <summary>
        /// Remains "exit" on decline. After OK it is an empty string when nothing is checked.
        /// </summary>
        public string SelectionInfo = "exit";

        private void OnOk(Window window)
        {
            SelectionInfo = "";

            // Relies on UnsavedProjectDwgs and UnsavedProjectDwgPaths having the same order and
            // length, as Initialize builds them.
            for (int i = 0; i < UnsavedProjectDwgs.Count; i++)
            {
                if(UnsavedProjectDwgs[i].IsChecked)
                {
                    SelectionInfo += UnsavedProjectDwgPaths[i] + "||";
                }
            }

            if(UnsavedProjectDwgs.Any(x => x.IsChecked))
            {
                Logger.Info("Выбрано сохранить чертежи: ",
                string.Join(",", UnsavedProjectDwgs.Where(x => x.IsChecked).Select(x=>x.Name)));
            }
            else
            {
                Logger.Info("Ни один чертеж не был сохранен.");
            }

            // Removes the separator after the last path: checked "a.dwg" and "b.dwg" give
            // "a.dwg||b.dwg||", which is trimmed to "a.dwg||b.dwg".
            SelectionInfo = SelectionInfo.TrimEnd('|');

            window?.Close();
        }
        #endregion Команды

        //----------------------------------------

        #region Свойства

        public List<string> UnsavedProjectDwgPaths { get; set; }
        public ObservableCollectionAdv<CheckedItem> UnsavedProjectDwgs { get; set; }

        public RelayCommand<Window> DeclineCommand { get; set; }
        public RelayCommand<Window> OkCommand { get; set; }
        #endregion Свойства
    }
}
