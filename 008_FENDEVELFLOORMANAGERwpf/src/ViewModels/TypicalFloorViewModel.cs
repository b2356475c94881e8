/*
 * Drives a dialog that either adds a single new floor to a building or copies a base floor of the
 * current drawing to other floor numbers as a typical area. The constructor loads every Floor area
 * from all project drawings into Floors, and every list the dialog shows is filtered from that one
 * collection. Choosing a building runs OnBuildingNamesSelectionChanged, then
 * OnAfterBuildingChanged, then, in copy mode, OnTypicalAreaNamesSelectionChanged. Parameter
 * objects route through ValidateDelegate into Validate, which switches on the parameter name. OnOk
 * checks for errors and, if they pass, SetResult packs every choice into the "##"-separated Result
 * string.
 */
using System;
using System.Windows;
using Common.WPF;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Parameters;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System.Windows.Forms;
using System.Windows.Media;

namespace FENDEVEL_FLOOR_MANAGER.wpf.ViewModels
{
	public class TypicalFloorViewModel: BaseViewModel
	{
		#region Props

		/// <summary>
		/// Set only by OnAddNewBuilding. Once true, AddNewBuildingCommand can no longer execute,
		/// and slot 0 of BuildingNames holds the editable name of the new building.
		/// </summary>
		public bool IsNewBuildingAdded { get; set; }
		/// <summary>
		/// Filled once in Initialize from all project drawings. Every building, area and
		/// floor-number list below is a filter over it, so it is not reloaded when those lists
		/// change.
		/// </summary>
		public List<Floor> Floors { get; set; }
		/// <summary>
		/// Stays "exit" unless OnOk passes validation, in which case SetResult overwrites it.
		/// </summary>
		public string Result { get; set; }
		/// <summary>
		/// Every parameter listed here is wired to Validate in the constructor, and OnOk reports
		/// their ErrorMessage texts. CurrentBuildingName, CurrentTypicalAreaName and
		/// SelectedFloorsError have no case in Validate, so for them Validate only clears old
		/// errors; their checks live in separate methods.
		/// </summary>
		public List<Parameter> ValidationParameters { get; set; }

		private ParameterString _selectedFloorsError;
		public ParameterString SelectedFloorsError
		{
			get => _selectedFloorsError;
			set
			{
				_selectedFloorsError = value;
				OnPropertyChanged("SelectedFloorsError");
			}
		}

		private ParameterString _noaddressNamePrefix;
		public ParameterString NoaddressNamePrefix
		{
			get => _noaddressNamePrefix;
			set
			{
				_noaddressNamePrefix = value;
				OnPropertyChanged("NoaddressNamePrefix");
			}
		}

		private ParameterString _noaddressNameSuffix;
		public ParameterString NoaddressNameSuffix
		{
			get => _noaddressNameSuffix;
			set
			{
				_noaddressNameSuffix = value;
				OnPropertyChanged("NoaddressNameSuffix");
			}
		}

		private ParameterString _linesNamePrefix;
		public ParameterString LinesNamePrefix
		{
			get => _linesNamePrefix;
			set
			{
				_linesNamePrefix = value;
				OnPropertyChanged("LinesNamePrefix");
			}
		}

		private ParameterString _linesNameSuffix;
		public ParameterString LinesNameSuffix
		{
			get => _linesNameSuffix;
			set
			{
				_linesNameSuffix = value;
				OnPropertyChanged("LinesNameSuffix");
			}
		}

		private ParameterString _currentBuildingName;
		public ParameterString CurrentBuildingName
		{
			get => _currentBuildingName;
			set
			{
				_currentBuildingName = value;
				OnPropertyChanged("CurrentBuildingName");
			}
		}

		private ParameterString _currentTypicalAreaName;
		public ParameterString CurrentTypicalAreaName
		{
			get => _currentTypicalAreaName;
			set
			{
				_currentTypicalAreaName = value;
				OnPropertyChanged("CurrentTypicalAreaName");
			}
		}

		private ParameterInt _currentFloorNumber;
		public ParameterInt CurrentFloorNumber
		{
			get => _currentFloorNumber;
			set
			{
				_currentFloorNumber = value;
				OnPropertyChanged("CurrentFloorNumber");
			}
		}

		private ParameterString _floorHeight;
		public ParameterString FloorHeight
		{
			get => _floorHeight;
			set
			{
				_floorHeight = value;
				OnPropertyChanged("FloorHeight");
			}
		}

		private ParameterString _selectionType;
		public ParameterString SelectionType
		{
			get => _selectionType;
			set
			{
				_selectionType = value;
				OnPropertyChanged("SelectionType");
			}
		}

		private ParameterBool _isNoaddressEquipmentEnumerationUserDefined;
		public ParameterBool IsNoaddressEquipmentEnumerationUserDefined
		{
			get => _isNoaddressEquipmentEnumerationUserDefined;
			set
			{
				_isNoaddressEquipmentEnumerationUserDefined = value;
				OnPropertyChanged("IsNoaddressEquipmentEnumerationUserDefined");
			}
		}

		private ParameterBool _isLinesEnumerationUserDefined;
		public ParameterBool IsLinesEnumerationUserDefined
		{
			get => _isLinesEnumerationUserDefined;
			set
			{
				_isLinesEnumerationUserDefined = value;
				OnPropertyChanged("IsLinesEnumerationUserDefined");
			}
		}

		public string LegendText { get; set; }
		public string UndoWarningText { get; set; }

