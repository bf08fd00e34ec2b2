using System;
using System.Collections.Generic;
using System.Linq;

using ModulusFE;
using ModulusFE.Tasdk;

using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Center of gravity custom indicator implementation.
    /// </summary>
    internal class CenterOfGravity : CustomCalculatedIndicator
    {
        /// <summary>
        /// Starts true and is only ever cleared, so an instance stays off per-quote refresh after
        /// any run with an Open, High or Close price.
        /// </summary>
        private bool refreshEachQuote = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CenterOfGravity"/> class.
        /// </summary>
        /// <param name="indicatorManager">The indicator manager.</param>
        public CenterOfGravity(IndicatorManager indicatorManager)
            : base(indicatorManager, (IndicatorType)74)
        {
        }

        /// <summary>
        /// Returns a value indicating whether this indicator needs to refresh
        /// the quotes each time.
        /// </summary>
        protected override bool NeedToRefreshEachQuote()
        {
            if (refreshEachQuote)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Processes the history and recalculates the indicator.
        /// </summary>
        /// <param name="bars">the bars</param>
        /// <returns>the calculated values</returns>
        protected override Nullable<double>[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Bar prices are boxed into nullable doubles so they can go into TASDK fields.
            Nullable<double>[] openData = bars.Select(b => b.Open).Cast<Nullable<double>>().ToArray();
            Nullable<double>[] highData = bars.Select(b => b.High).Cast<Nullable<double>>().ToArray();
            Nullable<double>[] lowData = bars.Select(b => b.Low).Cast<Nullable<double>>().ToArray();
            Nullable<double>[] closeData = bars.Select(b => b.Close).Cast<Nullable<double>>().ToArray();

            Field fieldOpen = ToField("_Open", openData);
            Field fieldHigh = ToField("_High", highData);
            Field fieldLow = ToField("_Low", lowData);
            Field fieldClose = ToField("_Close", closeData);

            Navigator navigator = CreateNavigator(new Field[] { fieldOpen, fieldHigh, fieldLow, fieldClose });

            CustomPriceType priceType = ParamPriceType(1);
            int period = ParamInt(2);
            IndicatorType indicatorType = ParamIndicatorType(3);
            int offset = ParamInt(4);

            // Refresh on each quote is turned off only for Open, High or Close prices; Low and the
            // combined prices keep it on.
            if (priceType == CustomPriceType.Open || priceType == CustomPriceType.High || priceType == CustomPriceType.Close)
            {
                refreshEachQuote = false;
            }

            Recordset recordset = CustomCalculatedIndicator.Oscillator.CenterOfGravity(
                navigator,
                navigator.Recordset_,
                priceType,
                period,
                indicatorType,
                offset,
                "_CenterOfGravity");

            // Fast CenterOfGravity value
            Twins[0].Values = FromField(recordset.GetField("_CenterOfGravityFast"), (index, value) => value);

            // CenterOfGravity value
            return FromField(recordset.GetField("_CenterOfGravity"), (index, value) => value);
        }

        /// <summary>
        /// Validates the parameters.
        /// </summary>
        /// <param name="parameters">the parameters</param>
        /// <param name="dataLength">total data length</param>
        /// <returns>list of errors</returns>
        public static List<string> ValidateParameters(List<object> parameters, int dataLength)
        {
            // A list that passes this check holds indices 0 to 4, matching the parameters read
            // during calculation; index 2 is the period.
            if (parameters.Count != 5)
            {
                throw new ArgumentException("Parameters count must be 5 for CenterOfGravity indicator.");
            }

            List<string> errors = new List<string>();
            int period = (int)parameters[2];

            // The period must lie between 1 and half the data length; for 100 bars the range is 1
            // to 50.
            if (period < 1 || period > dataLength / 2)
            {
                errors.Add("CenterOfGravity period must be from 1 to data length / 2.");
            }

            return errors;
        }
    }
}
