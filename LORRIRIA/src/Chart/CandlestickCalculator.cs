using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using System.Windows.Media;

namespace LORRIRIA.Chart {
	/// <summary>
	/// Bearish members take values 0 to 4 and bullish 5 to 9; inserting a member shifts every later
	/// value.
	/// </summary>
	public enum CandlestickType {
		// Bearish Engulfing Pattern
		BearishEngulfing,

		// Bearish Shooting Star
		BearishShootingStar,

		// Bearish Dark Cloud Cover
		BearishDarkCloudCover,

		// Bearish Tweezer Tops
		BearishTweezerTops,

		// Bearish Evening Stars
		BearishEveningStars,

		// Bullish Engulfing Pattern
		BullishEngulfing,

		// Bullish Shooting Star
		BullishShootingStar,

		// Bullish Piercing Line
		BullishPiercingLine,

		// Bullish Tweezer Bottoms
		BullishTweezerBottoms,

		// Bullish Morning Stars
		BullishMorningStars,
	}

	/// <summary>
	/// Calculate returns the times of bars where the pattern was found, and the settable options
	/// change what counts as a match.
	/// </summary>
	public interface ICandlestickCalculator {
		CandlestickType Type { get; }
		Color Color { get; set; }
		bool IncludeCandleWicks { get; set; }
		bool RequireDecisionCandle { get; set; }
		List<DateTime> Calculate(List<BarData> bars);
	}
}
