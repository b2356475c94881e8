/*
 * Backs the screen that creates a new DWG file in the open project or edits an existing one's
 * drawing and print scales and name. The constructor reads the mode and the current file from
 * GlobalSettings, seeds the four ratio values and fills the two option lists. SetList and
 * SetListPrint rebuild those lists when a "from" value changes. OnCreateSave either writes a new
 * ProjectFile or updates and possibly renames the existing one, then hands control back to the
 * open-project view. CheckIfCanRenameDwg decides whether the name can be edited and whether the
 * close-file button is offered.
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

namespace MelneTec.ViewModels
{
	public class CreateEditDwgFileViewModel : BaseViewModel
	{
		private double _drawingRatioFrom;
		private double _drawingRatioTo;
		private double _printRatioFrom;
		private double _printRatioTo;
		private bool _scaleEditable;
		private bool _renameAvailable;
		private bool _closeButtonAvailable;
		private Visibility _renameWarningVisible;
		private string _filename = "";
		public CreateEditDwgFileViewModel()
		{
			// Create mode is simply "not editing", so IsNew and ScaleEditable both follow
			// GlobalSettings.IsDwgEdit.
			IsNew = !GlobalSettings.IsDwgEdit;
			RatiosDownscale = new[] { 1d, 2d, 2.5d, 4d, 5d, 10d, 15d, 20d, 25d, 40d, 50d, 75d, 100d, 150d, 200d, 400d, 500d, 800d, 1000d };
			RatiosUpscale = new[] { 1d, 2d, 2.5d, 4d, 5d, 10d, 20d, 40d, 50d, 100d };

			SetListCommand = new RelayCommand(SetList);
			SetListPrintCommand = new RelayCommand(SetListPrint);

			RatiosNew = new ObservableCollection<double>();
			RatiosNewPrint = new ObservableCollection<double>();

			Project = GlobalSettings.Project;
			CreateSaveCommand = new RelayCommand(OnCreateSave, o => CanCreateSave());
			CancelCommand = new RelayCommand(OnCancel);
			CloseCommand = new RelayCommand(OnClose);
			CloseDwgFileCommand = new RelayCommand(CloseDwgFile);

			// No current file: defaults are drawing 1:1 and print 1:100, and both "to" lists get
			// every downscale value.
			if (GlobalSettings.ProjectFile == null)
			{
				DrawingRatioFrom = 1;
				PrintRatioFrom = 1;
				DrawingRatioTo = 1;
				PrintRatioTo = 100;
				foreach (double ratio in RatiosDownscale)
				{
					RatiosNew.Add(ratio);
					RatiosNewPrint.Add(ratio);
				}
			}
			else
			{
				ProjectFile = GlobalSettings.ProjectFile;

				DrawingRatioFrom = ProjectFile.DrawingRatioFrom;
				// A "from" of 1 means a downscale such as 1:50, so the full downscale list applies
				// and the stored "to" is kept. Any other "from", such as 2, is an upscale 2:1, so
				// the list holds only 1 and "to" is forced to 1.
				if (DrawingRatioFrom.Equals(1))
				{
					foreach (double ratio in RatiosDownscale)
					{
						RatiosNew.Add(ratio);
					}
					DrawingRatioTo = ProjectFile.DrawingRatioTo;
				}
				else
				{
					RatiosNew.Add(1);
					DrawingRatioTo = 1;
				}

				PrintRatioFrom = ProjectFile.PrintRatioFrom;
				if (PrintRatioFrom.Equals(1))
				{
					foreach (double ratio in RatiosDownscale)
					{
						RatiosNewPrint.Add(ratio);
					}
					PrintRatioTo = ProjectFile.PrintRatioTo;
				}
				else
				{
					RatiosNewPrint.Add(1);
					PrintRatioTo = 1;
				}
				// The setter stores the bare name; the FileName getter appends ".dwg" again when
				// read.
				FileName = Path.GetFileNameWithoutExtension(ProjectFile.FileName);
			}

			if (!GlobalSettings.IsDwgEdit)
				ScaleEditable = true;

			// Must run after ProjectFile is set, because in edit mode the check reads
			// ProjectFile.FileName.
			CheckIfCanRenameDwg();
		}

		/// <summary>
		/// The getter returns the name without ".dwg".
		/// </summary>
		public string DisplayFileName
		{
			get { return _filename; }
			set
			{
				_filename = value;
				OnPropertyChanged(() => DisplayFileName);
			}
		}

		public double DrawingRatioFrom
		{
			get { return _drawingRatioFrom; }
			set
			{
				_drawingRatioFrom = value;
				OnPropertyChanged(() => DrawingRatioFrom);
			}
		}

		public double DrawingRatioTo
		{
			get { return _drawingRatioTo; }
			set
			{
				_drawingRatioTo = value;
				OnPropertyChanged(() => DrawingRatioTo);
			}
		}

		public double PrintRatioFrom
		{
			get { return _printRatioFrom; }
			set
			{
				_printRatioFrom = value;
				OnPropertyChanged(() => PrintRatioFrom);
			}
		}

		public double PrintRatioTo
		{
			get { return _printRatioTo; }
			set
			{
				_printRatioTo = value;
				OnPropertyChanged(() => PrintRatioTo);
			}
		}

		public bool ScaleEditable
		{
			get { return _scaleEditable; }
			set
			{
				_scaleEditable = value;
				OnPropertyChanged(() => ScaleEditable);
			}
		}

		public bool RenameAvailable
		{
			get { return _renameAvailable; }
			set
			{
				_renameAvailable = value;
				OnPropertyChanged(() => RenameAvailable);
			}
		}

		public bool CloseButtonAvailable
		{
			get { return _closeButtonAvailable; }
			set
			{
				_closeButtonAvailable = value;
				OnPropertyChanged(() => CloseButtonAvailable);
			}
		}

		public Visibility RenameWarningVisible
		{
			get { return _renameWarningVisible; }
			set
			{
				_renameWarningVisible = value;
				OnPropertyChanged(() => RenameWarningVisible);
			}
		}

		public RelayCommand CreateSaveCommand { get; set; }

		public Project Project { get; set; }

		/// <summary>
		/// Static, so the value is shared by every instance and kept between them. The constructor
		/// assigns it only in edit mode, and OnCreateSave replaces it when a file is created.
		/// </summary>
		public static ProjectFile ProjectFile { get; set; }

		/// <summary>
		/// Returns _filename with ".dwg" appended, so a stored name "Plan" reads back as
		/// "Plan.dwg". Setting it raises no change notification.
		/// </summary>
		public string FileName
		{
			get { return _filename + ".dwg"; }
			set { _filename = value; }
		}

		public double[] RatiosUpscale { get; set; }

		public double[] RatiosDownscale { get; set; }

		public ObservableCollection<double> RatiosNew { get; set; }

		public ObservableCollection<double> RatiosNewPrint { get; set; }

		public RelayCommand CancelCommand { get; set; }

		public RelayCommand CloseCommand { get; set; }

		public RelayCommand SetListCommand { get; set; }

		public RelayCommand SetListPrintCommand { get; set; }

		public RelayCommand CloseDwgFileCommand { get; set; }

		/// <summary>
		/// Called when the drawing "from" value changes. The list is cleared and refilled, and "to"
		/// always resets to 1. Example: "from" 1 gives the choices 1 to 1000 with 1:1 selected;
		/// "from" 4 gives only 1, meaning 4:1.
		/// </summary>
		private void SetList()
		{
			RatiosNew.Clear();
			if (DrawingRatioFrom.Equals(1))
			{
				foreach (double ratio in RatiosDownscale)
				{
					RatiosNew.Add(ratio);
				}
				DrawingRatioTo = 1;
			}
			else
			{
				RatiosNew.Add(1);
				DrawingRatioTo = 1;
			}
		}

		/// <summary>
		/// Same rule as SetList, applied to the print ratios and RatiosNewPrint.
		/// </summary>
		private void SetListPrint()
		{
			RatiosNewPrint.Clear();
			if (PrintRatioFrom.Equals(1))
			{
				foreach (double ratio in RatiosDownscale)
				{
					RatiosNewPrint.Add(ratio);
				}
				PrintRatioTo = 1;
			}
			else
			{
				RatiosNewPrint.Add(1);
				PrintRatioTo = 1;
			}
		}

		private void CloseDwgFile()
		{
			// The rename check is repeated only when Close reports success, so an unlocked file
			// can then be renamed and the close button goes away.
			if (Dwg.Close(new List<string> { ProjectFile.FileName }))
				CheckIfCanRenameDwg();
			BringToFront.ToFront("SelvetraCAD - Менеджер проектов");
		}

		private void CheckIfCanRenameDwg()
		{
			// The || short-circuits, so for a new file ProjectFile is never read. For an existing
			// file, renaming is allowed only when the file under the project's DWG folder can be
			// deleted.
			RenameAvailable = IsNew || Dwg.CanDeleteDwg(Path.Combine(Path.Combine(GlobalSettings.Project.ProjectFolderPath, "DWG"),
					ProjectFile.FileName));
			RenameWarningVisible = RenameAvailable ? Visibility.Collapsed : Visibility.Visible;
			CloseButtonAvailable = !RenameAvailable;
		}

		public bool IsNew { get; set; }

		private void OnCancel()
		{
			GlobalSettings.IsDwgEdit = false;
			MergedModuleManagerViewModel.SetOpenProjectViewModel();
		}

		private void OnClose()
		{
			GlobalSettings.IsDwgEdit = false;
			MergedModuleManagerViewModel.Shutdown();
		}

		private bool CanCreateSave()
		{
			// Creating or saving needs a non-empty bare name; the ".dwg" suffix alone does not
			// count.
			return _filename != "";
		}

		private void OnCreateSave()
		{
			if (!GlobalSettings.IsDwgEdit)
			{
				// Directory.EnumerateFiles throws if the DWG folder is missing, so that folder
				// must already exist. Names are compared case-insensitively, and any answer other
				// than Yes aborts without writing.
				if (Directory.EnumerateFiles(Path.Combine(Project.ProjectFolderPath, @"DWG")).Any())
				{
					foreach (string file in Directory.EnumerateFiles(Path.Combine(Project.ProjectFolderPath, @"DWG")))
						if (string.Equals(Path.GetFileName(file), FileName, StringComparison.OrdinalIgnoreCase))
							if (MessageBox.Show(@"Заменить существующий файл пустым?", @"Файл с таким названием уже существует.", MessageBoxButton.YesNo,
									MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
								return;
				}

				ProjectFile = new ProjectFile(FileName)
				{
					DrawingRatioFrom = DrawingRatioFrom,
					PrintRatioFrom = PrintRatioFrom,
					DrawingRatioTo = DrawingRatioTo,
					PrintRatioTo = PrintRatioTo
				};
				OpenProjectViewModel.WriteToDwgFiles(ProjectFile, FileName);
				MergedModuleManagerViewModel.SetOpenProjectViewModel();				
			}
			else
			{
				// The ratios are copied onto the shared ProjectFile before any rename, so they
				// stay on that object even if the rename below fails.
				ProjectFile.DrawingRatioFrom = DrawingRatioFrom;
				ProjectFile.PrintRatioFrom = PrintRatioFrom;
				ProjectFile.DrawingRatioTo = DrawingRatioTo;
				ProjectFile.PrintRatioTo = PrintRatioTo;
				// Both names include ".dwg" and the comparison is case-sensitive. Example: stored
				// "Plan.dwg" against a typed "Plan" is equal, so no rename takes place.
				if (ProjectFile.FileName != FileName)
				{
					// If Rename returns false, IsDwgEdit stays set and the screen stays open.
					if (GlobalSettings.Rename(FileName))
					{
						GlobalSettings.IsDwgEdit = false;
						OpenProjectViewModel.EditDwg(ProjectFile);
						MergedModuleManagerViewModel.SetOpenProjectViewModel();						
					}
				}
				else
				{
					GlobalSettings.IsDwgEdit = false;
					OpenProjectViewModel.EditDwg(ProjectFile);
					MergedModuleManagerViewModel.SetOpenProjectViewModel();					
				}
			}
		}
	}
}
