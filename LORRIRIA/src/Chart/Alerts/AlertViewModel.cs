/*
 * Wraps one Alert for display in an alert list, turning its type, prices, series, chart and
 * trading action into bindable text properties that raise change notifications. The constructor
 * reads every displayed value from the alert once and subscribes to its status, cooldown and
 * line-study events so that IsStopped, IsFrequencyCooldawn and Series follow later changes. The
 * static helpers look up the chart container that owns an alert. Cleanup detaches the same three
 * handlers the constructor attached, so the two must stay paired whenever a subscription is added
 * or removed.
 */
using System;
using System.Text.RegularExpressions;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts.IndicatorAlerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;

namespace LORRIRIA.Chart.Alerts
{
    public class AlertViewModel : ViewModelBase
    {
        /// <summary>
        /// Standard .NET custom numeric format: digit grouping, at least one integer digit and up
        /// to five decimals with trailing zeros dropped, so 1234.5 gives "1,234.5" and 0.123456
        /// gives "0.12346" under a culture that uses comma grouping and a dot separator.
        /// </summary>
        private const string PriceFormat = "#,#,#,0.#####";

        #region Properties

        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        string _comment;
        public string Comment
        {
            get { return _comment; }
            set
            {
                if (value == _comment) return;
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Local time at which this view model was built, set in the constructor; it is separate
        /// from the alert's own CreationDateUtc.
        /// </summary>
        public DateTime Date { get; set; } 

        string _series;
        public string Series
        {
            get { return _series; }
            private set
            {
                if (value == _series) return;
                _series = value;
                OnPropertyChanged("Series");
            }
        }

        string _chartName;
        public string ChartName
        {
            get { return _chartName; }
            set
            {
                if (value == _chartName) return;
                _chartName = value;
                OnPropertyChanged("ChartName");
            }
        }

        bool _isStopped;
        public bool IsStopped
        {
            get { return _isStopped; }
            set
            {
                if (value == _isStopped) return;
                _isStopped = value;
                OnPropertyChanged("IsStopped");
            }
        }

        string _conditionPrices;
        public string ConditionPrices
        {
            get { return _conditionPrices; }
            set
            {
                if (_conditionPrices == value) return;
                _conditionPrices = value;
                OnPropertyChanged("ConditionPrices");
            }
        }

        double _triggeredPrice;
        public double TriggeredPrice
        {
            get { return _triggeredPrice; }
            set
            {
                if (_triggeredPrice == value) return;
                _triggeredPrice = value;
                OnPropertyChanged("CurrentPrice");
            }
        }

        Alert _alert;
        public Alert Alert
        {
            get { return _alert; }
            set
            {
                if (Equals(value, _alert)) return;
                _alert = value;
                OnPropertyChanged("Alert");
            }
        }

        public Condition Condition
        {
            get { return Alert.Condition; }
        }

        /// <summary>
        /// Label for the alert's kind: any ObjectBaseAlert is "Object", a SeriesAlert with a
        /// non-blank IndicatorSeriesName is "Indicator", and every other alert, including a
        /// SeriesAlert without that name, is "Price".
        /// </summary>
        public string Type
        {
            get
            {
                if (Alert is ObjectBaseAlert)
                    return "Object";
                if (Alert is SeriesAlert)
                {
                    if (!string.IsNullOrWhiteSpace(((SeriesAlert)Alert).IndicatorSeriesName))
                        return "Indicator";
                    return "Price";
                }
                return "Price";
            }
        }


        bool _isFrequencyCooldawn;
        public bool IsFrequencyCooldawn
        {
            get { return _isFrequencyCooldawn; }
            set
            {
                if (value == _isFrequencyCooldawn) return;
                _isFrequencyCooldawn = value;
                OnPropertyChanged("IsFrequencyCooldawn");
            }
        }

        string _action;
        public string Action
        {
            get { return _action; }
            set
            {
                if (value == _action) return;
                _action = value;
                OnPropertyChanged("Action");
            }
        }

        string _actionDescription;
        public string ActionDescription
        {
            get { return _actionDescription; }
            set
            {
                if (value == _actionDescription) return;
                _actionDescription = value;
                OnPropertyChanged("ActionDescription");
            }
        }

        DateTime _creationDateUtc;
        public DateTime CreationDateUtc
        {
            get { return _creationDateUtc; }
            set
            {
                // Unlike the other setters there is no equality check, so assigning the same value
                // still raises a notification.
                _creationDateUtc = value;
                OnPropertyChanged("CreationDateUtc");
            }
        }

        public object Tag { get; set; }
        public Guid Guid { get; private set; }

        #endregion

        /// <summary>
        /// Fills every displayed property from the alert in a fixed order. Several blocks assign
        /// ConditionPrices and TriggeredPrice one after another, so whichever block applies last
        /// determines the final text. The indicator and object blocks near the end therefore take
        /// precedence over the earlier base-class casts.
        /// </summary>
        public AlertViewModel(Alert alert, Guid guid)
        {
            Guid = guid;

            // Alert must be assigned before Name, Comment and IsStopped are read, because those
            // lines go through the Alert property.
            Alert = alert;
            Name = Alert.Name;

            // Handlers are attached before the initial IsFrequencyCooldawn and IsStopped values
            // are copied; the same handlers are removed in Cleanup.
            alert.StatusChanged += AlertOnStatusChanged;
            alert.FrequencyCooldown += AlertOnFrequencyCooldown;

            alert.IsOfType<ObjectBaseAlert>(a =>
                                                {
                                                    a.LineStudyChanged += AOnLineStudyChanged;
                                                });

            IsFrequencyCooldawn = alert.IsFrequencyCooldown;
            IsStopped = Alert.IsStopped;

            Comment = Alert.Comment;

            Date = DateTime.Now;

            Action = GetInitialActionDescription(alert);

            var priceAlert = Alert as PriceBaseAlert;
            if (priceAlert != null)
            {
                ConditionPrices = priceAlert.TriggerPrice.ToString(PriceFormat);
                TriggeredPrice = priceAlert.TriggeredPrice;
            }

            var channelAlert = Alert as ChannelBaseAlert;
            if (channelAlert != null)
            {
                // A channel shows both bounds joined by " - ", for example "1.1 - 1.2".
                ConditionPrices = channelAlert.LowerBound.ToString(PriceFormat) + " - " + channelAlert.UpperBound.ToString(PriceFormat);
                TriggeredPrice = channelAlert.TriggeredPrice;
            }

            var crossingAlert = Alert as CrossingBaseAlert;
            if (crossingAlert != null)
            {
                ConditionPrices = crossingAlert.TriggerPrice.ToString(PriceFormat);
                TriggeredPrice = crossingAlert.TriggeredPrice;
            }

            var moveAlert = Alert as MoveBaseAlert;
            if (moveAlert != null)
            {
                ConditionPrices = moveAlert.TriggerPrice.ToString(PriceFormat);
                TriggeredPrice = moveAlert.TriggeredPrice;
            }

            CreationDateUtc = alert.CreationDateUtc;

            Series = GetSeriesDescription(alert);
            ChartName = GetChartDescription(alert);

            // Indicator alerts compare against a second value, and channel variants also against a
            // third. Each of these values is shown either as a formatted fixed number or as the
            // name of an indicator, which replaces any price text set by the casts above.
            Alert.IsOfType<CrossingIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<CrossingUpIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<CrossingDownIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<PriceMoreIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<PriceMoreEqualIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<PriceLessIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<PriceLessEqualIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<PriceEqualIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<EnteringChannelIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a) + " - " + GetValue3Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<ExitingChannelIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a) + " - " + GetValue3Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<InsideChannelIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a) + " - " + GetValue3Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<OutsideChannelIndicatorAlert>(a =>
            {
                ConditionPrices = GetValue2Condition(a) + " - " + GetValue3Condition(a);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<MoveUpIndicatorAlert>(a =>
            {
                // TriggerPrice is nullable here; when it has no value, ConditionPrices keeps
                // whatever an earlier step set, or stays null.
                if (a.TriggerPrice.HasValue)
                    ConditionPrices = a.TriggerPrice.Value.ToString(PriceFormat);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<MoveDownIndicatorAlert>(a =>
            {
                if (a.TriggerPrice.HasValue)
                    ConditionPrices = a.TriggerPrice.Value.ToString(PriceFormat);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<MoveUpPercentIndicatorAlert>(a =>
            {
                if (a.TriggerPrice.HasValue)
                    ConditionPrices = a.TriggerPrice.Value.ToString(PriceFormat);
                TriggeredPrice = a.TriggeredPrice;
            })
            .IsOfType<MoveDownPercentIndicatorAlert>(a =>
            {
                if (a.TriggerPrice.HasValue)
                    ConditionPrices = a.TriggerPrice.Value.ToString(PriceFormat);
                TriggeredPrice = a.TriggeredPrice;
            });

            // This runs last, so an object alert always ends up showing its own trigger price and
            // triggered price.
            Alert.IsOfType<ObjectBaseAlert>(baseAlert =>
            {
                TriggeredPrice = baseAlert.TriggeredPrice;
                ConditionPrices = baseAlert.TriggerPrice.ToString(PriceFormat);
            });

        }

        /// <summary>
        /// Raises a CreationDateUtc notification without changing the value, so bound views re-read
        /// and re-render the date.
        /// </summary>
        public void InvalidateCreationDate()
        {
            OnPropertyChanged("CreationDateUtc");
        }

        /// <summary>
        /// Picks the text for the Series column. A SymbolAlert or a symbol-based SeriesAlert gives
        /// its Symbol, and an indicator-based SeriesAlert gives its indicator's Name. An
        /// ObjectBaseAlert gives its line study's class name split into words. The result stays
        /// null when nothing matches or the needed indicator or line study is null.
        /// </summary>
        public static string GetSeriesDescription(Alert alert)
        {
            string series = null;

            alert.IsOfType<SymbolAlert>(a =>
            {
                series = a.Symbol;
            })
            .IsOfType<SeriesAlert>(a =>
            {
                if (a.IsSymbolAlert)
                {
                    series = a.Symbol;
                }
                else
                {
                    if (a.Indicator != null)
                    {
                        series = a.Indicator.Name;
                    }
                }
            })
            .IsOfType<ObjectBaseAlert>(a =>
            {
                if (a.LineStudy != null)
                {
                    // The runtime type name is used as the label, so a class named TrendLine is
                    // shown as "Trend Line".
                    var name = a.LineStudy.GetType().Name;
                    series = SplitCamelCase(name);
                }
            });


            return series;
        }

        /// <summary>
        /// Returns the title of the chart that holds the alert, or the literal "None" when no
        /// container is found for it.
        /// </summary>
        public static string GetChartDescription(Alert alert)
        {
            var container = Core.GlobalCore.GetChartContainerForAlert(alert);
            if (container == null)
                return "None";

            return container.GetChartTitle();
        }

        /// <summary>
        /// Returns the symbol of the alert's chart, or an empty string when no container is found
        /// for it.
        /// </summary>
        public static string GetChartSymbol(Alert alert)
        {
            var container = Core.GlobalCore.GetChartContainerForAlert(alert);
            if (container == null)
                return string.Empty;

            return container.Symbol;
        }

        /// <summary>
        /// Adds the copy to the chart that holds the original, so a duplicated alert lands on the
        /// same chart; nothing happens when the original has no container.
        /// </summary>
        public static void AddAlert(Alert alertOrig, Alert alertCopy)
        {
            var container = Core.GlobalCore.GetChartContainerForAlert(alertOrig);
            if (container != null)
                container.AddAlert(alertCopy);
        }

        /// <summary>
        /// The sender is cast to Alert and its description is rebuilt, so Series follows a line
        /// study that is replaced after construction.
        /// </summary>
        private void AOnLineStudyChanged(object sender, EventArgs eventArgs)
        {
            Series = GetSeriesDescription((Alert)sender);
        }

        /// <summary>
        /// Depends on FixedValue3 holding a value whenever IsFixedValue3 is true, and on Indicator3
        /// being set otherwise.
        /// </summary>
        private static string GetValue3Condition(SeriesAlert a)
        {
            string value;

            if (a.IsFixedValue3)
            {
                value = a.FixedValue3.Value.ToString(PriceFormat);
            }
            else
            {
                value = a.Indicator3.Name;
            }
            return value;
        }

        /// <summary>
        /// Same rule as the third value: a formatted fixed number, such as "1.2345", when
        /// IsFixedValue2 is true, and otherwise the name of Indicator2.
        /// </summary>
        private static string GetValue2Condition(SeriesAlert a)
        {
            string value;
            if (a.IsFixedValue2)
            {
                value = a.FixedValue2.Value.ToString(PriceFormat);
            }
            else
            {
                value = a.Indicator2.Name;
            }
            return value;
        }

        /// <summary>
        /// Reads the flag from the alert itself rather than from the event arguments.
        /// </summary>
        private void AlertOnFrequencyCooldown(object sender, EventArgs eventArgs)
        {
            IsFrequencyCooldawn = Alert.IsFrequencyCooldown;
        }

        /// <summary>
        /// Reads the stopped state from the alert itself rather than from the event arguments.
        /// </summary>
        private void AlertOnStatusChanged(object sender, EventArgs eventArgs)
        {
            IsStopped = Alert.IsStopped;
        }

        /// <summary>
        /// Insert spaces in the proper places of a camel or pascal case string
        /// </summary>
        /// <param name="str">String to be modified</param>
        /// <returns>New spaced string</returns>
        public static string SplitCamelCase(string str)
        {
            var r = new Regex(@"
                (?<=[A-Z])(?=[A-Z][a-z]) |
                 (?<=[^A-Z])(?=[A-Z]) |
                 (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);
            return r.Replace(str, " ");
        }

        /// <summary>
        /// Detaches the handlers added in the constructor. Without this step the alert's events
        /// would keep referencing this view model after it leaves the list.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (Alert != null)
            {
                Alert.StatusChanged -= AlertOnStatusChanged;
                Alert.FrequencyCooldown -= AlertOnFrequencyCooldown;

                Alert.IsOfType<ObjectBaseAlert>(a =>
                                                    {
                                                        a.LineStudyChanged -= AOnLineStudyChanged;
                                                    });
            }
        }

        /// <summary>
        /// Called once a trading action's outcome is known: it replaces the provisional "Sent..."
        /// with "Buy", "Sell" or "Close" on success, or with "Failed" otherwise.
        /// </summary>
        public void UpdateTradingAction(bool isSucceeded)
        {
            if (isSucceeded)
            {
                Action = GetActionDescription(Alert);
            }
            else
            {
                Action = "Failed";
            }
        }

        /// <summary>
        /// Gives the provisional action text: "Sent..." for an OpenOrderAction that has an Order,
        /// or for a ClosePositionAction, and "None" in every other case, including no trading
        /// action at all.
        /// </summary>
        string GetInitialActionDescription(Alert alert)
        {
            if (alert.TradingAction == null)
                return "None";

            {
                var action = alert.TradingAction as OpenOrderAction;
                if (action != null)
                {
                    if (action.Order == null)
                        return "None";
                }
            }
            {
                var action = alert.TradingAction as OpenOrderAction;
                if (action != null)
                {
                    if (action.Order != null)
                        return "Sent...";
                }
            }

            if (alert.TradingAction is ClosePositionAction)
                return "Sent...";

            return "None";
        }

        /// <summary>
        /// Follows the same cases as GetInitialActionDescription but returns the final wording once
        /// the action has succeeded.
        /// </summary>
        string GetActionDescription(Alert alert)
        {
            if (alert.TradingAction == null)
                return "None";

            {
                var action = alert.TradingAction as OpenOrderAction;
                if (action != null)
                {
                    if (action.Order == null)
                        return "None";
                }
            }
            {
                var action = alert.TradingAction as OpenOrderAction;
                if (action != null)
                {
                    // Any side other than EOrderSide.Buy is shown as "Sell".
                    if (action.Order != null)
                        return action.Order.Side != EOrderSide.Buy ? "Sell" : "Buy";
                }
            }

            if (alert.TradingAction is ClosePositionAction)
                return "Close";

            return "None";
        }
    }
}
