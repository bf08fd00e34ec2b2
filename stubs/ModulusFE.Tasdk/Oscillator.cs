// Stand-in for ModulusFE.Tasdk.Oscillator: oscillators over a recordset of bars or over one field.
using System;
using System.Linq;
using static ModulusFE.Tasdk.Calc;

namespace ModulusFE.Tasdk
{
	public class Oscillator
	{
		/// <summary>Aroon over periods: AroonUp, AroonDown and AroonUpDown (up - down).</summary>
		public Recordset Aroon(Navigator navigator, Recordset recordset, int periods)
		{
			var p = Px(recordset, "HL");
			double?[] up = Win(p[0], periods + 1, w => 100.0 * Array.LastIndexOf(w, w.Max()) / periods), down = Win(p[1], periods + 1, w => 100.0 * Array.LastIndexOf(w, w.Min()) / periods);
			return Out("AroonUp", up).Add("AroonDown", down).Add("AroonUpDown", Map(up, down, (u, d) => u - d));
		}

		/// <summary>AO = SMA(fast) - SMA(slow); AC = AO - SMA(AO, signal); F1/F2 = MACD of the source and its signal.</summary>
		public Recordset AwesomeOscillator(Navigator navigator, Field source, int fastPeriods, int slowPeriods, int signalPeriods, int macdFastPeriods, int macdSlowPeriods, string name)
		{
			var x = source.Data;
			var ao = Map(Sma(x, fastPeriods), Sma(x, slowPeriods), (f, s) => f - s);
			var macd = Map(Ema(x, macdFastPeriods), Ema(x, macdSlowPeriods), (f, s) => f - s);
			return Out(name, ao).Add("AC", Map(ao, Sma(ao, signalPeriods), (a, s) => a - s)).Add("F1", macd).Add("F2", Ema(macd, signalPeriods));
		}

		/// <summary>Ehlers' centre of gravity of the price over periods (name + "Fast") and its moving average over offset (name).</summary>
		public Recordset CenterOfGravity(Navigator navigator, Recordset recordset, CustomPriceType priceType, int periods, IndicatorType maType, int offset, string name)
		{
			var cg = Win(Price(Px(recordset, "OHLC"), priceType), periods, w => Div(-w.Select((v, k) => (periods - k) * v).Sum(), w.Sum()));
			return Out(name + "Fast", cg).Add(name, Ma(maType, cg, Math.Max(offset, 1)));
		}

		/// <summary>Rate of change over periods of the moving average of high - low.</summary>
		public Recordset ChaikinVolatility(Navigator navigator, Recordset recordset, int periods, int maPeriods, IndicatorType maType, string name)
		{
			var p = Px(recordset, "HL");
			return Out(name, Roc(Ma(maType, Map(p[0], p[1], (h, l) => h - l), maPeriods), periods));
		}

		/// <summary>100 * (x - regression endpoint) / x.</summary>
		public Recordset ChandeForecastOscillator(Navigator navigator, Field source, int periods, string name) =>
			Out(name, Map(source.Data, Tsma(source.Data, periods), (x, f) => Div(100 * (x - f), x)));

		public Recordset ChandeMomentumOscillator(Navigator navigator, Field source, int periods, string name) => Out(name, Cmo(source.Data, periods));

		/// <summary>WMA(10) of ROC(14) + ROC(11).</summary>
		public Recordset CoppockCurve(Navigator navigator, Field source, string name) =>
			Out(name, Wma(Map(Roc(source.Data, 14), Roc(source.Data, 11), (a, b) => a + b), 10));

		/// <summary>x minus the moving average of periods / 2 + 1 records earlier.</summary>
		public Recordset DetrendedPriceOscillator(Navigator navigator, Field source, int periods, IndicatorType maType, string name)
		{
			double?[] x = source.Data, ma = Ma(maType, x, periods);
			return Out(name, Map(x.Length, i => x[i] - Prev(ma, i, periods / 2 + 1)));
		}

