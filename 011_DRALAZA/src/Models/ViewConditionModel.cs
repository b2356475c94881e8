/*
 * Holds the display state and user input of the equipment selection view as one shared object:
 * which panels and error markers are shown, the values entered in them, and the equipment and
 * fittings lists. GetInstance creates the single instance on first use. Initialize then binds the
 * main window view model and loads the lists. Reset returns the input area to its empty starting
 * state. The WindowState setter calls back into the view model, so Initialize has to run before
 * the window state is assigned.
 */
using Common.WPF;
using DRALAZA.Misc;
using DRALAZA.Models.DatabaseModels;
using DRALAZA.Models.ProjectModels;
using DRALAZA.ViewModels;
using System.Collections.Generic;
using System.Windows;

namespace DRALAZA.Models
{
    public class ViewConditionModel
    {
        /// <summary>
        /// Created lazily by GetInstance and reused afterwards, so every caller of GetInstance
        /// receives this same object.
        /// </summary>
        private static ViewConditionModel _instance;
        /// <summary>
        /// Set only by Initialize; the WindowState setter dereferences it.
        /// </summary>
        private MainWindowViewModel _vm;

        /// <summary>
        /// Private, so GetInstance is the only way to make an instance. Clearing _instance here has
        /// no lasting effect, because inside GetInstance the assignment to _instance happens after
        /// this constructor returns.
        /// </summary>
        private ViewConditionModel()
        {
            _instance = null;
        }

        public static ViewConditionModel GetInstance()
        {
            return _instance ?? (_instance = new ViewConditionModel());
        }

        /// <summary>
        /// Must run before WindowState is set to Normal or Maximized. It reads the project
        /// fittings, project equipment, equipment list and tree items through DatabaseMethods, then
        /// creates empty CurrentEquipment and LastInsertedList collections. Calling it again
        /// replaces all six, discarding any items added to the two collections.
        /// </summary>
        public void Initialize(MainWindowViewModel vm)
        {
            _vm = vm;
            ProjectFittings = DatabaseMethods.ReadProjectFittings();
            ProjectEquip = DatabaseMethods.ReadProjectEquipment();
            Equipment = DatabaseMethods.ReadDatabaseEquipment();
            TreeViewItems = DatabaseMethods.ReadItemsTree();

            CurrentEquipment = new ObservableCollectionAdv<BaseEquipmentItem>();
            LastInsertedList = new ObservableCollectionAdv<BaseEquipmentItem>();
        }

        /// <summary>
        /// Collapsed removes an element from layout while Hidden keeps its space. So the equipment,
        /// fittings, camera and ceiling-height panels vanish entirely, while the individual fields
        /// and error markers keep their place. Other fields become null, and every bool becomes
        /// false except InsertButtonEnabled. Each option list gets a fresh, empty instance.
        /// </summary>
        public void Reset()
        {
            EquipmentVisibility = Visibility.Collapsed;
            FittingsVisibility = Visibility.Collapsed;
            MountingHeightVisibility = Visibility.Hidden;
            CableHeightVisibility = Visibility.Hidden;
            PositionSignAllVisibility = Visibility.Hidden;
            PositionFirstNumVisibility = Visibility.Hidden;
            PositionTextVisibility = Visibility.Hidden;
            PositionUserNumVisibility = Visibility.Hidden;
            PositionLastNumVisibility = Visibility.Hidden;
            GroupNumbersVisibility = Visibility.Hidden;
            RemoveDesignationsVisibility = Visibility.Hidden;
            PowerValuesVisibility = Visibility.Hidden;
            FittingsUpperTextBlockVisibility = Visibility.Hidden;
            LowerNoteVisibility = Visibility.Hidden;
            UpperNoteVisibility = Visibility.Hidden;
            MountingHeightErrorVisibility = Visibility.Hidden;
            CableHeightErrorVisibility = Visibility.Hidden;
            PositTextErrorVisibility = Visibility.Hidden;
            FittingsComboBoxErrorVisibility = Visibility.Hidden;
            FittingsLowerTextErrorVisibility = Visibility.Hidden;
            CameraTurnErrorVisibility = Visibility.Hidden;
            CameraTiltErrorVisibility = Visibility.Hidden;
            CameraHeelingErrorVisibility = Visibility.Hidden;
            CameraParamsVisibility = Visibility.Collapsed;
            CameraFocusErrorVisibility = Visibility.Hidden;
            CeilingHeightVisibility = Visibility.Collapsed;
            RiserInstallationHeightInfoVisibility = Visibility.Hidden;
            RecognitionCoefficient = null;
            MountingHeight = null;
            CableHeight = null;
            CurrentFittingsComboBoxItem = null;
            PositionFirstNum = null;
            PositionText = null;
            PositionUserNum = null;
            PositionLastNum = null;
            LowerNote = null;
            UpperNote = null;
            CurrentGroupNumber = null;
            CurrentPowerValue = null;
            FittingsUpperTextBlock = null;
            FittingsLowerTextBlock = null;
            FittingsLowerText = null;
            CameraFocus = null;
            CameraResolution = null;
            CameraHeelingTemplate = null;
            CameraTurnTemplate = null;
            CameraTiltTemplate = null;
            CameraFocusTemplate = null;
            Description = null;
            // Search text survives a reset; only a null value is replaced by an empty string.
            SearchRow = SearchRow ?? "";
            FittingsLowerToolTip = null;
            FittingsComboBoxToolTip = null;
            PositTextToolTip = null;
            CableHeightToolTip = null;
            MountingHeightToolTip = null;
            CurrentCeilingHeightValue = null;
            CameraTurnRange = null;
            CameraTiltRange = null;
            CameraHeelingRange = null;
            CameraTurnValue = null;
            CameraTiltValue = null;
            CameraHeelingValue = null;
            GroupNumbersEnabled = false;
            // InsertButtonEnabled is the only flag Reset turns on.
            InsertButtonEnabled = true;
            PassportEnabled = false;
            PositionUserNumEnabled = false;
            CameraTurnEnabled = false;
            CameraTiltEnabled = false;
            CameraHeelingEnabled = false;
            CameraFocusEnabled = false;
            FittingsComboBoxEditable = false;
            ConsiderFloorsAndSections = false;
            RemoveDesignations = false;
            AddToFavoriteEnabled = false;
            RemoveFromFavoriteEnabled = false;
            // New list objects are created rather than cleared, so anything still holding the old
            // lists keeps their old contents.
            RecognitionCoefficients = new List<string>();
            PowerValues = new List<string>();
            CameraResolutions = new List<string>();
            GroupNumbers = new ObservableCollectionAdv<string>();
            FittingsComboBox = new ObservableCollectionAdv<string>();
            CeilingHeightValues = new ObservableCollectionAdv<string>();
        }

