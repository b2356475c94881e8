/*
 * Shows a picker with numbered colour buttons 0 to 254, each tinted from colors.xml in the Assets
 * folder next to the executable. A click stores the number and its colour in static fields, so a
 * caller can read ChoosedColor and ChoosedColorToShow after the dialog closes with DialogResult
 * true. SetChoosedColor works on the window that was constructed last, so it must be called after
 * construction, which resets the choice to 0. The window position is saved to user settings on
 * close and is restored on the next opening only if the saved top-left point lies inside a
 * screen's working area.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Common.Helpers;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Point = System.Drawing.Point;
using SystemParameters = System.Windows.SystemParameters;
using Window = System.Windows.Window;

namespace MiteTor.Views
{
    /// <summary>
    /// Логика взаимодействия для ColorPickerWindow.xaml
    /// </summary>
    public partial class ColorPickerWindow
    {
        public static int ChoosedColor;
        public static Color ChoosedColorToShow;
        public static XDocument Xmlfile;
        /// <summary>
        /// Set by the constructor and used by the static SetChoosedColor; it stays null until the
        /// first window is created.
        /// </summary>
        private static ColorPickerWindow _current;

        public ColorPickerWindow()
        {
	        _current = this;
            InitializeComponent();
			// The saved double coordinates are truncated to int only for the screen test, and no
			// DPI scaling is applied here.
			Point topLeftPnt = new Point((int)Properties.User.Default.ChooseColorLeft, (int)Properties.User.Default.ChooseColorTop);
			if (Properties.User.Default.ChooseColorFirstRun || !System.Windows.Forms.Screen.AllScreens.Any(x => x.WorkingArea.Contains(topLeftPnt)))
				CenterWindowOnScreen();
			else
			{
				Left = Properties.User.Default.ChooseColorLeft;
				Top = Properties.User.Default.ChooseColorTop;
			}

			// Cleared so that later openings use the saved position; it is persisted only when
			// ChooseColor_OnClosed calls Save.
			Properties.User.Default.ChooseColorFirstRun = false;
			AddButtons();
            // Each new window starts at number 0 with a black preview, so a caller that wants
            // another starting colour calls SetChoosedColor afterwards.
            ChoosedColor = 0;
            wrapPanelShow.Background = Brushes.Black;
        }
		//метод, опеределяющий начальный выбранный цвет
        public static void SetChoosedColor(int colorNum)
        {
	        ChoosedColor = colorNum;
            // Each GetColorByNum call reloads colors.xml, so this method reads the file twice.
            _current.wrapPanelShow.Background = new SolidColorBrush(GetColorByNum(ChoosedColor));
            ChoosedColorToShow = GetColorByNum(ChoosedColor);
        }
		//метод отвечающий за расположение окна по центру экрана
        private void CenterWindowOnScreen()
        {
	        double screenWidth = SystemParameters.PrimaryScreenWidth;
	        double screenHeight = SystemParameters.PrimaryScreenHeight;
	        Left = (screenWidth / 2) - (Width / 2);
	        Top = (screenHeight / 2) - (Height / 2);
        }
        //метод для динамического создания кнопок
        private void AddButtons()
        {
            // Creates 255 buttons numbered 0 to 254. Each name is "b" plus its number so that the
            // click handler can recover the number, for example b17 gives 17.
            Button[] b = new Button[255];
			//проход по всем кнопкам для из заполнения
			for (var i = 0; i < 255; i++)
            {
                b[i] = new Button { Name = "b" + i, Width = 24, Height = 20, Margin = new Thickness(1), Padding = new Thickness(0), BorderBrush = Brushes.Black, Content = "" + i };
                b[i].Click += button_Click1;
                b[i].Background = new SolidColorBrush(GetColorByNum(i));
            }
			//добавление кнопок на панель
            for (var i = 0; i < b.Length; i++)
            {
                // Numbers 0 to 7 go to wrapPanelMain and numbers 8 to 254 go to wrapPanel.
                if (i < 8)
                    wrapPanelMain.Children.Add(b[i]);
                else
                    wrapPanel.Children.Add(b[i]);
            }
        }

        private void button_Click1(object sender, RoutedEventArgs e) //нажатие на кнопку
        {
            // Removing "b" from a name such as "b42" leaves "42", which parses to 42.
            ChoosedColor = int.Parse(((Button)sender).Name.Replace("b", string.Empty));
            ChoosedColorToShow = GetColorByNum(ChoosedColor);
            wrapPanelShow.Background = new SolidColorBrush(GetColorByNum(ChoosedColor));
        }

        //метод, определяющий цвет по номеру
        private static Color GetColorByNum(int num)
        {
			// The file is read again on every call, once per button during construction, and the
			// last load is kept in the static Xmlfile.
			Xmlfile = XDocument.Load(Path.Combine(Path.Combine(AppPaths.ExeFolder, "Assets"), "colors.xml"));
	        // A default Color has every channel at 0, alpha included, so a document without a root
	        // yields a fully transparent colour because the early return skips the alpha of 255.
	        var result = new Color();
            if (Xmlfile.Root == null) return result;
            // Looks up an element such as Color5 with red, green and blue children. A missing
            // child leaves that channel at 0, a missing element gives opaque black, and byte.Parse
            // throws on text that is not a number from 0 to 255.
            XElement xel = Xmlfile.Root.Element("Color" + num);
            XElement xel2 = xel?.Element("red");
            if (xel2 != null)
            {
                result.R = byte.Parse(xel2.Value);
            }
            XElement xel3 = xel?.Element("green");
            if (xel3 != null) 
                result.G = byte.Parse(xel3.Value);
            XElement xel4 = xel?.Element("blue");
            if (xel4 != null)
                result.B = byte.Parse(xel4.Value);
            result.A = 255;
            return result;
        }

        private void Accept_Click(object sender, RoutedEventArgs e) //нажатие на кнопку применить
        {
            // window is the root element named in the XAML, which is this window. Setting
            // DialogResult is only allowed when the window was opened with ShowDialog.
            if (window != null)
            {
                window.DialogResult = true;
                window.Close();
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e) //нажатие на кнопку закрыть
        {
            if (window != null)
            {
                window.DialogResult = false;
                window.Close();
            }
        }

        /// <summary>
        /// DragMove requires the left button to be pressed, so the check avoids calling it for the
        /// other buttons.
        /// </summary>
        private void ChooseColor_OnMouseDown(object sender, MouseButtonEventArgs e) //перемещение окна
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

		private void ChooseColor_OnClosed(object sender, EventArgs e)
		{
			// Stored as doubles. The constructor truncates them to int only when it tests whether
			// the point is on a screen.
			Properties.User.Default.ChooseColorLeft = Left;
			Properties.User.Default.ChooseColorTop = Top;
			Properties.User.Default.Save();
		}
	}
}
