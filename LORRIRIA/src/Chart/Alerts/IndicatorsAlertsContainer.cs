/*
 * Holds a chart's indicator alerts and keeps the chart in step with them. Every change to the
 * private _alerts collection goes through AlertsOnCollectionChanged. For an added alert, that
 * handler draws its price lines, subscribes to its AlertFired and StatusChanged events and
 * refreshes the alert marker on its indicator series. For a removed alert, it undoes those steps
 * and stops the alert. The container also listens to the indicator manager's collection, so
 * removing, replacing or clearing an indicator removes the alerts bound to it. Modal dialogs build
 * new or edited alerts, and a fired alert is paused and then reported through AlertFired and the
 * global core.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using ModulusFE.Indicators;
using LORRIRIA.Chart.Alerts.IndicatorAlerts;
using LORRIRIA.Converters;
using LORRIRIA.DataManager;
using LORRIRIA.Helper;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using Clipboard = System.Windows.Clipboard;
using ModulusFE;
using NLog;
using CastEx = LORRIRIA.Helpers.CastEx;
using CustomIndicator = LORRIRIA.Indicators.CustomIndicator;
 
namespace LORRIRIA.Chart.Alerts
{
    public class IndicatorsAlertsContainer : IAlertContainer
    {
        private readonly IndicatorManager _indicatorManager;
        #region Properties

        private readonly ucChart _chart;
        private readonly CommonValidator _validator;
        private readonly ResetNotifyObservableCollection<Alert> _alerts = new ResetNotifyObservableCollection<Alert>();
        /// <summary>
        /// Maps each condition to how many price values it takes: two for the four channel
        /// conditions, none for Time and one for every other listed condition.
        /// </summary>
        public static Dictionary<Condition, int> ConditionToPricesAmount = new Dictionary<Condition,int>{
                {Condition.Crossing, 1},
                {Condition.CrossingUp, 1},
                {Condition.CrossingDown, 1},
                {Condition.Equal, 1},
                {Condition.Less, 1},
                {Condition.LessEqual, 1},
                {Condition.More, 1},
                {Condition.MoreEqual, 1},
                {Condition.MoveDown, 1},
                {Condition.MoveDownPercent, 1},
                {Condition.MoveUp, 1},
                {Condition.MoveUpPercent, 1},
                {Condition.EnteringChannel, 2},
                {Condition.ExitingChannel, 2},
                {Condition.InsideChannel, 2},
                {Condition.OutsideChannel, 2},
                {Condition.Time, 0}
            };

#endregion

#region C-tor

        public IndicatorsAlertsContainer(IndicatorManager indicatorManager, ucChart chart, CommonValidator validator)
        {
            // The container registers itself with the shared validator, whose
            // GetExisitingAlertNames result is passed to every add or edit dialog below.
            validator.AddContainer(this);

            _indicatorManager = indicatorManager;
            ((INotifyCollectionChanged)_indicatorManager.Indicators).CollectionChanged += OnIndicatorCollectionChanged;

            _chart = chart;
            _validator = validator;

            // Outside code sees only this read-only view, so every change made through this class
            // passes through _alerts and therefore through AlertsOnCollectionChanged, which is
            // attached on the next line.
            Alerts = new ReadOnlyObservableCollection<Alert>(_alerts);
            _alerts.CollectionChanged += AlertsOnCollectionChanged;
        }

        /// <summary>
        /// Removes the alerts whose indicator leaves the indicator manager's collection; Add, Move
        /// and any other actions need nothing and fall through the switch.
        /// </summary>
        private void OnIndicatorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    {
                        //For Replace we need unbind alert
                        CustomIndicator indicator = e.OldItems.Cast<CustomIndicator>().Single();

                        // ToList copies the matches first, because ClearAndRemoveSeriesAlert edits
                        // _alerts, which the query reads from.
                        List<SeriesAlert> alertWithSeries = FindAlertsUsingIndicator(indicator).ToList();
                        foreach(SeriesAlert alert in alertWithSeries)
                        {
                            ClearAndRemoveSeriesAlert(alert);
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // A plain Reset carries no removed items, so alerts are cleaned up only
                        // when the collection raises the ResetNotifyCollectionChangedEventArgs
                        // subtype that lists ClearedItems.
                        ResetNotifyCollectionChangedEventArgs reset = e as ResetNotifyCollectionChangedEventArgs;
                        if(reset != null)
                        {
                            List<SeriesAlert> alertWithSeries = reset.ClearedItems.Cast<CustomIndicator>().SelectMany(FindAlertsUsingIndicator).ToList();
                            foreach(SeriesAlert alert in alertWithSeries)
                            {
                                ClearAndRemoveSeriesAlert(alert);
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Works on a ToList copy, so removals don't disturb the enumeration; every alert held here
        /// must be a SeriesAlert or the cast throws.
        /// </summary>
        public void ClearAlerts()
        {
            foreach (SeriesAlert alert in Alerts.ToList().Cast<SeriesAlert>())
            {
                ClearAndRemoveSeriesAlert(alert);
            }
        }

        /// <summary>
        /// Stops the alert and drops its symbol source and all three indicator references, then
        /// removes it; the removal also runs RemoveAlert through the collection handler.
        /// </summary>
        private void ClearAndRemoveSeriesAlert(SeriesAlert a)
        {
            a.Stop();
            a.SymbolSource = null;
            a.Indicator = null;
            a.Indicator2 = null;
            a.Indicator3 = null;

            _alerts.Remove(a);
        }

        #endregion

        #region Alert event handlers

        /// <summary>
        /// Occurs when alert has risen.
        /// </summary>
        public event EventHandler<AlertEventArgs> AlertFired;
        #endregion

        /// <summary>
        /// Only the primary Indicator is matched, not Indicator2 or Indicator3; a
        /// CustomCalculatedIndicator also pulls in alerts bound to any of its Twins.
        /// </summary>
        private List<SeriesAlert> FindAlertsUsingIndicator(CustomIndicator indicator)
        {
            List<SeriesAlert> alerts = new List<SeriesAlert>();

            alerts.AddRange(Alerts.Cast<SeriesAlert>().Where(alert => alert.Indicator == indicator));

            CustomCalculatedIndicator mainIndicator  = indicator as CustomCalculatedIndicator;
            
            if (mainIndicator != null)
                alerts.AddRange(Alerts.Cast<SeriesAlert>().Where(alert => mainIndicator.Twins.Contains(alert.Indicator)));

            return alerts;
        }

        public Alert CreateAndAddAlert()
        {
            return CreateAndAddAlert(null);
        }

        /// <summary>
        /// Shows a modal add dialog prefilled with the chart's symbol, its close series and the
        /// optional price. A cancelled dialog returns null. An accepted alert is always added to
        /// _alerts but is returned only when SaveAndRun is set, so null can mean either a cancel or
        /// an alert that was saved but not run.
        /// </summary>
        public Alert CreateAndAddAlert([CanBeNull]Indicator indicator, double? price = null)
        {
            if (!RequestCanCreateAlert())
                return null;

            var alertVm = new AddIndicatorAlertViewModel(_indicatorManager, new List<string>{_chart.Symbol},
                                                         new SeriesSymbolSource(_chart._closeSeries), 
                                                         _validator.GetExisitingAlertNames(), null, price);

            // The symbol list given to the view model's constructor is replaced here with the
            // global alert manager's list for this chart's symbol.
            alertVm.Symbols = Core.GlobalCore.AlertManager.UpdateSymbols(_chart.Symbol);
            alertVm.SelectedSymbol = _chart.Symbol;

            var wnd = new wndAddIndicatorAlert
                                 {
                                     DataContext = alertVm
                                 };
            // The series is preselected before ShowDialog, which blocks until the window closes.
            if (indicator != null)
                alertVm.SelectSeries(indicator);

            if (wnd.ShowDialog() != true)
                return null;

            _alerts.Add(alertVm.Alert);

            if (alertVm.SaveAndRun)
                return alertVm.Alert;
            
            return null;
        }

        /// <summary>
        /// An alert counts as global when it is a symbol alert and both its second and third
        /// parameters are fixed values.
        /// </summary>
        public static bool CheckIfGlobalAlert(SeriesAlert alert)
        {
            return alert.IsSymbolAlert && alert.IsFixedValue2 && alert.IsFixedValue3;
        }

        public void AddAlert(Alert alert)
        {
            _alerts.Add(alert);
        }

        public bool CanCreateAlert
        {
            get { return true; }
        }

        /// <summary>
        /// Checks if indicator can appear in alert's list or not.
        /// </summary>
        /// <param name="indicator">exising indicator</param>
        /// <returns></returns>
        private bool IsIndicatorAllowed(CustomCalculatedIndicator indicator)
        {
            // Locked indicators and those named with the ATSLive_ or LORRIRIACustom_ prefixes are
            // kept out of the alert list.
            return !indicator.IsLocked && !(indicator.Name.StartsWith("ATSLive_", StringComparison.InvariantCulture))
                   && !(indicator.Name.StartsWith("LORRIRIACustom_", StringComparison.InvariantCulture));
        }
        
        public Result RequestCanCreateAlert()
        {
            return true;
        }

        /// <summary>
        /// Stops the alert before removing it; the removal then runs RemoveAlert, which calls Stop
        /// again, so Stop has to tolerate being called twice.
        /// </summary>
        public void Remove(Alert alert)
        {
            alert.Stop();
            _alerts.Remove(alert);
        }

        /// <summary>
        /// Only a SeriesAlert can be edited here; any other type returns null without opening a
        /// dialog. On accept, Replace swaps the original for the dialog's alert, and a Replace
        /// notification is handled by removing the old alert and adding the new one. The return
        /// value follows the same SaveAndRun rule as CreateAndAddAlert.
        /// </summary>
        public Alert ModifyAlert(Alert alert)
        {
            var seriesAlert = alert as SeriesAlert;
            if (seriesAlert == null)
                return null;

            var alertVm = new AddIndicatorAlertViewModel(_indicatorManager, new List<string> { _chart.Symbol },
                                                         new SeriesSymbolSource(_chart._closeSeries), 
                                                         _validator.GetExisitingAlertNames(), seriesAlert);

            var wnd = new wndAddIndicatorAlert
                          {
                              DataContext = alertVm
                          };

            if (wnd.ShowDialog() != true)
                return null;

            _alerts.Replace(seriesAlert, alertVm.Alert, true);

            if (alertVm.SaveAndRun)
                return alertVm.Alert;

            return null;
        }

        /// <summary>
        /// Keeps chart lines, event subscriptions and series markers in step with _alerts. Single()
        /// requires each notification to carry exactly one item; added items must be SeriesAlert,
        /// while removed items may be any Alert.
        /// </summary>
        private void AlertsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    // Because the argument's static type is SeriesAlert, this call binds to the
                    // private AddAlert(SeriesAlert) overload rather than the public
                    // AddAlert(Alert); the public one would add the alert again and recurse.
                    SeriesAlert alert = e.NewItems.Cast<SeriesAlert>().Single();
                    AddAlert(alert);
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    Alert alert = e.OldItems.Cast<Alert>().Single();
                    RemoveAlert(alert);
                    break;
                }
                case NotifyCollectionChangedAction.Replace:
                {
                    Alert oldAlert = e.OldItems.Cast<Alert>().Single();
                    RemoveAlert(oldAlert);

                    SeriesAlert newAlert = e.NewItems.Cast<SeriesAlert>().Single();
                    AddAlert(newAlert);

                    break;

                }
                case NotifyCollectionChangedAction.Reset:
                {
                    // Only the ResetNotifyCollectionChangedEventArgs subtype lists the cleared
                    // alerts, so only that form of Reset is cleaned up.
                    var args = e as ResetNotifyCollectionChangedEventArgs;
                    if (args != null)
                    {
                        foreach (Alert alert in args.ClearedItems.Cast<Alert>())
                        {
                            RemoveAlert(alert);
                        }
                    }
                    break;
                }
            }
        }

        #region Alert entity processing

        /// <summary>
        /// The alert is already in _alerts when this runs, so InvalidateSeries counts it. Lines are
        /// drawn first, then events are bound, then the series marker is refreshed.
        /// </summary>
        private void AddAlert(SeriesAlert alert)
        {
            AddAlertToChart(alert);

            BindToAlertEvents(alert);

            InvalidateSeries(alert);
        }

        /// <summary>
        /// Runs after the alert has left _alerts, so InvalidateSeries no longer counts it and
        /// clears the series marker if it was the last one. Lines are then taken down using the
        /// alert's Tag, and finally the alert is stopped.
        /// </summary>
        private void RemoveAlert(Alert alert)
        {
            InvalidateSeries(alert as SeriesAlert);

            UnbindFromAlertEvents(alert);

            RemoveAlertFromChart(alert);

            alert.Stop();
        }
        #endregion

        #region Alert subscription
        /// <summary>
        /// Unsubscribing before subscribing keeps each handler attached at most once, even when the
        /// same alert is added again.
        /// </summary>
        private void BindToAlertEvents(Alert alert)
        {
            alert.AlertFired -= AlertOnAlertFired;
            alert.AlertFired += AlertOnAlertFired;

            alert.StatusChanged -= AlertOnStatusChanged;
            alert.StatusChanged += AlertOnStatusChanged;
        }

        private void UnbindFromAlertEvents(Alert alert)
        {
            alert.AlertFired -= AlertOnAlertFired;
            alert.StatusChanged -= AlertOnStatusChanged;
        }
        #endregion

        /// <summary>
        /// The test reduces to IsStopped || IsPaused: a stopped or paused alert loses its lines,
        /// and a running one has them redrawn. The sender must be a SeriesAlert.
        /// </summary>
        private void AlertOnStatusChanged(object sender, EventArgs eventArgs)
        {
            var alert = (SeriesAlert)sender;

            if(alert.IsStopped || (!alert.IsStopped && alert.IsPaused))
            {
                RemoveAlertFromChart(alert);
            }
            else
            {
                AddAlertToChart(alert);
            }
        }

        private void AlertOnAlertFired(object sender, EventArgs eventArgs)
        {
            // The alert is paused before anything is reported; local AlertFired subscribers are
            // then told first and the global core last.
            Alert a = (Alert)sender;
            a.Pause();

            OnAlertFired(new AlertEventArgs(a));

            Core.GlobalCore.NotifyAlertRose(a);
        }

        /// <summary>
        /// Draws one horizontal line per price value. Lines come from the fixed second and third
        /// parameters when the alert supports and uses them, and from the trigger price of the four
        /// move alert types. Each line gets a fresh GUID key in a new AlertTag, and
        /// RemoveAlertFromChart and EditAlert later find lines by that key. Example: a channel
        /// alert with fixed values 10 and 20 gets two entries, 10 then 20, and EditAlert reads the
        /// first as FixedValue2.
        /// </summary>
        private void AddAlertToChart(SeriesAlert alert)
        {
            if (alert.IsStopped || alert.IsPaused)
                return;

            // Takes down the lines of any earlier Tag before it is replaced, so a repeated call
            // leaves no stale lines.
            RemoveAlertFromChart(alert);

            alert.Tag = new AlertTag();
          
            if(alert.SupportsParameter2 && alert.IsFixedValue2)
            {
                if(alert.FixedValue2.HasValue)
                {
                    alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), alert.FixedValue2.Value);
                }
            }

            if(alert.SupportsParameter3 && alert.IsFixedValue3)
            {
                if (alert.FixedValue3.HasValue)
                {
                    alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), alert.FixedValue3.Value);
                }
            }

            CastEx.IsOfType<MoveUpIndicatorAlert>(alert, a =>
            {
                if (a.TriggerPrice.HasValue)
                {
                    alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), a.TriggerPrice.Value);
                }
            });

            CastEx.IsOfType<MoveDownIndicatorAlert>(alert, a =>
            {
                if (a.TriggerPrice.HasValue)
                {
                    alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), a.TriggerPrice.Value);
                }
            });

            CastEx.IsOfType<MoveUpPercentIndicatorAlert>(alert, a =>
            {
                if (a.TriggerPrice.HasValue)
                {
                    alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), a.TriggerPrice.Value);
                }
            });

            CastEx.IsOfType<MoveDownPercentIndicatorAlert>(alert, a =>
            {
                if (a.TriggerPrice.HasValue)
                {
                    alert.Tag.LineStudyIdToPrice.Add(Guid.NewGuid().ToString(), a.TriggerPrice.Value);
                }
            });

            // Symbol alerts pass a null panel; any other alert needs a non-null Indicator here, or
            // this line throws.
            ChartPanel panel = alert.IsSymbolAlert ? null : alert.Indicator.WrappedIndicator.Panel;

            foreach (KeyValuePair<string, double> pair in alert.Tag.LineStudyIdToPrice)
            {
                // ConditionTypeToName must contain an entry for the alert's condition; each line
                // also carries the alert's ID.
                _chart.AddOrderHorizontalLine(pair.Key, pair.Value,
                    string.Format("       - price line for: {0} '{1}'", ConditionTypeToStringConverter.ConditionTypeToName[alert.Condition], alert.Name),
                    EHLineType.Alert, panel, alert.ID);
            }
        }

        /// <summary>
        /// Removes every line recorded in the alert's Tag and ignores a null alert; Tag is expected
        /// to have been set by AddAlertToChart.
        /// </summary>
        private void RemoveAlertFromChart(Alert a)
        {
            if (a == null)
                return;

            foreach (KeyValuePair<string, double> pair in a.Tag.LineStudyIdToPrice)
            {
                _chart.RemoveHorizontalLine(pair.Key, EHLineType.Alert);
            }
        }

        /// <summary>
        /// Clears _alerts while the collection handler is still attached, so any removal
        /// notification from Clear is still handled; only then are both handlers detached.
        /// </summary>
        public void Cleanup()
        {
            _alerts.ForEach(alert =>alert.Stop());
            _alerts.Clear();
            
            if (_indicatorManager != null)
            {
                ((INotifyCollectionChanged)_indicatorManager.Indicators).CollectionChanged -= OnIndicatorCollectionChanged;
            }
            _alerts.CollectionChanged -= AlertsOnCollectionChanged;
        }

        /// <summary>
        /// Recomputes the alert marker on the series behind the alert's indicator, using every
        /// alert now in _alerts that shares that series. Example: alerts named B and A on one
        /// series set IsAlertAttached and give a tooltip of the header line followed by A and B on
        /// separate lines. When no alert is left, the flag and tooltip are cleared. An alert
        /// without an indicator changes nothing.
        /// </summary>
        public void InvalidateSeries(SeriesAlert alert)
        {
            if (alert == null || alert.Indicator == null)
                return;

            Series series = alert.Indicator.WrappedIndicator.SeriesEntry.Series;
            List<Alert> l = _alerts.Where(p => p is SeriesAlert && ((SeriesAlert)p).Indicator != null && ((SeriesAlert)p).Indicator.WrappedIndicator != null && ((SeriesAlert) p).Indicator.WrappedIndicator.SeriesEntry.Series == series).ToList();

            if (l.Count > 0)
            {
                series.IsAlertAttached = true;

                List<string> n = l.Select(p => p.Name).ToList();
                n.Sort((a, b) => a.CompareTo(b));

                series.AlertToolTip = string.Format("Indicator Alert Name:{0}{1}", Environment.NewLine, string.Join(Environment.NewLine, n));
            }
            else
            {
                series.IsAlertAttached = false;
                series.AlertToolTip = string.Empty;
            }
        }
        #region Indicator Processing

        

        /// <summary>
        /// Applies a new price to one of the alert's chart lines. It first updates the Tag entry
        /// under the same key, then copies the price into the matching alert property. Where there
        /// are two bounds, the line's position among the Tag keys decides which one changes.
        /// Example: with keys k1 and k2, setting k2 to 25 sets UpperBound, or FixedValue3, to 25.
        /// </summary>
        public static void EditAlert(Alert alert, KeyValuePair<string, double> prevPrice, double newPrice)
        {
            alert.Tag.LineStudyIdToPrice[prevPrice.Key] = newPrice;

            if(alert is ChannelBaseAlert)
            {
                if(alert.Tag.LineStudyIdToPrice.Keys.ToList().IndexOf(prevPrice.Key) == 0)
                {
                    ((ChannelBaseAlert)alert).LowerBound = newPrice;
                }
                else
                {
                    ((ChannelBaseAlert)alert).UpperBound = newPrice;
                }
            }
            else if (!(alert is TimeAlert))
            {
                if (alert is PriceBaseAlert)
                {
                    ((PriceBaseAlert)alert).TriggerPrice = newPrice;
                }
                if (alert is MoveBaseAlert)
                {
                    ((MoveBaseAlert)alert).TriggerPrice = newPrice;
                }
            }

            // Crossing and price comparison indicator alerts keep the edited price in FixedValue2.
            if (alert is CrossingIndicatorAlert || alert is CrossingDownIndicatorAlert ||
                alert is CrossingUpIndicatorAlert)
            {
                ((SeriesAlert)alert).FixedValue2 = newPrice;
            }

            if (alert is PriceMoreIndicatorAlert || alert is PriceMoreEqualIndicatorAlert ||
                alert is PriceLessEqualIndicatorAlert || alert is PriceLessIndicatorAlert)
            {
                ((SeriesAlert) alert).FixedValue2 = newPrice;
            }

            // With both channel values fixed, the line's position picks FixedValue2 or
            // FixedValue3; with only one fixed, that one takes the price.
            if(alert is EnteringChannelIndicatorAlert || alert is ExitingChannelIndicatorAlert || alert is InsideChannelIndicatorAlert || alert is OutsideChannelIndicatorAlert)
            {
                if (((SeriesAlert) alert).IsFixedValue2 && ((SeriesAlert) alert).IsFixedValue3)
                {
                    if (alert.Tag.LineStudyIdToPrice.Keys.ToList().IndexOf(prevPrice.Key) == 0)
                    {
                        ((SeriesAlert) alert).FixedValue2 = newPrice;
                    }
                    else
                    {
                        ((SeriesAlert) alert).FixedValue3 = newPrice;
                    }
                }
                else if(((SeriesAlert) alert).IsFixedValue2)
                {
                    ((SeriesAlert) alert).FixedValue2 = newPrice;
                }
                else if(((SeriesAlert)alert).IsFixedValue3)
                {
                    ((SeriesAlert)alert).FixedValue3 = newPrice;
                }
            }
        }
        #endregion

        public string Name
        {
            get { return "Alerts"; }
        }

        public ReadOnlyObservableCollection<Alert> Alerts { get; private set; }

        #region Event Invokers

        protected virtual void OnAlertFired(AlertEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call can't leave a null delegate to invoke.
            var handler = AlertFired;
            if (handler != null) handler(this, e);
        }
        #endregion
    }
}
