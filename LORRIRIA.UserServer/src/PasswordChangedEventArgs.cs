/*
 * Event data carrying the new password after a password change.
 */
using System;


namespace LORRIRIA.UserServer
{
    public class PasswordChangedEventArgs : EventArgs
    {
        public string NewPassword { get; set; }
    }
}
