/*
 * Computes the Aroon indicator from bar history by copying highs, lows, median prices and volumes
 * into fields, wrapping them in a navigator and passing them to the library's Aroon oscillator,
 * with the period taken from parameter 1. The AroonUp series goes to the first twin and AroonDown
 * is returned as the main series. ValidateParameters applies the same period bounds that the
 * calculation checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using Field = ModulusFE.Tasdk.Field;

namespace LORRIRIA.Indicators
{
	class Aroon : CustomCalculatedIndicator
	{
		public Aroon( IndicatorManager manager )
			: base( manager, IndicatorType.Aroon ) { }

		protected override double? [] ProcessHistoryAndCalculate( List<BarData> bars )
		{
			var highs = bars.Select( b => b.High ).Cast<double?>().ToArray();
			var lows = bars.Select( b => b.Low ).Cast<double?>().ToArray();
			var medians = bars.Select( b => b.MedianPrice ).Cast<double?>().ToArray();
			var volumes = bars.Select( b => b.Volume ).Cast<double?>().ToArray();

			return ProcessHistoryAndCalculate( ParamInt( 1 ), highs, lows, medians, volumes );
		}

		double? [] ProcessHistoryAndCalculate( int aPeriods, double? [] highs, double? [] lows, double? [] medians, double? [] volumes )
		{
			if( highs.Length == 0 )
				return new double?[ highs.Length ];

			// A period below 1 or above half the bar count gives an all-null result of the same
			// length; with 10 bars, only periods 1 to 5 are calculated.
			if( aPeriods < 1 || aPeriods > highs.Length / 2 )
				return new double?[ highs.Length ];

			var highField = ToField( "High", highs );
			var lowField = ToField( "Low", lows );
			var medField = ToField( "Med", medians );
			var volField = ToField( "Vol", volumes );

			var navigator = CreateNavigator( new[] {highField, lowField, medField, volField} );

			var rec = Oscillator.Aroon( navigator, navigator.Recordset_, aPeriods );

			Twins[ 0 ].Values = FromField( rec.GetField( "AroonUp" ) );
			return FromField( rec.GetField( "AroonDown" ) );
		}

		public static List<string> ValidateParameters( List<object> parameters, int dataCount )
		{
			if( parameters.Count != 2 )
				throw new ArgumentException( "InternalIndicatorsErrors_InvalidParameters" );

			var errors = new List<string>();

			var periods = (int)parameters[ 1 ];

			if( periods < 1 || periods > dataCount / 2 )
				errors.Add( "CalculatedIndicator_CyvirixLORRIRIA_Aroon_PeriodsInvalidSize" );

			return errors;
		}
	}
}
