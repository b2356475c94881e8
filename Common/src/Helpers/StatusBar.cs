using Common.WPF;
using ModulesLibrary.utils;

namespace Common.Helpers
{
    /// <summary>
    /// Строка состояния окна: статус и сообщение. Текст строки общий для всех экземпляров:
    /// новый экземпляр с isAppend дописывает своё сообщение новой строкой к тексту, показанному до него;
    /// Reset очищает строку.
    /// </summary>
    public class StatusBar : BaseViewModel
    {
        private static string _text = string.Empty;

        private Status _status;
        private string _message;

        public StatusBar() : this(Status.Default, string.Empty)
        {
        }

        public StatusBar(Status status, string message, bool isAppend = false)
        {
            Status = status;
            Message = isAppend && _text != string.Empty ? _text + "\n" + message : message;
        }

        public Status Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(() => Status);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                _text = value;
                OnPropertyChanged(() => Message);
            }
        }

        /// <summary> Очистка строки состояния </summary>
        public void Reset()
        {
            Status = Status.Default;
            Message = string.Empty;
        }
    }
}
