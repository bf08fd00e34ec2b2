/*
 * Watches a main series, either a symbol's live data or the last value of an indicator, and
 * optionally compares it with a second and third operand, each a fixed number or another
 * indicator's last value. InternalStart checks the setup, clears cached values and subscribes to
 * the needed events, while Stop and Pause unsubscribe them. Each event handler updates the cached
 * previous values and calls the virtual hooks OnNewData and OnValuesChanged, which subclasses
 * override to evaluate the condition. The second and third operands are passed through GetBounds,
 * so when both exist they arrive ordered as lower then upper bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LORRIRIA.Indicators;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class SeriesAlert : Alert
    {
        /// <summary>
        /// Conditions that take a second operand, checked by SupportsParameter2: crossing and
        /// comparison conditions need one operand, and channel conditions need one edge of the
        /// channel.
        /// </summary>
        public static readonly HashSet<Condition> SupportValueOrSeriesParam2 = new HashSet<Condition>
        {
            Condition.Crossing,
            Condition.CrossingUp,
            Condition.CrossingDown,
            Condition.More,
            Condition.MoreEqual,
            Condition.Less,
            Condition.LessEqual,
            Condition.Equal,
            // channel
            Condition.EnteringChannel,
            Condition.ExitingChannel,
            Condition.InsideChannel,
            Condition.OutsideChannel,
        };

        /// <summary>
        /// Only the channel conditions take a third operand, which is the other edge of the
        /// channel.
        /// </summary>
        public static readonly HashSet<Condition> SupportValueOrSeriesParam3 = new HashSet<Condition>
        {
            // channel
            Condition.EnteringChannel,
            Condition.ExitingChannel,
            Condition.InsideChannel,
            Condition.OutsideChannel,
        };

        /// <summary>
        /// Main value from the previous update, passed as previousValue to OnValuesChanged before
        /// it is replaced with the newest value.
        /// </summary>
        private double? _mainPreviousPrice;
        /// <summary>
        /// Main value one step older than _mainPreviousPrice. The second and third indicator
        /// handlers use it because by then _mainPreviousPrice already holds the newest main value.
        /// </summary>
        private double? _main2PreviousPrice;
        /// <summary>
        /// Current second operand, either the fixed value or Indicator2's last value; it is null
        /// after a canceled calculation.
        /// </summary>
        protected double? _2PreviousLastPrice;
        protected double? _3PreviousLastPrice;

        public ISymbolSource SymbolSource { get; set; }
        public CustomIndicator Indicator { get; set; }
        public CustomIndicator Indicator2 { get; set; }
        public CustomIndicator Indicator3 { get; set; }

        [DataMember]
        public string Symbol { get; set; }
        [DataMember]
        public bool IsSymbolAlert { get; set; }
        [DataMember]
        public string IndicatorSeriesName { get; set; }
        [DataMember]
        public string IndicatorSeriesName2 { get; set; }
        [DataMember]
        public string IndicatorSeriesName3 { get; set; }
        [DataMember]
        public double? FixedValue2 { get; set; }
        [DataMember]
        public bool IsFixedValue2 { get; set; }
        public bool SupportsParameter2
        {
            get { return SupportValueOrSeriesParam2.Contains(Condition); }
        }
        [DataMember]
        public double? FixedValue3 { get; set; }
        [DataMember]
        public bool IsFixedValue3 { get; set; }
        public bool SupportsParameter3
        {
            get { return SupportValueOrSeriesParam3.Contains(Condition); }
        }

        /// <summary>
        /// Returns false with _startErrorMessage set when the main source or a required fixed value
        /// is missing; otherwise it wires up events and seeds the previous main value.
        /// </summary>
        protected override bool InternalStart()
        {
            if (!base.InternalStart())
                return false;

            // Clearing the caches keeps a restarted alert from comparing against values left over
            // from an earlier run.
            _mainPreviousPrice = null;
            _main2PreviousPrice = null;
            _2PreviousLastPrice = null;
            _3PreviousLastPrice = null;

            if (IsSymbolAlert)
            {
                if (SymbolSource == null)
                {
                    _startErrorMessage = "Source for symbol is undefined";
                    return false;
                }

                SymbolSource.DataChanged += SymbolSeriesOnDataChanged;
                SymbolSource.Start(Symbol);
            }
            else
            {
                if (Indicator == null)
                {
                    _startErrorMessage = "Indicator is undefined";
                    return false;
                }

                Indicator.Calculated += IndicatorOnCalculated;
            }

            // A fixed operand needs an actual number, because FixedValue2.Value is read unguarded
            // further down.
            if (SupportsParameter2 && IsFixedValue2)
            {
                if (FixedValue2 == null)
                {
                    _startErrorMessage = "Second value is undefined";
                    return false;
                }
            }

            if (SupportsParameter3 && IsFixedValue3)
            {
                if (FixedValue3 == null)
                {
                    _startErrorMessage = "Third value is undefined";
                    return false;
                }
            }

            if (SupportsParameter2)
            {
                if (IsFixedValue2)
                {
                    _2PreviousLastPrice = FixedValue2.Value;
                }
                else
                {
                    Indicator2.Calculated += Indicator2OnCalculated;
                }
            }

            if (SupportsParameter3)
            {
                if (IsFixedValue3)
                {
                    _3PreviousLastPrice = FixedValue3.Value;
                }
                else
                {
                    Indicator3.Calculated += Indicator3OnCalculated;
                }
            }

            // Seeds the previous main value from the current data so the first live update has
            // something to compare against; wasNewRecordAdded is false because no new record
            // arrived.
            double? last = TryGetPreviousPrice();
            _mainPreviousPrice = last;
            OnNewData(last, wasNewRecordAdded: false);

            return true;
        }

        private void SymbolSeriesOnDataChanged(object sender, ModulusFE.DataChangedEventArgs e)
        {
            // Updates that arrive while the alert is stopped or paused are dropped.
            if (IsStopped || IsPaused)
                return;

            // With the NewCandle trigger, only updates that open a new bar are evaluated and ticks
            // inside a bar are ignored.
            if (Trigger == Trigger.NewCandle && !e.IsNewBar)
                return;

            ProcessMainIndicatorOrSymbol(e.Value, e.IsNewBar);
        }

        private void IndicatorOnCalculated(object sender, CalculatedEventArgs e)
        {
            if (Trigger == Trigger.NewCandle && !e.WasRecordAdded)
                return;

            var values = e.Values;
            if (values == null)
            {
                // calculation was canceled, because some other indicator calculated and new calculation was started
                _main2PreviousPrice = _mainPreviousPrice;
                // Shifting moves the last known value into the older slot and marks the current
                // value as unknown, so the next update compares against null.
                _mainPreviousPrice = null;
                return;
            }

            ProcessMainIndicatorOrSymbol(values.LastOrDefault(), e.WasRecordAdded);
        }

        /// <summary>
        /// Detaches every handler and stops the symbol source; the null checks let an alert that
        /// was only partly configured be stopped.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            if (Indicator != null)
                Indicator.Calculated -= IndicatorOnCalculated;
            if (SymbolSource != null)
            {
                SymbolSource.DataChanged -= SymbolSeriesOnDataChanged;
                SymbolSource.Stop();
            }
            if (Indicator2 != null)
                Indicator2.Calculated -= Indicator2OnCalculated;
            if (Indicator3 != null)
                Indicator3.Calculated -= Indicator3OnCalculated;
        }

        /// <summary>
        /// Pause releases the same subscriptions as Stop, and InternalStart subscribes them again.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            if (Indicator != null)
                Indicator.Calculated -= IndicatorOnCalculated;
            if (SymbolSource != null)
            {
                SymbolSource.DataChanged -= SymbolSeriesOnDataChanged;
                SymbolSource.Stop();
            }
            if (Indicator2 != null)
                Indicator2.Calculated -= Indicator2OnCalculated;
            if (Indicator3 != null)
                Indicator3.Calculated -= Indicator3OnCalculated;
        }

        /// <summary>
        /// Evaluates a new main value against the current operands. For example, with a fixed
        /// second value of 100 and a third indicator at 90, GetBounds(100, 90) gives (90, 100) and
        /// the hook receives (previous main, last, 90, 100).
        /// </summary>
        private void ProcessMainIndicatorOrSymbol(double? last, bool wasRecordAdded)
        {
            OnNewData(last, wasRecordAdded);

            double? previous2 = null;
            double? previous3 = null;

            if (SupportsParameter2)
                previous2 = IsFixedValue2 ? FixedValue2.Value : _2PreviousLastPrice;
            if (SupportsParameter3)
                previous3 = IsFixedValue3 ? FixedValue3.Value : _3PreviousLastPrice;

            // If either operand is null, both are passed on unordered, exactly as they are.
            Tuple<double?, double?> valueMaxMin = GetBounds(previous2, previous3);

            previous2 = valueMaxMin.Item1;
            previous3 = valueMaxMin.Item2;

            OnValuesChanged(_mainPreviousPrice, last, previous2, previous3);

            // The shift happens after the hook so OnValuesChanged sees the old previous value and
            // not the new one.
            _main2PreviousPrice = _mainPreviousPrice;
            _mainPreviousPrice = last;
        }

        /// <summary>
        /// Handles a change in the second operand while the main value stays the same, so it
        /// evaluates the main pair (_main2PreviousPrice, _mainPreviousPrice) against the new
        /// operand.
        /// </summary>
        private void Indicator2OnCalculated(object sender, CalculatedEventArgs e)
        {
            if (Trigger == Trigger.NewCandle && !e.WasRecordAdded)
                return;

            var values = e.Values;
            if (values == null)
            {
                // calculation was canceled, because some other indicator calculated and new calculation was started
                _2PreviousLastPrice = null;
                return;
            }

            // OnNewData receives the second indicator's value here, not a main-series value.
            OnNewData(values.LastOrDefault(), e.WasRecordAdded);

            double? indValue = values.LastOrDefault();

            Tuple<double?, double?> valueMaxMin = GetBounds(indValue, _3PreviousLastPrice);

            OnValuesChanged(_main2PreviousPrice, _mainPreviousPrice, valueMaxMin.Item1, valueMaxMin.Item2);

            // Stored after the hook so later main updates use it as the second operand.
            _2PreviousLastPrice = indValue;
        }

        /// <summary>
        /// When both inputs are present it returns (min, max); for example (5, 3) becomes (3, 5).
        /// When either is null the inputs come back unchanged in the order given.
        /// </summary>
        public Tuple<double?, double?> GetBounds(double? value1, double? value2)
        {
            if (value1 != null && value2 != null)
            {
                double? valueMin = Math.Min(value1.Value, value2.Value);
                double? valueMax = Math.Max(value1.Value, value2.Value);
                return new Tuple<double?, double?>(valueMin, valueMax);
            }
            return new Tuple<double?, double?>(value1, value2);
        }

        private void Indicator3OnCalculated(object sender, CalculatedEventArgs e)
        {
            if (Trigger == Trigger.NewCandle && !e.WasRecordAdded)
                return;

            var values = e.Values;
            if (values == null)
            {
                // calculation was canceled, because some other indicator calculated and new calculation was started
                _3PreviousLastPrice = null;
                return;
            }

            OnNewData(values.LastOrDefault(), e.WasRecordAdded);

            double? indValue = values.LastOrDefault();

            // Mirrors the second-indicator handler: the cached second operand is paired with the
            // new third value.
            Tuple<double?, double?> valueMaxMin = GetBounds(_2PreviousLastPrice, indValue);

            OnValuesChanged(_main2PreviousPrice, _mainPreviousPrice, valueMaxMin.Item1, valueMaxMin.Item2);

            // Kept so main-series updates and second-indicator updates use it as the third
            // operand.
            _3PreviousLastPrice = indValue;
        }

        /// <summary>
        /// Hook for subclasses; the base implementation does nothing.
        /// </summary>
        protected virtual void OnNewData(double? last, bool wasNewRecordAdded)
        {
        }

        /// <summary>
        /// Hook that receives the previous and current main values and the ordered operands;
        /// subclasses evaluate the condition here.
        /// </summary>
        protected virtual void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
        }

        /// <summary>
        /// For a symbol alert it returns SymbolSource.LastValue; for an indicator it returns the
        /// last calculated value, or null when there are no values yet.
        /// </summary>
        public double? TryGetPreviousPrice()
        {
            if (IsSymbolAlert)
                return SymbolSource.LastValue;

            var values = Indicator.Values;
            if (values == null || values.Length == 0)
                return null;

            return values.LastOrDefault();
        }
    }
}
