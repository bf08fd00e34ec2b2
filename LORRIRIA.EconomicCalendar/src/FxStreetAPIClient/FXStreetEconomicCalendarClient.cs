/*
 * Fetches economic calendar data and single-event histories in the background and hands the parsed
 * results to a callback from the caller. Each public request method starts a task and returns at
 * once. The task builds a URL with Helper, downloads text with HTTPRequestHelper, then parses it
 * with Parser using the time zone held in _timeZoneInfo. The callback runs inside that task, not
 * on the caller's thread. It runs only when both the download and the parse leave the error
 * message empty; on any error nothing is called back.
 */
using System;
using System.Threading.Tasks;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.FxStreetAPIClient
{
    internal class FXStreetEconomicCalendarClient : IEconomicCalendarClient
    {
        /// <summary>
        /// Set by SetTimeZone and read when a parse runs, so a request already in flight uses
        /// whatever value is current at parse time.
        /// </summary>
        private TimeZoneInfo _timeZoneInfo;

        #region IEconomicCalendarClient members

        /// <summary>
        /// Loads the calendar.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="callback">The callback.</param>
        public void GetCalendar(ECParameters parameters, Action<ECEconomicCalendar> callback)
        {
            // The task is not kept, so the caller cannot wait on it; results arrive only through
            // the callback.
            Task.Factory.StartNew(() => RequestData(parameters, callback));
        }

        public void SetTimeZone(TimeZoneInfo timeZoneInfo)
        {
            _timeZoneInfo = timeZoneInfo;
        }

        /// <summary>
        /// Gets the history of economic calendar.
        /// </summary>
        /// <param name="histSelection">The selection for history.</param>
        /// <param name="callback">The callback.</param>
        public void GetEventHistory(ECHistorySelection histSelection, Action<ECEconomicCalendar> callback)
        {
            Task.Factory.StartNew(() => RequestData(histSelection, callback));
        }

        #endregion


        public void GetEventSimpleHistory(string eventId, Action<ECEconomicEventSimpleHistory> callback)
        {
            Task.Factory.StartNew(() => RequestHistory(eventId, callback));
        }

        private void RequestHistory(string eventId, Action<ECEconomicEventSimpleHistory> callback)
        {
            string errorMessage;

            string requestResult = HTTPRequestHelper.RequestData(Helper.CreateRequest(eventId), out errorMessage);

            if (string.IsNullOrEmpty(errorMessage))
            {
                // The parse reuses errorMessage, so a parse failure suppresses the callback the
                // same way a download failure does.
                ECEconomicEventSimpleHistory history = Parser.ParseHistory(requestResult, _timeZoneInfo, out errorMessage);
                // The history is tagged with the requested id before the parse error is checked.
                history.EventId = eventId;

                if (string.IsNullOrEmpty(errorMessage))
                {
                    callback(history);
                }
            }
        }

        private void RequestData(ECHistorySelection histSelection, Action<ECEconomicCalendar> callback)
        {
            string errorMessage;
            string requestResult = HTTPRequestHelper.RequestData(Helper.CreateRequestString(histSelection),
                                                                 out errorMessage);

            if (string.IsNullOrEmpty(errorMessage))
            {
                // History requests are always parsed as ECPeriod.Today and filtered by the
                // selection's EventID.
                ECEconomicCalendar calendarItems = Parser.Parse(requestResult, _timeZoneInfo, ECPeriod.Today,
                                                                out errorMessage, histSelection.EventID);

                if (string.IsNullOrEmpty(errorMessage))
                {
                    callback(calendarItems);
                }
            }
        }

        private void RequestData(ECParameters parameters, Action<ECEconomicCalendar> callback)
        {
            string errorMessage;
            string requestResult = HTTPRequestHelper.RequestData(Helper.CreateRequest(parameters), out errorMessage);

            if (string.IsNullOrEmpty(errorMessage))
            {
                // Unlike the history path, the period comes from the parameters and no event id is
                // passed.
                ECEconomicCalendar calendarItems = Parser.Parse(requestResult, _timeZoneInfo, parameters.Period,
                                                                out errorMessage, null);

                if (string.IsNullOrEmpty(errorMessage))
                {
                    callback(calendarItems);
                }
            }
        }
    }
}
