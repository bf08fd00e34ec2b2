/*
 * Computes the Elder Thermometer over the raw bars, with no grouping and no parameters: the open,
 * high, low, close and volume arrays are wrapped as named fields, a navigator is built over them,
 * Index.ElderThermometer runs on its recordset, and the result's "Close" field becomes the output
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    class ElderThermometer : CustomCalculatedIndicator
    {
        public ElderThermometer(IndicatorManager v) : base(v, IndicatorType.ElderThermometer)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var open = bars.Select(b => (double?)b.Open).ToArray();
            var high = bars.Select(b => (double?)b.High).ToArray();
            var low = bars.Select(b => (double?)b.Low).ToArray();
            var close = bars.Select(b => (double?)b.Close).ToArray();
            var volume = bars.Select(b => (double?)b.Volume).ToArray();

            // Unlike the Elder Ray indicators, these arrays match the bars one to one, so the
            // result needs no UnGroup step.
            var values = Calculate(open, high, low, close, volume);

            return values;
        }

        private double?[] Calculate(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume)
        {
            var o = ToField("Open", open);
            var h = ToField("High", high);
            var l = ToField("Low", low);
            var c = ToField("Close", close);
            var v = ToField("Volume", volume);

            var navigator = CreateNavigator(o, h, l, c, v);

            var field = Index.ElderThermometer(navigator.Recordset_, "Close").GetField("Close");

            return FromField(field);
        }

        /// <summary>
        /// No parameters are read, so every parameter list passes, whatever its length or the bar
        /// count.
        /// </summary>
        public static List<string> ValidateParameters(List<object> indicatorParams, int barCount)
        {
            return new List<string>();
        }

    }
}