		/// <summary>Wilder's directional movement over periods: plusDI, minusDI and ADX (named DirectionalMovementSystem).</summary>
		public Recordset DirectionalMovementSystem(Navigator navigator, Recordset recordset, int periods)
		{
			var p = Px(recordset, "HLC");
			double?[] h = p[0], l = p[1], tr = Calc.TrueRange(h, l, p[2]);
			tr[0] = null;
			Func<double?[], double?[], double?[]> dm = (a, b) => Map(a.Length, i => i == 0 ? null : (a[i] - a[i - 1] > b[i - 1] - b[i] && a[i] - a[i - 1] > 0 ? a[i] - a[i - 1] : 0));
			double?[] atr = Wilder(tr, periods), plus = Map(Wilder(dm(h, l), periods), atr, (d, a) => Div(100 * d, a));
			var minus = Map(Wilder(dm(Map(l, v => -v), Map(h, v => -v)), periods), atr, (d, a) => Div(100 * d, a));
			var adx = Wilder(Map(plus, minus, (a, b) => Div(100 * Abs(a - b), a + b)), periods);
			return Out("DirectionalMovementSystem", adx).Add("plusDI", plus).Add("minusDI", minus);
		}

		/// <summary>Moving average of the midpoint move over the box ratio volume / 10000 / (high - low).</summary>
		public Recordset EaseOfMovement(Navigator navigator, Recordset recordset, int periods, IndicatorType maType, string name)
		{
			var p = Px(recordset, "HLV");
			return Out(name, Ma(maType, Map(p[0].Length, i => Div(((p[0][i] + p[1][i]) - (Prev(p[0], i) + Prev(p[1], i))) / 2, Div(p[2][i] / 10000, p[0][i] - p[1][i]))), periods));
		}

		/// <summary>Ehlers' Fisher transform of the midpoint's place in its periods range; Signal is the value one bar before.</summary>
		public Recordset EhlerFisherTransform(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HL");
			var mid = Map(p[0], p[1], (h, l) => (h + l) / 2);
			double?[] hh = Hhv(mid, periods), ll = Llv(mid, periods), fish = new double?[mid.Length];
			double v = 0, f = 0;
			for (int i = 0; i < mid.Length; i++)
			{
				if (hh[i] == null) continue;
				v = Math.Max(-0.999, Math.Min(0.999, 0.66 * ((Div(mid[i] - ll[i], hh[i] - ll[i]) ?? 0.5) - 0.5) + 0.67 * v));
				fish[i] = f = 0.5 * Math.Log((1 + v) / (1 - v)) + 0.5 * f;
			}
			return Out(name, fish).Add("Signal", Map(fish.Length, i => Prev(fish, i)));
		}

		/// <summary>Elder ray over the moving average of the named field: EBUL = high - MA, EBR = low - MA.</summary>
		public Recordset ElderRay(Navigator navigator, Recordset recordset, int periods, IndicatorType maType, string source)
		{
			var p = Px(recordset, "HLC");
			var ma = Ma(maType, recordset.GetField(source)?.Data ?? p[2], periods);
			return Out("EBUL", Map(p[0], ma, (h, m) => h - m)).Add("EBR", Map(p[1], ma, (l, m) => l - m));
		}

		/// <summary>Own composition: ECO = Blau's ergodic candlestick line (price - open over high - low, EMA fast then slow); ECOSignal = MACD signal of the signal-price ECO.</summary>
		public Recordset ErgodicCandlestickOscillator(Navigator navigator, Recordset recordset, CustomPriceType signalPrice, CustomPriceType linePrice, int fastPeriods, int slowPeriods, int macdSlowPeriods, int macdFastPeriods, int macdSignalPeriods)
		{
			var p = Px(recordset, "OHLC");
			var range = Ema(Ema(Map(p[1], p[2], (h, l) => h - l), fastPeriods), slowPeriods);
			Func<CustomPriceType, double?[]> eco = t => Map(Ema(Ema(Map(Price(p, t), p[0], (x, o) => x - o), fastPeriods), slowPeriods), range, (a, b) => Div(100 * a, b));
			var s = eco(signalPrice);
			return Out("ECO", eco(linePrice)).Add("ECOSignal", Ema(Map(Ema(s, macdFastPeriods), Ema(s, macdSlowPeriods), (f, w) => f - w), macdSignalPeriods));
		}

