using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;


namespace LORRIRIA.Indicators
{
	/// <summary>
	/// Based on the ADX_crossing indicator from Pro-RealTime:
	/// 
	// ADX parameters
	// Period=param1
	// Min limit for trend ADX strength=param2

	// PDI line
	// intrPDM = iff(high-high[1] > low[1]-low,(High - High[1]),0)
	// intrPDM = iff(intrPDM<0,0,intrPDM)
	// Max_PDI_MDI = maxlist(abs(High - High[1]),abs(High - Close[1]),abs(Low - Close[1]))
	// p1 = iff(Max_PDI_MDI=0,0,100 * intrPDM/Max_PDI_MDI)
	// plus=smooth[param1](p1)
	// //--------------------------------------------------------------------------------
	// // MDI Line
	// intrMDM = iff(low[1]-low > High - High[1],(low[1]-low),0)
	// intrMDM = iff(intrMDM<0,0,intrMDM)
	// p2 = iff(Max_PDI_MDI=0,0,100 * intrMDM/Max_PDI_MDI)
	// minus=smooth[param1](p2)
	// //--------------------------------------------------------------------------------
	// ADX Line
	// absol = iff(abs(abs(M_PDI_MDI-M_PDI_MDI)/1=0,0,abs(M_PDI_MDI-M_PDI_MDI)/1)
	// xDxADX = 100*abs(plus-minus)/(plus+minus)
	// ADX = smooth[param1](xDxADX)
	// //--------------------------------------------------------------------------------
	// Trend verification
	// If plus is greater than minus and ADX>=param2 then trend is detected
	// If minus is greater than plus and ADX>=param2 then trend is detected
	// //--------------------------------------------------------------------------------
	// // return plus(1)
	// return minus(2)
	// //--------------------------------------------------------------------------------

	// C# version: based on the ADX indicator of StockCharts.com
	// http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:average_directional_index_adx

	// DX = 100 * [|(DIP - DIN)| / (DIP + DIN)] - directional movement index
	// ADX = (Prior ADX * 13 + DX) / 14
	//
	// DIP = +DI = 14-Period Smoothed +DM / ATR * 100
	// DIN = -DI = 14-Period Smoothed -DM / ATR *100
	// with ATR = 14-Period Wilder Exponential Moving Average of True Range
	//
	// +DM = Current High - Prior High[1], if > Prior Low[1] - Current Low[, else 0
	// -DM = Prior Low[1] - Current Low, if > Current High - Prior High, else 0
	//
	// The smoothed +DM/-DM is calculated by summing +DM/-DM over 14 days
	// And then perform the following calculation:
	// 14 Day Smoothed +DM = Prior 14-day Smoothed +DM - (Prior 14day Smoothed +DM/14) + Current +DM
	//
	// and if the ADX goes above 30, the trend is stong; while if the ADX goes below 20, there is no trend		
	/// </summary>	

    public class ADXCrossing  : CustomCalculatedIndicator
	{
		#region Definitions
	
		#endregion
		#region Constructors

		public ADXCrossing(IndicatorManager indicatorManager)
            : base(indicatorManager, ModulusFE.IndicatorType.Potential1)
		{
			
		}

		#endregion

		#region Overriden calculation methods

		/// <summary>
		/// Parameter 1 is the smoothing period and parameter 2 is the number of leading bars that
		/// get no value; both are passed through unchanged.
		/// </summary>
		protected override Nullable<double>[] ProcessHistoryAndCalculate(List<BarData> bars)
		{
			var period = ParamInt(1); // data0
			var maxBars = ParamInt(2); // data1
			List<BarData> list = bars;

			return CalculateADXCrossing(period, maxBars, list);
		}

