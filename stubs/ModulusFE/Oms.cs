// Stand-in for ModulusFE's order-management data types (ModulusFE.OMS.Interface) and its random history generator
// (ModulusFE.DS.Random), which the chart-settings preview uses to fill a sample chart.
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE.OMS.Interface;

namespace ModulusFE.OMS.Interface
{
	public enum Periodicity { MINUTE }

	public class BarData
	{
		public DateTime TradeDate { get; set; }
		public double OpenPrice { get; set; }
		public double HighPrice { get; set; }
		public double LowPrice { get; set; }
		public double ClosePrice { get; set; }
		public double Volume { get; set; }
	}

	public class HistoryRequest
	{
		public string Symbol { get; set; }
		public Periodicity Periodicity { get; set; }
		public int BarSize { get; set; }
		public int BarCount { get; set; }
	}
}

namespace ModulusFE.DS.Random
{
	public class DsRandom
	{
		readonly System.Random random = new System.Random();

		/// <summary>Answers with BarCount bars of a random walk ending now, one bar per BarSize minutes.</summary>
		public void GetHistory(HistoryRequest request, Action<IEnumerable<BarData>> callback)
		{
			var step = TimeSpan.FromMinutes(request.BarSize);
			var start = DateTime.Now - TimeSpan.FromTicks(step.Ticks * request.BarCount);
			var close = 100.0;
			callback(Enumerable.Range(0, request.BarCount).Select(i =>
			{
				var open = close;
				close = Math.Max(1, open + random.NextDouble() * 2 - 1);
				return new BarData
				{
					TradeDate = start + TimeSpan.FromTicks(step.Ticks * i), OpenPrice = open, ClosePrice = close,
					HighPrice = Math.Max(open, close) + random.NextDouble() / 2, LowPrice = Math.Min(open, close) - random.NextDouble() / 2, Volume = random.Next(100, 10000)
				};
			}).ToList());
		}
	}
}
