// Stand-in for ModulusFE.Tasdk.Index: money-flow, volume and strength indices over a recordset of bars or over fields.
using System;
using System.Linq;
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class Index
	{
		/// <summary>Sum of money-flow volume over the sum of volume for periods bars.</summary>
		public Recordset ChaikinMoneyFlow(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HLCV");
			var mfv = Map(p[0].Length, i => (p[0][i] == p[1][i] ? 0 : ((p[2][i] - p[1][i]) - (p[0][i] - p[2][i])) / (p[0][i] - p[1][i])) * p[3][i]);
			return Out(name, Map(Sum(mfv, periods), Sum(p[3], periods), Div));
		}

		/// <summary>(x - SMA) / (constant * mean absolute deviation) over periods.</summary>
		public Recordset CommodityChannelIndex(Navigator navigator, Field source, int periods, double constant, string name)
		{
			double?[] x = source.Data, m = Sma(x, periods);
			return Out(name, Map(x.Length, i => m[i] == null ? null : Div(x[i] - m[i], constant * Enumerable.Range(i - periods + 1, periods).Average(k => Math.Abs((x[k] - m[i]) ?? 0)))));
		}

		public Recordset ComparativeRelativeStrength(Navigator navigator, Field x, Field y, string name) => Out(name, Map(x.Data, y.Data, Div));

		/// <summary>
		/// Elder's force index: close change times volume, smoothed by the library itself (its caller
		/// passes no period) with Elder's 13-period EMA.
		/// </summary>
		public Recordset ElderForceIndex(Recordset recordset, string name)
		{
			var p = Px(recordset, "CV");
			return Out(name, Ema(Map(Diff(p[0]), p[1], (d, v) => d * v), 13));
		}

		/// <summary>Elder's thermometer: the larger of the high's rise and the low's fall, at least 0.</summary>
		public Recordset ElderThermometer(Recordset recordset, string name)
		{
			var p = Px(recordset, "HL");
			return Out(name, Map(p[0].Length, i => Max(Max(p[0][i] - Prev(p[0], i), Prev(p[1], i) - p[1][i]), 0)));
		}

		/// <summary>log(highest high - lowest low) / log(periods).</summary>
		public Recordset GopalakrishnanRangeIndex(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HL");
			return Out(name, Map(Hhv(p[0], periods), Llv(p[1], periods), (h, l) => Div(Log(h - l), Math.Log(periods))));
		}

		/// <summary>100 * deviation of log returns over periods * sqrt(unit); warm-up reads 0 unless separateWithNull.</summary>
		public Recordset HistoricalVolatility(Navigator navigator, Field source, int periods, int unit, int separateWithNull, string name)
		{
			var x = source.Data;
			return Out(name, Map(StdDev(Map(x.Length, i => Log(Div(x[i], Prev(x, i)))), periods), v => v * 100 * Math.Sqrt(unit) ?? (separateWithNull == 0 ? 0 : (double?)null)));
		}

		/// <summary>RSI of intraday moves (close - open) over 14 bars.</summary>
		public Recordset IntradayMomentumIndex(Recordset recordset, string name)
		{
			var p = Px(recordset, "OC");
			return Out(name, Ratio(Map(p[1], p[0], (c, o) => Max(c - o, 0)), Map(p[1], p[0], (c, o) => Max(o - c, 0)), 14));
		}

		/// <summary>Bill Williams' (high - low) / volume.</summary>
		public Recordset MarketFacilitationIndex(Recordset recordset, string name) => General.Bar(recordset, name, "HLV", v => Div(v[0] - v[1], v[2]));

		/// <summary>Sum over periods of EMA9(range) / EMA9(EMA9(range)).</summary>
		public Recordset MassIndex(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HL");
			var e = Ema(Map(p[0], p[1], (h, l) => h - l), 9);
			return Out(name, Sum(Map(e, Ema(e, 9), Div), periods));
		}

		/// <summary>Own rule: length of the run of bars whose range is within pipSize, counted from minSegments, averaged over signalLine.</summary>
		public Recordset MicroPriceDetector(Navigator navigator, Recordset recordset, double pipSize, int signalLine, int minSegments, string name)
		{
			var p = Px(recordset, "HL");
			var run = Accumulate(p[0].Length, p[0][0] - p[1][0] <= pipSize ? 1 : 0, (i, v) => p[0][i] - p[1][i] <= pipSize ? v + 1 : 0);
			var r = Map(run, v => v >= minSegments ? v : 0);
			return Out(name, signalLine > 1 ? Sma(r, signalLine) : r);
		}

		/// <summary>RSI of money flow (typical price * volume) over periods.</summary>
		public Recordset MoneyFlowIndex(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HLCV");
			var tp = Map(p[0].Length, i => (p[0][i] + p[1][i] + p[2][i]) / 3);
			var d = Diff(tp);
			return Out(name, Ratio(Map(tp.Length, i => d[i] > 0 ? tp[i] * p[3][i] : 0), Map(tp.Length, i => d[i] < 0 ? tp[i] * p[3][i] : 0), periods));
		}

		/// <summary>Index from 1000 moved by the close's percent change on bars whose volume falls.</summary>
		public Recordset NegativeVolumeIndex(Navigator navigator, Field close, Field volume, string name) => VolumeIndex(close, volume, -1, name);

		/// <summary>Index from 1000 moved by the close's percent change on bars whose volume rises.</summary>
		public Recordset PositiveVolumeIndex(Navigator navigator, Field close, Field volume, string name) => VolumeIndex(close, volume, 1, name);

		public Recordset OnBalanceVolume(Navigator navigator, Field close, Field volume, string name)
		{
			double?[] c = close.Data, v = volume.Data;
			return Out(name, Accumulate(c.Length, 0, (i, t) => t + Math.Sign((c[i] - c[i - 1]) ?? 0) * v[i]));
		}

		/// <summary>Running total of volume times the close's fractional change.</summary>
		public Recordset PriceVolumeTrend(Navigator navigator, Field close, Field volume, string name)
		{
			double?[] c = close.Data, v = volume.Data;
			return Out(name, Accumulate(c.Length, 0, (i, t) => t + v[i] * Div(c[i] - c[i - 1], c[i - 1])));
		}

		/// <summary>Percent change from the first value.</summary>
		public Recordset Performance(Navigator navigator, Field source, string name)
		{
			var x = source.Data;
			var first = x.FirstOrDefault(v => v.HasValue);
			return Out(name, Map(x, v => Div(v - first, first) * 100));
		}

		/// <summary>Moving average of close - open.</summary>
		public Recordset QStick(Navigator navigator, Recordset recordset, int periods, IndicatorType maType, string name)
		{
			var p = Px(recordset, "OC");
			return Out(name, Ma(maType, Map(p[1], p[0], (c, o) => c - o), periods));
		}

		/// <summary>|SMA(fast) - SMA(slow)| / SMA(slow), as a fraction (the caller scales it to percent).</summary>
		public Recordset RAVI(Navigator navigator, Field source, int fastPeriods, int slowPeriods, string name) =>
			Out(name, Map(Sma(source.Data, fastPeriods), Sma(source.Data, slowPeriods), (f, s) => Abs(Div(f - s, s))));

		/// <summary>Random walk index over periods: name + "A" from highs, name + "B" from lows.</summary>
		public Recordset RandomWalkIndex(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HLC");
			var unit = Map(Sma(TrueRange(p[0], p[1], p[2]), periods), a => a * Math.Sqrt(periods));
			return Out(name + "A", Map(p[0].Length, i => Div(p[0][i] - Prev(p[1], i, periods), unit[i])))
				.Add(name + "B", Map(p[0].Length, i => Div(Prev(p[0], i, periods) - p[1][i], unit[i])));
		}

		/// <summary>Wilder's RSI over periods.</summary>
		public Recordset RelativeStrengthIndex(Navigator navigator, Field source, int periods, string name)
		{
			var d = Diff(source.Data);
			double?[] g = Wilder(Map(d, v => Max(v, 0)), periods), l = Wilder(Map(d, v => Max(-v, 0)), periods);
			return Out(name, Map(g, l, (a, b) => b == 0 ? 100 : 100 - 100 / (1 + a / b)));
		}

		/// <summary>Own rule: EMA of where the short SMA of closes sits in the high-low range of length bars, in percent.</summary>
		public Recordset SentimentStrengthLine(Navigator navigator, Recordset recordset, int emaPeriods, int shortPeriods, int lengthPeriods, string name)
		{
			var p = Px(recordset, "HLC");
			double?[] hh = Hhv(p[0], lengthPeriods), ll = Llv(p[1], lengthPeriods), s = Sma(p[2], shortPeriods);
			return Out(name, Ema(Map(s.Length, i => Div(100 * (s[i] - ll[i]), hh[i] - ll[i])), emaPeriods));
		}

		/// <summary>Blau's SMI: doubly smoothed distance from the range midpoint over half the range, and its signal average.</summary>
		public Recordset StochasticMomentumIndex(Navigator navigator, Recordset recordset, int rangePeriods, int signalPeriods, int smoothPeriods, int doubleSmoothPeriods, IndicatorType smoothMaType, IndicatorType doubleSmoothMaType)
		{
			var p = Px(recordset, "HLC", "CLH");
			double?[] hh = Hhv(p[0], rangePeriods), ll = Llv(p[1], rangePeriods);
			Func<double?[], double?[]> smooth = x => Ma(doubleSmoothMaType, Ma(smoothMaType, x, smoothPeriods), doubleSmoothPeriods);
			var smi = Map(smooth(Map(p[2].Length, i => p[2][i] - (hh[i] + ll[i]) / 2)), smooth(Map(hh, ll, (h, l) => h - l)), (a, b) => Div(100 * a, b / 2));
			return Out("StochasticMomentumIndex", smi).Add("Signal", Ma(doubleSmoothMaType, smi, signalPeriods));
		}

		/// <summary>Wilder's swing index with limitMove as the limit move.</summary>
		public Recordset SwingIndex(Navigator navigator, Recordset recordset, double limitMove, string name)
		{
			var p = Px(recordset, "OHLC");
			double?[] o = p[0], h = p[1], l = p[2], c = p[3];
			return Out(name, Map(c.Length, i =>
			{
				if (i == 0) return null;
				double? cp = c[i - 1], op = o[i - 1], a = Abs(h[i] - cp), b = Abs(l[i] - cp), d = h[i] - l[i], e = Abs(cp - op);
				var r = a >= b && a >= d ? a - b / 2 + e / 4 : b >= a && b >= d ? b - a / 2 + e / 4 : d + e / 4;
				return Div(50 * (c[i] - cp + (c[i] - o[i]) / 2 + (cp - op) / 4), r) * Max(a, b) / limitMove;
			}));
		}

		/// <summary>Running volume total, added while the close rises by more than minTickValue and taken while it falls by more.</summary>
		public Recordset TradeVolumeIndex(Navigator navigator, Field close, Field volume, double minTickValue, string name)
		{
			double?[] c = close.Data, v = volume.Data;
			int dir = 1;
			return Out(name, Accumulate(c.Length, 0, (i, t) =>
			{
				var change = c[i] - c[i - 1];
				dir = change > minTickValue ? 1 : change < -minTickValue ? -1 : dir;
				return t + dir * v[i];
			}));
		}

		/// <summary>Twiggs money flow: EMA of range-position volume over EMA of volume, with true high and low.</summary>
		public Recordset TwiggsMoneyFlow(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HLCV");
			var ad = Map(p[0].Length, i =>
			{
				double? th = Max(p[0][i], Prev(p[2], i) ?? p[0][i]), tl = Min(p[1][i], Prev(p[2], i) ?? p[1][i]);
				return th == tl ? 0 : ((p[2][i] - tl) - (th - p[2][i])) / (th - tl) * p[3][i];
			});
			return Out(name, Map(Ema(ad, periods), Ema(p[3], periods), Div));
		}

		static Recordset VolumeIndex(Field close, Field volume, int direction, string name)
		{
			double?[] c = close.Data, v = volume.Data;
			return Out(name, Accumulate(c.Length, 1000, (i, t) => Math.Sign((v[i] - v[i - 1]) ?? 0) == direction ? t * (1 + (Div(c[i] - c[i - 1], c[i - 1]) ?? 0)) : t));
		}
	}
}
