/*
 * Turns a pair of callbacks into a command. Execute runs the action only after CanExecute agrees.
 */
using System;
using System.Diagnostics;

namespace LORRIRIA.MVVM
{
    [DebuggerStepThrough]
    public class DelegateCommand : CommandBase
    {
        private readonly Action<object> _executeCallback;
        private readonly Func<object, bool> _canExecuteCallback;

        private static bool AlwaysCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Without a predicate, the command is always enabled.
        /// </summary>
        public DelegateCommand(Action<object> executeCallback)
            : this(executeCallback, AlwaysCanExecute)
        {
        }

        public DelegateCommand(Action<object> executeCallback, Func<object, bool> canExecuteCallback)
        {
            _executeCallback = executeCallback;
            _canExecuteCallback = canExecuteCallback;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            // With a null action, Execute does nothing even when enabled.
            if (_executeCallback != null)
                _executeCallback(parameter);
        }

        public override bool CanExecute(object parameter)
        {
            // A null predicate disables the command permanently; it does not count as always
            // enabled.
            return _canExecuteCallback != null && _canExecuteCallback(parameter);
        }
    }

}
