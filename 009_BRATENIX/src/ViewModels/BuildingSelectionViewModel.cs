/*
 * Backs a dialog where the user picks a building and, optionally, a typical area, from a list of
 * floors. Initialize fills the building list from the floors and selects the first building.
 * Setting CurrentBuildingName rebuilds the typical-area list for that building and selects its
 * first entry. OkCommand packs the choice into Result and closes the window, while CloseCommand
 * leaves Result at "exit".
 */
using Common.WPF;
using ModulesLibrary.Items;
using ModulesLibrary.utils;
using BRATENIX.forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BRATENIX.ViewModels
{
    public class BuildingSelectionViewModel : BaseViewModel
    {
        #region Конструктор

        public RelayCommand<Window> CloseCommand { get; set; }
        public RelayCommand<Window> OkCommand { get; set; }
        public RelayCommand MinimizeCommand { get; set; }

        /// <summary>
        /// Stays "exit" unless OnOk runs, so the caller can tell a closed dialog from a confirmed
        /// one.
        /// </summary>
        public string Result = "exit";

        public BuildingSelectionViewModel()
        {
            CloseCommand = new RelayCommand<Window>(OnClose);
            MinimizeCommand = new RelayCommand(OnMinimized);
            OkCommand = new RelayCommand<Window>(OnOk);

            TypicalAreaNames = new ObservableCollectionAdv<string>();
            BuildingNames = new ObservableCollectionAdv<string>();
        }

        private void OnMinimized()
        {
            WindowState = WindowState.Minimized;
        }

        private void OnClose(Window window)
        {
            window?.Close();
        }

        /// <summary>
        /// Floors must be assigned before CurrentBuildingName, because the setter filters Floors
        /// for typical areas. Building names are de-duplicated and ordered by the value LastNum
        /// returns for each name. At least one floor is expected, since the first name is read by
        /// index.
        /// </summary>
        public void Initialize(bool isShowTypicalArea, List<Floor> filterFloors)
        {
            Floors = filterFloors;
            IsShowTypicalArea = isShowTypicalArea;
            var buildingNames = Floors.Select(x => x.Location.BuildingName).Distinct()
                                           .OrderBy(x => x.LastNum()).ToList();

            foreach (var item in buildingNames)
            {
                BuildingNames.Add(item);
            }

            // Selecting the first building also runs OnBuildingSelectionChanged, which fills
            // TypicalAreaNames for it.
            CurrentBuildingName = BuildingNames[0];
        }
        #endregion Конструктор

        #region Cвойства

        public List<Floor> Floors { get; set; }

        #endregion Cвойства

        //---------------------------

        #region Методы

        public void OnOk(Window window)
        {
            var building = CurrentBuildingName?.Trim();
            var area = CurrentTypicalAreaName?.Trim();

            // With IsShowTypicalArea set, building "B1" and area "A2" give "B1##A2", and without
            // it the result is just "B1". A null area while shown yields "B1##".
            Result = $"{building}{(IsShowTypicalArea ? "##" + area : string.Empty)}";

            window?.Close();
        }

        /// <summary>
        /// Collects the distinct non-blank typical-area names of floors in the current building and
        /// sorts them by LastNum. It then replaces the list contents and selects the first area.
        /// The selection is cleared first, so it never points at an area of the previous building.
        /// </summary>
        private void OnBuildingSelectionChanged()
        {
            var typicalAreas = Floors.Where(x => x.Location.BuildingName == CurrentBuildingName &&
                                                 !string.IsNullOrWhiteSpace(x.Location.TypicalAreaName))
                                     .Select(x => x.Location.TypicalAreaName).Distinct().ToList();

            CurrentTypicalAreaName = null;
            TypicalAreaNames.Clear();

            typicalAreas = typicalAreas.OrderBy(x => x.LastNum()).ToList();

            if (typicalAreas.Any())
            {
                TypicalAreaNames.InsertRange(0, typicalAreas);
                CurrentTypicalAreaName = typicalAreas.First();
            }


        }
        #endregion Методы

        #region Поля
        private string _currentBuildingName;

        private bool _isShowTypicalArea;

        private string _currentTypicalAreaName;

        private WindowState _windowState;

        #endregion Поля
        //---------------------------

        #region Свойства
        public string CurrentBuildingName
        {
            get { return _currentBuildingName; }
            set
            {
                _currentBuildingName = value;
                // The area list and its selection are rebuilt before the change notification, so
                // they already match the new building when the change is announced.
                OnBuildingSelectionChanged();
                OnPropertyChanged();
            }
        }

        public bool IsShowTypicalArea
        {
            get { return _isShowTypicalArea; }
            set { _isShowTypicalArea = value; OnPropertyChanged(); }
        }


        public string CurrentTypicalAreaName
        {
            get { return _currentTypicalAreaName; }
            set { _currentTypicalAreaName = value; OnPropertyChanged(); }
        }

        public ObservableCollectionAdv<string> TypicalAreaNames { get; set; }

        public WindowState WindowState
        {
            get { return _windowState; }
            set { _windowState = value; OnPropertyChanged(); }
        }

        public ObservableCollectionAdv<string> BuildingNames { get; set; }

        #endregion Свойства
    }
}
