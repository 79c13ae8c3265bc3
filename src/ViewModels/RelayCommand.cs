/*
 * An ICommand that forwards Execute to a delegate and CanExecute to an optional predicate,
 * ignoring the command parameter. With no predicate the command can always run. CanExecuteChanged
 * is tied to CommandManager.RequerySuggested, so WPF re-checks CanExecute when it requeries
 * commands.
 */
using System;
using System.Windows.Input;


namespace Fennovan.JalsaVel.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;

        public RelayCommand(Action execute) : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A null action is rejected here, so Execute never calls a null delegate.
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
            return null == m_canExecute || m_canExecute();
        }

        public void Execute(object parameter)
        {
            m_execute();
        }
    }
}
