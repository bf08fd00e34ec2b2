using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using TasdkIndex = ModulusFE.Tasdk.Index;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// One script function. Args lists its arguments in order: S a series (any expression), N a
    /// number, M an average type (SIMPLE, EXPONENTIAL...), X a number or an average type; a
    /// lower-case letter is optional, and v is a series the chart indicator takes (its volume)
    /// that may be left out before the others (see Evaluator.Slots).
    /// </summary>
    internal class Function
    {
        public string Args;
        public Func<FunctionArgs, double?[]> Compute;
    }

    /// <summary>
    /// The arguments of one call, worked out on demand.
    /// </summary>
    internal class FunctionArgs
    {
        private readonly Evaluator _evaluator;
        private readonly CallNode _call;

        public FunctionArgs(Evaluator evaluator, CallNode call)
        {
            _evaluator = evaluator;
            _call = call;
        }

        public static readonly Navigator Navigator = new Navigator();

        public bool Has(int index)
        {
            return index < _call.Slots.Length && _call.Slots[index] != null;
        }

        public double?[] S(int index)
        {
            return _evaluator.Eval(_call.Slots[index]);
        }

        public double D(int index, double fallback = 0)
        {
            return Has(index) ? Evaluator.Constant(_call.Slots[index]).Value : fallback;
        }

        public int I(int index, int fallback = 0)
        {
            return (int)D(index, fallback);
        }

        public IndicatorType M(int index)
        {
            return Has(index) ? Evaluator.AverageTypes[((NameNode)_call.Slots[index]).Name] : IndicatorType.Simple;
        }

        public Node Arg(int index)
        {
            return Has(index) ? _call.Slots[index] : null;
        }

        /// <summary>
        /// A yes/no argument: true only when it is the name TRUE, as the program reads "true".
        /// </summary>
        public bool B(int index)
        {
            var name = Arg(index) as NameNode;
            return name != null && name.Name == "TRUE";
        }

        public Field F(int index)
        {
            return Evaluator.ToField("Source", S(index));
        }

        public Field Bar(string name)
        {
            return Bars().GetField(name);
        }

        /// <summary>
        /// The volume series given at index, else the records' volume.
        /// </summary>
        public Field Volume(int index)
        {
            return Has(index) ? F(index) : Bar("Volume");
        }

        public List<DataRecord> Records
        {
            get { return _evaluator.Records; }
        }

        public Recordset Bars(double?[] close = null)
        {
            return _evaluator.Bars(close);
        }

        /// <summary>
        /// The records with the volume series given at index, if one is.
        /// </summary>
        public Recordset BarsWithVolume(int index)
        {
            return _evaluator.Bars(null, Has(index) ? S(index) : null);
        }

        public double?[] Out(Recordset recordset, string name)
        {
            return _evaluator.FromField(recordset, name);
        }
    }

    /// <summary>
    /// The functions scripts may call: CROSSOVER, REF, CANDLESTICKPATTERN and the indicators by
    /// the names the indicator map of the program uses, each worked out with the technical
    /// analysis library. Indicator arguments follow the chart indicator's parameters, without the
    /// symbol.
    /// </summary>
    internal static class Functions
    {
        private const string Result = "Result";
        private static readonly Dictionary<string, Function> Table = new Dictionary<string, Function>();
        private static readonly MovingAverage Averages = new MovingAverage();
        private static readonly Oscillator Oscillators = new Oscillator();
        private static readonly TasdkIndex Indices = new TasdkIndex();
        private static readonly Bands BandsOf = new Bands();
        private static readonly LinearRegression Regression = new LinearRegression();
        private static readonly Navigator Nav = FunctionArgs.Navigator;

        public static Function Find(string name)
        {
            Function function;
            return Table.TryGetValue(name, out function) ? function : null;
        }

        private static void Add(string names, string args, Func<FunctionArgs, double?[]> compute)
        {
            foreach (var name in names.Split('|'))
                Table[name] = new Function { Args = args, Compute = compute };
        }

        /// <summary>
        /// The moving average of a field of the given kind.
        /// </summary>
        private static Recordset Average(IndicatorType type, Field source, int periods)
        {
            switch (type)
            {
                case IndicatorType.Exponential:
                    return Averages.ExponentialMovingAverage(Nav, source, periods, Result);
                case IndicatorType.TimeSeries:
                    return Averages.TimeSeriesMovingAverage(Nav, source, periods, Result);
                case IndicatorType.Triangluar:
                    return Averages.TriangularMovingAverage(Nav, source, periods, Result);
                case IndicatorType.Variable:
                    return Averages.VariableMovingAverage(Nav, source, periods, Result);
                case IndicatorType.Volatility:
                    return Averages.VIDYA(Nav, source, periods, 0.65, Result);
                case IndicatorType.Weighted:
                    return Averages.WeightedMovingAverage(Nav, source, periods, Result);
                case IndicatorType.Wilder:
                    return Averages.WellesWilderSmoothing(source, periods, Result);
                default:
                    return Averages.SimpleMovingAverage(Nav, source, periods, Result);
            }
        }

        private static double?[] VolatilityStop(FunctionArgs a, int direction)
        {
            var r = Oscillators.VolatilityStop(Nav, a.Bars(), a.F(0), a.I(1), a.D(2), Result);
            return Evaluator.Map(a.Out(r, Result), a.Out(r, "dir"), (stop, dir) => dir == direction ? stop : null);
        }

        private static double?[] AwesomeOscillator(FunctionArgs a, string line)
        {
            var median = Evaluator.ToField("source", a.Records.Select(r => (double?)(r.High + r.Low) / 2).ToArray());
            return a.Out(Oscillators.AwesomeOscillator(Nav, median, a.I(0), a.I(1), a.I(2), a.I(3), a.I(1), "AO"), line);
        }

        private static double?[] StochRsi(FunctionArgs a, int line)
        {
            return Indicators.Grouped(a.Records, a.I(5), r => Indicators.StochRsi(
                ReferenceEquals(r, a.Records) ? a.S(0) : new Evaluator(r).Eval(a.Arg(0)), a.I(1), a.I(2), a.I(3), a.I(4), line));
        }

        /// <summary>
        /// A line of the stochastic oscillator (%K periods, %K slowing, %D periods, %D average
        /// type, group interval).
        /// </summary>
        private static double?[] Stochastic(FunctionArgs a, string line)
        {
            return Indicators.Grouped(a.Records, a.I(4), r =>
            {
                var bars = new Evaluator(r);
                return bars.FromField(Oscillators.StochasticOscillator(Nav, bars.Bars(), a.I(0), a.I(1), a.I(2), a.M(3)), line);
            });
        }

        /// <summary>
        /// The volume oscillator's method at index: a number, 1 (the default) averaging
        /// exponentially and any other simply, or, as the chart indicator takes it, EXPONENTIAL or
        /// another average type.
        /// </summary>
        private static int VolumeMethod(FunctionArgs a, int index)
        {
            var name = a.Arg(index) as NameNode;
            return name == null ? a.I(index, 1) : name.Name == "EXPONENTIAL" ? 1 : 2;
        }

        private static double?[] Stoller(FunctionArgs a, string line)
        {
            var periods = a.I(0);
            return a.Out(BandsOf.Keltner(Nav, a.Bars(), periods, a.D(1), a.M(2), Result), line).Select((v, i) => i < periods ? null : v).ToArray();
        }

        static Functions()
        {
            // Script functions.
            // CROSSOVER(a, b): a closes above b on this record after being at or below it on the one before.
            Add("CROSSOVER", "SS", a =>
            {
                double?[] x = a.S(0), y = a.S(1);
                return x.Select((v, i) => i == 0 || v == null || y[i] == null || x[i - 1] == null || y[i - 1] == null ? null
                    : (double?)(x[i - 1] <= y[i - 1] && v > y[i] ? 1 : 0)).ToArray();
            });
            // REF(a, n): a as it was n records before.
            Add("REF", "SN", a =>
            {
                var x = a.S(0);
                var n = a.I(1);
                return x.Select((v, i) => i - n >= 0 && i - n < x.Length ? x[i - n] : null).ToArray();
            });
            // CANDLESTICKPATTERN(): the first pattern found on the record (its place in the list, from 1), 0 for none.
            Add("CANDLESTICKPATTERN", "", a => Candlesticks.First(a.Records));

            // Linear regression over a series.
            Add("R2|RSQUARED", "SN", a => a.Out(Regression.Regression(Nav, a.F(0), a.I(1)), "_R2"));
            Add("SLOPE", "SN", a => a.Out(Regression.Regression(Nav, a.F(0), a.I(1)), "_B"));
            Add("INTERCEPT", "SN", a => a.Out(Regression.Regression(Nav, a.F(0), a.I(1)), "_A"));
            Add("FORECAST", "SN", a => a.Out(Regression.Regression(Nav, a.F(0), a.I(1)), "_Yx"));

            // Moving averages.
            Add("SMA|SIMPLEMOVINGAVERAGE", "SNm", a => a.Out(Average(a.M(2), a.F(0), a.I(1)), Result));
            Add("EMA|EXPONENTIALMOVINGAVERAGE", "SN", a => a.Out(Average(IndicatorType.Exponential, a.F(0), a.I(1)), Result));
            Add("TSMA|TIMESERIESMOVINGAVERAGE", "SN", a => a.Out(Average(IndicatorType.TimeSeries, a.F(0), a.I(1)), Result));
            Add("VMA|VARIABLEMOVINGAVERAGE", "SN", a => a.Out(Average(IndicatorType.Variable, a.F(0), a.I(1)), Result));
            Add("TMA|TRIANGULARMOVINGAVERAGE", "SN", a => a.Out(Average(IndicatorType.Triangluar, a.F(0), a.I(1)), Result));
            Add("WMA|WEIGHTEDMOVINGAVERAGE", "SN", a => a.Out(Average(IndicatorType.Weighted, a.F(0), a.I(1)), Result));
            Add("WWS|WELLESWILDERSMOOTHING", "SN", a => a.Out(Average(IndicatorType.Wilder, a.F(0), a.I(1)), Result));
            Add("VIDYA", "SNN", a => a.Out(Averages.VIDYA(Nav, a.F(0), a.I(1), a.D(2), Result), Result));

            // Bands: (series, periods, deviations, average type) and the like.
            Add("BBT|BOLLINGERBANDSTOP", "SNNm", a => a.Out(BandsOf.BollingerBands(Nav, a.F(0), a.I(1), a.D(2), a.M(3)), "BBD1"));
            Add("BBM|BOLLINGERBANDSMIDDLE", "SNNm", a => a.Out(BandsOf.BollingerBands(Nav, a.F(0), a.I(1), a.D(2), a.M(3)), "BBMA"));
            Add("BBB|BOLLINGERBANDSBOTTOM", "SNNm", a => a.Out(BandsOf.BollingerBands(Nav, a.F(0), a.I(1), a.D(2), a.M(3)), "BBD2"));
            Add("KCT|KELTNERCHANNELTOP", "NNm", a => a.Out(BandsOf.Keltner(Nav, a.Bars(), a.I(0), a.D(1), a.M(2), Result), "upper"));
            Add("KCM|KELTNERCHANNELMEDIAN", "NNm", a => a.Out(BandsOf.Keltner(Nav, a.Bars(), a.I(0), a.D(1), a.M(2), Result), Result));
            Add("KCB|KELTNERCHANNELBOTTOM", "NNm", a => a.Out(BandsOf.Keltner(Nav, a.Bars(), a.I(0), a.D(1), a.M(2), Result), "lower"));
            Add("MAET|MOVINGAVERAGEENVELOPETOP|MOVINGAVERAGEENVELOPEUP", "SNMN", a => a.Out(BandsOf.MovingAverageEnvelope(Nav, a.F(0), a.I(1), a.M(2), a.D(3)), "Top"));
            Add("MAEB|MOVINGAVERAGEENVELOPEBOTTOM|MOVINGAVERAGEENVELOPEDOWN", "SNMN", a => a.Out(BandsOf.MovingAverageEnvelope(Nav, a.F(0), a.I(1), a.M(2), a.D(3)), "Bottom"));
            Add("PNBT", "", a => a.Out(BandsOf.PrimeNumberBands(Nav, a.Bar("High"), a.Bar("Low")), "OutReal"));
            Add("PNBB", "", a => a.Out(BandsOf.PrimeNumberBands(Nav, a.Bar("High"), a.Bar("Low")), "OutReal2"));
            Add("HIGHLOWBANDSTOP", "N", a => a.Out(BandsOf.HighLowBands(Nav, a.Bar("Low"), a.Bar("High"), a.Bar("Close"), a.I(0)), "Upper"));
            Add("HIGHLOWBANDSMEDIAN", "N", a => a.Out(BandsOf.HighLowBands(Nav, a.Bar("Low"), a.Bar("High"), a.Bar("Close"), a.I(0)), "Both"));
            Add("HIGHLOWBANDSBOTTOM", "N", a => a.Out(BandsOf.HighLowBands(Nav, a.Bar("Low"), a.Bar("High"), a.Bar("Close"), a.I(0)), "Lower"));
            Add("FRACTALCHAOSBANDSHIGH", "N", a => a.Out(BandsOf.FractalChaosBands(Nav, a.Bars(), a.I(0)), "FractalChaosUpperBand"));
            Add("FRACTALCHAOSBANDSLOW", "N", a => a.Out(BandsOf.FractalChaosBands(Nav, a.Bars(), a.I(0)), "FractalChaosLowerBand"));

            // Oscillators.
            Add("CMO|CHANDEMOMENTUMOSCILLATOR", "SN", a => a.Out(Oscillators.ChandeMomentumOscillator(Nav, a.F(0), a.I(1), Result), Result));
            Add("MO|MOMENTUMOSCILLATOR", "SN", a => a.Out(Oscillators.Momentum(Nav, a.F(0), a.I(1), Result), Result));
            Add("TRIX", "SN", a => a.Out(Oscillators.TRIX(Nav, a.F(0), a.I(1), Result), Result));
            Add("VHF|VERTICALHORIZONTALFILTER", "SN", a => a.Out(Oscillators.VerticalHorizontalFilter(Nav, a.F(0), a.I(1), Result), Result));
            Add("WPR|WILLIAMSPCTR", "N", a => a.Out(Oscillators.WilliamsPctR(Nav, a.Bars(), a.I(0), Result), Result));
            Add("WAD|WILLIAMSACCUMULATIONDISTRIBUTION", "", a => a.Out(Oscillators.WilliamsAccumulationDistribution(Nav, a.Bars(), Result), Result));
            // VO(volume, short, long, method): the method is the third or fourth argument after the volume (see VolumeMethod).
            Add("VO|VOLUMEOSCILLATOR", "vNNxx", a => a.Out(Oscillators.VolumeOscillator(Nav, a.Volume(0), a.I(1), a.I(2), VolumeMethod(a, a.Has(4) ? 4 : 3), Result), Result));
            Add("CV|CHAIKINVOLATILITY", "NNm", a => a.Out(Oscillators.ChaikinVolatility(Nav, a.Bars(), a.I(0), a.I(1), a.M(2), Result), Result));
            Add("PO|PRICEOSCILLATOR", "SNNm", a => a.Out(Oscillators.PriceOscillator(Nav, a.F(0), a.I(1), a.I(2), a.M(3), Result), Result));
            Add("EOM|EASEOFMOVEMENT", "vNm", a => a.Out(Oscillators.EaseOfMovement(Nav, a.BarsWithVolume(0), a.I(1), a.M(2), Result), Result));
            Add("DPO|DETRENDEDPRICEOSCILLATOR", "SNm", a => a.Out(Oscillators.DetrendedPriceOscillator(Nav, a.F(0), a.I(1), a.M(2), Result), Result));
            Add("PNO|PRIMENUMBEROSCILLATOR", "S", a => a.Out(Oscillators.PrimeNumberOscillator(Nav, a.F(0), Result), Result));
            Add("TR|TRUERANGE", "", a => a.Out(Oscillators.TrueRange(Nav, a.Bars(), Result), Result));
            Add("FCO|FRACTALCHAOSOSCILLATOR", "N", a => a.Out(Oscillators.FractalChaosOscillator(Nav, a.Bars(), a.I(0), Result), Result));
            Add("RBO|RAINBOWOSCILLATOR", "SNm", a => a.Out(Oscillators.RainbowOscillator(Nav, a.F(0), a.I(1), a.M(2), Result), Result));
            Add("PSAR|PARABOLICSAR", "NN", a => a.Out(Oscillators.ParabolicSAR(Nav, a.Bar("High"), a.Bar("Low"), a.D(0), a.D(1), Result), Result));
            // MACD(series, fast, slow, signal).
            Add("MACD", "SNNn", a => a.Out(Oscillators.MACD(Nav, a.Bars(a.S(0)), a.I(3, 9), a.I(2), a.I(1), Result), Result));
            Add("MACDSIGNAL|MACDS", "SNNn", a => a.Out(Oscillators.MACD(Nav, a.Bars(a.S(0)), a.I(3, 9), a.I(2), a.I(1), Result), "S"));
            Add("MACDHISTOGRAM", "SNNN", a => a.Out(Oscillators.MACDHistogram(Nav, a.Bars(a.S(0)), a.I(3), a.I(1), a.I(2), Result), Result));
            Add("ADX", "N", a => a.Out(Oscillators.DirectionalMovementSystem(Nav, a.Bars(), a.I(0)), "DirectionalMovementSystem"));
            Add("DIP", "N", a => a.Out(Oscillators.DirectionalMovementSystem(Nav, a.Bars(), a.I(0)), "plusDI"));
            Add("DIN", "N", a => a.Out(Oscillators.DirectionalMovementSystem(Nav, a.Bars(), a.I(0)), "minusDI"));
            // DX: 100 * |+DI - -DI| / (+DI + -DI); ADXR: the mean of ADX and ADX periods records before.
            Add("DX", "N", a =>
            {
                var r = Oscillators.DirectionalMovementSystem(Nav, a.Bars(), a.I(0));
                return Evaluator.Map(a.Out(r, "plusDI"), a.Out(r, "minusDI"), (p, m) => p + m == 0 ? null : 100 * Math.Abs((p - m).Value) / (p + m));
            });
            Add("ADXR", "N", a =>
            {
                var adx = a.Out(Oscillators.DirectionalMovementSystem(Nav, a.Bars(), a.I(0)), "DirectionalMovementSystem");
                return adx.Select((v, i) => i < a.I(0) ? null : (v + adx[i - a.I(0)]) / 2).ToArray();
            });
            Add("AROONUP", "N", a => a.Out(Oscillators.Aroon(Nav, a.Bars(), a.I(0)), "AroonUp"));
            Add("AROONDOWN", "N", a => a.Out(Oscillators.Aroon(Nav, a.Bars(), a.I(0)), "AroonDown"));
            Add("AROONOSCILLATOR", "N", a => a.Out(Oscillators.Aroon(Nav, a.Bars(), a.I(0)), "AroonUpDown"));
            Add("SOPK|STOCHASTICOSCILLATORPCTK", "NNNmn", a => Stochastic(a, "StochasticOscillator"));
            Add("SOPD|STOCHASTICOSCILLATORPCTD", "NNNmn", a => Stochastic(a, "Signal"));
            Add("VS|VOLATILITYSTOP", "SNN", a => a.Out(Oscillators.VolatilityStop(Nav, a.Bars(), a.F(0), a.I(1), a.D(2), Result), Result));
            // AO(series, fast, slow).
            Add("AO|AWESOMEOSCILLATOR", "SNN", a => a.Out(Oscillators.AwesomeOscillator(Nav, a.F(0), a.I(1), a.I(2), 5, 12, 26, Result), Result));
            Add("ECO|ERGODICCANDLESTICKOSCILLATOR", "NN", a => a.Out(Oscillators.ErgodicCandlestickOscillator(Nav, a.Bars(), CustomPriceType.Open, CustomPriceType.Close, a.I(0), a.I(1), 26, 12, 9), "ECO"));
            Add("ECOS|ERGODICCANDLESTICKOSCILLATORSIGNAL", "NN", a => a.Out(Oscillators.ErgodicCandlestickOscillator(Nav, a.Bars(), CustomPriceType.Open, CustomPriceType.Close, a.I(0), a.I(1), 26, 12, 9), "ECOSignal"));
            Add("CHANDEFORECASTOSCILLATOR|CFO", "SN", a => a.Out(Oscillators.ChandeForecastOscillator(Nav, a.F(0), a.I(1), Result), Result));
            Add("COPPOCKCURVE", "S", a => a.Out(Oscillators.CoppockCurve(Nav, a.F(0), Result), Result));
            Add("EHLERSFISHERTRANSFORM", "N", a => a.Out(Oscillators.EhlerFisherTransform(Nav, a.Bars(), a.I(0), Result), Result));
            Add("ELDERRAYBEARPOWER", "Nm", a => a.Out(Oscillators.ElderRay(Nav, a.Bars(), a.I(0), a.M(1), "Close"), "EBR"));
            Add("ELDERRAYBULLPOWER", "Nm", a => a.Out(Oscillators.ElderRay(Nav, a.Bars(), a.I(0), a.M(1), "Close"), "EBUL"));
            Add("SCHAFFTRENDCYCLE", "SNNN", a => a.Out(Oscillators.SchaffTrendCycle(Nav, a.F(0), a.I(1), a.I(2), a.I(3), Result), Result));
            // KLINGERVOLUMEOSCILLATOR(slow, fast).
            Add("KLINGERVOLUMEOSCILLATOR", "NN", a => a.Out(Oscillators.KlingerVolumeOscillator(Nav, a.Bars(), 13, a.I(0), a.I(1), Result), Result));
            Add("PRETTYGOODOSCILLATOR", "N", a => a.Out(Oscillators.PrettyGoodOscillator(Nav, a.Bars(), a.I(0), Result), Result).Select(v => v - 1).ToArray());
            Add("ULTIMATEOSCILLATOR", "NNN", a => a.Out(Oscillators.UltimateOscillator(Nav, a.Bars(), a.I(0), a.I(1), a.I(2), Result), Result));
            Add("CENTEROFGRAVITY|COG", "Nn", a => a.Out(Oscillators.CenterOfGravity(Nav, a.Bars(), CustomPriceType.Close, a.I(0), IndicatorType.Simple, a.I(1, 1), Result), Result + "Fast"));
            Add("CENTEROFGRAVITYTRIGGER|COGTRIGGER", "Nn", a => a.Out(Oscillators.CenterOfGravity(Nav, a.Bars(), CustomPriceType.Close, a.I(0), IndicatorType.Simple, a.I(1, 1), Result), Result));
            // ATR(periods): Wilder's smoothing of the true range.
            Add("ATR|AVERAGETRUERANGE", "N", a => a.Out(Averages.WellesWilderSmoothing(Evaluator.ToField("TR", a.Out(Oscillators.TrueRange(Nav, a.Bars(), Result), Result)), a.I(0), Result), Result));

            // Indices.
            // A volume series before the periods, as the chart indicators take one, may be left out.
            Add("CMF|CHAIKINMONEYFLOW", "vN", a => a.Out(Indices.ChaikinMoneyFlow(Nav, a.BarsWithVolume(0), a.I(1), Result), Result));
            Add("MFI|MONEYFLOWINDEX", "vN", a => a.Out(Indices.MoneyFlowIndex(Nav, a.BarsWithVolume(0), a.I(1), Result), Result));
            Add("MI|MASSINDEX", "N", a => a.Out(Indices.MassIndex(Nav, a.Bars(), a.I(0), Result), Result));
            // HVI(series, periods, unit, separate with null): 0 gives 0 rather than null where there is no value yet.
            Add("HVI|HISTORICALVOLATILITYINDEX|HISTORICALVOLATILITY|HISTORICVOLATILITY|HISTORICVOLATILITYINDEX", "SNNn",
                a => a.Out(Indices.HistoricalVolatility(Nav, a.F(0), a.I(1), a.I(2), a.I(3, 1), Result), Result));
            Add("RSI|RELATIVESTRENGTHINDEX", "SN", a => a.Out(Indices.RelativeStrengthIndex(Nav, a.F(0), a.I(1), Result), Result));
            Add("CRSI|COMPARATIVERELATIVESTRENGTHINDEX|COMPARATIVERELATIVESTRENGTH", "SS", a => a.Out(Indices.ComparativeRelativeStrength(Nav, a.F(0), a.F(1), Result), Result));
            // The price series and, as the chart indicators take it, the volume series (the records' own when left out).
            Add("PVT|PRICEVOLUMETREND", "Ss", a => a.Out(Indices.PriceVolumeTrend(Nav, a.F(0), a.Volume(1), Result), Result));
            Add("PVI|POSITIVEVOLUMEINDEX", "Ss", a => a.Out(Indices.PositiveVolumeIndex(Nav, a.F(0), a.Volume(1), Result), Result));
            Add("NVI|NEGATIVEVOLUMEINDEX", "Ss", a => a.Out(Indices.NegativeVolumeIndex(Nav, a.F(0), a.Volume(1), Result), Result));
            Add("PFI|PERFORMANCEINDEX", "S", a => a.Out(Indices.Performance(Nav, a.F(0), Result), Result));
            Add("OBV|ONBALANCEVOLUME", "Ss", a => a.Out(Indices.OnBalanceVolume(Nav, a.F(0), a.Volume(1), Result), Result));
            Add("TVI|TRADEVOLUMEINDEX", "SvN", a => a.Out(Indices.TradeVolumeIndex(Nav, a.F(0), a.Volume(1), a.D(2), Result), Result));
            Add("CCI|COMMODITYCHANNELINDEX", "SNn", a => a.Out(Indices.CommodityChannelIndex(Nav, a.F(0), a.I(1), a.D(2, 0.015), Result), Result));
            // The swing index has one line (LORRIRIA.Indicators), which the wizard's long and short lines both name.
            Add("SI|SWINGINDEX|SWINGINDEXLONG|SWINGINDEXSHORT", "N", a => a.Out(Indices.SwingIndex(Nav, a.Bars(), a.D(0), Result), Result));
            // ASI(limit move): the running total of the swing index.
            Add("ASI|ACCUMULATIVESWINGINDEX", "N", a =>
            {
                double? total = 0;
                return a.Out(Indices.SwingIndex(Nav, a.Bars(), a.D(0), Result), Result).Select((v, i) => i == 0 ? 0 : total += v ?? 0).ToArray();
            });
            // Stochastic momentum index (%K periods, %K smoothing, %K double smoothing, %D periods, %K and %D average types).
            Add("SMIK", "NNNNmm", a => a.Out(Indices.StochasticMomentumIndex(Nav, a.Bars(), a.I(0), a.I(3), a.I(1), a.I(2), a.M(4), a.M(5)), "StochasticMomentumIndex"));
            Add("SMID", "NNNNmm", a => a.Out(Indices.StochasticMomentumIndex(Nav, a.Bars(), a.I(0), a.I(3), a.I(1), a.I(2), a.M(4), a.M(5)), "Signal"));
            Add("ELDERTHERMOMETER", "", a => a.Out(Indices.ElderThermometer(a.Bars(), Result), Result));
            Add("ELDERFORCEINDEX", "", a => a.Out(Indices.ElderForceIndex(a.Bars(), Result), Result));
            Add("MARKETFACILITATIONINDEX", "", a => a.Out(Indices.MarketFacilitationIndex(a.Bars(), Result), Result));
            Add("INTRADAYMOMENTUMINDEX", "", a => a.Out(Indices.IntradayMomentumIndex(a.Bars(), Result), Result));
            Add("QSTICK", "Nm", a => a.Out(Indices.QStick(Nav, a.Bars(), a.I(0), a.M(1), Result), Result));
            Add("GOPALAKRISHNANRANGEINDEX", "N", a => a.Out(Indices.GopalakrishnanRangeIndex(Nav, a.Bars(), a.I(0), Result), Result));
            Add("RAVI", "SNN", a => a.Out(Indices.RAVI(Nav, a.F(0), a.I(1), a.I(2), Result), Result));
            Add("RANDOMWALKINDEXHIGH", "N", a => a.Out(Indices.RandomWalkIndex(Nav, a.Bars(), a.I(0), Result), Result + "A"));
            Add("RANDOMWALKINDEXLOW", "N", a => a.Out(Indices.RandomWalkIndex(Nav, a.Bars(), a.I(0), Result), Result + "B"));
            Add("TWIGGSMONEYFLOW", "N", a => a.Out(Indices.TwiggsMoneyFlow(Nav, a.Bars(), a.I(0), Result), Result));
            Add("SSL", "NNN", a => a.Out(Indices.SentimentStrengthLine(Nav, a.Bars(), a.I(0), a.I(1), a.I(2), Result), Result));
            Add("MPD", "NNN", a => a.Out(Indices.MicroPriceDetector(Nav, a.Bars(), a.D(0), a.I(1), a.I(2), Result), Result));

            // The program's own indicators (LORRIRIA.Indicators), see Indicators. A yes/no argument is TRUE or FALSE.
            // TRSUM(periods): Wilder's sum of the true range of the directional movement system.
            Add("TRSUM", "N", a => Indicators.TrueRangeSum(a.Records, a.I(0)));
            // Volatility stop (series, periods, multiplier): the stop while the direction is up or down.
            Add("VSU|VOLATILITYSTOPUP", "SNN", a => VolatilityStop(a, 1));
            Add("VSD|VOLATILITYSTOPDOWN", "SNN", a => VolatilityStop(a, -1));
            // Awesome oscillator lines (fast, slow, signal, MACD fast) of (high + low) / 2: AO - SMA(AO, signal), the MACD (MACD fast, slow) and its EMA over signal.
            Add("AOMA|AWESOMEOSCILLATORMA", "NNNN", a => AwesomeOscillator(a, "AC"));
            Add("AOWMA|AWESOMEOSCILLATORWMA", "NNNN", a => AwesomeOscillator(a, "F1"));
            Add("AOEMA|AWESOMEOSCILLATOREMA", "NNNN", a => AwesomeOscillator(a, "F2"));
            // Flipit (periods, pip distance, group interval): the SMA of highs (short) or of lows (long) while it is the stop.
            Add("FLIPIT|FLIPITSHORT", "NNn", a => Indicators.Grouped(a.Records, a.I(2), r => Indicators.Flipit(r, a.I(0), a.D(1), false)));
            Add("FLIPITLONG", "NNn", a => Indicators.Grouped(a.Records, a.I(2), r => Indicators.Flipit(r, a.I(0), a.D(1), true)));
            // Stochastic RSI (series, RSI periods, stochastic periods, %K periods, %D periods, group interval).
            Add("STOCHRSI", "SNNNNn", a => StochRsi(a, 0));
            Add("STOCHRSID", "SNNNNn", a => StochRsi(a, 1));
            Add("STOCHRSIDSLOW", "SNNNNn", a => StochRsi(a, 2));
            // Chandelier stops (ATR periods, ATR multiplier, use close, group interval).
            Add("CHANDELIERSTOPUP", "NNSn", a => Indicators.Grouped(a.Records, a.I(3), r => Indicators.ChandelierStops(Indicators.Bars(r), a.I(0), a.D(1), a.B(2), true)));
            Add("CHANDELIERSTOPDOWN", "NNSn", a => Indicators.Grouped(a.Records, a.I(3), r => Indicators.ChandelierStops(Indicators.Bars(r), a.I(0), a.D(1), a.B(2), false)));
            // T3TILSON(series, periods, volume factor).
            Add("T3TILSON", "SNN", a => Indicators.T3Tilson(a.S(0), a.I(1), a.D(2)));
            // Alligator (jaw periods, jaw shift, teeth periods, teeth shift, lips periods, lips shift).
            Add("ALLIGATORJAWS|AJAWS", "NNNNNN", a => Indicators.Alligator(a.Records, a.I(0), a.I(1)));
            Add("ALLIGATORTEETH|ATEETH", "NNNNNN", a => Indicators.Alligator(a.Records, a.I(2), a.I(3)));
            Add("ALLIGATORLIPS|ALIPS", "NNNNNN", a => Indicators.Alligator(a.Records, a.I(4), a.I(5)));
            // Stoller average range channels (periods, multiplier, average type): Keltner bands, null before record periods.
            Add("SARC|STOLLERAVERAGERANGECHANNELSTOP", "NNm", a => Stoller(a, "upper"));
            Add("STOLLERAVERAGERANGECHANNELSMEDIAN", "NNm", a => Stoller(a, Result));
            Add("SARCB|STOLLERAVERAGERANGECHANNELSBOTTOM", "NNm", a => Stoller(a, "lower"));
            // Fractals and Heikin-Ashi bars.
            Add("FRACTALSUP", "", a => Indicators.Fractals(Indicators.Bars(a.Records), true));
            Add("FRACTALSDOWN", "", a => Indicators.Fractals(Indicators.Bars(a.Records), false));
            Add("HEIKENASHIOPEN", "", a => Indicators.HeikinAshi(a.Records, 0));
            Add("HEIKENASHIHIGH", "", a => Indicators.HeikinAshi(a.Records, 1));
            Add("HEIKENASHILOW", "", a => Indicators.HeikinAshi(a.Records, 2));
            Add("HEIKENASHICLOSE", "", a => Indicators.HeikinAshi(a.Records, 3));
            // Pivots (time frame: 0 daily, the default, 1 weekly, 2 monthly, 3 yearly).
            Add("PIVOT|PIVOTP", "n", a => Indicators.Pivot(a.Records, a.I(0), 0));
            Add("PIVOTR1", "n", a => Indicators.Pivot(a.Records, a.I(0), 1));
            Add("PIVOTR2", "n", a => Indicators.Pivot(a.Records, a.I(0), 2));
            Add("PIVOTR3", "n", a => Indicators.Pivot(a.Records, a.I(0), 3));
            Add("PIVOTS1", "n", a => Indicators.Pivot(a.Records, a.I(0), 4));
            Add("PIVOTS2", "n", a => Indicators.Pivot(a.Records, a.I(0), 5));
            Add("PIVOTS3", "n", a => Indicators.Pivot(a.Records, a.I(0), 6));
            // Classic targets of the day, week and month.
            Add("CLASSICTARGETSDAY|CLASSICTARGETS", "", a => Indicators.ClassicTargets(a.Records, (p, t) => t.Day != p.Day));
            Add("CLASSICTARGETSWEEK", "", a => Indicators.ClassicTargets(a.Records, (p, t) => t.DayOfWeek < p.DayOfWeek));
            Add("CLASSICTARGETSMONTH", "", a => Indicators.ClassicTargets(a.Records, (p, t) => t.Month != p.Month));
            // DYNAMICTRIO(EMA periods, use current bar, fill %): the top channel line, with no tick rounding.
            Add("DYNAMICTRIO", "NSN", a => a.Out(new CustomIndicators().DynamicTrio(Nav, a.Bars(), a.I(0), a.B(1), a.D(2), 0), "TopChannel"));
        }
    }
}
