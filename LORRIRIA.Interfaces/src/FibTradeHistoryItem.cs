using System;
using System.ComponentModel;

namespace LORRIRIA.Interfaces
{
  /// <summary>Object for recording history of FibTrade window parameters.</summary>
  public class FibTradeHistoryItem : INotifyPropertyChanged
  {
    /// <summary>Initializes a new instance of the FibTradeHistoryItem class.</summary>
    public FibTradeHistoryItem() { }

    /// <summary> Gets or sets the event of change.</summary>
    public FibTradeEvent Event
    {
      get { return _event; }
      set
      {
        if (_event == value) return;
        _event = value;
        OnPropertyChanged("Event");
      }
    }

    /// <summary> Gets or sets the level of change.</summary>
    public decimal Level
    {
      get { return _level; }
      set
      {
        // Zero is not a valid level, so it is replaced by 0.236 before the compare; setting 0
        // therefore never stores zero.
        if (value == 0)
          value = 0.236M;

        // Equality is checked after the replacement, so setting 0 when the level is already 0.236
        // raises no event.
        if (_level == value) return;
        _level = value;
        OnPropertyChanged("Level");
      }
    }

    /// <summary> Gets or sets the time of change.</summary>
    public DateTime Time
    {
      get { return _time; }
      set
      {
        if (_time == value) return;
        _time = value;
        OnPropertyChanged("Time");
      }
    }

    /// <summary> Gets or sets the ticket number.</summary>
    public int TicketNumber
    {
      get { return _ticketNumber; }
      set
      {
        if (_ticketNumber == value) return;
        _ticketNumber = value;
        OnPropertyChanged("TicketNumber");
      }
    }

    /// <summary> Gets or sets the comment of the history item.</summary>
    public string Comment
    {
      get { return _comment; }
      set
      {
        if (_comment == value) return;
        _comment = value;
        OnPropertyChanged("Comment");
      }
    }

    /// <summary> Gets or sets the Description of the item.</summary>
    public string Description
    {
      get { return _description; }
      set
      {
        if (_description == value) return;
        _description = value;
        OnPropertyChanged("Description");
      }
    }

    #region private variables

    private FibTradeEvent _event;
    private decimal _level;
    private DateTime _time;
    private int _ticketNumber;
    private string _comment;
    private string _description;

    #endregion

    #region public members

    /// <summary>Occurs when a property value changes.</summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    private void OnPropertyChanged(String name)
    {
      // The handler is read twice, so a subscriber removed between the check and the call can give
      // a null call.
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(name));
    }
  }
}
