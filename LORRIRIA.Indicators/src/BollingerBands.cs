/*
 * Computes Bollinger Bands over a price source chosen by parameter 0, with the period, standard
 * deviation count and moving-average type taken from parameters 1 to 3. The library's BBMA field
 * is returned as the main series, while BBD1 and BBD2 go to the two twins. All three series are
 * blanked before the period. ValidateParameters checks the same four parameters.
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
	class BollingerBands : CustomCalculatedIndicator
	{
		public BollingerBands( IndicatorManager manager )
			: base( manager, IndicatorType.BollingerBands ) { }

		public int Periods
		{
			get { return ParamInt( 1 ); }
		}

		public int StandardDeviations
		{
			get { return ParamInt( 2 ); }
		}

		public IndicatorType MAType
		{
			get { return ParamIndicatorType( 3 ); }
		}

		protected override double? [] ProcessHistoryAndCalculate( List<BarData> bars )
		{
			var periods = ParamInt( 1 );
			var deviations = ParamInt( 2 );
			var maType = ParamIndicatorType( 3 );

			var ohlc = bars;

			var source = GetSourceData( ParamString( 0 ), ohlc );

			return ProcessHistoryAndCalculate( periods, deviations, maType, source );
		}

		double? [] ProcessHistoryAndCalculate( int aPeriods, int aStandardDeviations, IndicatorType aMaType, double? [] aSource )
		{
			var field = ToField( "source", aSource );
			var navigator = CreateNavigator( new[] { field } );

			var rec = Bands.BollingerBands( navigator, field, aPeriods, aStandardDeviations, aMaType );

			// This filter is shared by all three series: with periods 20, indices 0 to 19 become
			// null and index 20 is the first plotted value.
			Func<int, double?, double?> from = ( index, value ) => index >= aPeriods ? value : null;
			Twins[ 0 ].Values = FromField( rec.GetField( "BBD1" ), from );
			Twins[ 1 ].Values = FromField( rec.GetField( "BBD2" ), from );
			return FromField( rec.GetField( "BBMA" ), from );
		}

		public static List<string> ValidateParameters( List<object> parameters, int dataCount )
		{
			if( parameters.Count != 4 )
				throw new ArgumentException( "InternalIndicatorsErrors_InvalidParameters" );

			var errors = new List<string>();

			var periods = (int)parameters[ 1 ];
			var standardDeviations = (int)parameters[ 2 ];
			var maType = (IndicatorType)parameters[ 3 ];

			if( periods < 1 || periods > dataCount / 2 )
				errors.Add( "CalculatedIndicator_CyvirixLORRIRIA_Aroon_PeriodsInvalidSize" );

			// Deviations from 0 through 10 pass. Errors accumulate, so a single call can report a
			// bad period, a bad deviation count and a bad MA type together.
			if( standardDeviations < 0 || standardDeviations > 10 )
				errors.Add( "CalculatedIndicator_CyvirixLORRIRIA_BollingerBands_DeviationsInvalidSize" );

			if( IsNotMA( maType ) )
				errors.Add( "CalculatedIndicator_CyvirixLORRIRIA_MA_Type_Not_Valid" );

			return errors;
		}
	}
}
