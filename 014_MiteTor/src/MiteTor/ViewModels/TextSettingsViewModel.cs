/*
 * Backs the text settings: it offers a font list, holds text heights, angle and compression as
 * strings, validates angle and compression, and reads and writes all of them through
 * XmlConfigWorker. Each setter marks the main window's apply button active and sets
 * IsSomeChangesAreDone, which WriteSettings checks so that it saves only after an edit. Validation
 * state lives in the static CanUserApply, which stays false while either the angle or the
 * compression border is visible.
 */
using Common.Helpers;
using Common.WPF;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using XMLSettings = ModulesLibrary.utils.XmlConfigWorker;
using System.Globalization;
using MiteTor.Views;

namespace MiteTor.ViewModels
{
    internal class TextSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Static handle assigned first in the constructor, before the settings are read.
        /// </summary>
        public static TextSettingsViewModel Current;
        public TextSettingsViewModel()
        {
            Current = this;
            // Names from AcadFonts.GetFonts() come before the installed system families; a name
            // present in both lists appears twice.
            Fonts = new List<string>();
            Fonts.AddRange(AcadFonts.GetFonts());
            Fonts.AddRange(new InstalledFontCollection().Families.Select(x => x.Name.ToString()));

            // ReadSettings goes through the setters, which mark changes, so IsSomeChangesAreDone
            // is reset to false after it; resetting it earlier would make the first WriteSettings
            // save values nobody edited.
            ReadSettings();
            CompressionBorderVisibility = Visibility.Collapsed;
            AngleBorderVisibility = Visibility.Collapsed;
            CanUserApply = true;
            IsSomeChangesAreDone = false;
        }

        /// <summary>
        /// Static and separate from EquipmentSettingsViewModel.CanUserApply, so each page tracks
        /// its own errors.
        /// </summary>
        public static bool CanUserApply { get; set; }

        public bool IsSomeChangesAreDone { get; set; }

        private string _selectedFontFamily;
        public string SelectedFontFamily
        {
            get { return _selectedFontFamily; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _selectedFontFamily = value;
                OnPropertyChanged("SelectedFontFamily");
            }
        }
        public List<string> Fonts { get; set; }

        private string _textAngle;
        public string TextAngle
        {
            get { return _textAngle; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _textAngle = value;
                OnPropertyChanged("TextAngle");
            }
        }
        private string _textCompression;
        public string TextCompression
        {
            get { return _textCompression; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _textCompression = value;
                OnPropertyChanged("TextCompression");
            }
        }
        private string _tableTextHeight;
        public string TableTextHeight
        {
            get { return _tableTextHeight; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _tableTextHeight = value;
                OnPropertyChanged("TableTextHeight");
            }
        }
        private string _framesTextHeight;
        public string FramesTextHeight
        {
            get { return _framesTextHeight; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _framesTextHeight = value;
                OnPropertyChanged("FramesTextHeight");
            }
        }
        private string _blocksTextHeight;
        public string BlocksTextHeight
        {
            get { return _blocksTextHeight; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                IsSomeChangesAreDone = true;
                _blocksTextHeight = value;
                OnPropertyChanged("BlocksTextHeight");
            }
        }

        private Visibility _angleBorderVisibility;
        public Visibility AngleBorderVisibility
        {
            get { return _angleBorderVisibility; }
            set
            {
                _angleBorderVisibility = value;
                OnPropertyChanged("AngleBorderVisibility");
            }
        }

        private Visibility _compressionBorderVisibility;
        public Visibility CompressionBorderVisibility
        {
            get { return _compressionBorderVisibility; }
            set
            {
                _compressionBorderVisibility = value;
                OnPropertyChanged("CompressionBorderVisibility");
            }
        }

        /// <summary>
        /// Accepts -85 to 85 inclusive: "45" passes, while "90" and "-86" are flagged. Text that
        /// fails to parse gives val 0, so empty text and Latin or Cyrillic letters are caught by
        /// the explicit checks instead.
        /// </summary>
        public void AngleChange()
        {
            Regex slt = new Regex("[a-zA-Zа-яА-Я]");

            double.TryParse(TextAngle, NumberStyles.Any, CultureInfo.InvariantCulture, out double val);

            if (val > 85 || val < -85 || TextAngle == "" || slt.IsMatch(TextAngle))
            {
                AngleBorderVisibility = Visibility.Visible;
                TextSettingsViewModel.CanUserApply = false;
                MainWindowView.EnableToolTip("angle", true);
            }
            else
            {
                AngleBorderVisibility = Visibility.Collapsed;
                MainWindowView.EnableToolTip("angle", false);
                // Applying is allowed again only if the compression field is valid as well.
                if (CompressionBorderVisibility == Visibility.Collapsed)
                    TextSettingsViewModel.CanUserApply = true;
            }
        }

        /// <summary>
        /// Accepts 0.01 to 100 inclusive, so "0" and "0.005" are flagged while "0.01" passes; the
        /// empty and letter checks handle unparsable input, as in AngleChange.
        /// </summary>
        public void CompressionChange()
        {
            Regex slt = new Regex("[a-zA-Zа-яА-Я]");

            double.TryParse(TextCompression, NumberStyles.Any, CultureInfo.InvariantCulture, out double val);

            if (val > 100 || val < 0.01 || TextCompression == "" || slt.IsMatch(TextCompression))
            {
                CompressionBorderVisibility = Visibility.Visible;
                TextSettingsViewModel.CanUserApply = false;
                MainWindowView.EnableToolTip("compression", true);
            }
            else
            {
                CompressionBorderVisibility = Visibility.Collapsed;
                MainWindowView.EnableToolTip("compression", false);
                // Applying is allowed again only if the angle field is valid as well.
                if (AngleBorderVisibility == Visibility.Collapsed)
                    TextSettingsViewModel.CanUserApply = true;
            }
        }

        public void ReadSettings()
        {
            var settings = XMLSettings.ReadSectionTextSettings();

            // An exact, case-sensitive match on the saved font name wins; otherwise the first font
            // in the list is chosen, or null when the list is empty.
            SelectedFontFamily = Fonts.FirstOrDefault(x => x.Equals(settings["TextName"])) ?? Fonts.FirstOrDefault();
            TableTextHeight = settings["TableTextHeight"];
            FramesTextHeight = settings["FramesTextHeight"];
            BlocksTextHeight = settings["BlocksTextHeight"];
            TextAngle = settings["TextAngle"];
            TextCompression = settings["TextCompression"];
        }

        /// <summary>
        /// Does nothing unless a setter has run since the constructor or the last write, so an
        /// unedited page writes nothing.
        /// </summary>
        public void WriteSettings()
        {
            if (IsSomeChangesAreDone)
            {
                // The flag is cleared before writing. The heights, angle and compression pass
                // through ValidateDouble, while the font name is stored as it is.
                IsSomeChangesAreDone = false;
                var settings = new Dictionary<string, string>
                {
                    { "TextName", SelectedFontFamily },
                    { "TableTextHeight", this.TableTextHeight.ValidateDouble() },
                    { "FramesTextHeight", this.FramesTextHeight.ValidateDouble() },
                    { "BlocksTextHeight", this.BlocksTextHeight.ValidateDouble() },
                    { "TextAngle", this.TextAngle.ValidateDouble() },
                    { "TextCompression", this.TextCompression.ValidateDouble() }
                };

                XMLSettings.WriteTextSettingsSection(settings);
            }
        }
    }
}
