/*
 * Command built from delegates: Execute runs the execute callback only when CanExecute returns
 * true.
 */
using System;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command
{
   public class DelegateCommand : CommandBase
   {
      private readonly Action<object> _executeCallback;

      private readonly Func<object, bool> _canExecuteCallback;

      private static bool AlwaysCanExecute( object obj ) { return true; }

      /// <summary>
      /// Without a predicate the command is always executable.
      /// </summary>
      public DelegateCommand( Action<object> executeCallback )
         : this( executeCallback, AlwaysCanExecute )
      {
      }

      public DelegateCommand( Action<object> executeCallback, Func<object, bool> canExecuteCallback )
      {
         _executeCallback = executeCallback;
         _canExecuteCallback = canExecuteCallback;
      }

      public override void Execute( object parameter )
      {
         if ( !CanExecute( parameter ) )
         {
            return;
         }

         // A null execute callback makes Execute a no-op.
         if ( _executeCallback != null )
         {
            _executeCallback( parameter );
         }
      }

      public override bool CanExecute( object parameter )
      {
         // A null predicate makes the command never executable, so passing null to the
         // two-argument constructor disables it.
         return _canExecuteCallback != null && _canExecuteCallback( parameter );
      }
   }
}
