/*
 * Contract for an economic calendar client that sets a time zone and returns calendars, event
 * history and simple history through callbacks instead of return values.
 */
using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar
{
    public interface IEconomicCalendarClient
    {
        void SetTimeZone(TimeZoneInfo timeZoneInfo);
        void GetCalendar(ECParameters parameters, Action<ECEconomicCalendar> callback);
        void GetEventHistory(ECHistorySelection histSelection, Action<ECEconomicCalendar> callback);
        void GetEventSimpleHistory(string eventId, Action<ECEconomicEventSimpleHistory> callback);
    }
}
