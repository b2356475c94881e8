using System;
using System.Threading.Tasks;
using System.Windows;
using Common.Helpers;
using Common.WPF;
using ModulesLibrary.utils;
using PELTATO.Misc;

namespace PELTATO.ViewModels
{
    /// <summary>
    /// Модель окна проверки (ProgressBarWindow): запускает проверки (ErrorList.GetAllErrors) в
    /// фоновом потоке, а окно показывает их ход - текущую проверку и индикатор выполнения.
    /// </summary>
    public class ProgressBarViewModel : BaseViewModel
    {
        private readonly ErrorList _errorList = new ErrorList();

        private ProgressBar _progressBar;

        private string _currentCheckStatus;

        private bool _checkButtonEnabled;

        /// <summary>
        /// Модель последнего созданного окна; через нее проверки показывают свой ход.
        /// </summary>
        public static ProgressBarViewModel Current { get; private set; }

        public RelayCommand CheckCommand { get; }

        public RelayCommand<Window> CloseCommand { get; }

        public ProgressBarViewModel()
        {
            Current = this;
            ProgressBar = new ProgressBar(1);
            CurrentCheckStatus = "";
            CheckButtonEnabled = true;
            CheckCommand = new RelayCommand(OnCheck);
            CloseCommand = new RelayCommand<Window>(OnClose);
        }

        public ProgressBar ProgressBar
        {
            get => _progressBar;
            set
            {
                _progressBar = value;
                OnPropertyChanged(() => ProgressBar);
            }
        }

        public string CurrentCheckStatus
        {
            get => _currentCheckStatus;
            set
            {
                _currentCheckStatus = value;
                OnPropertyChanged(() => CurrentCheckStatus);
            }
        }

        public bool CheckButtonEnabled
        {
            get => _checkButtonEnabled;
            set
            {
                _checkButtonEnabled = value;
                OnPropertyChanged(() => CheckButtonEnabled);
            }
        }

        /// <summary>
        /// Проверки идут в фоновом потоке, чтобы окно обновлялось; резервные копии на это время
        /// отключены (включает их закрытие окна).
        /// </summary>
        private void OnCheck()
        {
            CheckButtonEnabled = false;
            BackupHelper.IsBackupCreationEnabled = false;
            Task.Run(() =>
            {
                try
                {
                    _errorList.GetAllErrors();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Ошибка выполнения проверок");
                }
            });
        }

        /// <summary>
        /// Закрытие окна прерывает идущие проверки; после проверки перед выпуском документации
        /// (ShowList -1) ставит в очередь ее продолжение, как и Escape.
        /// </summary>
        private void OnClose(Window window)
        {
            _errorList.IsThreadStillRunning = false;
            GlobalVariables.SendAfterCheckIfMarked(false);

            window?.Close();
        }
    }
}
