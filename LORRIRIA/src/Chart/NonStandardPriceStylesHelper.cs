/*
 * Builds non-standard chart price styles, Renko bricks and line-break lines, from ordinary BarData
 * bars. GetBoxSize picks the brick height. ConvertToRenko and ConvertToLineBreak rebuild a whole
 * history through the private Renko and ThreeLineBreak state machines, which read closes and dates
 * and hand open and close lists back by ref. The other public methods turn one live quote into the
 * next bricks, or reshape a provisional bar against the last finished one. Synthetic bars get
 * dates one tick apart so they stay distinct and ordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;

namespace LORRIRIA.Chart
{
    public static class NonStandardPriceStylesHelper
    {
        /// <summary>
        /// In Fixed style, a special symbol uses one hundredth of the last close (1500 gives 15),
        /// which needs a non-empty bars list; otherwise the size is BoxSize pips, e.g. 10 × 0.0001
        /// = 0.001. Any other style uses the last ATR value over ATRLength bars, or 0.001 if
        /// building or computing the ATR throws.
        /// </summary>
        public static double GetBoxSize(List<BarData> bars, MPDSettings settings, double pipSize, bool specSymbol)
        {
            if (settings.SelectedRenkoStyle == RenkoStyle.Fixed)
            {
                if (specSymbol)
                {
                    return bars.Last().Close/100;
                }
                return settings.BoxSize*pipSize;
            }
            try
            {
                // The ATR runs on a wrapped ModulusFE indicator attached to a throwaway chart
                // panel, filled with its type's default parameters before parameter 1 is set to
                // ATRLength.
                ATR atr = new ATR(null);

                atr.WrappedIndicator =
                    new ModulusFE.Indicators.CustomIndicator("ATR",
                        new ModulusFE.ChartPanel(new ModulusFE.StockChartX(),
                            ModulusFE.ChartPanel.PositionType.AlignBottom));

                foreach (var parameter in ModulusFE.StockChartX_IndicatorsParameters.GetIndicatorParameters(atr.IndicatorType))
                {
                    atr.WrappedIndicator.AddParameter(parameter.Name, parameter.ParameterType, parameter.DefaultValue, parameter.ValueType);
                }

                atr.WrappedIndicator.SetParameterValue(0, "");
                atr.WrappedIndicator.SetParameterValue(1, settings.ATRLength);

                return atr.GetLastATRValue(bars);
            }
            catch (Exception ex)
            {

            }
            return 0.001;
        }

        /// <summary>
        /// Turns one quote into bricks that continue from the last bar. A move in the last brick's
        /// colour counts whole boxes plus one, and a move against it counts only whole boxes. With
        /// box 10 and a green bar 100→110, quote 135 gives (25/10+1)=3 bricks 110→120→130→140, and
        /// quote 85 gives 2 bricks 100→90→80.
        /// </summary>
        public static List<BarData>  ProcessQuoteOnRenko(double quotePrice, DateTime lastBarTime, double lastClose, BarData lastBar, double boxSize)
        {
            List<BarData> newBars = new List<BarData>();
            bool isUp = false;
            int boxesToChange = 0;
            bool orrigBarGreen = lastBar.Open < lastBar.Close;
            DateTime time = lastBarTime;

            if (orrigBarGreen)
            {
                if (quotePrice > lastClose)
                {
                    isUp = true;
                    boxesToChange = (int)((quotePrice - lastClose) / boxSize + 1);
                }
                else if (quotePrice < lastClose)
                {
                    isUp = false;
                    boxesToChange = (int)((lastClose - quotePrice) / boxSize);
                }
            }
            else
            {
                if (quotePrice > lastClose)
                {
                    isUp = true;
                    boxesToChange = (int)((quotePrice - lastClose) / boxSize);
                }
                else if (quotePrice < lastClose)
                {
                    isUp = false;
                    boxesToChange = (int)((lastClose - quotePrice) / boxSize + 1);
                }
            }

            double tmp = lastClose;

            // Only a reversal shifts the start one box against the new direction; a continuation
            // starts at lastClose.
            if (isUp && !orrigBarGreen)
            {
                tmp += boxSize;
            }
            else if (!isUp & orrigBarGreen)
            {
                tmp -= boxSize;
            }

            for (int i = 0; i < boxesToChange; i++)
            {
                // Each brick is dated one tick after the previous one, starting one tick after
                // lastBarTime.
                time = time.AddTicks(1);
                var newBar = new BarData();
                newBar.Date = time;

                if (isUp)
                {
                    newBar.Open = tmp + i*boxSize;
                    newBar.Low = newBar.Open;

                    newBar.Close = newBar.Open + boxSize;
                    newBar.High = newBar.Close;
                }
                else
                {
                    newBar.Open = tmp - i * boxSize;
                    newBar.High = newBar.Open;

                    newBar.Close = newBar.Open - boxSize;
                    newBar.Low = newBar.Close;
                }

                newBars.Add(newBar);
            }

            // If there is no whole box, the result is a single flat bar at the quote price, which
            // also covers a quote equal to lastClose.
            if (boxesToChange == 0)
            {
                time = time.AddTicks(1);
                var newBar = new BarData();
                newBar.Date = time;
                newBar.High = newBar.Low = newBar.Open = newBar.Close = quotePrice;
                newBars.Add(newBar);
            }


            return newBars;
        }

        /// <summary>
        /// Returns only the completed bricks a quote adds after lastBar; lastBarTime serves only
        /// for the tick-spaced dates. Continuing bricks start at the last close and reversal bricks
        /// at the last open, counting whole boxes only. With box 10 and green 100→110, quote 135
        /// gives 110→120→130, and quote 75 gives 100→90→80.
        /// </summary>
        public static List<BarData> GetNewOrigRenko(double quotePrice, DateTime lastBarTime, double lastClose, BarData lastBar, double boxSize)
        {
            List<BarData> newBars = new List<BarData>();

            bool orrigBarGreen = lastBar.Open < lastBar.Close;
            // Quote, open and close are rounded to 5 decimals, and each brick edge is rounded
            // again after stepping by boxSize, so comparisons and steps use the same 5-decimal
            // values.
            quotePrice =Math.Round(quotePrice, 5);


            double open = Math.Round(lastBar.Open,5);
            double close = Math.Round(lastBar.Close,5);
            double tmp = 0;

            DateTime time = lastBarTime;

            if (orrigBarGreen)
            {
                if (quotePrice < close)
                {
                    // A quote between the open and close of a green brick completes nothing, so
                    // the list is empty. A quote exactly at open passes on but yields zero bricks.
                    if (quotePrice > open)
                    {
                        return newBars;
                    }

                    tmp = Math.Round(open, 5);

                    int count = (int)Math.Truncate(Math.Round(tmp - quotePrice, 5) / boxSize);
                    for (int i = 0; i < count; i++)
                    {
                        time = time.AddTicks(1);
                        BarData bar = new BarData();
                        bar.Date = time;
                        bar.Open = tmp;

                        bar.High = bar.Open;

                        tmp = Math.Round(bar.Open - boxSize, 5);
                        bar.Close = tmp;

                        bar.Low = bar.Close;

                        newBars.Add(bar);
                    }
                }
                else
                {
                    tmp = Math.Round(close, 5);

                    int count = (int)Math.Truncate(Math.Round(quotePrice - tmp, 5) / boxSize);
                    for (int i = 0; i < count; i++)
                    {
                        time = time.AddTicks(1);
                        BarData bar = new BarData();
                        bar.Date = time;
                        bar.Open = tmp;

                        bar.Low = bar.Open;

                        tmp = Math.Round(bar.Open + boxSize, 5);
                        bar.Close = tmp;

                        bar.High = bar.Close;
                        newBars.Add(bar);
                    }
                }
            }
            else
            {
                // A red brick mirrors the green case. A rise past close is a reversal counted up
                // from the open (its top), and a fall continues down from the close.
                if (quotePrice > close)
                {
                    if (quotePrice < open)
                    {
                        return newBars;
                    }

                    tmp = Math.Round(open, 5);

                    int count = (int)Math.Truncate(Math.Round(quotePrice - tmp, 5) / boxSize);
                    for (int i = 0; i < count; i++)
                    {
                        time = time.AddTicks(1);
                        BarData bar = new BarData();
                        bar.Date = time;
                        bar.Open = tmp;

                        bar.Low = bar.Open;

                        tmp = Math.Round(bar.Open + boxSize, 5);
                        bar.Close = tmp;

                        bar.High = bar.Close;
                        newBars.Add(bar);
                    }
                }
                else
                {
                    tmp = Math.Round(close, 5);

                    int count = (int)Math.Truncate(Math.Round(tmp - quotePrice, 5) / boxSize);
                    for (int i = 0; i < count; i++)
                    {
                        time = time.AddTicks(1);
                        BarData bar = new BarData();
                        bar.Date = time;
                        bar.Open = tmp;

                        bar.High = bar.Open;

                        tmp = Math.Round(bar.Open - boxSize, 5);
                        bar.Close = tmp;
                        bar.Low = bar.Close;
                        newBars.Add(bar);
                    }
                }
            }

            return newBars;
        }

        /// <summary>
        /// Reshapes lastLightBar for a quote against lastOrigBar. Inside its Low..High range the
        /// bar becomes flat at the quote. Below that range it runs from Low down to the quote, and
        /// above it from High up to the quote. Only the four prices are written.
        /// </summary>
        public static void ProcessQuoteOnLineBreak(double quotePrice, BarData lastOrigBar, ref BarData lastLightBar)
        {
            if (quotePrice >= lastOrigBar.Low && quotePrice <= lastOrigBar.High)
            {
                lastLightBar.High = lastLightBar.Low = lastLightBar.Open = lastLightBar.Close = quotePrice;
                
                return;
            }

            if (quotePrice < lastOrigBar.Low)
            {
                lastLightBar.Open = lastLightBar.High = lastOrigBar.Low;
                lastLightBar.Close = lastLightBar.Low = quotePrice;
                return;
            }

            if (quotePrice > lastOrigBar.High)
            {
                lastLightBar.Open = lastLightBar.Low = lastOrigBar.High;
                lastLightBar.Close = lastLightBar.High = quotePrice;
            }
        }

        /// <summary>
        /// ThreeLineBreak replaces close and fills open by ref, one entry per line, and returns the
        /// matching dates, so index i in all three lists describes the same line. High and Low are
        /// the larger and smaller of open and close, and Volume is 0.
        /// </summary>
        public static List<BarData> ConvertToLineBreak(List<BarData> bars, int lines)
        {
            var close = bars.Select(a => a.Close).ToList();
            var open = new List<double>();
            var time = ThreeLineBreak(bars.Select(a => a.Date).ToList(), ref close, ref open, lines);

            var tmpBars = new List<BarData>();
            var i = 0;
            foreach (var t in time)
            {
                var bar = new BarData
                {
                    Date = t,
                    Open = open[i],
                    High = Math.Max(open[i], close[i]),
                    Low = Math.Min(open[i], close[i]),
                    Close = close[i],
                    Volume = 0
                };
                i++;
                tmpBars.Add(bar);
            }
            return tmpBars;
        }

        /// <summary>
        /// Works like ConvertToLineBreak but through Renko, then keeps only the last barsAmount
        /// bricks; 150 bricks with barsAmount 100 skips the first 50.
        /// </summary>
        public static List<BarData> ConvertToRenko(List<BarData> bars, double boxSize, int barsAmount, bool skipLast = true)
        {
            var close = bars.Select(a => a.Close).ToList();
            var open = new List<double>();
            var time = Renko(bars.Select(a => a.Date).ToList(), ref close, ref open, boxSize, barsAmount, skipLast);

            var tmpBars = new List<BarData>();

            var i = 0;
            foreach (var t in time)
            {
                var bar = new BarData
                {
                    Date = t,
                    Open = open[i],
                    High = Math.Max(open[i], close[i]),
                    Low = Math.Min(open[i], close[i]),
                    Close = close[i],
                    Volume = 0
                };
                i++;
                tmpBars.Add(bar);
            }
            var lastItem = tmpBars.Count;
            if (lastItem > barsAmount)
                tmpBars = tmpBars.Skip(Math.Max(0, lastItem - barsAmount)).ToList();
            return tmpBars;
        }

        /// <summary>
        /// State 0 waits for a direction; nNewState (1) means the newest line rose and nDecState
        /// (2) that it fell. nBoxVal holds the newest line's open and nBoxValNext its close. The
        /// first close sets the base, and the second makes the first line from base to it, rising
        /// unless it is lower. nBoxVal == 0 marks an unset base.
        /// </summary>
        private static List<DateTime> ThreeLineBreak(List<DateTime> time, ref List<double> close, ref List<double> open, int lines)
        {
            var aRes = new List<DateTime>();
            var aOpen = new List<double>();

            var aClose = new List<double>();


            var nState = 0;
            var nNewState = 1;
            var nDecState = 2;
            double nBoxVal = 0;
            double nBoxValNext = 0;

            for (var i = 0; i < time.Count; i++)
            {
                switch (nState)
                {
                    case 0:
                        if (nBoxVal == 0)
                        {
                            nBoxVal = close[i];
                        }
                        else
                        {
                            nBoxValNext = close[i];
                            if (nBoxValNext < nBoxVal)
                                nState = nDecState;
                            else
                                nState = nNewState;

                            aOpen.Add(nBoxVal);
                            aClose.Add(nBoxValNext);

                            aRes.Add(time[i]);
                        }
                        break;
                    default:
                        double upBox = 0;
                        var downBox = double.MaxValue;
                        var nBarIndex = aClose.Count - 1;

                        // Takes the price range of the last `lines` lines, or of all lines if
                        // fewer exist. A close must leave this whole range to add a line, and a
                        // close inside it adds nothing.
                        for (var j = 0; j < lines; j++)
                        {
                            if (nBarIndex - j < 0)
                            {
                                break;
                            }
                            upBox = Math.Max(aClose[nBarIndex - j], upBox);
                            upBox = Math.Max(aOpen[nBarIndex - j], upBox);
                            downBox = Math.Min(aClose[nBarIndex - j], downBox);
                            downBox = Math.Min(aOpen[nBarIndex - j], downBox);
                        }

                        if (close[i] > upBox)
                        {
                            // Continuing up, the line opens at the previous close. Reversing from
                            // a fall, it opens at nBoxVal, the last down line's open (its top).
                            if (nState == nNewState)
                            {
                                nBoxVal = nBoxValNext;
                                aOpen.Add(nBoxVal);
                                nBoxValNext = close[i];
                                aClose.Add(nBoxValNext);
                            }
                            else if (nState == nDecState)
                            {
                                aOpen.Add(nBoxVal);

                                nBoxValNext = close[i];

                                aClose.Add(nBoxValNext);
                            }

                            nState = nNewState;
                            aRes.Add(time[i]);
                        }
                        else if (close[i] < downBox)
                        {
                            if (nState == nNewState)
                            {
                                aOpen.Add(nBoxVal);
                                nBoxValNext = close[i];
                                aClose.Add(nBoxValNext);

                            }
                            else if (nState == nDecState)
                            {
                                nBoxVal = nBoxValNext;
                                aOpen.Add(nBoxVal);
                                nBoxValNext = close[i];
                                aClose.Add(nBoxValNext);
                            }

                            nState = nDecState;
                            aRes.Add(time[i]);
                        }
                        break;
                }
            }
            // The caller's variables now point to the line lists; the input close list itself is
            // not modified.
            open = aOpen;
            close = aClose;
            return aRes;
        }

        /// <summary>
        /// Builds bricks on a box grid. nBoxUpVal and nBoxDoneVal hold the newest brick's top and
        /// bottom. A close at least one box below the bottom adds trunc((bottom−close)/box) falling
        /// bricks; a close at least one box above the top adds rising ones. With box 10 and brick
        /// 120–130, close 95 gives 2 bricks 120→110→100, then close 125 adds 110→120.
        /// </summary>
        private static List<DateTime> Renko(List<DateTime> time, ref List<double> close, ref List<double> open, double boxSize, int barsAmount, bool skipLast)
        {

            var aRes = new List<DateTime>();
            double nBoxUpVal = 0;
            double nBoxDoneVal = 0;

            var nState = 0;
            var nUpState = 1;
            var nDnState = 2;

            if (open != null)
                open.Clear();
            else
                open = new List<double>();

            var aClose = new List<double>();

            // The box and every brick edge are rounded to 5 decimals, so repeated steps of boxSize
            // stay on the values the thresholds compare against.
            boxSize = Math.Round(boxSize, 5);

            // With skipLast the final close never drives brick building; the first pass also reads
            // close[i + 1], the next close.
            var totalbars = skipLast ? close.Count - 1 : close.Count;
            for (var i = 0; i < totalbars; i++)
            {
                double nLastNewState = close[i];

                // This runs on the first pass only. close[0] and close[1] are snapped down to the
                // grid (127 with box 10 becomes 120). If the next snapped value is higher, the
                // seed brick runs from grid to grid+box; otherwise it gets bottom next−box and top
                // next, stored as open and close. The snapped close still goes through the checks
                // below.
                if (nState == 0)
                {
                    nLastNewState = Math.Floor(nLastNewState / boxSize) * boxSize;
                    nLastNewState = Math.Round(nLastNewState, 5);

                    var nextNewState = (double)close[i + 1];
                    nextNewState = Math.Floor(nextNewState / boxSize) * boxSize;
                    nextNewState = Math.Round(nextNewState, 5);
                    if (nextNewState > nLastNewState)
                    {
                        nState = nUpState;
                        nBoxUpVal = nLastNewState + boxSize;

                        nBoxDoneVal = nLastNewState;
                        aClose.Add(Math.Round(nBoxUpVal, 5));
                        open.Add(Math.Round(nBoxDoneVal, 5));
                    }
                    else
                    {
                        nState = nDnState;
                        nBoxUpVal = nextNewState;
                        nBoxDoneVal = nextNewState - boxSize;
                        aClose.Add(Math.Round(nBoxUpVal, 5));
                        open.Add(Math.Round(nBoxDoneVal, 5));
                    }
                    aRes.Add(time[i]);
                }

                // The falling check comes first, so one close adds falling or rising bricks but
                // never both.
                if (nLastNewState <= (Math.Round(nBoxDoneVal - boxSize, 5)))
                {
                    var curTS = time[i];
                    var nBrickDown =
                        (int)
                            Math.Truncate(
                                Math.Round(nBoxDoneVal - nLastNewState, 5) / boxSize);

                    for (var nBrick = 0; nBrick < nBrickDown; nBrick++)
                    {
                        nState = nDnState;
                        nBoxUpVal = nBoxDoneVal;
                        nBoxDoneVal -= boxSize;
                        aClose.Add(Math.Round(nBoxDoneVal, 5));
                        open.Add(Math.Round(nBoxUpVal, 5));

                        // Bricks from one close share its date plus 0, 1, 2… ticks, which keeps
                        // the dates distinct and increasing.
                        aRes.Add(curTS);
                        curTS = curTS.AddTicks(1);
                    }
                }
                else if (nLastNewState >= (Math.Round(nBoxUpVal + boxSize, 5)))
                {
                    var curTS = time[i];
                    var nBrickUp = (int)Math.Truncate(Math.Round(nLastNewState - nBoxUpVal, 5) / boxSize);
                    for (var nBrick = 0; nBrick < nBrickUp; nBrick++)
                    {
                        nState = nUpState;
                        nBoxDoneVal = nBoxUpVal;
                        nBoxUpVal += boxSize;
                        aClose.Add(Math.Round(nBoxUpVal, 5));
                        open.Add(Math.Round(nBoxDoneVal, 5));

                        aRes.Add(curTS);
                        curTS = curTS.AddTicks(1);
                    }
                }
            }
            close = aClose;
            return aRes;
        }
    }
}
