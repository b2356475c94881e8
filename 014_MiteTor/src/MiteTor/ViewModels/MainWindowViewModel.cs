/*
 * Runs the settings window's top-level commands, wiring each button to a handler that drives the
 * tab view models through their static Current instances. Apply first checks the static
 * CanUserApply flags of four tabs. It then collects which tabs report changes, has every tab write
 * its settings, and sends one Lisp call to AutoCAD naming the changed tabs. A local settings
 * backup is taken when this view model is created and again after each apply, and Cancel, or
 * answering No on close, restores from it. Import and reset-to-default replace the stored settings
 * and make every tab re-read them.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Windows;
using MiteTor.Views;
using Common.Helpers.AutoCad;
using Common.WPF;
using ModulesLibrary.utils;
using System.Collections.Generic;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace MiteTor.ViewModels
{
    class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by the constructor; tab setters use it to turn on the Apply button, so this instance
        /// must exist before any tab view model is built or reads its settings.
        /// </summary>
        public static MainWindowViewModel Current;

        public RelayCommand<Window> OkCommand { get; private set; }
        public RelayCommand<Window> CancelCommand { get; private set; }
        public RelayCommand<Window> CloseCommand { get; private set; }
        public RelayCommand ApplyCommand { get; set; }
        public RelayCommand ImportSettingsCommand { get; set; }

        public RelayCommand<Window> SetDefaultCommand { get; set; }
        private bool _applyButtonActive;
        public RelayCommand MinimizeCommand { get; set; }
        public RelayCommand<Window> MaximizeCommand { get; set; }
        private WindowState _windowState;

        public MainWindowViewModel()
        {
            Current = this;
            CloseCommand = new RelayCommand<Window>((x) => { OnClose(x, true); });
            CancelCommand = new RelayCommand<Window>(OnCancel);
            ApplyCommand = new RelayCommand(OnApply);
            ImportSettingsCommand = new RelayCommand(OnImport);
            OkCommand = new RelayCommand<Window>(OnOk);
            SetDefaultCommand = new RelayCommand<Window>(OnSetDefault);
            MinimizeCommand = new RelayCommand(OnMinimize);
            MaximizeCommand = new RelayCommand<Window>(OnMaximize);
            // Snapshot taken at open, so Cancel or No on close can return to it until an apply
            // replaces it.
            XmlConfigWorker.CreateLocalSettingBackup();
        }

        /// <summary>
        /// Goes through the WindowState property, which raises change notification, because this
        /// command carries no window reference.
        /// </summary>
        private void OnMinimize()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between Normal and Maximized; any state other than Normal, Minimized included,
        /// becomes Normal.
        /// </summary>
        private void OnMaximize(Window window)
        {
            if (window != null)
            {
                window.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
            }
        }

        private void OnImport()
        {
            
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Выберите проект:";
                dlg.ShowNewFolderButton = false;
                dlg.ShowDialog();
                // Whether the dialog was dismissed is judged from SelectedPath alone. Import
                // happens only when the file sits at <folder>\SETTINGS\RP_Settings.xml, e.g.
                // choosing D:\Proj reads D:\Proj\SETTINGS\RP_Settings.xml.
                if (!string.IsNullOrEmpty(dlg.SelectedPath) && File.Exists(Path.Combine(Path.Combine(dlg.SelectedPath, "SETTINGS"), "RP_Settings.xml")))
                {
                    XmlConfigWorker.Import(Path.Combine(Path.Combine(dlg.SelectedPath, "SETTINGS"), "RP_Settings.xml"));
                    // Every tab reloads from the imported data. The equipment and lines tabs each
                    // need two calls, one for layers and one for their tree or list. The
                    // other-settings tab re-reads through its setters, so it ends up marked as
                    // changed.
                    OtherSettingsViewModel.Current.ReadSettings();
                    LayersSettingsViewModel.Current.ReadLayers();
                    DocsSettingsViewModel.Current.ReadSettings();
                    UgoEquipSettingsViewModel.Current.ReadLayers();
                    UgoEquipSettingsViewModel.Current.LoadEquipmentTree();
                    LinesSettingsViewModel.Current.ReadLayers();
                    LinesSettingsViewModel.Current.ReadLines();
                    TextSettingsViewModel.Current.ReadSettings();
                }
                else
                {
                    // An empty path means nothing was chosen, so only a chosen folder that lacks
                    // the file gets a message.
                    if (!string.IsNullOrEmpty(dlg.SelectedPath))
                    {
                        MessageBox.Show("Не найден файл настроек проекта. Возможно, проект был создан в предыдущей версии SelvetraCAD. Откройте и настройте проект в новой версии программы.");
                    }
                }
            }
        }

        /// <summary>
        /// OK applies and then closes without the save prompt. If validation fails, nothing is
        /// written and the window stays open.
        /// </summary>
        private void OnOk(Window window)
        {
            if (TextSettingsViewModel.CanUserApply 
                && EquipmentSettingsViewModel.CanUserApply
                && LinesSettingsViewModel.CanUserApply
                && OtherSettingsViewModel.CanUserApply)
            {
                OnApply();
                OnClose(window, false);
            }
            else
            {
                ShowErrorMessageBox();
            }
        }

        /// <summary>
        /// Turned on by tab property setters on every edit and turned off after a successful apply.
        /// </summary>
        public bool ApplyButtonActive
        {
            get { return _applyButtonActive; }
            set
            {
                _applyButtonActive = value;
                OnPropertyChanged(() => ApplyButtonActive);
            }
        }

        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                OnPropertyChanged("WindowState");
            }
        }

        private void OnApply()
        {
            if (TextSettingsViewModel.CanUserApply
                && EquipmentSettingsViewModel.CanUserApply
                && LinesSettingsViewModel.CanUserApply
                && OtherSettingsViewModel.CanUserApply)
            {
                // Each changed tab adds its code. For example, if only lines and text changed, the
                // list holds "2" and "4" and is sent as (rc-settings-apply "2##4"). The flags must
                // be read before the WriteSettings calls below, because a tab's WriteSettings can
                // clear its own flag, as OtherSettingsViewModel's does.
                List<string> _viewModelOperationsList = new List<string>();
                if (UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone)
                {
                    _viewModelOperationsList.Add("1");
                }
                if (LinesSettingsViewModel.Current.IsSomeChangesAreDone)
                {
                    _viewModelOperationsList.Add("2");
                }
                if (LayersSettingsViewModel.Current.IsSomeChangesAreDone)
                {
                    _viewModelOperationsList.Add("3");
                }
                if (TextSettingsViewModel.Current.IsSomeChangesAreDone)
                {
                    _viewModelOperationsList.Add("4");
                }
                if (OtherSettingsViewModel.Current.IsSomeChangesAreDone)
                {
                    _viewModelOperationsList.Add("5");
                }
                UgoEquipSettingsViewModel.Current.WriteSettings();
                LayersSettingsViewModel.Current.WriteSettings();
                LinesSettingsViewModel.Current.WriteSettings();
                TextSettingsViewModel.Current.WriteSettings();
                OtherSettingsViewModel.Current.WriteSettings();
                // The docs tab is written but has no code in the list, so its changes alone never
                // lead to the AutoCAD call.
                DocsSettingsViewModel.Current.WriteSettings();
                ApplyButtonActive = false;       
                
                // With no changed tab the AutoCAD call is skipped, though every tab's
                // WriteSettings has already run.
                if (_viewModelOperationsList.Count > 0)
                {
                    AutocadCommand.Execute(String.Format("(rc-settings-apply \"{0}\") ", string.Join("##", _viewModelOperationsList)));
                }
                ModulesLibrary.utils.Logger.Info("Применены настройки проекта");
                // Refreshing the backup here makes a later Cancel or No restore to this applied
                // state rather than to the state at open.
                XmlConfigWorker.CreateLocalSettingBackup();
            }
            else
            {
                ShowErrorMessageBox();
            }
        }

        /// <summary>
        /// Lists one line per tab whose CanUserApply is false, for the same four tabs that Apply
        /// and OK check.
        /// </summary>
        private void ShowErrorMessageBox()
        {
            string errorView = "";
            if (!TextSettingsViewModel.CanUserApply)
            {
                errorView += "Настройки текста \n";
            }
            if (!EquipmentSettingsViewModel.CanUserApply)
            {
                errorView += "УГО оборудования \n";
            }
            if (!LinesSettingsViewModel.CanUserApply)
            {
                errorView += "Линии связи \n";
            }
            if (!OtherSettingsViewModel.CanUserApply)
            {
                errorView += "Прочие \n";
            }
            MessageBox.Show(
                "Неправильно заданы настройки. Проверьте введенные данные во вкладках: \n" + errorView,
                "Ошибка",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        private void OnSetDefault(Window window)
        {
            if (MessageBox.Show("Восстановить настройки по умолчанию?", "Восстановление настроек", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The stored settings are reset first, so every tab's reads below pick up the
                // defaults.
                XmlConfigWorker.SetDefault();

                OtherSettingsViewModel.Current.ReadSettings();
                LayersSettingsViewModel.Current.ReadLayers();
                DocsSettingsViewModel.Current.ReadSettings();
                UgoEquipSettingsViewModel.Current.ReadLayers();
                UgoEquipSettingsViewModel.Current.LoadEquipmentTree();
                LinesSettingsViewModel.Current.ReadLayers();
                LinesSettingsViewModel.Current.ReadLines();
                TextSettingsViewModel.Current.ReadSettings();

                // Values just reloaded from defaults count as valid, so any error flag left by
                // earlier edits is cleared.
                TextSettingsViewModel.CanUserApply = true;
                EquipmentSettingsViewModel.CanUserApply = true;
                LinesSettingsViewModel.CanUserApply = true;
                OtherSettingsViewModel.CanUserApply = true;
            }
        }


        private void OnCancel(Window window)
        {
            // Restores the backup from open or from the last apply, so unapplied edits are dropped
            // before the application ends.
            XmlConfigWorker.UpdateLocalSettingFromBackup();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// isExitWithoutSave is true for the close button, which prompts when any of five tabs has
        /// changes. OK passes false and goes straight to shutdown.
        /// </summary>
        private void OnClose(Window window, bool isExitWithoutSave)
        {
            if (isExitWithoutSave)
            {
                if (LinesSettingsViewModel.Current.IsSomeChangesAreDone ||
                    UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone ||
                    OtherSettingsViewModel.Current.IsSomeChangesAreDone ||
                    TextSettingsViewModel.Current.IsSomeChangesAreDone ||
                    LayersSettingsViewModel.Current.IsSomeChangesAreDone)
                {
                    // Yes applies, No discards, and Cancel or closing the box returns with the
                    // window still open.
                    var result = MessageBox.Show("Сохранить изменения?", "Внимание", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // If validation fails here, OnApply shows an error and the dialog stays
                        // open, so the unsaved edits are kept.
                        OnApply();
                        if (!(TextSettingsViewModel.CanUserApply
                            && EquipmentSettingsViewModel.CanUserApply
                            && LinesSettingsViewModel.CanUserApply
                            && OtherSettingsViewModel.CanUserApply))
                        {
                            return;
                        }
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        // No drops unapplied edits by restoring the last backup before shutting
                        // down.
                        XmlConfigWorker.UpdateLocalSettingFromBackup();
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // Shutdown ends the whole application, not only this window.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
