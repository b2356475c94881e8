/*
 * View model for copying an existing DWG into the current project. Browsing sets the source path
 * and a default name, which the user may edit. Drawing and print scales are each a From:To pair,
 * and picking a From rebuilds the To list. Create is enabled only when both the name and the
 * source are set. It asks before replacing a same-named file in the project's DWG folder, then
 * passes the file and its scales to OpenProjectViewModel and returns to the open-project view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Common.WPF;
using MelneTec.Logic;
using MelneTec.Models;
using ModulesLibrary.utils;

namespace MelneTec.ViewModels
{
    public class AddExistingDwgViewModel : BaseViewModel
    {
        private double _drawingRatioFrom;
        private double _drawingRatioTo;
        private double _printRatioFrom;
        private double _printRatioTo;
        /// <summary>
        /// Name without extension; DisplayFileName and DestinationFileName share it, and the latter
        /// appends ".dwg".
        /// </summary>
        private string _filename = "";
     
        public AddExistingDwgViewModel()
        {
            // RatiosDownscale supplies the values offered in both To lists.
            RatiosDownscale = new[] { 1.0, 2, 2.5, 4, 5, 10, 15, 20, 25, 40, 50, 75, 100, 150, 200, 400, 500, 800, 1000 };
            RatiosUpscale = new[] { 1.0, 2, 2.5, 4, 5, 10, 20, 40, 50, 100};
            
            RatiosNew = new ObservableCollection<double>();
            RatiosNewPrint = new ObservableCollection<double>();

            SetListCommand = new RelayCommand(SetList);
            SetListPrintCommand = new RelayCommand(SetListPrint);
            Project = GlobalSettings.Project;
            CreateCommand = new RelayCommand(OnCreate, o => CanCreateSave());
            CancelCommand = new RelayCommand(OnCancel);
            CloseCommand = new RelayCommand(OnClose);
            BrowseForDwgCommand = new RelayCommand(OnBrowseForDwg);
            // Defaults give a drawing scale of 1:1 and a print scale of 1:100.
            DrawingRatioFrom = 1.0;
            PrintRatioFrom = 1.0;
            DrawingRatioTo = 1.0;
            PrintRatioTo = 100.0;
            // Both lists start full, which matches the From value of 1.0 set above.
            foreach (var i in RatiosDownscale)
            {
                RatiosNew.Add(i);
                RatiosNewPrint.Add(i);
            }
        }

        private void OnClose()
        {
            MergedModuleManagerViewModel.Shutdown();
        }

        /// <summary>
        /// With From 1, To may be any listed value, e.g. 1:50. For any other From, e.g. 20, only 1
        /// remains, so a scale is always 1:N or N:1. To resets to 1 in both cases. Exact Equals
        /// works because From comes from the fixed list.
        /// </summary>
        private void SetList()
        {
            RatiosNew.Clear();
            if (DrawingRatioFrom.Equals(1.0))
            {
                foreach (var i in RatiosDownscale)
                {
                    RatiosNew.Add(i);
                }
                DrawingRatioTo = 1.0;
            }
            else
            {
                RatiosNew.Add(1.0);
                DrawingRatioTo = 1.0;
            }
        }
        
        /// <summary>
        /// Same rule as SetList for the print scale; the reset to 1 replaces the initial 100
        /// whenever a From value is picked.
        /// </summary>
        private void SetListPrint()
        {
            RatiosNewPrint.Clear();
            if (PrintRatioFrom.Equals(1.0))
            {
                foreach (var i in RatiosDownscale)
                {
                    RatiosNewPrint.Add(i);
                }
                PrintRatioTo = 1.0;
            }
            else
            {
                RatiosNewPrint.Add(1.0);
                PrintRatioTo = 1.0;
            }
        }

        /// <summary>
        /// The display name is the chosen file's name without extension, e.g. "plan.dwg" gives
        /// "plan". Both notifications are raised here because neither property notifies for itself.
        /// </summary>
        private void OnBrowseForDwg()
        {
            using (var fileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                fileDialog.Title = "Выберите файл DWG";
                fileDialog.InitialDirectory = "C:\\";
                fileDialog.Filter = "Файлы AutoCAD (*.dwg)|*.dwg";
                fileDialog.FilterIndex = 0;
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Logger.Info("Существующий DWG добавлен в проект :" + fileDialog.FileName);
                    DisplayFileName = System.IO.Path.GetFileNameWithoutExtension(fileDialog.SafeFileName);
                    SourceFile = fileDialog.FileName;
                    OnPropertyChanged(() => DisplayFileName);
                    OnPropertyChanged(() => SourceFile);
                }
            }
        }

        public ProjectFile ProjectFile { get; set; }

        private void OnCancel()
        {
            MergedModuleManagerViewModel.SetOpenProjectViewModel();
        }

        /// <summary>
        /// Drives CreateCommand's CanExecute: an empty name or no chosen source disables Create.
        /// </summary>
        private bool CanCreateSave()
        {
            return !String.IsNullOrEmpty(_filename) && !String.IsNullOrEmpty(SourceFile);
        }

        private void OnCreate()
        {
            // EnumerateFiles throws if the project has no DWG subfolder.
            if (System.IO.Directory.EnumerateFiles(System.IO.Path.Combine(Project.ProjectFolderPath, @"DWG")).Any())
            {
                // A case-insensitive name match asks the user; any answer but Yes aborts with
                // nothing copied.
                if (System.IO.Directory.EnumerateFiles(System.IO.Path.Combine(Project.ProjectFolderPath, @"DWG")).Where(file => string.Equals(System.IO.Path.GetFileName(file), DestinationFileName, System.StringComparison.OrdinalIgnoreCase)).Any(file => MessageBox.Show("Заменить существующий файл новым?", "Файл с таким названием уже существует.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes))
                {
                    return;
                }
            }
            // The four selected ratios are stored on the new ProjectFile, then AddExistingDwg
            // receives it with the source path and the target name.
            ProjectFile = new ProjectFile(DestinationFileName) { DrawingRatioFrom = DrawingRatioFrom, PrintRatioFrom = PrintRatioFrom, DrawingRatioTo = DrawingRatioTo, PrintRatioTo = PrintRatioTo };
            OpenProjectViewModel.AddExistingDwg(SourceFile, DestinationFileName, ProjectFile);
            MergedModuleManagerViewModel.SetOpenProjectViewModel();
        }
        
        public double DrawingRatioFrom
        {
            get => _drawingRatioFrom;
            set
            {
                _drawingRatioFrom = value;
                OnPropertyChanged(() => DrawingRatioFrom);
            }
        }
        public double DrawingRatioTo
        {
            get => _drawingRatioTo;
            set
            {
                _drawingRatioTo = value;
                OnPropertyChanged(() => DrawingRatioTo);
            }
        }
        public double PrintRatioFrom
        {
            get => _printRatioFrom;
            set
            {
                _printRatioFrom = value;
                OnPropertyChanged(() => PrintRatioFrom);
            }
        }
        public double PrintRatioTo
        {
            get => _printRatioTo;
            set
            {
                _printRatioTo = value;
                OnPropertyChanged(() => PrintRatioTo);
            }
        }
        
        public RelayCommand CreateCommand { get; set; }

        public Project Project { get; set; }

        /// <summary>
        /// Raises change only for DestinationFileName, since that is the value derived from the
        /// same field.
        /// </summary>
        public string DisplayFileName
        {
            get => _filename;
            set
            {
                _filename = value;
                OnPropertyChanged(() => DestinationFileName);
            }
        }

        /// <summary>
        /// The setter stores the value as given, so setting "plan.dwg" makes the getter return
        /// "plan.dwg.dwg".
        /// </summary>
        public string DestinationFileName
        {
            get => _filename + @".dwg";
            set => _filename = value;
        }

        public string SourceFile { get; set; }

        public RelayCommand SetListCommand { get; set; }

        public RelayCommand SetListPrintCommand { get; set; }

        public double[] RatiosUpscale { get; set; }

        public double[] RatiosDownscale { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public RelayCommand CancelCommand { get; set; }

        public RelayCommand BrowseForDwgCommand { get; set; }

        /// <summary>
        /// The To lists for the drawing and print scales, rebuilt by SetList and SetListPrint.
        /// </summary>
        public ObservableCollection<double> RatiosNew { get; set; }
        public ObservableCollection<double> RatiosNewPrint { get; set; }
    }
}
