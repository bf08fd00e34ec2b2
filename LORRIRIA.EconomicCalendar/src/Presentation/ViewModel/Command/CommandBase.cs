/*
 * Abstract ICommand base that forwards CanExecuteChanged subscribers to WPF's
 * CommandManager.RequerySuggested, so CanExecute is re-queried whenever WPF suggests it, without
 * any code raising the event.
 */
using System;
using System.Windows.Input;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command
{
   public abstract class CommandBase : ICommand
   {
      public abstract void Execute( object parameter );

      public abstract bool CanExecute( object parameter );

      public event EventHandler CanExecuteChanged
      {
         add { CommandManager.RequerySuggested += value; }
         remove { CommandManager.RequerySuggested -= value; }
      }
   }
}
