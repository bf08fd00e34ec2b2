/*
 * Event data reporting a named data feed's connection state; both values are fixed at
 * construction.
 */
using System;

namespace LORRIRIA.DataManager
{
    public class DataFeedStatusEventArgs : EventArgs
    {
        public String Name { get; private set; }

        public Boolean IsConnected { get; private set; }

        public DataFeedStatusEventArgs(String name, Boolean isConnected)
        {
            Name = name;

            IsConnected = isConnected;
        }
    }
}
