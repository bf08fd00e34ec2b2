/*
 * Computes the ergodic candlestick oscillator with the ModulusFE Tasdk library from the bars'
 * open, high, low and close. It returns the main line and sets the signal line on the first twin
 * indicator.
 */
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using System.Linq;
using ModulusFE;
using LORRIRIA.Helpers;
using ModulusFE.Tasdk;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
	internal class ErgodicCandlestickOscillator : CustomCalculatedIndicator
	{
		// Result columns of the library: the oscillator line and its signal.
		private const string ErgodicCandlestickBuffer = "ECO";
		private const string Convert_Ergodic_Candlestick_Buffer = "ECOSignal";

		/// <summary>
		/// Starts true and is not changed in this class, so NeedToRefreshEachQuote always reports
		/// true.
		/// </summary>
		private bool shouldRefresh = true;

		public ErgodicCandlestickOscillator(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.LORRIRIA_Ergodic_Candlestick_Oscillator)
		{
		}

		protected override bool NeedToRefreshEachQuote()
		{
			return shouldRefresh;
		}

		/// <summary>
		/// Parameters 1 to 7, two price types followed by five period counts, are passed to the
		/// library in that order; parameter 0 is not read here. FromField maps both result columns
		/// one to one and leaves the values unchanged.
		/// </summary>
		protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
		{
			//let's get all the open, high, low, and close!
			var open = bars.Select(bar => bar.Open).Cast<double?>().ToArray();
			var high = bars.Select(bar => bar.High).Cast<double?>().ToArray();
			var low = bars.Select(bar => bar.Low).Cast<double?>().ToArray();
			var close = bars.Select(bar => bar.Close).Cast<double?>().ToArray();
			//time to initialize this navigator business...
			var oF = ToField(FieldName.Open, open);
			var hF = ToField(FieldName.High, high);
			var lF = ToField(FieldName.Low, low);
			var cF = ToField(FieldName.Close, close);
			var navigator = CreateNavigator(oF, hF, lF, cF);
			var sourceTypeForSignal = ParamPriceType(1);
			var sourceTypeForLine = ParamPriceType(2);
			var fastEmaPeriods = ParamInt(3);
			var slowEmaPeriods = ParamInt(4);
			var macdSlowPeriods = ParamInt(5);
			var macdFastPeriods = ParamInt(6);
			var macdSignalPeriods = ParamInt(7);
			var calculatedErgodicCandlestickResult = Oscillator.ErgodicCandlestickOscillator(navigator, navigator.Recordset_, sourceTypeForSignal, sourceTypeForLine, fastEmaPeriods, slowEmaPeriods, macdSlowPeriods, macdFastPeriods, macdSignalPeriods);
			Field bufferPassthroughConvert = calculatedErgodicCandlestickResult.GetField(Convert_Ergodic_Candlestick_Buffer);
			// The signal column becomes the twin's values, and the ECO column is returned as the
			// main line.
			Twins[0].Values = FromField(bufferPassthroughConvert, (index, value) => value);
			Field forBarsField = calculatedErgodicCandlestickResult.GetField(ErgodicCandlestickBuffer);
			var output = FromField(forBarsField, (index, value) => value);
			return output;
		}

	}
}
