/*
 * Wraps one economic event for binding, with almost every property reading straight through to the
 * wrapped event and change notifications raised by hand. History arrives separately through
 * SetHistoricalValues, which fills two dictionaries keyed by UTC time and clears the waiting flag
 * that the constructor sets. UpdateEvent swaps the wrapped event, and UpdateByTimer only
 * re-announces two properties. LinkClickCommand opens the event's link through the shell.
 */
namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Globalization;

    using LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command;
    using LORRIRIA.Interfaces.EconomicCalendar;
    using System.Windows.Input;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;

    public class ECEconomicEventVM : ViewModelBase
    {
        /// <summary>
        /// The wrapped event, read at call time by every read-through property below, so replacing
        /// it in UpdateEvent changes their values at once, even for names that are not announced
        /// there.
        /// </summary>
        private ECEconomicEvent _economicEvent;
        /// <summary>
        /// Starts true in the constructor and is cleared only by SetHistoricalValues, including
        /// when that call passes null history.
        /// </summary>
        private bool _waitingForData;
        private bool _hasData;

        #region - - - - - - Constructors - - - - - -
        public bool IsGroupItem { get; set; }

        public ECEconomicEventVM(ECEconomicEvent economicEvent)
        {
            _economicEvent = economicEvent;

            // HasData is decided once, from whether the event has a Previous value; UpdateEvent
            // does not recompute it.
            if (economicEvent.Previous.HasValue)
            {
                // this item had data
                this.HasData = true;
            }

            this.LinkClickCommand = new LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command.DelegateCommand(gotoUrl);

            // Empty dictionaries, so bindings see no history rather than null until
            // SetHistoricalValues replaces them.
            this.HistoricalActualValues = new Dictionary<DateTime, double?>();
            this.HistoricalConsensusValues = new Dictionary<DateTime, double?>();
            this.WaitingForData = true;
        }

        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                if (_waitingForData != value)
                {
                    _waitingForData = value;
                    OnPropertyChanged("WaitingForData");
                }
            }
        }

        public bool HasData
        {
            get
            {
                return _hasData;
            }
            set
            {
                if (_hasData != value)
                {
                    _hasData = value;
                    OnPropertyChanged("HasData");
                }
            }
        }

        /// <summary>
        /// Opens Link only when it parses as an absolute http or https URI; a null, relative or
        /// other-scheme link does nothing. Any exception from starting the process is caught and
        /// dropped, so a click never throws out of the command.
        /// </summary>
        private void gotoUrl(Object o)
        {
            try
            {
                Uri uri;
                if (Uri.TryCreate(this.Link, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.AbsoluteUri);
                }
            }
            catch (Exception)
            { }
        }

        #endregion
        #region - - - - - - Updating - - - - - -

        public void SetHistoricalValues(ECEconomicEventSimpleHistory history)
        {
            // Cleared first so the view leaves its waiting state even when no history came back;
            // with null history the earlier Unit and dictionaries stay as they were.
            WaitingForData = false;
            if (history == null)
            { return; }

            // Fresh instances rather than cleared ones, so the notifications at the end hand
            // bindings a new reference.
            HistoricalActualValues = new Dictionary<DateTime, double?>();
            HistoricalConsensusValues = new Dictionary<DateTime, double?>();

            this.Unit = history.Unit;

            double? value;
            // Add History Actual Values
            foreach(var historyEvent in history.History)
            {
                if(historyEvent.Actual.HasValue)
                {
                    // When two history entries share a DateTimeUTC, the first one wins: entries at
                    // 12:00 with Actual 1.5 then 2.0 leave 1.5 stored. The value TryGetValue
                    // writes out is discarded; only its result matters.
                    if(!HistoricalActualValues.TryGetValue(historyEvent.DateTimeUTC, out value))
                    {
                        HistoricalActualValues.Add(historyEvent.DateTimeUTC, historyEvent.Actual);
                    }
                }

				// Actual and consensus are filtered independently, so an entry with no Actual but
				// a Consensus of 3.0 appears only in the consensus dictionary.
				if (historyEvent.Consensus.HasValue)
                {
                    // Only add relevant history events
					if (!HistoricalConsensusValues.TryGetValue(historyEvent.DateTimeUTC, out value))
					{
						HistoricalConsensusValues.Add(historyEvent.DateTimeUTC, historyEvent.Consensus);
					}
				}
            }

            // These three properties have plain setters that raise nothing, so the changes are
            // announced here after all of them are set.
            OnPropertyChanged("Unit");
            OnPropertyChanged("HistoricalActualValues");
            OnPropertyChanged("HistoricalConsensusValues");
        }

        /// <summary>
        /// Unit of the Event Historical Values. (e.g. $, %, ...)
        /// </summary>
        public string Unit { get; set; }

        public Dictionary<DateTime, double?> HistoricalActualValues { get; set; }

        public Dictionary<DateTime, double?> HistoricalConsensusValues { get; set; }

        #endregion
        #region - - - - - - Acessors - - - - - -
        /// <summary>
        /// Online-Calendar Timezone
        /// </summary>
        public TimeZoneInfo AppTimeZone
        {
            get { return _economicEvent.AppTimeZone; }
        }

        /// <summary>
        ///  EventID for Event
        /// </summary>
        public string EventID
        {
            get { return _economicEvent.EventID; }
        }

        /// <summary>
        ///  Unique EventID of the Event
        /// </summary>
        public string EventIDUnique
        {
            get { return _economicEvent.EventIDUnique; }
        }

        /// <summary>
        /// Time as given by the source - no conversion - this is simply the source's time
        /// </summary>
        public DateTime Time
        {
            get { return _economicEvent.Time; }
        }

        /// <summary>
        /// TimeUTC converted from the AppTimeZone
        /// </summary>
        public DateTime TimeUTC
        {
            get { return _economicEvent.TimeUTC; }
        }

        /// <summary>
        /// Returns the date of the event without any time
        /// </summary>
        public DateTime Day
        {
            get { return _economicEvent.Day; }
        }

        public ECCountry Country
        {
            get { return _economicEvent.Country; }
        }

        public ECEconomicEventCategory Category
        {
            get { return _economicEvent.Category; }
        }

        public ECEconomicEventVolatility Volatility
        {
            get { return (_economicEvent.Volatility); }
        }
        public ECEconomicEventRelativity ActualValueRelativity
        {
            get { return (_economicEvent.ActualValueRelativity); }
        }
        public Nullable<double> Actual
        {
            get { return (_economicEvent.Actual); }
        }
        public string ActualDisplay
        {
            get { return (_economicEvent.ActualDisplay); }
        }

        public Nullable<double> Consensus
        {
            get { return (_economicEvent.Consensus); }
        }
        public string ConsensusDisplay
        {
            get { return (_economicEvent.ConsensusDisplay); }
        }
        public Nullable<double> Previous
        {
            get { return (_economicEvent.Previous); }
        }
        public string PreviousDisplay
        {
            get { return (_economicEvent.PreviousDisplay); }
        }
        public Nullable<double> Revision
        {
            get { return (_economicEvent.Revision); }
        }
        public string RevisionDisplay
        {
            get { return (_economicEvent.RevisionDisplay); }
        }
        public string Name
        {
            get { return (_economicEvent.Name); }
        }
        public string Description
        {
            get { return (_economicEvent.Description); }
        }
        public string LinkDescription
        {
            get { return (_economicEvent.LinkDescription); }
        }
        public string Link
        {
            get { return (_economicEvent.Link); }
        }

        public bool Tentative
        {
            get { return (_economicEvent.Tentative); }
        }

        public bool is24Hour
        {
            get { return (_economicEvent.is24Hour); }
        }

        #endregion

        /// <summary>
        /// Swaps the wrapped event and announces only these five names; bindings on other
        /// read-through properties such as Previous or Name get the new event's values the next
        /// time they read, not through a notification from here.
        /// </summary>
        public void UpdateEvent(ECEconomicEvent ecEvent)
        {
            _economicEvent = ecEvent;
            OnPropertyChanged("TimeUTC");
            OnPropertyChanged("ActualDisplay");
            OnPropertyChanged("ConsensusDisplay");
            OnPropertyChanged("RevisionDisplay");
            OnPropertyChanged("Actual");
        }

        /// <summary>
        /// Changes no state; re-raising the two notifications makes bound views read TimeUTC and
        /// Actual again on each call.
        /// </summary>
        public void UpdateByTimer()
        {
            OnPropertyChanged("TimeUTC");
            OnPropertyChanged("Actual");
        }

        private ICommand _linkClickCommand;
        public ICommand LinkClickCommand
        {
            get { return _linkClickCommand; }
            set
            {
                // An equal command is ignored, so re-setting the same command raises no
                // notification.
                if (object.Equals(value, _linkClickCommand))
                {
                    return;
                }
                _linkClickCommand = value;
                OnPropertyChanged("LinkClickCommand");
            }
        }
    }
}
