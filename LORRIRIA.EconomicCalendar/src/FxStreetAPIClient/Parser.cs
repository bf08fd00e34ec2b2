/*
 * Turns JSON from the calendar API into the calendar model types. The single-argument Parse yields
 * a CalendarSubscriberDto. ParseHistory builds an ECEconomicEventSimpleHistory. The main Parse
 * deserializes events and can keep only one event id. It converts each event through ConvertEvent,
 * shifts it to the given time zone and filters it by period. ConvertEvent maps the fields, parses
 * the UTC date, looks up the category in the id table built by the static constructor, and calls
 * GetLinkFromDescription to pull anchors out of the HTML description.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using fxstreetClient.Model;
using LORRIRIA.EconomicCalendar.FxStreetAPIClient.Model;
using Newtonsoft.Json;
using System.Globalization;
using System.Text.RegularExpressions;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.FxStreetAPIClient
{
    public static class Parser
    {
        /// <summary>
        /// Keys are type id strings compared exactly. The table is filled once in the static
        /// constructor and only read afterwards.
        /// </summary>
        static readonly Dictionary<string, ECEconomicEventCategory> _categories;

        static Parser()
        {
            _categories = new Dictionary<string, ECEconomicEventCategory>();
            _categories.Add("c94405b5-5f85-4397-ab11-002a481c4b92", ECEconomicEventCategory.Current);
            _categories.Add("33303f5e-1e3c-4016-ab2d-ac87e98f57ca", ECEconomicEventCategory.Monetary);
            _categories.Add("e229c890-80fc-40f3-b6f4-b658f3a02635", ECEconomicEventCategory.Inflation);
            _categories.Add("91da97bd-d94a-4ce8-a02b-b96ee2944e4c", ECEconomicEventCategory.InflationRatios);
            _categories.Add("24127f3b-edce-4dc4-afdf-0b3bd8a964be", ECEconomicEventCategory.Gdp);
            _categories.Add("fa6570f6-e494-4563-a363-00d0f2abec37", ECEconomicEventCategory.Growth);
            _categories.Add("e9e957ec-2927-4a77-ae0c-f5e4b5807c16", ECEconomicEventCategory.Trade);
            _categories.Add("7dfaef86-c3fe-4e76-9421-8958cc2f9a0d", ECEconomicEventCategory.Housing);
            _categories.Add("9c4a731a-d993-4d55-89f3-dc707cc1d596", ECEconomicEventCategory.Labor);
        }

        /// <summary>
        /// Any deserialization exception is swallowed. A null result, as from the input "null", is
        /// replaced by a new empty DTO, so callers always get an object.
        /// </summary>
        public static CalendarSubscriberDto Parse(string jsonString)
        {
            CalendarSubscriberDto sub = null;
            try
            {
                sub = JsonConvert.DeserializeObject<CalendarSubscriberDto>(jsonString);
            }
            catch (Exception)
            {
            }

            if (sub == null)
                sub = new CalendarSubscriberDto();
            return sub;
        }

        public static ECEconomicEventSimpleHistory ParseHistory(string jsonString, TimeZoneInfo timeZoneInfo, out string errorMessage)
        {
            var historty = new ECEconomicEventSimpleHistory();
            var his = new List<ECEconomicEventSimple>();
            errorMessage = string.Empty;
            // This call is not wrapped in a try block, so deserialization exceptions reach the
            // caller. errorMessage is only ever set to empty.
            var evs = JsonConvert.DeserializeObject<List<EconomicEventSimple>>(jsonString);
            if (evs != null)
            {
                string unit = String.Empty;
                // The unit comes from the first element only. PotencySymbol "M" and Symbol "$"
                // give "M,$", and an empty PotencySymbol gives "$".
                var firstEv = evs.FirstOrDefault();
                if (firstEv != null)
                {
                    if (!String.IsNullOrEmpty(firstEv.PotencySymbol))
                    {
                        unit = String.Format("{0},", firstEv.PotencySymbol);
                    }
                    unit += firstEv.Symbol;
                }
                historty.Unit = unit;

                foreach (var item in evs)
                {
                    var simple = new ECEconomicEventSimple() { Actual = item.Actual, Consensus = item.Consensus, eventId = item.EventId };
                    var date = DateTime.UtcNow;
                    // AssumeUniversal reads a string without an offset as UTC. AdjustToUniversal
                    // converts a string with an offset to UTC, so the result has Kind Utc.
                    DateTime.TryParse(item.DateUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
                    simple.DateTimeUTC = date;
                    simple.AdjustTimeZone(timeZoneInfo);
                    his.Add(simple);
                }
            }

            historty.History = his;
            return historty;
        }

        public static ECEconomicCalendar Parse(string jsonString, TimeZoneInfo timeZoneInfo, ECPeriod period, out string errorMessage, string eventID = null)
        {
            errorMessage = String.Empty;
            var events = JsonConvert.DeserializeObject<List<EconomicalEvent>>(jsonString);

            var ecCal = new ECEconomicCalendar();
            // All period bounds are computed in the target zone, once per call.
            var now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, timeZoneInfo);
            var tomorrow = now.AddDays(1);
            var dayOfWeek = now.DayOfWeek;
            // DayOfWeek counts Sunday as 0. For a Wednesday this subtracts 3 days and lands on the
            // preceding Sunday, and on a Sunday it is that same day.
            var mondayDate = now.Date.AddDays(-(int)dayOfWeek);
            // The start plus 7 days minus one second is the last second of the seventh day, so
            // Date comparisons below admit that whole day.
            var lastDayOfThisWeek = mondayDate.AddDays(7).AddSeconds(-1);
            var firstDayOfNextWeek = mondayDate.AddDays(7);
            // The last second of next week's 7-day span; comparing Date against it still admits
            // the whole final day.
            var lastDayOfNextWeek = firstDayOfNextWeek.AddDays(7).AddSeconds(-1);

            foreach (var ev in events)
            {
                // A null eventID keeps every event. Otherwise only events whose IdEcoCalendar
                // matches exactly and case-sensitively are kept.
                if ((eventID == null) || (eventID != null && String.Equals(ev.IdEcoCalendar, eventID)))
                {
                    var ecEvent = ConvertEvent(ev);
                    // The shift comes before filtering so that the day checks use local time in
                    // the target zone.
                    ecEvent.AdjustTimeZone(timeZoneInfo);

                    // A period value other than the four tested below adds the event unfiltered.
                    if (period == ECPeriod.Today)
                    {
                        // Only the day of the month is compared, not the month or year.
                        if (now.Day != ecEvent.Time.Day)
                            continue;
                    }
                    else if (period == ECPeriod.Tomorrow)
                    {
                        // tomorrow is now plus 24 hours, so its Day is the next calendar day in
                        // the target zone.
                        if (tomorrow.Day != ecEvent.Time.Day)
                            continue;
                    }
                    else if (period == ECPeriod.ThisWeek)
                    {
                        // Both bounds are inclusive. Events dated from the start day through its
                        // seventh day pass.
                        if (ecEvent.Time.Date < mondayDate)
                            continue;
                        if (ecEvent.Time.Date > lastDayOfThisWeek)
                            continue;
                    }
                    else if (period == ECPeriod.NextWeek)
                    {
                        if (ecEvent.Time.Date < firstDayOfNextWeek)
                            continue;
                        if (ecEvent.Time.Date > lastDayOfNextWeek)
                            continue;
                    }

                    ecCal.EconomicEvents.Add(ecEvent);
                }
            }

            return ecCal;
        }

        private static ECEconomicEvent ConvertEvent(EconomicalEvent ecEvent)
        {
            int ind = ecEvent.Name.IndexOf("Retail sales ex");
            // Maps fields one to one. Volatility is a plain numeric cast to
            // ECEconomicEventVolatility.
            var evt = new ECEconomicEvent()
            {
                Actual = ecEvent.Actual,
                EventID = ecEvent.IdEcoCalendar,
                EventIDUnique = ecEvent.IdEcoCalendarDate,
                Unit = ecEvent.Unit,
                Pot = ecEvent.PotActual,
                ActualDisplay = ecEvent.DisplayActual,
                Consensus = ecEvent.Consensus,
                ConsensusDisplay = ecEvent.DisplayConsensus,
                Previous = ecEvent.Previous,
                PreviousDisplay = ecEvent.DisplayPrevious,
                Revision = ecEvent.Revised,
                RevisionDisplay = ecEvent.DisplayRevised,
                Volatility = (ECEconomicEventVolatility)ecEvent.Volatility,
                Description = ecEvent.HTMLDescription,
                Name = ecEvent.Name,
                Tentative = ecEvent.Tentative,
                is24Hour = ecEvent.AllDay
            };

            // Better takes precedence if both flags are set. With neither set,
            // ActualValueRelativity keeps its default.
            if (ecEvent.Better)
                evt.ActualValueRelativity = ECEconomicEventRelativity.Better;
            else if (ecEvent.Worst)
                evt.ActualValueRelativity = ECEconomicEventRelativity.Worst;

            var dt = DateTime.UtcNow;
            DateTime.TryParse(ecEvent.DateTime.Date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt);
            evt.TimeUTC = dt;

            ECEconomicEventCategory category;
            // An unknown type id leaves category at the enum's default value.
            _categories.TryGetValue(ecEvent.IdEcoCalendarType, out category);
            evt.Category = category;

            evt.Country = new ECCountry() { Currency = ecEvent.Currency, FullName = ecEvent.Country, ShortName = ecEvent.InternationalCode };

            // Runs after Description has been set from HTMLDescription, and rewrites it.
            GetLinkFromDescription(ref evt);
            evt.updateUnits();
            return evt;
        }

        private static void GetLinkFromDescription(ref ECEconomicEvent ecEvent)
        {
            if (String.IsNullOrEmpty(ecEvent.Description))
                return;

            string test = ecEvent.Description;

            // Matches each anchor lazily from "<a" to the nearest "</a>". The (.|\n) form lets a
            // match span line breaks.
            var aReg = new Regex(@"<a((.|\n)*?)</a>",
                                 RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Greedy from the first '>' to the last '<' inside the anchor. For <a
            // href="x">Read</a> this gives ">Read<", which is trimmed to "Read".
            var subAReg = new Regex(@">.*<", RegexOptions.IgnoreCase);
            var subhrefReg = new Regex(@"href=""(.*?)""", RegexOptions.IgnoreCase);
            var subFirstText = new Regex(@"""(.*?)""", RegexOptions.IgnoreCase);

            var match = aReg.Matches(test);
            if (match.Count > 0)
            {
                bool firstIteration = true;
                // The matches are copied to an array before the loop, and all of them come from
                // the original text even though Description is rewritten inside the loop.
                foreach (string currMatch in match
                                                .Cast<Match>()
                                                .Select(m => m.Value)
                                                .ToArray())
                {
                    string a = subAReg.Match(currMatch).Value;
                    a = a.Trim(new char[] { '>', '<' });
                    // Overwritten on each pass, so the text of the last anchor remains.
                    ecEvent.LinkDescription = a.Trim();

                    // Replaces every occurrence of this exact anchor string with its inner text.
                    ecEvent.Description = ecEvent.Description.Replace(currMatch, a);

                    if (firstIteration)
                    {
                        // Only the first anchor sets Link. href="x" yields "\"x\"", which becomes
                        // x after the quote trim, and an anchor without an href yields an empty
                        // Link.
                        string matchSubStr = subhrefReg.Match(currMatch).Value;
                        ecEvent.Link = subFirstText.Match(matchSubStr).Value;
                        ecEvent.Link = ecEvent.Link.Trim('"');
                    }

                    firstIteration = false;
                }
            }
        }
    }
}
