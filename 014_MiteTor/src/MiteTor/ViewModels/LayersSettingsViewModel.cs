using System.Collections.ObjectModel;
using System.Linq;
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace MiteTor.ViewModels
{
    /// <summary>
    /// Layers tab: the layers of the LAYERS section with their colours. The documents tab shares
    /// this instance's Layers collection.
    /// </summary>
    class LayersSettingsViewModel : BaseViewModel
    {
        public static LayersSettingsViewModel Current;

        public ObservableCollection<LayerViewModel> Layers { get; set; }

        public bool IsSomeChangesAreDone { get; set; }

        public LayersSettingsViewModel()
        {
            Current = this;
            Layers = new ObservableCollection<LayerViewModel>();
            ReadLayers();
            // Opening the dialog is not an edit.
            IsSomeChangesAreDone = false;
        }

        public void ReadLayers()
        {
            // The collection is refilled, not replaced, because the documents tab holds it.
            Layers.Clear();
            foreach (var tmp in XmlConfigWorker.ReadSectionLayers())
            {
                Layers.Add(new LayerViewModel(tmp.Key, tmp.Value));
            }
            // Layers read again after an import or a reset count as a change, as on the other
            // tabs, so Apply passes them to the drawing.
            IsSomeChangesAreDone = true;
        }

        internal void WriteSettings()
        {
            if (IsSomeChangesAreDone)
            {
                IsSomeChangesAreDone = false;
                XmlConfigWorker.WriteChunkSettings(Layers.ToDictionary(x => x.Name, x => x.Values), SettingsNames.SectionLayers);
            }
        }
    }
}
