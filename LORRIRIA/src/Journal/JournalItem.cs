using System;
using System.ComponentModel;

namespace LORRIRIA.Journal
{
    /// <summary>
    /// One entry of the "Events and Messages" journal: where it comes from, what happened and
    /// when, in the program's time zone. Date changes when the time zone does.
    /// </summary>
    public class JournalItem : INotifyPropertyChanged
    {
        private DateTime _date;

        public JournalItem(string title, string message, DateTime date)
        {
            Title = title;
            Message = message;
            _date = date;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (value == _date)
                    return;
                _date = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("Date"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
