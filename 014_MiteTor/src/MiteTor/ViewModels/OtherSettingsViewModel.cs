/*
 * Holds the miscellaneous settings tab: four on/off flags, a zone type and a lead symbol picked
 * from fixed lists, and the drawing's autosave interval. ReadSettings loads values from the common
 * section of the XML config and from AutoCAD's SAVETIME variable, and WriteSettings, called by the
 * main window on apply, puts them back. Every editable setter marks the tab changed and enables
 * the main window's Apply button. BackupIntervalMinutesChanged validates the interval into the
 * static CanUserApply flag that the main window checks before writing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using Common;
using Common.Helpers.AutoCad;
using Common.WPF;
using Microsoft.CSharp.RuntimeBinder;
using ModulesLibrary.utils;

namespace MiteTor.ViewModels
{
    class OtherSettingsViewModel : BaseViewModel
    {
        public static OtherSettingsViewModel Current;
        private bool _isAutoUpdateLead;
        private bool _isCalcAndShowLsLengths;
        /// <summary>
        /// Kept as text so that invalid input can stay in the field while it is flagged.
        /// </summary>
        private string _backupIntervalMinutes;
        private string _backupIntervalMinutesTooltip;
        private Visibility _backupIntervalMinutesBorderVisibility;

        private bool _isZoneEnable;
        private bool _isAimAtInsertionEnabled;
        private string _zoneType;
        private bool _isBoxPositTextEnabled;
        private string _leadSymbol;

        /// <summary>
        /// Static, so the main window reads it without an instance. Interval validation clears or
        /// sets it, and reset to defaults sets it back to true.
        /// </summary>
        public static bool CanUserApply { get; set; } = false;

        /// <summary>
        /// Checked by the main window on apply and close; WriteSettings writes nothing while it is
        /// false.
        /// </summary>
        public bool IsSomeChangesAreDone { get; set; } = false;

        public OtherSettingsViewModel()
        {
            Current = this;
            // List order matters: the config stores ZoneType as a zero-based index and LeadSymbol
            // as a one-based index into these lists.
            ZoneTypes = new List<string>() { "Окружность", "Прямоугольник" };
            LeadSymbols = new List<string>() { "Закрашенная замкнутая", "Наклон", "Нет" };
            // ReadSettings assigns through the setters, which mark the tab changed, so the flag is
            // reset right after. Each setter also needs MainWindowViewModel.Current to be set
            // already.
            ReadSettings();
            CanUserApply = true;
            IsSomeChangesAreDone = false;
            BackupIntervalMinutesBorderVisibility = Visibility.Collapsed;
        }


        public bool IsAutoUpdateLead
        {
            get { return _isAutoUpdateLead; }
            set
            {
                // Every assignment, even of an unchanged value or one read from the config,
                // enables Apply and marks the tab changed.
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _isAutoUpdateLead = value;
                OnPropertyChanged("IsAutoUpdateLead");
            }
        }

        public bool IsCalcAndShowLsLengths
        {
            get { return _isCalcAndShowLsLengths; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _isCalcAndShowLsLengths = value;
                OnPropertyChanged("IsCalcAndShowLsLengths");
            }
        }

        public string BackupIntervalMinutes
        {
            get { return _backupIntervalMinutes; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _backupIntervalMinutes = value;
                OnPropertyChanged("BackupIntervalMinutes");
            }
        }

        public void BackupIntervalMinutesChanged()
        {
            // Matches any Latin or Cyrillic letter, so input containing letters is rejected even
            // if digits precede them.
            Regex reg = new Regex("[a-zA-Zа-яА-Я]");
            var culture = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Both '.' and ',' become the culture's decimal separator before parsing, and a failed
            // parse leaves val at 0, which the range check rejects. For example, "30" passes,
            // while "0" and "150" fall outside 1..120. "1,5" cannot parse as an int, so it fails
            // too.
            int.TryParse(BackupIntervalMinutes.Replace(".", culture).Replace(",", culture), NumberStyles.Any, CultureInfo.CurrentCulture, out var val);
            if (val > 120 || val < 1 || BackupIntervalMinutes=="" || reg.IsMatch(BackupIntervalMinutes))
            {
                BackupIntervalMinutesBorderVisibility = Visibility.Visible;
                BackupIntervalMinutesTooltip = "Интервал автосохранения может принимать целые значения от 1 до 120";
                CanUserApply = false;
            }
            else
            {
                BackupIntervalMinutesBorderVisibility = Visibility.Collapsed;
                BackupIntervalMinutesTooltip = null;
                CanUserApply = true;
            }
        }

        public string BackupIntervalMinutesTooltip
        {
            get { return _backupIntervalMinutesTooltip; }
            set
            {
                _backupIntervalMinutesTooltip = value;
                OnPropertyChanged("BackupIntervalMinutesTooltip");
            }
        }
        public Visibility BackupIntervalMinutesBorderVisibility
        {
            get { return _backupIntervalMinutesBorderVisibility; }
            set
            {
                _backupIntervalMinutesBorderVisibility = value;
                OnPropertyChanged("BackupIntervalMinutesBorderVisibility");
            }
        }

        public bool IsZoneEnable
        {
            get { return _isZoneEnable; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _isZoneEnable = value;
                OnPropertyChanged("IsZoneEnable");
            }
        }
        
        public bool IsAimAtInsertionEnabled
        {
            get { return _isAimAtInsertionEnabled; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _isAimAtInsertionEnabled = value;
                OnPropertyChanged("IsAimAtInsertionEnabled");
            }
        }

        public bool IsBoxPositTextEnabled
        {
            get { return _isBoxPositTextEnabled; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _isBoxPositTextEnabled = value;
                OnPropertyChanged("IsBoxPositTextEnabled");
            }
        }

        public List<string> ZoneTypes { get; set; }

        public string ZoneType
        {
            get { return _zoneType; }
            set { MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _zoneType = value;
                OnPropertyChanged("ZoneType"); }
        }

        public List<string> LeadSymbols { get; set; }
        public string LeadSymbol
        {
            get { return _leadSymbol; }
            set { MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _leadSymbol = value;
                OnPropertyChanged("LeadSymbol"); }
        }


        public void ReadSettings()
        {
            // The interval shown comes from AutoCAD's current SAVETIME, not from the XML file.
            var num = Convert.ToInt32(AcadInstance.ActiveDocument.GetVariable("SAVETIME"));
            var rightInterval =
                BackupHelper.GetRightInterval(num);

            // When the helper returns a different value, SAVETIME is set to it so the drawing and
            // the field agree; the trailing space ends the command input.
            if (rightInterval != num)
            {
                AutocadCommand.Execute("SAVETIME " + rightInterval + " ");
            }

            // The constructor clears the changed flag these setters raise, but the import and
            // reset paths in MainWindowViewModel do not, so after those the tab counts as changed.
            BackupIntervalMinutes = rightInterval.ToString();
            Dictionary<string, string> secAttributes = ModulesLibrary.utils.XmlConfigWorker.ReadCommonSection();
            // Boolean.Parse accepts the "True"/"False" text that WriteSettings produces with
            // ToString; a missing key throws KeyNotFoundException.
            IsAutoUpdateLead = Boolean.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyIsAutoUpdateLead]);
            IsCalcAndShowLsLengths = Boolean.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyIsCalcAndShowLsLengths]);
            IsZoneEnable = Boolean.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyIsZoneEnabled]);
            IsAimAtInsertionEnabled = Boolean.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyIsAimAtInsertionEnabled]);
            // Zero-based index: a stored "1" selects "Прямоугольник".
            ZoneType = ZoneTypes[Int32.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyZoneType])];
            IsBoxPositTextEnabled = Boolean.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyIsBoxPositTextEnabled]);
            // One-based index: a stored "2" selects LeadSymbols[1], "Наклон", and WriteSettings
            // adds 1 back to IndexOf.
            LeadSymbol = LeadSymbols[Int32.Parse(secAttributes[ModulesLibrary.Names.SettingsNames.KeyLeadSymbol]) - 1];
        }

        
        public void WriteSettings()
        {   
            if (IsSomeChangesAreDone)
            {
                // Cleared before writing; MainWindowViewModel has already read this flag to build
                // its list of changed tabs.
                IsSomeChangesAreDone = false;
                ModulesLibrary.utils.XmlConfigWorker.WriteCommonSection(
                    new Dictionary<string, string>()
                        {
                            { ModulesLibrary.Names.SettingsNames.KeyIsAutoUpdateLead, IsAutoUpdateLead.ToString() },
                            { ModulesLibrary.Names.SettingsNames.KeyIsCalcAndShowLsLengths, IsCalcAndShowLsLengths.ToString() },
                            { ModulesLibrary.Names.SettingsNames.KeyIsZoneEnabled, IsZoneEnable.ToString() },
                            { ModulesLibrary.Names.SettingsNames.KeyZoneType, ZoneTypes.IndexOf(ZoneType).ToString() },
                            { ModulesLibrary.Names.SettingsNames.KeyIsAimAtInsertionEnabled, IsAimAtInsertionEnabled.ToString() },
                            { ModulesLibrary.Names.SettingsNames.KeyIsBoxPositTextEnabled, IsBoxPositTextEnabled.ToString() },
                            { ModulesLibrary.Names.SettingsNames.KeyLeadSymbol, (LeadSymbols.IndexOf(LeadSymbol) + 1).ToString() }
                        });
                // The interval text goes to SAVETIME as typed. MainWindowViewModel calls this only
                // while CanUserApply is true, which BackupIntervalMinutesChanged sets for text
                // that parses to a value in 1..120.
                AutocadCommand.Execute("SAVETIME "+BackupIntervalMinutes+" ");
            }
        }
    }
}
