/*
 * Drives a window that gathers the project's lines of type "power12" and builds one IveprItemView
 * for each line that carries exactly one equipment item whose article is in the Ivepr data list.
 * It also lets the user tune calculation parameters shared by all lines. Initialize loads the
 * stored user parameters into these properties and then builds the item views; the commands later
 * push the parameters into every item view model, export, or save. Item view models are reached
 * only through each view's DataContext, so Iveprs and DevicesLists are recomputed from them on
 * every read. Closing writes device currents, per-line parameters and, when every validated field
 * passes, the main parameters back through UserParamsSerializer.
 */
using Common.WPF;
using WELLATIA.Helpers;
using WELLATIA.Models;
using WELLATIA.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;
using MessageBox = System.Windows.MessageBox;

namespace WELLATIA.ViewModels
{
	/// <summary>
	/// Implements IDataErrorInfo so that bound text fields for the reserves and user-defined times
	/// show the messages built in the indexer.
	/// </summary>
	public class IveprCalcViewModel : BaseViewModel, IDataErrorInfo
	{
		#region Fields
		
		/// <summary>
		/// Kept so that GetDevicesList can close the window when the project has no line to show.
		/// </summary>
		private IveprCalcWindow _window;
		private bool _isValid;
		#endregion

		/// <summary>
		/// Commands are wired here but act on data only after Initialize; until then IveprItemViews
		/// is empty, so export and close work on an empty list.
		/// </summary>
		public IveprCalcViewModel()
		{
			MinimizeWindowCommand = new RelayCommand<Window>(OnMinimizeWindow);
			CloseWindowCommand = new RelayCommand<Window>(OnCloseWindow);
			ExportDocxCommand = new RelayCommand<Window>(OnExportDocx);
			ExportAcadCommand = new RelayCommand<Window>(OnExportAcad);
			BrowseFolderCommand = new RelayCommand(OnBrowseFolder);
			UpdateAllValues = new RelayCommand(OnUpdateAllValues);
			ToggleWindowCommand = new RelayCommand<Window>(OnToggleWindow);
			AddNewLsCommand = new RelayCommand(OnAddNewLs);
			IveprItemViews = new List<IveprItemView>();
		}

		#region Public

		/// <summary>
		/// The user parameters are loaded and applied before GetDevicesList because each device row
		/// is built from GetUserParams(). Returns false, after closing the window, when the project
		/// has no power12 line.
		/// </summary>
		public bool Initialize(IveprCalcWindow window)
		{
			_window = window;
			UserParamsSerializer.Load();
			SetFromUserParams(UserParamsSerializer.Current.MainParams);
			// Export defaults to a Docs folder inside the current project directory;
			// OnBrowseFolder can replace it.
			ExportPath = System.IO.Path.Combine(ModulesLibrary.Names.GlobalNames.CurrentProjectDirPath, "Docs");
			// Stored parameters with no formula chosen fall back to the 24+1 option, so at least
			// one formula option is set.
			if (!Formula24Plus1IsChecked && !Formula24Plus3IsChecked && !FormulaUserDefinedIsChecked)
			{
				Formula24Plus1IsChecked = true;
			}

			// FileName is reset on every Initialize and is not taken from the stored parameters.
			FileName = "IVEPR";
			return GetDevicesList();
		}

		#endregion

		#region Private

		/// <summary>
		/// Lines rejected by AddIveprByLsInfo are only reported, so this returns true whenever at
		/// least one power12 line exists, even if no view was added.
		/// </summary>
		private bool GetDevicesList()
		{
			// Cleared first so that a repeated call does not append a second set of views.
			IveprItemViews.Clear();

			var xmlLs = GenXmlHelper.GetLsList()
				.Where(ls => ls.Type == "power12")
				.ToList();

			if (!xmlLs.Any())
			{
				MessageBox.Show("В проекте отсутствуют низковольтные линии питания");
				_window?.Close();
				return false;
			}

			// Both reference lists are fetched once and shared by every line.
			var iveprList = IveprHelper.GetIveprDataList();
			var lowVoltageEquipList = IveprHelper.GetLowVoltageEquipList();
			foreach (Ls lse in xmlLs)
			{
				AddIveprByLsInfo(lse, lowVoltageEquipList, iveprList);
			}

			return true;
		}

