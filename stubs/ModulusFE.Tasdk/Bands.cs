// Stand-in for ModulusFE.Tasdk.Bands: price bands and channels.
using System;
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class Bands
	{
		/// <summary>BBMA = moving average; BBD1/BBD2 = BBMA plus/minus deviations standard deviations, over periods.</summary>
		public Recordset BollingerBands(Navigator navigator, Field source, int periods, double deviations, IndicatorType maType)
		{
			var ma = Ma(maType, source.Data, periods);
			var sd = Dev(source.Data, ma, periods);
			return Out("BBMA", ma).Add("BBD1", Map(ma, sd, (m, d) => m + deviations * d)).Add("BBD2", Map(ma, sd, (m, d) => m - deviations * d));
		}

		/// <summary>Latest fractal high and low as FractalChaosUpperBand and FractalChaosLowerBand.</summary>
		public Recordset FractalChaosBands(Navigator navigator, Recordset recordset, int periods)
		{
			var p = Px(recordset, "HL");
			var f = Fractals(p[0], p[1], periods);
			return Out("FractalChaosUpperBand", f[0]).Add("FractalChaosLowerBand", f[1]);
		}

		/// <summary>Triangular averages of high (Upper), low (Lower) and close (Both).</summary>
		public Recordset HighLowBands(Navigator navigator, Field low, Field high, Field close, int periods) =>
			Out("Upper", Tma(high.Data, periods)).Add("Lower", Tma(low.Data, periods)).Add("Both", Tma(close.Data, periods));

		/// <summary>Keltner channel: moving average of the close (name) plus/minus multiplier * average true range; the bands are "upper"/"lower", also read as "ResultP1"/"ResultM2".</summary>
		public Recordset Keltner(Navigator navigator, Recordset recordset, int periods, double multiplier, IndicatorType maType, string name)
		{
			var p = Px(recordset, "HLC");
			double?[] mid = Ma(maType, p[2], periods), atr = Ma(maType, Calc.TrueRange(p[0], p[1], p[2]), periods);
			double?[] upper = Map(mid, atr, (m, a) => m + multiplier * a), lower = Map(mid, atr, (m, a) => m - multiplier * a);
			return Out(name, mid).Add("upper", upper).Add("lower", lower).Add("ResultP1", upper).Add("ResultM2", lower);
		}

		/// <summary>Moving average shifted up (Top) and down (Bottom) by percent.</summary>
		public Recordset MovingAverageEnvelope(Navigator navigator, Field source, int periods, IndicatorType maType, double percent)
		{
			var ma = Ma(maType, source.Data, periods);
			return Out("Top", Map(ma, m => m * (1 + percent / 100))).Add("Bottom", Map(ma, m => m * (1 - percent / 100)));
		}

		/// <summary>Nearest prime at or above the high (OutReal) and at or below the low (OutReal2).</summary>
		public Recordset PrimeNumberBands(Navigator navigator, Field high, Field low) =>
			Out("OutReal", Map(high.Data, h => Prime(h, 1))).Add("OutReal2", Map(low.Data, l => Prime(l, -1)));
	}
}
