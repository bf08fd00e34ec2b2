// Stand-in for the automatic pattern recognition (APR) of the ModulusFE StockChartX charting library (namespace ModulusFE.APR).
// A scan needs a valid APR licence key; this stand-in accepts none, so Scan answers -100 (wrong licence key) and finds nothing.
using System;
using System.Collections.Generic;

namespace ModulusFE.APR
{
	public class Ohlcv
	{
		public DateTime Date { get; set; }
		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double Close { get; set; }
		public int Volume { get; set; }
	}

	public class PatternInterval
	{
		public double x { get; set; }
		public double y { get; set; }
	}

	public class PatternBound
	{
		public double Upper { get; set; }
		public double Lower { get; set; }
	}

	public class PatternValue
	{
		public PatternInterval Interval { get; set; }
		public List<PatternBound> Bound { get; set; } = new List<PatternBound>();
		public double Ranking { get; set; }
	}

	public class PatternRecognizer
	{
		public event Action<int, int> ProgressCallback;
		public List<PatternValue> Results { get; } = new List<PatternValue>();
		public void Init() { }
		public void AppendRecords(List<Ohlcv> data) { }

		/// <summary>Returns the number of patterns found, or a negative code; every licence key is refused with -100 (wrong licence key).</summary>
		public int Scan(string patternFile, string licenceKey) => -100;
	}
}
