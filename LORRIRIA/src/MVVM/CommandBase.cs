/*
 * Abstract ICommand base whose CanExecuteChanged hooks into CommandManager.RequerySuggested, so
 * WPF re-queries CanExecute itself without explicit raises.
 */
using System;
using System.Windows.Input;

namespace LORRIRIA.MVVM
{
    public abstract class CommandBase : ICommand
    {
        public abstract void Execute(object parameter);

        public abstract bool CanExecute(object parameter);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
