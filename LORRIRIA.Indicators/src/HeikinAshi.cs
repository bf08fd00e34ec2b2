/*
 * Builds Heikin-Ashi style candles from price bars and splits them into eight arrays. Each new
 * candle's Open averages the previous candle's Open and Close, and its Close averages the current
 * bar's four prices. For candles that are not rising, High and Low are stored swapped, and the
 * split below reads that swap back. The results go to the wrapped indicator and to three twins, so
 * at least three twins must exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public class HeikinAshi : CustomCalculatedIndicator
    {
        public const string KeyPrefix = "HeikinAshiIndicator_";

        public HeikinAshi(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.HeikinAshi)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            int index;
            List<BarData> tmpList;

            int numberOfElements = bars.Count;
            tmpList = new List<BarData>();

            // An empty list yields an empty array before bars[0] is read.
            if (bars.Count == 0)
            {
                return new double?[numberOfElements];
            }

            var barData = new BarData();

            barData.Open = bars[0].Open;
            barData.Close = bars[0].Close;
            // The first candle copies the bar, and a bar that does not close above its open gets
            // High and Low stored swapped.
            if (bars[0].Open < bars[0].Close)
            {
                barData.Low = bars[0].Low;
                barData.High = bars[0].High;
            }
            else
            {
                barData.Low = bars[0].High;
                barData.High = bars[0].Low;
            }
            tmpList.Add(barData);

            for (int i = 1; i < numberOfElements; i++)
            {
                // tempClose becomes the new Open and tempOpen the new Close. Example: a previous
                // candle with Open 10 and Close 12, and a bar of 12/14/11/13, give Open 11, Close
                // 12.5, High 14 and Low 11.
                double tempClose = (tmpList[i - 1].Open + tmpList[i - 1].Close) / 2;
                double tempOpen = (bars[i].Open + bars[i].High + bars[i].Low + bars[i].Close) / 4;
                double tempHigh = Math.Max(bars[i].High, Math.Max(tempClose, tempOpen));
                double tempLow = Math.Min(bars[i].Low, Math.Min(tempClose, tempOpen));

                barData = new BarData();
                barData.Open = tempClose;
                barData.Close = tempOpen;

                if(tempClose < tempOpen)
                {
                    barData.Low = tempLow;
                    barData.High = tempHigh;
                }
                else
                {
                    barData.Low = tempHigh;
                    barData.High = tempLow;
                }

                tmpList.Add(barData);
            }

            double?[] upperHandleData = new double?[numberOfElements];
            double?[] upperBodyData   = new double?[numberOfElements];
            double?[] lowerBodyData   = new double?[numberOfElements];
            double?[] lowerHandleData = new double?[numberOfElements];

            double?[] body1Upper = new double?[numberOfElements];
            double?[] body1Lower = new double?[numberOfElements];
            double?[] body2Upper = new double?[numberOfElements];
            double?[] body2Lower = new double?[numberOfElements];

            // Each position fills exactly one array of each pair and leaves the other null. High
            // above Low goes to the upper handle arrays, and anything else, including equal
            // values, goes to the lower ones. Open above Close picks the upper or lower body
            // arrays in the same way.
            for (index = 0; index < tmpList.Count; index++)
            {
                if (tmpList[index].High > tmpList[index].Low)
                {
                    upperHandleData[index] = tmpList[index].High;
                    body1Lower[index] = tmpList[index].Low;
                }
                else
                {
                    lowerHandleData[index] = tmpList[index].High;
                    body2Lower[index] = tmpList[index].Low;
                }

                if (tmpList[index].Open > tmpList[index].Close)
                {
                    upperBodyData[index] = tmpList[index].Open;
                    body1Upper[index] = tmpList[index].Close;
                }
                else
                {
                    lowerBodyData[index] = tmpList[index].Open;
                    body2Upper[index] = tmpList[index].Close;
                }
            }

            ((ModulusFE.Indicators.Indicator)WrappedIndicator).HeikenShiData = body1Lower;

            // Twins 0 to 2 take the remaining value series, each paired with its matching
            // HeikenShiData array; the main series returned is upperHandleData.
            this.Twins[0].Values = lowerHandleData;
            ((ModulusFE.Indicators.Indicator)this.Twins[0].WrappedIndicator).HeikenShiData = body2Lower;

            this.Twins[1].Values = upperBodyData;
            ((ModulusFE.Indicators.Indicator)this.Twins[1].WrappedIndicator).HeikenShiData = body1Upper;

            this.Twins[2].Values = lowerBodyData;
            ((ModulusFE.Indicators.Indicator)this.Twins[2].WrappedIndicator).HeikenShiData = body2Upper;


            return upperHandleData;
        }
    }
}
