/*
 * Backs a dialog for structural scheme options: a scheme type number, a full or other creation
 * type, a vertical spacing coefficient and two display flags. The coefficient is held in a
 * ParameterString whose Validate handler flags values outside 0.5 to 2.0. On OK with no validation
 * error, the options are packed into Result as three '#'-separated fields, and the two flags are
 * written to GlobalNames before the window closes. Otherwise the error message is shown and the
 * window stays open.
 */
using Common.Parameters;
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace BRATENIX.ViewModels
{
    public class StructSchemeCreateViewModel : BaseViewModel
    {
        #region Конструктор

        public RelayCommand<Window> CloseCommand { get; set; }
        public RelayCommand<Window> OkCommand { get; set; }
        public RelayCommand MinimizeCommand { get; set; }

        /// <summary>
        /// Stays "exit" unless OK succeeds, which marks the dialog as cancelled.
        /// </summary>
        public string Result = "exit";
        public string Ss1IgamePath { get; set; } = Path.Combine(GlobalNames.ImagesDirectoryPath, "SS1.jpg");
        public string Ss2IgamePath { get; set; } = Path.Combine(GlobalNames.ImagesDirectoryPath, "SS2.jpg");
        public string Ss3IgamePath { get; set; } = Path.Combine(GlobalNames.ImagesDirectoryPath, "SS3.jpg");

        public StructSchemeCreateViewModel()
        {
            CloseCommand = new RelayCommand<Window>(OnClose);
            MinimizeCommand = new RelayCommand(OnMinimized);
            OkCommand = new RelayCommand<Window>(OnOk);

            // With these defaults, pressing OK unchanged gives Result "0#0#0.7".
            SchemaTypeNum = 0;
            IsFullCreationType = true;
            CoefVerticIndent = new ParameterString(nameof(CoefVerticIndent), "0.7");
            CoefVerticIndent.ValidateDelegate += Validate;

            IsShowBuildBreaks = new ParameterBool(nameof(IsShowBuildBreaks), true);

            IsShowAutonomsOnSs = true;
        }

        private void Validate(object sender, EventArgs e)
        {
            // Clears earlier errors first, so a corrected value is no longer flagged. Of the
            // parameter names, only CoefVerticIndent has a rule here.
            var p = (Parameter)sender;
            p.ResetValidation();

            switch (p.Name)
            {
                case nameof(CoefVerticIndent):
                    // A comma is accepted as the decimal separator and the text is parsed with the
                    // invariant culture, so "0,8" and "0.8" both give 0.8. An empty or unparsable
                    // value, or one below 0.5 or above 2, sets the error text.
                    var str = CoefVerticIndent.Value.Trim().Replace(',', '.');
                    double res;
                    if (str == string.Empty || !double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out res) || res < 0.5 || res > 2)
                    {
                        CoefVerticIndent.SetErrInfo("Коэффициент разрежения схемы по вертикали может принимать значения от 0.5 до 2.0");
                    }
                    break;
            }
        }

        private void OnOk(Window window)
        {
            if (!CoefVerticIndent.HasErrors)
            {
                var structNameScheme = SchemaTypeNum.ToString();
                // IsFullCreationType maps to "0", otherwise "1".
                var schemeCreationType = IsFullCreationType ? "0" : "1";
                var coefVerticIndent = "";
                double res;
                // The parse repeats the one in Validate and is reached only when HasErrors is
                // false.
                double.TryParse(CoefVerticIndent.Value.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out res);
                // Rounded to one decimal and written with a dot, so "1,26" becomes the field
                // "1.3".
                coefVerticIndent = Math.Round(res, 1).ToString(CultureInfo.InvariantCulture);


                Result = $"{structNameScheme}#{schemeCreationType}#{coefVerticIndent}";

                // The flags go to GlobalNames rather than into Result, and only on a successful
                // OK.
                GlobalNames.IsShowBuildBreaks = IsShowBuildBreaks.Value;
                GlobalNames.IsShowAutonomsOnSs = IsShowAutonomsOnSs;

                window?.Close();
            }
            else
            {
                MessageBox.Show(CoefVerticIndent.ErrorMessage, "Внимание", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnMinimized()
        {
            WindowState = WindowState.Minimized;
        }

        private void OnClose(Window window)
        {
            window?.Close();
        }

        #endregion Конструктор

        #region Поля
        private WindowState _windowState;
        #endregion Поля

        #region Свойства
        public WindowState WindowState
        {
            get { return _windowState; }
            set { _windowState = value; OnPropertyChanged(); }
        }

        private int _schemaTypeNum;

        public int SchemaTypeNum
        {
            get { return _schemaTypeNum; }
            set { _schemaTypeNum = value; OnPropertyChanged(); }
        }

        private bool _isShowAutonomsOnSs;

        public bool IsShowAutonomsOnSs
        {
            get { return _isShowAutonomsOnSs; }
            set { _isShowAutonomsOnSs = value; OnPropertyChanged(); }
        }

        private bool _isFullCreationType;

        public bool IsFullCreationType
        {
            get { return _isFullCreationType; }
            set { _isFullCreationType = value; OnPropertyChanged(); }
        }

        private ParameterString _coefVerticIndent;

        public ParameterString CoefVerticIndent
        {
            get { return _coefVerticIndent; }
            set { _coefVerticIndent = value; OnPropertyChanged(); }
        }

        private ParameterBool _isShowBuildBreaks;

        public ParameterBool IsShowBuildBreaks
        {
            get { return _isShowBuildBreaks; }
            set { _isShowBuildBreaks = value; OnPropertyChanged(); }
        }
        #endregion Свойства
    }
}