        private WindowState _windowState;

        /// <summary>
        /// Every assignment of Normal or Maximized, even one that repeats the current state, calls
        /// RefillLibraries on the view model; Minimized only stores the state. _vm must already be
        /// set by Initialize.
        /// </summary>
        public WindowState WindowState
        {
            get
            {
                return _windowState;
            }
            set
            {
                _windowState = value;
                if (value == WindowState.Normal || value == WindowState.Maximized)
                {
                    _vm.RefillLibraries();
                }
            }
        }

        /// <summary>
        /// The currently picked item; Reset leaves it unchanged.
        /// </summary>
        public BaseEquipmentItem CurrentEquipItem { get; set; }
        public Visibility MountingHeightVisibility { get; set; }
        public Visibility CableHeightVisibility { get; set; }
        public Visibility PositionSignAllVisibility { get; set; }
        public Visibility PositionFirstNumVisibility { get; set; }
        public Visibility PositionTextVisibility { get; set; }
        public Visibility PositionUserNumVisibility { get; set; }
        public Visibility PositionLastNumVisibility { get; set; }
        public Visibility GroupNumbersVisibility { get; set; }
        public Visibility RemoveDesignationsVisibility { get; set; }
        public Visibility RiserInstallationHeightInfoVisibility { get; set; }
        /// <summary>
        /// Text of the mounting and cable height inputs, stored as strings and cleared to null by
        /// Reset.
        /// </summary>
        public string MountingHeight { get; set; }
        public string CableHeight { get; set; }
        public string CurrentFittingsComboBoxItem { get; set; }
        public string PositionFirstNum { get; set; }
        public string PositionText { get; set; }
        public string PositionUserNum { get; set; }
        public string PositionLastNum { get; set; }

        public bool ConsiderFloorsAndSections { get; set; }

        /// <summary>
        /// Replaced by a new, empty collection on every Reset.
        /// </summary>
        public ObservableCollectionAdv<string> GroupNumbers { get; set; }

        public bool RemoveDesignations { get; set; }

        public string SearchRow { get; set; }
        public string Description { get; set; }

        public Visibility EquipmentVisibility { get; set; }
        public Visibility FittingsVisibility { get; set; }
        /// <summary>
        /// Both favourite actions start disabled after Reset.
        /// </summary>
        public bool AddToFavoriteEnabled { get; set; }
        public bool RemoveFromFavoriteEnabled { get; set; }

        public string LowerNote { get; set; }
        public string UpperNote { get; set; }

        public ObservableCollectionAdv<string> FittingsComboBox { get; set; }
        public bool PassportEnabled { get; set; }

