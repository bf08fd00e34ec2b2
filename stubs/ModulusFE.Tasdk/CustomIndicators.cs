// Stand-in for ModulusFE.Tasdk.CustomIndicators: the Dynamic Trio channel.
using System;
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class CustomIndicators
	{
		/// <summary>Own rule: Top = EMA of highs, TopChannel = Top + fillPercent % of the EMA high-low channel, on tickSize steps; without useCurrentBar, from the bar before.</summary>
		public Recordset DynamicTrio(Navigator navigator, Recordset recordset, int periods, bool useCurrentBar, double fillPercent, double tickSize)
		{
			var p = Px(recordset, "HL");
			double?[] top = Ema(p[0], periods), bottom = Ema(p[1], periods);
			Func<double?, double?> tick = v => v == null || tickSize <= 0 ? v : Math.Round(v.Value / tickSize) * tickSize;
			Func<double?[], double?[]> bar = x => useCurrentBar ? x : Map(x.Length, i => Prev(x, i));
			return Out("TopChannel", bar(Map(top, bottom, (t, b) => tick(t + fillPercent / 100 * (t - b))))).Add("Top", bar(Map(top, tick)));
		}
	}
}
