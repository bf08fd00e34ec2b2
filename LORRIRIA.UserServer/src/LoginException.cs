/*
 * Exception raised with a login error text as its message.
 */
using System;


namespace LORRIRIA.UserServer
{
    public class LoginException : Exception
    {
        public LoginException(string error)
            : base(error)
        {
        }
    }
}
