// Stand-in for ModulusFE.Tasdk.LinearRegression: least-squares line over a moving window.
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class LinearRegression
	{
		/// <summary>Line over the last periods records at x = 1..periods: _A intercept, _B slope, _R2 r², _Yx value at the last record.</summary>
		public Recordset Regression(Navigator navigator, Field source, int periods)
		{
			var x = source.Data;
			return Out("_A", Win(x, periods, w => Line(w).Item1)).Add("_B", Win(x, periods, w => Line(w).Item2))
				.Add("_R2", Win(x, periods, w => Line(w).Item3)).Add("_Yx", Tsma(x, periods));
		}
	}
}
