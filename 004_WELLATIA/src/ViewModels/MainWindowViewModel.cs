/*
 * Builds the view model behind a window that computes voltage drop and sound pressure along one
 * communication line (Ls) of the open AutoCAD drawing. It turns the line's speech columns, boxes,
 * junction vertices and intermediate teleports into nodes, hands them to CalcHelper through
 * FillNodeWires, then runs CalcParams, which makes two GetResistance passes and marks the weakest
 * columns. Results go into the shared NodesTableViewModel.LsNodes collection, which most property
 * setters walk to push changes such as cable brand, reserve length and noise settings into every
 * node. OnFirstCalcDropVoltage must run before saving, because OnSaveLs needs CurMainEquip.
 * Handlers switch BackupHelper.IsBackupCreationEnabled off while they change data and back on at
 * their normal end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.Reactors;
using Common.Helpers;
using Common.Parameters;
using Common.WPF;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using WELLATIA.Helpers;
using WELLATIA.Models;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using DataFormats = System.Windows.Forms.DataFormats;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Win32;
using WELLATIA.Views;
using Window = System.Windows.Window;
using WindowState = System.Windows.WindowState;

namespace WELLATIA.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Singleton event source for the host application; the constructor subscribes
        /// OnMainWindowSized to its main-window resize event.
        /// </summary>
        private readonly ApplicationEventManager _appEventMgr = ApplicationEventManager.Instance();

        /// <summary>
        /// Удельное сопротивление меди при 20 градусах цельсия (ом*мм2/м)
        /// </summary>
        public const double Resistivity20 = 0.018;

        /// <summary>
        /// Per-degree coefficient in the Resistivity formula, which scales Resistivity20 by the
        /// cable temperature's offset from 20 degrees.
        /// </summary>
        public const double TemperCoef = 0.00393;

        /// <summary>
        /// Points to the most recently constructed instance, because the constructor assigns it.
        /// </summary>
        public static MainWindowViewModel Current;

        private ProgressBar _progressBar;

        private double _cabTemper;

        private bool _pinned;

        private string _selectedBrand;

        private bool _isExportEnable;

        private ObservableCollection<string> _cabBrands;

        private double _reserveSoundPressure;

        private string _buildingNoiseType;

        private string _crossSectionCore;

        private bool _hasUnsavedChanges;

        private double _outputVoltage;

        private double _lsLength;

        private int _reserveCabLength;

        private StatusBar _statBar;

        private WindowState _windowState;

        private Thickness _thickness;

        private string _selectedLsName;
        /// <summary>
        /// Keys are the dropdown texts, and each value is the number its key ends with;
        /// BuildingNoiseType looks up the chosen key here to set BulidingNoise.
        /// </summary>
        public static Dictionary<string, double> BuildingNoiseDict { get; set; } = new Dictionary<string, double>
            {
                {"Медицинские кабинеты, палаты ~ 35", 35},
                {"Учебные заведения, классы, конференц залы  ~ 40", 40},
                {"Административные здания, офисы, холлы ~ 50", 50},
                {"Общепит, кафе, рестораны, тихая улица ~ 55", 55},
                {"Здание вокзала, спортивные залы, улица ~ 60", 60},
                {"Автостоянки, автостанции ~ 70", 70},
                {"Железнодорожная станция ~ 80", 80},
                {"Метрополитен ~ 85", 85},
                {"Промышленное предприятие ~ 90", 90},
            };

        /// <summary>
        /// All command properties are created in the constructor and bound to the handler methods
        /// below.
        /// </summary>
        public RelayCommand<Window> CancelCommand { get; set; }

        public RelayCommand SaveLsCommand { get; set; }

        public RelayCommand ExportCommand { get; set; }

        public RelayCommand RecalcDropVolageCommand { get; set; }

        public RelayCommand FindWeakedColumnsInGroupCommand { get; set; }

        public RelayCommand PinCommand { get; set; }

        public RelayCommand FirstCalcDropVolageCommand { get; set; }

        public RelayCommand MinimizeCommand { get; set; }

        public RelayCommand<Window> MaximizeCommand { get; set; }

        /// <summary>
        /// Order matters here: LsNamesDict must already hold at least one entry, because First() on
        /// an empty dictionary throws. CablesLib must be loaded before CrossSectionCore is set,
        /// because that setter and CrossSectionCores both read it.
        /// </summary>
        public MainWindowViewModel()
        {
            // Turned off for the whole setup so that setters fired here do not trigger backups,
            // and turned back on at the constructor's end.
            BackupHelper.IsBackupCreationEnabled = false;
            _appEventMgr.ApplicationMainWindowSized += OnMainWindowSized;
            Current = this;
            CancelCommand = new RelayCommand<Window>(OnClose);
            RecalcDropVolageCommand = new RelayCommand(OnRecalcDropVoltage);
            FindWeakedColumnsInGroupCommand = new RelayCommand(OnFindWeakedColumnsInGroup, CanFindWeakedColumnsInGroup);
            MinimizeCommand = new RelayCommand(OnMinimized);
            MaximizeCommand = new RelayCommand<Window>(OnMaximize);
            FirstCalcDropVolageCommand = new RelayCommand(OnFirstCalcDropVoltage);
            ExportCommand = new RelayCommand(OnExportCommand);
            PinCommand = new RelayCommand(OnPin);
            SaveLsCommand = new RelayCommand(OnSaveLs);
            Thickness = new Thickness(20, 20, 20, 10);
            StatBar = new StatusBar();
            InputVoltage = 100;
            OutputVoltage = 0;
            // Preloads the first line in LsNamesDict so that CurLs and SelectedLsName are never
            // null while the window opens.
            CurLs = GenXmlHelper.Read(LsNamesDict.Keys.First(), true, true);
            SelectedLsName = CurLs.UserName;
            CablesLib = GenXmlHelper.GetCablesLibrary();
            DistToCalcPoint = 1;
            CabBrands = new ObservableCollection<string>(CablesLib.Select(x => x.FullBrand));
            // Setting this rebuilds CabBrands; SelectedBrand is still null here, so no brand gets
            // pushed into nodes.
            CrossSectionCore = CrossSectionCores.First();
            BuildingNoiseTypes = BuildingNoiseDict.Keys.ToList();
            BuildingNoiseType = BuildingNoiseTypes.First();
            ReserveSoundPressure = 15;
            // Setting ReserveSoundPressure above already walks LsNodes and calls UpdateStatusBar,
            // so the node table must exist before this view model is built.
            ProgressBar = new ProgressBar();

            //восстановление состояния модуля при предыдущем запуске
            DropVoltageSaveParams = new DropVoltageSaveParams(20);
            // Starts with a default of 20 degrees. If the saved state file exists but cannot be
            // deserialized, the error is logged and the default is kept instead of failing the
            // window.
            if (File.Exists(GlobalNames.DropVoltageModuleStatePath))
            {
                try
                {
                    DropVoltageSaveParams =
                        BinarySerializer.Load<DropVoltageSaveParams>(GlobalNames.DropVoltageModuleStatePath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка десериализации файла состояния модуля расчета уровня звук. давления.");
                }
            }
            // Only the cable temperature is restored from saved state; OnClose writes the same
            // single value back.
            CabTemper = DropVoltageSaveParams.CabTemper;

            // Reads the reserve attribute of the first Cables element in the cable library XML. If
            // its text is not an integer, for example "abc", the reserve falls back to 10. Setting
            // this also recalculates every wire length and disables export.
            ReserveCabLength = XDocument.Load(GlobalNames.CablesLibFilePath).Elements("Cables").First().Attribute("reserve").Value is var tmp1 && int.TryParse(tmp1, out var tmp2) ? tmp2 : 10;
            BackupHelper.IsBackupCreationEnabled = true;
        }

        /// <summary>
        /// Exports the current node table to an xlsx file chosen by the user, then offers to open
        /// the folder that holds it.
        /// </summary>
        private void OnExportCommand()
        {
            BackupHelper.IsBackupCreationEnabled = false;
            StatBar.Reset();
            // Checked before the dialog opens and passed to the exporter, which receives this flag
            // along with the nodes.
            var isSplDebXmlExist = File.Exists(GlobalNames.SplDebugXmlPath);

            if (!Directory.Exists(GlobalNames.ProjectDocsDirectoryPath))
            {
                Directory.CreateDirectory(GlobalNames.ProjectDocsDirectoryPath);
            }

            var ext = ".xlsx";
            // The default name is RC_SPL_, then the transliterated user name of the line, then a
            // timestamp from DateTime.Now, then .xlsx. It is built inside
            // ProjectDocsDirectoryPath, which was created just above if it was missing.
            var fileName = Path.Combine(GlobalNames.ProjectDocsDirectoryPath,
                "RC_SPL_" + Utils.GetTranslit(CurLs.UserName) + "_" +
                string.Format("{0:yyyy-dd-MM_HH-mm-ss}", DateTime.Now) + ext);

            var sfd = new SaveFileDialog
            {
                FileName = fileName, 
                DefaultExt = ext,
                Filter = $"({ext})|*{ext}",
                InitialDirectory = GlobalNames.ProjectDocsDirectoryPath,
                RestoreDirectory = true
            };
            // If the user cancels the dialog, nothing is exported and only the backup flag is
            // restored.
            if (sfd.ShowDialog() == true)
            {
                try
                {
                    // A copy of LsNodes is exported, so later edits to the table do not affect the
                    // export.
                    XlsxWorker.Export(sfd.FileName, NodesTableViewModel.LsNodes.ToList(), isSplDebXmlExist);
                }
                catch (IOException ex)
                {
                    Logger.Error("Ошибка экспорта xlsx: ", ex.Message);
                    // IOException is caught first so that its more specific message, that the
                    // target file is open, wins over the generic error below.
                    StatBar = new StatusBar(Status.Error, "Ошибка экспорта. Файл который вы пытаететсь заменить открыт", true);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Error("Ошибка экспорта xlsx: ", ex.Message);
                    StatBar = new StatusBar(Status.Error, "Во время экспорта произошла ошибка", true);
                    return;
                }

                // Reached only when Export did not throw; both catch branches return before this
                // line.
                StatBar = new StatusBar(Status.Ok, "Экспорт выполнен успешно", true);
                if (MessageBoxResult.Yes == MessageBox.Show("Открыть папку с результатами экспорта?", "Внимание",
                        MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    System.Diagnostics.Process.Start(Path.GetDirectoryName(sfd.FileName));
                }
            }

            BackupHelper.IsBackupCreationEnabled = true;
        }

        private void OnPin() => Pinned = !Pinned;


        /// <summary>
        /// Saves the calculated node data to the database, but only when the line in the database
        /// still has the same devices and segments as the line that was calculated. Needs
        /// CurMainEquip from OnFirstCalcDropVoltage, because its Handle is part of the comparison.
        /// </summary>
        public void OnSaveLs()
        {
            BackupHelper.IsBackupCreationEnabled = false;
            StatBar.Reset();

            // An empty table means there is nothing calculated to save.
            if (!NodesTableViewModel.LsNodes.Any())
            {
                return;
            }
            //Проверяем, что в БД нет изменений
            var dbLsOld = GenXmlHelper.Read(CurLs.Name, true, true);

            // The comparison set is the Ids of all speech-column nodes plus the main equipment
            // handle, checked against a fresh read of the same line from the database.
            if (dbLsOld.IsCompositEqual(CurLs,
                    NodesTableViewModel.LsNodes.Where(x => !x.IsNotSpeachColumn).Select(x => x.Id).Concat(new List<string>
                        { CurMainEquip.Handle}).ToList()))
            {
                NodesTableViewModel.LsNodes.ToList().ForEach( x=> x.Save()); // сохраняем все данные в БД

                //удаляем сегменты, по которым не было пересчитано значение (они стали нерелевант.)
                var calcSegmsHandles = NodesTableViewModel.LsNodes.SelectMany(x => x.PreviousWire.SegmBetweenNodes).Select(x => x.Handle);
                // Segments that no node's PreviousWire covers get their "id" field updated to the
                // cable Id of the first node's wire.
                CurLs.Segments.Where(x => !calcSegmsHandles.Contains(x.Handle)).ToList().ForEach(x =>
                    x.UpdateInDb("id", NodesTableViewModel.LsNodes.First().PreviousWire.Cable.Id));

                StatBar = new StatusBar(Status.Ok, "Изменения успешно сохранены", true);
                HasUnsavedChanges = false;

                // Regenerates the active drawing so that the saved values show on screen.
                Application.DocumentManager.MdiActiveDocument.Editor.Regen();
            }
            else
            {
                StatBar = new StatusBar(Status.Error, "Изменения не были сохранены, так как линия связи на чертеже изменена по составу устройств и сегментов. Обновите изменения с чертежа.", true);
            }

            BackupHelper.IsBackupCreationEnabled = true;
        }

        #region Свойства основные

        public ProgressBar ProgressBar
        {
            get => _progressBar;
            set
            {
                _progressBar = value;
                OnPropertyChanged(nameof(ProgressBar));
            }
        }

        /// <summary>
        /// Температура кабеля
        /// </summary>
        public double CabTemper
        {
            get => _cabTemper;
            set
            {
                _cabTemper = value;
                // Raises the change for Resistivity rather than for CabTemper, because Resistivity
                // is derived from it. For example, at 40 degrees Resistivity = round(0.018 × (1 +
                // 0.00393 × 20), 3) = round(0.0194148, 3) = 0.019.
                OnPropertyChanged(nameof(Resistivity));
            }
        }

        /// <summary>
        /// Информация о закрепленности окна
        /// </summary>
        public bool Pinned
        {
            get => _pinned;
            set
            {
                _pinned = value;
                OnPropertyChanged(nameof(Pinned));
            }
        }


        /// <summary>
        /// Удельное сопротивление провода
        /// </summary>
        public double Resistivity => Math.Round(Resistivity20 * (1 + TemperCoef * (CabTemper - 20)), 3);

        /// <summary>
        /// Марка кабеля, выбраная пользователем
        /// </summary>
        public string SelectedBrand
        {
            get => _selectedBrand;
            set
            {
                _selectedBrand = value;
                // A null value, which OnFirstCalcDropVoltage sets when wires use different brands,
                // only updates the field and leaves each wire's own brand alone. A non-null value
                // overwrites the brand on every node's PreviousWire.
                if (_selectedBrand != null)
                    NodesTableViewModel.LsNodes.ToList().ForEach(x => x.PreviousWire.SelectedBrand = _selectedBrand);
                OnPropertyChanged(nameof(SelectedBrand));
            }
        }

        /// <summary>
        /// Кнопка экспорта доступна, когда есть расчет для записи в эксель
        /// </summary>
        public bool IsExportEnable
        {
            get => _isExportEnable;
            set
            {
                _isExportEnable = value;
                OnPropertyChanged(nameof(IsExportEnable));
            }
        }

        /// <summary>
        /// Доступные марки кабелей
        /// </summary>
        public ObservableCollection<string> CabBrands
        {
            get => _cabBrands;
            set
            {
                _cabBrands = value;
                OnPropertyChanged(nameof(CabBrands));
            }
        }

        /// <summary>
        /// Запас по звуковому давлению
        /// </summary>
        public double ReserveSoundPressure
        {
            get => _reserveSoundPressure;
            set
            {
                _reserveSoundPressure = value;
                // Each node's distance-based sound pressure depends on this reserve, so every node
                // is refreshed before the status bar is rebuilt from their validation errors.
                NodesTableViewModel.LsNodes.ToList().ForEach(x => x.SoundPressByDist.Update());
                UpdateStatusBar();
                OnPropertyChanged(nameof(ReserveSoundPressure));
            }
        }

        /// <summary>
        /// Тип здания из выпадающей колонки list
        /// </summary>
        public string BuildingNoiseType
        {
            get => _buildingNoiseType;
            set
            {
                _buildingNoiseType = value;
                // The value must be one of the BuildingNoiseDict keys, or the indexer throws. For
                // example, choosing the entry that ends in "~ 85" sets BulidingNoise to 85 before
                // every node is refreshed.
                BulidingNoise = BuildingNoiseDict[_buildingNoiseType];
                NodesTableViewModel.LsNodes.ToList().ForEach(x => x.SoundPressByDist.Update());
                UpdateStatusBar();
            }
        }

        /// <summary>
        /// Фоновый шум по ГОСТ 12.1.003-2014 https://docs.cntd.ru/document/1200123547
        /// </summary>
        public double BulidingNoise { get; set; }

        /// <summary>
        /// Filled from the BuildingNoiseDict keys in the constructor, so it has the same entries in
        /// the dictionary's order.
        /// </summary>
        public List<string> BuildingNoiseTypes { get; set; }

        /// <summary>
        /// Библиотека кабелей
        /// </summary>
        public List<Cable> CablesLib { get; set; }

        /// <summary>
        /// Set to 1 in the constructor and not changed anywhere else in this class.
        /// </summary>
        public double DistToCalcPoint { get; set; }

        /// <summary>
        /// Сечения жил, для формирования выпадающего списка
        /// </summary>
        public List<string> CrossSectionCores => new List<string> {" Все "}.Concat(CablesLib.Where(x => x.Id != "0").Select(x => x.CrossSectionCore).Distinct()
            .Select(x => x).OrderBy(x => x).ToList()).ToList();

        /// <summary>
        /// Сечение жилы, выбранное в выпадающем списке
        /// </summary>
        public string CrossSectionCore
        {
            get => _crossSectionCore;
            set
            {
                _crossSectionCore = value;
                var curBrand = SelectedBrand;
                // " Все " is the sentinel for no filter. Any other value keeps only the cables
                // whose CrossSectionCore matches the text exactly.
                CabBrands = new ObservableCollection<string>(CablesLib.Where(x => _crossSectionCore == " Все " || x.CrossSectionCore == _crossSectionCore).Select(x => x.FullBrand).ToList());
                // If the previously chosen brand is filtered out, the first remaining brand is
                // chosen, and through the SelectedBrand setter it is applied to every wire. A null
                // brand is left as it is.
                if (curBrand != null && !CabBrands.Contains(curBrand))
                {
                    SelectedBrand = CabBrands.First();
                }
            }
        }


        /// <summary>
        /// Cleared after a calculation or a save. OnClose asks about saving while it is true, and
        /// OnFindWeakedColumnsInGroup keeps the value it had before the search.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges;
            set
            {
                _hasUnsavedChanges = value;
                OnPropertyChanged(nameof(HasUnsavedChanges));
            }
        }

        /// <summary>
        /// Наименования линий связи для выпадающего списка
        /// </summary>
        public List<string> LsNames => LsNamesDict.Values.ToList();

        /// <summary>
        /// Линия связи, для которой производится расчет
        /// </summary>
        public Ls CurLs { get; set; }

        /// <summary>
        /// Входное напряжение
        /// </summary>
        public double InputVoltage { get; set; }

        /// <summary>
        /// Напряжение на последнем участке
        /// </summary>
        public double OutputVoltage
        {
            get => _outputVoltage;
            set
            {
                _outputVoltage = value;
                OnPropertyChanged(nameof(OutputVoltage));
            }
        }

        /// <summary>
        /// Длина ЛС
        /// </summary>
        public double LsLength
        {
            get => _lsLength;
            set
            {
                _lsLength = value;
                OnPropertyChanged(nameof(LsLength));
            }
        }

        /// <summary>
        /// Запас кабеля
        /// </summary>
        public int ReserveCabLength
        {
            get => _reserveCabLength;
            set
            {
                _reserveCabLength = value;
                // Every wire's length includes the reserve, so all wires are recalculated. Export
                // is then disabled until CalcParams runs again and enables it.
                NodesTableViewModel.LsNodes.ToList().ForEach(x => x.PreviousWire.CalcLength());
                OnPropertyChanged(nameof(ReserveCabLength));
                IsExportEnable = false;
            }
        }

        #endregion
        
        /// <summary>
        /// Выполняет расчет параметров линии связи
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="startPoint">Точка прокладки кабеля</param>
        /// <returns>Возвращает false, когда возникла ошибка </returns>
        public bool CalcParams(List<Node> nodes, Point3d startPoint, Ls curLs, bool isSearchLsWithWeakedColumn = false)
        {
            //Проверим что нет петель
            if (Wire.RingSegment != null)
            {
                // In search mode the problem is only collected in ErrorInfo so that a batch over
                // many lines goes on without dialogs. In interactive mode the user gets a status
                // message and a prompt.
                if (isSearchLsWithWeakedColumn)
                {
                    ErrorInfo.Add("Ошибка расчета. У линии связи " + curLs.UserName + " в шлейфе обнаружена петля");
                }
                else
                {
                    var exMsg = "Ошибка расчета, в шлейфе обнаружена петля.";
                    StatBar =
                        new StatusBar(Status.Error,
                            exMsg,
                            true);
                    if (MessageBox.Show(
                            exMsg + " Показать первый сегмент петли?",
                            "Внимание",
                            MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                    {
                        // The window is unpinned before focusing, so the segment can be shown in
                        // the drawing.
                        if (Pinned)
                        {
                            Pinned = false;
                        }

                        // Wire.RingSegment is a static field, set during the wire-building done by
                        // FillNodeWires. Callers reset it to null just before each build, so it
                        // reflects only the line being processed.
                        Wire.RingSegment.Focuse();
                    }
                }

                return false;
            }

            // Any wire still carrying Cable.NoBrand stops the calculation. Resistance cannot be
            // computed without a cable brand.
            if (nodes.Any(x => x.PreviousWire.SelectedBrand == Cable.NoBrand))
            {
                if (isSearchLsWithWeakedColumn)
                {
                    ErrorInfo.Add("У линии связи " + curLs.UserName + " не на всех участках цепи назначена марка кабеля.");
                }
                else
                {
                    var exMsg = "Ошибка расчета, не на всех участках цепи назначена марка кабеля.";
                    StatBar = new StatusBar(Status.Error, exMsg, true);
                }
                // Each early return leaves the nodes' SubBranches and IsExportEnable as they were.
                return false;
            }

            // Чистим данные предыдущего расчета
            nodes.ForEach(x => x.SubBranches.Clear());

            // BranchCnt is shared static state in CalcHelper and is reset to 1 so that branch
            // numbering starts fresh for this calculation.
            IsExportEnable = true;
            CalcHelper.BranchCnt = 1;
            
            //Комбинация 1: продольный резистанс вч, с напряжениями на клеммах для колонок (без учета напряжений на клеммах)
            List<Node> resNodes1 = new List<Node>();
            CalcHelper.GetResistance(startPoint,
                new List<Wire>(),
                nodes.Select(x => x.PreviousWire).ToList(),
                resNodes1,
                nodes,
                null,
                InputVoltage, true);

            // Called between the passes so that the second traversal starts from reset wire state,
            // not the state left by the first pass.
            CalcHelper.ResetIsWatched(nodes.Select(x=>x.PreviousWire).ToList()); 
            //Комбинация 2: поперечный резистанс на нчастоте 1000 Гц с напряжениями на клеммах для колонок (с учетом напряжений на колоноках на чстоте 1000 Гц)
            List<Node> resNodes2 = new List<Node>();
            // The second pass takes the first pass's resNodes1 as its node input, so its voltages
            // build on the first pass's results.
            CalcHelper.GetResistance(startPoint,
                new List<Wire>(),
                nodes.Select(x => x.PreviousWire).ToList(),
                resNodes2,
                resNodes1, 
                InputVoltage,
                InputVoltage, true);

            CalcHelper.ResetIsWatched(nodes.Select(x => x.PreviousWire).ToList());

            // Only speech columns are kept; boxes, junction "XD" nodes and teleport nodes are
            // marked IsNotSpeachColumn and play no part in the output voltage or the
            // weakest-column search.
            var groups = resNodes2.Where(x => !x.IsNotSpeachColumn).ToList();

            // Output voltage is the lowest column voltage, rounded to 2 places. For example,
            // columns at 97.314 V and 95.128 V give 95.13 V.
            OutputVoltage = groups.Any()
                ? Math.Round(groups.Min(x => x.Voltage), 2)
                : 0;

            // Returns false when no speech column is present, even though the resistance passes
            // have already run.
            if (!groups.Any())
            {
                if (isSearchLsWithWeakedColumn)
                {
                    ErrorInfo.Add("На линии связи " + curLs.UserName + " не найдено подходящих громкоговорителей.");
                }
                else
                {
                    MessageBox.Show("На линии связи " + curLs.UserName + " не найдено подходящих громкоговорителей. Расчет уровня звукового давления производится только для речевого оборудования тм Sonar. \nПримечание: систему оповещения 3 типа можно построить так же с использованием адресного оборудования тм Рубеж (МРО-2М + речевые громкоговорители)", "Внимание",
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    StatBar = new StatusBar(Status.Error, "На линии связи " + curLs.UserName + " не найдено подходящих громкоговорителей.", true);
                }

                return false;
            }

            //находим и заполняем которые не удовлетв. по мощности звуковое давление

            if (!isSearchLsWithWeakedColumn)
            {
                var candUnsufficientPowerList = new List<Node>();
                // Columns are grouped by brand and then by power. For example, brand A with 3 W
                // columns at 90 and 88 dB and a 6 W column at 93 dB yields two candidates: the 88
                // dB one at 3 W and the 93 dB one at 6 W.
                foreach (var brandGroup in groups.GroupBy(x=>x.Brand).ToDictionary(x => x.Key, x => x.ToList()))
                {
                    candUnsufficientPowerList.AddRange(brandGroup.Value.GroupBy(x=>x.Power.Value).Select(y=>y.OrderBy(x=>x.SoundPress1M).First()));
                }

                if (candUnsufficientPowerList.Any())
                {
                    // The candidate with the lowest Power.Value gets the Rechecked status; in the
                    // example above that is the 3 W column. All other candidates get Unnecessary.
                    var worsFirstCol = candUnsufficientPowerList.OrderBy(x => x.Power.Value).First();
                    foreach (var col in candUnsufficientPowerList)
                    {
                        // Update runs before SetErrInfo so that the new info is attached to a
                        // refreshed parameter.
                        col.Power.Update();
                        if (col == worsFirstCol)
                        {
                            col.Power.SetErrInfo("Минимальный уровень звукового давления на 1 м. среди оповещателей " + col.Brand + " " + col.Power.Value + " Вт. \nМинимальное звуковое давление среди всех колонок линий связи.", Status.Rechecked, "");
                        }
                        else
                        {
                            col.Power.SetErrInfo("Минимальный уровень звукового давления на 1 м. среди оповещателей " + col.Brand + " " + col.Power.Value + " Вт", Status.Unnecessary, "");
                        }
                    }
                }

                // Rebuilt only in interactive mode; a batch search sets its own status text when
                // it finishes.
                UpdateStatusBar();
            }

            return true; // Расчет успешно произведен
        }

        /// <summary>
        /// Обновляет информацию о статусе расчета в статус баре
        /// </summary>
        public void UpdateStatusBar()
        {
            //если в колонках есть ошибки, их отображаем в статус баре

            var paramsWithError = NodesTableViewModel.LsNodes
                .SelectMany(x => x.ValidationParameters)
                .Where(x => x.ErrorShortDescr.Trim() != string.Empty);

            // Distinct descriptions are kept, so two columns with the same short error appear only
            // once in the status text.
            var errShortDescr = paramsWithError.Select(x => x.ErrorShortDescr).Distinct();

            // Any non-blank ErrorShortDescr on any node's validation parameters makes the status
            // an error. Only when there are none is success reported.
            StatBar = errShortDescr.Any() ?
                new StatusBar(Status.Error, "Возникшие ошибки: " +
                                            string.Join(", ", errShortDescr.ToArray()) +
                                            ". Наведите курсор на рамку с ошибкой.", true) :
                new StatusBar(Status.Ok, "Расчет произведен без ошибок", true);
        }

        /// <summary>
        /// Main equipment of the line shown in the table. OnFindWeakedColumnsInGroup changes it for
        /// each line it processes.
        /// </summary>
        public ModulesLibrary.Items.Equip.BaseFullEquipment CurMainEquip { get; set; }
        /// <summary>
        /// Обработка события для кнопки пересчета
        /// </summary>
        public void OnRecalcDropVoltage()
        {
            // Recalculates the existing table nodes in place without rebuilding them from the
            // drawing, so manual edits made in the table are kept.
            BackupHelper.IsBackupCreationEnabled = false;
            StatBar.Reset();

            // Looks up the flagged main equipment again from CurLs instead of using CurMainEquip,
            // and returns silently if there is none.
            var curMainEquip = CurLs.GetEquipments("", false)
                .FirstOrDefault(x => x.IsSonarMainEquip);

            if (curMainEquip==null)
                return;
            var nodes = NodesTableViewModel.LsNodes.ToList();
            // Only a successful calculation refreshes the table, by clearing it and inserting the
            // same node objects again so that bound views pick up the new values.
            if (CalcParams(nodes, curMainEquip.InsertPoint, CurLs))
            {
                NodesTableViewModel.LsNodes.Clear();
                NodesTableViewModel.LsNodes.InsertRange(0, nodes);
            }
            BackupHelper.IsBackupCreationEnabled = true;
        }

        /// <summary>
        /// Rebuilds the selected line from the drawing: it recalculates lengths, collects nodes,
        /// builds the wire tree and runs the first calculation.
        /// </summary>
        public void OnFirstCalcDropVoltage()
        {
            BackupHelper.IsBackupCreationEnabled = false;
            IsExportEnable = false;

            StatBar.Reset();
            NodesTableViewModel.LsNodes.Clear();

            // Maps the display name back to its key. If no entry matches, Key is null and the Read
            // below decides the outcome.
            var lsName = LsNamesDict.FirstOrDefault(x => x.Value == SelectedLsName).Key;

            // Accurate lengths are recalculated in the line database before the line is read, so
            // that the segments read next carry them.
            GenLsHelper.CalcLsLengthAccurate(GlobalNames.LsDbFilePath, new List<string>
            {
                lsName
            });
            CurLs = GenXmlHelper.Read(lsName, true, true);

            // A missing line is reported with an Ok status and a message, not as an error.
            if (CurLs == null)
            {
                StatBar = new StatusBar(Status.Ok, "Линия связи " + SelectedLsName + " не найдена на чертеже", true);
                return;
            }

            var dbFittingsPositionInfos = GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath);
            var curLsEq = CurLs.GetEquipments("", true);

            //Для тех устройств, которые соединены с ЛС несколькими сегментами, суммируем вертикальные длины.
            foreach (var equip in curLsEq.OfType<BaseFullEquipment>())
            {
                // Restricts the equipment's connected segments to this line's segments. The
                // equipment's vertical length is then added to each of them, so a device on two
                // segments adds its height to both.
                equip.FilterSegments = CurLs.Segments;
                equip.ConnectedLsSegments.ForEach(x => x.VertLength += equip.VertLength);
            }

            // A line without the flagged main equipment has no start point for the wire tree, so
            // the method stops here after resetting the flags.
            CurMainEquip =
                curLsEq.FirstOrDefault(x => x.IsSonarMainEquip) as BaseFullEquipment;
            if (CurMainEquip == null)
            {
                StatBar = new StatusBar(Status.Error, "Не найдена подключенная стойка/моноблок Sonar", true);
                HasUnsavedChanges = false;
                BackupHelper.IsBackupCreationEnabled = true;
                return;
            }

            //Формируем список колонок
            var nodesNew =
                curLsEq.OfType<SpeachColumn>().Select(x => new Node(x.Handle, x.Brand, x.DwgId,
                        x.FirstPositionName, x.InsertPoint, x.Spl, x.PowerValues, x.Power))
                    .ToList();
            //Добавляем из коробок 
            nodesNew.AddRange(dbFittingsPositionInfos.Select(x =>
                new Node(x.Handle, "none", x.DwgId, x.ModelPositName(),
                    x.InsertPoint, 0, null, 0, null, true)));

            //Добавляем узлы из вершин, к-е могут образовываться из неравноудаленных сегментов. 
            var nodesInsertPoints = nodesNew.Select(x => x.InsertPoint);

            //Узлы со словом XD, к-е называются по коордитане   
            var nodesNewGen = CurLs.Segments.SelectMany(x => new List<Point3d>
                {x.Line.StartPoint, x.Line.EndPoint}.Select(y => new Point3d(Math.Round(y.X, 5), Math.Round(y.Y, 5), 0)))
                .GroupBy(x => x).Where(x => x.Count() > 2 && !nodesInsertPoints.Contains(x.Key)).Select(x => new Node(
                    x.Key.ToString(), "none",
                    CurLs.Segments.First(y => y.Line.StartPoint.IsToleranEqualTo(x.Key) ||
                                              y.Line.EndPoint.IsToleranEqualTo(x.Key)).DwgId, "XD",
                    x.Key, 0, null, 0, null, true)).ToList();
            // Junction nodes come from segment endpoints rounded to 5 decimals with Z dropped. A
            // point shared by more than two endpoints, for example three segments meeting at
            // (10,5), becomes an "XD" node named by its coordinates, unless a device or box
            // already sits there. Two segments simply chained at a point give a count of 2 and no
            // node.
            nodesNew.AddRange(nodesNewGen);

            // Teleports grouped per key. The same result is later handed to FillNodeWires.
            var telepInsertPoints = CurLs.GetTeleports(true);

            foreach (var teleps in telepInsertPoints)
            {
                var telepInRows = teleps.Value.Where(x => x.ConnectedLsSegments.Intersect(CurLs.Segments).Any())
                    .OrderBy(x => x.Distance).ToList();

                // Only runs of more than two connected teleports matter. Sorted by Distance, the
                // first and last are dropped and the ones in between become "telep" nodes; 4
                // teleports give 2 nodes, while 2 or fewer give none.
                if (telepInRows.Count > 2)
                {
                    telepInRows.Remove(telepInRows.First());
                    telepInRows.Remove(telepInRows.Last());
                    //добавляем узлы фиктивные для промежуточных теплений.
                    foreach (var teleport in telepInRows)
                    {
                        nodesNew.Add(new Node(teleport.InsertPoint.ToString(), "telep", teleport.DwgId, "XD",
                            teleport.InsertPoint, 0, null, 0, null, true));
                    }
                }
            }

            List<Node> resNodes = new List<Node>();

            // Counts the segments that touch the main equipment's insert point.
            var mainEqInList = CurLs.Segments.Count(x =>
                x.Line.StartPoint.IsToleranEqualTo(CurMainEquip.InsertPoint) ||
                x.Line.EndPoint.IsToleranEqualTo(CurMainEquip.InsertPoint));

            var copyOfSegms = new List<LsSegment>(CurLs.Segments);

            var wire = new Wire(CurMainEquip.InsertPoint) { BranchName = "Branch_1" };

            // With more than one segment leaving the main equipment, a zero-length fake segment at
            // its insert point becomes the start of the wire. A node for the main equipment is
            // placed first in both lists. With a single segment, the wire starts from that segment
            // directly.
            if (mainEqInList > 1)
            {
                //Добавляем сегмент-фейк для главного оборудования
                var segmFake = new LsSegment(CurLs.Name, CurLs.UserName, CurLs.Type, "", CurLs.Segments.First().IdDescr,
                    "","", CurMainEquip.DwgId)
                {
                    Line = new LineSegment3d(CurMainEquip.InsertPoint, CurMainEquip.InsertPoint),
                    IsFake = true
                };

                wire.SegmBetweenNodes.Add(segmFake);

                var nodeMainEquip = new Node(CurMainEquip.Handle, "none",
                    CurMainEquip.DwgId, CurMainEquip.FirstPositionName,
                    CurMainEquip.InsertPoint, 0, null, 0, null, true);

                nodesNew.Insert(0, nodeMainEquip);
                copyOfSegms.Insert(0, segmFake);
            }

            // Both statics are reset before FillNodeWires, so branch numbering and loop detection
            // reflect only this line.
            CalcHelper.BranchCnt = 1;
            Wire.RingSegment = null;

            //формируем список проводов
            CalcHelper.FillNodeWires(CurLs.Name, telepInsertPoints, CurMainEquip.InsertPoint, wire,
                new List<LsSegment>(), copyOfSegms, resNodes, nodesNew);

            HasUnsavedChanges = false;
            // The table is filled before CalcParams, so even a failed calculation still shows the
            // built nodes.
            NodesTableViewModel.LsNodes.InsertRange(0, resNodes);

            // On success the table is cleared and refilled with the same nodes to push the
            // computed values to the view.
            if (CalcParams(resNodes, CurMainEquip.InsertPoint, CurLs))
            {
                NodesTableViewModel.LsNodes.Clear();
                NodesTableViewModel.LsNodes.InsertRange(0, resNodes);
            }

            if (NodesTableViewModel.LsNodes.Any())
            {
                // If every wire shares one brand, that brand is shown as selected. A mixed line
                // sets null, which leaves each wire's brand unchanged.
                var firstBrand = NodesTableViewModel.LsNodes.First().PreviousWire.SelectedBrand;
                SelectedBrand = NodesTableViewModel.LsNodes.Select(x => x.PreviousWire)
                    .All(x => x.SelectedBrand == firstBrand)
                    ? firstBrand
                    : null;
            }
            
            HasUnsavedChanges = false;
            BackupHelper.IsBackupCreationEnabled = true;
        }

        /// <summary>
        /// The group search needs at least two lines in LsNamesDict; with one line it is disabled.
        /// </summary>
        public bool CanFindWeakedColumnsInGroup(object parameter) => LsNamesDict.Count > 1;

        /// <summary>
        /// Runs the full build and calculation for every other line in LsNamesDict, adds the
        /// current table's speech columns, and reports the weakest columns per brand and power
        /// across the whole set.
        /// </summary>
        public void OnFindWeakedColumnsInGroup()
        {
            BackupHelper.IsBackupCreationEnabled = false;

            // Kept so that the open line's state can be put back once the per-line processing,
            // which overwrites shared properties, is done.
            var curHasUnsavedChanges = HasUnsavedChanges;
            var curMainEquipOpen = CurMainEquip;
            var lsNames = LsNamesDict.Keys.ToList();
            
            // The open line is taken out of the list because its nodes come from the current table
            // below, not from a rebuild.
            if (CurLs != null && lsNames.Contains(CurLs.Name))
            {
                lsNames.Remove(CurLs.Name);
            }

            GenLsHelper.CalcLsLengthAccurate(GlobalNames.LsDbFilePath, lsNames);

            // Lines that cannot be read come back as null entries and are skipped inside the loop.
            var lsList = GenXmlHelper.GetLsList(lsNames, true, true);

            // ErrorInfo collects the errors of every line; CalcParams adds to it in search mode.
            ErrorInfo.Clear();
            var dbFittingsPositionInfos = GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath);

            var resList = new List<Node>();
            var resCnt = 0;
            // Loaded once and passed to each line's GetTeleports, instead of being reloaded for
            // each line.
            var allTeleports = GenFittingHelper.GetAllTeleports();
            foreach (var curLs in lsList)
            {
                // Uses the null-conditional because curLs may be null. The null check that skips
                // such entries comes right after.
                var curLsEq = curLs?.GetEquipments("", true);
                if (curLs == null)
                    continue;

                //Для тех устройств, которые соединены с ЛС несколькими сегментами, суммируем вертикальные длины.
                foreach (var equip in curLsEq.OfType<BaseFullEquipment>())
                {
                    equip.FilterSegments = curLs.Segments;
                    equip.ConnectedLsSegments.ForEach(x => x.VertLength += equip.VertLength);
                }

                // This overwrites CurMainEquip for each line processed; the open line's value is
                // put back at the end of the search.
                CurMainEquip = curLsEq.FirstOrDefault(x => x.IsSonarMainEquip) as BaseFullEquipment;
                if (CurMainEquip == null)
                {
                    ErrorInfo.Add("У линии связи " + curLs.UserName + " не найдена подключенная стойка/моноблок Sonar.");
                    continue;
                }

                var nodesNew =
                    curLsEq.OfType<SpeachColumn>().Select(x => new Node(x.Handle, x.Brand, x.DwgId,
                            x.FirstPositionName, x.InsertPoint, x.Spl, x.PowerValues, x.Power))
                        .ToList();

                //Добавляем из коробок 
                nodesNew.AddRange(dbFittingsPositionInfos.Select(x =>
                    new Node(x.Handle, "none", x.DwgId, x.ModelPositName(),
                        x.InsertPoint, 0, null, 0, null, true)));
                //Добавляем узлы из вершин, к-е могут образовываться из неравноудаленных сегментов. 
                var nodesInsertPoints = nodesNew.Select(x => x.InsertPoint);
                
                // Same junction rule as in OnFirstCalcDropVoltage: a rounded endpoint shared by
                // more than two segment ends, without an existing node, becomes an "XD" node.
                var nodesNewGen = curLs.Segments.SelectMany(x => new List<Point3d>
                    {x.Line.StartPoint, x.Line.EndPoint}.Select(y => new Point3d(Math.Round(y.X, 5), Math.Round(y.Y, 5), 0)))
                    .GroupBy(x => x).Where(x => x.Count() > 2 && !nodesInsertPoints.Contains(x.Key)).Select(x => new Node(
                        x.Key.ToString(), "none",
                        curLs.Segments.First(y => y.Line.StartPoint.IsToleranEqualTo(x.Key) ||
                                                  y.Line.EndPoint.IsToleranEqualTo(x.Key)).DwgId, "XD",
                        x.Key, 0, null, 0, null, true)).ToList();
                nodesNew.AddRange(nodesNewGen);

                var telepInsertPoints = curLs.GetTeleports(true, null, allTeleports);

                foreach (var teleps in telepInsertPoints)
                {
                    var telepInRows = teleps.Value.Where(x => x.ConnectedLsSegments.Intersect(curLs.Segments).Any())
                        .OrderBy(x => x.Distance).ToList();

                    // Intermediate teleports only: after sorting by Distance the two outermost are
                    // removed, so 5 connected teleports yield 3 nodes.
                    if (telepInRows.Count > 2)
                    {
                        telepInRows.Remove(telepInRows.First());
                        telepInRows.Remove(telepInRows.Last());
                        //добавляем узлы фиктивные для промежуточных теплений.
                        foreach (var teleport in telepInRows)
                        {
                            nodesNew.Add(new Node(teleport.InsertPoint.ToString(), "telep", teleport.DwgId, "XD",
                                teleport.InsertPoint, 0, null, 0, null, true));
                        }
                    }
                }

                List<Node> resNodes = new List<Node>();

                var wire = new Wire(CurMainEquip.InsertPoint) { BranchName = "Branch_1" };

                var mainEqInList = curLs.Segments.Count(x =>
                    x.Line.StartPoint.IsToleranEqualTo(CurMainEquip.InsertPoint) ||
                    x.Line.EndPoint.IsToleranEqualTo(CurMainEquip.InsertPoint));
                var copyOfSegms = new List<LsSegment>(curLs.Segments);

                // Same fake start segment as in the single-line build, used when more than one
                // segment touches the main equipment.
                if (mainEqInList > 1)
                {
                    //Добавляем сегмент-фейк для главного оборудования
                    var segmFake = new LsSegment(curLs.Name, curLs.UserName, curLs.Type, "",
                        curLs.Segments.First().IdDescr,"", "", CurMainEquip.DwgId)
                    {
                        Line = new LineSegment3d(CurMainEquip.InsertPoint, CurMainEquip.InsertPoint),
                        IsFake = true
                    };

                    wire.SegmBetweenNodes.Add(segmFake);

                    var nodeMainEquip = new Node(CurMainEquip.Handle, "none",
                        CurMainEquip.DwgId, CurMainEquip.FirstPositionName,
                        CurMainEquip.InsertPoint, 0, null, 0, null, true);
                    nodesNew.Insert(0, nodeMainEquip);
                    copyOfSegms.Insert(0, segmFake);
                }

                CalcHelper.BranchCnt = 1;
                Wire.RingSegment = null;

                CalcHelper.FillNodeWires(curLs.Name, telepInsertPoints, CurMainEquip.InsertPoint, wire,
                    new List<LsSegment>(), copyOfSegms, resNodes, nodesNew);


                // Search mode sends failures to ErrorInfo without dialogs and skips the
                // Rechecked/Unnecessary marking. Only lines that calculate successfully add their
                // speech columns and increase resCnt.
                if (CalcParams(resNodes, CurMainEquip.InsertPoint, curLs, isSearchLsWithWeakedColumn: true))
                {
                    resList.AddRange(resNodes.Where(x => !x.IsNotSpeachColumn));
                    resCnt++;
                }
            }

            // The open line's table always counts as one result, even when it is empty, which is
            // why the final check compares against lsList.Count + 1.
            if (NodesTableViewModel.LsNodes != null)
            {
                resList.AddRange(NodesTableViewModel.LsNodes.Where(x => !x.IsNotSpeachColumn));
                resCnt++;
            }


            // Shows the per-line errors collected so far before the weakest-column summary is
            // built.
            ErrorInfo.ShowErrorsIfHas("Найдены ошибки. Линии связи в которых произошла ошибка не учитываются при поиске", true, false);
            //находим наиболее слабые колонки (минимально удовлетворяющие по мощности звуком давлением в группе).
            if (resList.Any())
            {
                var candStopList = new List<Node>();
                // Same selection as in CalcParams: per brand and per power, the column with the
                // lowest SoundPress1M. Here it runs across all successfully processed lines
                // together.
                foreach (var brandGroup in resList.GroupBy(x => x.Brand).ToDictionary(x => x.Key, x => x.ToList()))
                {
                    candStopList.AddRange(brandGroup.Value.GroupBy(x => x.Power.Value).Select(y => y.OrderBy(x => x.SoundPress1M).First()));
                }

                if (candStopList.Any())
                {
                    foreach (var col in candStopList)
                    {
                        // The line name comes from the first segment of the column's incoming
                        // wire, so each reported column names the line it belongs to.
                        ErrorInfo.Add("В линии связи " + col.PreviousWire.SegmBetweenNodes.First().UserLsName + " у колонки " + col.Name +
                        " уровень звукового давления, миним. среди оповещателей " + col.Brand + " " + col.Power.Value + " Вт, равно " + Math.Round(col.SoundPress1M, 2) + " дБА");
                    }
                }

                ErrorInfo.ShowErrorsIfHas("\n Информация по колонкам с миним. уровнем"
                + " звукового давления на 1 м среди групп по мощности и марке", true, true);

            }

            // For example, with 3 other lines read and all calculated, resCnt is 3 + 1 = 4, which
            // equals lsList.Count + 1 and gives the Ok status. Any line that failed or was skipped
            // makes it an error.
            StatBar = resCnt == lsList.Count + 1 ? new StatusBar(Status.Ok, "Поиск успешно произведен для всех выбранных линий связи", isAppend: true)
                : new StatusBar(Status.Error, "Поиск произведен не для всех выбранных линий связи", isAppend: true);
            // Puts back the open line's unsaved flag and main equipment, so a later OnSaveLs
            // compares against the right equipment handle.
            HasUnsavedChanges = curHasUnsavedChanges;
            CurMainEquip = curMainEquipOpen;
            BackupHelper.IsBackupCreationEnabled = true;
        }


        /// <summary>
        /// Максимизация окна
        /// </summary>
        private void OnMaximize(Window window)
        {
            if (window == null)
            {
                return;
            }

            // Toggles only between Normal and Maximized. A minimized window, being not Normal,
            // goes to Normal.
            window.WindowState = window.WindowState == System.Windows.WindowState.Normal ?
                System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Свернуть окно
        /// </summary>
        private void OnMinimized() => WindowState = System.Windows.WindowState.Minimized;


        /// <summary>
        /// Закрытие окна
        /// </summary>
        private void OnClose(Window window)
        {
            // On Yes it saves and then closes, on No it closes without saving, and on Cancel it
            // returns before any state is written.
            BackupHelper.IsBackupCreationEnabled = false;
            //если ЛС не сохранена, то сохраняем с подтверждением у пользователя.
            if (this.HasUnsavedChanges && CurLs != null)
            {
                var saveRes = MessageBox.Show(
                    "Для линии связи " + CurLs.UserName +
                    " не все изменения были сохранены на чертеж. Сохранить изменения?", "Внимание",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                if (MessageBoxResult.Yes == saveRes)
                {
                    OnSaveLs();
                }
                else if (MessageBoxResult.Cancel == saveRes)
                {
                    return;
                }
            }

            //сериализация для сохранения состояния модуля
            if (File.Exists(GlobalNames.DropVoltageModuleStatePath))
            {
                // The existing state file is deleted before the new one is written.
                File.Delete(GlobalNames.DropVoltageModuleStatePath);
            }

            // Only the cable temperature is saved; the constructor reads this file back on the
            // next start.
            BinarySerializer.Save(new DropVoltageSaveParams(CabTemper), GlobalNames.DropVoltageModuleStatePath);

            var cablesDoc = XDocument.Load(GlobalNames.CablesLibFilePath);
            var reserveAttr = cablesDoc.Elements("Cables").First().Attribute("reserve");
            // The reserve length is written back into the cable library only if the attribute
            // exists. Otherwise the file is left untouched.
            if (reserveAttr != null)
            {
                reserveAttr.Value = ReserveCabLength.ToString();
                cablesDoc.Save(GlobalNames.CablesLibFilePath);
            }

            // The null-conditional lets the command run without a window parameter: the state is
            // still saved, and only the close is skipped.
            window?.Close();
            BackupHelper.IsBackupCreationEnabled = true;
        }


        /// <summary>
        /// Minimizes this window through the bound WindowState when the host application's main
        /// window is minimized. Restoring the host does not restore this window.
        /// </summary>
        private void OnMainWindowSized(object sender, EventArgs e)
        {
            if (Application.MainWindow.WindowState == Autodesk.AutoCAD.Windows.Window.State.Minimized)
            {
                WindowState = System.Windows.WindowState.Minimized;
            }
        }
        #region base свойства
        public StatusBar StatBar
        {
            get => this._statBar;
            set
            {
                this._statBar = value;
                this.OnPropertyChanged(nameof(StatBar));
            }
        }

        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                OnPropertyChanged(nameof(WindowState));
            }
        }

        public Thickness Thickness
        {
            get { return _thickness; }
            set
            {
                _thickness = value;
                OnPropertyChanged(nameof(Thickness));
            }
        }

        #endregion

        /// <summary>
        /// Наименование линии связи из дропдаун списка
        /// </summary>
        public string SelectedLsName
        {
            get => _selectedLsName;
            set
            {
                _selectedLsName = value;
                OnPropertyChanged(nameof(SelectedLsName));
            }
        }
        /// <summary>
        /// Maps line keys, as used by GenXmlHelper.Read and GenLsHelper, to the display names shown
        /// in the dropdown. It is static and must be filled before the view model is constructed.
        /// </summary>
        public static Dictionary<string, string> LsNamesDict { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Holds the state restored in the constructor; OnClose saves a new instance built from
        /// CabTemper instead of this object.
        /// </summary>
        public DropVoltageSaveParams DropVoltageSaveParams { get; set; }
    }
}