		/// <summary>1 when the high breaks the last fractal high, -1 when the low breaks the last fractal low, else 0.</summary>
		public Recordset FractalChaosOscillator(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HL");
			var f = Fractals(p[0], p[1], periods);
			return Out(name, Map(p[0].Length, i => p[0][i] > Prev(f[0], i) ? 1 : p[1][i] < Prev(f[1], i) ? -1 : 0));
		}

		/// <summary>EMA(fast) - EMA(slow) of volume signed by the move of high + low + close.</summary>
		public Recordset KlingerVolumeOscillator(Navigator navigator, Recordset recordset, int signalPeriods, int slowPeriods, int fastPeriods, string name)
		{
			var p = Px(recordset, "HLCV");
			var t = Map(p[0].Length, i => p[0][i] + p[1][i] + p[2][i]);
			var vf = Map(t.Length, i => i == 0 ? null : (t[i] > t[i - 1] ? 1 : -1) * p[3][i]);
			return Out(name, Map(Ema(vf, fastPeriods), Ema(vf, slowPeriods), (f, s) => f - s));
		}

		/// <summary>MACD of the close (name) and its EMA signal ("S").</summary>
		public Recordset MACD(Navigator navigator, Recordset recordset, int signalPeriods, int slowPeriods, int fastPeriods, string name)
		{
			var c = Px(recordset, "C")[0];
			var macd = Map(Ema(c, fastPeriods), Ema(c, slowPeriods), (f, s) => f - s);
			return Out(name, macd).Add("S", Ema(macd, signalPeriods));
		}

		/// <summary>MACD minus its EMA signal.</summary>
		public Recordset MACDHistogram(Navigator navigator, Recordset recordset, int signalPeriods, int shortPeriods, int longPeriods, string name)
		{
			var r = MACD(navigator, recordset, signalPeriods, longPeriods, shortPeriods, name);
			return Out(name, Map(r.GetField(name).Data, r.GetField("S").Data, (m, s) => m - s));
		}

		public Recordset Momentum(Navigator navigator, Field source, int periods, string name) => Out(name, Diff(source.Data, periods));

		/// <summary>Wilder's parabolic stop and reverse with the given step and maximum acceleration.</summary>
		public Recordset ParabolicSAR(Navigator navigator, Field high, Field low, double step, double maximum, string name)
		{
			double?[] h = high.Data, l = low.Data, r = new double?[h.Length];
			bool up = true;
			double sar = l.FirstOrDefault() ?? 0, ep = h.FirstOrDefault() ?? 0, af = step;
			for (int i = 1; i < h.Length; i++)
			{
				if (h[i] == null || l[i] == null) continue;
				sar += af * (ep - sar);
				if (up ? l[i] < sar : h[i] > sar)
				{
					up = !up;
					sar = ep;
					ep = (up ? h[i] : l[i]).Value;
					af = step;
				}
				else if (up ? h[i] > ep : l[i] < ep)
				{
					ep = (up ? h[i] : l[i]).Value;
					af = Math.Min(af + step, maximum);
				}
				r[i] = sar;
			}
			return Out(name, r);
		}

		/// <summary>
		/// (close - SMA(close)) / EMA(true range), over periods, plus 1: the chart's indicator (LORRIRIA.Indicators)
		/// takes 1 off every value.
		/// </summary>
		public Recordset PrettyGoodOscillator(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HLC");
			return Out(name, Map(Map(p[2], Sma(p[2], periods), (c, m) => c - m), Ema(Calc.TrueRange(p[0], p[1], p[2]), periods), (d, a) => Div(d, a) + 1));
		}

