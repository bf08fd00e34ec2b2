// Shared maths of the ModulusFE.Tasdk stand-in: windows, moving averages and bar prices over 0-based nullable series.
using System;
using System.Linq;

namespace ModulusFE.Tasdk
{
	internal static class Calc
	{
		static readonly string[] PriceNames = { "open op o", "high hi h", "low lo l", "close cl c", "volume vol v" };

		/// <summary>A new recordset holding one result field.</summary>
		internal static Recordset Out(string name, double?[] data) => new Recordset().Add(name, data);

		internal static double?[] Map(int count, Func<int, double?> f) => Enumerable.Range(0, count).Select(f).ToArray();

		internal static double?[] Map(double?[] a, Func<double?, double?> f) => Array.ConvertAll(a, v => f(v));

		internal static double?[] Map(double?[] a, double?[] b, Func<double?, double?, double?> f) => Map(a.Length, i => f(a[i], b[i]));

		/// <summary>a / b, null when b is 0 or either is missing.</summary>
		internal static double? Div(double? a, double? b) => b == 0 ? null : a / b;

		/// <summary>The value k records before i, null before the start.</summary>
		internal static double? Prev(double?[] x, int i, int k = 1) => i - k >= 0 && i - k < x.Length ? x[i - k] : null;

		/// <summary>f over the n values ending at each record; null while any of them is missing.</summary>
		internal static double?[] Win(double?[] x, int n, Func<double[], double?> f)
		{
			var r = new double?[x.Length];
			for (int i = n - 1; i < x.Length; i++)
			{
				var w = new double[n];
				bool ok = true;
				for (int k = 0; k < n && ok; k++)
				{
					ok = x[i - n + 1 + k].HasValue;
					w[k] = x[i - n + 1 + k] ?? 0;
				}
				if (ok) r[i] = f(w);
			}
			return r;
		}

		internal static double?[] Sma(double?[] x, int n) => Win(x, n, w => w.Average());
		internal static double?[] Sum(double?[] x, int n) => Win(x, n, w => w.Sum());
		internal static double?[] Hhv(double?[] x, int n) => Win(x, n, w => w.Max());
		internal static double?[] Llv(double?[] x, int n) => Win(x, n, w => w.Min());
		internal static double?[] Wma(double?[] x, int n) => Win(x, n, w => w.Select((v, k) => v * (k + 1)).Sum() / (n * (n + 1) / 2.0));
		internal static double?[] StdDev(double?[] x, int n) => Win(x, n, w => { var m = w.Average(); return Math.Sqrt(w.Sum(v => (v - m) * (v - m)) / n); });
		internal static double?[] Dev(double?[] x, double?[] m, int n) => Map(x.Length, i => i < n - 1 || m[i] == null ? null : (double?)Math.Sqrt(Enumerable.Range(i - n + 1, n).Sum(k => Math.Pow((x[k] - m[i]) ?? 0, 2)) / n));
		internal static double?[] Tma(double?[] x, int n) => Sma(Sma(x, (n + 2) / 2), (n + 1) / 2);
		internal static double?[] Tsma(double?[] x, int n) => Win(x, n, w => { var l = Line(w); return l.Item1 + l.Item2 * n; });
		internal static double?[] Ema(double?[] x, int n) => Smooth(x, n, i => 2.0 / (n + 1));
		internal static double?[] Wilder(double?[] x, int n) => Smooth(x, n, i => 1.0 / n);
		internal static double?[] Roc(double?[] x, int n) => Map(x.Length, i => Div(x[i] - Prev(x, i, n), Prev(x, i, n)) * 100);
		internal static double?[] Diff(double?[] x, int n = 1) => Map(x.Length, i => x[i] - Prev(x, i, n));

		/// <summary>Least-squares line over the window at x = 1..n: intercept, slope and r².</summary>
		internal static Tuple<double, double, double> Line(double[] w)
		{
			double n = w.Length, sx = n * (n + 1) / 2, sxx = n * (n + 1) * (2 * n + 1) / 6;
			double sy = w.Sum(), syy = w.Sum(v => v * v), sxy = w.Select((v, k) => v * (k + 1)).Sum();
			double b = (n * sxy - sx * sy) / (n * sxx - sx * sx), d = (n * sxx - sx * sx) * (n * syy - sy * sy);
			return Tuple.Create((sy - b * sx) / n, b, d == 0 ? 0 : Math.Pow(n * sxy - sx * sy, 2) / d);
		}

		/// <summary>Recursive average seeded by the mean of the first n values, then v += alpha(i) * (x - v).</summary>
		internal static double?[] Smooth(double?[] x, int n, Func<int, double?> alpha)
		{
			var r = new double?[x.Length];
			double v = 0;
			int c = 0;
			for (int i = 0; i < x.Length; i++)
			{
				if (!x[i].HasValue) continue;
				if (c < n)
				{
					v += (x[i].Value - v) / ++c;
					if (c == n) r[i] = v;
					continue;
				}
				var a = alpha(i);
				if (a == null) continue;
				v += a.Value * (x[i].Value - v);
				r[i] = v;
			}
			return r;
		}

		/// <summary>Chande momentum: 100 * (gains - losses) / (gains + losses) over n changes.</summary>
		internal static double?[] Cmo(double?[] x, int n) => Win(Diff(x), n, w => w.Sum(Math.Abs) == 0 ? 0 : 100 * w.Sum() / w.Sum(Math.Abs));

