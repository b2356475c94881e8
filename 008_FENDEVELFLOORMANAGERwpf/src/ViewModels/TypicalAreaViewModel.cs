/*
 * Drives a window for choosing a building, one of its typical areas, a set of that area's floors
 * and the cupboards/nodes to include, then encodes the choice into Result for the caller.
 * Initialize reads floors and teleports from the active drawing once, and every list after that is
 * derived from the cached _floors and _typicalTeleps. Selection changes cascade: the building
 * fills the typical areas, the typical area fills the floors, and the floors fill the cupboard
 * ids. Each step selects the first entry and checks everything. OnCreateTable validates the checks
 * and builds Result, which stays "exit" if the window is closed any other way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Common.WPF;
using ModulesLibrary;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.utils;
using MessageBox = System.Windows.Forms.MessageBox;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ModulesLibrary.Names;

namespace FENDEVEL_FLOOR_MANAGER.wpf.ViewModels
{
    public class TypicalAreaViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only when Initialize finds no usable floors, so the caller can tell an empty drawing
        /// from a user cancel.
        /// </summary>
        public bool NoTypAreas = false;
        /// <summary>
        /// Floors whose building has at least one teleport; filled once by Initialize and never
        /// cleared.
        /// </summary>
        private readonly List<Floor> _floors = new List<Floor>();

        private string _currentBuildingName;
        private string _currentTypicalAreaName;
        private Visibility _unitCupboardNamesErrorVisibility;
        private string _unitCupboardNamesErrorText;
        private Visibility _floorNumbersErrorVisibility;
        private string _floorNumbersErrorText;
        /// <summary>
        /// Every teleport read from the drawing; both the cupboard list and the handles in Result
        /// come from it.
        /// </summary>
        private List<Teleport> _typicalTeleps = new List<Teleport>();

        /// <summary>
        /// exit || Здание_1||1#2#3##4#5#6
        /// </summary>
        public string Result { get; set; } = "exit";

        public TypicalAreaViewModel()
        {
            CloseWindowCommand = new RelayCommand<Window>(OnCloseWindow);
            MinimizeWindowCommand = new RelayCommand<Window>(OnMinimizeWindow);
            CreateTableCommand = new RelayCommand<Window>(OnCreateTable);
            SelectedAllCheckedCommand = new RelayCommand(OnSelectedAllChecked);
            SelectedAllUncheckedCommand = new RelayCommand(OnSelectedAllUnchecked);
            BuildingNamesSelectionChangedCommand = new RelayCommand(OnBuildingNamesSelectionChanged);
            TypicalAreaNamesSelectionChangedCommand = new RelayCommand(OnTypicalAreaNamesSelectionChanged);
            FloorNumbersSelectionChangedCommand = new RelayCommand(OnFloorNumbersSelectionChanged);

            BuildingNames = new ObservableCollectionAdv<string>();
            TypicalAreaNames = new ObservableCollectionAdv<string>();
            FloorNumbers = new ObservableCollectionAdv<SelectableItemViewModel>();
            UnitCupboardNames = new ObservableCollectionAdv<SelectableItemViewModel>();

            FloorNumbersErrorVisibility = Visibility.Collapsed;
            UnitCupboardNamesErrorVisibility = Visibility.Collapsed;
            Result = "exit";
        }

        /// <summary>
        /// Must run before the window is used, because the constructor leaves all lists empty.
        /// </summary>
        public void Initialize(Window window)
        {
            string dwgName = Application.DocumentManager.MdiActiveDocument.Name;

            // An empty filter string is passed, so all Floor areas of the drawing are fetched
            // before the building filter below.
            var allFloors = AcDbHelper.GetDwgAreas(dwgName, ItemTypes.Floor, "").OfType<Floor>().ToList();
            _typicalTeleps = AcDbHelper.GetDwgNoTypicalTeleps(dwgName);
            foreach (var floor in allFloors)
            {
                // A floor is kept only if some teleport shares its building name, so buildings
                // without cupboards never appear.
                if (_typicalTeleps.Any(x => x.Location.BuildingName == floor.Location.BuildingName))
                {
                    _floors.Add(floor);
                }
            }

            // With nothing to choose, the window closes at once and Result keeps its "exit" value.
            if (!_floors.Any())
            {
                MessageBox.Show($"На текущем чертеже не найдено подходящих зданий/секций с наличием шкафов/узлов (нетиповых областей)",
                    "Внимание",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);

                NoTypAreas = true;
                window?.Close();
                return;
            }

            // Ordered by LastNum rather than alphabetically; buildingNames is non-empty here
            // because _floors is, so index 0 exists.
            var buildingNames = _floors.Select(x => x.Location.BuildingName).Distinct().OrderBy(x => x.LastNum()).ToList();
            BuildingNames.InsertRange(0, buildingNames);
            CurrentBuildingName = buildingNames[0];

            // This fills the typical areas of the default building, selects the first one and then
            // its floors.
            OnBuildingNamesSelectionChanged();
        }

        private void OnCloseWindow(Window window)
        {
            window?.Close();
        }

        private void OnMinimizeWindow(Window window)
        {
            if (window != null) window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Rebuilds the cupboard list from scratch, so the checks set on its earlier entries are
        /// lost.
        /// </summary>
        private void OnFloorNumbersSelectionChanged()
        {
            UnitCupboardNames.Clear();

            // When no floor is checked, the cupboard list stays empty and OnCreateTable will
            // report it.
            if (FloorNumbers.Any(x => x.IsChecked))
            {
                // Number was produced by FloorNum.ToString(), so parsing it back gives the
                // original floor number.
                int firstFloorNum = int.Parse(FloorNumbers.First(x => x.IsChecked).Number);
                // Only the first checked floor is consulted; the location is matched with an empty
                // typical-area name, so teleports located on that floor of the building are taken
                // regardless of area.
                var telepIds = _typicalTeleps
                    .Where(x =>
                        x.Location.Equals(new BuildingLocation(CurrentBuildingName, "", firstFloorNum)))
                    .Select(x => x.TelepId)
                    .Distinct()
                    .ToList();

                for (int i = 0; i < telepIds.Count(); i++)
                {
                    UnitCupboardNames.Add(new SelectableItemViewModel
                    {
                        Number = telepIds[i],
                        IsChecked = true,
                    });
                }
            }
        }

        /// <summary>
        /// Both checks run before returning, so the two error messages can show at the same time.
        /// </summary>
        private void OnCreateTable(Window window)
        {
            var valid = true;
            FloorNumbersErrorVisibility = Visibility.Collapsed;
            UnitCupboardNamesErrorVisibility = Visibility.Collapsed;

            if (!FloorNumbers.Any(x => x.IsChecked))
            {
                FloorNumbersErrorVisibility = Visibility.Visible;
                FloorNumbersErrorText = "Не выбран ни один этаж.";
                valid = false;
            }

            if (!UnitCupboardNames.Any(x => x.IsChecked))
            {
                UnitCupboardNamesErrorVisibility = Visibility.Visible;
                UnitCupboardNamesErrorText = "Не выбран ни один шкаф/узел.";
                valid = false;
            }

            if (valid)
            {
                var result = "";
                // Each selected cupboard id gives one group in Result, in list order.
                var telepIds = UnitCupboardNames.Where(x => x.IsChecked).Select(x => x.Number);

                foreach (var telepId in telepIds)
                {
                    var floorNums = FloorNumbers.Where(x => x.IsChecked).Select(x => x.Number).ToList();
                    // The id is only used to find its CopyGroupId; the same group is then gathered
                    // from every checked floor.
                    var copyGroupId = _typicalTeleps.Where(x => x.TelepId.IsCaseIgnoreEqual(telepId)).Select(x => x.CopyGroupId).FirstOrDefault();

                    // Floor numbers are compared as strings, matching how they are stored in
                    // FloorNumbers. Ordering by floor makes the handles read from lowest to
                    // highest floor.
                    var teleps = _typicalTeleps.Where(x => floorNums.Contains(x.Location.FloorNum.ToString()))
                        .Where(x => x.CopyGroupId == copyGroupId)
                        .OrderBy(x => x.Location.FloorNum)
                        .Select(x => x.Handle.Split('#').First());

                    // Example: cupboards A (handles a1, a2) and B (b1, b2) build "a1#a2##b1#b2##",
                    // and the TrimEnd below turns it into "a1#a2##b1#b2".
                    result += string.Join("#", teleps.ToArray()) + "##";
                }

                // Result is only set, and the window only closed, when validation passed;
                // otherwise the window stays open showing the errors.
                Result = CurrentBuildingName + "||" + result.TrimEnd('#');
                window?.Close();
            }
        }

        /// <summary>
        /// Only the floor flags change here; the cupboard list is not rebuilt.
        /// </summary>
        private void OnSelectedAllChecked()
        {
            foreach (var number in FloorNumbers)
            {
                number.IsChecked = true;
            }
            // The notification is raised for the collection property as well as for each item's
            // own IsChecked change.
            OnPropertyChanged(() => FloorNumbers);
        }

        private void OnSelectedAllUnchecked()
        {
            foreach (var number in FloorNumbers)
            {
                number.IsChecked = false;
            }
            OnPropertyChanged(() => FloorNumbers);
        }

        /// <summary>
        /// Also reached through Initialize for the first building, so the whole cascade down to
        /// cupboards runs from here.
        /// </summary>
        private void OnBuildingNamesSelectionChanged()
        {
            var typicalAreaNames = _floors
                .Where(x => x.Location.BuildingName == CurrentBuildingName)
                .Where(x => !string.IsNullOrEmpty(x.Location.TypicalAreaName))
                .Select(x => x.Location.TypicalAreaName)
                .Distinct()
                .ToList();

            // Areas are ordered by LastNum for the same numeric ordering as the building names.
            typicalAreaNames = typicalAreaNames.OrderBy(x => x.LastNum()).ToList();

            // Cleared first so a building without typical areas leaves no area selected.
            CurrentTypicalAreaName = null;
            TypicalAreaNames.Clear();
            if (typicalAreaNames.Any())
            {
                TypicalAreaNames.InsertRange(0, typicalAreaNames);
                CurrentTypicalAreaName = typicalAreaNames.First();
            }

            OnTypicalAreaNamesSelectionChanged();
        }

        private void OnTypicalAreaNamesSelectionChanged()
        {
            // When no area is selected, CurrentTypicalAreaName is null and the comparison is
            // against null.
            var floorNumers2 = _floors.Where(x => x.Location.BuildingName == CurrentBuildingName && x.Location.TypicalAreaName == CurrentTypicalAreaName).ToList();

            FloorNumbers.Clear();
            if (floorNumers2.Any())
            {
                // All floors start checked, so the cupboard list built next uses the lowest floor
                // number.
                var list = floorNumers2.Select(x => x.Location.FloorNum).OrderBy(x => x).ToList();
                for (int i = 0; i < list.Count; i++)
                {
                    FloorNumbers.Add(new SelectableItemViewModel
                    {
                        Number = list[i].ToString(),
                        IsChecked = true,
                    });
                }
            }

            OnFloorNumbersSelectionChanged();
        }

        #region Свойства

        /// <summary>
        /// The cupboard/node ids available for the first checked floor; rebuilt by
        /// OnFloorNumbersSelectionChanged.
        /// </summary>
        public ObservableCollectionAdv<SelectableItemViewModel> UnitCupboardNames { get; set; }
        public ObservableCollectionAdv<SelectableItemViewModel> FloorNumbers { get; set; }
        public ObservableCollectionAdv<string> BuildingNames { get; set; }
        public ObservableCollectionAdv<string> TypicalAreaNames { get; set; }

        /// <summary>
        /// The commands run the cascade; setting this property alone does not refresh the dependent
        /// lists.
        /// </summary>
        public string CurrentBuildingName
        {
            get { return _currentBuildingName; }
            set
            {
                _currentBuildingName = value;
                OnPropertyChanged(() => CurrentBuildingName);
            }
        }
        public string CurrentTypicalAreaName
        {
            get { return _currentTypicalAreaName; }
            set
            {
                _currentTypicalAreaName = value;
                OnPropertyChanged(() => CurrentTypicalAreaName);
            }
        }

        public RelayCommand<Window> CloseWindowCommand { get; set; }
        public RelayCommand<Window> MinimizeWindowCommand { get; set; }
        public RelayCommand<Window> CreateTableCommand { get; set; }
        public RelayCommand SelectedAllCheckedCommand { get; set; }
        public RelayCommand SelectedAllUncheckedCommand { get; set; }
        public RelayCommand BuildingNamesSelectionChangedCommand { get; set; }
        public RelayCommand TypicalAreaNamesSelectionChangedCommand { get; set; }
        public RelayCommand FloorNumbersSelectionChangedCommand { get; set; }
        /// <summary>
        /// Collapsed in the constructor and at the start of each OnCreateTable run, and shown when
        /// no cupboard is checked.
        /// </summary>
        public Visibility UnitCupboardNamesErrorVisibility
        {
            get { return _unitCupboardNamesErrorVisibility; }
            set
            {
                _unitCupboardNamesErrorVisibility = value;
                OnPropertyChanged(() => UnitCupboardNamesErrorVisibility);
            }
        }
        public string UnitCupboardNamesErrorText
        {
            get { return _unitCupboardNamesErrorText; }
            set
            {
                _unitCupboardNamesErrorText = value;
                OnPropertyChanged(() => UnitCupboardNamesErrorText);
            }
        }

        /// <summary>
        /// Follows the same reset-then-validate cycle in OnCreateTable as the cupboard error.
        /// </summary>
        public Visibility FloorNumbersErrorVisibility
        {
            get { return _floorNumbersErrorVisibility; }
            set
            {
                _floorNumbersErrorVisibility = value;
                OnPropertyChanged(() => FloorNumbersErrorVisibility);
            }
        }
        public string FloorNumbersErrorText
        {
            get { return _floorNumbersErrorText; }
            set
            {
                _floorNumbersErrorText = value;
                OnPropertyChanged(() => FloorNumbersErrorText);
            }
        }

        #endregion
    }
}
