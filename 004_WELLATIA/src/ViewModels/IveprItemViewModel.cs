/*
 * Holds one power source (Ivepr) with its list of devices. It sums their order, alarm and total
 * currents, asks IveprHelper for a suggested source with backup boxes, and shows the battery
 * capacity and the reserve left over. Initialize must run first: it sets Ivepr, loads the source
 * catalog, restores settings stored under ParamsSerializeKey and then runs the full recalculation.
 * Nearly every command ends in OnUpdateAllValues. That method recomputes the device rows, the
 * totals, the suggestion, the list of selectable sources and the result table in a fixed order.
 * SaveParamsOnClose writes the current settings back to the shared UserParamsSerializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.WPF;
using WELLATIA.Helpers;
using WELLATIA.Models;

namespace WELLATIA.ViewModels
{
    /// <summary>
    /// Implements IDataErrorInfo for one column only, "Count", which checks AddedDeviceCount before
    /// a device is added.
    /// </summary>
    public class IveprItemViewModel : BaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Set in SetIveprParameters when the source's article has no catalog brand; while true,
        /// every recalculation takes the source type from the three radio flags instead of the
        /// catalog.
        /// </summary>
        private bool _isIveprTypeSelectedByUser;
        private Visibility _resultsVisibility;
        private IveprResultTableRow _suggestedIvepr;
        private Visibility _deviceAddingPanelVisibility;
        private Visibility _settingsPanelVisibility;
        private Visibility _userDefinedFormulaVisibility;
        private bool _wrappedState;
        private string _currentIveprName;
        private string _iveprName;
        private Visibility _gridVisibility;
        private string _resultOrderCurrent;
        private string _resultAlarmCurrent;
        private string _resultTotalCurrent;
        private string _selectedDevice;
        private string _addingDeviceLabel;
        private int _addedDeviceCount;
        private string _currentReserveValue;
        private string _timeReserveValue;
        private bool _formula24Plus1IsChecked;
        private bool _formula24Plus3IsChecked;
        private bool _formulaUserDefinedIsChecked;
        private string _userDefinedOrderTime;
        private string _userDefinedAlarmTime;
        private bool _userDefinedOrderTimeEnabled;
        private bool _userDefinedAlarmTimeEnabled;
        private string _resultsText;
        private bool _ivepr12AddrIsSelected;
        private bool _ivepr12NoaddrIsSelected;
        private bool _ivepr24IsSelected;

        /// <summary>
        /// Commands are built with no can-execute predicate, so they are always enabled.
        /// GridVisibility is not set and keeps its default, Visibility.Visible, while WrappedState
        /// starts true. The first ToggleTable therefore collapses the grid and sets WrappedState to
        /// false.
        /// </summary>
        public IveprItemViewModel()
        {
            ReplaceIveprCommand = new RelayCommand(OnReplaceIvepr, null);
            AddDeviceCommand = new RelayCommand(OnAddDevice, null);
            DeleteDeviceCommand = new RelayCommand<string>(OnDeleteDevice, null);
            ToggleTableCommand = new RelayCommand(OnToggleTable, null);
            UpdateAllValues = new RelayCommand(OnUpdateAllValues, null);
            ShowDeviceAddingPanelCommand = new RelayCommand(ToggleDeviceAddingPanelVisibility, null);
            DeviceAddingPanelVisibility = Visibility.Collapsed;
            ShowSettingsPanelCommand = new RelayCommand(OnToggleSettingsPanel, null);
            PossibleIverpNames = new ObservableCollectionAdv<string>();
            Devices = new ObservableCollectionAdv<DeviceViewModel>();
            AllDevices = new ObservableCollectionAdv<string>();
            Brs = new ObservableCollectionAdv<BrViewModel>();
            Ivepr12AddrIsSelected = true;
            Ivepr12NoaddrIsSelected = false;
            Ivepr24IsSelected = false;
            SettingsPanelVisibility = Visibility.Collapsed;
            NumberErrorVisibility = Visibility.Hidden;
            WrappedState = true;
        }

        /// <summary>
        /// The order of steps matters. Devices are loaded before SetAvailableDevices so that their
        /// articles are left out of the add list. The catalog and the restored radio flags must
        /// exist before SetIveprParameters, which reads both. CurrentIveprName is taken from
        /// ivepr.Brand only after SetIveprParameters has overwritten Brand from the catalog, so an
        /// unknown article leaves the name null.
        /// </summary>
        public void Initialize(Ivepr ivepr, List<DeviceViewModel> devices)
        {
            Ivepr = ivepr;
            Devices.Clear();
            // Inserting the whole range at index 0 of the cleared collection keeps the caller's
            // order.
            Devices.InsertRange(0, devices);
            SetAvailableDevices();
            Iveprs = IveprHelper.GetIveprDataList();
            RestoreUserParams();
            SetIveprParameters();
            SetAvailableIveprList(CurrentIveprType);
            CurrentIveprName = ivepr.Brand;
            SetSelfConsumptionVisibility();
            OnUpdateAllValues();
            AddedDeviceCount = 1;
            AddingDeviceLabel = "Добавить устройство";
        }

        /// <summary>
        /// Looks the current source up by Article and replaces its Brand and Voltage with the
        /// catalog values, both null when nothing matches. An empty brand switches to the
        /// user-selected type. Otherwise the catalog type is used, falling back to IveprType.Any.
        /// </summary>
        public void SetIveprParameters()
        {
            var iveprData = Iveprs.FirstOrDefault(x => x.Article == Ivepr.Article);
            Ivepr.Brand = iveprData?.Brand;
            Ivepr.Voltage = iveprData?.Voltage;
            IsIveprTypeSelectedByUser = string.IsNullOrEmpty(Ivepr.Brand);
            CurrentIveprType = IsIveprTypeSelectedByUser ? GetUserSelectedIveprType() : iveprData?.IveprType ?? IveprType.Any;
        }

        /// <summary>
        /// Each device checks itself against the source voltage, which is null when the article was
        /// not found in the catalog.
        /// </summary>
        public void ValidateVoltage()
        {
            foreach (var device in Devices)
            {
                device.Validate(Ivepr.Voltage);
            }
        }

        /// <summary>
        /// Passing null makes the handler rebuild the formula result from the current settings
        /// instead of using one supplied by a caller.
        /// </summary>
        public void OnUpdateAllValues()
        {
            UpdateAllValuesHandler(null);
        }

        /// <summary>
        /// Only when result is null are OrderTime and AlarmTime refreshed. A caller-supplied result
        /// updates the devices but leaves those two properties as they were.
        /// </summary>
        public void UpdateAllValuesHandler(UserParamsResult result = null)
        {
            if (result == null)
            {
                result = new UserParamsResult();
                result.GetDataFromUserParams(GetUserParams());
                OrderTime = result.OrderTime;
                AlarmTime = result.AlarmTime;
            }

            // Re-read on every pass because the user can change the radio flags between
            // recalculations.
            if (IsIveprTypeSelectedByUser)
            {
                CurrentIveprType = GetUserSelectedIveprType();
            }

            // Rebuilt before the devices update, so the add list reflects any device just inserted
            // or removed.
            SetAvailableDevices();
            double selfConsumptionCurrent = GetSelfConsumptionCurrent();
            // The self-consumption row is located by its fixed name. With no current source name
            // it is hidden, and its alarm and order currents are set to 0.
            var selfConsumptionDevice = Devices.FirstOrDefault(d => d.Name == IveprHelper.IveprSelfConsumptionNameString);
            if (selfConsumptionDevice != null)
            {
                selfConsumptionDevice.IsVisible = !string.IsNullOrEmpty(CurrentIveprName);
                selfConsumptionDevice.AlarmCurrent = selfConsumptionCurrent;
                selfConsumptionDevice.OrderCurrent = selfConsumptionCurrent;
            }

            foreach (var device in Devices)
            {
                device.UpdateValues(result);
            }

            // SetResults must come before SetAvailableIveprList and RefreshResult, because both
            // read the SuggestedIvepr it produces.
            SetResults();
            SetAvailableIveprList(CurrentIveprType);
            ValidateVoltage();
            RefreshResult();
        }

        /// <summary>
        /// Returns 0.07 for an addressable 12 V type and 0.04 for any other type. It returns 0 when
        /// there is no source or the source name is empty. For example, Addr12 with a name gives
        /// 0.07, and Noaddr24 with an empty name gives 0.
        /// </summary>
        public double GetSelfConsumptionCurrent()
        {
            double current = 0d;
            if (Ivepr != null)
            {
                current = CurrentIveprType == IveprType.Addr12 ? 0.07 : 0.04;
                if (string.IsNullOrEmpty(CurrentIveprName))
                {
                    current = 0d;
                }
            }

            return current;
        }

        /// <summary>
        /// Builds the backup-box table from the suggestion and appends two summary rows. When there
        /// is no suggestion it hides the table and sets a message instead.
        /// </summary>
        public void RefreshResult()
        {
            if (SuggestedIvepr != null)
            {
                Brs.Clear();
                // Only boxes with a positive count become rows; each row gets its key, its count
                // and -1 as the third argument.
                foreach (var br in SuggestedIvepr.Brs.Where(x => x.Value > 0))
                {
                    Brs.Add(new BrViewModel(br.Key, br.Value, -1d));
                }

                // Computed before the two summary rows are appended, so only box rows enter the
                // sum. For example, two boxes of C=40 plus a source IveprC of 17 give 97. If the
                // devices' ResultCurrent values sum to 60, the reserve is 37; it is negative when
                // demand exceeds capacity.
                double totalCapacity = Brs.Select(x => int.Parse(x.C) * int.Parse(x.Count)).Sum() + SuggestedIvepr.IveprC;
                double requiredCapacity = Devices.Select(x => x.ResultCurrent).Sum();
                double reserve = totalCapacity - requiredCapacity;
                var totalRow = new BrViewModel("Суммарная ёмкость АКБ в ИВЭПР и БР, Ач", 0, totalCapacity);
                var reserveRow = new BrViewModel("Запас, Ач", 0, reserve);
                Brs.Add(totalRow);
                Brs.Add(reserveRow);
                ResultsText = "Расчет боксов резервных:";
                ResultsVisibility = Visibility.Visible;
                return;
            }

            // With no suggestion, the message depends on whether any device other than the
            // self-consumption row exists. Brs keeps its earlier rows but is collapsed.
            ResultsText = Devices.Any(x => x.Name != IveprHelper.IveprSelfConsumptionNameString)
                ? "Суммарное токопотребление превышает ток одного источника. Разделите устройства на несколько групп"
                : "Отсутствуют устройства в ЛС";
            ResultsVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only ever hides the self-consumption row; it never makes it visible again.
        /// </summary>
        private void SetSelfConsumptionVisibility()
        {
            var selfConsumptionDevice = Devices.FirstOrDefault(d => d.Name == IveprHelper.IveprSelfConsumptionNameString);
            if (selfConsumptionDevice != null && string.IsNullOrEmpty(Ivepr.Brand))
            {
                selfConsumptionDevice.IsVisible = false;
            }
        }

        /// <summary>
        /// Does nothing until Initialize has loaded the catalog.
        /// </summary>
        private void SetAvailableIveprList(IveprType type)
        {
            if (Iveprs == null)
            {
                return;
            }

            // IveprType.Any offers the whole catalog; any other type filters it to that type.
            var available = type == IveprType.Any ? Iveprs : Iveprs.Where(x => x.IveprType == type).ToList();
            PossibleIverpNames.Clear();
            PossibleIverpNames.InsertRange(0, available.Select(x => x.Brand));

            string iveprName;
            // Keeps the suggested source selected when it is in the filtered list. Otherwise the
            // first name is selected, or an empty string when the list is empty.
            if (SuggestedIvepr == null || !available.Select(x => x.Article).Contains(SuggestedIvepr.Article))
            {
                iveprName = PossibleIverpNames.FirstOrDefault() ?? string.Empty;
            }
            else
            {
                iveprName = available.FirstOrDefault(x => x.Article == SuggestedIvepr.Article)?.Brand;
            }

            IveprName = iveprName;
        }

        /// <summary>
        /// Sums the three currents over all devices, formats them for display and asks IveprHelper
        /// for a source. The suggestion is chosen from the alarm and total currents and the current
        /// type, and it may be null.
        /// </summary>
        private void SetResults()
        {
            double orderCurrent = Devices.Select(x => x.OrderCurrentTotal).Sum();
            double alarmCurrent = Devices.Select(x => x.AlarmCurrentTotal).Sum();
            double totalCurrent = Devices.Select(x => x.ResultCurrent).Sum();
            ResultOrderCurrent = IveprHelper.ToSpecifiedString(orderCurrent);
            ResultAlarmCurrent = IveprHelper.ToSpecifiedString(alarmCurrent);
            ResultTotalCurrent = IveprHelper.ToSpecifiedString(totalCurrent);
            SuggestedIvepr = IveprHelper.CalculatePossibleIvepr(alarmCurrent, totalCurrent, CurrentIveprType);
        }

        private void OnToggleSettingsPanel()
        {
            SettingsPanelVisibility = SettingsPanelVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Offers every catalog device whose article is not already in Devices, dropping entries
        /// with an empty brand. SelectedDevice becomes the first entry, or null when nothing is
        /// left.
        /// </summary>
        private void SetAvailableDevices()
        {
            var devicesArticles = Devices.Select(x => x.Article).ToList();
            var available = IveprHelper.GetLowVoltageEquipList()
                .Where(x => !devicesArticles.Contains(x.Article))
                .Select(x => x.Brand)
                .Where(x => !string.IsNullOrEmpty(x));
            AllDevices.Clear();
            AllDevices.InsertRange(0, available);
            SelectedDevice = AllDevices.FirstOrDefault();
        }

        /// <summary>
        /// The caption is chosen from the visibility before it flips, so it describes the panel's
        /// new state.
        /// </summary>
        private void ToggleDeviceAddingPanelVisibility()
        {
            AddingDeviceLabel = DeviceAddingPanelVisibility != Visibility.Visible ? "Отменить" : "Добавить устройство";
            DeviceAddingPanelVisibility = DeviceAddingPanelVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Finds the first catalog entry whose brand equals the selected name; no match changes
        /// nothing. When the type is user-selected, the recalculation replaces the catalog type
        /// just set with the radio-flag type.
        /// </summary>
        private void OnReplaceIvepr()
        {
            var newIvepr = IveprHelper.GetIveprDataList().FirstOrDefault(x => x.Brand == IveprName);
            if (newIvepr != null)
            {
                Ivepr = newIvepr;
                CurrentIveprType = newIvepr.IveprType;
                CurrentIveprName = IveprName;
                OnUpdateAllValues();
            }
        }

        /// <summary>
        /// Creates a device from the selected catalog entry with AddedDeviceCount units and the
        /// current settings. It is marked new and put at the top of the list. The panel is toggled
        /// closed and the values recalculated even when no entry matched.
        /// </summary>
        private void OnAddDevice()
        {
            var deviceData = IveprHelper.GetLowVoltageEquipList().FirstOrDefault(x => x.Brand == SelectedDevice);
            if (deviceData != null)
            {
                var device = IveprHelper.GetDeviceByData(deviceData, AddedDeviceCount, GetUserParams());
                device.IsNew = true;
                Devices.Insert(0, device);
            }

            ToggleDeviceAddingPanelVisibility();
            OnUpdateAllValues();
            SetAvailableDevices();
        }

        /// <summary>
        /// Removes only the first device with the given article, then recalculates.
        /// </summary>
        private void OnDeleteDevice(string article)
        {
            Devices.Remove(Devices.FirstOrDefault(x => x.Article == article));
            OnUpdateAllValues();
        }

        private void OnToggleTable()
        {
            WrappedState = GridVisibility != Visibility.Visible;
            GridVisibility = GridVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Checks the flags in priority order: addressable 12 V, then non-addressable 12 V.
        /// Noaddr24 is returned whenever neither is set, whatever Ivepr24IsSelected holds.
        /// </summary>
        private IveprType GetUserSelectedIveprType()
        {
            if (Ivepr12AddrIsSelected)
            {
                return IveprType.Addr12;
            }

            if (Ivepr12NoaddrIsSelected)
            {
                return IveprType.Noaddr12;
            }

            return IveprType.Noaddr24;
        }

        /// <summary>
        /// Snapshot of all persisted settings, tagged with this item's key so it can be matched in
        /// LsParams later.
        /// </summary>
        private UserParams GetUserParams()
        {
            return new UserParams
            {
                Key = ParamsSerializeKey,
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
        /// Setting FormulaUserDefinedIsChecked also enables or disables the two user time fields.
        /// If the stored params have no type flag set, the addressable 12 V type is selected, so
        /// GetUserSelectedIveprType always finds a choice.
        /// </summary>
        public void SetFromUserParams(UserParams userParams)
        {
            CurrentReserveValue = userParams.CurrentReserveValue;
            TimeReserveValue = userParams.TimeReserveValue;
            Formula24Plus1IsChecked = userParams.Formula24Plus1IsChecked;
            Formula24Plus3IsChecked = userParams.Formula24Plus3IsChecked;
            FormulaUserDefinedIsChecked = userParams.FormulaUserDefinedIsChecked;
            UserDefinedOrderTime = userParams.UserDefinedOrderTime;
            UserDefinedAlarmTime = userParams.UserDefinedAlarmTime;
            if (userParams.Ivepr12AddrIsSelected || userParams.Ivepr12NoaddrIsSelected || userParams.Ivepr24IsSelected)
            {
                Ivepr12AddrIsSelected = userParams.Ivepr12AddrIsSelected;
                Ivepr12NoaddrIsSelected = userParams.Ivepr12NoaddrIsSelected;
                Ivepr24IsSelected = userParams.Ivepr24IsSelected;
                return;
            }

            Ivepr12AddrIsSelected = true;
            Ivepr12NoaddrIsSelected = false;
            Ivepr24IsSelected = false;
        }

        /// <summary>
        /// Prefers the entry saved under this item's key and falls back to the shared MainParams
        /// when none exists.
        /// </summary>
        private void RestoreUserParams()
        {
            var serializer = UserParamsSerializer.Current;
            var userParams = serializer.LsParams.Select(x => x.Key).Contains(ParamsSerializeKey)
                ? serializer.LsParams.First(x => x.Key == ParamsSerializeKey)
                : serializer.MainParams;
            SetFromUserParams(userParams);
        }

        /// <summary>
        /// Updates the first entry with this key in place through CopyParams, or appends a new
        /// entry, so each key gets at most one entry from this method.
        /// </summary>
        public void SaveParamsOnClose()
        {
            var serializer = UserParamsSerializer.Current;
            if (serializer.LsParams.Select(x => x.Key).Contains(ParamsSerializeKey))
            {
                serializer.LsParams.First(x => x.Key == ParamsSerializeKey).CopyParams(GetUserParams());
                return;
            }

            serializer.LsParams.Add(GetUserParams());
        }

        /// <summary>
        /// An empty string means no error. For "Count", values from 1 to 1000 inclusive pass, and 0
        /// or 1001 produce the message.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;
                if (columnName == "Count")
                {
                    if (AddedDeviceCount > 1000 || AddedDeviceCount < 1)
                    {
                        error = "Количество устройств должно находиться в пределах от 1 до 1000";
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// No object-level error is ever reported; validation happens only per column through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Set once to Hidden in the constructor and never changed here; its setter raises no
        /// change notification.
        /// </summary>
        public Visibility NumberErrorVisibility { get; set; }

        public ObservableCollectionAdv<string> PossibleIverpNames { get; set; }

        public ObservableCollectionAdv<DeviceViewModel> Devices { get; set; }

        public ObservableCollectionAdv<string> AllDevices { get; set; }

        public RelayCommand ReplaceIveprCommand { get; set; }

        public RelayCommand AddDeviceCommand { get; set; }

        public RelayCommand<string> DeleteDeviceCommand { get; set; }

        public RelayCommand ToggleTableCommand { get; set; }

        public RelayCommand UpdateAllValues { get; set; }

        public RelayCommand ShowDeviceAddingPanelCommand { get; set; }

        public RelayCommand ShowSettingsPanelCommand { get; set; }

        public ObservableCollectionAdv<BrViewModel> Brs { get; set; }

        /// <summary>
        /// Formula times taken from the last self-built UserParamsResult.
        /// </summary>
        public double OrderTime { get; set; }

        public double AlarmTime { get; set; }

        /// <summary>
        /// Must be set before Initialize, because RestoreUserParams and SaveParamsOnClose look up
        /// this item's settings by it.
        /// </summary>
        public string ParamsSerializeKey { get; set; }

        /// <summary>
        /// Source catalog loaded by Initialize; null until then, which SetAvailableIveprList checks
        /// for.
        /// </summary>
        private List<Ivepr> Iveprs { get; set; }

        /// <summary>
        /// The applied source. SetIveprParameters overwrites its Brand and Voltage, and
        /// OnReplaceIvepr replaces it with a catalog object.
        /// </summary>
        public Ivepr Ivepr { get; private set; }

        /// <summary>
        /// Type used to filter sources and to compute the suggestion and the self-consumption
        /// current.
        /// </summary>
        private IveprType CurrentIveprType { get; set; }

        public bool IsIveprTypeSelectedByUser
        {
            get { return _isIveprTypeSelectedByUser; }
            set
            {
                _isIveprTypeSelectedByUser = value;
                OnPropertyChanged(() => IsIveprTypeSelectedByUser);
            }
        }

        public Visibility ResultsVisibility
        {
            get { return _resultsVisibility; }
            set
            {
                _resultsVisibility = value;
                OnPropertyChanged(() => ResultsVisibility);
            }
        }

        /// <summary>
        /// Null when IveprHelper finds no fitting source; RefreshResult then shows a message
        /// instead of the box table.
        /// </summary>
        public IveprResultTableRow SuggestedIvepr
        {
            get { return _suggestedIvepr; }
            set
            {
                _suggestedIvepr = value;
                OnPropertyChanged(() => SuggestedIvepr);
            }
        }

        public Visibility DeviceAddingPanelVisibility
        {
            get { return _deviceAddingPanelVisibility; }
            set
            {
                _deviceAddingPanelVisibility = value;
                OnPropertyChanged(() => DeviceAddingPanelVisibility);
            }
        }

        public Visibility SettingsPanelVisibility
        {
            get { return _settingsPanelVisibility; }
            set
            {
                _settingsPanelVisibility = value;
                OnPropertyChanged(() => SettingsPanelVisibility);
            }
        }

        public Visibility UserDefinedFormulaVisibility
        {
            get { return _userDefinedFormulaVisibility; }
            set
            {
                _userDefinedFormulaVisibility = value;
                OnPropertyChanged(() => UserDefinedFormulaVisibility);
            }
        }

        public bool WrappedState
        {
            get { return _wrappedState; }
            set
            {
                _wrappedState = value;
                OnPropertyChanged(() => WrappedState);
            }
        }

        /// <summary>
        /// Name of the source currently applied, as opposed to IveprName, which is only the
        /// selection in the list until OnReplaceIvepr copies it here.
        /// </summary>
        public string CurrentIveprName
        {
            get { return _currentIveprName; }
            set
            {
                _currentIveprName = value;
                OnPropertyChanged(() => CurrentIveprName);
            }
        }

        /// <summary>
        /// Selected entry of PossibleIverpNames; SetAvailableIveprList resets it on every
        /// recalculation.
        /// </summary>
        public string IveprName
        {
            get { return _iveprName; }
            set
            {
                _iveprName = value;
                OnPropertyChanged(() => IveprName);
            }
        }

        public Visibility GridVisibility
        {
            get { return _gridVisibility; }
            set
            {
                _gridVisibility = value;
                OnPropertyChanged(() => GridVisibility);
            }
        }

        public string ResultOrderCurrent
        {
            get { return _resultOrderCurrent; }
            set
            {
                _resultOrderCurrent = value;
                OnPropertyChanged(() => ResultOrderCurrent);
            }
        }

        public string ResultAlarmCurrent
        {
            get { return _resultAlarmCurrent; }
            set
            {
                _resultAlarmCurrent = value;
                OnPropertyChanged(() => ResultAlarmCurrent);
            }
        }

        public string ResultTotalCurrent
        {
            get { return _resultTotalCurrent; }
            set
            {
                _resultTotalCurrent = value;
                OnPropertyChanged(() => ResultTotalCurrent);
            }
        }

        public string SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(() => SelectedDevice);
            }
        }

        public string AddingDeviceLabel
        {
            get { return _addingDeviceLabel; }
            set
            {
                _addingDeviceLabel = value;
                OnPropertyChanged(() => AddingDeviceLabel);
            }
        }

        /// <summary>
        /// Number of units for the next added device; the "Count" validation checks it, and
        /// Initialize resets it to 1.
        /// </summary>
        public int AddedDeviceCount
        {
            get { return _addedDeviceCount; }
            set
            {
                _addedDeviceCount = value;
                OnPropertyChanged(() => AddedDeviceCount);
            }
        }

        public string CurrentReserveValue
        {
            get { return _currentReserveValue; }
            set
            {
                _currentReserveValue = value;
                OnPropertyChanged(() => CurrentReserveValue);
            }
        }

        public string TimeReserveValue
        {
            get { return _timeReserveValue; }
            set
            {
                _timeReserveValue = value;
                OnPropertyChanged(() => TimeReserveValue);
            }
        }

        public bool Formula24Plus1IsChecked
        {
            get { return _formula24Plus1IsChecked; }
            set
            {
                _formula24Plus1IsChecked = value;
                OnPropertyChanged(() => Formula24Plus1IsChecked);
            }
        }

        public bool Formula24Plus3IsChecked
        {
            get { return _formula24Plus3IsChecked; }
            set
            {
                _formula24Plus3IsChecked = value;
                OnPropertyChanged(() => Formula24Plus3IsChecked);
            }
        }

        /// <summary>
        /// Besides storing the flag, enables or disables both user-defined time fields and shows or
        /// collapses the formula area to match.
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

        public string UserDefinedOrderTime
        {
            get { return _userDefinedOrderTime; }
            set
            {
                _userDefinedOrderTime = value;
                OnPropertyChanged(() => UserDefinedOrderTime);
            }
        }

        public string UserDefinedAlarmTime
        {
            get { return _userDefinedAlarmTime; }
            set
            {
                _userDefinedAlarmTime = value;
                OnPropertyChanged(() => UserDefinedAlarmTime);
            }
        }

        public bool UserDefinedOrderTimeEnabled
        {
            get { return _userDefinedOrderTimeEnabled; }
            set
            {
                _userDefinedOrderTimeEnabled = value;
                OnPropertyChanged(() => UserDefinedOrderTimeEnabled);
            }
        }

        public bool UserDefinedAlarmTimeEnabled
        {
            get { return _userDefinedAlarmTimeEnabled; }
            set
            {
                _userDefinedAlarmTimeEnabled = value;
                OnPropertyChanged(() => UserDefinedAlarmTimeEnabled);
            }
        }

        public string ResultsText
        {
            get { return _resultsText; }
            set
            {
                _resultsText = value;
                OnPropertyChanged(() => ResultsText);
            }
        }

        /// <summary>
        /// The three type flags act as a radio group. GetUserSelectedIveprType reads them, and
        /// SetFromUserParams makes sure at least one is true after restore.
        /// </summary>
        public bool Ivepr12AddrIsSelected
        {
            get { return _ivepr12AddrIsSelected; }
            set
            {
                _ivepr12AddrIsSelected = value;
                OnPropertyChanged(() => Ivepr12AddrIsSelected);
            }
        }

        public bool Ivepr12NoaddrIsSelected
        {
            get { return _ivepr12NoaddrIsSelected; }
            set
            {
                _ivepr12NoaddrIsSelected = value;
                OnPropertyChanged(() => Ivepr12NoaddrIsSelected);
            }
        }

        public bool Ivepr24IsSelected
        {
            get { return _ivepr24IsSelected; }
            set
            {
                _ivepr24IsSelected = value;
                OnPropertyChanged(() => Ivepr24IsSelected);
            }
        }
    }
}
