/*
 * Builds a smoothed price line from a list of bars and, optionally, separate rising and falling
 * copies of it. It reads six parameters and picks an input price: a raw price, a blended price or
 * a Heikin-Ashi price. It then runs one of twenty averaging formulas bar by bar and shifts every
 * output by an offset. In every branch the chosen input ends up in a single Field named "_Volume",
 * which all the per-bar helpers read at index and at earlier positions. The recursive helpers also
 * read the result buffer at index - 1 or index - 2, and DoubleEma and TillsonT3 keep intermediate
 * averages in emaStates. Bars must therefore be visited in ascending order.
 */
using System;
using System.Collections.Generic;

using ModulusFE;
using ModulusFE.Tasdk;

using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// CIAverage (Custom Average) custom indicator implementation.
    /// </summary>
    public class CIAverage : CustomCalculatedIndicator
    {
        /// <summary>
        /// Holds one row per bar, with bars.Count + 1 rows so that row bars.Count exists, and 7
        /// columns. DoubleEma uses the column pair stateIndex and stateIndex + 1, and TillsonT3
        /// uses columns 0 to 5 as three such pairs.
        /// </summary>
        private double[,] emaStates;

        /// <summary>
        /// Initializes a new instance of the <see cref="CIAverage"/> class.
        /// </summary>
        /// <param name="indicatorManager">The indicator manager.</param>
        public CIAverage(IndicatorManager indicatorManager)
            : base(indicatorManager, (IndicatorType)84)
        {
        }

        /// <summary>
        /// Gets the number of periods.
        /// </summary>
        public int Periods
        {
            // Reads the same parameter slot that ProcessHistoryAndCalculate uses as the averaging
            // period.
            get { return ParamInt(2); }
        }

        /// <summary>
        /// Processes the history and recalculates the indicator.
        /// </summary>
        /// <param name="bars">the bars</param>
        /// <returns>the calculated values</returns>
        protected override Nullable<double>[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            int entryCount;
            Nullable<double>[] buffer;
            Nullable<double> value;

            // Slot 0 is a prefix that is joined to "_Open", "_High" and the other suffixes to name
            // the source series.
            string field1 = ParamString(0);
            int filterType = ParamInt(1);
            int period = ParamInt(2);
            // The stored parameter is reduced by one, so a parameter of 1 means no shift. For
            // example, a parameter of 3 moves each value two positions later.
            int offset = ParamInt(3) - 1;
            int averageMethod = ParamInt(4);
            int colorMode = ParamInt(5);

            // Reallocated on every run, so intermediate averages from an earlier calculation never
            // carry over into this one.
            emaStates = new double[bars.Count + 1, 7];

            // Period must lie between 1 and bars.Count / 3 (integer division), and the offset's
            // magnitude must stay below bars.Count / 2. With 100 bars, period may be 1 to 33 and
            // offset -49 to 49. Anything outside that returns null without touching Twins.
            if (period < 1 || period > bars.Count / 3 || Math.Abs(offset) >= bars.Count / 2)
            {
                return null;
            }

            // source data series
            Nullable<double>[] dataOpen   = GetSourceData(field1 + "_Open",   bars);
            Nullable<double>[] dataHigh   = GetSourceData(field1 + "_High",   bars);
            Nullable<double>[] dataLow    = GetSourceData(field1 + "_Low",    bars);
            Nullable<double>[] dataClose  = GetSourceData(field1 + "_Close",  bars);
            Nullable<double>[] dataVolume = GetSourceData(field1 + "_Volume", bars);

            // Each series is wrapped under its plain name, without the prefix, and these fields
            // are the inputs for every filter branch.
            Field fieldOpen   = ToField("_Open",   dataOpen);
            Field fieldHigh   = ToField("_High",   dataHigh);
            Field fieldLow    = ToField("_Low",    dataLow);
            Field fieldClose  = ToField("_Close",  dataClose);
            Field fieldVolume = ToField("_Volume", dataVolume);

            // Each price gets its own recordset, so a navigator built on one of them sees only
            // that price.
            Recordset recordsetOpen   = new Recordset();
            Recordset recordsetHigh   = new Recordset();
            Recordset recordsetLow    = new Recordset();
            Recordset recordsetClose  = new Recordset();
            recordsetOpen.AddField(fieldOpen);
            recordsetHigh.AddField(fieldHigh);
            recordsetLow.AddField(fieldLow);
            recordsetClose.AddField(fieldClose);

            MovingAverage movingAverage = new MovingAverage();
            // Both the plain-price branch and the Heikin-Ashi branch leave a Field named "_Volume"
            // in this recordset. That name is looked up once the branches finish.
            Recordset recordset = null;

            // Negative values also enter this branch and fall through to the default case, which
            // uses Open.
            if (filterType <= 6)
            {
                Navigator navigator = null;
                Field averageField = null;

                switch (filterType)
                {
                    case 0:
                        navigator   = new Navigator { Recordset_ = recordsetClose };
                        averageField = fieldClose;
                        break;
                    case 1:
                        navigator   = new Navigator { Recordset_ = recordsetOpen };
                        averageField = fieldOpen;
                        break;
                    case 2:
                        navigator   = new Navigator { Recordset_ = recordsetHigh };
                        averageField = fieldHigh;
                        break;
                    case 3:
                        navigator   = new Navigator { Recordset_ = recordsetLow };
                        averageField = fieldLow;
                        break;
                    case 4:
                    {
                        // (High + Low) / 2
                        Recordset recordsetMedian = new Recordset();
                        // A fresh Field is built from the lows and overwritten in place with the
                        // midpoint. A row where low or high is missing keeps its raw low. Example:
                        // high 12, low 8 gives 10.
                        averageField = ToField("_Low", dataLow);
                        for (int i = 0; i <= fieldHigh.RecordCount; i++)
                        {
                            Nullable<double> l = averageField.Value(i);
                            if (l.HasValue)
                            {
                                Nullable<double> h = fieldHigh.Value(i);
                                if (h.HasValue)
                                {
                                    averageField.SetValue(i, (averageField.Value(i).Value + fieldHigh.Value(i).Value) / 2.0);
                                }
                            }
                        }

                        recordsetMedian.AddField(averageField);
                        navigator   = new Navigator { Recordset_ = recordsetMedian };
                        break;
                    }
                    case 5:
                    {
                        // (High + Low + Close) / 3
                        Recordset recordsetHLC = new Recordset();
                        // Overwrites the low copy with the typical price wherever low, high and
                        // close are all present. Example: high 12, low 8, close 10 gives 10.
                        averageField = ToField("_Low", dataLow);
                        for (int i = 0; i <= fieldHigh.RecordCount; i++)
                        {
                            Nullable<double> l = averageField.Value(i);
                            if (l.HasValue)
                            {
                                Nullable<double> h = fieldHigh.Value(i);
                                if (h.HasValue)
                                {
                                    Nullable<double> c = fieldClose.Value(i);
                                    if (c.HasValue)
                                    {
                                        averageField.SetValue(i, (averageField.Value(i).Value + fieldHigh.Value(i).Value + fieldClose.Value(i).Value) / 3.0);
                                    }
                                }
                            }
                        }

                        recordsetHLC.AddField(averageField);
                        navigator   = new Navigator { Recordset_ = recordsetHLC };
                        break;
                    }
                    case 6:
                    {
                        // (High + Low + Close * 2) / 4
                        Recordset recordsetHLCC = new Recordset();
                        // The close counts twice. Example: high 12, low 8, close 11 gives (8 + 12
                        // + 22) / 4 = 10.5.
                        averageField = ToField("_Low", dataLow);
                        for (int i = 0; i <= fieldHigh.RecordCount; i++)
                        {
                            Nullable<double> l = averageField.Value(i);
                            if (l.HasValue)
                            {
                                Nullable<double> h = fieldHigh.Value(i);
                                if (h.HasValue)
                                {
                                    Nullable<double> c = fieldClose.Value(i);
                                    if (c.HasValue)
                                    {
                                        averageField.SetValue(i, (averageField.Value(i).Value + fieldHigh.Value(i).Value + fieldClose.Value(i).Value * 2.0) / 4.0);
                                    }
                                }
                            }
                        }

                        recordsetHLCC.AddField(averageField);
                        navigator   = new Navigator { Recordset_ = recordsetHLCC };
                        break;
                    }
                    // Matches case 1, so any unlisted value from 7 down reaches this case only
                    // when it is negative.
                    default:
                        navigator   = new Navigator { Recordset_ = recordsetOpen };
                        averageField = fieldOpen;
                        break;
                }

                // A simple average over one bar reproduces each input value. It stores the result
                // under the name given as the last argument, which is the name read back after the
                // branches.
                recordset = movingAverage.SimpleMovingAverage(navigator, averageField, 1, "_Volume");
            }
            else if (filterType > 6 && filterType <= 10)
            {
                // Heikin-Ashi candle prices
                Field fieldHaOpen  = ToField("_Volume", new Nullable<double>[dataOpen.Length]);
                // All four Heikin-Ashi fields share the name "_Volume". Whichever one the switch
                // below adds is therefore found by the same lookup, and each is sized from the
                // open series.
                Field fieldHaHigh  = ToField("_Volume", new Nullable<double>[dataOpen.Length]);
                Field fieldHaLow   = ToField("_Volume", new Nullable<double>[dataOpen.Length]);
                Field fieldHaClose = ToField("_Volume", new Nullable<double>[dataOpen.Length]);
                // The first bar copies the raw prices as the seed. Example for a later bar:
                // previous Heikin-Ashi open 10 and close 12 give open 11. Open 11, high 14, low 10
                // and close 13 give close 12, high max(14, 11, 12) = 14 and low min(10, 11, 12) =
                // 10.
                for (int i = 1; i <= fieldOpen.RecordCount; i++)
                {
                    // The order matters. Open uses the previous bar's Heikin-Ashi values, while
                    // high and low use the current bar's open and close, so they must be set after
                    // both.
                    if (i > 1)
                    {
                        fieldHaClose.SetValue(i, (fieldLow.Value(i).Value + fieldHigh.Value(i).Value + fieldClose.Value(i).Value + fieldOpen.Value(i).Value) / 4.0);
                        fieldHaOpen.SetValue(i, (fieldHaOpen.Value(i - 1).Value + fieldHaClose.Value(i - 1).Value) / 2.0);
                        fieldHaHigh.SetValue(i, Math.Max(fieldHigh.Value(i).Value, Math.Max(fieldHaOpen.Value(i).Value, fieldHaClose.Value(i).Value)));
                        fieldHaLow.SetValue(i, Math.Min(fieldLow.Value(i).Value, Math.Min(fieldHaOpen.Value(i).Value, fieldHaClose.Value(i).Value)));
                    }
                    else
                    {
                        fieldHaOpen.SetValue(i, fieldOpen.Value(i));
                        fieldHaHigh.SetValue(i, fieldHigh.Value(i));
                        fieldHaLow.SetValue(i, fieldLow.Value(i));
                        fieldHaClose.SetValue(i, fieldClose.Value(i));
                    }
                }

                recordset = new Recordset();
                // Value 7 selects the Heikin-Ashi close, 8 the open, 9 the high and 10 the low.
                switch (filterType)
                {
                    case 7:
                        recordset.AddField(fieldHaClose);
                        break;
                    case 8:
                        recordset.AddField(fieldHaOpen);
                        break;
                    case 9:
                        recordset.AddField(fieldHaHigh);
                        break;
                    case 10:
                        recordset.AddField(fieldHaLow);
                        break;
                }
            }
            else
            {
                // Values above 10 clear both extra series and produce no line.
                Twins[1].Values = null;
                Twins[0].Values = null;
                return null;
            }

            Field fieldResult = recordset.GetField("_Volume");

            entryCount = fieldResult.RecordCount;
            // Positions up to period are never written by the loop below, so they stay null in
            // every output.
            buffer = new Nullable<double>[entryCount];
            Nullable<double>[] bufferUp = new Nullable<double>[entryCount];
            Nullable<double>[] bufferDown = new Nullable<double>[entryCount];

            // Starting at period + 1 lets every helper look back a full period and gives the
            // recursive helpers a fixed first bar at which they seed.
            for (int i = period + 1; i < entryCount; i++)
            {
                // Method 0 and any value outside 1 to 19 use the simple average in the default
                // case.
                switch (averageMethod)
                {
                    case 1:
                        value = fieldResult.Value(i);
                        // Passes the buffer being filled, so Ema reads its own result from the
                        // previous bar.
                        buffer[i] = Ema(value.Value, buffer, period, i);
                        break;
                    case 2:
                        buffer[i] = Smma(fieldResult, buffer, period, i);
                        break;
                    case 3:
                        buffer[i] = Lwma(fieldResult, period, i);
                        break;
                    case 4:
                        buffer[i] = SineWma(fieldResult, period, i);
                        break;
                    case 5:
                        buffer[i] = SmaOfSma(fieldResult, period, i);
                        break;
                    case 6:
                        buffer[i] = Lsma(fieldResult, period, i);
                        break;
                    case 7:
                        buffer[i] = RollingAverage(fieldResult, buffer, period, i);
                        break;
                    case 8:
                        buffer[i] = HullMa(fieldResult, period, i);
                        break;
                    case 9:
                        buffer[i] = ZeroLagEma(fieldResult, buffer, period, i);
                        break;
                    case 10:
                        value = fieldResult.Value(i);
                        // Uses emaStates columns 0 and 1 with factor 1.0, so the result is twice
                        // the first average minus the second.
                        buffer[i] = DoubleEma(0, value.Value, period, 1.0, i);
                        break;
                    case 11:
                        value = fieldResult.Value(i);
                        // Uses 0.7 as the factor for each of the three chained stages.
                        buffer[i] = TillsonT3(value.Value, period, 0.7, i);
                        break;
                    case 12:
                        buffer[i] = InstantaneousTrend(fieldResult, buffer, period, i);
                        break;
                    case 13:
                        buffer[i] = Median(fieldResult, period, i);
                        break;
                    case 14:
                        buffer[i] = GeometricMean(fieldResult, period, i);
                        break;
                    case 15:
                        value = fieldResult.Value(i);
                        // Passes 0.5 as the regularization weight lambda.
                        buffer[i] = RegularizedEma(value.Value, buffer, period, 0.5, i);
                        break;
                    case 16:
                        buffer[i] = LinearRegression(fieldResult, period, i);
                        break;
                    case 17:
                        buffer[i] = RegressionBlend(fieldResult, period, i);
                        break;
                    case 18:
                        buffer[i] = TriangularMa(fieldResult, period, i);
                        break;
                    case 19:
                        // The source volume series supplies the weights, bar for bar.
                        buffer[i] = VolumeWeightedMa(fieldResult, period, i, fieldVolume);
                        break;
                    default:
                        buffer[i] = Sma(fieldResult, period, i);
                        break;
                }

                if (colorMode == 1)
                {
                    // On the first loop bar, buffer[i - 1] is still null. Lifted comparisons with
                    // null are false, so that bar lands in the final else branch. Example: 10.2
                    // after 10.0 goes to the up series, with NULL_VALUE in the down series.
                    if (buffer[i] > buffer[i - 1])
                    {
                        bufferUp[i] = buffer[i];
                        bufferDown[i] = NULL_VALUE;
                    }
                    else if (buffer[i] < buffer[i - 1])
                    {
                        bufferUp[i] = NULL_VALUE;
                        bufferDown[i] = buffer[i];
                    }
                    else
                    {
                        bufferUp[i] = NULL_VALUE;
                        bufferDown[i] = NULL_VALUE;
                    }
                }
            }

            // Moves the value at position i to i + offset. A negative offset drops the first
            // values, and a positive one leaves the first offset positions null. With offset 2 and
            // length 100, the value at 97 lands at 99 and the loop stops at 98.
            Nullable<double>[] shiftedUp = new Nullable<double>[bufferUp.Length];
            Nullable<double>[] shiftedDown = new Nullable<double>[bufferUp.Length];
            Nullable<double>[] shifted = new Nullable<double>[bufferUp.Length];
            for (int i = 0; i < bufferUp.Length; i++)
            {
                if (i + offset >= 0)
                {
                    if (i + offset >= bufferUp.Length)
                    {
                        break;
                    }

                    shiftedUp[i + offset] = bufferUp[i];
                    shiftedDown[i + offset] = bufferDown[i];
                    shifted[i + offset] = buffer[i];
                }
            }

            // Twins[0] receives the rising series and Twins[1] the falling series; both stay all
            // null unless colorMode is 1. The returned array is the main line.
            Twins[0].Values = shiftedUp;
            Twins[1].Values = shiftedDown;

            return shifted;
        }

        /// <summary>
        /// Validates the parameters.
        /// </summary>
        /// <param name="parameters">the parameters</param>
        /// <param name="valuesCount">the series length</param>
        /// <returns>list of validation errors</returns>
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // Accepts any parameter list. The range checks happen inside
            // ProcessHistoryAndCalculate instead.
            return new List<string>();
        }

        private double Sma(Field fieldItem, int period, int index)
        {
            // Missing entries add nothing to the sum, but the divisor stays period.
            double sum = 0.0;
            for (int i = 0; i < period; i++)
            {
                Nullable<double> v = fieldItem.Value(index - i + 1);
                if (v.HasValue)
                {
                    sum += v.Value;
                }
            }

            return sum / period;
        }

        private double Ema(double value, Nullable<double>[] previous, int period, int index)
        {
            double result = 0.0;
            // The first loop bar finds buffer[index - 1] null and seeds with the raw value. After
            // that, each result moves toward the value by 2 / (period + 1). Example: period 9
            // gives 0.2, so a previous result of 10 and a value of 15 give 11.
            if (index == 2 || !previous[index - 1].HasValue)
            {
                result = value;
            }
            else if (index > 2)
            {
                result = previous[index - 1].Value + 2.0 / (1 + period) * (value - previous[index - 1].Value);
            }

            return result;
        }

        private double Smma(Field fieldItem, Nullable<double>[] previous, int period, int index)
        {
            double result = 0.0;
            // The first loop bar seeds with Sma, and later bars move by a 1/period step. Example:
            // period 5, previous 10 and value 15 give 11.
            if (index - 1 == period)
            {
                result = Sma(fieldItem, period, index);
            }
            else if (index > period)
            {
                result = previous[index - 1].Value + (fieldItem.Value(index).Value - previous[index - 1].Value) / period;
            }

            return result;
        }

        private double Lwma(Field fieldItem, int period, int index)
        {
            double weightedSum = 0.0;
            double weightSum = 0.0;
            double value = 0.0;
            // Weights run from period for the newest value down to 1 for the oldest. Example:
            // period 3 with newest values 6, 4, 2 gives (18 + 8 + 2) / 6, about 4.67. A period
            // below 1 leaves the weight sum at zero, and the method then returns 0.0.
            for (int j = 0; j < period; j++)
            {
                weightSum += period - j;
                weightedSum += fieldItem.Value(index - j).Value * (period - j);
            }

            if (weightSum > 0.0)
            {
                value = weightedSum / weightSum;
            }
            else
            {
                value = 0.0;
            }

            return value;
        }

        private double SineWma(Field fieldItem, int period, int index)
        {
            double weightedSum = 0.0;
            double weightSum = 0.0;
            double value = 0.0;
            // All period terms are summed, with sine weights taken over period + 1 steps, and
            // the largest weight falls mid-window.
            for (int j = 0; j < period; j++)
            {
                // Example: period 3 gives weights sin(pi/4), sin(pi/2) and sin(3pi/4), which are
                // 0.707, 1 and 0.707, so the weight sum is about 2.41.
                weightSum += Math.Sin(Math.PI * (j + 1) / (period + 1));
                weightedSum += fieldItem.Value(index - j).Value * Math.Sin(Math.PI * (j + 1) / (period + 1));
            }

            if (weightSum > 0.0)
            {
                value = weightedSum / weightSum;
            }
            else
            {
                value = 0.0;
            }

            return value;
        }

        private double SmaOfSma(Field fieldItem, int period, int index)
        {
            double innerSma;
            // This equals (period + 1) / 2 rounded up. Example: period 4 gives 3, so the result is
            // the mean of three 3-bar averages ending at index, index - 1 and index - 2.
            int innerPeriod = (period + 1) % 2 == 0 ? (period + 1) / 2 : (period + 1) / 2 + 1;
            double result = 0.0;
            for (int k = 0; k < innerPeriod; k++)
            {
                innerSma = Sma(fieldItem, innerPeriod, index - k);
                result += innerSma;
            }

            return result / innerPeriod;
        }

        private double Lsma(Field fieldItem, int period, int index)
        {
            double result = 0.0;
            for (int position = period; position >= 1; position--)
            {
                // Weights are position - (period + 1)/3, so the oldest values in the window can get
                // negative weights.
                result += (position - (period + 1) / 3.0) * fieldItem.Value(index - period + position).Value;
            }

            // 6 / (period * (period + 1)) is the normalizing factor. Example: period 2 gives
            // weights 1 for the newest value and 0 for the older one, so the result equals the
            // newest value.
            return result * 6.0 / (period * (period + 1));
        }

        private double RollingAverage(Field fieldItem, Nullable<double>[] previous, int period, int index)
        {
            double result = 0.0;
            // The first loop bar seeds with Sma. Later bars take the window sum, subtract the
            // previous result and add the current value. Example: period 2 with values 2 then 4
            // and a previous result of 3 gives (6 - 3 + 4) / 2 = 3.5.
            if (index == period + 1)
            {
                result = Sma(fieldItem, period, index);
            }
            else if (index > period)
            {
                double windowSum = 0.0;
                for (int j = 0; j < period; j++)
                {
                    windowSum += fieldItem.Value(index - j).Value;
                }

                result = (windowSum - previous[index - 1].Value + fieldItem.Value(index).Value) / period;
            }

            return result;
        }

        private double HullMa(Field fieldItem, int period, int index)
        {
            // The square root is truncated, so period 10 gives n = 3 and periods 1 to 3 give n =
            // 1.
            int n = (int)Math.Sqrt(period);
            double[] midpoint = new double[n];
            double numResult = 0.0;

            if (index == period + 1)
            {
                numResult = fieldItem.Value(index).Value;
            }
            else if (index > period + 1)
            {
                // Each midpoint is twice a half-period Lwma minus a full-period Lwma, taken at
                // index, index - 1 and so on. Filling from the end puts the oldest at position 0
                // and the newest last.
                for (int j = 0; j < n; j++)
                {
                    midpoint[n - j - 1] = 2.0 * Lwma(fieldItem, period / 2, index - j) - Lwma(fieldItem, period, index - j);
                }

                // Positions 1 to n are written, and the final Lwma reads n down to 1, giving the
                // newest midpoint the largest weight.
                Field fieldMid = new Field(midpoint.Length, "_Volume");
                for (int j = 0; j < midpoint.Length; j++)
                {
                    fieldMid.SetValue(j + 1, midpoint[j]);
                }

                numResult = Lwma(fieldMid, n, n);
            }

            return numResult;
        }

        private double ZeroLagEma(Field fieldItem, Nullable<double>[] previous, int period, int index)
        {
            // Example: period 9 gives decay 0.2 and a lag of 4, so the result is 0.2 * (2 * x[i] -
            // x[i - 4]) + 0.8 * previous. The first loop bar seeds with the raw value, and every
            // later bar takes the recursive branch.
            double decay = 2.0 / (period + 1);
            int median = (int)(0.5 * (period - 1));
            double result = 0.0;

            if (index == period + 1)
            {
                result = fieldItem.Value(index).Value;
            }
            else if (index > median)
            {
                result = decay * (2.0 * fieldItem.Value(index).Value - fieldItem.Value(index - median).Value) + (1.0 - decay) * previous[index - 1].Value;
            }

            return result;
        }

        private double DoubleEma(int stateIndex, double value, int period, double factor, int index)
        {
            double result = 0.0;
            // The first loop bar seeds both columns with the value. Later bars need the previous
            // row filled, so calls must come once per bar in order. Example: factor 1 with
            // averages 12 and 11 gives 2 * 12 - 11 = 13.
            if (index == period + 1)
            {
                result = value;
                emaStates[index, stateIndex]         = result;
                emaStates[index, stateIndex + 1]     = result;
            }
            else if (index > period + 1)
            {
                emaStates[index, stateIndex]     = emaStates[index - 1, stateIndex] + 2.0 / (1 + period) * (value - emaStates[index - 1, stateIndex]);
                emaStates[index, stateIndex + 1] = emaStates[index - 1, stateIndex + 1] + 2.0 / (1 + period) * (emaStates[index, stateIndex] - emaStates[index - 1, stateIndex + 1]);
                result = (1 + factor) * emaStates[index, stateIndex] - factor * emaStates[index, stateIndex + 1];
            }

            return result;
        }

        private double TillsonT3(double value, int period, double factor, int index)
        {
            double result = 0.0;
            if (index == period + 1)
            {
                result = value;
                // Seeds all six columns directly, so the three chained stages start from the same
                // value on the next bar.
                for (int j = 0; j <= 5; j++)
                {
                    emaStates[index, j] = result;
                }
            }
            else if (index > period + 1)
            {
                // Each stage smooths the previous stage's output in its own column pair (0/1, 2/3,
                // 4/5) and returns 1.7 times its first average minus 0.7 times its second.
                double first  = DoubleEma(0, value, period, factor, index);
                double second = DoubleEma(2, first, period, factor, index);
                result = DoubleEma(4, second, period, factor, index);
            }

            return result;
        }

        private double InstantaneousTrend(Field fieldItem, Nullable<double>[] previous, int period, int index)
        {
            double result = 0.0;
            double alpha = 2.0 / (period + 1);
            // Until index exceeds both 7 and period + 3, the method returns a 1-2-1 average of the
            // last three values. Example: 10, 12, 14 gives (14 + 24 + 10) / 4 = 12. Those early
            // results fill buffer entries, so the two-pole recursion always finds previous[index -
            // 1] and previous[index - 2].
            if (index > 7 && index > period + 3)
            {
                result =
                    (alpha - alpha * alpha / 4.0) * fieldItem.Value(index).Value
                    + 0.5 * alpha * alpha * fieldItem.Value(index - 1).Value
                    - (alpha - 0.75 * alpha * alpha) * fieldItem.Value(index - 2).Value
                    + 2.0 * (1.0 - alpha) * previous[index - 1].Value
                    - (1.0 - alpha) * (1.0 - alpha) * previous[index - 2].Value;
            }
            else
            {
                result = (fieldItem.Value(index).Value + 2.0 * fieldItem.Value(index - 1).Value + fieldItem.Value(index - 2).Value) / 4.0;
            }

            return result;
        }

        private double Median(Field fieldItem, int period, int index)
        {
            double[] values = new double[period];
            for (int i = 0; i < period; i++)
            {
                // Copies the window from index back to index - period + 1 before sorting, so the
                // field itself is not reordered.
                values[i] = fieldItem.Value(index - i).Value;
            }

            Array.Sort(values);
            // The division is integer, so Round does nothing. The array holds exactly period
            // values, so mid points at the middle of the sorted window.
            int mid = (int)Math.Round((double)((period - 1) / 2));
            double result;
            // Example: period 5 gives mid 2 and takes the third sorted value. Period 4 gives mid 1
            // and averages the second and third sorted values.
            if (period % 2 > 0)
            {
                result = values[mid];
            }
            else
            {
                result = 0.5 * (values[mid] + values[mid + 1]);
            }

            return result;
        }

        private double GeometricMean(Field fieldItem, int period, int index)
        {
            // Multiplying the 1/period roots equals the period-th root of the product. Example:
            // period 2 with 4 and 9 gives 2 * 3 = 6. Math.Pow returns NaN for a negative base with
            // a fractional exponent, so a negative value makes the result NaN.
            double result = Math.Pow(fieldItem.Value(index).Value, 1.0 / period);
            for (int i = 1; i < period; i++)
            {
                result *= Math.Pow(fieldItem.Value(index - i).Value, 1.0 / period);
            }

            return result;
        }

        private double RegularizedEma(double value, Nullable<double>[] previous, int period, double lambda, int index)
        {
            double alpha = 2.0 / (period + 1);
            double result = 0.0;
            // The first two loop bars return the raw value, which gives the recursion two earlier
            // results. Example: period 9 (alpha 0.2) and lambda 0.5 with previous results 10 and
            // 10 and value 15 give (20 + 1 - 5) / 1.5, about 10.67.
            if (index <= 3 || index < period + 3)
            {
                result = value;
            }
            else if (index > 3)
            {
                result = (previous[index - 1].Value * (1.0 + 2.0 * lambda) + alpha * (value - previous[index - 1].Value) - lambda * previous[index - 2].Value) / (1.0 + lambda);
            }

            return result;
        }

        private double LinearRegression(Field fieldItem, int period, int index)
        {
            // Here j is the age of a value, with 0 for the newest, and n is the sum of the ages.
            // Example: period 3 with newest values 6, 4, 2 gives n = 3, sumWeighted 8, sumValue 12
            // and denominator 9 - 15 = -6. The term is (24 - 36) / -6 = 2, positive for a rising
            // series. Period 1 makes the denominator zero, so only Sma remains.
            double n = period * (period - 1) * 0.5;
            double sumWeighted = 0.0;
            double sumValue = 0.0;
            for (int j = 0; j < period; j++)
            {
                sumWeighted += j * fieldItem.Value(index - j).Value;
                sumValue += fieldItem.Value(index - j).Value;
            }

            double denominator = n * n - period * ( ((period - 1) * period * (2 * period - 1)) / 6.0 );
            double numResult = 0.0;
            if (denominator != 0.0)
            {
                numResult = (period * sumWeighted - n * sumValue) / denominator;
            }

            return numResult + Sma(fieldItem, period, index);
        }

        private double RegressionBlend(Field fieldItem, int period, int index)
        {
            // Averages the regression result and the Lsma result with equal weight.
            return 0.5 * (LinearRegression(fieldItem, period, index) + Lsma(fieldItem, period, index));
        }

        private double TriangularMa(Field fieldItem, int period, int index)
        {
            // Example: period 4 gives 2.5, so upper is 2 and lower is 3, and the result is the
            // mean of three 2-bar averages. Period 5 makes both 3.
            int upper = (int)Math.Floor((period + 1) * 0.5);
            int lower = (int)Math.Ceiling((period + 1) * 0.5);
            double result = 0.0;
            for (int k = 0; k < lower; k++)
            {
                result += Sma(fieldItem, upper, index - k);
            }

            return result / lower;
        }

        private double VolumeWeightedMa(Field fieldItem, int period, int index, Field weightField)
        {
            double result = 0.0;
            double denominator = 0.0;
            // Example: period 2 with prices 10 and 20 and volumes 1 and 3 gives (10 + 60) / 4 =
            // 17.5. A zero total volume returns 0.0.
            for (int j = 0; j < period; j++)
            {
                // Volume and price are both taken from the same bar, going back from index.
                denominator += weightField.Value(index - j).Value;
                result += fieldItem.Value(index - j).Value
                    * weightField.Value(index - j).Value;
            }

            return denominator > 0.0 ? result / denominator : 0.0;
        }
    }
}
