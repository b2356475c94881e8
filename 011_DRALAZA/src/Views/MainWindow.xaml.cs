using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DRALAZA.Models;
using DRALAZA.Models.DatabaseModels;
using DRALAZA.ViewModels;

namespace DRALAZA.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml. Окно одно на программу, поэтому модель представления
    /// обращается к нему через статические методы.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static MainWindow _current;

        public MainWindow()
        {
            // Assigned before InitializeComponent, because the view model created there already calls
            // the static methods below.
            _current = this;
            InitializeComponent();
        }

        private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

        /// <summary>
        /// Описание вида "Метка: &amp;значение\n&amp;Метка: &amp;значение": метки выводятся жирным.
        /// </summary>
        public static void SetDescription(string description)
        {
            var parts = description.Split('&');
            _current.DescriptionText.Inlines.Clear();
            for (var i = 0; i < parts.Length; i++)
                _current.DescriptionText.Inlines.Add(i % 2 == 0 ? new Bold(new Run(parts[i])) : (Inline)new Run(parts[i]));
        }

        public static void SelectInLastInserted(int index)
        {
            _current.LastInsertedList.SelectedIndex = index;
        }

        /// <summary>
        /// The list is filled through its binding, so the first item is selected once the dispatcher
        /// has shown it.
        /// </summary>
        public static void GetFirstItem()
        {
            _current.Dispatcher.BeginInvoke(new Action(() => _current.EquipmentList.SelectedIndex = 0));
        }

        /// <summary>
        /// Текст позиции редактируется только у адресного оборудования.
        /// </summary>
        public static void SetPositionText(bool isEnabled)
        {
            _current.PositionTextBox.IsEnabled = isEnabled;
        }

        private void OnCategorySelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is EquipTreeXmlItem category)
                ViewModel.SelectedCategoryChangedCommand.Execute(category);
        }

        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.SelectedItemChangedCommand.Execute(((ListBox)sender).SelectedItem as BaseEquipmentItem);
        }

        private void OnParamChanged(object sender, EventArgs e)
        {
            ViewModel.SaveParamsAndValidate.Execute(bool.FalseString);
        }

        /// <summary>
        /// Поля, из которых складывается префикс позиции: после них пересчитывается следующий номер.
        /// </summary>
        private void OnPositionChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveParamsAndValidate.Execute(bool.TrueString);
        }

        private void OnGroupNumberChanged(object sender, EventArgs e)
        {
            ViewModel.GroupNumberChangeCommand.Execute();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            ViewModel.CloseSaveCondition.Execute();
        }
    }
}
