/*
 * Marks candlestick patterns on a list of price records. Find and First wrap the records in a Bars
 * helper and return one value per record. The first ten records get null; after that, Find gives 1
 * or 0 for one named pattern, and First gives the 1-based Names position of the first matching
 * pattern. Bars.Is dispatches on the name at a Names index, and its shape helpers read open, high,
 * low and close straight from the list. Patterns look back at most five records, which the
 * ten-record warm-up keeps inside the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// Candlestick patterns for CANDLESTICKPATTERN() = NAME. A body is long when it is over 1.3
    /// times the mean body of the ten records before and small under half of it; a doji's body is
    /// at most a tenth of its range. A record needs ten records before it to be judged.
    /// </summary>
    internal static class Candlesticks
    {
        /// <summary>
        /// Records before this index get null; it also sets the averaging window and keeps
        /// lookbacks such as i - 5 non-negative.
        /// </summary>
        private const int Needed = 10;

        /// <summary>
        /// Order matters: First reports a pattern's position here plus one, and Evaluator turns a
        /// bare pattern name into the same number, so reordering changes script results.
        /// </summary>
        public static readonly string[] Names =
        {
            "LONG_BODY", "DOJI", "HAMMER", "HARAMI", "STAR", "DOJI_STAR", "MORNING_STAR", "EVENING_STAR", "PIERCING_LINE",
            "BULLISH_ENGULFING_LINE", "HANGING_MAN", "DARK_CLOUD_COVER", "BEARISH_ENGULFING_LINE", "BEARISH_DOJI_STAR",
            "BEARISH_SHOOTING_STAR", "SPINNING_TOPS", "HARAMI_CROSS", "BULLISH_TRISTAR", "THREE_WHITE_SOLDIERS", "THREE_BLACK_CROWS",
            "ABANDONED_BABY", "BULLISH_UPSIDE_GAP", "BULLISH_HAMMER", "BULLISH_KICKING", "BEARISH_KICKING", "BEARISH_BELT_HOLD",
            "BULLISH_BELT_HOLD", "BEARISH_TWO_CROWS", "BULLISH_MATCHING_LOW"
        };

        public static int IndexOf(string name)
        {
            // Returns -1 for a name not in the list.
            return Array.IndexOf(Names, name);
        }

        /// <summary>
        /// 1 where the named pattern ends on a record, 0 where it doesn't.
        /// </summary>
        public static double?[] Find(string name, List<DataRecord> records)
        {
            var bars = new Bars(records);
            var index = IndexOf(name);
            // Each record index is judged on its own; e.g. with 12 records, entries 0 to 9 are
            // null and entries 10 and 11 are 1 or 0.
            return records.Select((r, i) => i < Needed ? null : (double?)(bars.Is(index, i) ? 1 : 0)).ToArray();
        }

        /// <summary>
        /// The place in Names (from 1) of the first pattern found on each record, 0 for none.
        /// </summary>
        public static double?[] First(List<DataRecord> records)
        {
            var bars = new Bars(records);
            // Tests patterns in Names order and stops at the first match; FirstOrDefault yields 0
            // when none matches, which is why positions start at 1. E.g. a record that is both a
            // DOJI and a HARAMI_CROSS gives 2.
            return records.Select((r, i) => i < Needed ? null : (double?)Enumerable.Range(0, Names.Length).Where(k => bars.Is(k, i)).Select(k => k + 1).FirstOrDefault()).ToArray();
        }

        private class Bars
        {
            /// <summary>
            /// Holds the caller's list itself, not a copy, and every helper indexes it directly.
            /// </summary>
            private readonly List<DataRecord> _records;

            public Bars(List<DataRecord> records)
            {
                _records = records;
            }

            double O(int i) { return _records[i].Open; }
            double H(int i) { return _records[i].High; }
            double L(int i) { return _records[i].Low; }
            double C(int i) { return _records[i].Close; }
            /// <summary>
            /// Body is the open-close distance whichever way the candle ran; Top and Bottom are the
            /// body's edges, and Upper and Lower the wicks beyond them.
            /// </summary>
            double Body(int i) { return Math.Abs(C(i) - O(i)); }
            double Range(int i) { return H(i) - L(i); }
            double Top(int i) { return Math.Max(O(i), C(i)); }
            double Bottom(int i) { return Math.Min(O(i), C(i)); }
            double Upper(int i) { return H(i) - Top(i); }
            double Lower(int i) { return Bottom(i) - L(i); }
            double Mid(int i) { return (O(i) + C(i)) / 2; }
            bool Bull(int i) { return C(i) > O(i); }
            bool Bear(int i) { return C(i) < O(i); }
            /// <summary>
            /// Mean body of the Needed records before i, excluding i itself: for i = 10 it averages
            /// records 0 to 9. For i = 0 the range would be empty and Average would throw, but Is
            /// is only called from index Needed on.
            /// </summary>
            double AverageBody(int i) { return Enumerable.Range(Math.Max(0, i - Needed), Math.Min(i, Needed)).Average(k => Body(k)); }
            bool Long(int i) { return Body(i) > 1.3 * AverageBody(i); }
            bool Small(int i) { return Body(i) < 0.5 * AverageBody(i); }
            /// <summary>
            /// Also true for a flat record with zero range, since 0 &lt;= 0.
            /// </summary>
            bool Doji(int i) { return Body(i) <= 0.1 * Range(i); }
            /// <summary>
            /// The Range &gt; 0 test keeps a flat record from counting, since 0 &gt;= 0 would
            /// otherwise pass.
            /// </summary>
            bool Marubozu(int i) { return Range(i) > 0 && Body(i) >= 0.9 * Range(i); }
            /// <summary>
            /// E.g. open 10, close 10.5, low 9, high 10.55: range 1.55, lower wick 1 &gt;= 2 * 0.5,
            /// upper wick 0.05 &lt;= 0.155, so it matches.
            /// </summary>
            bool HammerShape(int i) { return Range(i) > 0 && Lower(i) >= 2 * Body(i) && Upper(i) <= 0.1 * Range(i); }
            /// <summary>
            /// The body of i lies within the body of i - 1, with the edges included.
            /// </summary>
            bool Inside(int i) { return Top(i) <= Top(i - 1) && Bottom(i) >= Bottom(i - 1); }
            /// <summary>
            /// The two bodies don't overlap: the body of i lies wholly above or wholly below that
            /// of i - 1.
            /// </summary>
            bool Gapped(int i) { return Bottom(i) > Top(i - 1) || Top(i) < Bottom(i - 1); }
            bool OpensInBody(int i) { return O(i) <= Top(i - 1) && O(i) >= Bottom(i - 1); }

            public bool Is(int pattern, int i)
            {
                // BULLISH_MATCHING_LOW, the last name, has no case of its own and is handled by
                // default.
                switch (Names[pattern])
                {
                    case "LONG_BODY": return Long(i);
                    case "DOJI": return Doji(i);
                    case "HAMMER": return HammerShape(i);
                    case "HARAMI": return Long(i - 1) && Small(i) && Inside(i);
                    case "STAR": return Long(i - 1) && Small(i) && Gapped(i);
                    case "DOJI_STAR": return Long(i - 1) && Doji(i) && Gapped(i);
                    case "MORNING_STAR": return Bear(i - 2) && Long(i - 2) && Small(i - 1) && Top(i - 1) < Bottom(i - 2) && Bull(i) && C(i) > Mid(i - 2);
                    case "EVENING_STAR": return Bull(i - 2) && Long(i - 2) && Small(i - 1) && Bottom(i - 1) > Top(i - 2) && Bear(i) && C(i) < Mid(i - 2);
                    case "PIERCING_LINE": return Bear(i - 1) && Long(i - 1) && Bull(i) && O(i) < L(i - 1) && C(i) > Mid(i - 1) && C(i) < O(i - 1);
                    case "BULLISH_ENGULFING_LINE": return Bear(i - 1) && Bull(i) && O(i) <= C(i - 1) && C(i) >= O(i - 1) && Body(i) > Body(i - 1);
                    // HANGING_MAN and BULLISH_HAMMER share the hammer shape and differ only in
                    // trend: the close of i - 1 is above (hanging man) or below (bullish hammer)
                    // the close five records earlier, and equal closes match neither.
                    case "HANGING_MAN": return HammerShape(i) && C(i - 1) > C(i - 5);
                    case "DARK_CLOUD_COVER": return Bull(i - 1) && Long(i - 1) && Bear(i) && O(i) > H(i - 1) && C(i) < Mid(i - 1) && C(i) > O(i - 1);
                    case "BEARISH_ENGULFING_LINE": return Bull(i - 1) && Bear(i) && O(i) >= C(i - 1) && C(i) <= O(i - 1) && Body(i) > Body(i - 1);
                    case "BEARISH_DOJI_STAR": return Bull(i - 1) && Long(i - 1) && Doji(i) && Bottom(i) > Top(i - 1);
                    case "BEARISH_SHOOTING_STAR": return Bull(i - 1) && Range(i) > 0 && Upper(i) >= 2 * Body(i) && Lower(i) <= 0.1 * Range(i) && Bottom(i) > Top(i - 1);
                    case "SPINNING_TOPS": return !Doji(i) && Body(i) <= 0.3 * Range(i) && Upper(i) > Body(i) && Lower(i) > Body(i);
                    case "HARAMI_CROSS": return Long(i - 1) && Doji(i) && Inside(i);
                    case "BULLISH_TRISTAR": return Doji(i - 2) && Doji(i - 1) && Doji(i) && Top(i - 1) < Bottom(i - 2) && Top(i - 1) < Bottom(i);
                    case "THREE_WHITE_SOLDIERS":
                        return Enumerable.Range(0, 3).All(k => Bull(i - k) && !Small(i - k)) && C(i) > C(i - 1) && C(i - 1) > C(i - 2) && OpensInBody(i) && OpensInBody(i - 1);
                    case "THREE_BLACK_CROWS":
                        return Enumerable.Range(0, 3).All(k => Bear(i - k) && !Small(i - k)) && C(i) < C(i - 1) && C(i - 1) < C(i - 2) && OpensInBody(i) && OpensInBody(i - 1);
                    case "ABANDONED_BABY":
                        // Either direction counts: a doji gapped wholly, by high and low rather
                        // than body, away from the candles on both sides of it.
                        return Doji(i - 1) && ((Bear(i - 2) && H(i - 1) < L(i - 2) && Bull(i) && L(i) > H(i - 1)) || (Bull(i - 2) && L(i - 1) > H(i - 2) && Bear(i) && H(i) < L(i - 1)));
                    case "BULLISH_UPSIDE_GAP":
                        return Bull(i - 2) && Bull(i - 1) && L(i - 1) > H(i - 2) && Bear(i) && O(i) < C(i - 1) && O(i) > O(i - 1) && C(i) < O(i - 1) && C(i) > H(i - 2);
                    case "BULLISH_HAMMER": return HammerShape(i) && C(i - 1) < C(i - 5);
                    case "BULLISH_KICKING": return Bear(i - 1) && Marubozu(i - 1) && Bull(i) && Marubozu(i) && L(i) > H(i - 1);
                    case "BEARISH_KICKING": return Bull(i - 1) && Marubozu(i - 1) && Bear(i) && Marubozu(i) && H(i) < L(i - 1);
                    case "BEARISH_BELT_HOLD": return Bear(i) && Long(i) && Upper(i) <= 0.05 * Range(i);
                    case "BULLISH_BELT_HOLD": return Bull(i) && Long(i) && Lower(i) <= 0.05 * Range(i);
                    case "BEARISH_TWO_CROWS":
                        return Bull(i - 2) && Long(i - 2) && Bear(i - 1) && Bottom(i - 1) > C(i - 2) && Bear(i) && O(i) < O(i - 1) && O(i) > C(i - 1) && C(i) < C(i - 2) && C(i) > O(i - 2);
                    // BULLISH_MATCHING_LOW: two bearish records whose closes differ by at most 5%
                    // of the mean body; e.g. a mean body of 2 allows closes within 0.1 of each
                    // other.
                    default: return Bear(i - 1) && Bear(i) && Math.Abs(C(i) - C(i - 1)) <= 0.05 * AverageBody(i);
                }
            }
        }
    }
}
