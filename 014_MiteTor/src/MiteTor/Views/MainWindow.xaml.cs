/*
 * Code-behind for the settings window. At construction it restores the window's size, position,
 * maximized state and last open tab, and it saves them when the window closes. Most input handlers
 * pass focus-loss or text-change events to the static Current instance of the matching view model,
 * which does the checking. EnableToolTip lets those view models show or clear a hint on the
 * matching text box of the window constructed last. Each time the window is activated, the first
 * running process named GlobalNames.UgoProcessName is killed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using MiteTor.ViewModels;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using Common.Helpers.AutoCad;
using ComboBox = System.Windows.Controls.ComboBox;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Application = System.Windows.Application;
using Point = System.Drawing.Point;
using SystemParameters = System.Windows.SystemParameters;
using Window = System.Windows.Window;
using static MiteTor.ViewModels.LayersSettingsViewModel;
using static MiteTor.ViewModels.LinesSettingsViewModel;
using static MiteTor.ViewModels.OtherSettingsViewModel;
using static MiteTor.ViewModels.DocsSettingsViewModel;
using static MiteTor.ViewModels.UgoEquipSettingsViewModel;
using static MiteTor.ViewModels.TextSettingsViewModel;
using static MiteTor.ViewModels.MainWindowViewModel;

namespace MiteTor.Views
{
    public partial class MainWindowView
    {

		/// <summary>
		/// The static EnableToolTip reaches the text boxes through this reference, so it needs a
		/// constructed window.
		/// </summary>
		public static MainWindowView Current;
		/// <summary>
		/// Updated by SelectionChanged and written to disk by SaveTab on close. Setting
		/// SelectedIndex in RestoreTab raises SelectionChanged, so a restored tab is kept here even
		/// if the user never switches tabs.
		/// </summary>
		private static int _currentSelectedTab;
		public MainWindowView()
        {
			Current = this;
			InitializeComponent();
			// Size is applied before positioning because CenterWindowOnScreen uses Width and
			// Height.
			Width = Properties.User.Default.Width;
			Height = Properties.User.Default.Height;
			// The point is scaled to physical pixels and truncated only for the screen test; the real
			// position keeps its double values.
			double dpiScale = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth;
			// For example, if the primary screen is 2880 wide in Forms units and 1920 in WPF
			// units, dpiScale is 1.5, so a saved Left of 100.7 is tested as x 151.
			Point topLeftPnt = new Point((int)(Properties.User.Default.Left * dpiScale), (int)(Properties.User.Default.Top * dpiScale));
			if (Properties.User.Default.FirstRun || !System.Windows.Forms.Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
				CenterWindowOnScreen();
			else
			{
				Left = Properties.User.Default.Left;
				Top = Properties.User.Default.Top;
				// The maximized state is restored only when the saved position is on a screen,
				// because the centring path ignores it.
				if (Properties.User.Default.Maximized)
					WindowState = WindowState.Maximized;
			}

			// This flag reaches disk only when MainWindowView_OnClosed calls Save.
			Properties.User.Default.FirstRun = false;
			// Runs after InitializeComponent because the TabControl field and its SelectionChanged
			// handler are connected there.
			RestoreTab();
		}

		#region Логика управления окном

		//метод отвечающий за расположение окна по центру экрана
		private void CenterWindowOnScreen()
        {
	        double screenWidth = SystemParameters.PrimaryScreenWidth;
	        double screenHeight = SystemParameters.PrimaryScreenHeight;
	        Left = (screenWidth / 2) - (Width / 2);
	        Top = (screenHeight / 2) - (Height / 2);
		}
		//метод, при закрытии окна
		private void MainWindowView_OnClosed(object sender, EventArgs e)
	    {
		    Logger.Info("Закрыта программа настроек");
			// When the window is maximized only the flag is stored, so the size and position saved
			// from an earlier normal-state session stay in place for restoring.
			if (WindowState == WindowState.Maximized)
			{
				Properties.User.Default.Maximized = true;
			}
			else
			{
				Properties.User.Default.Maximized = false;
				Properties.User.Default.Width = Width;
				Properties.User.Default.Height = Height;
				Properties.User.Default.Top = Top;
				Properties.User.Default.Left = Left;
			}
		    Properties.User.Default.Save();
			SaveTab();
		}

		private void AngleChangeLostFocusHandler(object sender, RoutedEventArgs e)
		{
			TextSettingsViewModel.Current.AngleChange();
		}

		private void CompressionChangeLostFocusHandler(object sender, RoutedEventArgs e)
		{
			TextSettingsViewModel.Current.CompressionChange();
		}
		//метод для включения подсказок для ввода на вкладке текста
		public static void EnableToolTip(string param, bool action)
        {
            // Keys are matched in lower case and an unknown key does nothing. A true action sets
            // the hint text and a false one clears it by setting null.
            switch (param)
            {
                case "angle":
                    Current.Angle.ToolTip = action ? "Угол должен находится в диапазоне от -85 до 85" : null;
                    break;
                case "compression":
                    Current.Compression.ToolTip = action ? "Степень сжатия текста должна находится в диапазоне от 0.01 до 100" : null;
                    break;
                case "installheight":
                    Current.InstallHeight.ToolTip = action ? "Высота установки должна быть больше нуля" : null;
                    break;
                case "cableheight":
                    Current.CableHeight.ToolTip = action ? "Высота прокладки кабеля должна быть больше нуля" : null;
                    break;
                case "reserve":
                    Current.Reserve.ToolTip = action ? "Запас должен быть больше нуля" : null;
                    break;
                case "posittext":
                    Current.PositText.ToolTip = action ? "Обозначение не может быть пустым, оканчиваться на цифру, а также содержать символы | # $" : null;
                    break;
            }
        }
		//проверка польй ввода на вкладке по опросному листу на корректность введенных данных
		private void InstallHeightLostFocusHandler(object sender, RoutedEventArgs e)
		{
			// These four handlers act on SelectedEquipment, so an equipment item must be selected
			// when the box loses focus.
			UgoEquipSettingsViewModel.Current.SelectedEquipment.InstallHeightChange();
		}

		private void CableHeightLostFocusHandler(object sender, RoutedEventArgs e)
		{
			UgoEquipSettingsViewModel.Current.SelectedEquipment.CableHeightChange();
		}

		private void ReserveLostFocusHandler(object sender, RoutedEventArgs e)
		{
			UgoEquipSettingsViewModel.Current.SelectedEquipment.ReserveHeightChange();
		}

		private void PositTextLostFocusHandler(object sender, RoutedEventArgs e)
		{
			UgoEquipSettingsViewModel.Current.SelectedEquipment.PositTextChange();
		}

		//событие для нажатия на вкладку
		private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_currentSelectedTab = TabControl.SelectedIndex;
		}
		//метод для сохранения открытой вкладки
		private void SaveTab()
		{
			string filePath = @"lastOpenedTab.xml";
			// The file in GlobalNames.ProjectSettingsPath ends up as Settings holding one
			// LastOpenedTab element, for example with the value 2.
			if (File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, filePath)))
				File.Delete(Path.Combine(GlobalNames.ProjectSettingsPath, filePath));
			XDocument xDocument = new XDocument();
			XElement lastOpenedTab = new XElement("LastOpenedTab") { Value = _currentSelectedTab.ToString() };
			var xel = new XElement("Settings");
			xel.Add(lastOpenedTab);
			xDocument.Add(xel);
			xDocument.Save(Path.Combine(GlobalNames.ProjectSettingsPath, filePath));
		}
		//восстановление открытой вкладки
		private void RestoreTab()
		{
			string filePath = @"lastOpenedTab.xml";
			if (File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, filePath)))
			{
				var xml = XDocument.Load(Path.Combine(GlobalNames.ProjectSettingsPath, filePath));
				// A missing file or element leaves the default tab, and int.Parse throws if the
				// stored value is not a number.
				if (xml.Root?.Element("LastOpenedTab") != null)
				{
					XElement lastOpenedTab = xml.Root.Element("LastOpenedTab");
					TabControl.SelectedIndex = int.Parse(lastOpenedTab.Value);
				}
			}
		}
		//проскролливание окна при заполнении свойств примитивов
		private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			ScrollViewer scv = (ScrollViewer)sender;
			// Delta is positive when the wheel turns away from the user, so an offset of 300 with
			// a Delta of 120 scrolls up to 180. Handled stops the inner controls from also
			// reacting to the wheel.
			scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
			e.Handled = true;
		}
		//проверка на корректность введения имени линии
		private void LineNameLostFocus(object sender, RoutedEventArgs e)
		{
			// The text box comes from a template, so its DataContext is expected to be a
			// LineViewModel. Any other context is ignored, otherwise the line's Key goes to
			// LineNameChanged through the static imports.
			LineViewModel line = (sender as TextBox)?.DataContext as LineViewModel;
			if (line != null)
				LineNameChanged(line.Key);
		}
		//проверка данных интервала автосохранения
		private void BackupIntervalMinutesTextChanged(object sender, RoutedEventArgs e)
		{
			// Raised on every keystroke, not on focus loss, so the check runs while the user
			// types.
			OtherSettingsViewModel.Current.BackupIntervalMinutesChanged();
		}
		//позволяет перемещать окно
		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}
		private void MainWindowView_OnActivated(object sender, EventArgs e)
		{
			//если есть процесс ugo, то прибить его
			var ugoProcess = Process.GetProcessesByName(GlobalNames.UgoProcessName);
			// Only the first process that matches is killed, and the check repeats each time the
			// window is activated.
			if (ugoProcess.Any())
			{
				ugoProcess.First().Kill();
			}
		}

		#endregion
	}
}
