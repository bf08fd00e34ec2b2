/*
 * Builds and edits symbol-based alerts on the chart from values the user selects, with each
 * Condition mapped to one alert type filled from the matching Selected fields. For a new alert,
 * changing the symbol or picking a price condition asks the core's data manager for the last quote
 * and seeds the price and channel bounds from it. For an existing alert, the constructor hands it
 * to the base and takes its symbol from it. For move alerts it also takes the bar interval and
 * periodicity, while SetAlertsValues copies the stored values back into the fields. Validate
 * checks that the fields the current condition needs are set, matching the .Value reads in
 * CreateAlert.
 */
using System;
using System.Linq;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    public class AddPriceAlertViewModel : AddAlertBaseViewModel
    {
        /// <summary>
        /// Taken from Core.GlobalCore and used only to request the last quote for the selected
        /// symbol.
        /// </summary>
        readonly Core _core;
        /// <summary>
        /// Bar interval and periodicity written onto move alerts; replaced by the edited alert's
        /// own values when it is a MoveBaseAlert.
        /// </summary>
        readonly int _interval;
        readonly EPeriodicity _periodicity;

        /// <summary>
        /// Hides the base property with a typed view; the cast throws InvalidCastException if the
        /// base holds an alert that is not a SymbolAlert.
        /// </summary>
        public new SymbolAlert Alert
        {
            get { return (SymbolAlert)base.Alert; }
        }

        public AddPriceAlertViewModel(int interval, EPeriodicity periodicity, SymbolAlert modifyModifiedAlert=null, double? price=null) : base(modifyModifiedAlert, price)
        {
            // Checked on the argument before an edited move alert may overwrite it, so a positive
            // interval must be passed even when editing.
            if(interval<=0) throw new ArgumentException();

            _interval = interval;
            _periodicity = periodicity;

            _core = Core.GlobalCore;

            if (modifyModifiedAlert != null) 
            {
                SelectedSymbol = modifyModifiedAlert.Symbol;
                // Only move alerts carry their own interval and periodicity; for other alerts the
                // constructor arguments stay.
                if (modifyModifiedAlert is MoveBaseAlert)
                {
                    var alert = (MoveBaseAlert)modifyModifiedAlert;
                    _interval = alert.Interval;
                    _periodicity = alert.Periodicity;
                }
            }
        }

        /// <summary>
        /// Each .Value read throws InvalidOperationException when that field is empty, so the
        /// fields Validate requires for the condition must be set first; a condition without a case
        /// throws NotImplementedException.
        /// </summary>
        protected override Alert CreateAlert()
        {
            SymbolAlert alert;
            switch (SelectedCondition)
            {
                case Condition.Crossing:
                    alert = new CrossingAlert{TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.CrossingUp:
                    alert = new CrossingUpAlert{TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.CrossingDown:
                    alert = new CrossingDownAlert{TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.More:
                    alert = new PriceMoreAlert{TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.MoreEqual:
                    alert = new PriceMoreEqualAlert {TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.Less:
                    alert = new PriceLessAlert{TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.LessEqual:
                    alert = new PriceLessEqualAlert{TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.Equal:
                    alert = new PriceEqualAlert {TriggerPrice = SelectedPrice.Value};
                    break;
                case Condition.EnteringChannel:
                    alert = new EnteringChannelAlert {UpperBound = SelectedUpperBound.Value, LowerBound = SelectedLowerBound.Value};
                    break;
                case Condition.ExitingChannel:
                    alert = new ExitingChannelAlert {UpperBound = SelectedUpperBound.Value, LowerBound = SelectedLowerBound.Value };
                    break;
                case Condition.InsideChannel:
                    alert = new InsideChannelAlert { UpperBound = SelectedUpperBound.Value, LowerBound = SelectedLowerBound.Value };
                    break;
                case Condition.OutsideChannel:
                    alert = new OutsideChannelAlert { UpperBound = SelectedUpperBound.Value, LowerBound = SelectedLowerBound.Value };
                    break;
                case Condition.MoveUp:
                    alert = new MoveUpAlert { PriceDelta = SelectedPriceDelta.Value, ExpiryBarsAmount = SelectedBarsExpiry.Value, Interval = _interval, Periodicity = _periodicity};
                    break;
                case Condition.MoveDown:
                    alert = new MoveDownAlert { PriceDelta = SelectedPriceDelta.Value, ExpiryBarsAmount = SelectedBarsExpiry.Value, Interval = _interval, Periodicity = _periodicity };
                    break;
                case Condition.MoveUpPercent:
                    // The percent is stored as a ratio, so an input of 5 gives a PriceRatio of
                    // 0.05.
                    alert = new MoveUpPercentAlert { PriceRatio = SelectedPricePercent.Value / 100, ExpiryBarsAmount = SelectedBarsExpiry.Value, Interval = _interval, Periodicity = _periodicity };
                    break;
                case Condition.MoveDownPercent:
                    alert = new MoveDownPercentAlert { PriceRatio = SelectedPricePercent.Value / 100, ExpiryBarsAmount = SelectedBarsExpiry.Value, Interval = _interval, Periodicity = _periodicity };
                    break;
                case Condition.Time:
                    alert = new TimeAlert() { DateUtc = SelectedDateUtc };
                    break;
                default:
                    throw new NotImplementedException();
            }

            alert.Symbol = SelectedSymbol;
            return alert;
        }

        /// <summary>
        /// Checks run in order and stop at the first type that matches, so an alert matching more
        /// than one branch gets only the earlier branch's values; any other type leaves the fields
        /// unchanged.
        /// </summary>
        public override void SetAlertsValues(Alert modifiedAlert)
        {
            if (modifiedAlert is PriceBaseAlert)
            {
                var alert = (PriceBaseAlert)modifiedAlert;
                SelectedPrice = alert.TriggerPrice;
                return;
            }

            if (modifiedAlert is CrossingBaseAlert)
            {
                var alert = (CrossingBaseAlert)modifiedAlert;
                SelectedPrice = alert.TriggerPrice;
                return;
            }

            if (modifiedAlert is TimeAlert)
            {
                var alert = (TimeAlert) modifiedAlert;
                SelectedDateUtc = alert.DateUtc;
                return;
            }

            if (modifiedAlert is ChannelBaseAlert)
            {
                var alert = (ChannelBaseAlert)modifiedAlert;
                SelectedUpperBound = alert.UpperBound;
                SelectedLowerBound = alert.LowerBound;
                return;
            }

            if (modifiedAlert is MoveUpAlert)
            {
                var alert = (MoveUpAlert) modifiedAlert;
                SelectedPriceDelta = alert.PriceDelta;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
                return;
            }

            if (modifiedAlert is MoveDownAlert)
            {
                var alert = (MoveDownAlert)modifiedAlert;
                SelectedPriceDelta = alert.PriceDelta;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
                return;
            }

            if (modifiedAlert is MoveUpPercentAlert)
            {
                var alert = (MoveUpPercentAlert)modifiedAlert;
                // Reverses the division in CreateAlert, so a ratio of 0.05 shows as 5.
                SelectedPricePercent = alert.PriceRatio * 100;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
                return;
            }

            if (modifiedAlert is MoveDownPercentAlert)
            {
                var alert = (MoveDownPercentAlert)modifiedAlert;
                SelectedPricePercent = alert.PriceRatio * 100;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
                return;
            }
        }

        /// <summary>
        /// Fills in a price only for a new alert that has a symbol and no price yet, so a price
        /// already entered or loaded from an edited alert is not replaced.
        /// </summary>
        private void InvalidatePrice()
        {
            if (IsModification) return;
            if (string.IsNullOrEmpty(SelectedSymbol)) return;

            if (SelectedPrice.HasValue) return;

            // The quote arrives in GetLastQuoteCallback, which sets the price and both bounds.
            _core.DataManager.ResendLastQuote(SelectedSymbol, GetLastQuoteCallback);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // A condition change refreshes the price only for conditions in PriceConditions, while
            // a symbol change always tries.
            if (propertyName == SelectedConditionPropertyName)
            {
                if (PriceConditions.Contains(SelectedCondition))
                {
                    InvalidatePrice();
                }
            }
            else if (propertyName == SelectedSymbolPropertyName)
            {
                InvalidatePrice();
            }
        }

        void GetLastQuoteCallback(QuoteData quote)
        {
            SelectedPrice = quote.Price;
            // Both channel bounds get the same quote price, so Validate rejects channel conditions
            // until the bounds are moved apart.
            SelectedUpperBound = quote.Price;
            SelectedLowerBound = quote.Price;
        }

        public override bool Validate()
        {
            if (!base.Validate() || String.IsNullOrEmpty(SelectedSymbol)) return false;

            // Channel conditions need both bounds, with the lower strictly below the upper: 10 and
            // 10 fails, while 9 and 10 passes.
            if (SelectedCondition == Condition.EnteringChannel || SelectedCondition == Condition.ExitingChannel || 
                SelectedCondition == Condition.InsideChannel || SelectedCondition == Condition.OutsideChannel)
            {
                if (!SelectedLowerBound.HasValue || !SelectedUpperBound.HasValue) return false;
                if (SelectedLowerBound >= SelectedUpperBound) return false;
            }
            else if (SelectedCondition == Condition.MoveDown || SelectedCondition == Condition.MoveUp)
            {
                if (!SelectedPriceDelta.HasValue || !SelectedBarsExpiry.HasValue) return false;
            }
            else if (SelectedCondition == Condition.MoveDownPercent || SelectedCondition == Condition.MoveUpPercent)
            {
                if (!SelectedPricePercent.HasValue || !SelectedBarsExpiry.HasValue) return false;
            }
            else if (SelectedCondition == Condition.Time)
            {
            }
            else if (!SelectedPrice.HasValue) 
                return false;

            // Time conditions add no check, and every remaining condition, such as the price and
            // crossing ones, gets here only with SelectedPrice set.
            return true;
        }
    }
}
