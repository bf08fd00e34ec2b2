/*
 * Holds a connection's display name and connected flag for data binding. Each setter raises a
 * change notification through the base class only when the new value differs from the stored one.
 */
using System;
using System.Diagnostics;
using LORRIRIA.MVVM;

namespace LORRIRIA
{
    [DebuggerDisplay("Name: {Name}; IsConnected: {IsConnected}")]
    public class ConnectionStatusViewModel : ViewModelBase
    {
        private string _name;
        private bool _isConnected;

        public string Name
        {
            get { return _name; }
            set
            {
                // Strings compare by value here, so assigning the same text again, or null over
                // null, raises no notification.
                if (value == _name) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (value.Equals(_isConnected)) return;
                _isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }
    }
}
