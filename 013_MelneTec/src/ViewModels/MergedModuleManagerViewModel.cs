/*
 * Chooses the page the manager window shows through one integer, SwitchView, which the static
 * Set*View methods change on the instance held in Current. The constructor loads global settings
 * and starts on page 2 when a command parameter names a project and GlobalSettings.Project ends up
 * set, otherwise on page 1. EnterEvent runs the create or save command of whichever of pages 3, 4
 * or 5 is showing, and Shutdown saves settings before closing the application.
 */
using System.Windows;
using Common;
using Common.WPF;
using ModulesLibrary;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using MelneTec.Logic;

namespace MelneTec.ViewModels
{
    internal class MergedModuleManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by the constructor; every static method here reaches the instance through it, so
        /// they throw if called before one exists.
        /// </summary>
        public static MergedModuleManagerViewModel Current;

        public MergedModuleManagerViewModel()
        {
            Current = this;
            GlobalSettings.Load();

            if (MainWindowViewModel.CommandParameter != null && MainWindowViewModel.CommandParameter != "none")
            {
                Logger.Info("Открыт проект " + MainWindowViewModel.CommandParameter);
                MainWindowViewModel.GlobalSettingsWrite(MainWindowViewModel.CommandParameter);
                // Falls back to page 1 when opening the named project leaves
                // GlobalSettings.Project null.
                Current.SwitchView = GlobalSettings.Project != null ? 2 : 1;
            }
            else
            {
                Current.SwitchView = 1;
            }

        }

        public static void SetMainWindowView()
        {
            Current.SwitchView = 1;
        }
        public static void SetOpenProjectViewModel()
        {
            Current.SwitchView = 2;
        }
        public static void SetCreateEditProjectView()
        {
            Current.SwitchView = 3;
        }
        public static void SetCreateEditDWGView()
        {
            Current.SwitchView = 4;
        }
        public static void SetAddExistingDwgView()
        {
            Current.SwitchView = 5;
        }

        public void EnterEvent()
        {
            // Pages 1 and 2 have no command here, so the event does nothing on them.
            if (Current.SwitchView == 3)
                CreateEditProjectView.CreateCommand();

            if (Current.SwitchView == 4)
                CreateEditDwgFileView.CreateSaveCommand();

            if (Current.SwitchView == 5)
                AddExistingDwgView.CreateCommand();
        }

        public static void Shutdown()
        {
            // Settings are saved and the manager-open flag cleared before the application shuts
            // down, so both persist.
            GlobalSettings.Save();
            XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, "False", SettingsNames.SectionCommon);
            Application.Current.Shutdown();
        }
        public static void MinimizeWindow()
        {
            Current.WindowState = WindowState.Minimized;
        }

        private int _switchView;
        public int SwitchView
        {
            get { return _switchView; }
            set
            {
                _switchView = value;
                OnPropertyChanged(() => SwitchView);
            }
        }

        private WindowState  _windowState;
        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                OnPropertyChanged("WindowState");
            }
        }
    }
}
