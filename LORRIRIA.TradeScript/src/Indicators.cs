using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;
using Chart = LORRIRIA.Indicators;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// The program's own chart indicators (LORRIRIA.Indicators) worked out on the records, for the functions that
    /// read one of their lines: with LORRIRIA.Indicators's own calculations where they can be called on bars, else
    /// as LORRIRIA.Indicators works them out inside its chart-bound indicators. Values are 0-based per record;
    /// Tasdk fields are 1-based, so a read of field record i is the value of record i - 1, as in
    /// 010.
    /// </summary>
    internal static class Indicators
    {
        private static readonly MovingAverage Averages = new MovingAverage();
        private static readonly Navigator Nav = FunctionArgs.Navigator;

        private static double?[] Values(this Field field)
        {
            return Enumerable.Range(1, field.RecordCount).Select(field.Value).ToArray();
        }

        private static double?[] Of(List<DataRecord> records, Func<DataRecord, double> price)
        {
            return records.Select(r => (double?)price(r)).ToArray();
        }

        private static double?[] Sma(double?[] x, int periods)
        {
            return Averages.SimpleMovingAverage(Nav, Evaluator.ToField("X", x), periods, "R").GetField("R").Values();
        }

        /// <summary>
        /// The records as the bars LORRIRIA.Indicators's calculations take.
        /// </summary>
        internal static List<BarData> Bars(List<DataRecord> records)
        {
            return records.Select(r => new BarData { Date = r.DateTime, Open = r.Open, High = r.High, Low = r.Low, Close = r.Close, Volume = r.Volume }).ToList();
        }

        /// <summary>
        /// Works out on bars grouped by interval records' time (interval times the smallest gap of
        /// the first ten records) when interval is over 1, each record getting its group's value.
        /// LORRIRIA.Indicators's Grouper can't serve here: it hands back one value per group bar, and with an
        /// interval of 1 it leaves out the last two bars.
        /// </summary>
        internal static double?[] Grouped(List<DataRecord> records, int interval, Func<List<DataRecord>, double?[]> compute)
        {
            if (interval <= 1 || records.Count < 10)
                return compute(records);
            var gap = Enumerable.Range(1, 9).Min(i => (records[i].DateTime - records[i - 1].DateTime).Ticks);
            var groups = new List<List<DataRecord>>();
            foreach (var r in records)
            {
                if (groups.Count == 0 || r.DateTime > groups.Last()[0].DateTime.AddTicks(gap * (interval - 1)))
                    groups.Add(new List<DataRecord>());
                groups.Last().Add(r);
            }
            var bars = groups.Select(g => new DataRecord
            {
                DateTime = g[0].DateTime, Open = g[0].Open, High = g.Max(r => r.High), Low = g.Min(r => r.Low),
                Close = g.Last().Close, Volume = g.Sum(r => r.Volume)
            }).ToList();
            var values = compute(bars);
            return groups.SelectMany((g, k) => g.Select(r => values[k])).ToArray();
        }

        /// <summary>
        /// Wilder's true range sum of the directional movement system: periods times Wilder's
        /// average of the true range (none on the first record), null before record periods.
        /// </summary>
        internal static double?[] TrueRangeSum(List<DataRecord> records, int periods)
        {
            var tr = records.Select((r, i) => i == 0 ? null
                : (double?)(Math.Max(r.High, records[i - 1].Close) - Math.Min(r.Low, records[i - 1].Close))).ToArray();
            var atr = Averages.WellesWilderSmoothing(Evaluator.ToField("TR", tr), periods, "R").GetField("R").Values();
            return atr.Select((v, i) => i < periods ? null : periods * v).ToArray();
        }

        /// <summary>
        /// Alligator line: Wilder's smoothing of (high + low) / 2 over periods, null before record
        /// periods, drawn shift records later.
        /// </summary>
        internal static double?[] Alligator(List<DataRecord> records, int periods, int shift)
        {
            return Chart.Alligator.ShiftedAverage(Evaluator.ToField("Median", Of(records, r => (r.High + r.Low) / 2)), periods, shift);
        }

        /// <summary>
        /// Flipit: the SMA of highs (main, the short line) and of lows (long), each drawn while its
        /// trend holds; the trend flips when the close passes the line by at least pip.
        /// </summary>
        internal static double?[] Flipit(List<DataRecord> records, int days, double pip, bool longLine)
        {
            int count = records.Count;
            double?[] up = new double?[count], down = new double?[count];
            double?[] high = Sma(Of(records, r => r.High), days), low = Sma(Of(records, r => r.Low), days);
            bool? trend = null;
            for (int index = days + 1; index < count - 2; index++)
            {
                double? downPrice = high[index - 1], upPrice = low[index - 1], diff = records[index + 1].Close;
                if (!downPrice.HasValue || !upPrice.HasValue)
                    continue;
                if (!trend.HasValue || trend.Value)
                    up[index + 1] = up[index + 2] = downPrice;
                if (!trend.HasValue || !trend.Value)
                    down[index + 1] = down[index + 2] = upPrice;
                if ((!trend.HasValue || trend.Value) && diff - downPrice >= pip)
                    trend = false;
                if ((!trend.HasValue || !trend.Value) && upPrice - diff >= pip)
                    trend = true;
            }
            return longLine ? down : up;
        }

        /// <summary>
        /// Stochastic RSI of source: line 0 the raw value (from the RSI, low and high one record
        /// before), 1 its SMA over kPeriods, 2 its SMA over dPeriods.
        /// </summary>
        internal static double?[] StochRsi(double?[] source, int rsiPeriods, int stochPeriods, int kPeriods, int dPeriods, int line)
        {
            double?[] k, d;
            var raw = Chart.StochRSI.CalculateStochRSI(rsiPeriods, stochPeriods, kPeriods, dPeriods, source.Length, source, out k, out d);
            return line == 0 ? raw : line == 1 ? k : d;
        }

        /// <summary>
        /// Chandelier stops: the stop while up (twin line) or down (main line); none with fewer
        /// than two records or periods over half of them.
        /// </summary>
        internal static double?[] ChandelierStops(List<BarData> bars, int periodsCount, double atrMultiplier, bool useCloseForExtremum, bool upLine)
        {
            double?[] twinA = null;
            var ret = bars.Count < 2 ? null : Chart.ChandelierStops.CalculateChandelierStops(periodsCount, atrMultiplier, useCloseForExtremum, bars, out twinA);
            return (upLine ? twinA : ret) ?? new double?[bars.Count];
        }

        /// <summary>
        /// T3: the volume-factor weighted sum of the 3rd to 6th of six chained EMAs, each seeded
        /// by the mean of its first periods values; null before record 6 * (periods - 1).
        /// </summary>
        internal static double?[] T3Tilson(double?[] source, int period, double increment)
        {
            double?[] ema3, ema4, ema5, ema6;
            var ema1 = Chart.T3Tilson.ExponentialMovingAverage(source, period, 0);
            var ema2 = Chart.T3Tilson.ExponentialMovingAverage(ema1, period, period - 1);
            ema3 = Chart.T3Tilson.ExponentialMovingAverage(ema2, period, (period - 1) * 2);
            ema4 = Chart.T3Tilson.ExponentialMovingAverage(ema3, period, (period - 1) * 3);
            ema5 = Chart.T3Tilson.ExponentialMovingAverage(ema4, period, (period - 1) * 4);
            ema6 = Chart.T3Tilson.ExponentialMovingAverage(ema5, period, (period - 1) * 5);
            double c6 = -increment * increment * increment;
            double c5 = 3 * increment * increment + 3 * increment * increment * increment;
            double c4 = -6 * increment * increment - 3 * increment - 3 * increment * increment * increment;
            double c3 = 1 + 3 * increment + increment * increment * increment + 3 * increment * increment;
            var t3 = new double?[source.Length];
            for (var i = Math.Max((period - 1) * 6, 0); i < source.Length; i++)
                t3[i] = c6 * ema6[i] + c5 * ema5[i] + c4 * ema4[i] + c3 * ema3[i];
            return t3;
        }

        /// <summary>
        /// Fractals: the high (up) or low (down) of a record that tops (bottoms) the two records
        /// after it and the two before it, or a flat run before it; records from count - 3 on are
        /// not tested.
        /// </summary>
        internal static double?[] Fractals(List<BarData> bars, bool upLine)
        {
            double?[] up, down;
            Chart.Fractals.CalculateFractal(bars, out up, out down);
            return upLine ? up : down;
        }

        /// <summary>
        /// Heikin-Ashi bar: part 0 open (the middle of the previous bar's open and close), 1 high,
        /// 2 low, 3 close ((open + high + low + close) / 4); the first bar is the record itself.
        /// </summary>
        internal static double?[] HeikinAshi(List<DataRecord> records, int part)
        {
            var result = new double?[records.Count];
            double open = 0, close = 0;
            for (int i = 0; i < records.Count; i++)
            {
                var r = records[i];
                double high = r.High, low = r.Low;
                if (i == 0)
                {
                    open = r.Open;
                    close = r.Close;
                }
                else
                {
                    open = (open + close) / 2;
                    close = (r.Open + r.High + r.Low + r.Close) / 4;
                    high = Math.Max(r.High, Math.Max(open, close));
                    low = Math.Min(r.Low, Math.Min(open, close));
                }
                result[i] = part == 0 ? open : part == 1 ? high : part == 2 ? low : close;
            }
            return result;
        }

        private static readonly TimeSpan ForexDayStart = new TimeSpan(17, 0, 0);

        /// <summary>
        /// The trading period of a time: the day or week from 17:00 (the records' own time), the
        /// calendar month or year.
        /// </summary>
        private static DateTime PivotPeriod(DateTime time, int timeFrame)
        {
            switch (timeFrame)
            {
                case 1:
                    var day = time.Add(-ForexDayStart).Date;
                    return day.AddDays(-(int)day.DayOfWeek);
                case 2:
                    return new DateTime(time.Year, time.Month, 1);
                case 3:
                    return new DateTime(time.Year, 1, 1);
                default:
                    return time.Add(-ForexDayStart).Date;
            }
        }

        /// <summary>
        /// Floor pivots from the high, low and close of the period before each record's period
        /// (time frame 0 daily, 1 weekly, 2 monthly, 3 yearly): line 0 the pivot, 1 to 3
        /// resistances R1 to R3, 4 to 6 supports S1 to S3. None in the first period.
        /// </summary>
        internal static double?[] Pivot(List<DataRecord> bars, int timeFrame, int line)
        {
            var result = new double?[bars.Count];
            if (bars.Count == 0)
                return result;
            double close = bars[0].Close, high = bars[0].High, low = bars[0].Low;
            // As in LORRIRIA.Indicators, the first period is the one of the first record's midnight.
            var period = PivotPeriod(bars[0].DateTime.Date, timeFrame);
            double? h = null, l = null, c = null;
            for (int s = 1; s < bars.Count; s++)
            {
                var current = PivotPeriod(bars[s].DateTime, timeFrame);
                if (current != period)
                {
                    h = high;
                    l = low;
                    c = close;
                    high = bars[s].High;
                    low = bars[s].Low;
                    period = current;
                }
                else
                {
                    high = Math.Max(high, bars[s].High);
                    low = Math.Min(low, bars[s].Low);
                }
                close = bars[s].Close;
                if (c == null)
                    continue;
                var p = (h + l + c) / 3;
                var levels = new[] { p, p * 2 - l, p + h - l, h + (p - l) * 2, p * 2 - h, p - h + l, l - (h - p) * 2 };
                result[s] = levels[line];
            }
            return result;
        }

        /// <summary>
        /// Classic targets: each record gets (high + low + last close) / 3 of its own day, week (a
        /// new one when the weekday goes down) or month once that period has closed; the records
        /// of the last, open period take the last pivot found (none when it is 0), and a period
        /// that starts on the last record gets that record's own (high + low + close) / 3.
        /// </summary>
        internal static double?[] ClassicTargets(List<DataRecord> bars, Func<DateTime, DateTime, bool> newPeriod)
        {
            var targets = new List<double?> { null };
            if (bars.Count == 0)
                return new double?[0];
            double hh = bars[0].High, ll = bars[0].Low;
            for (int i = 1; i < bars.Count; ++i)
            {
                if (newPeriod(bars[i - 1].DateTime, bars[i].DateTime))
                {
                    double target = (hh + ll + bars[i - 1].Close) / 3;
                    for (int j = 0; j < targets.Count; ++j)
                        if (targets[j] == null)
                            targets[j] = target;
                    hh = bars[i].High;
                    ll = bars[i].Low;
                    if (bars.Count - 1 == i)
                    {
                        targets.Add((bars[i].Low + bars[i].High + bars[i].Close) / 3);
                        break;
                    }
                }
                if (bars.Count - 1 == i)
                {
                    var last = targets.LastOrDefault(p => p != null);
                    if (last == 0)
                        last = null;
                    targets.Add(null);
                    for (int j = 0; j < targets.Count; ++j)
                        if (targets[j] == null)
                            targets[j] = last;
                    break;
                }
                hh = Math.Max(hh, bars[i].High);
                ll = Math.Min(ll, bars[i].Low);
                targets.Add(null);
            }
            return targets.Take(bars.Count).ToArray();
        }
    }
}
