/*
 * Builds a trend line from the bar history and splits it into two coloured line series, one for
 * bars priced below the line and one for bars at or above it. Each bar's OHLC mean and a running
 * smoothed value are turned into EMAs, and the trend is the mean of those two EMAs. The main
 * result and Twins[0] are left all-null, while Twins[1] and Twins[2] carry the two halves of the
 * line. ChangeColor rebuilds BarColors from those two twin arrays, so it must run after they are
 * assigned. It is called again on Update and on series property changes.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using ModulusFE;
using System.Windows.Media;


namespace LORRIRIA.Indicators
{
    public class TrendFinder : CustomCalculatedIndicator
    {
        public TrendFinder(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TrendFinder)
        {

        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            IndicatorManager.StockChartX.BarBrush(DateTime.Now, Brushes.Red);

            // Parameters 1 and 2 are the EMA periods for the OHLC averages and for the smoothed
            // series; parameter 0 is not read here.
            int averageEmaPeriod = ParamInt(1);
            int smoothedEmaPeriod = ParamInt(2);

            int numBars = bars.Count;
            // With no bars, every series gets a zero-length array and the method returns early, so
            // the bars[0] reads below are never reached on empty input.
            if (bars.Count == 0)
            {
                Twins[1].Values = new double?[bars.Count];
                Twins[2].Values = new double?[bars.Count];
                Twins[0].Values = new double?[bars.Count];
                return new double?[numBars];
            }

            double?[] averages = new double?[numBars];
            double?[] smoothedAverages = new double?[numBars];

            averages[0] = (bars[0].Open + bars[0].High + bars[0].Low + bars[0].Close) / 4;
            // The first bar has no predecessor to smooth with, so its smoothed value is seeded
            // from the midpoint of open and close.
            smoothedAverages[0] = (bars[0].Open + bars[0].Close) / 2;

            for (int i = 1; i < numBars; i++)
            {
                averages[i] = (bars[i].Open + bars[i].High + bars[i].Low + bars[i].Close) / 4;
                // Each smoothed value averages the previous smoothed value and the previous OHLC
                // mean. For example, O=10 H=14 L=6 C=12 on bar 0 gives average 10.5 and smoothed
                // 11, so smoothed[1] = (11 + 10.5) / 2 = 10.75.
                smoothedAverages[i] = (smoothedAverages[i - 1] + averages[i - 1]) / 2; //--Smooth-it
            }
            var averageField = CustomCalculatedIndicator.ToField("X", averages);
            var averageNavigator = CustomCalculatedIndicator.CreateNavigator(averageField);
            // The helper writes its EMA into a field named "result", which is read back without
            // change on the next line.
            var averageEma = CustomCalculatedIndicator.MovingAverage.ExponentialMovingAverage(averageNavigator, averageField, averageEmaPeriod, "result");
            var averageEmaValues = CustomCalculatedIndicator.FromField(averageEma.GetField("result"), (i, d) => d);

            var smoothedField = CustomCalculatedIndicator.ToField("X", smoothedAverages);
            var smoothedNavigator = CustomCalculatedIndicator.CreateNavigator(smoothedField);
            var smoothedEma = CustomCalculatedIndicator.MovingAverage.ExponentialMovingAverage(smoothedNavigator, smoothedField, smoothedEmaPeriod, "result");
            var smoothedEmaValues = CustomCalculatedIndicator.FromField(smoothedEma.GetField("result"), (i, d) => d);

            double?[] values = new double?[numBars];
            // The trend is the mean of the two EMAs, and it stays null wherever either EMA has no
            // value yet.
            for (int i = 0; i < numBars; i++)
            {
                if (averageEmaValues[i].HasValue && smoothedEmaValues[i].HasValue)
                {
                    values[i] = (averageEmaValues[i].Value + smoothedEmaValues[i].Value) / 2;
                }
                else
                {
                    values[i] = null;
                }
            }

            // Each bar with a trend value goes to exactly one of these arrays. When a run starts,
            // the previous bar's trend value is also copied into the new array so the two line
            // segments join, which means a switch-over bar appears in both arrays.
            double?[] belowTrendValues = new double?[numBars];
            double?[] blankPaintedBars = new double?[numBars];
            for (int i = 0; i < numBars; i++)
            {
                if (values[i].HasValue)
                {
                    // This is the typical price (H+L+C)/3, and values[i] is known to be non-null
                    // inside this branch.
                    double typicalPrice = (bars[i].High + bars[i].Low + bars[i].Close) / 3;
                    if (typicalPrice < values[i])
                    {
                        belowTrendValues[i] = values[i];
                        if (i > 0 && belowTrendValues[i - 1] == null)
                            belowTrendValues[i - 1] = values[i - 1];
                    }
                    else
                    {
                        blankPaintedBars[i] = values[i];
                        if (i > 0 && blankPaintedBars[i - 1] == null)
                            blankPaintedBars[i - 1] = values[i - 1];
                    }
                }  
            }
            // Twins[1] holds bars at or above the trend and Twins[2] holds bars below it;
            // ChangeColor reads them in that pairing.
            Twins[1].Values = blankPaintedBars;
            Twins[2].Values = belowTrendValues;

            ChangeColor();
            // The main output is all-null, so only the twin series draw the trend.
            Twins[0].Values = new double?[bars.Count];

            return new double?[bars.Count];
        }

        /// <summary>
        /// Reapplies the bar colours from the current twin arrays without recalculating them.
        /// </summary>
        public void Update()
        {
            ChangeColor();
        }

        /// <summary>
        /// Rebuilds BarColors first, so that any stroke colour or visibility change read by
        /// ChangeColor takes effect before the base handling runs.
        /// </summary>
        internal override void OnSeriesPropertiesChanged(string propertyName)
        {
            ChangeColor();
            base.OnSeriesPropertiesChanged(propertyName);
        }

        /// <summary>
        /// Clears and refills BarColors under a lock, mapping chart timestamps to stroke colours. A
        /// bar is coloured only if it has a value and either is bar 0 or its predecessor also has a
        /// value in the same twin array. This skips the joining bar copied in at the start of a
        /// run, so that bar keeps the colour of the run it belongs to. Any exception leaves
        /// BarColors as it stood when the exception occurred.
        /// </summary>
        private void ChangeColor()
        {
            try
            {
                lock (BarColors) {

                    BarColors.Clear();

                    var ColorSerie1 = ((Series)WrappedIndicator).StrokeColor;
                    var ColorSerie0 = ((Series) Twins[0].WrappedIndicator).StrokeColor;

                    // The stroke colours are read before this check, but if the indicator is not
                    // restored, BarColors stays empty.
                    if (!WrappedIndicator.Restored) return;

                    // The main series' visibility and stroke colour govern the at-or-above bars.
                    if (((Series)WrappedIndicator).Visible && Twins[1].Values != null)
                    {
                        for (int j = 0; j < Twins[1].Values.Length; j++)
                        {
                            if(Twins[1].Values[j].HasValue)
                                if (j == 0 || Twins[1].Values[j - 1].HasValue)
                                {
                                    // The array index is used as the chart's bar index, and
                                    // indices without a timestamp are skipped.
                                    DateTime? date = IndicatorManager.StockChartX.GetTimestampByIndex(j);

                                    if (date.HasValue)
                                        BarColors[date.Value] = ColorSerie1;
                                }
                        }
                    }

                    // Twins[0]'s visibility and stroke colour govern the below-trend bars. Because
                    // this loop runs second, it wins for any date both loops set.
                    if (((Series)Twins[0].WrappedIndicator).Visible && Twins[2].Values != null)
                    {
                        for (int j = 0; j < Twins[2].Values.Length; j++)
                        {
                            if (Twins[2].Values[j].HasValue)
                                if (j == 0 || Twins[2].Values[j - 1].HasValue)
                                {
                                    DateTime? date = IndicatorManager.StockChartX.GetTimestampByIndex(j);

                                    if (date.HasValue)
                                        BarColors[date.Value] = ColorSerie0;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
