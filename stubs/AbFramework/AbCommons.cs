// Stand-in for the maker's AbCommons library, which no registry serves: the members the program calls, no more.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AbLog.Commons.Interfaces;

namespace AbCommons.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            InvokePropertyChanged(propertyName);
        }

        public void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace AbCommons.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// WPF asks again whenever it suggests a requery, so buttons refresh their state.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}

namespace AbCommons.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Logs the exception of a faulted task and hands the task on.
        /// </summary>
        public static Task LogExceptions(this Task task, IAbLog log)
        {
            task.ContinueWith(t => log?.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }

        public static Task<T> LogExceptions<T>(this Task<T> task, IAbLog log)
        {
            LogExceptions((Task) task, log);
            return task;
        }
    }
}