		/// <summary>100 * (MA(fast) - MA(slow)) / MA(slow).</summary>
		public Recordset PriceOscillator(Navigator navigator, Field source, int fastPeriods, int slowPeriods, IndicatorType maType, string name) =>
			Out(name, Map(Ma(maType, source.Data, fastPeriods), Ma(maType, source.Data, slowPeriods), (f, s) => Div(100 * (f - s), s)));

		/// <summary>Nearest prime (above or below) minus the value.</summary>
		public Recordset PrimeNumberOscillator(Navigator navigator, Field source, string name) =>
			Out(name, Map(source.Data, x => new[] { Prime(x, 1), Prime(x, -1) }.Where(q => q != null).OrderBy(q => Abs(q - x)).FirstOrDefault() - x));

		/// <summary>(x - mean of ten nested averages) / (10-record high - low of x), as a fraction (the caller scales it to percent).</summary>
		public Recordset RainbowOscillator(Navigator navigator, Field source, int periods, IndicatorType maType, string name)
		{
			var x = source.Data;
			var levels = new double?[10][];
			for (int k = 0; k < 10; k++) levels[k] = Ma(maType, k == 0 ? x : levels[k - 1], periods);
			double?[] hh = Hhv(x, 10), ll = Llv(x, 10);
			return Out(name, Map(x.Length, i => levels.Any(m => m[i] == null) ? null : Div(x[i] - levels.Sum(m => m[i]) / 10, hh[i] - ll[i])));
		}

		/// <summary>Schaff trend cycle: MACD(fast, slow) through two half-smoothed stochastics over cycle.</summary>
		public Recordset SchaffTrendCycle(Navigator navigator, Field source, int cycle, int fastPeriods, int slowPeriods, string name)
		{
			Func<double?[], double?[]> stoch = x =>
			{
				double?[] hh = Hhv(x, cycle), ll = Llv(x, cycle), r = new double?[x.Length];
				double? k = null;
				for (int i = 0; i < x.Length; i++)
				{
					if (hh[i] == null) continue;
					var f = hh[i] > ll[i] ? 100 * (x[i] - ll[i]) / (hh[i] - ll[i]) : k ?? 0;
					r[i] = k = k == null ? f : k + 0.5 * (f - k);
				}
				return r;
			};
			return Out(name, stoch(stoch(Map(Ema(source.Data, fastPeriods), Ema(source.Data, slowPeriods), (f, s) => f - s))));
		}

		/// <summary>Stochastic %K smoothed over kPeriods (StochasticOscillator) and its %D average (Signal); fields are close, low, high.</summary>
		public Recordset StochasticOscillator(Navigator navigator, Recordset recordset, int periods, int kPeriods, int dPeriods, IndicatorType maType)
		{
			var p = Px(recordset, "HLC", "CLH");
			double?[] hh = Hhv(p[0], periods), ll = Llv(p[1], periods);
			var k = Sma(Map(p[2].Length, i => Div(100 * (p[2][i] - ll[i]), hh[i] - ll[i])), kPeriods);
			return Out("StochasticOscillator", k).Add("Signal", Ma(maType, k, dPeriods));
		}

		/// <summary>One-record percent change of the triple EMA.</summary>
		public Recordset TRIX(Navigator navigator, Field source, int periods, string name) => Out(name, Roc(Ema(Ema(Ema(source.Data, periods), periods), periods), 1));

		public Recordset TrueRange(Navigator navigator, Recordset recordset, string name)
		{
			var p = Px(recordset, "HLC");
			return Out(name, Calc.TrueRange(p[0], p[1], p[2]));
		}