		private Visibility _equipmentEnumberationVisibility;
		public Visibility EquipmentEnumberationVisibility
		{
			get => _equipmentEnumberationVisibility;
			set
			{
				_equipmentEnumberationVisibility = value;
				OnPropertyChanged("EquipmentEnumberationVisibility");
			}
		}

		private Visibility _linesEnumberationVisibility;
		public Visibility LinesEnumberationVisibility
		{
			get => _linesEnumberationVisibility;
			set
			{
				_linesEnumberationVisibility = value;
				OnPropertyChanged("LinesEnumberationVisibility");
			}
		}

		private string _newTypicalAreaName;
		public string NewTypicalAreaName
		{
			get => _newTypicalAreaName;
			set
			{
				_newTypicalAreaName = value;
				OnPropertyChanged("NewTypicalAreaName");
			}
		}

		private string _floorDescr;
		public string FloorDescr
		{
			get => _floorDescr;
			set
			{
				_floorDescr = value;
				OnPropertyChanged("FloorDescr");
			}
		}

		private string _newBuildingName;
		public string NewBuildingName
		{
			get => _newBuildingName;
			set
			{
				_newBuildingName = value;
				OnPropertyChanged("NewBuildingName");
			}
		}

		private bool _typicalAreaNamesEditable;
		public bool TypicalAreaNamesEditable
		{
			get => _typicalAreaNamesEditable;
			set
			{
				_typicalAreaNamesEditable = value;
				OnPropertyChanged("TypicalAreaNamesEditable");
			}
		}

		private bool _buildingNamesEditable;
		public bool BuildingNamesEditable
		{
			get => _buildingNamesEditable;
			set
			{
				_buildingNamesEditable = value;
				OnPropertyChanged("BuildingNamesEditable");
			}
		}

		private bool _copyActionIsEnabled;
		public bool CopyActionIsEnabled
		{
			get => _copyActionIsEnabled;
			set
			{
				_copyActionIsEnabled = value;
				// The brush and the tooltip follow the flag together: white with no tooltip when
				// copying is possible, and gray with an explanation when it is not.
				FgColorCopyAction = _copyActionIsEnabled ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Gray);
				CopyActionToolTipText = _copyActionIsEnabled ? null : "Для создания типовых этажей необходимо сначала создать исходный этаж, " +
				                                                            "после чего станет доступным его мультиплицирование";
				OnPropertyChanged("CopyActionIsEnabled");
			}
		}

		private SolidColorBrush _fgColorCopyAction;

		public SolidColorBrush FgColorCopyAction
		{
			get => _fgColorCopyAction;
			set
			{
				_fgColorCopyAction = value;
				OnPropertyChanged("FgColorCopyAction");
			}
		}

		private string _copyActionToolTipText;
		public string CopyActionToolTipText
		{
			get => _copyActionToolTipText;
			set
			{
				_copyActionToolTipText = value; 
				OnPropertyChanged("CopyActionToolTipText");
			}
		}

		private ParameterBool _isCopyFloorActionChecked;

		public ParameterBool IsCopyFloorActionChecked
		{
			get => _isCopyFloorActionChecked;
			set
			{
				_isCopyFloorActionChecked = value; 
				OnPropertyChanged("IsCopyFloorActionChecked");
			}
		}

		private bool _borderSelectionTypeIsChecked;
		public bool BorderSelectionTypeIsChecked
		{
			get => _borderSelectionTypeIsChecked;
			set
			{
				_borderSelectionTypeIsChecked = value;
				OnPropertyChanged("BorderSelectionTypeIsChecked");
			}
		}

		private bool _createTypicFloorTooltipIsVisible;
		public bool CreateTypicFloorTooltipIsVisible
		{
			get => _createTypicFloorTooltipIsVisible;
			set
			{
				_createTypicFloorTooltipIsVisible = value;
				OnPropertyChanged("CreateTypicFloorTooltipIsVisible");
			}
		}

		private bool _isSelectAll;
		public bool IsSelectAll
		{
			get => _isSelectAll;
			set
			{
				// Does not raise PropertyChanged. It only pushes the new value onto every item of
				// TypicalFloorsNumbers.
				_isSelectAll = value; 
				OnSelectionFloorsChanged();
			}
		}

		private int _windowWidth;

		public int WindowWidth
		{
			get => _windowWidth;
			set
			{
				_windowWidth = value;
				OnPropertyChanged("WindowWidth");
			}
		}

		private int _windowHeight;

		public int WindowHeight
		{
			get => _windowHeight;
			set
			{
				_windowHeight = value;
				OnPropertyChanged("WindowHeight");
			}
		}
		#endregion

		#region Templates

		public ObservableCollectionAdv<string> TypicalAreaNames { get; set; }
		public ObservableCollectionAdv<string> BuildingNames { get; set; }
		public ObservableCollectionAdv<int> FloorNumbers { get; set; }
		public ObservableCollectionAdv<SelectableItemViewModel> TypicalFloorsNumbers { get; set; }

		public RelayCommand AddNewBuildingCommand { get; set; }
		public RelayCommand<Window> CloseWindowCommand { get; set; }
		public RelayCommand<Window> MinimizeWindowCommand { get; set; }
		public RelayCommand<Window> OkCommand { get; set; }
		public RelayCommand ValidateTypicalAreaNameCommand { get; set; }
		public RelayCommand TypicalAreaNamesSelectionChangedCommand { get; set; }
		public RelayCommand ValidateBuildingNameCommand { get; set; }
		public RelayCommand BuildingNamesSelectionChangedCommand { get; set; }
		public RelayCommand FloorNumberCheckedChangedCommand { get; set; }

