using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Common.WPF
{
    /// <summary> Команда без параметра, выполняющая переданное действие </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action execute) : this(execute, (Func<object, bool>)null)
        {
        }

        // Вызов с null вторым аргументом выбирает эту перегрузку
        [OverloadResolutionPriority(1)]
        public RelayCommand(Action execute, Func<bool> canExecute)
            : this(execute, canExecute == null ? null : new Func<object, bool>(parameter => canExecute()))
        {
        }

        public RelayCommand(Action execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary> Выполнение действия команды (без проверки CanExecute) </summary>
        public void Execute()
        {
            _execute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    /// <summary> Команда с параметром типа T </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}
