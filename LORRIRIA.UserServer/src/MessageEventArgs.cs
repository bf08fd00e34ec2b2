/*
 * Event data carrying a message with its plain-text form and subject.
 */
using System;


namespace LORRIRIA.UserServer
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        public string PlainText { get; set; }

        public string Subject { get; set; }
    }
}
