/*
 * Computes a typical price series for the bars, with no parameters. Open, high, low, close and
 * each bar's Price are copied into named fields on one navigator. The library's general
 * typical-price routine runs over the full recordset, and its "Result" field is returned.
 * Validation always succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;


namespace LORRIRIA.Indicators
{
    class TypicalPrice : CustomCalculatedIndicator
    {
        public TypicalPrice(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TypicalPrice)
        {
        }

        /// <summary>
        /// No parameters are read, so the output depends only on the bars.
        /// </summary>
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var open = bars.Select(b => b.Open).Cast<double?>().ToArray();
            var high = bars.Select(b => b.High).Cast<double?>().ToArray();
            var low = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var close = bars.Select(b => b.Close).Cast<double?>().ToArray();
            // Each bar's Price goes into the field named "InputIndicator" alongside the OHLC
            // fields.
            var inputIndicator = bars.Select(b => b.Price).Cast<double?>().ToArray();

            return CalculateBars(open, high, low, close, inputIndicator);
        }

        private double?[] CalculateBars(double?[] open, double?[] high, double?[] low, double?[] close, double?[] inputIndicator)
        {
            var openField = CustomCalculatedIndicator.ToField("Open", open);
            var highField = CustomCalculatedIndicator.ToField("High", high);
            var lowField = CustomCalculatedIndicator.ToField("Low", low);
            var closeField = CustomCalculatedIndicator.ToField("Close", close);
            var inputIndicatorField = CustomCalculatedIndicator.ToField("InputIndicator", inputIndicator);

            var sourceNavigator = CustomCalculatedIndicator.CreateNavigator(openField, highField, lowField, closeField, inputIndicatorField);

            var typicalPrice = CustomCalculatedIndicator.General.TypicalPrice(sourceNavigator, sourceNavigator.Recordset_, "Result");

            // This uses the FromField overload without a selector, unlike the sibling indicators
            // that pass an identity lambda.
            var values = CustomCalculatedIndicator.FromField(typicalPrice.GetField("Result"));
            return values;
        }

        public static List<string> ValidateParameters(List<object> paramList, int dataSize)
        {
            // Returns an empty list for any input, with no parameter count check, so no parameter
            // combination is ever rejected.
            return new List<string>();
        }
    }
}
