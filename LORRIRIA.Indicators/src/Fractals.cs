/*
 * Marks fractal highs and lows in a bar series. CalculateFractal compares each bar with its
 * neighbours and fills two parallel arrays; a slot holds the bar's High or Low when it qualifies
 * and null otherwise. ProcessHistoryAndCalculate runs that scan on each recalculation, returns the
 * up array as this indicator's values and gives the down array to the first twin indicator. Each
 * instance also takes a sequential ID from a static counter and switches on custom drawing with a
 * fixed font.
 */
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Represents Fractals custom calculation indicator.
    /// </summary>
    /// <remarks>
    /// Interpretation:
    /// - Bullish fractal = 5 bars where each high bar is lower then the one in the middle
    /// - Bearish fractal = 5 bars with each low bar is higher then the one in the middle
    /// </remarks>
    public class Fractals :CustomCalculatedIndicator
    {
        
        #region Constructors

        /// <summary>
        /// Shared by all instances. Each constructor call takes its current value and then
        /// increments it, so IDs run 0, 1, 2 in creation order.
        /// </summary>
        private static int instancesCounter;
        private readonly int instanceID;
        public const string KeyPrefix = "FractalsIndicator_";
        /// <summary>
        /// Built on the first calculation and kept for later runs.
        /// </summary>
        private GenericINdicator upIndicator;
        private GenericINdicator dwnIndicator;

        /// <summary>
        /// Initializes a new instance of the <see cref="Fractals" /> class.
        /// </summary>
        /// <param name="indicatorManager">The indicator manager.</param>
        public Fractals(IndicatorManager indicatorManager): base(indicatorManager, IndicatorType.Fractals)
        {
            instanceID = instancesCounter++;
            // Custom drawing is enabled with Arial at size 12.
            UseCustomDraw = true;
            CustomDrawFontName = "Arial";
            CustomDrawFontSize = 12;
        }

        #endregion

        #region Calculations
        /// <summary>
        /// Processes the history and calculate.
        /// </summary>
        /// <param name="bars">The bars.</param>
        /// <returns></returns>
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter index 1 is read as the display type for the up values.
            CustomIndicatorDisplayType upValuesDisplayType = (CustomIndicatorDisplayType) WrappedIndicator.GetParameterValue(1);
            double?[] upValues;
            double?[] downValues;

            CalculateFractal(bars, out upValues, out downValues);
            // The null checks mean the wrappers are built only on the first call; later
            // recalculations reuse them.
            if (upIndicator == null)
            {
                upIndicator = new GenericINdicator(WrappedIndicator);
            }

            if (dwnIndicator == null)
            {
                // The down wrapper is built around the twin's indicator, because the down series
                // is stored on the twin.
                dwnIndicator = new GenericINdicator(Twins[0].WrappedIndicator);
            }

            // The twin receives the lows series, while the highs series is the return value.
            Twins[0].Values = downValues;


            return upValues;
        }
        

        /// <summary>
        /// Both arrays are sized to bars.Count and start all null. Only indexes 2 through count-4
        /// are written, so the first two and last three bars stay null, and with five or fewer bars
        /// nothing is marked. For count 10 the loop visits i = 2 through 6.
        /// </summary>
        public static void CalculateFractal(IList<BarData> bars, out double?[] upValues, out double?[] downValues)
        {
            int i;
            int count = bars.Count;
            double price;
            upValues = new double?[count];
            downValues = new double?[count];
            bool foundPoint;
            double?[] upVals = upValues;
            double? currUpPoint;
            double?[] downVals = downValues;
            double? currDownPoint;
            // The bound keeps the i+2 look-ahead inside the list.
            for (i = 2; i < count - 3; ++i)
            {
                currUpPoint = null;
                currDownPoint = null;
                foundPoint = false;
                // The up tests run in order and stop at the first match through foundPoint. The
                // basic test needs a High strictly above two bars on each side: highs 1, 2, 5, 3,
                // 2 mark index 2 with 5.
                price = bars[i].High;
                if (price > bars[i - 1].High
                    && price > bars[i - 2].High
                    && price > bars[i + 1].High
                    && price > bars[i + 2].High)
                {
                    foundPoint = true;
                    currUpPoint = price;
                }
                // Later tests accept flat tops where earlier bars equal this High, and then
                // require it to beat bars further left. Each i > k guard keeps the deepest left
                // index at 0 or above. With highs 1, 2, 5, 5, 3, 2 the first test fails at both
                // 5s, but this one marks index 3, so a two-bar plateau is flagged on its last bar.
                if (foundPoint == false
                    && i > 2
                    && price == bars[i - 1].High
                    && price > bars[i - 2].High
                    && price > bars[i - 3].High
                    && price > bars[i + 1].High
                    && price > bars[i + 2].High)
                {
                    foundPoint = true;
                    currUpPoint = price;
                }

                // Three-bar top: the bar two back equals this High, the bar just before may equal
                // it or be lower, and the next two bars to the left must be lower.
                if (foundPoint == false
                    && i > 3
                    && price >= bars[i - 1].High
                    && price == bars[i - 2].High
                    && price > bars[i - 3].High
                    && price > bars[i - 4].High
                    && price > bars[i + 1].High
                    && price > bars[i + 2].High)
                {
                    foundPoint = true;
                    currUpPoint = price;
                }

                if (foundPoint == false
                    && i > 4
                    && price >= bars[i - 1].High
                    && price == bars[i - 2].High
                    && price == bars[i - 3].High
                    && price > bars[i - 4].High
                    && price > bars[i - 5].High
                    && price > bars[i + 1].High
                    && price > bars[i + 2].High)
                {
                    foundPoint = true;
                    currUpPoint = price;
                }

                // Wider top: the bars at offsets 2 and 4 equal this High, the bars at offsets 1
                // and 3 are not above it, and the bars at 5 and 6 are lower.
                if (foundPoint == false
                    && i > 5
                    && price >= bars[i - 1].High
                    && price == bars[i - 2].High
                    && price >= bars[i - 3].High
                    && price == bars[i - 4].High
                    && price > bars[i - 5].High
                    && price > bars[i - 6].High
                    && price > bars[i + 1].High
                    && price > bars[i + 2].High)
                {
                    foundPoint = true;
                    currUpPoint = price;
                }

                //--------------------- DOWN ---------------------------

                foundPoint = false;
                // The low tests mirror the high tests with the comparisons reversed. Because the
                // flag is reset, they run regardless of the up result, so one bar can carry both
                // an up and a down mark.
                price = bars[i].Low;
                if (price < bars[i - 1].Low
                    && price < bars[i - 2].Low
                    && price < bars[i + 1].Low
                    && price < bars[i + 2].Low)
                {
                    foundPoint = true;
                    currDownPoint = price;
                }
                if (foundPoint == false
                    && i > 2
                    && price == bars[i - 1].Low
                    && price < bars[i - 2].Low
                    && price < bars[i - 3].Low
                    && price < bars[i + 1].Low
                    && price < bars[i + 2].Low)
                {
                    foundPoint = true;
                    currDownPoint = price;
                }

                if (foundPoint == false
                    && i > 3
                    && price <= bars[i - 1].Low
                    && price == bars[i - 2].Low
                    && price < bars[i - 3].Low
                    && price < bars[i - 4].Low
                    && price < bars[i + 1].Low
                    && price < bars[i + 2].Low)
                {
                    foundPoint = true;
                    currDownPoint = price;
                }

                if (foundPoint == false
                    && i > 4
                    && price <= bars[i - 1].Low
                    && price == bars[i - 2].Low
                    && price == bars[i - 3].Low
                    && price < bars[i - 4].Low
                    && price < bars[i - 5].Low
                    && price < bars[i + 1].Low
                    && price < bars[i + 2].Low)
                {
                    foundPoint = true;
                    currDownPoint = price;
                }

                if (foundPoint == false
                    && i > 5
                    && price <= bars[i - 1].Low
                    && price == bars[i - 2].Low
                    && price <= bars[i - 3].Low
                    && price == bars[i - 4].Low
                    && price < bars[i - 5].Low
                    && price < bars[i - 6].Low
                    && price < bars[i + 1].Low
                    && price < bars[i + 2].Low)
                {
                    currDownPoint = price;
                }
                // Every visited slot is written, including null, so a value appears only where a
                // test passed.
                upVals[i] = currUpPoint;
                downVals[i] = currDownPoint;
            }
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Called when [removing].
        /// </summary>
        public override void OnRemoving()
        {
            // Removal adds nothing beyond the base behaviour.
            base.OnRemoving();
        }
        #endregion

        /// <summary>
        /// Holds the CustomIndicator reference passed at construction.
        /// </summary>
        private sealed class GenericINdicator
        {
            private ModulusFE.Indicators.CustomIndicator ci;

            public GenericINdicator(ModulusFE.Indicators.CustomIndicator ci)
            {
                this.ci = ci;
            }
        }
    }
}
