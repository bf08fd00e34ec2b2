// Stand-in for ModulusFE.Tasdk.MovingAverage: moving averages of a field, each returned as a recordset holding the named result.
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class MovingAverage
	{
		public Recordset SimpleMovingAverage(Navigator navigator, Field source, int periods, string name) => Out(name, Sma(source.Data, periods));

		public Recordset ExponentialMovingAverage(Navigator navigator, Field source, int periods, string name) => Out(name, Ema(source.Data, periods));

		/// <summary>Endpoint of the least-squares line over the last periods values.</summary>
		public Recordset TimeSeriesMovingAverage(Navigator navigator, Field source, int periods, string name) => Out(name, Tsma(source.Data, periods));

		public Recordset TriangularMovingAverage(Navigator navigator, Field source, int periods, string name) => Out(name, Tma(source.Data, periods));

		/// <summary>Exponential average whose factor scales with |CMO(9)|.</summary>
		public Recordset VariableMovingAverage(Navigator navigator, Field source, int periods, string name) => Out(name, Adaptive(source.Data, periods, 2.0 / (periods + 1), 9));

		/// <summary>Chande's VIDYA: factor = smoothing constant * |CMO(periods)| / 100.</summary>
		public Recordset VIDYA(Navigator navigator, Field source, int periods, double smoothingConstant, string name) => Out(name, Adaptive(source.Data, periods, smoothingConstant, periods));

		public Recordset WeightedMovingAverage(Navigator navigator, Field source, int periods, string name) => Out(name, Wma(source.Data, periods));

		public Recordset WellesWilderSmoothing(Field source, int periods, string name) => Out(name, Wilder(source.Data, periods));
	}
}
