/*
 * Holds one shared settings object, reached through Current, that contains the drawing list and
 * the user's on/off choices for the check list. Load must run first: it deletes the older settings
 * file, then either assigns the built-in defaults or reads the saved XML and merges it with those
 * defaults. Save writes the whole current instance back to XML. Load swaps in a new instance, so
 * any reference to an earlier Current stops matching it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTATO.ViewModels;
using ModulesLibrary.Names;
using PELTATO.Models;
using System.Xml.Serialization;

namespace PELTATO.Misc
{
    public class StaticHelper
    {
        /// <summary>
        /// Backing field for Current; Load replaces it with the deserialized instance. Static
        /// fields are not serialized by XmlSerializer.
        /// </summary>
        private static StaticHelper _current;
        
        /// <summary>
        /// The older settings file; Load deletes it each time it runs and never reads it.
        /// </summary>
        private static readonly string OldFilePath = Path.Combine(GlobalNames.ProjectSettingsPath, "CheckModulePref.xml");
        private static readonly string FilePath = Path.Combine(GlobalNames.ProjectSettingsPath, "CheckModuleUserPreferences.xml");

        /// <summary>
        /// The 13 checks and their default settings. Their order sets the order of the merged list
        /// in Load, and only check names in this list survive a load.
        /// </summary>
        private static readonly List<CheckItemViewModel> DefaultUserPreferences = new List<CheckItemViewModel>()
        {
            new CheckItemViewModel() { CheckName = "NotNamedAddressDevices", IsChecked = true, IsEnabled = true, ToolTip = "Адресные устройства без адреса", Content = "Адресные устройства без адреса", IsDwgOpeningNeeded = false, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = false },
            new CheckItemViewModel() { CheckName = "AddressLsWithId0", IsChecked = true, IsEnabled = true, ToolTip = "Не назначенная марка кабеля линии связи", Content = "Не назначенная марка кабеля линии связи", IsDwgOpeningNeeded = false, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "LsWithoutLead", IsChecked = true, IsEnabled = true, ToolTip = "Адресные линии связи, не подключенные к ППК", Content = "Адресные линии связи, не подключенные к ППК", IsDwgOpeningNeeded = false, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "LsWithoutEquip", IsChecked = true, IsEnabled = true, ToolTip = "Линии связи без оборудования", Content = "Линии связи без оборудования", IsDwgOpeningNeeded = false, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "HangingLs", IsChecked = true, IsEnabled = true, ToolTip = "Неподключенные участки линий связи", Content = "Неподключенные участки линий связи", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = true, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "NotConnectedEquip", IsChecked = true, IsEnabled = true, ToolTip = "Неподключенное и некорректно подключенное оборудование (кроме автономного)", Content = "Неподключенное и некорректно подключенное оборудование (кроме автономного)", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = true, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "RepeatingNames", IsChecked = true, IsEnabled = true, ToolTip = "Повторяющиеся позиционые обозначения оборудования", Content = "Повторяющиеся позиционые обозначения оборудования", IsDwgOpeningNeeded = false, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = false },
            new CheckItemViewModel() { CheckName = "ExceededLength", IsChecked = true, IsEnabled = true, ToolTip = "Длины адресных ЛС, превышаюшие максимальную", Content = "Длины адресных ЛС, превышаюшие максимальную", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = true, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "CableJournalErrors", IsChecked = true, IsEnabled = true, ToolTip = "Ошибки кабельного журнала", Content = "Ошибки кабельного журнала", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = true, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "DifferentCablesErrors", IsChecked = true, IsEnabled = true, ToolTip = "Предупреждение - Использование нескольких разных марок кабеля на АЛС. Не является ошибкой.", Content = "Предупреждение - Использование нескольких разных марок кабеля на АЛС", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "IveprErrors", IsChecked = true, IsEnabled = true, ToolTip = "Количество источников питания (ИВЭПР) на одной линии питания больше одного. Несоответствие напряжения устройств на линии питания подключенной к ИВЭПР. В линии связи с боксом резервного питания (БР) есть устройства помимо БР и ИВЭПР.", Content = "Ошибки, связанные с источниками питания и боксами резервного питания", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = false, IsLsLoadingNeeded = true },
            new CheckItemViewModel() { CheckName = "InsertPointErrors", IsChecked = true, IsEnabled = true, ToolTip = "Совпадающие точки вставки у двух и более устройств", Content = "Совпадающие точки вставки у двух и более устройств", IsDwgOpeningNeeded = true, IsBlocksLoadingNeeded = true, IsLsLoadingNeeded = false },
            new CheckItemViewModel()
            {
                CheckName = "TelepCableConnectError",
                IsChecked = true,
                IsEnabled = true,
                ToolTip = "Проверка корректности подключения кабелей к узлам, шкафам, разрывам, стоякам",
                Content = "Проверка корректности подключения кабелей к узлам, шкафам, разрывам, стоякам",
                IsDwgOpeningNeeded = true,
                IsBlocksLoadingNeeded = true,
                IsLsLoadingNeeded = true
            }
        };
        
        /// <summary>
        /// Created lazily on first access. Until Load runs, a fresh instance has UserPreferences
        /// set to null.
        /// </summary>
        public static StaticHelper Current => _current ?? (_current = new StaticHelper());
        
        /// <summary>
        /// Public, so XmlSerializer writes it together with UserPreferences when the instance is
        /// saved.
        /// </summary>
        public List<DwgItem> DwgList = new List<DwgItem>();

        public List<CheckItemViewModel> UserPreferences { get; set; }

        /// <summary>
        /// Serializes the whole Current instance, including DwgList, not just the check
        /// preferences.
        /// </summary>
        public static void Save()
        {
            // FileMode.OpenOrCreate does not truncate an existing file. Without this delete, a
            // shorter XML would leave trailing bytes from the old content and make the file
            // unreadable.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            using (Stream fs = new FileStream(FilePath, FileMode.OpenOrCreate))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(StaticHelper));
                serializer.Serialize(fs, Current);
            }
        }

        /// <summary>
        /// Reads the saved settings and rebuilds UserPreferences so that it lists exactly the
        /// current default checks, in default order.
        /// </summary>
        public static void Load()
        {
            if (File.Exists(OldFilePath))
            {
                File.Delete(OldFilePath);
            }

            if (!File.Exists(FilePath))
            {
                // The default list itself is assigned here, not a copy, and the existing Current
                // instance is kept.
                Current.UserPreferences = DefaultUserPreferences;
                return;
            }

            using (Stream fs = File.OpenRead(FilePath))
            {
                var serializer = new XmlSerializer(typeof(StaticHelper));
                // Replaces the shared instance, so DwgList is also restored from the file.
                _current = (StaticHelper)serializer.Deserialize(fs);
                var result = new List<CheckItemViewModel>();
                // Names from the saved file. A saved entry is kept only if a default has the same
                // name.
                var names = _current.UserPreferences.Select(x => x.CheckName).ToList();
                // Example: the saved file holds HangingLs unchecked plus an entry named Obsolete.
                // The result has 13 items, HangingLs taken from the file, Obsolete dropped, and
                // the other 12 built from the defaults.
                foreach (var model in DefaultUserPreferences)
                {
                    if (names.Contains(model.CheckName))
                    {
                        // If the file repeats a name, Find returns the first matching entry.
                        result.Add(_current.UserPreferences.Find(x => x.CheckName == model.CheckName));
                    }
                    else
                    {
                        // A check that is missing from the file gets a new view model built from
                        // its default, so it is not the shared default instance.
                        result.Add(new CheckItemViewModel(model));
                    }
                }

                // Assigned only after the loop finishes, so the saved list stays available to Find
                // throughout the merge.
                _current.UserPreferences = result;
            }
        }
    }
}
