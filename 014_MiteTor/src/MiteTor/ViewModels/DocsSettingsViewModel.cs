/*
 * Holds the chosen layers for four kinds of document element (frames, tables, schemas, notes) and
 * reads and writes their names under the TABLES section of the XML config through XmlConfigWorker.
 * The choices are taken from the same layer collection that LayersSettingsViewModel.Current holds,
 * so that view model must exist before this one is built. Every selection setter sets
 * MainWindowViewModel.Current.ApplyButtonActive, so MainWindowViewModel must also exist first,
 * because the constructor already assigns all four. Current holds the last instance constructed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Common.WPF;
using ModulesLibrary.utils;

namespace MiteTor.ViewModels
{
	class DocsSettingsViewModel : BaseViewModel
	{
		public static DocsSettingsViewModel Current;
		public DocsSettingsViewModel()
		{
			Layers = new ObservableCollection<LayerViewModel>();
			// Current is set before ReadSettings, so the static reference is valid even if reading
			// the settings throws.
			Current = this;
			ReadSettings();
		}
		public void ReadSettings()
		{
			// Takes the collection instance from the layers view model itself, so the empty one
			// created in the constructor is dropped and both view models share one list.
			Layers = LayersSettingsViewModel.Current.Layers;
			// First throws InvalidOperationException when no layer carries the stored name, for
			// example after that layer was removed or when the list is empty.
			SelectedFrameLayer = Layers.First(x => x.Name == XmlConfigWorker.Read("Рамки", "TABLES"));
			SelectedTableLayer = Layers.First(x => x.Name == XmlConfigWorker.Read("Таблицы", "TABLES"));
			SelectedSchemasLayer = Layers.First(x => x.Name == XmlConfigWorker.Read("Схемы", "TABLES"));
			SelectedNoteLayer = Layers.First(x => x.Name == XmlConfigWorker.Read("Выноски", "TABLES"));
		}
		
		//свойства
		public ObservableCollection<LayerViewModel> Layers { get; set; }

		private LayerViewModel _selectedFrameLayer;
		public LayerViewModel SelectedFrameLayer
		{
			get { return _selectedFrameLayer; }
			set
			{
				// Runs on every assignment, even when the value does not change, so loading
				// settings in ReadSettings also marks Apply as active.
				MainWindowViewModel.Current.ApplyButtonActive = true;
				_selectedFrameLayer = value;
				OnPropertyChanged(() => SelectedFrameLayer);
			}
		}

		private LayerViewModel _selectedTableLayer;
		public LayerViewModel SelectedTableLayer
		{
			get { return _selectedTableLayer; }
			set
			{
				MainWindowViewModel.Current.ApplyButtonActive = true;
				_selectedTableLayer = value;
				OnPropertyChanged(() => SelectedTableLayer);
			}
		}

		private LayerViewModel _selectedSchemasLayer;
		public LayerViewModel SelectedSchemasLayer
		{
			get { return _selectedSchemasLayer; }
			set
			{
				MainWindowViewModel.Current.ApplyButtonActive = true;
				_selectedSchemasLayer = value;
				OnPropertyChanged(() => SelectedSchemasLayer);
			}
		}

		private LayerViewModel _selectedNoteLayer;
		public LayerViewModel SelectedNoteLayer
		{
			get { return _selectedNoteLayer; }
			set
			{
				MainWindowViewModel.Current.ApplyButtonActive = true;
				_selectedNoteLayer = value;
				OnPropertyChanged(() => SelectedNoteLayer);
			}
		}

		internal void WriteSettings()
		{
			// Expects all four selections to be set, because a null one throws on .Name before the
			// remaining keys are written.
			XmlConfigWorker.Write("Рамки", SelectedFrameLayer.Name, "TABLES");
			XmlConfigWorker.Write("Таблицы", SelectedTableLayer.Name, "TABLES");
			XmlConfigWorker.Write("Схемы", SelectedSchemasLayer.Name, "TABLES");
			XmlConfigWorker.Write("Выноски", SelectedNoteLayer.Name, "TABLES");
		}
	}
}