		/// <summary>Williams' ultimate oscillator: buying pressure over true range for three periods, weighted 4:2:1.</summary>
		public Recordset UltimateOscillator(Navigator navigator, Recordset recordset, int periods1, int periods2, int periods3, string name)
		{
			var p = Px(recordset, "HLC");
			double?[] tr = Calc.TrueRange(p[0], p[1], p[2]), bp = Map(p[2].Length, i => p[2][i] - Min(p[1][i], Prev(p[2], i) ?? p[1][i]));
			Func<int, double?[]> avg = n => Map(Sum(bp, n), Sum(tr, n), Div);
			double?[] a1 = avg(periods1), a2 = avg(periods2), a3 = avg(periods3);
			return Out(name, Map(a1.Length, i => 100 * (4 * a1[i] + 2 * a2[i] + a3[i]) / 7));
		}

		/// <summary>|highest - lowest| over the sum of absolute changes, over periods.</summary>
		public Recordset VerticalHorizontalFilter(Navigator navigator, Field source, int periods, string name)
		{
			var x = source.Data;
			return Out(name, Map(Map(Hhv(x, periods), Llv(x, periods), (h, l) => h - l), Sum(Map(Diff(x), Abs), periods), Div));
		}

		/// <summary>100 * (MA(short) - MA(long)) / MA(long); method 1 is exponential, otherwise simple.</summary>
		public Recordset VolumeOscillator(Navigator navigator, Field volume, int shortPeriods, int longPeriods, int method, string name)
		{
			Func<int, double?[]> ma = n => method == 1 ? Ema(volume.Data, n) : Sma(volume.Data, n);
			return Out(name, Map(ma(shortPeriods), ma(longPeriods), (f, s) => Div(100 * (f - s), s)));
		}

		/// <summary>Williams' accumulation/distribution: running total of close against the true low or high.</summary>
		public Recordset WilliamsAccumulationDistribution(Navigator navigator, Recordset recordset, string name)
		{
			var p = Px(recordset, "HLC");
			double?[] h = p[0], l = p[1], c = p[2];
			return Out(name, Accumulate(c.Length, 0, (i, t) => c[i] > c[i - 1] ? t + c[i] - Min(l[i], c[i - 1]) : c[i] < c[i - 1] ? t + c[i] - Max(h[i], c[i - 1]) : t));
		}

		/// <summary>Williams %R: -100 * (highest high - close) / (highest high - lowest low) over periods.</summary>
		public Recordset WilliamsPctR(Navigator navigator, Recordset recordset, int periods, string name)
		{
			var p = Px(recordset, "HLC");
			double?[] hh = Hhv(p[0], periods), ll = Llv(p[1], periods);
			return Out(name, Map(hh.Length, i => Div(-100 * (hh[i] - p[2][i]), hh[i] - ll[i])));
		}

		/// <summary>Volatility stop: trails the source's extreme by multiplier * ATR(periods) and flips on a cross; "dir" is 1 up, -1 down.</summary>
		public Recordset VolatilityStop(Navigator navigator, Recordset recordset, Field source, int periods, double multiplier, string name)
		{
			var p = Px(recordset, "HLC");
			double?[] x = source.Data, atr = Wilder(Calc.TrueRange(p[0], p[1], p[2]), periods), stop = new double?[x.Length], dir = new double?[x.Length];
			bool up = true;
			double? ext = null;
			for (int i = 0; i < x.Length; i++)
			{
				if (atr[i] == null || x[i] == null) continue;
				ext = ext == null ? x[i] : up ? Max(ext, x[i]) : Min(ext, x[i]);
				if (up ? x[i] < ext - multiplier * atr[i] : x[i] > ext + multiplier * atr[i])
				{
					up = !up;
					ext = x[i];
				}
				stop[i] = up ? ext - multiplier * atr[i] : ext + multiplier * atr[i];
				dir[i] = up ? 1 : -1;
			}
			return Out(name, stop).Add("dir", dir);
		}
	}
}
