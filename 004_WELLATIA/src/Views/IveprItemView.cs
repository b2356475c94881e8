/*
 * Code-behind of one item view in the calculation window. It filters typed input to digits and
 * lets Esc restore a text box's value from when it got focus. Edits, formula changes and text
 * changes all trigger the view model's UpdateAllValues. Devices can be dragged from one item's
 * grid into another's, merging counts when the article already exists there.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELLATIA.ViewModels;

namespace WELLATIA.Views
{
    public partial class IveprItemView
    {
        public IveprItemView()
        {
            InitializeComponent();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit, so "5" passes and "5," is blocked.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private string PreviousText { get; set; }
        private TextBox SelectedTextBox { get; set; }

        /// <summary>
        /// Restores the snapshot taken on focus and moves focus to the element named focusable,
        /// ending the edit. Nothing happens before any text box has had focus.
        /// </summary>
        private void OnEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && PreviousText != null)
            {
                SelectedTextBox.Text = PreviousText;
                focusable.Focus();
            }
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                SelectedTextBox = tb;
                PreviousText = tb.Text;
            }
        }

        private void DeleteDeviceHandler(object sender, RoutedEventArgs e)
        {
            // Deletion is requested by Article, not by the device object.
            var device = (sender as Button)?.DataContext as DeviceViewModel;
            if(device != null)
                (DataContext as IveprItemViewModel)?.DeleteDeviceCommand.Execute(device.Article);
        }

        private void NumberChanged(object sender, TextChangedEventArgs e)
        {
            ExecuteUpdateAllValues();
        }

        private void SelectionChangeHandler(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as IveprItemViewModel;
            vm?.ValidateVoltage();
        }

        private void UpdateValuesOnFormulaChange(object sender, RoutedEventArgs e)
        {
            ExecuteUpdateAllValues();
        }

        private void UpdateValuesOnChanges(object sender, TextChangedEventArgs e)
        {
            ExecuteUpdateAllValues();
        }

        /// <summary>
        /// Shared target of the change handlers; does nothing when DataContext is not an
        /// IveprItemViewModel.
        /// </summary>
        private void ExecuteUpdateAllValues()
        {
            (DataContext as IveprItemViewModel)?.UpdateAllValues.Execute();
        }

        private void DataGridMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to its DataGrid, then drags that
            // grid's SelectedItem.
            var dataGrid = GetParent<DataGrid>(e.OriginalSource as DependencyObject);
            if (!(dataGrid?.SelectedItem is DeviceViewModel device))
                return;

            // The self-consumption row cannot be dragged.
            if (device.Name != Helpers.IveprHelper.IveprSelfConsumptionNameString)
            {
                var data = new DragDropData
                {
                    Device = device,
                    Context = DataContext as IveprItemViewModel
                };
                // DoDragDrop blocks until the drop completes or is cancelled.
                DragDrop.DoDragDrop(dataGrid, data, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Returns null when no ancestor of type T exists.
        /// </summary>
        private T GetParent<T>(DependencyObject d) where T : class
        {
            while (d != null && !(d is T))
                d = VisualTreeHelper.GetParent(d);

            return d as T;
        }

        private void DataGridDropHandler(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(DragDropData)) is DragDropData data))
                return;

            if (!(DataContext is IveprItemViewModel target))
                return;

            // A drop onto the same item does nothing. Otherwise the device leaves the source; an
            // existing target row with the same Article absorbs its Count (2 + 3 = 5), else the
            // dragged object is inserted at the top. Both sides then recalculate.
            if (data.Context != target)
            {
                data.Context.Devices.Remove(data.Device);
                var targetDevice = target.Devices.FirstOrDefault(x => x.Article == data.Device.Article);

                if (targetDevice != null)
                {
                    targetDevice.Count += data.Device.Count;
                }
                else
                {
                    target.Devices.Insert(0, data.Device);
                }

                data.Context.OnUpdateAllValues();
                target.OnUpdateAllValues();
            }
        }

        /// <summary>
        /// Drag payload carrying the device together with its source view model, so the drop
        /// handler can remove it from there.
        /// </summary>
        private class DragDropData
        {
            public DeviceViewModel Device { get; set; }
            public IveprItemViewModel Context { get; set; }
        }
    }
}
