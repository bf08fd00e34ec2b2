/*
 * Drives the history view for one economic event: the user picks an interval and an amount,
 * UpdateCommand sends that selection to the shared calendar client, and the answer is applied on
 * the dispatcher. Both constructors share one ECEventHistoryDetails object with the caller and
 * write into it. When data arrives, they replace its EventHistory and copy the chosen Amount and
 * Interval into its Selection. HistoricalValues is rebuilt from that history as time/actual pairs,
 * and Lowest and Highest show the display text of the extreme events it exposes. MaxAmount depends
 * on the interval and caps Amount whenever it is recomputed.
 */
using LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command;
using LORRIRIA.Interfaces.EconomicCalendar;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    public class EconomicEventHistoryVM : ViewModelBase, INotifyPropertyChanged
    {
        #region - - - - - - Members - - - - - -
        private ECEventTradeSettings _eventTradeSettings;
        private ECEventHistoryDetails _eventHistoryDetails;
        private ECEconomicEvent _economicEvent;
        private int _amount;
        private int _maxAmount;
        private ECHistoryInterval _selectedInterval;
        private string _lowest;
        private string _highest;
        private bool _isLoadingData;
        /// <summary>
        /// Taken from the manager singleton when the instance is created, so every request from
        /// this view model goes to that one client.
        /// </summary>
        private IEconomicCalendarClient _calendarClient = EconomicCalendarManager.Instance.EconomicCalendar;
        private ICommand _OKCommand;
        private ICommand _updateCommand;
        #endregion
        #region - - - - - - Constructors - - - - - -

        public EconomicEventHistoryVM(ECEventHistoryDetails eventHistoryDetails, ECEconomicEvent economicEvent)
        {
            _economicEvent = economicEvent;
            _eventHistoryDetails = eventHistoryDetails;
            InitValues();

            this.UpdateCommand = new DelegateCommand(requestData);
        }
        /// <summary>
        /// The trade settings' HistoryDetails becomes the shared details object; it must be
        /// non-null because InitValues reads its Selection and EventHistory straight away.
        /// </summary>
        public EconomicEventHistoryVM(ECEventTradeSettings eventTradeSettings, ECEconomicEvent economicEvent)
        {
            _eventTradeSettings = eventTradeSettings;
            _economicEvent = economicEvent;
            _eventHistoryDetails = eventTradeSettings.HistoryDetails;
            InitValues();

            this.UpdateCommand = new DelegateCommand(requestData);
        }

        public ECEventHistoryDetails EventHistoryDetails
        {
            get { return _eventHistoryDetails; }
        }

        /// <summary>
        /// Requests event history from the service
        /// </summary>
        /// <param name="o"></param>
        private void requestData(object o)
        {
            // The request uses the current Amount and SelectedInterval, but the details' Selection
            // keeps its old values until the callback copies these in. A request that never calls
            // back leaves the stored selection unchanged.
            ECHistorySelection selection = new ECHistorySelection()
            {
                Amount = Amount,
                EventID = _economicEvent.EventID,
                Category = _economicEvent.Category,
                Country = _economicEvent.Country,
                Interval = SelectedInterval
            };

            _calendarClient.GetEventHistory(selection, callbackMethod);
            // Set after the call is issued. The callback clears it through Dispatcher.BeginInvoke,
            // which queues the work, so when this runs on the dispatcher thread the flag is set
            // before it is cleared.
            IsLoadingData = true;
        }

        /// <summary>
        /// Event was loaded from the Service
        /// </summary>
        /// <param name="calendar"></param>
        private void callbackMethod(ECEconomicCalendar calendar)
        {
            // All updates to bound state are queued onto the dispatcher rather than run on
            // whatever thread invoked the callback.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _eventHistoryDetails.EventHistory = calendar.EconomicEvents;
                    UpdateHistoricalValues();

                    // Lowest and Highest are read after EventHistory is replaced; when either is
                    // null, the previous text is kept rather than cleared.
                    if (_eventHistoryDetails.EventWithLowestValue != null)
                    {
                        this.Lowest = _eventHistoryDetails.EventWithLowestValue.ActualDisplay;
                    }
                    if (_eventHistoryDetails.EventWithHighestValue != null)
                    {
                        this.Highest = _eventHistoryDetails.EventWithHighestValue.ActualDisplay;
                    }
                    // update selection values
                    _eventHistoryDetails.Selection.Amount = this.Amount;
                    _eventHistoryDetails.Selection.Interval = this.SelectedInterval;

                    IsLoadingData = false;
                }));
        }

        #endregion
        #region - - - - - - Methods- - - - - -

        /// <summary>
        /// Inits all needed values
        /// </summary>
        private void InitValues()
        {
            HistoricalValues = new ObservableCollection<KeyValuePair<DateTime, double?>>();
            UpdateHistoricalValues();

            // Amount is taken before the interval so the cap below applies to the stored amount: a
            // stored Amount of 100 with a Month interval ends as MaxAmount 50 and Amount 50.
            this.Amount = _eventHistoryDetails.Selection.Amount;
            // If the stored interval matches the field's default, the setter does nothing, so
            // UpdateMaxAmount is called here as well to set MaxAmount and cap Amount.
            this.SelectedInterval = _eventHistoryDetails.Selection.Interval;
            UpdateMaxAmount();

            ECEconomicEvent min = _eventHistoryDetails.EventWithLowestValue;
            if(min != null)
            {
                this.Lowest = min.ActualDisplay;
            }

            ECEconomicEvent max = _eventHistoryDetails.EventWithHighestValue;
            if (max != null)
            {
                this.Highest = max.ActualDisplay;
            }

            // No request is started during setup, so the view shows only the history already held
            // in the details until UpdateCommand runs.
            IsLoadingData = false;
        }

        /// <summary>
        /// Updates the history collection
        /// </summary>
        private void UpdateHistoricalValues()
        {
            // A new collection is built each time and announced once, since the auto-property
            // raises no notification of its own. Entries keep EventHistory's order, duplicate
            // times are kept, and a null Actual is added as a null value.
            HistoricalValues = new ObservableCollection<KeyValuePair<DateTime, double?>>();

            foreach(var v in _eventHistoryDetails.EventHistory)
            {
                HistoricalValues.Add(new KeyValuePair<DateTime, double?>( v.TimeUTC, v.Actual));
            }
            OnPropertyChanged("HistoricalValues");
        }

        /// <summary>
        /// Updates the max amount value
        /// </summary>
        private void UpdateMaxAmount()
        {
            // Limits per interval: Day 350, Month 50, Year 12, and 12 for any other value.
            // Switching to Year with Amount 30 lowers Amount to 12. Switching back to Day raises
            // MaxAmount to 350 but leaves Amount at 12, since the cap only ever lowers it.
            switch (this.SelectedInterval)
            {
                case ECHistoryInterval.Day:
                    this.MaxAmount = 350;
                    break;
                case ECHistoryInterval.Month:
                    this.MaxAmount = 50;
                    break;
                case ECHistoryInterval.Year:
                    this.MaxAmount = 12;
                    break;
                default:
                    this.MaxAmount = 12;
                    break;
            }

            if(this.Amount > this.MaxAmount)
            {
                this.Amount = this.MaxAmount;
            }
        }

        private void GetValues()
        { }
        #endregion

        #region - - - - - - Properties - - - - - -
        public ObservableCollection<KeyValuePair<DateTime, double?>> HistoricalValues { get; set; }

        public int Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                if (_amount != value)
                {
                    _amount = value;
                    OnPropertyChanged("Amount");
                }
            }
        }
        public int MaxAmount
        {
            get
            {
                return _maxAmount;
            }
            // This setter raises MaxAmount on every assignment, even an unchanged one, so each
            // UpdateMaxAmount call re-announces it.
            set
            {
                if (_maxAmount != value)
                {
                    _maxAmount = value;
                }
                OnPropertyChanged("MaxAmount");
            }
        }

        public ECHistoryInterval SelectedInterval
        {
            get
            {
                return _selectedInterval;
            }
            set
            {
                // UpdateMaxAmount runs before SelectedInterval is announced, so MaxAmount and any
                // capped Amount are already updated when listeners see the new interval.
                if (_selectedInterval != value)
                {
                    _selectedInterval = value;
                    UpdateMaxAmount();
                    OnPropertyChanged("SelectedInterval");
                }
            }
        }

        public string Lowest
        {
            get
            {
                return _lowest;
            }
            set
            {
                if (_lowest != value)
                {
                    _lowest = value;
                    OnPropertyChanged("Lowest");
                }
            }
        }
        public string Highest
        {
            get
            {
                return _highest;
            }
            set
            {
                if (_highest != value)
                {
                    _highest = value;
                    OnPropertyChanged("Highest");
                }
            }
        }

        /// <summary>
        /// True, when viewmodel is waiting for an answer from the service
        /// </summary>
        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            set
            {
                if(_isLoadingData != value)
                {
                    _isLoadingData = value;
                    OnPropertyChanged("IsLoadingData");
                }
            }
        }
        #endregion

        public ICommand OKCommand
        {
            get { return _OKCommand;}
            set
            {
                // Both command setters ignore an equal value, so re-assigning the same command
                // raises no notification.
                if (object.Equals(value, _OKCommand))
                {
                    return;
                }
                _OKCommand = value;
                OnPropertyChanged("OKCommand");
            }
        }

        public ICommand UpdateCommand
        {
            get { return _updateCommand; }
            set
            {
                if (object.Equals(value, _updateCommand))
                {
                    return;
                }
                _updateCommand = value;
                OnPropertyChanged("UpdateCommand");
            }
        }
    }
}
