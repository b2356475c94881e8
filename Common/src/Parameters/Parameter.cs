using System;
using Common.WPF;
using ModulesLibrary.utils;

namespace Common.Parameters
{
    /// <summary>
    /// Параметр формы: значение с проверкой. При каждом изменении значения вызывается ValidateDelegate,
    /// обработчик сбрасывает прежние ошибки (ResetValidation) и записывает новые (SetErrInfo).
    /// Ошибками считаются только записи со статусом Error.
    /// </summary>
    public abstract class Parameter : BaseViewModel
    {
        private string _errorMessage = string.Empty;
        private string _errorShortDescr = string.Empty;
        private int _errorCount;
        private Status _status = Status.Default;
        private bool _isEnabled = true;
        private bool _isVisible = true;

        protected Parameter(string name)
        {
            Name = name;
        }

        /// <summary> Имя параметра, по нему обработчик проверки выбирает правило </summary>
        public string Name { get; }

        /// <summary> Проверка значения: вызывается при изменении значения и в Update </summary>
        public event EventHandler ValidateDelegate;

        public bool HasErrors => ErrorCount > 0;

        /// <summary> Количество ошибок (записей SetErrInfo со статусом Error) после последнего сброса </summary>
        public int ErrorCount
        {
            get { return _errorCount; }
            private set
            {
                _errorCount = value;
                OnPropertyChanged(() => ErrorCount);
                OnPropertyChanged(() => HasErrors);
            }
        }

        /// <summary> Тексты всех записей после последнего сброса, по одному на строку </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                _errorMessage = value;
                OnPropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary> Краткое описание ошибки для строки состояния </summary>
        public string ErrorShortDescr
        {
            get { return _errorShortDescr; }
            private set
            {
                _errorShortDescr = value;
                OnPropertyChanged(() => ErrorShortDescr);
            }
        }

        /// <summary> Статус последней записи SetErrInfo (Default после сброса) </summary>
        public Status Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                OnPropertyChanged(() => Status);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(() => IsVisible);
            }
        }

        /// <summary> Сброс ошибок параметра </summary>
        public void ResetValidation()
        {
            ErrorMessage = string.Empty;
            ErrorShortDescr = string.Empty;
            Status = Status.Default;
            ErrorCount = 0;
        }

        /// <summary> Запись ошибки (или другого статуса) параметра; тексты копятся до сброса </summary>
        public void SetErrInfo(string errorMessage, Status status = Status.Error, string shortDescr = "")
        {
            ErrorMessage = ErrorMessage == string.Empty ? errorMessage : ErrorMessage + "\n" + errorMessage;
            if (!string.IsNullOrEmpty(shortDescr))
                ErrorShortDescr = shortDescr;
            Status = status;
            if (status == Status.Error)
                ErrorCount++;
        }

        /// <summary> Повторное уведомление о значении и его проверка </summary>
        public void Update()
        {
            OnValueChanged();
        }

        protected void OnValueChanged()
        {
            OnPropertyChanged("Value");
            ValidateDelegate?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary> Параметр со значением типа T: изменение значения уведомляет о нём и запускает проверку </summary>
    public abstract class Parameter<T> : Parameter
    {
        private T _value;

        protected Parameter(string name, T value) : base(name)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnValueChanged();
            }
        }
    }
}
