/*
 * Computes two step lines from simple moving averages of highs and lows, showing one line at a
 * time while a trend state driven by the close flips between them. Bars are grouped by an
 * interval, processed, then ungrouped so both outputs line up with the original bars. The
 * high-average line is returned, and the low-average line becomes the first twin's values.
 */
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using LORRIRIA.Helpers;

namespace LORRIRIA.Indicators
{
	public class Flipit : CustomCalculatedIndicator
	{
		// Result columns of the two averaged lines, after the indicator's name.
		private const string FlipLines = " FlipLine";
		private const string FlipLines2 = " FlipLine2";

		public Flipit(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.LORRIRIA_FLIPIT)
		{
		}

		public int Periods => ParamInt(1);

		protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
		{
			WrappedIndicator.IsSmoothedLine = false;
			Twins[0].WrappedIndicator.IsSmoothedLine = false;
			// Grouping uses parameter 3 as the interval and the application's time zone. Parameter
			// 2 is a distance in pips that getFlipit scales by the chart's Pips.
			var grouper = new Grouper();
			var sourceName = ParamString(0);
			var days = ParamInt(1);
			var pip = ParamDouble(2);
			var groupingInterval = ParamInt(3);
			var barsGrouper = grouper.Group(bars, groupingInterval, AppTimeZone);
			var flipitData = getFlipit(sourceName, days, pip, barsGrouper, out var downData);
			Twins[0].Values = grouper.UnGroup(downData, true);
			return grouper.UnGroup(flipitData, true);
		}

		/// <summary>
		/// Each step reads both averages at index and the close two bars later, writes the active
		/// line into positions index+1 and index+2, then tests for a flip. The next step overwrites
		/// the previous index+2 slot as its index+1, so each position keeps the newest value.
		/// </summary>
		private double?[] getFlipit(string sourceName, int days, double pip, List<BarData> barsGrouper, out double?[] downFlipitData)
		{
			var barCount = barsGrouper.Count;
			int i;
			int index;
			double?[] flipitData;
			var highPriceF = ToField(FieldName.High, GetSourceData(sourceName + "." + FieldName.High, barsGrouper));
			var lowPriceF = ToField(FieldName.Low, GetSourceData(sourceName + "." + FieldName.Low, barsGrouper));
			var closeField = ToField(FieldName.Close, GetSourceData(sourceName + "." + FieldName.Close, barsGrouper));
			pip *= IndicatorManager.StockChartX.Pips;
			var movingAverage = new MovingAverage();
			var highs = new Recordset();
			var lows = new Recordset();
			var lowSma = new Recordset();
			var highSma = new Recordset();
			lows.AddField(lowPriceF);
			highs.AddField(highPriceF);
			var highNav = new Navigator() { Recordset_ = highs };
			highSma = movingAverage.SimpleMovingAverage(highNav, highPriceF, days, Name + FlipLines);
			var lowNav = new Navigator() { Recordset_ = lows };
			lowSma = movingAverage.SimpleMovingAverage(lowNav, lowPriceF, days, Name + FlipLines2);
			double? downPrice, upPrice, diff;
			bool? trend = null;
			flipitData = new double?[barCount];
			downFlipitData = new double?[barCount];
			for (i = 0; i < barCount; i++)
			{
				flipitData[i] = NULL_VALUE;
				downFlipitData[i] = NULL_VALUE;
			}

			// Nothing is written unless barCount exceeds days + 3; for example, days 10 with 13
			// bars leaves both lines empty.
			for (index = days + 1; index < barCount - 2; index++)
			{
				downPrice = highSma.Value(Name + FlipLines, index);
				upPrice = lowSma.Value(Name + FlipLines2, index);
				diff = closeField.Value(index + 2);
				if (diff.HasValue && downPrice.HasValue && upPrice.HasValue)
				{
					// While trend is null, both lines are written and both tests run in order, so
					// one step can flip to false and then to true. Example with a scaled pip of 2:
					// high average 100, low average 95 and close 103 give 3 ≥ 2, so trend becomes
					// false. The second test, 95 − 103, fails, so only downFlipitData is written
					// until a close falls at least 2 below the low average.
					if (!trend.HasValue || trend.Value)
					{
						flipitData[index + 1] = downPrice.Value;
						flipitData[index + 2] = downPrice.Value;
					}
					if (!trend.HasValue || !trend.Value)
					{
						downFlipitData[index + 1] = upPrice.Value;
						downFlipitData[index + 2] = upPrice.Value;
					}
					if (!trend.HasValue || trend.Value)
					{
						if (diff.Value - downPrice.Value >= pip)
						{
							trend = false;
						}
					}
					if (!trend.HasValue || !trend.Value)
					{
						if (upPrice.Value - diff.Value >= pip)
						{
							trend = true;
						}
					}
				}
			}

			Twins[0].Values = downFlipitData;
			return flipitData;
		}

		/// <summary>
		/// Accepts any parameters and never reports an error.
		/// </summary>
		public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
		{
			return new List<string>();
		}
	}
}
