/*
 * Computes the Aroon oscillator from bar highs, lows, median prices and volumes by running the
 * library's Aroon calculation and returning its AroonUpDown field. The calculation itself does not
 * check the period; only ValidateParameters rejects periods below 1 or above half the data count.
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
	class AroonOscillator : CustomCalculatedIndicator
	{
		public AroonOscillator( IndicatorManager manager )
			: base( manager, IndicatorType.AroonOscillator ) { }

		protected override double? [] ProcessHistoryAndCalculate( List<BarData> bars )
		{
			var highs = bars.Select( b => b.High ).Cast<double?>().ToArray();
			var lows = bars.Select( b => b.Low ).Cast<double?>().ToArray();
			var medians = bars.Select( b => b.MedianPrice ).Cast<double?>().ToArray();
			var volumes = bars.Select( b => b.Volume ).Cast<double?>().ToArray();

			return ProcessHistoryAndCalculate( highs, lows, medians, volumes, ParamInt( 1 ) );
		}

		double? [] ProcessHistoryAndCalculate( double? [] highs, double? [] lows, double? [] medians, double? [] volumes, int periods )
		{
			var highField = ToField( "High", highs );
			var lowField = ToField( "Low", lows );
			var medField = ToField( "Med", medians );
			var volField = ToField( "Vol", volumes );
			var navigator = CreateNavigator( new[] {highField, lowField, medField, volField} );

			var rec = Oscillator.Aroon( navigator, navigator.Recordset_, periods );

			// Values at indices before the period become null, so with periods 14 the points at
			// indices 0 to 13 are blank and plotting starts at index 14.
			return FromField( rec.GetField( "AroonUpDown" ), ( index, value ) => index >= periods ? value : null );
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
