/*
 * Keeps the application's global price and indicator alerts in one observable list, and mirrors
 * each alert onto the charts of its symbol as horizontal lines. Adding, replacing or removing an
 * alert goes through the list's change handler, which wires the alert's fired, status and
 * trigger-price events. Those events lead back to ProcessAlertChange, which rebuilds the alert's
 * AlertTag of line ids and prices and redraws or removes the lines under a lock. Alerts and a
 * short history of fired alerts are saved and loaded through SerializerHelper. Loading also
 * converts alerts from the older per-symbol store into the newer indicator types and then empties
 * that store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using LORRIRIA.Chart.Alerts.IndicatorAlerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Converters;
using LORRIRIA.Helper;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using NLog;
using NLog.Fluent;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Carries an alert before and after an edit.
    /// </summary>
    public class ModifyAlertEventArgs : EventArgs
    {
        public Alert OldAlert { get; set; }
        public Alert NewAlert { get; set; }
    }

    /// <summary>
    /// Holds the chart lines drawn for one alert, keyed by line id, so the same ids can later move
    /// or remove those lines.
    /// </summary>
    public class AlertTag
    {
        #region Properties

        /// <summary>
        /// Keys are fresh GUID strings made by UpdateAlertsOnChart; values are the prices where the
        /// lines are drawn. EditAlert uses insertion order, so the first key of a channel alert is
        /// its lower bound.
        /// </summary>
        public Dictionary<string, double> LineStudyIdToPrice { get; set; }

        #endregion

        #region CTORs

        /// <summary>
        /// Starts with an empty map so callers can add to it without a null check.
        /// </summary>
        public AlertTag()
        {
            LineStudyIdToPrice = new Dictionary<string, double>();
        }

        #endregion
    }

    /// <summary>
    /// Implements IAlertContainer over one ObservableCollection of alerts, exposed read-only
    /// through Alerts, and draws those alerts on charts of the matching symbol.
    /// </summary>
    public class AlertManager : IAlertContainer
    {
        #region Fields
        /// <summary>
        /// One NLog logger shared by all instances; load and save failures are logged here as
        /// warnings or errors rather than thrown.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Most recent fired alerts, oldest first; AddAlertToHistory keeps it at 15 entries or
        /// fewer after each add.
        /// </summary>
        private readonly ObservableCollection<HistoricalAlert> _alertHistory = new ObservableCollection<HistoricalAlert>();
        /// <summary>
        /// Guards adds to and trims of the history in AddAlertToHistory.
        /// </summary>
        private readonly object _alertHistoryLocker = new object();
        /// <summary>
        /// Every item must be a SeriesAlert: the change handler and SaveAlert cast each item to
        /// that type and throw otherwise.
        /// </summary>
        private readonly ObservableCollection<Alert> _alerts;
        private readonly Core _core;
        /// <summary>
        /// Serializes UpdateAlertsOnChart so two alert changes cannot rebuild tags or draw lines at
        /// the same time.
        /// </summary>
        private readonly object _locked = new object();

        /// <summary>
        /// Number of price lines each alert family draws: one threshold for price, crossing and
        /// move alerts, two bounds for channels, none for time alerts. GetPriceParams matches a
        /// type against these keys through inheritance.
        /// </summary>
        public static Dictionary<Type, int> AlertTypeToKeysAmount = new Dictionary<Type, int>
        {
            {typeof (PriceBaseAlert), 1},
            {typeof (CrossingBaseAlert), 1},
            {typeof (MoveBaseAlert), 1},
            {typeof (ChannelBaseAlert), 2},
            {typeof (TimeAlert), 0}
        };

        /// <summary>
        /// Types passed to SerializerHelper both when saving and when loading alerts, so the
        /// serializer can read and write the concrete subclasses inside the SeriesAlert array. A
        /// subclass missing here cannot round-trip through the alerts file.
        /// </summary>
        public static List<Type> KnownAlerts = new List<Type>
            {
                typeof (Alert), 
                typeof (EmailCollection),
                typeof(CrossingIndicatorAlert),
                typeof(CrossingDownIndicatorAlert),
                typeof(CrossingUpIndicatorAlert),
                typeof(ChannelBaseIndicatorAlert),
                typeof(EnteringChannelIndicatorAlert),
                typeof(ExitingChannelIndicatorAlert),
                typeof(InsideChannelIndicatorAlert),
                typeof(OutsideChannelIndicatorAlert), 
                typeof(MoveBaseIndicatorAlert),
                typeof(MoveDownIndicatorAlert),
                typeof(MoveDownPercentIndicatorAlert),
                typeof(MoveUpIndicatorAlert),
                typeof(MoveUpPercentIndicatorAlert),
                typeof(PriceBaseAlert),
                typeof(PriceEqualIndicatorAlert),
                typeof(PriceLessIndicatorAlert),
                typeof(PriceLessEqualIndicatorAlert),
                typeof(PriceMoreIndicatorAlert),
                typeof(PriceMoreEqualIndicatorAlert),
                typeof (TimeAlert),
            };

        #endregion

        #region Events

        /// <summary>
        /// Raised through RaiseNewAlert each time an alert held here fires, after the alert has
        /// been paused.
        /// </summary>
        public event AlertEventHandler AlertOccured;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only view over the history, so callers see additions but cannot change it.
        /// </summary>
        public ReadOnlyObservableCollection<HistoricalAlert> AlertHistory { get; private set; }

        public AlertChartContainerWatcher ChartAlerts { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the read-only wrappers before subscribing to CollectionChanged, so later Add,
        /// Replace and Remove calls on the list are routed through AlertsOnCollectionChanged.
        /// </summary>
        public AlertManager(Core core)
        {
            _core = core;

            _alerts = new ObservableCollection<Alert>();
            Alerts = new ReadOnlyObservableCollection<Alert>(_alerts);

            AlertHistory = new ReadOnlyObservableCollection<HistoricalAlert>(_alertHistory);

            ChartAlerts = new AlertChartContainerWatcher();

            // Every later change to the list passes through this handler, which is where per-alert
            // events are wired and unwired.
            _alerts.CollectionChanged += AlertsOnCollectionChanged;
        }


        #endregion

        #region Methods

        /// <summary>
        /// Keeps event subscriptions in step with list membership. For a Replace, both branches
        /// run: the new alert is wired and drawn first, then the old one is unwired.
        /// </summary>
        private void AlertsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Single assumes one item per notification. A batch change throws, and so does a
                // non-SeriesAlert item, whose cast fails.
                var newItem = e.NewItems.Cast<SeriesAlert>().Single();

                newItem.AlertFired += AlertOnAlertFired;
                newItem.StatusChanged += AlertOnStatusChanged;

                // Only move alerts raise TriggerPriceChanged, so only they get this extra handler;
                // their line follows the trigger price.
                newItem.IsOfType<MoveBaseAlert>(baseAlert => { baseAlert.TriggerPriceChanged += AlertOnTriggerPriceChanged; });

                // Draws the new alert at once on every open chart of its symbol, unless it is
                // stopped or paused.
                ProcessAlertChange(newItem);
            }
            if (e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Mirrors the add branch so a removed or replaced alert no longer reaches this
                // manager through its events.
                var oldItem = e.OldItems.Cast<SeriesAlert>().Single();

                oldItem.AlertFired -= AlertOnAlertFired;
                oldItem.StatusChanged -= AlertOnStatusChanged;

                oldItem.IsOfType<MoveBaseAlert>(baseAlert => { baseAlert.TriggerPriceChanged -= AlertOnTriggerPriceChanged; });
            }
        }

        /// <summary>
        /// Appends a snapshot of the alert's fields, with the local time it was recorded, then
        /// drops the oldest entry. Example: with 15 entries, the 16th add leaves 15, the first one
        /// gone. Only one entry is dropped per add, so a longer list loaded from disk shrinks by
        /// one per new entry.
        /// </summary>
        public void AddAlertToHistory(Alert alert)
        {
            lock (_alertHistoryLocker)
            {
                _alertHistory.Add(
                    new HistoricalAlert
                        {
                            Date = DateTime.Now,
                            Name = alert.Name,
                            CreationDateUtc = alert.CreationDateUtc,
                            Type = GetAlertType(alert),
                            Condition = alert.Condition,
                            Comment = alert.Comment,
                            Series = AlertViewModel.GetSeriesDescription(alert),
                            ChartName = AlertViewModel.GetChartDescription(alert)
                        }
                    );
                // Bound of 15 entries; RemoveAt(0) drops the oldest because entries are appended
                // at the end.
                if (_alertHistory.Count > 15)
                {
                    _alertHistory.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Labels an alert for the history. Object alerts give "Object"; series alerts with a
        /// non-blank IndicatorSeriesName give "Indicator". Anything else, including a series alert
        /// whose indicator name is whitespace, gives "Price".
        /// </summary>
        private string GetAlertType(Alert alert)
        {
            if (alert is ObjectBaseAlert)
                return "Object";
            else if (alert is SeriesAlert)
            {
                if (!string.IsNullOrWhiteSpace(((SeriesAlert)alert).IndicatorSeriesName))
                    return "Indicator";
                else
                    return "Price";
            }
            else
                return "Price";
        }

        /// <summary>
        /// Returns the value of the first key, in dictionary enumeration order, that is the given
        /// type or one of its bases. Example: any ChannelBaseAlert subclass gives 2. A type under
        /// none of the keys throws ArgumentException.
        /// </summary>
        private static int GetPriceParams(Type type)
        {
            foreach (var pair in AlertTypeToKeysAmount)
            {
                if (pair.Key.IsAssignableFrom(type))
                    return pair.Value;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Pauses the alert before anyone is told, so it does not fire again while AlertOccured
        /// handlers and the global core notification run.
        /// </summary>
        private void AlertOnAlertFired(object sender, EventArgs e)
        {
            var alert = (Alert) sender;
            alert.Pause();
            RaiseNewAlert(alert);

            Core.GlobalCore.NotifyAlertRose(alert);
        }

        /// <summary>
        /// Draws alert lines on a chart, for example one just opened. Only symbol alerts with a
        /// non-blank symbol equal to the chart's symbol, and not paused, are drawn; the comparison
        /// is case-sensitive.
        /// </summary>
        public void AddAlertsOnChart(ucChart chart)
        {
            List<SeriesAlert> alerts;

            // The filtered snapshot is taken under a lock on the list itself, and drawing happens
            // afterwards outside it.
            lock (_alerts)
            {
                alerts = _alerts
                    .OfType<SeriesAlert>()
                    .Where(alert => alert.IsSymbolAlert && !string.IsNullOrWhiteSpace(alert.Symbol))
                    .Where(alert => !alert.IsPaused && alert.Symbol.Equals(chart.Symbol))
                    .ToList();
            }

            foreach (var alert in alerts)
            {
                // Alerts without a Tag, which UpdateAlertsOnChart has not yet filled, or stopped
                // alerts, are skipped inside DrawAlertLines.
                DrawAlertLines(chart, alert);
            }
        }

        /// <summary>
        /// The null check lets the manager fire alerts with no subscribers attached.
        /// </summary>
        private void RaiseNewAlert(Alert alert)
        {
            if (AlertOccured != null)
            {
                AlertOccured(alert);
            }
        }

        /// <summary>
        /// A status change can start, pause or stop the alert, so its lines are rebuilt or removed.
        /// </summary>
        private void AlertOnStatusChanged(object sender, EventArgs eventArgs)
        {
            ProcessAlertChange((SeriesAlert) sender);
        }

        /// <summary>
        /// A new trigger price for a move alert means a new line price, so the tag is rebuilt and
        /// redrawn.
        /// </summary>
        private void AlertOnTriggerPriceChanged(object sender, EventArgs eventArgs)
        {
            ProcessAlertChange((SeriesAlert) sender);
        }

        /// <summary>
        /// Finds every chart in the current workspace whose symbol equals the alert's and passes
        /// them on. Calling Equals on the chart's symbol throws if that symbol is null.
        /// </summary>
        private void ProcessAlertChange(SeriesAlert alert)
        {
            var charts = _core.MainWindow.CurrentWspCharts.Where(chart => chart.Symbol.Equals(alert.Symbol)).ToList();

            UpdateAlertsOnChart(charts, alert);
        }

        /// <summary>
        /// Two paths. A stopped or paused alert has its existing lines removed from each chart, and
        /// its Tag is kept so the same ids can be removed again. Otherwise a fresh Tag with new ids
        /// and current prices is built and drawn.
        /// </summary>
        private void UpdateAlertsOnChart(IList<ucChart> charts, SeriesAlert alert)
        {
            lock (_locked)
            {
                if (alert.IsStopped || alert.IsPaused)
                {
                    // An alert that was never drawn has no line ids, so there is nothing to
                    // remove.
                    if (alert.Tag == null)
                        return;

                    Dictionary<string, double> idToPrice = alert.Tag.LineStudyIdToPrice;

                    foreach (var chart in charts)
                    {
                        foreach (var alertLinePair in idToPrice)
                        {
                            chart.RemoveHorizontalLine(alertLinePair.Key, EHLineType.Alert);
                        }
                    }

                    return;
                }

                // New GUID keys on each rebuild, so line ids from the previous Tag are not reused.
                alert.Tag = new AlertTag();

                // Parameter 2 comes first, so for a channel alert it becomes key index 0.
                // EditAlert depends on this order to map an edited line to LowerBound. Example:
                // FixedValue2 100 and FixedValue3 110 give two entries, 100 then 110.
                if (alert.SupportsParameter2)
                {
                    if (alert.FixedValue2 != null)
                        alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), ((double) alert.FixedValue2));
                }
                if (alert.SupportsParameter3)
                {
                    if (alert.FixedValue3 != null)
                        alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), ((double) alert.FixedValue3));
                }

                // Each move variant adds one line at its trigger price, if one is set. A move
                // alert with a null TriggerPrice and no fixed values gets an empty Tag and draws
                // nothing.
                alert.IsOfType<MoveUpIndicatorAlert>(a =>
                                                         {
                                                             if (a.TriggerPrice != null)
                                                                 alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), ((double) a.TriggerPrice));
                                                         })
                    .IsOfType<MoveUpPercentIndicatorAlert>(a =>
                                                               {
                                                                   if (a.TriggerPrice != null)
                                                                       alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), ((double) a.TriggerPrice));
                                                               })
                    .IsOfType<MoveDownIndicatorAlert>(a =>
                                                          {
                                                              if (a.TriggerPrice != null)
                                                                  alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), ((double) a.TriggerPrice));
                                                          })
                    .IsOfType<MoveDownPercentIndicatorAlert>(a =>
                                                                 {
                                                                     if (a.TriggerPrice != null)
                                                                         alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), ((double) a.TriggerPrice));
                                                                 });


                // Draws on every chart of the symbol found by ProcessAlertChange; with no matching
                // chart the Tag is still rebuilt.
                foreach (var chart in charts)
                {
                    DrawAlertLines(chart, alert);
                }
            }
        }

        /// <summary>
        /// Adds one horizontal line per Tag entry, using the entry key as the line id and the entry
        /// value as its price. The label shows the condition's display name and the alert name in
        /// quotes. ConditionTypeToName is read with its indexer, so a condition missing from that
        /// map throws.
        /// </summary>
        private void DrawAlertLines(ucChart chart, SeriesAlert alert)
        {
            if (alert.Tag == null || alert.IsStopped || alert.IsPaused)
                return;

            foreach (var kvPair in alert.Tag.LineStudyIdToPrice)
            {
                chart.AddOrderHorizontalLine(kvPair.Key,
                                             kvPair.Value,
                                             string.Format("       - {0} '{1}'", ConditionTypeToStringConverter.ConditionTypeToName[alert.Condition], alert.Name),
                                             EHLineType.Alert, 
                                             alertID: alert.ID);
            }
        }

        /// <summary>
        /// Opens the price-alert dialog for a chart period. With no symbol passed, it preselects
        /// the first listed symbol, or null if the list is empty. Returns the new alert once added,
        /// or null when the dialog is not confirmed.
        /// </summary>
        public Alert CreateAndAddAlertDialog(int interval, EPeriodicity periodicity, string symbol = null, double? price = null)
        {
            var symbolsViewSource = UpdateSymbols(symbol);

            var viewModel = new AddPriceAlertViewModel(interval, periodicity, null, price)
                                {
                                    Symbols = symbolsViewSource,
                                    SelectedSymbol = symbol == null && symbolsViewSource.SourceCollection.OfType<string>().Any() ? symbolsViewSource.SourceCollection.OfType<string>().FirstOrDefault() : symbol
                                };

            var wnd = new wndAddPriceAlert {DataContext = viewModel};
            var result = wnd.ShowDialog();
            if (result != true)
                return null;

            // AddAlert ignores a null alert, so a confirmed dialog that built no alert adds
            // nothing and returns null.
            AddAlert(viewModel.Alert);

            return viewModel.Alert;
        }

        /// <summary>
        /// Lists symbols for a picker. For a known symbol it returns every symbol from the same
        /// data feed, sorted by name. For an unknown or null name it returns all symbol names in
        /// the data manager's order.
        /// </summary>
        public List<string> GetSymbols(string symbol)
        {
            // FirstOrDefault takes the first match if more than one symbol shares the name. An
            // unknown or null name yields null here.
            var indexSymbol = Core.GlobalCore.DataManager.AllSymbols.FirstOrDefault(symbol1 => symbol1.Name == symbol);

            // Example: a symbol on feed A returns only feed A names in order; a name matching
            // nothing falls through to the full unsorted list.
            return indexSymbol != null
                       ? new List<string>(Core.GlobalCore.DataManager.AllSymbols.Where(s => s.DataFeedName == indexSymbol.DataFeedName)
                                              .Select(s => s.Name)
                                              .OrderBy(s => s)
                             )
                       : Core.GlobalCore.DataManager.AllSymbols.Select(s => s.Name).ToList();
        }

        /// <summary>
        /// Wraps a new symbol list in its default collection view. The SortDescription with no
        /// property name sorts the strings themselves, ascending, so the view is sorted even when
        /// GetSymbols returned the unsorted full list.
        /// </summary>
        public ICollectionView UpdateSymbols(string symbol)
        {
            var symbolsList = GetSymbols(symbol);
            var symbolsViewSource = CollectionViewSource.GetDefaultView(symbolsList);
            symbolsViewSource.SortDescriptions.Add(new SortDescription());

            return symbolsViewSource;
        }

        /// <summary>
        /// Moves one drawn line of an alert to a new price and copies that price into the matching
        /// alert field. The Tag must already exist. If the key was not in the Tag, the indexer adds
        /// it as a new entry.
        /// </summary>
        public void EditAlert(Alert alert, KeyValuePair<string, double> prevPrice, double newPrice)
        {
            alert.Tag.LineStudyIdToPrice[prevPrice.Key] = newPrice;

            // For channels the key's position picks the bound. Index 0, filled from parameter 2 in
            // UpdateAlertsOnChart, is the lower bound; any other position is the upper bound.
            if (alert is ChannelBaseAlert)
            {
                if (alert.Tag.LineStudyIdToPrice.Keys.ToList().IndexOf(prevPrice.Key) == 0)
                {
                    ((ChannelBaseAlert) alert).LowerBound = newPrice;
                }
                else
                {
                    ((ChannelBaseAlert) alert).UpperBound = newPrice;
                }
            }
            else if (alert is TimeAlert)
            {
                // nothing
            }
            else
            {
                // These checks are not exclusive, so an alert under more than one of these bases
                // has each trigger price set.
                if (alert is CrossingBaseAlert)
                {
                    ((CrossingBaseAlert) alert).TriggerPrice = newPrice;
                }
                if (alert is PriceBaseAlert)
                {
                    ((PriceBaseAlert) alert).TriggerPrice = newPrice;
                }
                if (alert is MoveBaseAlert)
                {
                    ((MoveBaseAlert) alert).TriggerPrice = newPrice;
                }
            }
        }

        /// <summary>
        /// Loads history, then alerts from the newer file, then converts alerts from the legacy
        /// store. If reading the newer file throws or yields null, it returns early and the legacy
        /// store is neither read nor emptied.
        /// </summary>
        public void LoadAlerts()
        {
            LoadAlertHistory();

            var filepath = Path.Combine(Core.SettingsDirectory, Core.AlertGlobalFileNameV2 + Core.AlertExtension);

            SeriesAlert[] alerts = null;

            try
            {
                // KnownAlerts lets the serializer rebuild each concrete alert subclass from the
                // file.
                alerts = SerializerHelper.ContractDeserialize<SeriesAlert[]>(filepath, KnownAlerts);
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to load alerts: " + ex);
                return;
            }

            if (alerts == null)
                return;

            try
            {
                // Converting legacy alerts also empties the legacy store, so they are imported
                // once and kept afterwards only through SaveAlert.
                var prevAlerts = LoadAndConvertPrevAlerts();

                // Union drops alerts that compare equal, using the alerts' default equality.
                foreach (var alert in alerts.Union(prevAlerts))
                {
                    // Each alert gets a new BarSymbolSource before it is added, since the add
                    // triggers ProcessAlertChange and drawing.
                    alert.SymbolSource = new BarSymbolSource();

                    // Adding goes through the change handler, which wires events and draws lines.
                    // An alert that was running when saved is then started again.
                    AddAlert(alert);

                    if (alert.WasRunning)
                    {
                        alert.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends the loop; alerts already added stay in the list and the
                // rest are not loaded.
                Logger.Warn("Failed to load alerts [public void LoadAlerts()]: " + ex);
            }
        }

        /// <summary>
        /// Appends the saved history to whatever is already in memory, without trimming it to 15.
        /// </summary>
        private void LoadAlertHistory()
        {
            var filepath = Path.Combine(Core.SettingsDirectory, Core.AlertHistoryFileName + Core.AlertHistoryExtension);

            IList<HistoricalAlert> alerts;

            try
            {
                // A failed read is logged and leaves the history unchanged.
                alerts = SerializerHelper.ContractDeserialize<IList<HistoricalAlert>>(filepath);
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to load alerts: " + ex);
                return;
            }

            // This lock is on the collection itself, not on _alertHistoryLocker, which
            // AddAlertToHistory uses.
            lock (_alertHistory)
            {
                foreach (var alert in alerts)
                {
                    _alertHistory.Add(alert);
                }
            }
        }

        /// <summary>
        /// Reads alerts from the older global store and rebuilds each one as the matching indicator
        /// alert type. A fixed threshold becomes FixedValue2, a channel's upper bound becomes
        /// FixedValue3, and move alerts keep their delta or ratio and expiry. Time alerts and null
        /// entries are skipped, and an alert that fails is logged and skipped. Afterwards the
        /// legacy store is saved empty.
        /// </summary>
        private IList<SeriesAlert> LoadAndConvertPrevAlerts()
        {
            var res = new List<SeriesAlert>();

            foreach (var alert in Core.GlobalCore.LoadAlerts().Where(alert => alert != null))
            {
                try
                {
                    if (alert.Condition == Condition.Time)
                    {
                        // This type of alert is deprecated
                        continue;
                    }

                    SeriesAlert newAlert = null;

                    // Each IsOfType branch whose type matches builds its replacement and assigns
                    // newAlert; when several match, the last assignment wins.
                    alert
                        .IsOfType<CrossingAlert>(a =>
                                                    {
                                                        // Common fields come from CopyValuesFrom; the old
                                                        // trigger price is moved into parameter 2, marked as
                                                        // a fixed value.
                                                        var newCrossingIndicatorAlert = new CrossingIndicatorAlert();
                                                        newCrossingIndicatorAlert.CopyValuesFrom(alert);
                                                        newCrossingIndicatorAlert.IsFixedValue2 = true;
                                                        newCrossingIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newCrossingIndicatorAlert;
                                                    })
                        .IsOfType<CrossingUpAlert>(a =>
                                                    {
                                                        var newCrossingUpIndicatorAlert = new CrossingUpIndicatorAlert();
                                                        newCrossingUpIndicatorAlert.CopyValuesFrom(alert);
                                                        newCrossingUpIndicatorAlert.IsFixedValue2 = true;
                                                        newCrossingUpIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newCrossingUpIndicatorAlert;
                                                    })
                        .IsOfType<CrossingDownAlert>(a =>
                                                    {
                                                        var newCrossingDownIndicatorAlert = new CrossingDownIndicatorAlert();
                                                        newCrossingDownIndicatorAlert.CopyValuesFrom(alert);
                                                        newCrossingDownIndicatorAlert.IsFixedValue2 = true;
                                                        newCrossingDownIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newCrossingDownIndicatorAlert;
                                                    })
                        .IsOfType<PriceMoreAlert>(a =>
                                                    {
                                                        var newPriceMoreIndicatorAlert = new PriceMoreIndicatorAlert();
                                                        newPriceMoreIndicatorAlert.CopyValuesFrom(alert);
                                                        newPriceMoreIndicatorAlert.IsFixedValue2 = true;
                                                        newPriceMoreIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newPriceMoreIndicatorAlert;
                                                    })
                        .IsOfType<PriceLessAlert>(a =>
                                                    {
                                                        var newPriceLessIndicatorAlert = new PriceLessIndicatorAlert();
                                                        newPriceLessIndicatorAlert.CopyValuesFrom(alert);
                                                        newPriceLessIndicatorAlert.IsFixedValue2 = true;
                                                        newPriceLessIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newPriceLessIndicatorAlert;
                                                    })
                        .IsOfType<PriceMoreEqualAlert>(a =>
                                                    {
                                                        var newPriceMoreEqualIndicatorAlert = new PriceMoreEqualIndicatorAlert();
                                                        newPriceMoreEqualIndicatorAlert.CopyValuesFrom(alert);
                                                        newPriceMoreEqualIndicatorAlert.IsFixedValue2 = true;
                                                        newPriceMoreEqualIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newPriceMoreEqualIndicatorAlert;
                                                    })
                        .IsOfType<PriceLessEqualAlert>(a =>
                                                    {
                                                        var newPriceLessEqualIndicatorAlert = new PriceLessEqualIndicatorAlert();
                                                        newPriceLessEqualIndicatorAlert.CopyValuesFrom(alert);
                                                        newPriceLessEqualIndicatorAlert.IsFixedValue2 = true;
                                                        newPriceLessEqualIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newPriceLessEqualIndicatorAlert;
                                                    })
                        .IsOfType<PriceEqualAlert>(a =>
                                                    {
                                                        var newPriceEqualIndicatorAlert = new PriceEqualIndicatorAlert();
                                                        newPriceEqualIndicatorAlert.CopyValuesFrom(alert);
                                                        newPriceEqualIndicatorAlert.IsFixedValue2 = true;
                                                        newPriceEqualIndicatorAlert.FixedValue2 = a.TriggerPrice;

                                                        newAlert = newPriceEqualIndicatorAlert;
                                                    })
                        .IsOfType<EnteringChannelAlert>(a =>
                                                    {
                                                        // Channel bounds go into parameters 2 and 3, lower
                                                        // then upper, which is the order UpdateAlertsOnChart
                                                        // and EditAlert depend on.
                                                        var newEnteringChannelIndicatorAlert = new EnteringChannelIndicatorAlert();
                                                        newEnteringChannelIndicatorAlert.CopyValuesFrom(alert);
                                                        newEnteringChannelIndicatorAlert.IsFixedValue2 = true;
                                                        newEnteringChannelIndicatorAlert.FixedValue2 = a.LowerBound;
                                                        newEnteringChannelIndicatorAlert.IsFixedValue3 = true;
                                                        newEnteringChannelIndicatorAlert.FixedValue3 = a.UpperBound;

                                                        newAlert = newEnteringChannelIndicatorAlert;
                                                    })
                        .IsOfType<ExitingChannelAlert>(a =>
                                                    {
                                                        var newExitingChannelIndicatorAlert = new ExitingChannelIndicatorAlert();
                                                        newExitingChannelIndicatorAlert.CopyValuesFrom(alert);
                                                        newExitingChannelIndicatorAlert.IsFixedValue2 = true;
                                                        newExitingChannelIndicatorAlert.FixedValue2 = a.LowerBound;
                                                        newExitingChannelIndicatorAlert.IsFixedValue3 = true;
                                                        newExitingChannelIndicatorAlert.FixedValue3 = a.UpperBound;

                                                        newAlert = newExitingChannelIndicatorAlert;
                                                    })
                        .IsOfType<InsideChannelAlert>(a =>
                                                    {
                                                        var newInsideChannelIndicatorAlert = new InsideChannelIndicatorAlert();
                                                        newInsideChannelIndicatorAlert.CopyValuesFrom(alert);
                                                        newInsideChannelIndicatorAlert.IsFixedValue2 = true;
                                                        newInsideChannelIndicatorAlert.FixedValue2 = a.LowerBound;
                                                        newInsideChannelIndicatorAlert.IsFixedValue3 = true;
                                                        newInsideChannelIndicatorAlert.FixedValue3 = a.UpperBound;

                                                        newAlert = newInsideChannelIndicatorAlert;
                                                    })
                        .IsOfType<OutsideChannelAlert>(a =>
                                                    {
                                                        var newOutsideChannelIndicatorAlert = new OutsideChannelIndicatorAlert();
                                                        newOutsideChannelIndicatorAlert.CopyValuesFrom(alert);
                                                        newOutsideChannelIndicatorAlert.IsFixedValue2 = true;
                                                        newOutsideChannelIndicatorAlert.FixedValue2 = a.LowerBound;
                                                        newOutsideChannelIndicatorAlert.IsFixedValue3 = true;
                                                        newOutsideChannelIndicatorAlert.FixedValue3 = a.UpperBound;

                                                        newAlert = newOutsideChannelIndicatorAlert;
                                                    })
                        .IsOfType<MoveUpAlert>(a =>
                                                    {
                                                        // Move alerts take no fixed value; their line price
                                                        // comes from TriggerPrice when UpdateAlertsOnChart
                                                        // runs.
                                                        var newMoveUpIndicatorAlert = new MoveUpIndicatorAlert();
                                                        newMoveUpIndicatorAlert.CopyValuesFrom(alert);
                                                        newMoveUpIndicatorAlert.PriceDelta = a.PriceDelta;
                                                        newMoveUpIndicatorAlert.ExpiryBarsAmount = a.ExpiryBarsAmount;

                                                        newAlert = newMoveUpIndicatorAlert;
                                                    })
                        .IsOfType<MoveDownAlert>(a =>
                                                    {
                                                        var newMoveDownIndicatorAlert = new MoveDownIndicatorAlert();
                                                        newMoveDownIndicatorAlert.CopyValuesFrom(alert);
                                                        newMoveDownIndicatorAlert.PriceDelta = a.PriceDelta;
                                                        newMoveDownIndicatorAlert.ExpiryBarsAmount = a.ExpiryBarsAmount;

                                                        newAlert = newMoveDownIndicatorAlert;
                                                    })
                        .IsOfType<MoveUpPercentAlert>(a =>
                                                    {
                                                        var newMoveUpPercentIndicatorAlert = new MoveUpPercentIndicatorAlert();
                                                        newMoveUpPercentIndicatorAlert.CopyValuesFrom(alert);
                                                        newMoveUpPercentIndicatorAlert.PriceRatio = a.PriceRatio;
                                                        newMoveUpPercentIndicatorAlert.ExpiryBarsAmount = a.ExpiryBarsAmount;

                                                        newAlert = newMoveUpPercentIndicatorAlert;
                                                    })
                        .IsOfType<MoveDownPercentAlert>(a =>
                                                    {
                                                        var newMoveDownPercentIndicatorAlert = new MoveDownPercentIndicatorAlert();
                                                        newMoveDownPercentIndicatorAlert.CopyValuesFrom(alert);
                                                        newMoveDownPercentIndicatorAlert.PriceRatio = a.PriceRatio;
                                                        newMoveDownPercentIndicatorAlert.ExpiryBarsAmount = a.ExpiryBarsAmount;

                                                        newAlert = newMoveDownPercentIndicatorAlert;
                                                    });

                    // Converted alerts are marked as symbol alerts on the old alert's symbol, so
                    // AddAlertsOnChart and ProcessAlertChange can find their charts.
                    if (newAlert != null)
                    {
                        newAlert.IsSymbolAlert = true;
                        newAlert.Symbol = alert.Symbol;
                        newAlert.SymbolSource = new BarSymbolSource();

                        res.Add(newAlert);
                    }
                    else
                    {
                        // A legacy type with no branch above is dropped with a warning.
                        Logger.Warn("No support to import alert of type: {0}", alert.GetType());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex);
                }
            }

            try
            {
                // The legacy store is emptied even if some alerts failed to convert, so those
                // alerts are not imported on a later start.
                Core.GlobalCore.SaveAlerts(new List<SymbolAlert>());
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }

            return res;
        }

        /// <summary>
        /// Saves history first, then the full alert list, to the same file LoadAlerts reads. The
        /// cast to SeriesAlert runs before the try, so an exception from it reaches the caller; a
        /// serializer failure is only logged.
        /// </summary>
        public void SaveAlert()
        {
            SaveAlertHistory();

            var filepath = Path.Combine(Core.SettingsDirectory, Core.AlertGlobalFileNameV2 + Core.AlertExtension);
            IList<SeriesAlert> alerts = _alerts.Cast<SeriesAlert>().ToList();

            try
            {
                SerializerHelper.ContractSerialize(filepath, alerts, KnownAlerts);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to save alerts: " + ex);
            }
        }

        /// <summary>
        /// Serializes the live history collection as it is, up to the usual 15 entries after adds.
        /// </summary>
        private void SaveAlertHistory()
        {
            var filepath = Path.Combine(Core.SettingsDirectory, Core.AlertHistoryFileName + Core.AlertHistoryExtension);
            IList<HistoricalAlert> alertHistory = _alertHistory;

            try
            {
                SerializerHelper.ContractSerialize(filepath, alertHistory);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to save alerts: " + ex);
            }
        }

        #endregion
        /// <summary>
        /// Fixed display name of this container.
        /// </summary>
        public string Name
        {
            get { return "Alerts"; }
        }

        /// <summary>
        /// Opens the indicator-alert dialog with all symbol names and the set of existing alert
        /// names. A confirmed alert is added to the list even when SaveAndRun is false. The alert
        /// is returned only when SaveAndRun is set, and null otherwise.
        /// </summary>
        public Alert CreateAndAddAlert()
        {
            var vm = new AddIndicatorAlertViewModel(null, GetSymbols(null), new BarSymbolSource(), _alerts.Select(alert => alert.Name).ToHashSet());

            var wnd = new wndAddIndicatorAlert {DataContext = vm};
            var result = wnd.ShowDialog();

            if (result != true || vm.Alert == null)
                return null;

            // The alert is added directly rather than through AddAlert; vm.Alert is already known
            // to be non-null here.
            _alerts.Add(vm.Alert);

            if (vm.SaveAndRun)
                return vm.Alert;

            return null;
        }

        /// <summary>
        /// Adding goes through the change handler, which wires events and draws the alert.
        /// </summary>
        public void AddAlert(Alert alert)
        {
            if (alert != null)
                _alerts.Add(alert);
        }

        /// <summary>
        /// Always true; this container never refuses a new alert.
        /// </summary>
        public bool CanCreateAlert
        {
            get { return true; }
        }

        /// <summary>
        /// Always reports success, converting true to Result through that type's explicit
        /// conversion.
        /// </summary>
        public Result RequestCanCreateAlert()
        {
            return (Result) true;
        }

        /// <summary>
        /// Stops the alert while its handlers are still attached, then removes it; the removal
        /// unwires its events. If stopping raises StatusChanged, that still reaches this manager
        /// and its lines are removed.
        /// </summary>
        public void Remove(Alert alert)
        {
            alert.Stop();

            _alerts.Remove(alert);
        }

        /// <summary>
        /// Edits a series alert in the same dialog, prefilled from the existing alert; any other
        /// alert type returns null at once. The confirmed result replaces the old alert at its
        /// place in the list. As with CreateAndAddAlert, the alert is returned only when SaveAndRun
        /// is set.
        /// </summary>
        public Alert ModifyAlert(Alert alert)
        {
            var seriesAlert = alert as SeriesAlert;

            if (seriesAlert == null)
                return null;

            // The existing names still include this alert's own name.
            var vm = new AddIndicatorAlertViewModel(null, GetSymbols(null), new BarSymbolSource(), _alerts.Select(a => a.Name).ToHashSet(), seriesAlert);

            var wnd = new wndAddIndicatorAlert { DataContext = vm };
            var result = wnd.ShowDialog();

            if (result != true || vm.Alert == null)
                return null;

            _alerts.Replace(seriesAlert, vm.Alert);

            if (vm.SaveAndRun)
                return vm.Alert;

            return null;
        }

        /// <summary>
        /// Read-only view over _alerts; changes go through AddAlert, Remove, ModifyAlert and the
        /// dialogs.
        /// </summary>
        public ReadOnlyObservableCollection<Alert> Alerts { get; private set; }

        /// <summary>
        /// Stops and removes every global alert, one at a time, as Remove does.
        /// </summary>
        public void ClearAlerts()
        {
            // Iterates over a copy because Remove changes _alerts during the loop.
            foreach (var alert in _alerts.ToList())
                Remove(alert);
        }

        /// <summary>
        ///     Raises when centralized alert is fired
        /// </summary>
        public event EventHandler<AlertEventArgs> AlertFired;
    }
}
