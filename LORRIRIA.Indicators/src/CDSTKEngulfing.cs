/*
 * Detects bullish and bearish engulfing candles and shows them by coloring bars instead of
 * plotting values. FindEngulfing records the dates of matching bars. ColorEngulfing maps those
 * dates to the stroke colors of the main series for bullish bars and of the first twin for bearish
 * bars. It runs after each calculation and again whenever series properties change. The main and
 * twin value arrays are left all null.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public class CDSTKEngulfing : CustomCalculatedIndicator
    {
        /// <summary>
        /// FindEngulfing fills these lists and ColorEngulfing reads them; they are cleared and
        /// rebuilt on every calculation.
        /// </summary>
        private List<DateTime> _bullishEngulfingDates = new List<DateTime>();
        private List<DateTime> _bearishEngulfingDates = new List<DateTime>();

        public CDSTKEngulfing(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.CDSTKEngulfing)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            FindEngulfing(bars);
            ColorEngulfing();

            Twins[0].Values = new double?[bars.Count];
            return new double?[bars.Count];
        }

        private void FindEngulfing(List<BarData> bars)
        {
            // Parameter 1 chooses the rule: true compares the new close against the prior open
            // (the bodies), false against the prior high or low.
            var useBodies = (bool)((Indicator)WrappedIndicator).GetParameterValue(1);
            _bullishEngulfingDates.Clear();
            _bearishEngulfingDates.Clear();
            if (!useBodies)
            {
                for (int i = 1; i < bars.Count; i++)
                {
                    // A bullish match needs a falling prior bar, an open at or below its close and
                    // a close at or above its high. For example, a prior bar with open 10, close 9
                    // and high 10.5, followed by open 8.8 and close 10.6, matches. The bearish
                    // test mirrors this against the prior low.
                    if (bars[i - 1].Close < bars[i - 1].Open && bars[i].Open <= bars[i - 1].Close &&
                        bars[i].Close >= bars[i - 1].High)
                        _bullishEngulfingDates.Add(bars[i].Date);
                    else if (bars[i - 1].Close > bars[i - 1].Open && bars[i].Open >= bars[i - 1].Close &&
                             bars[i].Close <= bars[i - 1].Low)
                        _bearishEngulfingDates.Add(bars[i].Date);
                }
            }
            else
            {
                for (int i = 1; i < bars.Count; i++)
                {
                    // The new close only has to pass the prior open, so with the same prior bar a
                    // close of 10.2 already counts.
                    if (bars[i - 1].Close < bars[i - 1].Open && bars[i].Open <= bars[i - 1].Close &&
                        bars[i].Close >= bars[i - 1].Open)
                        _bullishEngulfingDates.Add(bars[i].Date);
                    else if (bars[i - 1].Close > bars[i - 1].Open && bars[i].Open >= bars[i - 1].Close &&
                             bars[i].Close <= bars[i - 1].Open)
                        _bearishEngulfingDates.Add(bars[i].Date);
                }
            }
        }

        internal override void OnSeriesPropertiesChanged(string propertyName)
        {
            ColorEngulfing();
            base.OnSeriesPropertiesChanged(propertyName);
        }

        private void ColorEngulfing()
        {
            // Each bar enters at most one list, so bearish writes never overwrite a bullish date.
            // A series that is hidden or not displayed contributes no colors.
            lock (BarColors)
            {
                BarColors.Clear();
                var bullishColor = ((Series)WrappedIndicator).StrokeColor;
                var bearishColor = ((Series)Twins[0].WrappedIndicator).StrokeColor;
                if (((Series)WrappedIndicator).Visible && ((Series)WrappedIndicator).DisplayIndicator)
                {
                    for (int i = 0; i < _bullishEngulfingDates.Count; i++)
                    {
                        BarColors[_bullishEngulfingDates[i]] = bullishColor;
                    }
                }
                if (((Series)Twins[0].WrappedIndicator).Visible && ((Series)Twins[0].WrappedIndicator).DisplayIndicator)
                {
                    for (int i = 0; i < _bearishEngulfingDates.Count; i++)
                    {
                        BarColors[_bearishEngulfingDates[i]] = bearishColor;
                    }
                }
            }
        }
    }
}
