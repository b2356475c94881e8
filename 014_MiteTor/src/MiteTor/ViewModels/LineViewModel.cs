using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Common.WPF;

namespace MiteTor.ViewModels
{
    /// <summary>
    /// One line type of the CommunicationLines section. Its values are, in order: name, position
    /// prefix, layer, default cable; the values after the layer are kept as read.
    /// </summary>
    public class LineViewModel : BaseViewModel
    {
        private Visibility _nameBorderVisibility = Visibility.Collapsed;
        private string _nameToolTip;

        public LineViewModel(string key, string[] values, ObservableCollection<LayerViewModel> layers)
        {
            Key = key;
            Values = values;
            Layers = layers;
        }

        public string Key { get; }

        public string[] Values { get; }

        public ObservableCollection<LayerViewModel> Layers { get; }

        public string Name
        {
            get { return Values[0]; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                LinesSettingsViewModel.Current.IsSomeChangesAreDone = true;
                Values[0] = value;
                OnPropertyChanged(() => Name);
            }
        }

        public string PositText
        {
            get { return Values[1]; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                LinesSettingsViewModel.Current.IsSomeChangesAreDone = true;
                Values[1] = value;
                OnPropertyChanged(() => PositText);
            }
        }

        public LayerViewModel SelectedLayer
        {
            get { return Layers.FirstOrDefault(x => x.Name == Values[2]); }
            set
            {
                // The list of layers is cleared when it is read again; the empty selection that
                // gives is not a choice of the user.
                if (value == null)
                    return;
                MainWindowViewModel.Current.ApplyButtonActive = true;
                LinesSettingsViewModel.Current.IsSomeChangesAreDone = true;
                Values[2] = value.Name;
                OnPropertyChanged(() => SelectedLayer);
            }
        }

        public Visibility NameBorderVisibility
        {
            get { return _nameBorderVisibility; }
            set
            {
                _nameBorderVisibility = value;
                OnPropertyChanged(() => NameBorderVisibility);
            }
        }

        public string NameToolTip
        {
            get { return _nameToolTip; }
            set
            {
                _nameToolTip = value;
                OnPropertyChanged(() => NameToolTip);
            }
        }
    }
}
