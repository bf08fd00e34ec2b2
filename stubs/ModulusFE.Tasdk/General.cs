// Stand-in for ModulusFE.Tasdk.General: price transforms, extremes, rates of change and deviation.
using System;
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class General
	{
		/// <summary>Highest value of the last periods records.</summary>
		public Recordset HHV(Navigator navigator, Field source, int periods, string name) => Out(name, Hhv(source.Data, periods));

		/// <summary>Lowest value of the last periods records.</summary>
		public Recordset LLV(Navigator navigator, Field source, int periods, string name) => Out(name, Llv(source.Data, periods));

		public Recordset HighMinusLow(Navigator navigator, Recordset recordset, string name) => Bar(recordset, name, "HL", v => v[0] - v[1]);

		public Recordset MedianPrice(Navigator navigator, Recordset recordset, string name) => Bar(recordset, name, "HL", v => (v[0] + v[1]) / 2);

		public Recordset TypicalPrice(Navigator navigator, Recordset recordset, string name) => Bar(recordset, name, "HLC", v => (v[0] + v[1] + v[2]) / 3);

		public Recordset WeightedClose(Navigator navigator, Recordset recordset, string name) => Bar(recordset, name, "HLC", v => (v[0] + v[1] + 2 * v[2]) / 4);

		/// <summary>Change over periods records as a fraction (the caller adds 1 to plot it as a ratio).</summary>
		public Recordset PriceROC(Navigator navigator, Field source, int periods, string name) => Out(name, Map(Roc(source.Data, periods), v => v / 100));

		public Recordset VolumeROC(Navigator navigator, Field volume, int periods, string name) => Out(name, Roc(volume.Data, periods));

		/// <summary>Root mean square distance from the chosen moving average over periods, times deviations.</summary>
		public Recordset StandardDeviation(Navigator navigator, Field source, int periods, double deviations, IndicatorType maType, string name)
		{
			var x = source.Data;
			return Out(name, Map(Dev(x, Ma(maType, x, periods), periods), d => d * deviations));
		}

		/// <summary>f over each bar's values of the roles asked.</summary>
		internal static Recordset Bar(Recordset recordset, string name, string roles, Func<double?[], double?> f)
		{
			var p = Px(recordset, roles);
			return Out(name, Map(p[0].Length, i => f(Array.ConvertAll(p, col => col[i]))));
		}
	}
}