		/// <summary>
		/// Static, so it is shared by all instances. Initialize selects this building again if it
		/// still appears among the loaded building names.
		/// </summary>
		public static string PrevBuildingName { get; set; }
		/// <summary>
		/// Identifies the open drawing. Copy sources and typical-area lists are limited to floors
		/// whose DwgId matches it, while duplicate-name checks look across the whole project.
		/// </summary>
		public string CurDwgId { get; private set; }
		#endregion

		/// <summary>
		/// Floor numbers run from -3 to 70 inclusive, so there are 74 candidates in the lists built
		/// from this range.
		/// </summary>
		public const int MinFloorNum = -3;
		public const int MaxFloorNum = 70;

		public TypicalFloorViewModel()
		{
			CloseWindowCommand = new RelayCommand<Window>(OnCloseWindow);
			MinimizeWindowCommand = new RelayCommand<Window>(OnMinimizeWindow);
			OkCommand = new RelayCommand<Window>(OnOk);
			ValidateBuildingNameCommand = new RelayCommand(OnValidateBuildingName);
			BuildingNamesSelectionChangedCommand = new RelayCommand(OnBuildingNamesSelectionChanged);
			ValidateTypicalAreaNameCommand = new RelayCommand(OnValidateTypicalAreaName);
			TypicalAreaNamesSelectionChangedCommand = new RelayCommand(OnTypicalAreaNamesSelectionChanged);
			FloorNumberCheckedChangedCommand = new RelayCommand(() => OnValidateChosenFloors());
			// The second delegate is the can-execute check, so only one new building can be added
			// per dialog.
			AddNewBuildingCommand = new RelayCommand(OnAddNewBuilding, () => !IsNewBuildingAdded);
			TypicalFloorsNumbers = new ObservableCollectionAdv<SelectableItemViewModel>();
			TypicalAreaNames = new ObservableCollectionAdv<string>();
			FloorNumbers = new ObservableCollectionAdv<int>();
			Floors = new List<Floor>();
			BuildingNames = new ObservableCollectionAdv<string>();
			// Runs OnSelectionFloorsChanged over the still-empty TypicalFloorsNumbers, so it only
			// sets the field.
			IsSelectAll = false;
			BorderSelectionTypeIsChecked = true;
			// All parameters must exist before ValidationParameters is built and before Initialize
			// runs, because Initialize and the selection handlers read and assign their Value
			// properties.
			IsNoaddressEquipmentEnumerationUserDefined = new ParameterBool("IsNoaddressEquipmentEnumerationUserDefined", true);
			NoaddressNamePrefix = new ParameterString("NoaddressNamePrefix", string.Empty);
			NoaddressNameSuffix = new ParameterString("NoaddressNameSuffix", string.Empty);
			IsLinesEnumerationUserDefined = new ParameterBool("IsLinesEnumerationUserDefined", true);
			LinesNamePrefix = new ParameterString("LinesNamePrefix", string.Empty);
			LinesNameSuffix = new ParameterString("LinesNameSuffix", string.Empty);
			CurrentTypicalAreaName = new ParameterString("CurrentTypicalAreaName", string.Empty);
			CurrentFloorNumber = new ParameterInt("CurrentFloorNumber", 0);
			FloorHeight = new ParameterString("FloorHeight", string.Empty);
			SelectionType = new ParameterString("SelectionType", string.Empty);
			CurrentBuildingName = new ParameterString("CurrentBuildingName", string.Empty);
			IsCopyFloorActionChecked = new ParameterBool("IsCopyFloorActionChecked", false);
			SelectedFloorsError = new ParameterString("SelectedFloorsError", string.Empty);
			CreateTypicFloorTooltipIsVisible = false;

			// Read once per dialog. Later comparisons against x.DwgId use this value.
			CurDwgId = DwgHelper.GetDwgId(string.Empty);

			LegendText = "BIAS — текстовая часть поз. обозн. (зависит от устройства), \n" +
			             "S — номер этажа (меняется автоматически),  \n" +
			             "N — порядковый номер устройства на этаже,  \n\n" +
			             "ЛС — линия связи,  \n" +
			             "PW — текстовая часть маркировки ЛС (зависит от линии)  \n" +
			             "M — порядковый номер ЛС на этаже";

			UndoWarningText = "После мультиплицирования этажей история команды \"Отменить\" (Ctrl+Z) будет очищена, " +
			                  "т.е. не будет возможности отменить мультиплицирование и то, что было до него, " +
			                  "при этом операции, совершенные после мультиплицирования, будет возможно отменить. " +
			                  "Для отмены результатов мультиплицирования можно воспользоваться стандартным удалением AutoCAD.";

			ValidationParameters = new List<Parameter>
			{
				NoaddressNamePrefix,
				NoaddressNameSuffix,
				LinesNamePrefix,
				LinesNameSuffix,
				IsLinesEnumerationUserDefined,
				FloorHeight,
				IsNoaddressEquipmentEnumerationUserDefined,
				CurrentFloorNumber,
				IsCopyFloorActionChecked,
				CurrentBuildingName,
				CurrentTypicalAreaName,
				SelectedFloorsError
			};

			// Subscribing before Initialize lets Validate handle the parameters that Initialize
			// and the selection handlers change.
			foreach (var parameter in ValidationParameters)
			{
				parameter.ValidateDelegate += Validate;
			}
			Initialize();
		}

