/*
 * Computes the QStick indicator from full OHLCV bars. All five columns become fields under one
 * navigator. The navigator's recordset, the period from parameter 1 and the averaging type from
 * parameter 2 are then passed to the library routine. On the way out, small non-negative results
 * below 0.05 are snapped to zero, while negative results are kept. The validator checks the
 * three-parameter count, the period range and the averaging type.
 */
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class QStick : CustomCalculatedIndicator
    {
        public QStick(IndicatorManager manager)
            : base(manager, IndicatorType.QStick)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            var open = barData.Select(x => x.Open).Cast<double?>().ToArray();
            var high = barData.Select(x => x.High).Cast<double?>().ToArray();
            var low = barData.Select(x => x.Low).Cast<double?>().ToArray();
            var close = barData.Select(x => x.Close).Cast<double?>().ToArray();
            var volume = barData.Select(x => x.Volume).Cast<double?>().ToArray();

            // Parameter 1 is the period and parameter 2 the averaging type; parameter 0 is not
            // read here.
            return ProcessHistoryAndCalculateInternal(open, high, low, close, volume, ParamInt(1), ParamIndicatorType(2));
        }

        private double?[] ProcessHistoryAndCalculateInternal(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volumes, int period, IndicatorType mAType)
        {
            var openField = ToField(FieldName.Open, open);
            var highField = ToField(FieldName.High, high);
            var lowField = ToField(FieldName.Low, low);
            var closeField = ToField(FieldName.Close, close);
            var volumeField = ToField(FieldName.Volume, volumes);

            var navigator = CreateNavigator(new[] { openField, highField, lowField, closeField, volumeField });

            // The whole recordset is passed, so the routine has all five columns available rather
            // than a single field.
            var rs = Index.QStick(navigator, navigator.Recordset_, period, mAType, FieldName.OutReal);
            var qstick = rs.GetField(FieldName.OutReal);

            // Only values from 0 up to but not including 0.05 are zeroed. For example, 0.03
            // becomes 0, 0.05 stays 0.05, and -0.03 stays -0.03. This band is one-sided, unlike
            // the symmetric band the price oscillator uses.
            return FromField(qstick, (t, d) =>
            {
                // >= 0.05 as matching epsilon for StockCharts while TA-Lib matches at exactly 0
                if (d >= 0 && d < 0.05)
                    d = 0;
                return d;
            });
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            // Exactly three parameters are expected, and any other count throws.
            if (paramList.Count != 3)
            {
                throw new System.ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            var period = (int) paramList[1];
            var mAType = (IndicatorType) paramList[2];

            // The period runs from 1 to half the bar count; with 30 bars, 15 is accepted and 16 is
            // not.
            if (period < 1 || period > length/2)
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }

            // Both checks run regardless of each other, so a bad period and a bad type produce two
            // messages.
            if (IsNotMA(mAType))
            {
                errors.Add(Strings.InvalidMAType);
            }

            return errors;
        }
    }
}
