using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>An alert about an Economic Calendar event. </summary>
  public class ECEventAlert
  {
    /// <summary>Creates an alert with the message. </summary>
    public ECEventAlert(string message)
    {
      Message = message;
    }

    /// <summary>Gets or sets the unique ID of the event. </summary>
    public string EventIdUnique { get; set; }

    /// <summary>Gets or sets the name of the event. </summary>
    public string EventName { get; set; }

    /// <summary>Gets or sets the country of the event. </summary>
    public string Country { get; set; }

    /// <summary>Gets or sets the symbols the alert is about. </summary>
    public string Symbol { get; set; }

    /// <summary>Gets or sets the time of the alert. </summary>
    public DateTime Time { get; set; }

    /// <summary>Gets or sets the message of the alert. </summary>
    public string Message { get; set; }

    /// <summary>Gets the alert as text, one item a line. </summary>
    public override string ToString()
    {
      return string.Format("Time: {0}{5}Country: {1}{5}Event: {2}{5}Symbol: {3}{5}{4}",
        Time, Country, EventName, Symbol, Message, Environment.NewLine);
    }
  }
}