		private void Initialize()
		{
			// Keeps the default "exit" answer when the window closes without a successful OK.
			Result = "exit";
			var projDwgs = DwgHelper.GetProjectDwgsInfo();
			Floors.Clear();
			foreach (var dwg in projDwgs)
			{
				// OfType keeps only Floor instances from each drawing's area list.
				Floors.AddRange(AcDbHelper.GetDwgAreas(dwg.Path, ItemTypes.Floor).OfType<Floor>());
			}

			// Sorted and then made distinct, so BuildingNames starts in alphabetical order. If
			// Floors is empty, this list is empty too.
			var buildingNames = Floors.Select(x => x.Location.BuildingName).OrderBy(x => x).Distinct().ToList();

			if (Floors.Any())
			{
				BuildingNames.InsertRange(0, buildingNames);

				// Reselects the previous building if it still exists. Otherwise the alphabetically
				// first one is used; for example, "A" is chosen from "A" and "B".
				CurrentBuildingName.Value = NewBuildingName =
					(!string.IsNullOrEmpty(PrevBuildingName) && BuildingNames.Contains(PrevBuildingName))
						? PrevBuildingName
						: BuildingNames[0];

				OnBuildingNamesSelectionChanged();
			}
			else
			{
				// With no floors anywhere in the project, the dialog starts on a generated new
				// building, which also disables copy mode.
				OnAddNewBuilding();
			}
			// The dialog always opens in single-floor mode.
			IsCopyFloorActionChecked.Value = false;
		}

		private void OnAddNewBuilding()
		{
			var buildingNames = Floors.Select(x => x.Location.BuildingName).OrderBy(x => x).Distinct().ToList();
			// Utils.GetFirstFreeName is given the existing building names, a limit of 1000 and the
			// base text, and returns the name placed in slot 0.
			var newBuildingName = Utils.GetFirstFreeName(1000, buildingNames, "Новое здание");

			// Index 0 is the slot the other methods treat as the new building;
			// OnValidateBuildingName overwrites it as the user types.
			BuildingNames.Insert(0, newBuildingName);
			CurrentBuildingName.Value = NewBuildingName = newBuildingName;
			IsNewBuildingAdded = true;
			OnBuildingNamesSelectionChanged();
		}

		private void OnCloseWindow(Window window)
		{
			window?.Close();
		}

		private void OnMinimizeWindow(Window window)
		{
			if (window != null)
				window.WindowState = WindowState.Minimized;
		}