		/// <summary>
		/// A line gets a view only when exactly one of its equipment articles is in the Ivepr
		/// article list; zero, or two and more, give a message and no view. Example: articles A, B,
		/// B with only A in that list give supply A, and B may still become a device row.
		/// </summary>
		private void AddIveprByLsInfo(Ls lse, List<Device> lowVoltageEquipList, List<Ivepr> iveprList)
		{
			var listSpass = lse.GetEquipments();
			var allIveprArticleList = iveprList.Select(x => x.Article).ToList();
			var iveprSpass = listSpass.Where(x => allIveprArticleList.Contains(x.Article)).ToList();
			if (iveprSpass.Count == 1)
			{
				var spassEquip = iveprSpass.First();
				var device = new List<DeviceViewModel>();
				var allLowVoltageEquipArticleList = lowVoltageEquipList.Select(x => x.Article).ToList();
				var ivRenoDevices = listSpass.Where(x => allLowVoltageEquipArticleList.Contains(x.Article)).ToList();
				if (ivRenoDevices.Count > 0)
				{
					// Each distinct low-voltage article becomes one row whose count is its number
					// of occurrences on the line; articles X, X, Y give X with count 2 and Y with
					// count 1, and the All check skips the second X.
					foreach (var devBase in ivRenoDevices)
					{
						if (device.All(x => x.Article != devBase.Article))
						{
							int count = ivRenoDevices.Count(x => x.Article == devBase.Article);
							Device equip = lowVoltageEquipList.FirstOrDefault(x => x.Article == devBase.Article);
							if (equip != null)
							{
								device.Add(IveprHelper.GetDeviceByData(equip, count, GetUserParams()));
							}
						}
					}
				}

				// The self-consumption row is appended last on every line, fixed and not editable,
				// and offered for both 12 and 24 volt.
				device.Add(new DeviceViewModel
				{
					IsNew = false,
					IsEditable = false,
					Name = IveprHelper.IveprSelfConsumptionNameString,
					IsCountEditable = false,
					Voltage = new List<string> {"12", "24"}
				});

				// The cast requires the supply item to be a BaseItemDwg; any other type throws
				// InvalidCastException and stops the whole list build.
				Ivepr ivepr = new Ivepr
				{
					Article = spassEquip.Article,
					Brand = spassEquip.PositionText,
					Handle = ((BaseItemDwg)spassEquip).Handle
				};

				// The key from IveprHelper.GetLsKey becomes the item view model's
				// ParamsSerializeKey.
				AddToIveprItemViews(ivepr, device, IveprHelper.GetLsKey(lse));
			}
			else
			{
				MessageBox.Show(iveprSpass.Count==0
					? $"На линии питания {lse.UserName} отсутствует источник питания, линия не будет отображена."
					: $"На линии питания {lse.UserName} присутствует более 1 источника питания, линия не будет отображена.");
			}
		}

		/// <summary>
		/// Empty device lists add nothing; both callers here include the self-consumption row, so
		/// their items are always added.
		/// </summary>
		private void AddToIveprItemViews(Ivepr ivepr, List<DeviceViewModel> deviceList, string key)
		{
			// Iveprs and DevicesLists are read from the item views' view models, so their indexes
			// follow IveprItemViews.
			if (deviceList.Count > 0)
			{
				var iveprItem = new IveprItemView();
				// A view whose DataContext is not an IveprItemViewModel is still added,
				// uninitialised, but ItemViewModels and the loops over views skip it.
				var vm = iveprItem.DataContext as IveprItemViewModel;
				if (vm != null)
				{
					vm.ParamsSerializeKey = key;
					vm.Initialize(ivepr, deviceList);
				}

				IveprItemViews.Add(iveprItem);
				// The view goes into this list, which export and save read, and to the window
				// through a static method for display.
				IveprCalcWindow.AddIveprView(iveprItem);
			}
		}

