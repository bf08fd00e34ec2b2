/*
 * Presents economic-calendar events to a WPF view as a flat list grouped by day, which can be
 * filtered, reloaded by period and updated in place. A requested period goes to the calendar
 * manager. Its callback is moved onto the dispatcher, stores the calendar and rebuilds the rows
 * through the active filter. Filter edits go into a separate cloned working filter until the
 * filter command commits them or the cancel command discards them. A five-second timer watches for
 * a new UTC minute and lets each row refresh itself, and selecting a row fetches that event's
 * history asynchronously.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    ///     The vm for Economic Calendar
    /// </summary>
    public class ECEconomicCalendarVM : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// UTC minute seen at the last timer refresh; each tick compares against it, so rows
        /// refresh once per minute change rather than every five seconds.
        /// </summary>
        private int _timerMinute;
        private readonly DispatcherTimer _timer;
        private CalendarFilter _calendarFilter;
        private ECEconomicCalendar _calendar;
        private ECEconomicEventVM _selectedEconomicEvent;
        private DataGridRowDetailsVisibilityMode _rowDetailsVisible;
        public PeriodView _selectedPeriodView;

        /// <summary>
        /// Working copy edited by the filter UI; it only becomes active when Filter clones it into
        /// _calendarFilter.
        /// </summary>
        private CalendarFilter _tmpCalendarFilter;
        private EconomicCalendarManager _calendarManager;
        private bool _filterMode;
        private bool _isLoadingData;
        private ICommand _OKCommand;
        private ICommand _filterCommand;
        private ICommand _cancelFilterCommand;

        public ObservableCollection<ECEconomicEventVM> EventsCollectionObservable { get; set; }
        public ObservableCollection<ECCountry> CountriesCollection { get; set; }
        public ObservableCollection<string> CategoriesCollection { get; set; }
        public ListCollectionView EventsCollection { get; set; }

        #endregion Fields

        #region Constructor

        /// <summary>
        ///     Cnstructor
        /// </summary>
        public ECEconomicCalendarVM(ECEconomicCalendar calendar)
        {
            CountriesCollection = new ObservableCollection<ECCountry>();

            // One country entry per enum value; the short name is the enum name and the full name
            // is its Description text when it has one.
            foreach (var country in (ECCountryCode[])Enum.GetValues(typeof (ECCountryCode)))
            {
                CountriesCollection.Add(new ECCountry
                                            {
                                                ShortName = country.ToString(),
                                                FullName = GetEnumDescription(country)
                                            });
            }

            // The starting filter is built from the full country list, and the working copy is
            // cloned from it so edits made before the first commit leave the active filter
            // untouched.
            _calendarFilter = new CalendarFilter(CountriesCollection.ToList());

            TmpCalendarFilter = _calendarFilter.Clone();

            SetEconomicCalendar(calendar);

            CategoriesCollection = new ObservableCollection<string>();
            foreach (var category in (ECEconomicEventCategory[])Enum.GetValues(typeof(ECEconomicEventCategory)))
            {
                CategoriesCollection.Add(GetEnumDescription(category));
            }

            OKCommand = new DelegateCommand(requestData);
            FilterCommand = new DelegateCommand(Filter);
            CancelFilterCommand = new DelegateCommand(CancelFilter);
            SelectedPeriodView = PeriodView.Current;

            _calendarManager = EconomicCalendarManager.Instance;

            _timerMinute = DateTime.UtcNow.Minute;
            _timer = new DispatcherTimer(DispatcherPriority.ContextIdle,
                                         this.Dispatcher)
                         {
                             Interval = TimeSpan.FromSeconds(5)
                         };
            _timer.Tick += HandleAnimationTick;
            _timer.Start();
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Runs on the dispatcher at ContextIdle priority every five seconds. Example: with a
        /// stored minute of 14, a tick at 10:14:58 UTC does nothing, while the next tick at
        /// 10:15:03 sees minute 15, stores it and calls UpdateByTimer on every row, headers
        /// included.
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            if (EventsCollectionObservable == null) return;
            if (_timerMinute != DateTime.UtcNow.Minute)
            {
                _timerMinute = DateTime.UtcNow.Minute;

                lock (EventsCollectionObservable)
                {
                    foreach (var economicEvent in EventsCollectionObservable)
                    {
                        economicEvent.UpdateByTimer();
                    }
                }
            }
        }

        /// <summary>
        /// A null calendar is ignored, so the previous calendar and its rows stay on screen.
        /// </summary>
        private void SetEconomicCalendar(ECEconomicCalendar calendar)
        {
            if (calendar == null)
            {
                return;
            }

            _calendar = calendar;
            
            DoFilter();
        }

        private void DoFilter()
        {
            if (_calendar == null)
                return;

            var events = _calendarFilter.DoFilter(_calendar.EconomicEvents);

            EventsCollectionObservable = new ObservableCollection<ECEconomicEventVM>();
            
            // For each day, in the order days first appear in the filtered events, a header row
            // copied from that day's first event comes first, then one row per event. Example: two
            // events on one day and three on the next give 1 + 2 + 1 + 3 = 7 rows.
            foreach (var dayGroup in events.GroupBy(d => d.Day))
            {
                var firstOfGroup = dayGroup.FirstOrDefault();
                if (firstOfGroup != null)
                {
                    this.EventsCollectionObservable.Add(
                        new ECEconomicEventVM(firstOfGroup) { IsGroupItem = true});
                }

                foreach (var ecEvent in dayGroup)
                {
                    this.EventsCollectionObservable.Add(
                        new ECEconomicEventVM(ecEvent));
                }
            }

            // The property's auto setter raises no notification, so without this call the view
            // would keep showing the previous collection.
            OnPropertyChanged("EventsCollectionObservable");
        }

        /// <summary>
        /// Matches on EventIDUnique. The header row copies its first event and shares its ID; the
        /// event's own row is the one updated.
        /// </summary>
        public void UpdateEvent(ECEconomicEvent ecEvent)
        {
            if (EventsCollectionObservable == null) return;
            lock (EventsCollectionObservable)
            {
                // Only the first matching non-header row is changed; an event whose ID is not in
                // the list is ignored.
                var eventToUpdate = EventsCollectionObservable.FirstOrDefault(d => !d.IsGroupItem && d.EventIDUnique == ecEvent.EventIDUnique);
                if (eventToUpdate != null)
                {
                    eventToUpdate.UpdateEvent(ecEvent);
                }
            }

        }

        /// <summary>
        /// Commits the working filter by cloning it, so further edits in the filter UI do not alter
        /// the active filter until the next commit, then rebuilds the rows.
        /// </summary>
        private void Filter(object o)
        {
            this.FilterMode = false;
            _calendarFilter = TmpCalendarFilter.Clone();

            DoFilter();
        }

        /// <summary>
        /// Discards pending edits by replacing the working copy with a clone of the active filter;
        /// the rows are not rebuilt because the active filter did not change.
        /// </summary>
        private void CancelFilter(object o)
        {
            this.FilterMode = false;
            TmpCalendarFilter = _calendarFilter.Clone();
        }

        #endregion Private methods

        #region Public methods

        private void requestData(object o)
        {
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Currently selected <see cref="ECEconomicEventVM"/>
        /// </summary>
        public ECEconomicEventVM SelectedEconomicEvent
        {
            get
            {
                return _selectedEconomicEvent;
            }
            set
            {
                // Every assignment, even of the row already selected, starts a history request;
                // assigning null only clears the selection.
                _selectedEconomicEvent = value;
                if (_selectedEconomicEvent != null)
                {
                    DoRequestHistory(_selectedEconomicEvent);
                }

                RaisePropertyChanged("SelectedEconomicEvent");
            }
        }

        public DataGridRowDetailsVisibilityMode RowDetailsVisible
        {
            get { return _rowDetailsVisible; }
            set
            {
                _rowDetailsVisible = value;
                RaisePropertyChanged("RowDetailsVisible");
            }
        }

        public PeriodView SelectedPeriodView
        {
            get { return _selectedPeriodView; }
            set
            {
                // A new calendar request is issued only when the period actually changes.
                if (_selectedPeriodView != value)
                {
                    _selectedPeriodView = value;
                    RaisePropertyChanged("SelectedPeriodView");
                    DoRequest(value);
                }    
            }
        }

        public CalendarFilter TmpCalendarFilter
        {
            get
            {
                return _tmpCalendarFilter;
            }
            set
            {
                if (_tmpCalendarFilter != value)
                {
                    _tmpCalendarFilter = value;
                    OnPropertyChanged("TmpCalendarFilter");
                }
            }
        }

        /// <summary>
        /// Re-requests the calendar for the period already selected, giving fresh data without
        /// changing the period.
        /// </summary>
        public void Update()
        {
            DoRequest(SelectedPeriodView);
        }

        private void DoRequestHistory(ECEconomicEventVM selectedEconomicEvent)
        {
            if (selectedEconomicEvent == null)
            {
                return;
            }

            // The callback captures this row, so the history lands on the row that was selected
            // when it was asked for, even if the selection has changed in the meantime; it is
            // applied on the dispatcher thread.
            _calendarManager.GetSimpleHistory(selectedEconomicEvent.EventID, (hist) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            selectedEconomicEvent.SetHistoricalValues(hist);
                        }));
                });

        }

        private void DoRequest(PeriodView periodView)
        {
            // An open filter edit is discarded first, so the working copy matches the active
            // filter that the incoming rows will be built with.
            if (this.FilterMode) CancelFilter(null);
            IsLoadingData = true;
            // The period is passed by casting PeriodView to ECPeriod, which relies on both enums
            // sharing the same underlying values.
            _calendarManager.GetCalendar(new ECParameters() { Period = (ECPeriod)periodView },
                                         HistoryCallBack);
        }

        /// <summary>
        /// Runs the result on the dispatcher. The loading flag is cleared even when the calendar is
        /// null, in which case the old rows remain.
        /// </summary>
        private void HistoryCallBack(ECEconomicCalendar calendar)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                       {
                                                           SetEconomicCalendar(calendar);
                                                           IsLoadingData = false;
                                                       }));
        }

        public bool FilterMode
        {
            get { return _filterMode; }
            set
            {
                if (_filterMode != value)
                {
                    _filterMode = value;
                    RaisePropertyChanged("FilterMode");
                }
            }
        }

        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            set
            {
                if (_isLoadingData != value)
                {
                    _isLoadingData = value;
                    RaisePropertyChanged("IsLoadingData");
                }
            }
        }

        public ICommand OKCommand
        {
            get { return _OKCommand; }
            set
            {
                if (Equals(value, _OKCommand)) return;
                _OKCommand = value;
                RaisePropertyChanged("OKCommand");
            }
        }

        public ICommand FilterCommand
        {
            get { return _filterCommand; }
            set
            {
                if (Equals(value, _filterCommand)) return;
                _filterCommand = value;
                RaisePropertyChanged("FilterCommand");
            }
        }

        public ICommand CancelFilterCommand
        {
            get { return _cancelFilterCommand; }
            set
            {
                if (Equals(value, _cancelFilterCommand)) return;
                _cancelFilterCommand = value;
                RaisePropertyChanged("CancelFilterCommand");
            }
        }

        #endregion

        #region Internal Methods

        private void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Looks up the enum field named by the value and returns the text of its first Description
        /// attribute, falling back to the enum name. A member marked Description("Interest rate")
        /// yields that text, and an unmarked member yields its own name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        #endregion

    }
}