		private void OnOk(Window window)
		{
			// Copy mode needs at least one checked target floor and no error on any listed
			// parameter. Single-floor mode checks only the building name and the height, so stale
			// mask or area errors do not block it.
			if (((IsCopyFloorActionChecked.Value && OnValidateChosenFloors() && ValidationParameters.All(x => !x.HasErrors))) ||
			    ((!IsCopyFloorActionChecked.Value && !CurrentBuildingName.HasErrors && !FloorHeight.HasErrors)))
			{
				SetResult();
				window?.Close();
			}
			else if (ValidationParameters.Any(x => !string.IsNullOrEmpty(x.ErrorMessage)))
			{
				System.Windows.Forms.MessageBox.Show("Найдены ошибки: \n" +
				                string.Join("\n", ValidationParameters.Where(x => !string.IsNullOrEmpty(x.ErrorMessage)).Select(x => x.ErrorMessage)),
					"Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void SetResult()
		{
			var sep = "##";
			// Checked numbers are joined with single '#'. For example, checked 2, 3 and 5 give
			// "2#3#5#", and the trim turns that into "2#3#5". With nothing checked the field is
			// empty.
			var floorsString = TypicalFloorsNumbers.Where(t => t.IsChecked).Aggregate(string.Empty, (current, t) => current + t.Number + "#").Trim('#');

			// 0 when border selection is checked, which is the constructor default; otherwise 1.
			var selectionTypeParam = BorderSelectionTypeIsChecked ? 0 : 1;

			var floor = Floors.FirstOrDefault(x => x.Location.BuildingName == CurrentBuildingName.Value && x.Location.FloorNum == CurrentFloorNumber.Value);
			// "1" when a floor with this building and number exists and has an empty typical area
			// name; otherwise "2". In single-floor mode the chosen number comes from the free
			// list, so no match is found and the value is "2".
			var linkedEl = floor != null && floor.Location.TypicalAreaName == string.Empty ? "1" : "2";

				// Always 11 fields joined by "##". Outside copy mode, the three extra separators
				// stand in for the four empty mask fields, so positions stay fixed. For example,
				// building "B1", floor 2, height "3,3", border selection and no floors give
				// "B1####2##3.3############0##2". The mask fields have their spaces removed, and
				// the height has its comma turned into a dot.
				Result =
					NewBuildingName.Trim() + sep +
					(IsCopyFloorActionChecked.Value ? NewTypicalAreaName.Trim() : string.Empty) + sep +
					CurrentFloorNumber.Value + sep +
					FloorHeight.Value.Trim().Replace(',', '.') + sep +
					floorsString + sep +
					(!IsCopyFloorActionChecked.Value ? sep + sep + sep :
					            (IsNoaddressEquipmentEnumerationUserDefined.Value ? NoaddressNamePrefix.Value.Replace(" ", "") : string.Empty) + sep +
					            (IsNoaddressEquipmentEnumerationUserDefined.Value ? NoaddressNameSuffix.Value.Replace(" ", "") : string.Empty) + sep +
					            (IsLinesEnumerationUserDefined.Value ? LinesNamePrefix.Value.Replace(" ", "") : string.Empty) + sep +
					            (IsLinesEnumerationUserDefined.Value ? LinesNameSuffix.Value.Replace(" ", "") : string.Empty)) + sep +
					 selectionTypeParam + sep +
					 linkedEl;
		}

		/// <summary>
		/// Clears the sender's old errors first, then applies the rule for its name. Errors are set
		/// through SetErrInfo and read in OnOk via HasErrors and ErrorMessage.
		/// </summary>
		private void Validate(object sender, EventArgs e)
		{
			Parameter parameter = (Parameter)sender;
			parameter.ResetValidation();

			switch (parameter.Name)
			{
				case "IsLinesEnumerationUserDefined":
					// Hidden keeps the layout space of the line-mask inputs while they are off.
					LinesEnumberationVisibility = IsLinesEnumerationUserDefined.Value ? Visibility.Visible : Visibility.Hidden;
					break;
				case "NoaddressNamePrefix":
				case "NoaddressNameSuffix":
					// The mask is checked only while user-defined enumeration is on, and errors
					// for either half are attached to the suffix parameter, whose old errors are
					// cleared here. Spaces are removed first, matching what SetResult emits.
					if (IsNoaddressEquipmentEnumerationUserDefined.Value)
					{
						NoaddressNameSuffix.ResetValidation();
						// Here prefixIsEmpty ends up false only when both halves are empty. That
						// skips the S count, so only the "both empty" error is reported.
						var prefixIsEmpty = true;
						var noaddressNamePrefix = NoaddressNamePrefix.Value.Replace(" ", "");
						var noaddressNameSuffix = NoaddressNameSuffix.Value.Replace(" ", "");

						if (noaddressNamePrefix == string.Empty && noaddressNameSuffix == string.Empty)
						{
							NoaddressNameSuffix.SetErrInfo($"Оба окна маски позиционного обозначения неадресных устройств не могут быть пустыми", Status.Error);
							prefixIsEmpty = false;
						}

						if (prefixIsEmpty)
						{
							// Counts 's' or 'S' across both halves, and exactly one is required.
							// For example, "1.1" with "S" gives 1, which passes; "S.1" with "S"
							// gives 2, which fails; "1.1" with "2" gives 0, which fails.
							var countPrefix = noaddressNamePrefix.ToLower().Count(f => f == 's');
							var countSuffix = noaddressNameSuffix.ToLower().Count(f => f == 's');

							if (countPrefix + countSuffix < 1)
							{
								NoaddressNameSuffix.SetErrInfo($"В маске позиционного обозначения не указан символ \"S\", который будет заменен на номер этажа при мултиплицировании этажей", Status.Error);
							}
							if (countPrefix + countSuffix > 1)
							{
								NoaddressNameSuffix.SetErrInfo($"В маске позиционного обозначения символ \"S\" встречается более одного раза", Status.Error);
							}
						}
					}
					break;
				case "LinesNamePrefix":
				case "LinesNameSuffix":
					// Applies the same rules as the device mask to the line-marking mask, with
					// errors attached to LinesNameSuffix.
					if (IsLinesEnumerationUserDefined.Value)
					{
						LinesNameSuffix.ResetValidation();
						var prefixIsEmpty = true;
						var lineNamePrefix = LinesNamePrefix.Value.Replace(" ", "");
						var lineNameSuffix = LinesNameSuffix.Value.Replace(" ", "");

						if (lineNamePrefix == string.Empty && lineNameSuffix == string.Empty)
						{
							LinesNameSuffix.SetErrInfo($"Оба окна маски маркировки ЛС не могут быть пустыми", Status.Error);
							prefixIsEmpty = false;
						}

						if (prefixIsEmpty)
						{
							var countPrefix = lineNamePrefix.ToLower().Count(f => f == 's');
							var countSuffix = lineNameSuffix.ToLower().Count(f => f == 's');

							if (countPrefix + countSuffix < 1)
							{
								LinesNameSuffix.SetErrInfo($"В маске маркировки ЛС не указан символ \"S\", который будет заменен на номер этажа при мултиплицировании этажей", Status.Error);
							}
							if (countPrefix + countSuffix > 1)
							{
								LinesNameSuffix.SetErrInfo($"В маске маркировки ЛС символ \"S\" встречается более одного раза", Status.Error);
							}
						}
					}
					break;
				case "FloorHeight":
					// Here isFloorHeightEmpty is false only for an empty field, which skips
					// parsing. After trimming, a comma becomes a dot so that both decimal marks
					// parse.
					var isFloorHeightEmpty = true;
					var floorHeight = FloorHeight.Value.Trim().Replace(',', '.');
					if (floorHeight == string.Empty)
					{
						parameter.SetErrInfo($"Поле \"Высота этажа\" не может быть пустым", Status.Error);
						isFloorHeightEmpty = false;
					}

					if (isFloorHeightEmpty)
					{
						// Parsing uses the invariant culture, so "3,3" becomes "3.3" and then 3.3,
						// which is within range. "2" fails the range check, and so does the "0"
						// that OnAfterBuildingChanged writes. Text that does not parse gets the
						// input error instead.
						if (double.TryParse(floorHeight, NumberStyles.Any, CultureInfo.InvariantCulture,
							out var doubleHeight))
						{
							if (doubleHeight < 2.5 || doubleHeight > 1000)
							{
								parameter.SetErrInfo($"Неверно задана \"Высота этажа\". \n Диапазон допустимых значений от 2.5 до 1000 м", Status.Error);
								return;
							}
						}
						else
						{
							parameter.SetErrInfo($"Ошибка ввода в поле \"Высота этажа\"", Status.Error);
							return;
						}
					}
					break;
				case "IsNoaddressEquipmentEnumerationUserDefined":
					EquipmentEnumberationVisibility = IsNoaddressEquipmentEnumerationUserDefined.Value ? Visibility.Visible : Visibility.Hidden;
					break;
				// Switching modes resizes the window and rebuilds the floor lists.
				case "IsCopyFloorActionChecked":
					OnFloorActionChecked();
					break;
				// A new base or target floor number rebuilds the list of target floors and may
				// relock the height.
				case "CurrentFloorNumber":
					OnFloorNumberSelectionChanged();
					break;
			}
		}

		private void OnValidateBuildingName()
		{
			// Only works from NewBuildingName, the edited text. If no building was added and the
			// text is not in the list, the list is left alone.
			CurrentBuildingName.ResetValidation();
			// While a new building is being edited, a typed name that matches no listed name,
			// ignoring case, replaces slot 0, so the list and the selection follow the text.
			if (IsNewBuildingAdded && NewBuildingName != null &&
			    BuildingNames.All(x => x.ToLower() != NewBuildingName.ToLower()))
			{
				BuildingNames[0] = NewBuildingName;
				CurrentBuildingName.Value = NewBuildingName;
			}
			var buildingName = NewBuildingName?.Trim() ?? string.Empty;
			if (buildingName == string.Empty)
			{
				CurrentBuildingName.SetErrInfo($"Поле \"Имя здания/секции\" не может быть пустым", Status.Error);
			}
			// '#' is the field and floor separator in Result, so a name containing it would shift
			// the fields that SetResult emits.
			if (buildingName.Contains("#"))
			{
				CurrentBuildingName.SetErrInfo($"Поле \"Имя здания/секции\" не может содержать символ #", Status.Error);
			}
			// Index 0 is skipped because it is the slot being edited. The check runs only while
			// names are editable and stops at the first case-insensitive match.
			if (BuildingNamesEditable && BuildingNames.Count > 1)
			{
				for (var i = 1; i < BuildingNames.Count; i++)
				{
					var buildingNameTemp = BuildingNames[i];
					if (buildingNameTemp.ToLower() == buildingName.ToLower())
					{
						CurrentBuildingName.SetErrInfo($"Здание/секция с именем \"{buildingName}\" уже существует", Status.Error);
						return;
					}
				}
			}
		}

		private void OnValidateTypicalAreaName()
		{
			CurrentTypicalAreaName.ResetValidation();
			// Unlike the building check, this Contains is case-sensitive, so "Area" and "area" are
			// treated as different entries here.
			if (NewTypicalAreaName != null && !TypicalAreaNames.Contains(NewTypicalAreaName))
			{
				// Slot 0 is the editable new-area entry built in OnAfterBuildingChanged.
				TypicalAreaNames[0] = NewTypicalAreaName;
				CurrentTypicalAreaName.Value = NewTypicalAreaName;
			}
			var typicalAreaName = NewTypicalAreaName?.Trim() ?? string.Empty;
			if (typicalAreaName == string.Empty)
			{
				CurrentTypicalAreaName.SetErrInfo($"Поле \"Имя типовой области\" не может быть пустым", Status.Error);
			}
			if (typicalAreaName.Contains("#"))
			{
				CurrentTypicalAreaName.SetErrInfo($"Поле \"Имя типовой области\" не может содержать символ #", Status.Error);
			}


			// The duplicate check runs only for the new-area slot, or when that slot is the only
			// entry; slot 0 is a new area only when no tooltip says one can't be made. It compares
			// trimmed names, ignoring case, against areas of this building across all project drawings.
			if (!CreateTypicFloorTooltipIsVisible && (CurrentTypicalAreaName.Value == TypicalAreaNames[0] || TypicalAreaNames.Count == 1))
			{
				var typicalAreaNames = Floors
					.Where(x => x.Location.BuildingName == CurrentBuildingName.Value &&
					            !string.IsNullOrWhiteSpace(x.Location.TypicalAreaName))
					.Select(x => x.Location.TypicalAreaName).ToList()
					.Distinct().ToList();
				if (typicalAreaNames.Any(areaName => areaName.Trim().ToLower() == typicalAreaName.Trim().ToLower()))
				{
					CurrentTypicalAreaName.SetErrInfo($"Область с именем \"{typicalAreaName}\" уже существует", Status.Error);
				}
			}
		}

		/// <summary>
		/// In single-floor mode this always returns true. In copy mode it needs at least one
		/// checked target; an empty TypicalFloorsNumbers also counts as nothing checked.
		/// </summary>
		private bool OnValidateChosenFloors()
		{
			SelectedFloorsError.ResetValidation();
			var hasValidChosenFloors = true;

			if (IsCopyFloorActionChecked.Value)
			{
				if (TypicalFloorsNumbers.All(x => !x.IsChecked))
				{
					SelectedFloorsError.SetErrInfo($"Не выбран ни один этаж из списка доступных для копирования",
						Status.Error);
					hasValidChosenFloors = false;
				}
			}

			return hasValidChosenFloors;
		}

		private void OnBuildingNamesSelectionChanged()
		{
			// Copying is off when the selected name is the freshly added slot-0 building, or when
			// the open drawing has no floor of that building to copy from. For example, an
			// existing building that has floors only in other drawings still disables copying.
			var copyActionIsEnabled = !((BuildingNames[0] == NewBuildingName && IsNewBuildingAdded) || !Floors.Any(x => x.DwgId == CurDwgId && x.Location.BuildingName == NewBuildingName));

			CopyActionIsEnabled = copyActionIsEnabled;

			if (!copyActionIsEnabled)
			{
				// Forces the dialog back to single-floor mode when no copy source exists.
				IsCopyFloorActionChecked.Value = false;
			}

			// Editable for the new slot-0 building, or when the typed name is not yet in the list.
			BuildingNamesEditable = (BuildingNames[0] == CurrentBuildingName.Value && IsNewBuildingAdded) ||
			                        BuildingNames.IndexOf(NewBuildingName) == -1;
			// The name is validated before the floor lists are rebuilt for the selected building.
			OnValidateBuildingName();
			OnAfterBuildingChanged();
		}

		public void OnAfterBuildingChanged()
		{
			// FloorNumbers means different things per mode: free numbers for a new floor, or
			// existing numbers of the source area in copy mode.
			FloorNumbers.Clear();
			if (!IsCopyFloorActionChecked.Value)
			{
				// Floor numbers already used by this building in any project drawing are excluded.
				var floorNumsInBlock = Floors.Where(x => x.Location.BuildingName == CurrentBuildingName.Value)
					.Select(x => x.Location.FloorNum).ToList();

				for (var i = MinFloorNum; i <= MaxFloorNum; i++)
				{
					if (!floorNumsInBlock.Contains(i))
						FloorNumbers.Add(i);
				}

				FloorHeight.Value = "0";
				FloorHeight.IsEnabled = true;
				SelectionType.IsEnabled = true;

				// Floor 0 is preferred. If 0 is taken, the lowest free number is used; for
				// example, with floors 0 and 1 taken the choice is -3.
				if (FloorNumbers.Count > 0)
				{
					CurrentFloorNumber.Value = FloorNumbers.Contains(0) ? 0 : FloorNumbers[0];
				}
			}
			else
			{
				// Typical areas offered for copying come from this drawing only, while the
				// project-wide list is used only to pick a new area name that does not clash.
				var typicalAreaNamesInCurDwg = Floors
					.Where(x => x.DwgId == CurDwgId && x.Location.BuildingName == CurrentBuildingName.Value &&
					            !string.IsNullOrWhiteSpace(x.Location.TypicalAreaName))
					.Select(x => x.Location.TypicalAreaName).ToList()
					.Distinct().ToList();

				var typicalAreaNamesInProject = Floors.Where(x => x.Location.BuildingName == CurrentBuildingName.Value &&
				                                                  !string.IsNullOrWhiteSpace(x.Location.TypicalAreaName))
					.Select(x => x.Location.TypicalAreaName).ToList()
					.Distinct().ToList();

				// Floors with an empty typical area name are ordinary floors that can serve as the
				// base for a new typical area.
				var generalAreaInCurDwg = Floors.Where(x => x.DwgId == CurDwgId &&
				                                            x.Location.BuildingName == CurrentBuildingName.Value &&
				                                            x.Location.TypicalAreaName == string.Empty)
					.ToList();

				// The selection is nulled before the list is cleared, and
				// OnTypicalAreaNamesSelectionChanged does nothing while the value is null.
				CurrentTypicalAreaName.Value = null;
				TypicalAreaNames.Clear();

				// When base floors exist here, slot 0 is a fresh area name followed by this
				// drawing's existing areas. Otherwise only the existing areas are listed and the
				// tooltip explains that no new area can be made.
				if (generalAreaInCurDwg.Any())
				{
					CreateTypicFloorTooltipIsVisible = false;
					var baseTypicalAreaName = Utils.GetFirstFreeName(1000, typicalAreaNamesInProject, "Типовая область");
					TypicalAreaNames.Add(baseTypicalAreaName);

					if (Floors.Any())
					{
						TypicalAreaNames.InsertRange(1, typicalAreaNamesInCurDwg);
					}
				}
				else
				{
					CreateTypicFloorTooltipIsVisible = true;
					if (Floors.Any())
					{
						TypicalAreaNames.InsertRange(0, typicalAreaNamesInCurDwg);
					}
				}

				// Selects slot 0 and fills the area details for it.
				CurrentTypicalAreaName.Value = NewTypicalAreaName = TypicalAreaNames[0];
				OnTypicalAreaNamesSelectionChanged();
			}
		}

		/// <summary>
		/// Copy mode gets a larger window and the "base floor" label; single-floor mode gets a
		/// compact one. Either way, the building's floor lists are rebuilt afterwards.
		/// </summary>
		private void OnFloorActionChecked()
		{
			if (IsCopyFloorActionChecked.Value)
			{
				WindowHeight = 580;
				WindowWidth = 800;
				FloorDescr = "Номер базового этажа:";
			}
			else
			{
				WindowHeight = 310;
				WindowWidth = 450;
				FloorDescr = "Номер этажа:";
			}
			OnAfterBuildingChanged();
		}

		private void OnTypicalAreaNamesSelectionChanged()
		{
			// Runs only in copy mode with an area selected.
			if (IsCopyFloorActionChecked.Value && CurrentTypicalAreaName.Value != null)
			{
				var generalAreaInCurDwg = Floors.Where(x => x.DwgId == CurDwgId &&
				                                            x.Location.BuildingName == CurrentBuildingName.Value &&
				                                            x.Location.TypicalAreaName == string.Empty)
					.ToList();

				FloorNumbers.Clear();
				// The area name is editable for the new-area slot, or when the typed name is not
				// in the list yet.
				TypicalAreaNamesEditable = (CurrentTypicalAreaName.Value == TypicalAreaNames[0] &&
				                            generalAreaInCurDwg.Any()) ||
				                           TypicalAreaNames.IndexOf(NewTypicalAreaName) == -1;

				SelectionType.IsEnabled = false;
				// A new area is seeded from the drawing's ordinary floors, sorted by number. The
				// default masks "1.1"/"S" and "1"/"S" each hold exactly one S, so they pass
				// Validate. The height comes from the first such floor in Floors order and is
				// locked.
				if (CurrentTypicalAreaName.Value == TypicalAreaNames[0] && generalAreaInCurDwg.Any())
				{
					foreach (var floorNum in generalAreaInCurDwg.Select(x => x.Location.FloorNum).OrderBy(x => x))
					{
						FloorNumbers.Add(floorNum);
					}

					var copyingFloor = generalAreaInCurDwg.First();
					NoaddressNamePrefix.Value = "1.1";
					NoaddressNameSuffix.Value = "S";
					LinesNamePrefix.Value = "1";
					LinesNameSuffix.Value = "S";
					IsNoaddressEquipmentEnumerationUserDefined.Value = true;
					IsNoaddressEquipmentEnumerationUserDefined.IsEnabled = true;
					IsLinesEnumerationUserDefined.Value = true;
					IsLinesEnumerationUserDefined.IsEnabled = true;
					FloorHeight.Value = copyingFloor.Height.ToString(CultureInfo.InvariantCulture);
					FloorHeight.IsEnabled = false;
				}
				else
				{
					// An existing area offers its floors from every project drawing. Its saved
					// masks are reused, and the enumeration toggles are locked so that copies keep
					// the area's numbering.
					var floorsInSelectedArea = Floors.Where(x =>
						x.Location.BuildingName == CurrentBuildingName.Value &&
						x.Location.TypicalAreaName == CurrentTypicalAreaName.Value).ToList();
					foreach (var floor in floorsInSelectedArea)
					{
						FloorNumbers.Add(floor.Location.FloorNum);
					}

					var copyingFloor = floorsInSelectedArea.First();

					// A mask counts as user-defined when either half was saved non-empty;
					// otherwise the toggle is switched off.
					if (copyingFloor.NoaddressPosNamePrefix != string.Empty || copyingFloor.NoaddressPosNameSufix != string.Empty)
					{
						NoaddressNamePrefix.Value = copyingFloor.NoaddressPosNamePrefix;
						NoaddressNameSuffix.Value = copyingFloor.NoaddressPosNameSufix;
						IsNoaddressEquipmentEnumerationUserDefined.Value = true;
					}
					else
					{
						IsNoaddressEquipmentEnumerationUserDefined.Value = false;
					}
					if (copyingFloor.NoaddressLsNamePrefix != string.Empty || copyingFloor.NoaddressLsNameSufix != string.Empty)
					{
						LinesNamePrefix.Value = copyingFloor.NoaddressLsNamePrefix;
						LinesNameSuffix.Value = copyingFloor.NoaddressLsNameSufix;
						IsLinesEnumerationUserDefined.Value = true;
					}
					else
					{
						IsLinesEnumerationUserDefined.Value = false;
					}

					IsNoaddressEquipmentEnumerationUserDefined.IsEnabled = false;
					IsLinesEnumerationUserDefined.IsEnabled = false;
					FloorHeight.Value = copyingFloor.Height.ToString(CultureInfo.InvariantCulture);
					FloorHeight.IsEnabled = false;
				}

				// Prefers floor 0 as the base, otherwise the first listed number.
				if (FloorNumbers.Count > 0)
				{
					CurrentFloorNumber.Value = FloorNumbers.Contains(0) ? 0 : FloorNumbers[0];
				}
			}
		}

		/// <summary>
		/// In copy mode, targets are numbers with no floor of this building in any drawing. In
		/// single-floor mode, targets are numbers not in FloorNumbers, which there holds the free
		/// numbers, so the list shows the occupied ones.
		/// </summary>
		private void OnFloorNumberSelectionChanged()
		{
			TypicalFloorsNumbers.Clear();
			// Applies to the just-cleared list, so it only resets the select-all flag.
			IsSelectAll = false;
			var floorNumsInBlock = Floors.Where(x => x.Location.BuildingName == CurrentBuildingName.Value)
				.Select(x => x.Location.FloorNum).ToList();

			for (var i = MinFloorNum; i <= MaxFloorNum; i++)
			{
				if (IsCopyFloorActionChecked.Value)
				{
					if (!floorNumsInBlock.Contains(i))
						TypicalFloorsNumbers.Add(new SelectableItemViewModel
						{
							Number = i.ToString(),
							IsChecked = false
						});
				}
				else
				{
					if (!FloorNumbers.Contains(i))
						TypicalFloorsNumbers.Add(new SelectableItemViewModel
						{
							Number = i.ToString(),
							IsChecked = false
						});
				}
			}

			// When the chosen base number matches an ordinary floor of this drawing, its height is
			// shown and locked.
			var lookingAreaNoAddress = Floors.Where(x => x.DwgId == CurDwgId &&
			                                             x.Location.BuildingName == CurrentBuildingName.Value &&
			                                             x.Location.TypicalAreaName == string.Empty).ToList();

			if (IsCopyFloorActionChecked.Value && lookingAreaNoAddress.Any())
			{
				var copyingFloor = lookingAreaNoAddress.FirstOrDefault(x => x.Location.FloorNum == CurrentFloorNumber.Value);
				if (copyingFloor != null)
				{
					FloorHeight.Value = copyingFloor.Height.ToString(CultureInfo.InvariantCulture);
					FloorHeight.IsEnabled = false;
				}
			}

			// The rebuilt list is all unchecked, so in copy mode this sets the "no floor chosen"
			// error until the user checks one.
			OnValidateChosenFloors();
		}

		private void OnSelectionFloorsChanged()
		{
			// Overwrites every item's check state, including any the user set by hand.
			foreach (var floor in TypicalFloorsNumbers)
				floor.IsChecked = IsSelectAll;
		}
	}
}
