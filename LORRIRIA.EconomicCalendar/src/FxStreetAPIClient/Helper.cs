/*
 * Builds the request URLs sent to the calendar service at CalendarUrl. One builder asks for a
 * date-range history of one category and country, one for the history of a single event, and one
 * for a period view filtered by countries and categories. Every query parameter is appended as
 * "&name=value". List values go through GetParameter<T>, which joins items with commas and adds
 * nothing for a null or empty list. All dates come from DateTime.UtcNow and are written as
 * yyyyMMdd.
 */
using System;
using System.Collections.Generic;
using System.Text;

using LORRIRIA.EconomicCalendar.Properties;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.FxStreetAPIClient
{
    public class Helper
    {
        /// <summary>
        /// The calendar service every request goes to (setting CalendarUrl); a test may point it at another server.
        /// </summary>
        public static string CalendarUrl = Settings.Default.CalendarUrl;

        #region String Creators

        public static string CreateRequestString(ECHistorySelection selection)
        {
            // The base already ends the query with f=json, so each later parameter is added with a
            // leading ampersand.
            StringBuilder uriString = new StringBuilder(CalendarUrl + "/eventdate/?&f=json");

            uriString.Append(GetParameter("view", "range"));

            uriString.Append(GetTimeRange(selection));

            // The single category is wrapped in an array to reuse the comma-joining helper; a
            // category with no id gives "&categories=" with an empty value, since the lone comma
            // is stripped.
            uriString.Append(GetParameter<ECEconomicEventCategory>("categories",
                                                                   new ECEconomicEventCategory[]
                                                                       {selection.Category},
                                                                   GetIDForCategory));

            uriString.Append(GetParameter("countrycode", selection.Country.ShortName.ToLower()));

            return uriString.ToString();
        }

        /// <summary>
        /// Despite the names, end holds the earlier date and is written as the start parameter.
        /// Example: Week with Amount 2 gives start = now minus 14 days and end = now. An interval
        /// not listed leaves both at now. AddMonths clamps the day, so March 31 minus one month
        /// lands on the last day of February.
        /// </summary>
        private static string GetTimeRange(ECHistorySelection selection)
        {
            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;

            switch (selection.Interval)
            {
                case ECHistoryInterval.Day:
                    end = start.AddDays(selection.Amount*-1);
                    break;
                case ECHistoryInterval.Week:
                    end = start.AddDays(selection.Amount*-7);
                    break;
                case ECHistoryInterval.Month:
                    end = start.AddMonths(selection.Amount*-1);
                    break;
            }

            return string.Format("&start={0:yyyyMMdd}&end={1:yyyyMMdd}", end, start);
        }

        /// <summary>
        /// The event id is placed in the path as given, followed by fixed query options.
        /// </summary>
        public static string CreateRequest(string eventId)
        {
            StringBuilder uriString =
                new StringBuilder(
                    string.Format("{0}/event/{1}/historycsv/?f=json&v=2&culture=en-us", CalendarUrl, eventId));
            return uriString.ToString();
        }



        public static string CreateRequest(ECParameters parameters)
        {
            StringBuilder uriString = new StringBuilder(CalendarUrl + "/eventdate/?&f=json");

            // Only Today uses the period name as the view, plus the optional pastevents,
            // hoursbefore and rows limits, each sent only when positive; every other period asks
            // for a range.
            if (parameters.Period == ECPeriod.Today)
            {
                uriString.Append(GetParameter("view", parameters.Period.ToString()));
                if (parameters.PastEvents > 0)
                    uriString.Append(GetParameter("pastevents", parameters.PastEvents.ToString()));

                if (parameters.HoursBefore > 0)
                    uriString.Append(GetParameter("hoursbefore", parameters.HoursBefore.ToString()));

                if (parameters.Rows > 0)
                    uriString.Append(GetParameter("rows", parameters.Rows.ToString()));
            }
            else
            {
                uriString.Append(GetParameter("view", "range"));
            }

            // A period matching none of the branches below gets view=range with no dates.
            if (parameters.Period == ECPeriod.Yesterday)
            {
                // Yesterday spans yesterday through tomorrow: on the 10th (UTC) this sends start
                // 9th, end 11th.
                DateTime startDate = DateTime.UtcNow.Date.AddDays(-1);
                DateTime endDate = DateTime.UtcNow.Date.AddDays(1);

                uriString.Append(string.Format("&start={0:yyyyMMdd}&end={1:yyyyMMdd}", startDate, endDate));

            }
            else if (parameters.Period == ECPeriod.Tomorrow)
            {
                // Tomorrow sends today through the day after tomorrow, e.g. 10th to 12th.
                DateTime startDate = DateTime.UtcNow.Date;
                DateTime endDate = DateTime.UtcNow.Date.AddDays(2);

                uriString.Append(string.Format("&start={0:yyyyMMdd}&end={1:yyyyMMdd}", startDate, endDate));
            }
            else if (parameters.Period == ECPeriod.LastWeek)
            {
                // last week
                DateTime today = DateTime.UtcNow.Date;
                // DayOfWeek runs from Sunday=0 to Saturday=6, so subtracting it plus one lands on
                // the Saturday before this week's Sunday. On a Wednesday (3) that is 4 days back.
                // Going 7 more days back reaches the Saturday before last week's Sunday.
                // Adding 9 then ends on the Monday after last week, leaving a day of margin on
                // each side.
                int daysToSubtractBeforeSunday = (int)today.DayOfWeek + 1;

                DateTime startDate = today.AddDays(-daysToSubtractBeforeSunday - 7);
                DateTime endDate = startDate.AddDays(9);

                uriString.Append(string.Format("&start={0:yyyyMMdd}&end={1:yyyyMMdd}", startDate, endDate));
            }
            else if (parameters.Period == ECPeriod.NextWeek)
            {
                DateTime today = DateTime.UtcNow.Date;
                // Here startDate is this week's Sunday. The range begins on the Saturday before
                // next week (Sunday + 6) and ends on the Monday after it (Sunday + 15). On
                // Wednesday the 10th, with Sunday the 7th, this sends start 13th, end 22nd.
                int daysToSubtractBeforeSunday = (int)today.DayOfWeek;

                DateTime startDate = today.AddDays(-daysToSubtractBeforeSunday);
                DateTime endDate = startDate.AddDays(6);
                DateTime endDateNextWeek = startDate.AddDays(15);

                uriString.Append(string.Format("&start={0:yyyyMMdd}&end={1:yyyyMMdd}", endDate, endDateNextWeek));
            }

            // Countries are joined by their ToString values; null or empty lists add nothing.
            uriString.Append(GetParameter("countrycode", parameters.Countries, c => c.ToString()));
            // Categories are sent as the service ids returned by GetIDForCategory.
            uriString.Append(GetParameter("categories", parameters.Categories, GetIDForCategory));

            return uriString.ToString();
        }


        private static string GetParameter(string parameterName, string parameterValue)
        {
            return string.Format("&{0}={1}", parameterName, parameterValue);
        }

        /// <summary>
        /// Each item is prefixed with a comma and the first comma is removed at the end: [A, B]
        /// builds ",A,B" and returns "&amp;name=A,B". Without itemModifier the item's own ToString
        /// is used. A null or empty sequence returns an empty string.
        /// </summary>
        private static string GetParameter<T>(string parameterName, IEnumerable<T> disjunctionConditions,
                                              Func<T, string> itemModifier = null)
        {
            if (disjunctionConditions != null)
            {
                StringBuilder holder = new StringBuilder();

                foreach (T item in disjunctionConditions)
                {
                    holder.Append(',');

                    if (itemModifier != null)
                        holder.Append(itemModifier(item));
                    else
                        holder.Append(item);
                }

                if (holder.Length > 0)
                {
                    holder.Remove(0, 1);

                    return string.Format("&{0}={1}", parameterName, holder);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps each category to the fixed id string the service expects; any category not listed
        /// maps to an empty string.
        /// </summary>
        private static string GetIDForCategory(ECEconomicEventCategory category)
        {
            switch (category)
            {
                case ECEconomicEventCategory.EconomicActivity:
                    return "c94405b5-5f85-4397-ab11-002a481c4b92";
                case ECEconomicEventCategory.Housing:
                    return "33303f5e-1e3c-4016-ab2d-ac87e98f57ca";
                case ECEconomicEventCategory.Prices:
                    return "e229c890-80fc-40f3-b6f4-b658f3a02635";
                case ECEconomicEventCategory.Surveys:
                    return "91da97bd-d94a-4ce8-a02b-b96ee2944e4c";
                case ECEconomicEventCategory.ExternalSector:
                    return "24127f3b-edce-4dc4-afdf-0b3bd8a964be";
                case ECEconomicEventCategory.Earnings:
                    return "fa6570f6-e494-4563-a363-00d0f2abec37";
                case ECEconomicEventCategory.Employment:
                    return "e9e957ec-2927-4a77-ae0c-f5e4b5807c16";
                case ECEconomicEventCategory.MoneyMarkets:
                    return "7dfaef86-c3fe-4e76-9421-8958cc2f9a0d";
                case ECEconomicEventCategory.ManufacturingSector:
                    return "9c4a731a-d993-4d55-89f3-dc707cc1d596";
                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