        /// <summary>
        /// On Reset, PowerValues, CameraResolutions and RecognitionCoefficients get new plain
        /// lists, while GroupNumbers, FittingsComboBox and CeilingHeightValues get new
        /// ObservableCollectionAdv instances.
        /// </summary>
        public Visibility PowerValuesVisibility { get; set; }
        public List<string> PowerValues { get; set; }
        public bool GroupNumbersEnabled { get; set; }
        public string CurrentGroupNumber { get; set; }
        public string CurrentPowerValue { get; set; }

        public string FittingsUpperTextBlock { get; set; }
        public string FittingsLowerTextBlock { get; set; }

        public Visibility FittingsUpperTextBlockVisibility { get; set; }
        public Visibility LowerNoteVisibility { get; set; }
        public Visibility UpperNoteVisibility { get; set; }
        public bool PositionUserNumEnabled { get; set; }
        public string FittingsLowerText { get; set; }
        public bool FittingsComboBoxEditable { get; set; }

        /// <summary>
        /// After Reset the error markers are Hidden, which keeps their layout space reserved.
        /// </summary>
        public Visibility MountingHeightErrorVisibility { get; set; }
        public Visibility CableHeightErrorVisibility { get; set; }
        public Visibility PositTextErrorVisibility { get; set; }
        public Visibility FittingsComboBoxErrorVisibility { get; set; }
        public Visibility FittingsLowerTextErrorVisibility { get; set; }

        public string FittingsLowerToolTip { get; set; }
        public string FittingsComboBoxToolTip { get; set; }
        public string PositTextToolTip { get; set; }
        public string CableHeightToolTip { get; set; }
        public string MountingHeightToolTip { get; set; }
        public bool InsertButtonEnabled { get; set; }

        public Visibility CeilingHeightVisibility { get; set; }
        /// <summary>
        /// Options for the ceiling-height choice, paired with CurrentCeilingHeightValue. Reset
        /// collapses the panel, empties the options and clears the selection.
        /// </summary>
        public ObservableCollectionAdv<string> CeilingHeightValues { get; set; }
        public string CurrentCeilingHeightValue { get; set; }

        /// <summary>
        /// Created empty by Initialize and not cleared by Reset.
        /// </summary>
        public ObservableCollectionAdv<BaseEquipmentItem> CurrentEquipment { get; set; }

        /// <summary>
        /// The camera ranges, values and templates are text and are cleared by Reset. The camera
        /// tool tips further down are not.
        /// </summary>
        public string CameraTurnRange { get; set; }
        public string CameraTiltRange { get; set; }
        public string CameraHeelingRange { get; set; }
        public string CameraTurnValue { get; set; }
        public string CameraTiltValue { get; set; }
        public string CameraHeelingValue { get; set; }
        public Visibility CameraTurnErrorVisibility { get; set; }
        public Visibility CameraTiltErrorVisibility { get; set; }
        public Visibility CameraHeelingErrorVisibility { get; set; }
        public Visibility CameraParamsVisibility { get; set; }
        public bool CameraTurnEnabled { get; set; }
        public bool CameraTiltEnabled { get; set; }
        public bool CameraHeelingEnabled { get; set; }
        public string CameraFocus { get; set; }
        public bool CameraFocusEnabled { get; set; }
        public List<string> CameraResolutions { get; set; }
        public string CameraResolution { get; set; }
        public List<string> RecognitionCoefficients { get; set; }
        public string RecognitionCoefficient { get; set; }
        public Visibility CameraFocusErrorVisibility { get; set; }
        public string CameraHeelingTemplate { get; set; }
        public string CameraTurnTemplate { get; set; }
        public string CameraTiltTemplate { get; set; }
        public string CameraFocusTemplate { get; set; }
        public string CameraTurnToolTip { get; set; }
        public string CameraTiltToolTip { get; set; }
        public string CameraHeelingToolTip { get; set; }
        public string CameraFocusToolTip { get; set; }

        /// <summary>
        /// Never assigned in this class, Reset included.
        /// </summary>
        public string CameraVerticalAngle { get; set; }
        public string CameraHorizontalAngle { get; set; }
        public string CameraDistanceToFarEdge { get; set; }

        /// <summary>
        /// Filled by Initialize; Reset does not touch these lists.
        /// </summary>
        public List<FittingProjectItem> ProjectFittings { get; set; }
        public List<EquipmentProjectItem> ProjectEquip { get; set; }
        public ObservableCollectionAdv<EquipTreeXmlItem> TreeViewItems { get; set; }
        public ObservableCollectionAdv<BaseEquipmentItem> LastInsertedList { get; set; }
        public ObservableCollectionAdv<BaseEquipmentItem> Equipment { get; set; }
    }
}