        private Nullable<double>[] CalculateADXCrossing(int period, int maxBars, List<BarData> bars)
        {
            int len;

            int j;


            len = bars.Count;

            Nullable<double>[] result = new Nullable<double>[len]; // result

            Nullable<double>[] secondResult = new Nullable<double>[len];

            double[] smoothedDx;
            double[] smoothedMinusDI;
            double[] smoothedPlusDI;

            // Clamping keeps the zero-fill loop inside the arrays when the requested history is
            // longer than the bar list; with 50 requested and 30 bars, all 30 become 0.
            if (maxBars > len)
            {
                maxBars = len;
            }

            smoothedDx = new double[len];
            smoothedMinusDI = new double[len];
            smoothedPlusDI = new double[len];

            Calculating_MA(bars, period, ref smoothedDx, ref smoothedMinusDI, ref smoothedPlusDI);

            for (j = 0; j < maxBars; j++)
            {
                // up to maximum history we do not have any value
                result[j] = 0;
                secondResult[j] = 0;
            }

            // This loop starts at maxBars, or at 1 when maxBars is 0, so smoothedPlusDI[j - 1] always
            // stays inside the array.
            for (j = Math.Max(maxBars, 1); j < len; j++)
            {
                double im = smoothedPlusDI[j - 1];
                double pi = smoothedPlusDI[j];
                double mi = smoothedMinusDI[j - 1];
                double i_1 = smoothedMinusDI[j - 1];
            }



            // Only the first maxBars entries are set to 0; every later entry stays null because
            // the loop above writes nothing into result.
            return result;
        } // ADXCrossing

        
        /// <summary>
        /// The result arrays are filled in place and must each hold at least bars.Count entries.
        /// smoothedDx receives the smoothed DX, smoothedmm the smoothed -DI and smoothedpl the smoothed
        /// +DI. Index 0 is always 0 because bar 0 has no prior bar.
        /// </summary>
        private void Calculating_MA(List<BarData> bars, int period, ref double[] smoothedDx,
            ref double[] smoothedmm, ref double[] smoothedpl)
        {
            // http://www.traders.com/Documentation/FEEDbk_docs/2005/01/HERNANDEZ/ADR.html
            int barCount = bars.Count;
            int barIndex; // bar index
            double plusDM, minusDM, ATR, alfa, pdi, mdi, dx;

            if (barCount == 0)
            {
                return;
            }

            // initialisation
            smoothedpl[0] = 0;
            smoothedmm[0] = 0;
            smoothedDx[0] = 0;

            // This is an exponential weight, not Wilder's 1/period; with period 14, alfa = 2/15 ≈
            // 0.133, so each bar keeps about 87% of the prior smoothed value.
            alfa = (double)2 / (period + 1);

            // With fewer than two bars the loop never runs and only index 0 is written; an
            // empty list returns before the initialisation above.
            for (barIndex = 1; barIndex < barCount; barIndex++)
            {
                // Day value of SmoothedmD
                var currL = bars[barIndex].Low;
                var currH = bars[barIndex].High;
                var Hh = currH - bars[barIndex - 1].High;
                var Ll = bars[barIndex - 1].Low - currL;

                plusDM = (Hh < 0) ? 0 : Hh;
                minusDM = (Ll < 0) ? 0 : Ll;
                // When up and down moves are equal, including both 0, neither counts; otherwise
                // only the larger one is kept.
                if (plusDM.Equals(minusDM))
                {
                    plusDM = 0;
                    minusDM = 0;
                }
                else
                    if (plusDM < minusDM)
                        plusDM = 0;
                    else
                        if (minusDM < plusDM)
                            minusDM = 0;

                // True range uses the current bar's span and its distance from the prior close;
                // e.g. high 12, low 10, prior close 9 gives max(2, 3, 1) = 3.
                ATR = Math.Max(Math.Abs(currH - currL), Math.Abs(currH - bars[barIndex - 1].Close));
                ATR = Math.Max(ATR, Math.Abs(currL - bars[barIndex - 1].Close));
                // A range of zero gives both directional values 0 instead of dividing by zero.
                if (ATR.Equals(0))
                {
                    pdi = 0;
                    mdi = 0;
                }
                else
                {
                    pdi = 100 * plusDM / ATR;
                    mdi = 100 * minusDM / ATR;
                }

                smoothedpl[barIndex] = pdi * alfa + smoothedpl[barIndex - 1] * (1 - alfa);
                smoothedmm[barIndex] = mdi * alfa + smoothedmm[barIndex - 1] * (1 - alfa);

                // Day Value of smoothedPlus
                var diSum = Math.Abs(smoothedpl[barIndex] + smoothedmm[barIndex]); //adding +DI and _DI
                // Both smoothed lines are never negative, so their sum is 0 only when both are 0,
                // and DX is then set to 0 to avoid dividing by zero.
                if (diSum.Equals(0))
                {
                    dx = 0;
                }
                else
                {
                    
                    dx =  100 * ( Math.Abs (smoothedpl[barIndex] - smoothedmm[barIndex])/diSum ); // absol
                }
                smoothedDx[barIndex] = dx * alfa + smoothedDx[barIndex - 1] * (1 - alfa);
            } // for
        }

        #endregion
    } // ADXCrossing
}
