using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.EconomicCalendar.FxStreetAPIClient;
using LORRIRIA.EconomicCalendar.Presentation.View;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA
{
    /// <summary>
    /// The one economic calendar of the program. It keeps the events of the service's current
    /// range in the chosen time zone, loads them again once a minute to learn released figures,
    /// and opens the trade dialog for an event.
    /// </summary>
    public class EconomicCalendarManager
    {
        private static readonly Lazy<EconomicCalendarManager> _instance =
            new Lazy<EconomicCalendarManager>(() => new EconomicCalendarManager());

        private readonly List<ECEconomicEvent> _events = new List<ECEconomicEvent>();
        private readonly Timer _timer;

        private EconomicCalendarManager()
        {
            EconomicCalendar = new FXStreetEconomicCalendarClient();
            _timer = new Timer(state => LoadEvents());
        }

        public static EconomicCalendarManager Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// Raised once, when the events are first loaded.
        /// </summary>
        public event Action<string> ActualEventsAreReady;

        /// <summary>
        /// Raised with the newly loaded event when the actual value of a kept event has come.
        /// </summary>
        public event Action<ECEconomicEvent> EventActualValueKnown;

        public event Action<string> AddToJournal;

        public IEconomicCalendarClient EconomicCalendar { get; private set; }

        public bool IsCalendarReady { get; private set; }

        public void GetCalendar(ECParameters parameters, Action<ECEconomicCalendar> callback)
        {
            EconomicCalendar.GetCalendar(parameters, callback);
        }

        public void GetSimpleHistory(string eventId, Action<ECEconomicEventSimpleHistory> callback)
        {
            EconomicCalendar.GetEventSimpleHistory(eventId, callback);
        }

        public List<ECEconomicEvent> GetEvents()
        {
            lock (_events)
            {
                return _events.ToList();
            }
        }

        /// <summary>
        /// The kept events whose currency is part of the symbol, e.g. the EUR and USD events for
        /// "EUR/USD".
        /// </summary>
        public List<ECEconomicEvent> GetEvents(string symbol)
        {
            return GetEvents().Where(e => !string.IsNullOrEmpty(e.Country.Currency) && symbol.Contains(e.Country.Currency)).ToList();
        }

        /// <summary>
        /// Later requests are parsed in the time zone, and the kept events are shifted to it.
        /// </summary>
        public void SetTimeZone(TimeZoneInfo timeZone)
        {
            EconomicCalendar.SetTimeZone(timeZone);
            lock (_events)
            {
                _events.ForEach(e => e.AdjustTimeZone(timeZone));
            }
        }

        /// <summary>
        /// Loads the events in the time zone now and then once a minute.
        /// </summary>
        public void RequestActualEvents(TimeZoneInfo timeZone)
        {
            SetTimeZone(timeZone);
            LoadEvents();
            _timer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Opens the trade dialog for a new trade on a kept event; an unknown event opens nothing.
        /// </summary>
        public void CreateOrder(string eventIdUnique, string symbol, List<AccountParams> accounts, List<string> emails,
                                Action<ECEconomicEventTrade> callback)
        {
            var ecEvent = GetEvents().FirstOrDefault(e => e.EventIDUnique == eventIdUnique);
            if (ecEvent != null)
                EditOrder(new ECEconomicEventTrade(ecEvent, symbol), accounts, emails, callback);
        }

        /// <summary>
        /// Opens the trade dialog on the trade. On OK the callback gets the trade with the
        /// dialog's values and its orders made anew.
        /// </summary>
        public void EditOrder(ECEconomicEventTrade trade, List<AccountParams> accounts, List<string> emails,
                              Action<ECEconomicEventTrade> callback)
        {
            var tradeVM = new EconomicEventTradeVM(trade, accounts, emails);
            if (new wndEconomicEventTrade(tradeVM).ShowDialog() == true)
                callback(tradeVM.EventTrade);
        }

        public void ViewHistoricalDetails(HistoricalEventTradeOrder order)
        {
            new wndEconomicEventTrade(new EconomicEventTradeVM(order)).ShowDialog();
        }

        private void LoadEvents()
        {
            GetCalendar(new ECParameters { Period = ECPeriod.Current }, OnEventsLoaded);
        }

        /// <summary>
        /// Keeps the loaded events in place of the old ones; an event that had no actual value
        /// and has one now is reported.
        /// </summary>
        private void OnEventsLoaded(ECEconomicCalendar calendar)
        {
            List<ECEconomicEvent> released;
            lock (_events)
            {
                released = calendar.EconomicEvents.Where(e => e.Actual != null &&
                    _events.Any(old => old.EventIDUnique == e.EventIDUnique && old.Actual == null)).ToList();
                _events.Clear();
                _events.AddRange(calendar.EconomicEvents);
            }

            if (!IsCalendarReady)
            {
                IsCalendarReady = true;
                ActualEventsAreReady?.Invoke(string.Format("{0} events loaded", calendar.EconomicEvents.Count));
            }

            foreach (var ecEvent in released)
            {
                AddToJournal?.Invoke(string.Format("{0} {1}: actual {2}", ecEvent.Country.ShortName, ecEvent.Name, ecEvent.ActualDisplay));
                EventActualValueKnown?.Invoke(ecEvent);
            }
        }
    }
}
