using System;
using Common.WPF;
using MiteTor.Misc;
using MiteTor.Views;

namespace MiteTor.ViewModels
{
    /// <summary>
    /// One layer of the LAYERS section: the layer name is the section key, and the first of its
    /// values is the colour number; the other values are kept as read and written back unchanged.
    /// </summary>
    public class LayerViewModel : BaseViewModel
    {
        public LayerViewModel(string name, string[] values)
        {
            Name = name;
            Values = values;
            ChooseColorCommand = new RelayCommand(OnChooseColor);
        }

        public string Name { get; }

        public string[] Values { get; }

        public RelayCommand ChooseColorCommand { get; }

        public int Color
        {
            get { return int.Parse(Values[0]); }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                LayersSettingsViewModel.Current.IsSomeChangesAreDone = true;
                Values[0] = value.ToString();
                OnPropertyChanged(() => Color);
                OnPropertyChanged(() => ColorName);
            }
        }

        // Цвета 1-7 показываются по имени, остальные - номером
        public string ColorName => Enum.IsDefined(typeof(AutoCadColors), Color) ? ((AutoCadColors)Color).ToString() : Color.ToString();

        //выбор цвета слоя в окне палитры
        private void OnChooseColor()
        {
            var picker = new ColorPickerWindow();
            ColorPickerWindow.SetChoosedColor(Color);
            if (picker.ShowDialog() == true)
                Color = ColorPickerWindow.ChoosedColor;
        }
    }
}
