using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace MiteTor.ViewModels
{
    /// <summary>
    /// Communication lines tab: name, position prefix and layer of each line type.
    /// </summary>
    class LinesSettingsViewModel : BaseViewModel
    {
        public static LinesSettingsViewModel Current;

        /// <summary>
        /// Static validity flag for the tab, read by the main view model; cleared by
        /// LineNameChanged while some line name is wrong.
        /// </summary>
        public static bool CanUserApply { get; set; }

        public bool IsSomeChangesAreDone { get; set; }

        public ObservableCollection<LineViewModel> Lines { get; set; }

        public ObservableCollection<LayerViewModel> Layers { get; set; }

        public LinesSettingsViewModel()
        {
            Current = this;
            Lines = new ObservableCollection<LineViewModel>();
            Layers = new ObservableCollection<LayerViewModel>();
            ReadLayers();
            ReadLines();
            CanUserApply = true;
            IsSomeChangesAreDone = false;
        }

        public void ReadLayers()
        {
            Layers.Clear();
            foreach (var tmp in XmlConfigWorker.ReadSectionLayers())
            {
                Layers.Add(new LayerViewModel(tmp.Key, tmp.Value));
            }
        }

        public void ReadLines()
        {
            Lines.Clear();
            foreach (var tmp in XmlConfigWorker.ReadSectionCommunicationLines())
            {
                Lines.Add(new LineViewModel(tmp.Key, tmp.Value, Layers));
            }
            // Lines read again after an import or a reset count as a change, as on the other tabs.
            IsSomeChangesAreDone = true;
        }

        //проверка имени линии: модули ищут тип линии по имени, поэтому оно не пустое и не повторяется
        public static void LineNameChanged(string key)
        {
            LineViewModel line = Current.Lines.First(x => x.Key == key);
            bool isValid = !string.IsNullOrWhiteSpace(line.Name) && Current.Lines.All(x => x == line || x.Name != line.Name);
            line.NameBorderVisibility = isValid ? Visibility.Collapsed : Visibility.Visible;
            line.NameToolTip = isValid ? null : "Имя линии не может быть пустым и совпадать с именем другой линии";
            CanUserApply = Current.Lines.All(x => x.NameBorderVisibility == Visibility.Collapsed);
        }

        internal void WriteSettings()
        {
            if (IsSomeChangesAreDone)
            {
                IsSomeChangesAreDone = false;
                XmlConfigWorker.WriteChunkSettings(Lines.ToDictionary(x => x.Key, x => x.Values), SettingsNames.SectionCommLines);
            }
        }
    }
}
