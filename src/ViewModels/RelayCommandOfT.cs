/*
 * A generic relay command that casts the command parameter to T and passes it to the action and to
 * the optional predicate. With no predicate the command can always run. Change notification comes
 * from WPF's CommandManager requery.
 */
using System;
using System.Windows.Input;


namespace Fennovan.JalsaVel.ViewModels
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Predicate<T> m_canExecute;

        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException when the parameter is not a T, and throws
            // NullReferenceException for a null parameter when T is a value type.
            return null == m_canExecute || m_canExecute((T) parameter);
        }

        public void Execute(object parameter)
        {
            m_execute((T) parameter);
        }
    }
}
