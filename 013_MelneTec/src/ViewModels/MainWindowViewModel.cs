/*
 * Runs the start screen of the project manager. It loads the global settings, marks the manager as
 * open with no current project, and shows the ten most recently used projects. Opening a project,
 * from the list or through a file dialog, goes through GlobalSettingsWrite. That method loads it,
 * moves it within the project list, saves the settings and makes it current before the
 * open-project view is shown. Creating a project sets a Guid.Empty placeholder and switches to the
 * create/edit view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Helpers;
using Common.Helpers.AutoCad;
using Common.WPF;
using MelneTec.Logic;
using MelneTec.Models;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace MelneTec.ViewModels
{
	internal class MainWindowViewModel : BaseViewModel
	{
		public static string CommandParameter { get; set; }

		#region relay commands

		public RelayCommand CreateProjectCommand { get; set; }
		public RelayCommand CloseCommand { get; set; }
		public ObservableCollection<ProjectViewModel> LastProjects { get; set; }
		public RelayCommand<string> OpenProjectCommand { get; set; }
		public RelayCommand ConnectToCommand { get; set; }

		#endregion

		public MainWindowViewModel()
		{
			CreateProjectCommand = new RelayCommand(OnCreateProject);
			OpenProjectCommand = new RelayCommand<string>(OnOpenProject);
			ConnectToCommand = new RelayCommand(OnConnectTo);
			CloseCommand = new RelayCommand(OnCloseApp);

			GlobalSettings.Load();

			// On start-up the config is reset to no current project and the manager is marked
			// open.
			UpdateXmlFile();
			UpdateLastProjects();
		}

		private void SubscribeAutoCadEvent()
		{
			AcadEvent.AcadVarEvent += SysVarChanged;
		}

		private void SysVarChanged(string sysVarName, object newVal)
		{
			// Reacts only when the AutoCAD user variable USERI1 changes to 1. It then saves the
			// settings and brings the manager window to the front.
			if (sysVarName == "USERI1" && Convert.ToInt32(newVal) == 1)
			{
				GlobalSettings.Save();
				BringToFront.ToFront("SelvetraCAD - Менеджер проектов");
			}
		}

		public static void UpdateXmlFile(string openProject = "none")
		{
			XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, openProject, SettingsNames.SectionPaths);
			XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, @"True", SettingsNames.SectionCommon);
		}

		private void OnOpenProject(string projectPath = null)
		{
			UpdateLastProjects();
			// With no path given, the user picks a project file, and its folder becomes the
			// project path. An empty file name, as on cancel, ends the method.
			if (string.IsNullOrEmpty(projectPath))
			{
				using (var dialog = new System.Windows.Forms.OpenFileDialog())
				{
					dialog.Title = "Выберите файл проекта RCP.rcad";
					dialog.Multiselect = false;
					dialog.Filter = @"Project files (*.rcad, *.xml)|*.rcad;*.xml";
					dialog.RestoreDirectory = true;
					dialog.ShowDialog();
					if (!string.IsNullOrEmpty(dialog.FileName))
						projectPath = Path.GetDirectoryName(dialog.FileName);
					else
						return;
				}
			}

			// A folder counts as a project if it has either RCP.rcad or RCP.xml.
			if (File.Exists(Path.Combine(projectPath, @"RCP.rcad")) || File.Exists(Path.Combine(projectPath, @"RCP.xml")))
			{
				GlobalSettingsWrite(projectPath);
				UpdateLastProjects();
				// GlobalSettingsWrite clears GlobalSettings.Project when loading fails, so the
				// view switches only on success.
				if (GlobalSettings.Project != null)
					MergedModuleManagerViewModel.SetOpenProjectViewModel();
			}
			else
			{
				MessageBox.Show(
					@"Проекта " + @projectPath + @" не существует по указанному пути. Он будет удален из списка последних проектов.",
					@"Отстутсвует проект", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				UpdateLastProjects();
			}
		}

		/// <summary>
		/// On any load exception, the entry with this folder path is removed, the current project
		/// is cleared, the error is shown and nothing else is written. On success, the project is
		/// re-added so it sits at the end of the list, the settings are saved, and only then does
		/// it become current.
		/// </summary>
		public static void GlobalSettingsWrite(string projectPath)
		{
			Project project;
			try
			{
				project = Project.Load(projectPath);
				project.LastAccessTime = DateTime.Now;
			}
			catch (Exception ex)
			{
				GlobalSettings.Current.Projects.Remove(
					GlobalSettings.Current.Projects.Where(p => p.ProjectFolderPath == projectPath).FirstOrDefault());
				GlobalSettings.Project = null;
				MessageBox.Show(@"Не удалось загрузить проект " + projectPath + ": " + ex.Message,
					@"Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			UpdateXmlFile(project.ProjectFolderPath);
			project.LastAccessTime = DateTime.Now;
			if (!GlobalSettings.Current.Projects.Contains(project))
			{
				GlobalSettings.Current.Projects.Add(project);
			}
			else
			{
				GlobalSettings.Current.Projects.Remove(project);
				GlobalSettings.Current.Projects.Add(project);
			}
			GlobalSettings.Save();
			GlobalSettings.Project = project;
		}

		private void OnCreateProject()
		{
			// Guid.Empty is the marker CreateEditProjectViewModel reads as create mode.
			GlobalSettings.Project = new Project { ID = Guid.Empty };
			MergedModuleManagerViewModel.SetCreateEditProjectView();
		}

		public static void OnCreate(Project project)
		{
			XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, project.ProjectFolderPath, SettingsNames.SectionPaths);
			XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, @"True", SettingsNames.SectionCommon);
		}

		private void OnCloseApp()
		{
			MergedModuleManagerViewModel.Shutdown();
		}

		private void UpdateLastProjects()
		{
			// Iterates over a copy so entries can be removed from the live list. Only RCP.rcad is
			// checked, so a folder holding only RCP.xml is dropped here.
			foreach (var p in GlobalSettings.Current.Projects.OrderByDescending(p => p.LastAccessTime).ToList())
			{
				if (!File.Exists(Path.Combine(p.ProjectFolderPath, @"RCP.rcad")))
				{
					GlobalSettings.Current.Projects.Remove(p);
				}
			}

			// Keeps the ten entries with the latest LastAccessTime, newest first.
			var lastProjects = GlobalSettings.Current.Projects.OrderByDescending(p => p.LastAccessTime).Take(10).ToList();

			// A new collection is assigned each time, so the property change is raised explicitly.
			LastProjects = new ObservableCollection<ProjectViewModel>();
			foreach (var project in lastProjects)
			{
				LastProjects.Add(new ProjectViewModel
				{
					Project = project
				});
			}

			OnPropertyChanged(() => LastProjects);
		}

		private void OnConnectTo()
		{
		}
	}
}
