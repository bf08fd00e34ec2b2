/*
 * Produces a Market Facilitation Index series from a bar history. The five price and volume
 * columns become named library fields in one navigator, the library's Index routine fills a RESULT
 * field, and that field is turned back into a nullable array. No parameters are read, and
 * validation always reports no problems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    class MarketFacilitationIndex : CustomCalculatedIndicator
    {
        public MarketFacilitationIndex(IndicatorManager im)
            : base(im, IndicatorType.MarketFacilitationIndex)
        { }

       
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] open = history.Select(e => e.Open).Cast<double?>().ToArray();
            double?[] high = history.Select(e => e.High).Cast<double?>().ToArray();
            double?[] low = history.Select(e => e.Low).Cast<double?>().ToArray();
            double?[] close = history.Select(e => e.Close).Cast<double?>().ToArray();
            // Volume is needed alongside the price columns because the index relates each bar's
            // range to its volume.
            double?[] volume = history.Select(e => e.Volume).Cast<double?>().ToArray();

            return CalculateMarketFacilitationIndex(open, high, low, close, volume);
        }

        private double?[] CalculateMarketFacilitationIndex(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume)
        {
            Field fOpenSource = ToField("Open", open);
            Field fHighSource = ToField("High", high);
            Field fLowSource = ToField("Low", low);
            Field fCloseSource = ToField("Close", close);
            Field fVolume = ToField("Volume", volume);

            Navigator nav = CreateNavigator(fOpenSource, fHighSource, fLowSource, fCloseSource, fVolume);
            // Unlike the other library calls in these indicators, this one receives only the
            // recordset and not the navigator itself.
            Field fResult = Index.MarketFacilitationIndex(nav.Recordset_, "RESULT").GetField("RESULT");
            return FromField(fResult);
        }

        public static List<string> ValidateParameters(List<object> parameter, int chartSize)
        {
            // An empty list means no validation messages, whatever the argument count.
            return new List<string>();
        }
    }
}
