/*
 * Computes an exponential moving average of a chosen price source with the ModulusFE Tasdk
 * library, and checks its parameters.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
	internal class ExponentialMovingAverage : CustomCalculatedIndicator
	{
		private const string MovingAverageBuffer = "EMA";

		public ExponentialMovingAverage(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.LORRIRIA_Exponential_Moving_Average)
		{
		}

		protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
		{
			// Parameter 0 names the price source and parameter 1 gives the period count.
			var pickTheProPriceType = GetSourceData(WrappedIndicator.GetParameterValue(0) as string, bars);
			int dayNum = ParamInt(1);
			return calculateEMA(dayNum, pickTheProPriceType);
		}

		private double?[] calculateEMA(int periods, double?[] source)
		{
			var navigatorF = ToField(FieldName.Source, source);
			var navigator = CreateNavigator(navigatorF);
			return FromField(MovingAverage.ExponentialMovingAverage(navigator, navigatorF, periods, MovingAverageBuffer).GetField(MovingAverageBuffer), (index, value) => value);
		}

		/// <summary>
		/// Exactly two parameters are required, otherwise ArgumentException is thrown. The period
		/// must be between 1 and half the value count rounded down; for example, 21 values allow 1
		/// to 10. The cast throws if parameter 1 is not a boxed int.
		/// </summary>
		public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
		{
			if (parameters.Count != 2)
			{
				throw new ArgumentException(Strings.InvalidParametersCount);
			}
			var errors = new List<string>();
			var periods = (int)parameters[1];
			if (periods < 1 || periods > valuesCount / 2)
			{
				errors.Add(Strings.InvalidParameterPeriod);
			}
			return errors;
		}

	}

}