		/// <summary>Adaptive average whose factor is scale * |CMO(cmoPeriod)| / 100.</summary>
		internal static double?[] Adaptive(double?[] x, int n, double scale, int cmoPeriod)
		{
			var cmo = Cmo(x, cmoPeriod);
			return Smooth(x, n, i => cmo[i] == null ? null : (double?)(scale * Math.Abs(cmo[i].Value) / 100));
		}

		/// <summary>Moving average of the kind an IndicatorType names (simple when it names none).</summary>
		internal static double?[] Ma(IndicatorType type, double?[] x, int n)
		{
			var t = type.ToString();
			if (t.Contains("Exponential")) return Ema(x, n);
			if (t.Contains("TimeSeries")) return Tsma(x, n);
			if (t.Contains("Triang")) return Tma(x, n);
			if (t.Contains("Variable")) return Adaptive(x, n, 2.0 / (n + 1), 9);
			if (t == "VIDYA" || t == "Volatility") return Adaptive(x, n, 2.0 / (n + 1), n);
			if (t.Contains("Weighted")) return Wma(x, n);
			if (t.Contains("Wilder")) return Wilder(x, n);
			return Sma(x, n);
		}

		/// <summary>Bar columns for the roles asked (letters of OHLCV), found by name, else by position in order.</summary>
		internal static double?[][] Px(Recordset rs, string roles, string order = "OHLCV")
		{
			var found = roles.Select(r => rs.Fields.LastOrDefault(f => PriceNames["OHLCV".IndexOf(r)].Split(' ')
				.Contains(f.Name.Substring(f.Name.LastIndexOf('_') + 1).ToLowerInvariant()))).ToArray();
			if (found.Contains(null) || found.Distinct().Count() < found.Length)
				found = roles.Select(r => rs.Fields[order.IndexOf(r)]).ToArray();
			return found.Select(f => f.Data).ToArray();
		}

		/// <summary>The price a CustomPriceType names, from open, high, low and close columns.</summary>
		internal static double?[] Price(double?[][] ohlc, CustomPriceType type)
		{
			double?[] o = ohlc[0], h = ohlc[1], l = ohlc[2], c = ohlc[3];
			switch (type.ToString().Replace("Pt", ""))
			{
				case "Open": return o;
				case "High": return h;
				case "Low": return l;
				case "Median": return Map(h, l, (a, b) => (a + b) / 2);
				case "Typical": return Map(c.Length, i => (h[i] + l[i] + c[i]) / 3);
				case "Weighted": return Map(c.Length, i => (h[i] + l[i] + 2 * c[i]) / 4);
				default: return c;
			}
		}

		/// <summary>True range: max(high, previous close) - min(low, previous close).</summary>
		internal static double?[] TrueRange(double?[] h, double?[] l, double?[] c) => Map(c.Length, i => i == 0 ? h[i] - l[i] : Max(h[i], c[i - 1]) - Min(l[i], c[i - 1]));

		internal static double? Abs(double? v) => v < 0 ? -v : v;
		internal static double? Log(double? v) => v > 0 ? Math.Log(v.Value) : (double?)null;

		/// <summary>Running total from start: each record applies next(i, previous) and keeps the total where next gives null.</summary>
		internal static double?[] Accumulate(int count, double start, Func<int, double, double?> next)
		{
			var r = new double?[count];
			double v = start;
			for (int i = 0; i < count; i++)
			{
				var n = i == 0 ? start : next(i, v);
				if (n == null) continue;
				r[i] = v = n.Value;
			}
			return r;
		}

		/// <summary>100 * up / (up + down), each summed over n records.</summary>
		internal static double?[] Ratio(double?[] up, double?[] down, int n)
		{
			double?[] u = Sum(up, n), d = Sum(down, n);
			return Map(u, d, (a, b) => Div(100 * a, a + b));
		}

		/// <summary>Latest confirmed fractal high and low: a bar beyond the n bars on each side of it.</summary>
		internal static double?[][] Fractals(double?[] h, double?[] l, int n)
		{
			double?[] up = new double?[h.Length], down = new double?[h.Length];
			for (int i = 2 * n; i < h.Length; i++)
			{
				int j = i - n;
				var side = Enumerable.Range(j - n, 2 * n + 1).Where(k => k != j);
				up[i] = side.All(k => h[k] < h[j]) ? h[j] : Prev(up, i);
				down[i] = side.All(k => l[k] > l[j]) ? l[j] : Prev(down, i);
			}
			return new[] { up, down };
		}

		/// <summary>The nearest prime at or above (step 1) or at or below (step -1) a value; null below 2.</summary>
		internal static double? Prime(double? v, int step)
		{
			if (v == null) return null;
			for (var p = (long)(step > 0 ? Math.Ceiling(v.Value) : Math.Floor(v.Value)); p >= 2; p += step)
				if (Enumerable.Range(2, (int)Math.Sqrt(p) - 1).All(d => p % d != 0)) return p;
			return step > 0 ? Prime(2, 1) : null;
		}

		internal static double? Max(double? a, double? b) => a == null || b == null ? null : (double?)Math.Max(a.Value, b.Value);
		internal static double? Min(double? a, double? b) => a == null || b == null ? null : (double?)Math.Min(a.Value, b.Value);
	}
}
