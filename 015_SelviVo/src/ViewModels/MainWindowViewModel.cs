/*
 * Holds the main window's export settings and runs the export. The view binds to auto-properties
 * that raise no change notifications themselves, so each handler calls OnPropertyChanged after
 * writing ExportPath, Status or StatusMessage. ExportCommand is enabled by CanExport and runs
 * OnExport. OnExport writes SpecificationsViewModel.Current.Specifications in turn to xlsx, doc
 * and XML files named ExportFileName in ExportPath, then hands it to CsvWorker for AutoCAD. The
 * static CurrentProjectPath must be set before this view model is constructed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using Common.WPF;
using ModulesLibrary.utils;
using SelviVo.Helpers;
using MessageBox = System.Windows.MessageBox;

namespace SelviVo.ViewModels
{
    /// <summary>
    /// Plain data for one specification row, with no logic of its own. Reserve and Mass are
    /// nullable, so a row may lack them.
    /// </summary>
    public class SpecificationItem
    {
        public int Order { get; set; } //Порядок отрисовки
        public string Article { get; set; } //Децимальный номер
        public string Name { get; set; } //Наименование
        public string Handle { get; set; } //Обозначение
        public string Brand { get; set; } //Бренд
        public string Manufacturer { get; set; } //Производитель
        public string Units { get; set; } //Ед. измерения
        public int? Reserve { get; set; } //Запас
        public int Quantity { get; set; } //Количество
        public double? Mass { get; set; } //масса
        public int Category { get; set; } //Категория
        public string UgoName { get; set; }
        public bool IsCategory { get; set; }
        public bool IsRegion { get; set; }
        public bool IsWire { get; set; } //Провод 
        public int CatId { get; set; } //Id категория в котором лежит модуль
        public bool IsSpecDel { get; set; }
        public List<string> AkbInfo { get; set; } //Данные по доп. АКБ
        public List<string> HaspInfo { get; set; }
    }


    /// <summary>
    /// Окно всей программы спецификации RCPD
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Static so App can set it before this view model exists. The constructor reads it to
        /// build the default ExportPath and status text.
        /// </summary>
        public static string CurrentProjectPath { get; set; }

        public RelayCommand ExportCommand { get; set; } //Кнопка Экспортировать
        public RelayCommand BrowseFolderCommand { get; set; } //Кнопка обзор
        private WindowState _windowState;

        /// <summary>
        /// Defaults are the file name "Спецификация" and the Docs folder under the project (C:\P
        /// gives C:\P\Docs). No format is selected, so CanExport stays false until one is ticked.
        /// </summary>
        public MainWindowViewModel()
        {
            ExportCommand = new RelayCommand(OnExport, CanExport);
            BrowseFolderCommand = new RelayCommand(OnBrowseFolder);
            ExportFileName = "Спецификация";
            ExportPath = Path.Combine(CurrentProjectPath, "Docs");
            StatusMessage = "Текущий проект: " + CurrentProjectPath;
            Status = Status.None;
        }

        private void OnBrowseFolder()
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = "Выберите папку для экспорта:";
                // Cancel keeps the previous ExportPath. Only a confirmed choice replaces it, and
                // the notification makes the bound view show the new path.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                ExportPath = dlg.SelectedPath;
                OnPropertyChanged(() => ExportPath);
            }
        }

        /// <summary>
        /// True only when at least one of the four formats is chosen and both the file name and the
        /// folder contain a non-whitespace character. A name of "  " gives false.
        /// </summary>
        private bool CanExport()
        {
            if ((ExportDoc || ExportAutoCad || ExportXlsx || ExportXml))            
            if (!string.IsNullOrEmpty(ExportFileName) && !string.IsNullOrEmpty(ExportPath)
                    && !string.IsNullOrWhiteSpace(ExportFileName)
                    && !string.IsNullOrWhiteSpace(ExportPath))
                return true;

            return false;
        }

        private void OnExport()
        {
            bool success = true;
            // Status is raised at once so the view can show progress before the exports start,
            // since they run synchronously inside this handler.
            Status = Status.InProgress;
            OnPropertyChanged(() => Status);

            if (ExportXlsx)
            {
                StatusMessage = "Экспорт в xlsx";
                OnPropertyChanged(() => StatusMessage);
                // An existing ExportFileName.xlsx is overwritten only after the user answers Yes.
                // No skips this format and sets Status to InComplete, while the other formats
                // still run. The doc and XML blocks below follow the same pattern.
                if (!File.Exists(Path.Combine(ExportPath, ExportFileName + ".xlsx")))
                {
                    XlsxWorker.Export(ExportPath, ExportFileName + ".xlsx", SpecificationsViewModel.Current.Specifications);
                }
                else
                {
                    if (MessageBox.Show($"Перезаписать файл {Path.Combine(ExportPath, ExportFileName + ".xlsx")}", "Файл с таким именем уже существует.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        XlsxWorker.Export(ExportPath, ExportFileName + ".xlsx", SpecificationsViewModel.Current.Specifications);
                    }
                    else
                        Status = Status.InComplete;
                    OnPropertyChanged(() => Status);
                   
                }
            }

            if (ExportDoc)
            {
                StatusMessage = "Экспорт в doc";
                OnPropertyChanged(() => StatusMessage);
                if (!File.Exists(Path.Combine(ExportPath, ExportFileName + ".doc")))
                {
                    DocWorker.Export(ExportPath, ExportFileName + ".doc", SpecificationsViewModel.Current.Specifications);
                }
                else
                {
                    if (MessageBox.Show($"Перезаписать файл {Path.Combine(ExportPath, ExportFileName + ".doc")}", "Файл с таким именем уже существует.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        DocWorker.Export(ExportPath, ExportFileName + ".doc", SpecificationsViewModel.Current.Specifications);
                    }
                    else
                        Status = Status.InComplete;
                    OnPropertyChanged(() => Status);
                }
            }

            if (ExportXml)
            {
                StatusMessage = "Экспорт в XML";
                OnPropertyChanged(() => StatusMessage);
                if (!File.Exists(Path.Combine(ExportPath, ExportFileName + ".xml")))
                {
                    XmlWorker.Export(ExportPath, ExportFileName + ".xml", SpecificationsViewModel.Current.Specifications);
                }
                else
                {
                    if (MessageBox.Show($"Перезаписать файл {Path.Combine(ExportPath, ExportFileName + ".xml")}", "Файл с таким именем уже существует.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        XmlWorker.Export(ExportPath, ExportFileName + ".xml", SpecificationsViewModel.Current.Specifications);
                    }
                    else
                        Status = Status.InComplete;
                    OnPropertyChanged(() => Status);
                   
                }
            }

            if (ExportAutoCad)
            {
                StatusMessage = "Экспорт в AutoCAD";
                OnPropertyChanged(() => StatusMessage);
                // The window is minimized before the rows go to CsvWorker, through the WindowState
                // property, whose setter raises the change for the bound view.
                WindowState = WindowState.Minimized;
                // A false return from CsvWorker.Export is the only thing that clears success.
                if (!CsvWorker.Export(SpecificationsViewModel.Current.Specifications))
                {
                    Status = Status.InComplete;
                    StatusMessage = "Ошибка экспорта в AutoCAD";
                    success = false;
                }
            }

            // The final Status and message are chosen from success alone, so they replace whatever
            // Status the file blocks set.
            if (!success)
            {
                Status = Status.InComplete;
                StatusMessage = "Ошибка экспорта.";
            }
            else
            {
                Status = Status.Complete;
                StatusMessage = "Экспорт завершен.";
            }

            // The folder prompt is offered only when a file format was chosen, so an AutoCAD-only
            // export skips it. Process.Start with a folder path opens that folder in the shell.
            if ((ExportDoc || ExportXlsx || ExportXml) && MessageBoxResult.Yes == MessageBox.Show("Открыть папку с результатами экспорта?", "Внимание",
                                 MessageBoxButton.YesNo, MessageBoxImage.Question))
                    Process.Start(ExportPath);


            OnPropertyChanged(() => StatusMessage);
            OnPropertyChanged(() => Status);
        }
        public string ExportFileName { get; set; } //Имя файла экспорта
        public string ExportPath { get; set; } //Путь для экспорта файла
        public bool ExportXlsx { get; set; } //Экспорт в xlsx
        public bool ExportAutoCad { get; set; } //Экспорт в AutoCAD
        public bool ExportDoc { get; set; } //Экспорт в doc
        public bool ExportXml { get; set; } //Экспорт в XML
        public Status Status { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// Unlike the other properties, this one raises PropertyChanged in its own setter, so
        /// OnExport can minimize the window with a plain assignment.
        /// </summary>
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged(() => WindowState);
            }
        }
    }
}
