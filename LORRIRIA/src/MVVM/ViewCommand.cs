/*
 * Lets a view model call into its view. The view subscribes to Call, Execute raises it with a
 * parameter, and the handler can replace Param, which Execute then returns. Only one handler is
 * kept, and attaching one raises ViewAttached.
 */
using System;

namespace LORRIRIA.MVVM
{

    public class ViewCommand
    {
        private EventHandler<ViewCommandEventArgs> _call;

        public event EventHandler ViewAttached;

        public bool IsViewAttached
        {
            get { return _call != null; }
        }

        public event EventHandler<ViewCommandEventArgs> Call
        {
            add
            {
                // Assigning rather than combining means a second subscriber replaces the first,
                // and each add raises ViewAttached again.
                _call = value;
                OnViewAttached();
            }

            remove
            {
                // Removing any handler other than the current one is ignored.
                if (_call == value)
                {
                    _call = null;
                }
            }
        }

        public object Execute(object param)
        {
            if (_call == null)
            {
                // With no view attached, this returns an exception object instead of throwing, so
                // callers receive it as the result.
                return new InvalidOperationException();
            }

            ViewCommandEventArgs args = new ViewCommandEventArgs { Param = param };
            OnCall(args);

            return args.Param;
        }

        protected virtual void OnCall(ViewCommandEventArgs args)
        {
            // The handler is copied into a local first, so a concurrent detach cannot null it
            // between the check and the call.
            EventHandler<ViewCommandEventArgs> call = _call;
            if (call != null)
            {
                call(this, args);
            }
        }

        protected virtual void OnViewAttached()
        {
            var handler = ViewAttached;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class ViewCommandEventArgs : EventArgs
    {
        public object Param { get; set; }
    }
}
