/*
 * Backs the open-project page: it shows the current project's fields and DWG list and carries out
 * open, save-as, add, create, edit and delete on those DWG files. Project and ProjectFiles are
 * static, so other pages call the static methods AddExistingDwg, WriteToDwgFiles, EditDwg and
 * EditProject to change the same project and list this page shows. Each change to the DWG list
 * saves RCP.rcad through Project.Save and rebuilds ProjectFiles from Project.DwgFiles. Opening
 * files passes them to Dwg.Open and, on success, records the project path, clears the manager-open
 * flag and shuts the manager down.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Common;
using Common.Helpers;
using Common.Helpers.AutoCad;
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using MelneTec.Logic;
using MelneTec.Models;
using MessageBox = System.Windows.MessageBox;

namespace MelneTec.ViewModels
{
    internal class OpenProjectViewModel : BaseViewModel
    {
        /// <summary>
        /// Set in the constructor so the static EditProject can refresh the bound fields of the
        /// live instance.
        /// </summary>
        public static OpenProjectViewModel Current;

        public OpenProjectViewModel()
        {
            Current = this;
            OpenCommand = new RelayCommand(OnOpen, HasSelectedDwg);
            SaveAsCommand = new RelayCommand(OnSaveAs, CanEditDwg);
            CloseProjectCommand = new RelayCommand(OnCloseProject);
            CreateNewDWGCommand = new RelayCommand(OnCreateNewDwg);
            AddExistingDWGCommand = new RelayCommand(OnAddExistingDWG);
            EditDWGCommand = new RelayCommand(OnEditDWG, CanEditDwg);
            DeleteDWGCommand = new RelayCommand(OnDeleteDWG, HasSelectedDwg);
            EditProjectCommand = new RelayCommand(OnEditProject);
            BackToCadCommand = new RelayCommand(OnBackToCad);
            OpenAllDWGCommand = new RelayCommand(OnOpenAllDWG, HasDwg);
            Project = GlobalSettings.Project;


            // Entries whose file is missing from the DWG folder are dropped before the page shows
            // the list.
            AddProjectFiles();
            CopyProperties();

            GlobalSettings.Project.LastAccessTime = System.DateTime.Now;
            OnPropertyChanged(() => IsCloseProjectEnabled);
            // SETTINGS and RP_Settings.xml are created here if absent, because InitializeFS
            // creates them only when DWG, RCPD or RCL was missing.
            string rspfolder = Path.Combine(Project.ProjectFolderPath,"SETTINGS");
            if ( !Directory.Exists(rspfolder) )
                Directory.CreateDirectory(rspfolder);
            string xmlFile = Path.Combine(rspfolder, "RP_Settings.xml");
            if ( !File.Exists(xmlFile) )
                XmlConfigWorker.AddEmptySettings(xmlFile);
        }

        private void AddProjectFiles()
        {
            // The ObservableCollection copies the list's references, so removing from DwgFiles
            // inside the loop does not disturb this enumeration; reassigning ProjectFiles also
            // leaves the running foreach on the old collection.
            ProjectFiles = new ObservableCollection<ProjectFile>(GlobalSettings.Project.DwgFiles);
            foreach (var file in ProjectFiles)
            {
                string fileName = Path.Combine(Project.ProjectFolderPath, "DWG", file.FileName);
                if (!File.Exists(fileName))
                {
                    // The entry is removed from the project found in
                    // GlobalSettings.Current.Projects by IndexOf, and the global settings and the
                    // project file are both saved once per missing file.
                    GlobalSettings.Current.Projects[GlobalSettings.Current.Projects.IndexOf(GlobalSettings.Project)].DwgFiles.Remove(file);
                    // Backslashes are doubled so the path survives inside the quoted string
                    // argument: C:\P\DWG\a.dwg becomes C:\\P\\DWG\\a.dwg.
                    AutocadCommand.Execute($"(DeleteDwgFromDbs \"{fileName.Replace("\\", "\\\\")}\") ");
                    GlobalSettings.Save();
                    GlobalSettings.Project.Save();
                    ProjectFiles = new ObservableCollection<ProjectFile>(GlobalSettings.Project.DwgFiles);
                }
            }
        }
        /// <summary>
        /// Copies the single selected DWG from the DWG folder under
        /// GlobalNames.CurrentProjectDirPath to a path the user picks; CanEditDwg ensures exactly
        /// one is selected.
        /// </summary>
        private void OnSaveAs()
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = "Сохранить как";
                saveFileDialog.InitialDirectory = "C:\\";
                saveFileDialog.Filter = "DWG file (*.dwg)|*.dwg";
                saveFileDialog.FileName = SelectedDWG.First().FileName;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var projectFileToSave = Path.Combine(Path.Combine(GlobalNames.CurrentProjectDirPath, "DWG"), SelectedDWG.First().FileName);
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        // When the chosen path is the project file itself (full paths compared
                        // ignoring case), nothing happens; deleting first would destroy the source
                        // before the copy.
                        if (!string.Equals(Path.GetFullPath(projectFileToSave), Path.GetFullPath(saveFileDialog.FileName), System.StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(saveFileDialog.FileName);
                            File.Copy(projectFileToSave, saveFileDialog.FileName);
                        }
                    }
                    else
                    {
                        File.Copy(projectFileToSave, saveFileDialog.FileName);
                    }
                }

            }
        }

        private bool HasDwg()
        {
            return Project.DwgFiles.Any();
        }

        private void OnOpenAllDWG()
        {
            // Opens every DWG in the project, not only the selected ones; HasDwg disables the
            // command when the list is empty.
            var fileList =
                Project.DwgFiles.Select(projectFile => Path.Combine(Project.ProjectFolderPath, "DWG", projectFile.FileName)).ToList();
            if (Dwg.Open(fileList))
            {
                XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, Project.ProjectFolderPath, SettingsNames.SectionPaths);
                XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, "False", SettingsNames.SectionCommon);
                MergedModuleManagerViewModel.Shutdown();
            }
        }
        private void OnBackToCad()
        {
            BringToFront.ToFront("AutoCAD");
            
            // Unlike the open commands, this leaves KeyCurrentProject unchanged before shutting
            // down.
            XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, "False", SettingsNames.SectionCommon);
            MergedModuleManagerViewModel.Shutdown();
        }

        private void OnAddExistingDWG()
        {
            GlobalSettings.Project = Project;
            MergedModuleManagerViewModel.SetAddExistingDwgView();            
        }
        /// <summary>
        /// Copies sourceFile into the DWG folder, overwriting a file of that name. It then replaces
        /// any entry with the same name (ignoring case) by projectFile, marked IsDwgNew, so the
        /// list keeps one entry per name. When nothing matches, Find returns null and Remove
        /// removes nothing.
        /// </summary>
        public static void AddExistingDwg(string sourceFile, string destinationFileName, ProjectFile projectFile)
        {
            File.Copy(sourceFile, Path.Combine(Project.ProjectFolderPath, "DWG",  destinationFileName), true);
            Project.DwgFiles.Remove(Project.DwgFiles.Find((x) => { return string.Equals(x.FileName, destinationFileName, System.StringComparison.OrdinalIgnoreCase); }));
            projectFile.IsDwgNew = true;
            Project.DwgFiles.Add(projectFile);
            Project.Save();
            ProjectFiles = new ObservableCollection<ProjectFile>(Project.DwgFiles);
            GlobalSettings.Project = Project;
        }

        private void OnCreateNewDwg()
        {
            // Unlike OnEditDWG, this passes no ProjectFile and sets IsDwgEdit to false before
            // showing page 4.
            GlobalSettings.IsDwgEdit = false;
            GlobalSettings.ProjectFile = null;
            GlobalSettings.Project = Project;
            MergedModuleManagerViewModel.SetCreateEditDWGView();
        }

        /// <summary>
        /// Creates a DWG by copying Assets\Empty.dwg from the executable folder over DWG\fileName.
        /// It then swaps projectFile in by name as AddExistingDwg does, but leaves IsDwgNew unset.
        /// </summary>
        public static void WriteToDwgFiles (  ProjectFile projectFile , string fileName )
        {
            File.Copy(Path.Combine(AppPaths.ExeFolder, "Assets\\Empty.dwg"), Path.Combine(Project.ProjectFolderPath + "\\DWG\\"+fileName), true);
            Project.DwgFiles.Remove(Project.DwgFiles.Find((x) => { return string.Equals(x.FileName, fileName, System.StringComparison.OrdinalIgnoreCase); }));
            Project.DwgFiles.Add(projectFile);
            Project.Save();
            ProjectFiles = new ObservableCollection<ProjectFile>(Project.DwgFiles);
            GlobalSettings.Project = Project;
        }

        private void OnEditDWG()
        {
            GlobalSettings.Project = Project;
            GlobalSettings.ProjectFile = SelectedDWG.First();
            GlobalSettings.IsDwgEdit = true;
            MergedModuleManagerViewModel.SetCreateEditDWGView();
        }

        /// <summary>
        /// Matches the old entry by Id rather than by name, so an entry whose FileName changed
        /// still replaces its previous version.
        /// </summary>
        public static void EditDwg(ProjectFile projectFile)
        {
            Project.DwgFiles.Remove(Project.DwgFiles.Find((x) => { return x.Id == projectFile.Id; }));       
            Project.DwgFiles.Add(projectFile);
            Project.Save();
            ProjectFiles = new ObservableCollection<ProjectFile>(Project.DwgFiles);
            GlobalSettings.Project = Project;
        }

        private bool CanEditDwg()
        {
            if (SelectedDWG.Count == 1) return true;
            return false;
        }

        /// <summary>
        /// Copies the model's fields into the bindable properties, each raising its own change
        /// notification; EditProject calls this again after an edit.
        /// </summary>
        private void CopyProperties()
        {
            ProjectName = Project.ProjectName;
            ProjectFolder = Project.ProjectFolderPath;
            IsGlobal = Project.IsGlobal;
            IsSelvetra = Project.IsSelvetra;
            HasRVi = Project.HasRVi;
            HasSonar = Project.HasSonar;
            HasStrazh = Project.HasStrazh;
        }

        private void OnDeleteDWG()
        {
            if (MessageBox.Show("Вы действительно хотите удалить выделенные файлы?",
                "Подтверждение удаления файлов.",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // SelectedDWG builds a fresh list on each read, so removing items from
                // ProjectFiles inside this loop does not affect the iteration.
                foreach (var projectFile in SelectedDWG)
                {
                    // Files that Dwg.CanDeleteDwg rejects are skipped with a message saying the
                    // file is open in AutoCAD and must be closed first.
                    if (Dwg.CanDeleteDwg(Path.Combine(Project.ProjectFolderPath, "DWG", projectFile.FileName)))
                    {
                        string file = Path.Combine(Project.ProjectFolderPath, "DWG", projectFile.FileName);                        
                        // Doubles each backslash, the same escaping AddProjectFiles applies; in a
                        // .NET replacement string a backslash is literal.
                        file = System.Text.RegularExpressions.Regex.Replace(file, @"\\", @"\\");
                        Logger.Info(@"Удален файл DWG" + file);
                        // The DWG, its .bak and the list entries are removed only when the AutoCAD
                        // command reports success; otherwise the file stays in the project.
                        if (AutocadCommand.Execute($"(DeleteDwgFromDbs \"{file}\") "))
                        {
                            if (File.Exists(Path.Combine(Project.ProjectFolderPath, "DWG", projectFile.FileName)))
                                File.Delete(Path.Combine(Project.ProjectFolderPath, "DWG", projectFile.FileName));
                            if (File.Exists(Path.Combine(Project.ProjectFolderPath, "DWG", Path.GetFileNameWithoutExtension(projectFile.FileName)+".bak")))
                                File.Delete(Path.Combine(Project.ProjectFolderPath, "DWG", Path.GetFileNameWithoutExtension(projectFile.FileName) + ".bak"));
                            // Remove matches by reference, which works because ProjectFiles and
                            // DwgFiles hold the same ProjectFile objects.
                            Project.DwgFiles.Remove(projectFile);
                            Project.LastAccessTime = System.DateTime.Now;
                            Project.Save();
                            ProjectFiles.Remove(projectFile);
                            GlobalSettings.Project = Project;
                        }
                    }
                    else
                    {
                        MessageBox.Show($"Файл {projectFile.FileName} открыт в AutoCAD. Закройте файл, и попробуйте снова.");
                    }

                }
                
            }
            // Raised once after the loop, whether or not the user confirmed; the manager window is
            // then brought forward by its title.
            OnPropertyChanged(() => ProjectFiles);
            BringToFront.ToFront("SelvetraCAD - Менеджер проектов");
        }

        private void OnEditProject()
        {
            GlobalSettings.Project = Project;
            GlobalSettings.IsProjectEdit = true;
            MergedModuleManagerViewModel.SetCreateEditProjectView();
        }

        /// <summary>
        /// Replaces the shared Project with the edited one, but saves it and refreshes the page
        /// fields only when GlobalSettings.Current.Projects holds a project with the same ID.
        /// </summary>
        public static void EditProject(Project project)
        {
            Project = project;
            if (GlobalSettings.Current.Projects.Any(x=>x.ID == Project.ID))
            {
                Project.LastAccessTime = System.DateTime.Now;
                Project.Save();
                Current.CopyProperties();
            }
 
        }

        /// <summary>
        /// Shared by every instance and by the static methods, so each page that edits DWG entries
        /// works on this one object.
        /// </summary>
        public static Project Project { get; set; }

        private void OnCloseProject()
        {
            Logger.Info("Закрытие проекта "+ProjectFolder);
            GlobalSettings.Save();
            // The current-project path is set to "none" before returning to page 1.
            XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, "none", SettingsNames.SectionPaths);
            MergedModuleManagerViewModel.SetMainWindowView();
        }

        private bool HasSelectedDwg(object obj)
        {
            // Null-safe: while there is no list, the command stays disabled.
            if (SelectedDWG?.Count > 0)
            {
                return true;
            }

            return false;
        }

        private void OnOpen()
        {
            var fileList = (from projectFile in SelectedDWG select Path.Combine(Project.ProjectFolderPath, "DWG", projectFile.FileName)).ToList();
            Logger.Info("Открыты файлы DWG: "+string.Join(",",fileList));
            // Follows the same steps as OnOpenAllDWG, but for the selected files only.
            if (Dwg.Open(fileList))
            {
                XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, Project.ProjectFolderPath, SettingsNames.SectionPaths);
                XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, "False", SettingsNames.SectionCommon);
                MergedModuleManagerViewModel.Shutdown();
            }
        }

        public static ObservableCollection<ProjectFile> ProjectFiles { get; set; }

        /// <summary>
        /// Rebuilt on every read from the IsSelected flags in ProjectFiles.
        /// </summary>
        public List<ProjectFile> SelectedDWG => ProjectFiles.Where(x => x.IsSelected == true).ToList();

        private string _projectName;
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                _projectName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }

        private string _projectFolder;
        public string ProjectFolder
        {
            get { return _projectFolder; }
            set
            {
                _projectFolder = value;
                OnPropertyChanged(() => ProjectFolder);
            }
        }

        private bool _isGlobal;

        public bool IsGlobal
        {
            get { return _isGlobal; }
            set
            {
                _isGlobal = value;
                OnPropertyChanged(() => IsGlobal);
            }
        }

        private bool _isSelvetra;

        public bool IsSelvetra
        {
            get { return _isSelvetra; }
            set
            {
                _isSelvetra = value;
                OnPropertyChanged(() => IsSelvetra);
            }
        }

        private bool _hasSonar { get; set; }

        public bool HasSonar
        {
            get { return _hasSonar; }
            set
            {
                _hasSonar = value;
                OnPropertyChanged(() => HasSonar);
            }
        }

        /// <summary>
        /// True if any of the three equipment flags is set.
        /// </summary>
        public bool HasSpecialEquipment => HasRVi || HasSonar || HasStrazh;

        private bool _hasStrazh { get; set; }
        public bool HasStrazh
        {
            get { return _hasStrazh; }
            set
            {
                _hasStrazh = value;
                OnPropertyChanged(() => HasStrazh);
            }
        }

        private bool _hasRVi { get; set; }

        public bool HasRVi
        {
            get { return _hasRVi; }
            set
            {
                _hasRVi = value;
                OnPropertyChanged(() => HasRVi);
            }
        }

        /// <summary>
        /// True when Dwg.CanDeleteDwg accepts every DWG, and also true when there are none. The
        /// value is recomputed on each read but announced only in the constructor.
        /// </summary>
        public bool IsCloseProjectEnabled => 
            Project.DwgFiles.All(x => Dwg.CanDeleteDwg(Path.Combine(Path.Combine(Project.ProjectFolderPath,"DWG"),x.FileName)));

        public RelayCommand CreateNewDWGCommand { get; set; }
        public RelayCommand AddExistingDWGCommand { get; set; }
        public RelayCommand OpenCommand { get; set; }
        public RelayCommand CloseProjectCommand { get; set; }
        public RelayCommand EditDWGCommand { get; set; }
        public RelayCommand DeleteDWGCommand { get; set; }
        public RelayCommand EditProjectCommand { get; set; }
        public RelayCommand BackToCadCommand { get; set; }
        public RelayCommand OpenAllDWGCommand { get; set; }
        public RelayCommand SaveAsCommand { get; set; }

    }
}
