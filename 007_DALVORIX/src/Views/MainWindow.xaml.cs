/*
 * Hosts the numbering window: it restores its last saved position from user settings, or centres
 * itself on the primary screen on first run, and saves the position back when it closes; a
 * left-button press drags it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModulesLibrary.utils;
using DALVORIX.Properties;
using DALVORIX.ViewModels;

namespace DALVORIX.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Текущее открытое окно
        /// </summary>
        private static MainWindow _current;
        public MainWindow()
        {
            InitializeComponent();
            _current = this;
            // Unlike the edit window, the saved position is used without checking that it lies on
            // any current screen.
            if (DALVORIX.Properties.User.Default.FirstRun)
            {
                CenterWindowOnScreen();                
            }
            else
            {
                Top = DALVORIX.Properties.User.Default.Top;
                Left = DALVORIX.Properties.User.Default.Left;
            }
            // The edit window reads the same FirstRun flag, so only the window that opens first
            // does the centring.
            DALVORIX.Properties.User.Default.FirstRun = false;
            Closed += (e, i) =>IsClosed = true;
        }

        /// <summary>
        /// Признак закрытия окна
        /// </summary>
        public bool IsClosed { get; set; }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void CenterWindowOnScreen()
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // Example: a 1366×768 primary screen and a 600×400 window give Left 383 and Top 184.
            Left = (screenWidth / 2) - (Width / 2);
            Top = (screenHeight / 2) - (Height / 2);
        }

        private void MainWindowView_OnClosed(object sender, EventArgs e)
        {
            Logger.Info("Закрыто окно нумерации");
            DALVORIX.Properties.User.Default.Top = this.Top;
            DALVORIX.Properties.User.Default.Left = this.Left;
            DALVORIX.Properties.User.Default.Save();
        }
    }
}
