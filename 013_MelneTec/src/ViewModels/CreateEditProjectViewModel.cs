/*
 * Drives the screen that creates a project folder or edits an existing project's settings, and
 * also deletes projects. The constructor picks the mode from GlobalSettings.Project.ID, where
 * Guid.Empty means new, and fills the fields from defaults or from the stored project. OnCreate
 * validates the input, prepares the folder in new mode, builds a fresh Project object and saves it
 * into the global project list. It then writes the current-project keys to the XML config and
 * switches to the open-project view. OnDelete removes the project's standard folders and files and
 * drops it from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Helpers.AutoCad;
using Common.WPF;
using MelneTec.Logic;
using MelneTec.Models;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace MelneTec.ViewModels
{
	public class CreateEditProjectViewModel : BaseViewModel
	{
		public CreateEditProjectViewModel()
		{
			ReturnCommand = new RelayCommand(OnReturn);
			CreateCommand = new RelayCommand(OnCreate, CanCreate);
			CancelCommand = new RelayCommand(OnCancel);
			DeleteCommand = new RelayCommand(OnDelete);
			CreateSubfolder = true;
			IsSelvetra = true;
			BrowseProjectFolderCommand = new RelayCommand(OnBrowseProjectFolder);

			// The caller signals create mode by putting a Project with Guid.Empty in
			// GlobalSettings.Project.
			if (GlobalSettings.Project.ID == Guid.Empty)
			{
				IsNew = true;
				ProjectPath = GlobalSettings.Current.DefaultProjectFolder;
				SetProjectName();
			}
			else
			{
				IsNew = false;
				Project = GlobalSettings.Project;
				CopyProperties(GlobalSettings.Project);
			}
		}

		/// <summary>
		/// Proposes a folder name that is not yet taken under ProjectPath. It first tries the fixed
		/// prefix plus LastProjectNumber. If that folder exists, it tries the prefix plus 1 through
		/// 999 and takes the first free one. Example: number 5 taken and 1 free gives prefix+1. If
		/// all are taken, the first proposal stays.
		/// </summary>
		private void SetProjectName()
		{
			ProjectName = @"RC_ОПС" + GlobalSettings.Current.LastProjectNumber;
			if (Directory.Exists(Path.Combine(ProjectPath, ProjectName)))
				for (int i = 1; i < 1000; i++)
				{
					string newName = @"RC_ОПС" + i;
					if (!Directory.Exists(Path.Combine(ProjectPath, newName)))
					{
						ProjectName = newName;
						break;
					}
				}

			// ProjectName is an auto-property, so the view is notified by hand.
			OnPropertyChanged(() => ProjectName);
		}

		private void OnReturn()
		{
			if (!GlobalSettings.IsProjectEdit)
				MergedModuleManagerViewModel.SetMainWindowView();
			else
			{
				MergedModuleManagerViewModel.SetOpenProjectViewModel();
				GlobalSettings.IsProjectEdit = false;
			}
		}

		private void OnDelete()
		{
			// Refuses to delete while any of the project's DWG files is in use.
			if (!Dwg.CanDeleteDwg(ProjectPath))
			{
				MessageBox.Show(@"Есть открытые файлы DWG проекта, закройте их и повторите попытку", @"Есть открытые файлы DWG");
				return;
			}

			var result = MessageBox.Show(@"Удалить проект?", @"Удаление проекта", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
			if (result == MessageBoxResult.Yes)
			{
				// These four folders are deleted unconditionally, and Directory.Delete throws if
				// one is missing. The optional folders and files below are checked first.
				Directory.Delete(Path.Combine(Project.ProjectFolderPath, @"DWG"), true);
				Directory.Delete(Path.Combine(Project.ProjectFolderPath, @"RCL"), true);
				Directory.Delete(Path.Combine(Project.ProjectFolderPath, @"RCPD"), true);
				Directory.Delete(Path.Combine(Project.ProjectFolderPath, @"SETTINGS"), true);
				if (Directory.Exists(Path.Combine(Project.ProjectFolderPath, @"Backups")))
					Directory.Delete(Path.Combine(Project.ProjectFolderPath, @"Backups"), true);
				if (Directory.Exists(Path.Combine(Project.ProjectFolderPath, @"Docs")))
					Directory.Delete(Path.Combine(Project.ProjectFolderPath, @"Docs"), true);
				if (File.Exists(Path.Combine(Project.ProjectFolderPath, @"RCP.xml")))
					File.Delete(Path.Combine(Project.ProjectFolderPath, @"RCP.xml"));
				if (File.Exists(Path.Combine(Project.ProjectFolderPath, @"RCP.rcad")))
					File.Delete(Path.Combine(Project.ProjectFolderPath, @"RCP.rcad"));
				// The project folder itself goes only if nothing else is left in it, so unrelated
				// files are kept.
				if (!Directory.EnumerateFileSystemEntries(Project.ProjectFolderPath).Any())
					Directory.Delete(Project.ProjectFolderPath, true);

				GlobalSettings.Current.Projects.Remove(Project);
				GlobalSettings.Save();

				// The current project is reset to "none" so no deleted path stays recorded.
				XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, @"True", SettingsNames.SectionCommon);
				XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, @"none", SettingsNames.SectionPaths);

				MergedModuleManagerViewModel.SetMainWindowView();
			}
		}

		private void CopyProperties(Project project)
		{
			ID = project.ID;
			ProjectName = project.ProjectName;
			ProjectPath = project.ProjectFolderPath;
			IsGlobal = project.IsGlobal;
			IsSelvetra = project.IsSelvetra;
			HasSonar = project.HasSonar;
			HasStrazh = project.HasStrazh;
			HasRVi = project.HasRVi;
			CreationDate = project.CreationDate;
			// The same list reference is kept and handed back to the rebuilt Project in OnCreate.
			ProjectFiles = project.DwgFiles;
		}
		public bool IsNew { get; set; }

		public RelayCommand BrowseProjectFolderCommand { get; set; }

		private void OnBrowseProjectFolder()
		{
			using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
			{
				dialog.ShowDialog();
				// The dialog result is ignored. An empty selection, as on cancel, falls back to
				// the default project folder, and the name is recomputed because its uniqueness
				// depends on the path.
				ProjectPath = dialog.SelectedPath != "" ? dialog.SelectedPath : GlobalSettings.Current.DefaultProjectFolder;
				SetProjectName();
				OnPropertyChanged(()=>ProjectPath);
			}
		}

		private bool CanCreate()
		{
			// At least one of IsGlobal or IsSelvetra must be set; OnCreate repeats this check with
			// a message.
			if (ProjectName == "" || ProjectPath == "" || (!IsGlobal && !IsSelvetra))
				return false;
			return true;
		}

		public RelayCommand CancelCommand { get; private set; }
		private void OnCancel()
		{
			MergedModuleManagerViewModel.Shutdown();
		}

		public RelayCommand CreateCommand { get; private set; }
		public RelayCommand DeleteCommand { get; private set; }
		public RelayCommand ReturnCommand { get; private set; }

		private void OnCreate()
		{
			var canCreate = true;
			// Failing validation only shows a message. The new-mode folder handling below still
			// runs, and only the final save is skipped.
			if (ProjectName == "" || ProjectPath == "" || (!IsGlobal && !IsSelvetra))
			{
				MessageBox.Show(@"Введены не все необходимые данные");
				canCreate = false;
			}
			
			if (IsNew)
			{
				// The default folder remembers the parent location. Example: path D:\Proj with a
				// subfolder gives default D:\Proj and creates D:\Proj\<name>; without a subfolder,
				// the default becomes D:\.
				GlobalSettings.Current.DefaultProjectFolder = CreateSubfolder ? ProjectPath : Directory.GetParent(ProjectPath).ToString();
				ProjectPath = Directory.CreateDirectory(CreateSubfolder ? Path.Combine(ProjectPath, ProjectName) : ProjectPath).FullName;
				if (Directory.Exists(ProjectPath))
				{
					int dirFilesCount = Directory.GetFiles(ProjectPath).GetLength(0);
					int dirDirectoriesCount = Directory.GetDirectories(ProjectPath).GetLength(0);

					// A just-created folder is empty. An existing folder must be empty; the
					// message says whether a project file is already there, and ProjectPath
					// reverts to the default folder.
					if ((IsNew && dirFilesCount > 0) || dirDirectoriesCount > 0)
					{
						MessageBox.Show(Directory.GetFiles(ProjectPath).Any(file => Path.GetFileName(file) == "RCP.rcad" || Path.GetFileName(file) == "RCP.xml")
								? "В указанной папке есть проект. Очистите папку, для создания нового проекта в этой папке."
								: "Папка не пуста. Проект может быть создан только в пустой папке.");
						canCreate = false;
						ProjectPath = GlobalSettings.Current.DefaultProjectFolder;
					}
				}
			}

			if (canCreate)
			{
				// A new Project object is always built, even when editing; the edit branch carries
				// over ID, creation date and file list.
				Project = new Project
				{
					ProjectName = ProjectName,
					ProjectFolderPath = ProjectPath,
					IsGlobal = IsGlobal,
					IsSelvetra = IsSelvetra,
					HasSonar = HasSonar,
					HasStrazh = HasStrazh,
					HasRVi = HasRVi,
					DwgFiles = new List<ProjectFile>()
				};				
				if(IsNew)
				{
					Project.CreationDate = DateTime.Now;
					Project.ID = Guid.NewGuid();
					GlobalSettings.Current.Projects.Add(Project);
					// Only new projects get their folder structure initialised.
					Project.InitializeFS(true);
				}
				else
				{
					Project.ID = ID;
					Project.CreationDate = CreationDate;
					Project.DwgFiles = ProjectFiles;					
					// Replaces the old entry with the same ID by the rebuilt object.
					GlobalSettings.Current.Projects.Remove(GlobalSettings.Current.Projects.Where(x => x.ID == ID).FirstOrDefault());
					GlobalSettings.Current.Projects.Add(Project);
				}
				Project.LastAccessTime = DateTime.Now;
				Project.Save();
				GlobalSettings.Save();
				GlobalSettings.Project = Project;
				XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, @"True", SettingsNames.SectionCommon);
				XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, Project.ProjectFolderPath, SettingsNames.SectionPaths);

				MergedModuleManagerViewModel.SetOpenProjectViewModel();
			}
		}
		public string ProjectName { get; set; }

		public string ProjectPath { get; set; }

		public bool CreateSubfolder { get; set; }

		public bool IsGlobal { get; set; }

		public bool IsSelvetra { get; set; }

		public bool HasSonar { get; set; }

		public bool HasStrazh { get; set; }

		public Guid ID { get; set; }

		public bool HasRVi { get; set; }

		public Project Project { get; internal set; }

		public DateTime CreationDate { get; private set; }

		public List<ProjectFile> ProjectFiles { get; set; }
	}
}
