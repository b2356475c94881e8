/*
 * View models drive the renumbering window. LsTableViewModel.LsTabItems is a static list shared by
 * the table and the main window. Initialize refills that list, and the Save and Renumber commands
 * then act on the items whose IsChecked is set. Saving checks each checked Als item's address
 * reserve against the 250-address limit before storing it. Renumbering runs each checked item's
 * Renumber in a fixed sorted order and saves the successful ones. It then renumbers boxes, reports
 * errors, and regenerates the current and any other affected drawings. Both commands catch every
 * exception, writing it to the AutoCAD command line and the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal.Reactors;
using JetBrains.Annotations;
using Common;
using Common.WPF;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using DALVORIX.Models;
using DALVORIX.Helper;
using Common.Helpers;
using ModulesLibrary.DWG;
using Window = System.Windows.Window;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace DALVORIX.ViewModels
{
    public class LsTableViewModel : BaseViewModel
    {
        /// <summary>
        /// Static references to the latest constructed instance. Constructing a new one also resets
        /// SelectedItem to null.
        /// </summary>
        public static LsTableViewModel Current;
        public static BaseTabItem SelectedItem { get; set; }
        private bool _isSelectAll;
        public LsTableViewModel()
        {
            Current = this;
            SelectedItem = null;
        }

        /// <summary>
        /// Setting this pushes the same value to IsChecked of every item in the shared list.
        /// </summary>
        public bool IsSelectAll
        {
            get => _isSelectAll;
            set
            {
                _isSelectAll = value;
                foreach (var i in LsTabItems)
                {
                    i.IsChecked = _isSelectAll;
                }
            }
        }

        /// <summary>
        /// Static, so every LsTableViewModel instance sees the same items. Initialize clears and
        /// refills this same list object instead of replacing it.
        /// </summary>
        public static List<BaseTabItem> LsTabItems { get; set; } = new List<BaseTabItem>();
    }

    public class RenumberMainWindowViewModel : BaseViewModel
    {
        public static RenumberMainWindowViewModel Current;
        /// <summary>
        /// Used to follow AutoCAD's main window: when it is minimized, this window minimizes too.
        /// </summary>
        private readonly ApplicationEventManager _appEventMgr = ApplicationEventManager.Instance();

        #region Properties

        private bool _isRunBeforeCg;

        public bool IsRunBeforeCg
        {
            get => _isRunBeforeCg;
            set
            {
                _isRunBeforeCg = value;

                OnPropertyChanged(nameof(IsRunBeforeCg));
            }
        }

        /// <summary>
        /// Set to "exit" by the close command or "next" by the CreateCJ command, just before the
        /// window closes.
        /// </summary>
        public string Result { get; set; }

        private StatusBar _statBar;
        public StatusBar StatBar
        {
            get => _statBar;
            set
            {
                _statBar = value;
                OnPropertyChanged(nameof(StatBar));
            }
        }

        private WindowState _windowState;

        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged(nameof(WindowState));
            }
        }

        private Thickness _thickness;

        public Thickness Thickness
        {
            get => _thickness;
            set
            {
                _thickness = value;
                OnPropertyChanged(nameof(Thickness));
            }
        }

        private bool _isAnySelected;
        private bool _isAlsSelected;

        public bool IsAnySelected
        {
            get => _isAnySelected;
            set
            {
                _isAnySelected = value;
                OnPropertyChanged(nameof(IsAnySelected));
            }
        }

        public bool IsAlsSelected
        {
            get => _isAlsSelected;
            set
            {
                _isAlsSelected = value;
                OnPropertyChanged(nameof(IsAlsSelected));
            }
        }
        #endregion

        #region Commands
        public RelayCommand<Window> CancelCommand { get; set; }
        public RelayCommand MinimizeCommand { get; set; }
        public RelayCommand<Window> CreateCJCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }
        public RelayCommand<Window> RenumberLsCommand { get; set; }

        #endregion

        public RenumberMainWindowViewModel()
        {
            _appEventMgr.ApplicationMainWindowSized += OnMainWindowSized;
            
            Current = this;
            CancelCommand = new RelayCommand<Window>(OnClose);
            CreateCJCommand = new RelayCommand<Window>(OnCreateCJ);
            RenumberLsCommand = new RelayCommand<Window>(OnRenumberLs);
            MinimizeCommand = new RelayCommand(OnMinimized);
            SaveCommand = new RelayCommand(OnSave);
            Thickness = new Thickness(5, 5, 5, 5);
            StatBar = new StatusBar();
        }

        /// <summary>
        /// Replaces the shared items with the given ones. A lone item is checked automatically so
        /// the commands act on it without a click.
        /// </summary>
        public void Initialize(List<BaseTabItem> lsTabItems, bool isRunBeforeCg)
        {
            var ls = LsTableViewModel.LsTabItems;
            ls.Clear();
            ls.AddRange(lsTabItems);
            if (ls.Count == 1)
                ls.First().IsChecked = true;

            IsRunBeforeCg = isRunBeforeCg;
        }

        /// <summary> Команда "Сохранить" </summary>
        [UsedImplicitly]
        private void OnSave()
        {
            try
            {
                StatBar.Reset();
                // Only checked items whose Ls is an Als are considered. With none, the method
                // leaves the status bar reset and does nothing else.
                var als = LsTableViewModel.LsTabItems
                    .Where(x => x.IsChecked && x.Ls is Als).ToList();
                if (als.Any())
                {
                    var errors = new List<string>();
                    var savedItems = new List<BaseTabItem>();
                    foreach (var al in als)
                    {
                        var reservedNumbers = al.AddressReserve.Value.StrRangeToInt();
                        var busyNumbers = al.Ls.GetBusyAddress(reservedNumbers, out var busyAddresses);
                        // Same rules as AlsTabItem.Validate: too little capacity or overlap with
                        // used addresses excludes the item. For example, 240 in use and 15
                        // reserved fails.
                        if (250 - busyAddresses.Count() - reservedNumbers.Count() < 0 || busyNumbers.Any())
                            errors.Add(al.Ls.UserName);
                        else
                            savedItems.Add(al);
                    }
                    // Items that passed are saved even when others failed; the failed ones are
                    // named in the status bar.
                    MyExtension.Save(savedItems);
                    StatBar = errors.Any()
                        ? new StatusBar(Status.Error, $"Резерв адресов не был сохранен для ЛС: {string.Join(", ", errors.ToArray())}.")
                        : new StatusBar(Status.Ok, "Резерв адресов успешно сохранен.");
                }
            }
            catch (Exception e)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка сохранения резерва адресов: {e.Message}\n");
                Logger.Error(e, "Ошибка сохранения резерва адресов");
            }
        }

        /// <summary> Команда "Перенумеровать" </summary>
        private void OnRenumberLs(Window window)
        {
            try
            {
                StatBar.Reset();
                List<BaseTabItem> items = LsTableViewModel.LsTabItems.Where(x => x.IsChecked).ToList();
                if (items.Any())
                {
                    // The box registry is read from the fittings database only if some checked
                    // non-autonomous item asks for box renumbering; otherwise null is passed down.
                    var allBox = items.Any(x=> !(x is AutonomTabItem) && x.IsRenumBox.Value) ?
                        GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath).ToList() : null;

                    // Filled by the Renumber calls and consumed once, after every item, by
                    // RenumBox.
                    var boxSequence = new List<Box>();

                    
                    // Cleared so the report at the end covers only this run.
                    ErrorInfo.Clear();

                    items = items.SortByTypeAndSystemLsNum();
                    
                    // Groups items by GetIdSameEquipPrefix. Each item's Renumber then gets the
                    // other Ls objects in its group, excluding itself and items with IsReorder
                    // set.
                    var dictSameEquipmentInvertLs = items
                        .GroupBy(x=> x.Ls.GetIdSameEquipPrefix())
                        .ToDictionary(x => x.Key, x=> x.ToList());

                    var renumbered = new List<BaseTabItem>();
                    var notFreeChangedNames = new List<string>();
                    foreach (var item in items)
                    {
                        item.Ls.IsWatched = true;
                        if (item.Renumber(allBox, boxSequence, dictSameEquipmentInvertLs[item.Ls.GetIdSameEquipPrefix()]
                            .Where(x=>!x.IsReorder)
                            .Select(x=>x.Ls)
                            .Except(new [] { item.Ls }).ToList(), notFreeChangedNames))
                        {
                            renumbered.Add(item);
                        }
                    }

                    // Filled through the busyNames argument of Renumber. Distinct removes names
                    // reported by more than one item.
                    if (notFreeChangedNames.Any())
                    {
                        ErrorInfo.Add($"Позиционные обозначения {string.Join(", ", notFreeChangedNames.Distinct().ToArray())} оказались занятыми в проекте. Вместо них присвоены первые свободные позиционные обозначения.");
                    }

                    // Only items whose Renumber returned true are saved. Boxes are renumbered
                    // afterwards using the sequence collected from all items.
                    MyExtension.Save(renumbered);
                    boxSequence.RenumBox(allBox);

                    // Items that failed are listed by Ls.UserName in the status bar.
                    var dif = items.Except(renumbered);
                    StatBar = !dif.Any()
                        ? new StatusBar(Status.Ok, "Перенумерация выполнена успешно.")
                        : new StatusBar(Status.Error, $"Перенумерация оборудования не была выполнена для ЛС: {string.Join(", ", dif.Select(x => x.Ls.UserName).ToArray())}.");
                    
                    ErrorInfo.ShowErrorsIfHas("Ошибки/предупреждения перенумерации:");
                    // Drawings touched by renumbered non-autonomous items. The current drawing is
                    // regenerated directly, and only the others are subscribed for later
                    // regeneration.
                    var sameDwgIds = renumbered
                        .Where(x => !(x is AutonomTabItem))
                        .SelectMany(x=>x.Ls.Segments).Select(x=>x.DwgId)
                        .Distinct().ToList();
                    var dwgId = DwgHelper.GetDwgId();
                    if (sameDwgIds.Contains(dwgId))
                        sameDwgIds.Remove(dwgId);
                    
                    Application.DocumentManager.MdiActiveDocument.Editor.Regen();

                    if (sameDwgIds.Any())
                    {
                        AcDbHelper.SubscribeToRegenDwgs(sameDwgIds);
                    }
                }
            }
            catch (Exception e)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка перенумерации выбранных ЛС: {e.Message}\n");
                Logger.Error(e, "Ошибка перенумерации выбранных ЛС");
            }
        }

        private void OnMinimized()
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary> Команда "Закрыть" </summary>
        [UsedImplicitly]
        private void OnClose(Window window)
        {
            Result = "exit";
            window?.Close();
        }

        [UsedImplicitly]
        private void OnCreateCJ(Window window)
        {
            Result = "next";
            window?.Close();
        }
        private void OnMainWindowSized(object sender, EventArgs e)
        {
            // Only minimizing is mirrored; restoring AutoCAD does not restore this window here.
            if (Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.WindowState == Autodesk.AutoCAD.Windows.Window.State.Minimized)
            {
                OnMinimized();
            }
        }



    }
}
