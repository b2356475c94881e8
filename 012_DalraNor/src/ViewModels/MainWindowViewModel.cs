/*
 * View model of the export window. It holds the chosen formats, file name and folder, and enables
 * the export command only when these are usable. On export it runs the Word, Excel and AutoCAD
 * exporters in that order over CableJournalViewModel.Current's items. The constructor publishes
 * itself in the static Current, which NpoiWorker uses to report its result. The Excel export runs
 * on its own thread and reports on its own, so the final status and folder prompt here are skipped
 * whenever xlsx is selected.
 */
using Common.Helpers;
using Common.Helpers.AutoCad;
using Common.WPF;
using ModulesLibrary.utils;
using DalraNor.Helpers;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace DalraNor.ViewModels
{
    internal class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Must be assigned before the view model is created, because Path.Combine in the
        /// constructor throws on null.
        /// </summary>
        public static string CurrentProjectPath { get; set; }
        public static MainWindowViewModel Current;
        private string _errorsCount;
        private WindowState _windowState;

        #region Export properties

        /// <summary>
        /// These plain auto-properties raise no change notification; OnBrowseFolder raises it for
        /// ExportPath by hand.
        /// </summary>
        public string ExportFileName { get; set; }
        public string ExportPath { get; set; }

        public bool ExportXlsx { get; set; }

        public bool ExportAutoCad { get; set; }

        public bool ExportDoc { get; set; }

        #endregion Export properties

        public RelayCommand ExportCommand { get; set; }
        public RelayCommand BrowseFolderCommand { get; set; }

        public MainWindowViewModel()
        {
            Current = this;
            ProgBar = new ProgressBar();
            ExportCommand = new RelayCommand(OnExport, CanExport);
            BrowseFolderCommand = new RelayCommand(OnBrowseFolder);
            ExportFileName = "Кабельный журнал";
            ExportPath = Path.Combine(CurrentProjectPath, "Docs");
            StatBar = new StatusBar(Status.Info, "Текущий проект: " + CurrentProjectPath, true);
            WindowState = WindowState.Normal;
        }

        private StatusBar _statBar;

        public StatusBar StatBar
        {
            get { return _statBar; }
            set
            {
                _statBar = value;
                OnPropertyChanged(nameof(StatBar));
            }
        }

        public ProgressBar ProgBar { get; set; }

        #region Export

        private void OnBrowseFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Выберите папку для экспорта:";
                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    ExportPath = dialog.SelectedPath;
                    // Needed because ExportPath has no notifying setter, so bound controls would
                    // otherwise not show the chosen folder.
                    OnPropertyChanged("ExportPath");
                }
            }
        }

        private bool CanExport()
        {
            // True only when at least one format is chosen and both name and folder contain a
            // non-whitespace character. The IsNullOrWhiteSpace checks already cover the
            // IsNullOrEmpty ones.
            if (ExportDoc || ExportAutoCad || ExportXlsx)
            {
                if (!string.IsNullOrEmpty(ExportFileName) && !string.IsNullOrEmpty(ExportPath) &&
                    !string.IsNullOrWhiteSpace(ExportFileName) && !string.IsNullOrWhiteSpace(ExportPath))
                {
                    return true;
                }
            }
            return false;
        }
        private void ExportXls()
        {
            NpoiWorker.Export(ExportPath, ExportFileName + ".xlsx", CableJournalViewModel.Current.CableJournalItems);
        }

        private void OnExport()
        {
            // Becomes false only when the AutoCAD export fails; Word and Excel outcomes do not
            // change it.
            var exportStatus = true;
            StatBar.Status = Status.Working;
            if (ExportDoc)
            {
                StatBar.Message = "Экспорт в doc";
                // Asks before overwriting an existing file; answering No skips this format and
                // marks the status cancelled.
                if (File.Exists(Path.Combine(ExportPath, ExportFileName + ".doc")))
                {
                    if (MessageBoxResult.Yes ==
                        MessageBox.Show($"Перезаписать файл {Path.Combine(ExportPath, ExportFileName + ".doc")}",
                            "Файл с таким именем уже существует.", MessageBoxButton.YesNo,
                            MessageBoxImage.Warning))
                    {
                        DocWorker.Export(ExportPath, ExportFileName + ".doc", CableJournalViewModel.Current.CableJournalItems);
                    }
                    else
                    {
                        StatBar.Status = Status.Cancelled;
                    }
                }
                else
                {
                    DocWorker.Export(ExportPath, ExportFileName + ".doc", CableJournalViewModel.Current.CableJournalItems);
                }
            }

            if (ExportXlsx)
            {
                StatBar.Message = "Экспорт в xlsx";
                if (File.Exists(Path.Combine(ExportPath, ExportFileName + ".xlsx")))
                {
                    if (MessageBoxResult.Yes ==
                        MessageBox.Show($"Перезаписать файл {Path.Combine(ExportPath, ExportFileName + ".xlsx")}",
                            "Файл с таким именем уже существует.", MessageBoxButton.YesNo,
                            MessageBoxImage.Warning))
                    {
                        // Started without waiting, so the code below runs while the workbook may
                        // still be written.
                        new Thread(ExportXls).Start();
                    }
                    else
                    {
                        StatBar.Status = Status.Cancelled;
                    }
                }
                else
                {
                    new Thread(ExportXls).Start();
                }
            }

            if (ExportAutoCad)
            {
                StatBar.Message = "Экспорт в AutoCAD";
                WindowState = WindowState.Minimized;
                // A false result from AutocadCommand.Execute, passed through CsvWorker.Export,
                // turns the whole export into an error.
                if (!CsvWorker.Export(CableJournalViewModel.Current.CableJournalItems))
                {
                    StatBar = new StatusBar(Status.Cancelled, "Ошибка экспорта в AutoCAD", true);
                    exportStatus = false;
                }
            }

            // With xlsx selected, the Excel thread sets the final status itself, so success is
            // reported here only for the other formats. An AutoCAD failure is reported regardless.
            if (!exportStatus)
            {
                StatBar = new StatusBar(Status.Cancelled, "Ошибка экспорта.", true);
            }
            else if (!ExportXlsx)
            {
                StatBar = new StatusBar(Status.Complete, "Экспорт завершен.", true);
            }

            // For the same reason, the Excel thread offers to open the folder itself, so this
            // prompt is shown only for a Word export without xlsx.
            if (ExportDoc && !ExportXlsx)
            {
                if (
                    MessageBoxResult.Yes == MessageBox.Show("Открыть папку с результатами экспорта?", "Внимание", MessageBoxButton.YesNo,
                        MessageBoxImage.Question))
                {
                    Process.Start(ExportPath);
                }
            }
        }
        #endregion Export

        public string ErrorsCount
        {
            get { return _errorsCount; }
            set
            {
                _errorsCount = value;
                OnPropertyChanged(nameof(ErrorsCount));
            }
        }

        /// <summary>
        /// Raises change notification so that a bound window follows the value, including the
        /// Minimized state set during the AutoCAD export.
        /// </summary>
        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                OnPropertyChanged(nameof(WindowState));
            }
        }
    }
}