		private void OnBrowseFolder()
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.Description = @"Выберите папку для экспорта:";
				// SelectedPath is not preset, so a cancelled dialog leaves it empty and ExportPath
				// keeps its value.
				dlg.ShowDialog();
				ExportPath = string.IsNullOrEmpty(dlg.SelectedPath) ? ExportPath : dlg.SelectedPath;
			}
		}

		/// <summary>
		/// Pushes the current window parameters into every item view model: first
		/// SetFromUserParams, then UpdateAllValuesHandler with a UserParamsResult derived from the
		/// same values. GetUserParams builds a fresh snapshot on each call.
		/// </summary>
		private void OnUpdateAllValues()
		{
			foreach (var iveprItemView in IveprItemViews)
			{
				var vm = iveprItemView.DataContext as IveprItemViewModel;
				if (vm != null)
				{
					UserParamsResult calcValues = new UserParamsResult();
					calcValues.GetDataFromUserParams(GetUserParams());
					vm.SetFromUserParams(GetUserParams());
					vm.UpdateAllValuesHandler(calcValues);
				}
			}
		}

		/// <summary>
		/// Adds a line with a blank Ivepr and only the self-consumption row under the fixed key
		/// "NewLs", which every line added this way shares.
		/// </summary>
		private void OnAddNewLs()
		{
			var equipList = new List<DeviceViewModel>
			{
				new DeviceViewModel
				{
					IsNew = false,
					IsEditable = false,
					Name = IveprHelper.IveprSelfConsumptionNameString,
					IsCountEditable = false,
					Voltage = new List<string> {"12", "24"}
				}
			};

			AddToIveprItemViews(new Ivepr(), equipList, "NewLs");
		}

		private void OnExportDocx(Window window)
		{
			// Passes the views themselves, not the Iveprs or DevicesLists snapshots, to
			// IveprHelper together with the file name and folder.
			IveprHelper.OnExportDocx(IveprItemViews, FileName, ExportPath);
		}

		private void OnExportAcad(Window window)
		{
			// Queues the AutoLISP expression (ExportIveprAcad) on the active document's command
			// line, activating it without echo; the expression runs after this handler returns,
			// not inside it.
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.SendStringToExecute("(ExportIveprAcad) ", true, false, false);
		}

		private void OnMinimizeWindow(Window window)
		{
			if (window != null)
			{
				window.WindowState = WindowState.Minimized;
			}
		}

		/// <summary>
		/// Saves in three stages before closing: editable device rows update or add
		/// DeviceParameters entries by article, each item view model saves its own parameters, then
		/// the main parameters are copied if valid; Save runs once at the end.
		/// </summary>
		public void OnCloseWindow(Window window)
		{
			foreach (var deviceList in DevicesLists)
			{
				foreach (var deviceViewModel in deviceList)
				{
					if (deviceViewModel.IsEditable)
					{
						// Matching is by article only, so when an editable article appears on
						// several lines, the values from the last line visited are the ones
						// stored.
						var currentDevice = UserParamsSerializer.Current.DeviceParameters.FirstOrDefault(x => x.Article == deviceViewModel.Article);
						if (currentDevice != null)
						{
							currentDevice.SetParams(
								IveprHelper.ToSpecifiedString(deviceViewModel.OrderCurrent),
								IveprHelper.ToSpecifiedString(deviceViewModel.AlarmCurrent));
						}
						else
						{
							UserParamsSerializer.Current.DeviceParameters.Add(new Device(deviceViewModel));
						}
					}
				}
			}

			var lsView = IveprItemViews.Select(x => x.DataContext as IveprItemViewModel).Where(x => x != null);
			foreach (var iveprItemViewModel in lsView)
			{
				iveprItemViewModel.SaveParamsOnClose();
			}

			// Main parameters are stored only when all validated fields are valid; device
			// currents and per-line parameters above are saved regardless.
			if (new[] { "CurrentReserveValue", "TimeReserveValue", "UserDefinedOrderTime", "UserDefinedAlarmTime" }.All(c => string.IsNullOrEmpty(this[c])))
			{
				UserParamsSerializer.Current.MainParams.CopyParams(GetUserParams());
			}

			UserParamsSerializer.Save();
			window?.Close();
		}

		private void OnToggleWindow(Window window)
		{
			// Maximized or minimized goes to Normal; Normal goes to Maximized.
			window.WindowState = window.WindowState == WindowState.Maximized || window.WindowState == WindowState.Minimized ? WindowState.Normal : WindowState.Maximized;
		}

		/// <summary>
		/// A field must parse through IveprHelper.ParseDouble to a value of 0 or more and also
		/// match the regex, digits optionally followed by a dot or comma and more digits. So "12",
		/// "1,5" and "1.5" pass, while "-1", "1." and ".5" return the message; unlisted columns
		/// return an empty string.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				Regex r = new Regex(@"(^[0-9]+[\.\,][0-9]+$)|(^[0-9]+$)");
				// _isValid reflects only the column asked about last, so a valid field checked
				// after an invalid one resets it to true; OnCloseWindow checks every column
				// itself to decide whether main parameters are saved.
				_isValid = true;
				string result = string.Empty;

				switch (columnName)
				{
					case "CurrentReserveValue":
						if (!(IveprHelper.ParseDouble(CurrentReserveValue, out var value) && (value >= 0) && r.IsMatch(CurrentReserveValue)))
						{
							_isValid = false;
							result = "Значение запаса по токопотреблению не может быть меньше 0";
						}
					break;
					case "TimeReserveValue":
						if (!(IveprHelper.ParseDouble(TimeReserveValue, out var value2) && (value2 >= 0) && r.IsMatch(TimeReserveValue)))
						{
							_isValid = false;
							result = "Значение запаса по времени не может быть меньше 0";
						}
					break;
					case "UserDefinedOrderTime":
						if (!(IveprHelper.ParseDouble(UserDefinedOrderTime, out var value3) && (value3 >= 0) && r.IsMatch(UserDefinedOrderTime)))
						{
							_isValid = false;
							result = "Значение времени в дежурном режиме не может быть меньше 0";
						}
					break;
					case "UserDefinedAlarmTime":
						if (!(IveprHelper.ParseDouble(UserDefinedAlarmTime, out var value4) && (value4 >= 0) && r.IsMatch(UserDefinedAlarmTime)))
						{
							_isValid = false;
							result = "Значение времени в тревожном режиме не может быть меньше 0";
						}
					break;
				}

				return result;
			}
		}

		public string Error { get; }

		/// <summary>
		/// Данные для моделей на основе данных view
		/// </summary>
		private UserParams GetUserParams()
		{
			// A new object on each call, so later edits of these properties do not reach a
			// snapshot already handed out.
			return new UserParams
			{
				CurrentReserveValue = CurrentReserveValue,
				TimeReserveValue = TimeReserveValue,
				Formula24Plus1IsChecked = Formula24Plus1IsChecked,
				Formula24Plus3IsChecked = Formula24Plus3IsChecked,
				FormulaUserDefinedIsChecked = FormulaUserDefinedIsChecked,
				UserDefinedOrderTime = UserDefinedOrderTime,
				UserDefinedAlarmTime = UserDefinedAlarmTime,
				Ivepr12AddrIsSelected = Ivepr12AddrIsSelected,
				Ivepr12NoaddrIsSelected = Ivepr12NoaddrIsSelected,
				Ivepr24IsSelected = Ivepr24IsSelected
			};
		}

		/// <summary>
		/// Присвоение модели данных для view
		/// </summary>
		public void SetFromUserParams(UserParams userParams)
		{
			CurrentReserveValue = userParams.CurrentReserveValue;
			TimeReserveValue = userParams.TimeReserveValue;
			// Setting FormulaUserDefinedIsChecked also sets the two enabled flags and the formula
			// visibility.
			Formula24Plus1IsChecked = userParams.Formula24Plus1IsChecked;
			Formula24Plus3IsChecked = userParams.Formula24Plus3IsChecked;
			FormulaUserDefinedIsChecked = userParams.FormulaUserDefinedIsChecked;
			UserDefinedOrderTime = userParams.UserDefinedOrderTime;
			UserDefinedAlarmTime = userParams.UserDefinedAlarmTime;
			// When the stored parameters select none of the three options, the first one is
			// chosen; otherwise the stored choice is copied as it is.
			if (userParams.Ivepr12AddrIsSelected || userParams.Ivepr12NoaddrIsSelected || userParams.Ivepr24IsSelected)
			{
				Ivepr12AddrIsSelected = userParams.Ivepr12AddrIsSelected;
				Ivepr12NoaddrIsSelected = userParams.Ivepr12NoaddrIsSelected;
				Ivepr24IsSelected = userParams.Ivepr24IsSelected;
			}
			else
			{
				Ivepr12AddrIsSelected = true;
				Ivepr12NoaddrIsSelected = false;
				Ivepr24IsSelected = false;
			}
		}

		#endregion

		#region PublicFields

		public RelayCommand<Window> MinimizeWindowCommand { get; set; }
		public RelayCommand<Window> CloseWindowCommand { get; set; }
		public RelayCommand<Window> ToggleWindowCommand { get; set; }
		public RelayCommand<Window> ExportDocxCommand { get; set; }
		public RelayCommand<Window> ExportAcadCommand { get; set; }
		public RelayCommand BrowseFolderCommand { get; set; }
		public RelayCommand AddNewLsCommand { get; set; }
		public RelayCommand UpdateAllValues { get; set; }
		public List<IveprItemView> IveprItemViews { get; set; }
		/// <summary>
		/// Current rows and supply of each item view model, so rows added, deleted or moved and a
		/// replaced supply are what the export and the save on close see.
		/// </summary>
		public List<List<DeviceViewModel>> DevicesLists => ItemViewModels.Select(x => x.Devices.ToList()).ToList();
		/// <summary>
		/// Rebuilt on each read, in IveprItemViews order.
		/// </summary>
		public List<Ivepr> Iveprs => ItemViewModels.Select(x => x.Ivepr).ToList();
		/// <summary>
		/// Views without an IveprItemViewModel are dropped, so indexes here line up with
		/// IveprItemViews only when every view has one.
		/// </summary>
		private IEnumerable<IveprItemViewModel> ItemViewModels => IveprItemViews.Select(x => x.DataContext as IveprItemViewModel).Where(x => x != null);
		/// <summary>
		/// These three are plain auto-properties and raise no PropertyChanged, so setting them in
		/// code does not refresh bindings.
		/// </summary>
		public bool Ivepr12AddrIsSelected { get; set; }
		public bool Ivepr12NoaddrIsSelected { get; set; }
		public bool Ivepr24IsSelected { get; set; }

		private Visibility _userDefinedFormulaVisibility;
		public Visibility UserDefinedFormulaVisibility
		{
			get { return _userDefinedFormulaVisibility; }
			set
			{
				_userDefinedFormulaVisibility = value;
				OnPropertyChanged(() => UserDefinedFormulaVisibility);
			}
		}

		string _exportPath;
		public string ExportPath
		{
			get { return _exportPath; }
			set
			{
				_exportPath = value;
				OnPropertyChanged(() => ExportPath);
			}
		}

		private string _fileName;
		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				OnPropertyChanged(() => FileName);
			}
		}

		private string _currentReserveValue;
		public string CurrentReserveValue
		{
			get { return _currentReserveValue; }
			set
			{
				_currentReserveValue = value;
				OnPropertyChanged(() => CurrentReserveValue);
			}
		}

		private string _timeReserveValue;
		public string TimeReserveValue
		{
			get { return _timeReserveValue; }
			set
			{
				_timeReserveValue = value;
				OnPropertyChanged(() => TimeReserveValue);
			}
		}

		private bool _formula24Plus1IsChecked;
		public bool Formula24Plus1IsChecked
		{
			get { return _formula24Plus1IsChecked; }
			set
			{
				_formula24Plus1IsChecked = value;
				OnPropertyChanged(() => Formula24Plus1IsChecked);
			}
		}

		private bool _formula24Plus3IsChecked;
		public bool Formula24Plus3IsChecked
		{
			get { return _formula24Plus3IsChecked; }
			set
			{
				_formula24Plus3IsChecked = value;
				OnPropertyChanged(() => Formula24Plus3IsChecked);
			}
		}

		private bool _formulaUserDefinedIsChecked;

		/// <summary>
		/// Drives the two enabled flags and the visibility together; each raises its own
		/// notification before this property's.
		/// </summary>
		public bool FormulaUserDefinedIsChecked
		{
			get { return _formulaUserDefinedIsChecked; }
			set
			{
				_formulaUserDefinedIsChecked = value;
				if (value)
				{
					UserDefinedOrderTimeEnabled = true;
					UserDefinedAlarmTimeEnabled = true;
					UserDefinedFormulaVisibility = Visibility.Visible;
				}
				else
				{
					UserDefinedOrderTimeEnabled = false;
					UserDefinedAlarmTimeEnabled = false;
					UserDefinedFormulaVisibility = Visibility.Collapsed;
				}
				OnPropertyChanged(() => FormulaUserDefinedIsChecked);
			}
		}

		private string _userDefinedOrderTime;
		public string UserDefinedOrderTime
		{
			get { return _userDefinedOrderTime; }
			set
			{
				_userDefinedOrderTime = value;
				OnPropertyChanged(() => UserDefinedOrderTime);
			}
		}

		private string _userDefinedAlarmTime;
		public string UserDefinedAlarmTime
		{
			get { return _userDefinedAlarmTime; }
			set
			{
				_userDefinedAlarmTime = value;
				OnPropertyChanged(() => UserDefinedAlarmTime);
			}
		}

		private bool _userDefinedOrderTimeEnabled;
		public bool UserDefinedOrderTimeEnabled
		{
			get { return _userDefinedOrderTimeEnabled; }
			set
			{
				_userDefinedOrderTimeEnabled = value;
				OnPropertyChanged(() => UserDefinedOrderTimeEnabled);
			}
		}

		private bool _userDefinedAlarmTimeEnabled;
		public bool UserDefinedAlarmTimeEnabled
		{
			get { return _userDefinedAlarmTimeEnabled; }
			set
			{
				_userDefinedAlarmTimeEnabled = value;
				OnPropertyChanged(() => UserDefinedAlarmTimeEnabled);
			}
		}

		#endregion
	}
}
