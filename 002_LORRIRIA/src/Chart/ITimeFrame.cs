using System.Windows.Controls;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart {
	/// <summary>
	/// A timeframe is the pair of Interval and Periodicity, both settable.
	/// </summary>
	internal interface ITimeFrame {
		int Interval { get; set; }
		EPeriodicity Periodicity { get; set; }
	}
}
