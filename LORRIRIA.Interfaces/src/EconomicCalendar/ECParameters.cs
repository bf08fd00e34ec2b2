using System;
using System.Collections.Generic;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  // used for Economic Calendar data retrieval parameters

  /// <summary>Parameters that are used for requesting the Economic Calendar from the servers. </summary>
  public class ECParameters
  {
    #region fields

    /// <summary>
    /// Plain fields with no change notification, so setting one property never adjusts another;
    /// which time fields apply depends on Period alone.
    /// </summary>
    private ECPeriod _period;
    private DateTime _startTime;
    private DateTime _endTime;
    /// <summary>
    /// Byte fields cap HoursBefore, Rows and PastEvents at 255; a larger count cannot be stored, so
    /// wider ranges need a wider type.
    /// </summary>
    private byte _hoursBefore;
    private byte _rows;
    private byte _pastEvents;

    /// <summary>
    /// Categories and Countries start as null, not empty, because the constructor creates no lists;
    /// readers must handle null before iterating.
    /// </summary>
    private List<ECEconomicEventCategory> _categories;
    private List<ECCountryCode> _countries;

    #endregion

    /// <summary>Default constructor, used for serialization. </summary>
    public ECParameters()
    {
    }

    /// <summary> Gets or sets tells us about the period of the parameters (ECPeriod.Hours or ECPeriod.StartEnd). 
    /// Hours parameter tells the server to calculate start and end time by subtracting and adding hours to
    /// the current time (ex. two hours backwards and six hours forward).
    /// StartEnd parameter tells the server to use specified Start and End times for calender data retrieval. </summary>
    public ECPeriod Period
    {
      // Period only records the mode; nothing here clears or checks the fields that belong to the
      // other mode.
      get { return _period; }
      set { _period = value; }
    }

    /// <summary>Gets or sets the beginning date of historic events. 
    /// Should be used only if Period is set to ECPeriod.StartEnd </summary>
    public DateTime StartTime
    {
      get { return _startTime; }
      set { _startTime = value; }
    }

    /// <summary>Gets or sets the end of a period selected. 
    /// Should be used only if Period is set to ECPeriod.StartEnd </summary>
    public DateTime EndTime
    {
      get { return _endTime; }
      set { _endTime = value; }
    }

    /// <summary>Gets or sets how much hours back in history should be selected. 
    /// Should be used only if Period is set to ECPeriod.Hours </summary>
    public byte HoursBefore
    {
      get { return _hoursBefore; }
      set { _hoursBefore = value; }
    }

    /// <summary>Gets or sets an amount of rows of events returned. 
    /// Should be used only if Period is set to ECPeriod.StartEnd </summary>
    public byte Rows
    {
      get { return _rows; }
      set { _rows = value; }
    }

    /// <summary>Gets or sets an amount of days to count for past events. 
    /// Should be used only if Period is set to ECPeriod.Hours </summary>
    public byte PastEvents
    {
      get { return _pastEvents; }
      set { _pastEvents = value; }
    }

    /// <summary> Gets or sets an economic event category of events should be used for events selection. </summary>
    public List<ECEconomicEventCategory> Categories
    {
      get { return _categories; }
      set { _categories = value; }
    }

    /// <summary> Gets or sets an economic event country codes of events should be used for events selection. </summary>
    public List<ECCountryCode> Countries
    {
      get { return _countries; }
      set { _countries = value; }
    }
  }
}
