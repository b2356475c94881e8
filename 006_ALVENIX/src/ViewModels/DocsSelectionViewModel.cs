/*
 * Backs a document-selection window. Each create command stores a numeric document id as the
 * Result string, saves the cable reserve and the renumber flag, then closes the window it is
 * given. Cancel stores "exit" instead. The cable reserve is read from, and written back to, the
 * reserve attribute of the first Cables element in the cables library file. The renumber flag goes
 * to the common settings section. Validation runs through each Parameter's ValidateDelegate, and
 * SetResult refuses to continue while any listed parameter has errors. The last instance built is
 * kept in the static Current so the window code can reach its commands.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Common.Parameters;
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ALVENIX.ViewModels
{
    public class DocsSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Each constructor call overwrites this, so it points to the most recently created
        /// instance; the window's Escape handler runs CancelCommand through it.
        /// </summary>
        public static DocsSelectionViewModel Current;
        /// <summary>
        /// Empty until a command runs; afterwards it holds a document id such as "5" or "2#1", or
        /// "exit" after cancel.
        /// </summary>
        public string Result { get; set; }
        public RelayCommand<Window> CancelCommand { get; set; }
        public RelayCommand<Window> CreateSpecCommand { get; set; }
        public RelayCommand<Window> CreateCabJournCommand { get; set; }
        public RelayCommand<Window> CreateTabUgoCommand { get; set; }
        public RelayCommand<Window> CreateLsLinesTabCommand { get; set; }
        public RelayCommand<Window> CreateSchemaCommand { get; set; }
        public RelayCommand<Window> CreateStructSchemaCommand { get; set; }
        public RelayCommand<Window> CreateAreaTabCommand { get; set; }
        public RelayCommand<Window> CreateAddressTabCommand { get; set; }
        public RelayCommand<Window> CreateLsTabCommand { get; set; }
        public RelayCommand MinimizeCommand { get; set; }

        private Thickness _thickness;
        private bool _isRenumberBeforeCabJour;
        private ParameterDouble _interval;
        private ParameterInt _cabReserve;
        public List<Parameter> ValidationParameters { get; set; }

        public DocsSelectionViewModel()
        {
            Result = string.Empty;
            Current = this;
            Thickness = new Thickness(10, 10, 10, 10);
            CreateSpecCommand = new RelayCommand<Window>(OnCreateSpec);
            CreateCabJournCommand = new RelayCommand<Window>(OnCreateCabJourn);
            CreateSchemaCommand = new RelayCommand<Window>(OnCreateSchema);
            CreateTabUgoCommand = new RelayCommand<Window>(OnCreateTabUgo);
            CreateLsLinesTabCommand = new RelayCommand<Window>(OnCreateLsLines);
            CreateAreaTabCommand = new RelayCommand<Window>(OnCreateAreaTab);
            CreateAddressTabCommand = new RelayCommand<Window>(OnCreateAddressTab);
            CreateLsTabCommand = new RelayCommand<Window>(OnCreateLsTab);
            CreateStructSchemaCommand = new RelayCommand<Window>(OnCreateStructSchema);
            CancelCommand = new RelayCommand<Window>(OnClose);
            MinimizeCommand = new RelayCommand(OnMinimized);
            // First and the Value access throw if the file has no Cables element or that element
            // lacks a reserve attribute, and int.Parse throws on a non-integer value, so
            // construction fails on such a file.
            string stringValue = XDocument.Load(GlobalNames.CablesLibFilePath)
                .Elements("Cables").First().Attribute("reserve").Value;
            CabReserve = new ParameterInt("CabReserve", int.Parse(stringValue));
            // bool.Parse accepts only "true" or "false" ignoring case, and throws on any other
            // stored value.
            IsRenumberBeforeCabJour = bool.Parse(XmlConfigWorker.Read(SettingsNames.KeyIsRunRenumBeforeCabJour, SettingsNames.SectionCommon));
            //добавление проверяемых параметров
            ValidationParameters = new List<Parameter> { CabReserve };
            //добавление обработчиков валидации по параметрам
            foreach (Parameter parameter in ValidationParameters)
            {
                // Only CabReserve is subscribed here; Interval is created afterwards and never
                // added to ValidationParameters, so SetResult never blocks on it.
                parameter.ValidateDelegate += Validate;
            }
            Interval = new ParameterDouble("Interval", 0);
        }

        /// <summary>
        /// Валидация значений параметров
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Validate(object sender, System.EventArgs e)
        {
            // The cast throws if the delegate is raised with a sender that is not a Parameter.
            Parameter parameter = (Parameter)sender;
            // сброс ошибок
            parameter.ResetValidation();
            // проверка 
            switch (parameter.Name)
            {
                // Both bounds are inclusive: 0 and 100 pass, while -1 or 101 record an error; a
                // parameter with any other name is only reset.
                case "CabReserve":
                    if (CabReserve.Value < 0 || CabReserve.Value > 100)
                        CabReserve.SetErrInfo("Запас кабеля может принимать значения от 0 до 100", Status.Error);
                    break;
            }
        }

        /// <summary>
        /// Сохраняем запас кабеля в общий файл параметров
        /// </summary>
        public void SaveCabReserve()
        {
            XDocument document = XDocument.Load(GlobalNames.CablesLibFilePath);
            // Reloads the file on every save, so the rest of its content stays as it is on disk at
            // that moment; when the reserve attribute is missing, nothing is written.
            if (document.Elements("Cables").First().Attribute("reserve") is XAttribute att)
            {
                att.Value = CabReserve.Value.ToString();
                document.Save(GlobalNames.CablesLibFilePath);
            }
        }

        public Thickness Thickness
        {
            get => _thickness;
            set
            {
                _thickness = value;  
                OnPropertyChanged("Thickness");
            }
        }

        private void OnCreateStructSchema(Window window)
        {
            SetResult(window, 9, "Структурная схема");
        }

        private void OnCreateLsTab(Window window)
        {
            SetResult(window, 8, "Таблица соответствия ЛС");
        }

        private void OnCreateAddressTab(Window window)
        {
            SetResult(window, 7, "Таблица соответствия адресов");
        }

        private void OnCreateAreaTab(Window window)
        {
            SetResult(window, 6, "Таблица областей");
        }

        private void OnCreateSchema(Window window)
        {
            SetResult(window, 4, "Схема подключений");
        }

        private void OnCreateLsLines(Window window)
        {
            SetResult(window, 3, "Таблица УГО ЛС");
        }

        private void OnCreateTabUgo(Window window)
        {
            SetResult(window, 5, "Таблица УГО устройств");
        }

        private void OnCreateCabJourn(Window window)
        {
            SetResult(window, 2, "Кабельный журнал");
        }

        private void OnCreateSpec(Window window)
        {
            SetResult(window, 1, "Спецификация");
        }

        /// <summary>
        /// Only sets the property and raises its change notification; the actual minimizing depends
        /// on whatever observes WindowState.
        /// </summary>
        private void OnMinimized() => WindowState = WindowState.Minimized;

        public void SetResult(Window window, int docId, string docName)
        {
            // Only the first failing parameter's message is shown, and nothing is saved or closed,
            // so the window stays open for the value to be corrected.
            if (ValidationParameters.Any(x => x.ErrorCount > 0))
            {
                MessageBox.Show("Найдены ошибки: " + ValidationParameters.First(x => x.ErrorCount > 0).ErrorMessage, "Внимание", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Logger.Info("Выбрано создать \"" + docName + "\"");
            // The string comparison is the same as docId == 2: the cable journal with renumbering
            // enabled gives "2#1", and every other case gives the plain id, e.g. 5 gives "5".
            Result = docId + (docId.ToString() == "2" && IsRenumberBeforeCabJour ? "#1" : string.Empty);
            // Runs on every accepted selection, rewriting the file even when the reserve is
            // unchanged.
            SaveCabReserve();
            XmlConfigWorker.Write(SettingsNames.KeyIsRunRenumBeforeCabJour, IsRenumberBeforeCabJour.ToString(), SettingsNames.SectionCommon);
            // The null-conditional call lets the method run without a window to close.
            window?.Close();
        }

        private void OnClose(Window window)
        {
            // Cancel saves the renumber flag but not the cable reserve, so an edited reserve is
            // not written to the library file on this path.
            Result = "exit";
            XmlConfigWorker.Write(SettingsNames.KeyIsRunRenumBeforeCabJour, IsRenumberBeforeCabJour.ToString(), SettingsNames.SectionCommon);
            window?.Close();
        }

        public bool IsRenumberBeforeCabJour
        {
            get => _isRenumberBeforeCabJour;
            set
            {
                _isRenumberBeforeCabJour = value;
                OnPropertyChanged("IsRenumberBeforeCabJour");
            }
        }

        public ParameterDouble Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                OnPropertyChanged("Interval");
            }
        }
        public ParameterInt CabReserve
        {
            get { return _cabReserve; }
            set
            {
                _cabReserve = value;
                OnPropertyChanged("CabReserve");
            }
        }

        private WindowState _windowState;

        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged("WindowState");
            }
        }
    }
}
