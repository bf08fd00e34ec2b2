/*
 * Event data pairing a disconnect reason with an accompanying text message.
 */
using System;


namespace LORRIRIA.UserServer
{
    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectReason Reason { get; set; }
        public string Message { get; set; }
    }
}
