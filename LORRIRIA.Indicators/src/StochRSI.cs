/*
 * Computes stochastic RSI on bars regrouped to a coarser interval, then maps the results back onto
 * the original bars. RSI is taken over rsiPeriod and placed within its lowest-to-highest range
 * over stochPeriod as a 0-100 style value. That raw value is the main series, and two simple
 * moving averages of it fill Twins[0] and Twins[1].
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    public class StochRSI : CustomCalculatedIndicator
    {

        public StochRSI(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.StochasticRSI)
        {
        }

        protected override Double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter 5 is the grouping interval; every later array has one entry per group, so
            // size equals the group count.
            var GroupInterval = ParamInt(5);
            var g = new Grouper();
            var grouppedBars = g.Group(bars, GroupInterval, AppTimeZone);
            
            var source = CustomCalculatedIndicator.GetSourceData(ParamString(0), grouppedBars);
            var rsiPeriod = ParamInt(1);
            var stochPeriod = ParamInt(2);
            var kPeriod = ParamInt(3);
            var dPeriod = ParamInt(4);

            int size = grouppedBars.Count;

            Double?[] retTDS;
            Double?[] retSignL;

            Double?[] retVal = CalculateStochRSI(rsiPeriod, stochPeriod, kPeriod, dPeriod, size,
                                  source, out retTDS, out retSignL);
            // Each grouped result is expanded back to the original bar count before it is stored.
            var st = g.UnGroup(retTDS, false);
            var sl = g.UnGroup(retSignL, false);
            Twins[0].Values = st; Twins[1].Values = sl;

            return g.UnGroup(retVal, false);
        }

        public static Double?[] CalculateStochRSI(int rsiPeriod, int stochPeriod, int kPeriod, int dPeriod, int size,
            Double?[] values, out Double?[] retTDS, out Double?[] retSignL)
        {
            Field field = ToField("A", values);
            Recordset recordset = new Recordset();
            recordset.AddField(field);
            Navigator navigator = CreateNavigator(field);
            navigator.Recordset_ = recordset;

            int i;
            Index indic = new Index();
            Recordset res = indic.RelativeStrengthIndex(navigator, field, rsiPeriod, "RSI");
            Field rsiField = res.GetField("RSI");

            Navigator rsiNavigator = CreateNavigator(rsiField);
            rsiNavigator.Recordset_ = res;

            General gen = new General();

            Field llvField = gen.LLV(rsiNavigator, rsiField, stochPeriod, "LLV").GetField("LLV");
            Field hhvField = gen.HHV(rsiNavigator, rsiField, stochPeriod, "HHV").GetField("HHV");

            // Every entry starts as NULL_VALUE, so skipped and warm-up positions stay empty.
            Double?[] retVal = Enumerable.ToArray(Enumerable.Repeat(NULL_VALUE, size));

            // The first computed index is rsiPeriod + stochPeriod, so 14 + 14 gives 28; entries
            // are also skipped wherever RSI, LLV or HHV is missing.
            for (i = rsiPeriod + stochPeriod; i < size; ++i)
            {
                if (rsiField.Value(i).HasValue == false) continue;
                if (llvField.Value(i).HasValue == false) continue;
                if (hhvField.Value(i).HasValue == false) continue;

                // A flat range would divide by zero, so in that case the difference to the low is
                // scaled without dividing.
                if (hhvField.ValueEx(i).Equals(llvField.ValueEx(i)))
                    retVal[i] = 100 * (rsiField.ValueEx(i) - llvField.ValueEx(i));
                else
                    retVal[i] = 100 * (rsiField.ValueEx(i) - llvField.ValueEx(i)) / (hhvField.ValueEx(i) - llvField.ValueEx(i));
            }

            Field field2 = ToField("A", retVal);
            Recordset recordset2 = new Recordset();
            recordset2.AddField(field2);

            Navigator navigator2 = CreateNavigator(field2);
            navigator2.Recordset_ = recordset2;

            MovingAverage movAvg = new MovingAverage();

            // TDS and SignL are both simple averages of the same raw series and differ only in
            // period (kPeriod versus dPeriod); SignL does not smooth TDS.
            Field TDSField = movAvg.SimpleMovingAverage(navigator2, field2, kPeriod, "TDS").GetField("TDS");
            Field SignLField = movAvg.SimpleMovingAverage(navigator2, field2, dPeriod, "SignL").GetField("SignL");
            retTDS = FromField(TDSField);
            retSignL = FromField(SignLField);

            return retVal;
        }
    }
}
