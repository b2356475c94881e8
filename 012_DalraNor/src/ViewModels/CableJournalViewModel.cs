/*
 * Holds the cable list shown in the journal view. It loads the list from the project XML in one of
 * two layouts: device-to-device or start-end. It flags each cable whose endpoints are invalid and
 * posts the error count to MainWindowViewModel.Current, then groups the rows by their Ls category.
 * It supports adding, deleting and moving rows, and it zooms to the selected cable by sending LISP
 * expressions to AutoCAD and reading the reply from USERS3. The constructor stores the instance in
 * the static Current, which CableViewModel setters use to trigger re-validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common.Helpers.AutoCad;
using Common.WPF;
using DalraNor.Helpers;
using DalraNor.Models;

namespace DalraNor.ViewModels
{
    public class CableJournalViewModel : BaseViewModel
    {
        /// <summary>
        /// Set to the most recently constructed instance. CableViewModel's CableStart and CableEnd
        /// setters call Current.OnCheck, so an instance must exist before those properties are set.
        /// </summary>
        public static CableJournalViewModel Current { get; set; }
        public RelayCommand AddItemCommand { get; set; }
        public RelayCommand DeleteItemCommand { get; set; }
        public RelayCommand UpItemCommand { get; set; }
        public RelayCommand DownItemCommand { get; set; }
        public RelayCommand CheckCommand { get; set; }
        public RelayCommand DeviceDeviceCableJournalCommand { get; set; }
        public RelayCommand StartEndCableJournalCommand { get; set; }
        public RelayCommand ZoomToCableCommand { get; set; }

        private ObservableCollectionAdv<CableViewModel> _cableJournalItems;
        public ObservableCollectionAdv<CableViewModel> CableJournalItems
        {
            get { return _cableJournalItems; }
            set
            {
                _cableJournalItems = value;
                OnPropertyChanged(() => CableJournalItems);
            }
        }

        private CableViewModel _selectedCableJournalViewModel;
        public CableViewModel SelectedCableJournalViewModel
        {
            get { return _selectedCableJournalViewModel; }
            set
            {
                _selectedCableJournalViewModel = value;
                OnPropertyChanged(() => SelectedCableJournalViewModel);
            }
        }

        private SolidColorBrush _currentColor;
        public SolidColorBrush CurrentColor
        {
            get { return _currentColor; }
            set
            {
                _currentColor = value;
                OnPropertyChanged(() => CurrentColor);
            }
        }

        /// <summary>
        /// False after the device-to-device layout is loaded and true after the start-end layout,
        /// so bindings can tell which layout is shown.
        /// </summary>
        private bool _currentState;
        public bool CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                OnPropertyChanged(() => CurrentState);
            }
        }

        public CableJournalViewModel()
        {
            Current = this;
            CableJournalItems = new ObservableCollectionAdv<CableViewModel>();
            AddItemCommand = new RelayCommand(OnAddItem);
            DeleteItemCommand = new RelayCommand(OnDeleteItem);
            UpItemCommand = new RelayCommand(OnMoveItemUp);
            DownItemCommand = new RelayCommand(OnMoveItemDown);
            CheckCommand = new RelayCommand(OnCheck);
            DeviceDeviceCableJournalCommand = new RelayCommand(OnSetDeviceDeviceCableJournal);
            StartEndCableJournalCommand = new RelayCommand(OnSetStartEndCableJournal);
            ZoomToCableCommand = new RelayCommand(ZoomToCable);
            // Loads the journal during construction, so MainWindowViewModel.CurrentProjectPath
            // must already be set and MainWindowViewModel.Current must exist, because OnCheck
            // writes to it.
            OnSetDeviceDeviceCableJournal();
        }

        private void ZoomToCable()
        {
            if (SelectedCableJournalViewModel == null)
                return;
            // Each value is inserted between double quotes as a string argument of the LISP call.
            var checkDwgCommand = "(ZoomToCableCheckDwg \"" + SelectedCableJournalViewModel.DwgId + "\") ";
            var openOrFocusDwgCommand = "(ZoomToCable \"" + SelectedCableJournalViewModel.Handle + "\") ";

            AutocadCommand.Execute(checkDwgCommand);
            // The check command reports through the USERS3 variable, and an empty value or "false"
            // means there is nothing to zoom to. Otherwise it is "flag###path". For example,
            // "1###plan.dwg" means the drawing is closed, so plan.dwg is opened, made active, and
            // then ZoomToCable runs with the handle.
            var result = (AutocadCommand.GetVariable("USERS3")).ToString();
            if (result != string.Empty && result.ToLower() != "false")
            {
                var results = result.Split(new[] { "###" }, StringSplitOptions.None);
                var isDwgClosed = results[0] == "1";
                var dwgPath = results[1];
                if (isDwgClosed)
                {
                    Dwg.Open((new List<string>() { dwgPath }));
                }
                AutocadCommand.SetActive(dwgPath);
                AutocadCommand.Execute(openOrFocusDwgCommand);
            }
        }

        private void OnSetDeviceDeviceCableJournal()
        {
            // The clear comes first so a reload replaces the rows instead of appending to them.
            CableJournalItems.Clear();
            CableJournalItems.InsertRange(0, XmlWorker.Read(MainWindowViewModel.CurrentProjectPath));
            OnCheck();
            Sort();
            if (CableJournalItems.Count != 0)
                SelectedCableJournalViewModel = CableJournalItems[0];
            CurrentState = false;
        }

        private void OnSetStartEndCableJournal()
        {
            CableJournalItems.Clear();
            CableJournalItems.InsertRange(0, XmlWorker.ReadSe(MainWindowViewModel.CurrentProjectPath));
            OnCheck();
            Sort();
            if (CableJournalItems.Count != 0)
                SelectedCableJournalViewModel = CableJournalItems[0];
            CurrentState = true;
        }

        public void OnCheck()
        {
            int cablesWithError = 0;
            foreach (var cableJournalItem in CableJournalItems)
            {
                // A row is wrong if either endpoint is empty or both endpoints are equal. Equal
                // endpoints are still accepted when both are "XD" or both end with "z", because
                // with equal values the middle test reduces to End != "XD". Traces: "A1"/"A1"
                // gives an error, "XD"/"XD" is correct, and "K1z"/"K1z" is correct.
                if (cableJournalItem.CableEnd == string.Empty ||
                    cableJournalItem.CableStart == string.Empty || ((cableJournalItem.CableEnd == cableJournalItem.CableStart)
                    && ((cableJournalItem.CableEnd != "XD") || (cableJournalItem.CableStart != "XD"))
                    && (!(cableJournalItem.CableEnd.EndsWith("z") && cableJournalItem.CableStart.EndsWith("z")))))
                {
                    cableJournalItem.Correct = false;
                    cablesWithError++;
                }
                else
                    cableJournalItem.Correct = true;
            }
            // An empty string clears the error message shown on the main window.
            if (cablesWithError == 0)
            {
                MainWindowViewModel.Current.ErrorsCount = "";
                return;
            }
            
            MainWindowViewModel.Current.ErrorsCount =
                "В кабельном журнале присутствуют ошибки, проверьте чертеж. Текущее количество ошибок: " + cablesWithError;
        }

        /// <summary>
        /// Groups rows by Ls in the order of cableTypes, keeping the original order inside each
        /// group, and puts rows with an unlisted Ls at the end. For example, Ls values [power12,
        /// address, x, address] become [address, address, power12, x].
        /// </summary>
        private void Sort()
        {
            ObservableCollectionAdv<CableViewModel> newCablesCollection = new ObservableCollectionAdv<CableViewModel>();
            ObservableCollectionAdv<CableViewModel> oldCablesCollection = CableJournalItems;
            // Сортировка кабельного журнала
            var cableTypes = new[] { "address", "interface_pfm", "interface_485", "interface_eth", "interface_usb", "interface_wiegand", "noaddress", "power12", "power220", "power380", "notif_sound", "notif_light", "notif_voice", "control", "video", "mic", "feedback" };
            foreach (var item in cableTypes)
            {
                ObservableCollectionAdv<CableViewModel> sortedCablesCollection = new ObservableCollectionAdv<CableViewModel>();
                foreach (var cable in CableJournalItems.ToArray())
                {
                    if (cable.Ls != item)
                        continue;
                    sortedCablesCollection.Add(cable);
                    // oldCablesCollection is the same object as CableJournalItems, so this removal
                    // shrinks the live list. Looping over the ToArray snapshot keeps the
                    // enumeration valid.
                    oldCablesCollection.Remove(cable);
                }
                newCablesCollection.InsertRange(newCablesCollection.Count, sortedCablesCollection);
            }
            newCablesCollection.InsertRange(newCablesCollection.Count, oldCablesCollection);
            // Clearing the old instance does not touch the new list. Assigning the new one raises
            // PropertyChanged so the view rebinds.
            CableJournalItems.Clear();
            CableJournalItems = newCablesCollection;
        }

        private void OnAddItem()
        {
            // Inserts above the selected row, or appends when nothing is selected. The new row has
            // empty endpoints, so OnCheck counts it as an error until both are filled.
            var index = SelectedCableJournalViewModel != null
                            ? CableJournalItems.IndexOf(SelectedCableJournalViewModel)
                            : CableJournalItems.Count;
            CableJournalItems.Insert(index, new CableViewModel { Label = "Новый", CableEnd = "", CableStart = "" });
            OnCheck();
        }

        private void OnDeleteItem()
        {
            if (SelectedCableJournalViewModel != null)
            {
                CableJournalItems.Remove(SelectedCableJournalViewModel);
                OnCheck();
            }
        }

        private void OnMoveItemUp()
        {
            // IndexOf returns -1 when nothing is selected, so the <= 0 test covers both no
            // selection and the top row.
            if (CableJournalItems.IndexOf(SelectedCableJournalViewModel) <= 0)
                return;

            var temp = SelectedCableJournalViewModel;
            MoveItem(CableJournalItems, temp, -1);
            // Puts the selection back on the moved item after the remove-and-insert.
            SelectedCableJournalViewModel = temp;
        }

        private void OnMoveItemDown()
        {
            // Nothing moves when no row is selected or the row is already last.
            if (CableJournalItems.IndexOf(SelectedCableJournalViewModel) < 0 ||
                CableJournalItems.IndexOf(SelectedCableJournalViewModel) >= CableJournalItems.Count - 1)
                return;

            var temp = SelectedCableJournalViewModel;
            MoveItem(CableJournalItems, temp, 1);
            SelectedCableJournalViewModel = temp;
        }

        /// <summary>
        /// Moves the item by removing it and reinserting it at index + increment, for example from
        /// index 3 to 2 with -1. Callers check beforehand that the target index is in range.
        /// </summary>
        private static void MoveItem<T>(IList<T> parent, T item, int increment)
        {
            var index = parent.IndexOf(item);
            var temp = item;

            parent.RemoveAt(index);
            parent.Insert(index + increment, temp);
        }
    }
}
