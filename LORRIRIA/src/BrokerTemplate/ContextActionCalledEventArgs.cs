using System;

namespace LORRIRIA.Controls
{
    /// <summary>
    /// Raised by the broker template's page when the user calls one of its actions.
    /// </summary>
    public class ContextActionCalledEventArgs : EventArgs
    {
        public ContextActionCalledEventArgs(CommandSource action)
        {
            Action = action;
        }

        public CommandSource Action { get; private set; }
    }
}
