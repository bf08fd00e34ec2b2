// Stand-in for the indicator metadata of the ModulusFE StockChartX charting library (ModulusFE.StockChartX_IndicatorsParameters):
// for each indicator the program can add, its display name and its parameter definitions (name, kind, default value, value type)
// in the order the indicator classes read them by index. An indicator whose class passes another IndicatorType to its base
// (for example Mom for MomentumOscillator) finds the same definitions under either type. A source or volume parameter names
// a series as the program's parameter editor lists them (CLOSE, VOLUME).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModulusFE
{
	public static class StockChartX_IndicatorsParameters
	{
		public class IndicatorParameter
		{
			public string Name { get; set; }
			public ParameterType ParameterType { get; set; }
			public object DefaultValue { get; set; }
			public Type ValueType { get; set; }
			public override string ToString() => Name + "=" + DefaultValue;
		}

		public class IndicatorParameters
		{
			public IndicatorType IndicatorType { get; set; }
			public IndicatorType BaseType { get; set; }
			public string IndicatorRealName { get; set; }
			public List<IndicatorParameter> Parameters { get; set; }
			public override string ToString() => IndicatorRealName;
		}

		static IndicatorParameter P(string name, ParameterType type, object value) => new IndicatorParameter { Name = name, ParameterType = type, DefaultValue = value, ValueType = value.GetType() };
		static IndicatorParameter Sym() => P("Symbol", ParameterType.SymbolSelectionBox, string.Empty);
		static IndicatorParameter Src(string name = "Source", string value = "CLOSE") => P(name, ParameterType.BaseSeries, value);
		static IndicatorParameter Vol() => P("Volume", ParameterType.VolumeSeries, "VOLUME");
		static IndicatorParameter Int(string name, int value) => P(name, ParameterType.Numeric, value);
		static IndicatorParameter Dbl(string name, double value) => P(name, ParameterType.Numeric, value);
		static IndicatorParameter MA(string name = "MA Type") => P(name, ParameterType.MovingAverageType, IndicatorType.Simple);
		static IndicatorParameter Price(string name, CustomPriceType value) => P(name, ParameterType.CustomPrice, value);
		static IndicatorParameter Opt(string name, object value) => P(name, ParameterType.OTHERS, value);
		static IndicatorParameter Periods(int value = 14) => Int("Periods", value);
		static IndicatorParameter Group() => Int("Group Interval", 1);

		static IndicatorParameters D(IndicatorType type, string name, params IndicatorParameter[] parameters) => D(type, type, name, parameters);
		static IndicatorParameters D(IndicatorType type, IndicatorType baseType, string name, params IndicatorParameter[] parameters) =>
			new IndicatorParameters { IndicatorType = type, BaseType = baseType, IndicatorRealName = name, Parameters = parameters.ToList() };

		public static readonly List<IndicatorParameters> Indicators = new List<IndicatorParameters>
		{
			D(IndicatorType.ParabolicSAR, "Parabolic SAR", Sym(), Dbl("Min AF", 0.02), Dbl("Max AF", 0.2)),
			D(IndicatorType.WellesWilderSmoothing, "Wells Wilder Smoothing", Src(), Periods()),
			D(IndicatorType.ExponentialMovingAverage, IndicatorType.LORRIRIA_Exponential_Moving_Average, "Exponential Moving Average", Src(), Periods()),
			D(IndicatorType.HighLowBands, "High Low Bands", Sym(), Periods()),
			D(IndicatorType.MovingAverageEnvelope, "Envelope", Src(), Periods(20), MA(), Dbl("Shift (%)", 5)),
			D(IndicatorType.SimpleMovingAverage, "Simple Moving Average", Src(), Periods(), Group()),
			D(IndicatorType.TimeSeriesMovingAverage, IndicatorType.TASDKTimeSeriesMovingAverage, "Time Series Moving Average", Src(), Periods()),
			D(IndicatorType.TriangularMovingAverage, "Triangular Moving Average", Src(), Periods()),
			D(IndicatorType.VariableMovingAverage, "Variable Moving Average", Src(), Periods()),
			D(IndicatorType.VIDYA, "VIDYA", Src(), Periods(), Dbl("R2 Scale", 0.65)),
			D(IndicatorType.WeightedMovingAverage, "Weighted Moving Average", Src(), Periods()),
			D(IndicatorType.AccumulativeSwingIndex, "Accumulative Swing Index", Sym(), Int("Limit Move Value", 1)),
			D(IndicatorType.CommodityChannelIndex, "Commodity Channel Index", Src(), Periods(20), Dbl("Constant", 0.015)),
			D(IndicatorType.ElderForceIndex, "Elder Force Index", Sym()),
			D(IndicatorType.GopalakrishnanRangeIndex, "Gopalakrishnan Range Index", Sym(), Periods()),
			D(IndicatorType.IntradayMomentumIndex, "Intraday Momentum Index", Sym()),
			D(IndicatorType.MarketFacilitationIndex, "Market Facilitation Index", Sym()),
			D(IndicatorType.MassIndex, "Mass Index", Sym(), Periods(25)),
			D(IndicatorType.MoneyFlowIndex, IndicatorType.MFI, "Money Flow Index", Sym(), Vol(), Periods()),
			D(IndicatorType.NegativeVolumeIndex, "Negative Volume Index", Src(), Vol()),
			D(IndicatorType.OnBalanceVolume, "On Balance Volume", Src(), Vol()),
			D(IndicatorType.PerformanceIndex, "Performance Index", Src()),
			D(IndicatorType.PositiveVolumeIndex, "Positive Volume Index", Src(), Vol()),
			D(IndicatorType.RandomWalkIndex, "Random Walk Index", Sym(), Periods()),
			D(IndicatorType.RelativeStrengthIndex, "Relative Strength Index", Src(), Periods()),
			D(IndicatorType.StochasticMomentumIndex, IndicatorType.SMI, "Stochastic Momentum Index", Sym(), Int("%K Periods", 13), Int("%K Smoothing", 25),
				Int("%K Double Smoothing", 2), Int("%D Periods", 9), MA("%K MA Type"), MA("%D MA Type"), Group()),
			D(IndicatorType.SwingIndex, IndicatorType.TASDKSwingIndex, "Swing Index", Sym(), Int("Limit Move Value", 1)),
			D(IndicatorType.TradeVolumeIndex, IndicatorType.TASDKTradeVolumeIndex, "Trade Volume Index", Src(), Vol(), Dbl("Minimum Tick Value", 0.25)),
			D(IndicatorType.StochRSI, IndicatorType.StochasticRSI, "Stochastic RSI", Src(), Int("RSI Periods", 14), Int("Stochastic Periods", 14), Int("%K Periods", 3), Int("%D Periods", 3), Group()),
			D(IndicatorType.Aroon, "Aroon", Sym(), Periods()),
			D(IndicatorType.ChandelierStops, "Chandelier Stops", Sym(), Int("ATR Periods", 22), Dbl("ATR Multiplier", 3), Opt("Use Close", false), Group()),
			D(IndicatorType.ChandeForecastOscillator, "Chande Forecast Oscillator", Src(), Periods()),
			D(IndicatorType.ChandeMomentumOscillator, "Chande Momentum Oscillator", Src(), Periods()),
			D(IndicatorType.DetrendedPriceOscillator, "Detrended Price Oscillator", Src(), Periods(20), MA()),
			D(IndicatorType.FractalChaosOscillator, "Fractal Chaos Oscillator", Sym(), Periods()),
			D(IndicatorType.KlingerVolumeOscillator, "Klinger Volume Oscillator", Sym(), Int("Slow Periods", 55), Int("Fast Periods", 34), Int("Signal Periods", 13)),
			D(IndicatorType.MACD, "MACD", Sym(), Int("Slow Periods", 26), Int("Fast Periods", 12), Int("Signal Periods", 9)),
			D(IndicatorType.MomentumOscillator, IndicatorType.Mom, "Momentum Oscillator", Src(), Periods()),
			D(IndicatorType.PrettyGoodOscillator, "Pretty Good Oscillator", Sym(), Periods()),
			D(IndicatorType.PriceOscillator, "Price Oscillator", Src(), Int("Fast Periods", 12), Int("Slow Periods", 26), MA()),
			D(IndicatorType.PrimeNumberOscillator, "Prime Number Oscillator", Src()),
			D(IndicatorType.RainbowOscillator, "Rainbow Oscillator", Src(), Int("Levels", 9), MA()),
			D(IndicatorType.StandardDeviation, "Standard Deviation", Src(), Periods(20), Dbl("Standard Deviations", 2), MA()),
			D(IndicatorType.StochasticOscillator, IndicatorType.FastStochastic, "Stochastic Oscillator", Sym(), Int("%K Periods", 14), Int("%D Periods", 3),
				Int("%K Slowing Periods", 3), MA("%D MA Type"), Group()),
			D(IndicatorType.UltimateOscillator, "Ultimate Oscillator", Sym(), Int("Cycle 1", 7), Int("Cycle 2", 14), Int("Cycle 3", 28)),
			D(IndicatorType.VolumeOscillator, "Volume Oscillator", Vol(), Int("Short Periods", 9), Int("Long Periods", 21), Opt("Method", "Exponential")),
			D(IndicatorType.WilliamsPctR, "Williams %R", Sym(), Periods()),
			D(IndicatorType.ErgodicCandlestickOscillator, IndicatorType.LORRIRIA_Ergodic_Candlestick_Oscillator, "Ergodic Candlestick Oscillator", Sym(),
				Price("Signal Price", CustomPriceType.Open), Price("Line Price", CustomPriceType.Close), Int("Fast EMA Periods", 5), Int("Slow EMA Periods", 32),
				Int("MACD Slow Periods", 26), Int("MACD Fast Periods", 12), Int("MACD Signal Periods", 9)),
			D(IndicatorType.BollingerBands, "Bollinger Bands", Src(), Periods(20), Int("Standard Deviations", 2), MA()),
			D(IndicatorType.LinearRegressionForecast, "Linear Regression Forecast", Src(), Periods()),
			D(IndicatorType.LinearRegressionIntercept, "Linear Regression Intercept", Src(), Periods()),
			D(IndicatorType.LinearRegressionRSquared, "Linear Regression R-Squared", Src(), Periods()),
			D(IndicatorType.LinearRegressionSlope, "Linear Regression Slope", Src(), Periods()),
			D(IndicatorType.PriceVolumeTrend, "Price Volume Trend", Src(), Vol()),
			D(IndicatorType.WeightedClose, "Weighted Close", Sym()),
			D(IndicatorType.Flipit, IndicatorType.LORRIRIA_FLIPIT, "Flipit", Sym(), Periods(), Dbl("Pips", 10), Group()),
			D(IndicatorType.AroonOscillator, "Aroon Oscillator", Sym(), Periods()),
			D(IndicatorType.CenterOfGravity, "Center Of Gravity", Sym(), Price("Price", CustomPriceType.Close), Periods(10), MA(), Int("Offset", 0)),
			D(IndicatorType.ChaikinMoneyFlow, "Chaikin Money Flow", Sym(), Vol(), Periods(20)),
			D(IndicatorType.ChaikinVolatility, "Chaikin Volatility", Sym(), Int("Rate Of Change Periods", 10), Int("MA Periods", 10), MA()),
			D(IndicatorType.ComparativeRelativeStrength, "Comparative Relative Strength", Src("Source 1"), Src("Source 2", "OPEN")),
			D(IndicatorType.CoppockCurve, "Coppock Curve", Src()),
			D(IndicatorType.DirectionalMovementSystem, "Directional Movement System", Sym(), Periods()),
			D(IndicatorType.EaseOfMovement, "Ease Of Movement", Sym(), Vol(), Periods(), MA()),
			D(IndicatorType.EhlerFisherTransform, "Ehler Fisher Transform", Sym(), Periods(10), Group()),
			D(IndicatorType.ElderRayBearPower, "Elder Ray Bear Power", Sym(), Periods(13), MA(), Group()),
			D(IndicatorType.ElderRayBullPower, "Elder Ray Bull Power", Sym(), Periods(13), MA(), Group()),
			D(IndicatorType.ElderThermometer, "Elder Thermometer", Sym()),
			D(IndicatorType.FractalChaosBands, "Fractal Chaos Bands", Sym(), Periods()),
			D(IndicatorType.HighMinusLow, "High-Minus-Low", Sym()),
			D(IndicatorType.HistoricalVolatility, "Historical Volatility", Src(), Int("Solution", 20), Int("Unit", 365), Int("Separate With Null", 0)),
			D(IndicatorType.KeltnerChannel, "Keltner Channel", Sym(), Periods(20), Dbl("Multiplier", 2), MA()),
			D(IndicatorType.MACDHistogram, "MACD Histogram", Sym(), Int("Short Periods", 12), Int("Long Periods", 26), Int("Signal Periods", 9)),
			D(IndicatorType.Median, "Median", Sym()),
			D(IndicatorType.CIAverage, "CI Average", Sym(), Int("Filter Type", 0), Periods(), Int("Offset", 1), Int("Average Method", 0), Int("Color Mode", 0)),
			D(IndicatorType.PriceROC, "Price ROC", Src(), Periods(12)),
			D(IndicatorType.PrimeNumberBands, "Prime Number Bands", Sym()),
			D(IndicatorType.QStick, "QStick", Sym(), Periods(), MA()),
			D(IndicatorType.RAVI, "RAVI", Src(), Int("Short Periods", 7), Int("Long Periods", 65)),
			D(IndicatorType.SchaffTrendCycle, "Schaff Trend Cycle", Sym(), Int("Cycle", 10), Int("Fast Periods", 23), Int("Slow Periods", 50)),
			D(IndicatorType.StollerAverageRangeChannels, IndicatorType.TASDKStollerAverageRangeChannels, "Stoller Average Range Channels", Sym(), Periods(), Dbl("Multiplier", 2), MA()),
			D(IndicatorType.TRIX, IndicatorType.TASDKTRIX, "TRIX", Src(), Periods(9)),
			D(IndicatorType.TrueRange, "True Range", Sym()),
			D(IndicatorType.TwiggsMoneyFlow, "Twiggs Money Flow", Sym(), Periods(21)),
			D(IndicatorType.TypicalPrice, "Typical Price", Sym()),
			D(IndicatorType.VerticalHorizontalFilter, "Vertical Horizontal Filter", Src(), Periods(28)),
			D(IndicatorType.VolumeROC, "Volume ROC", Vol(), Periods(12)),
			D(IndicatorType.WilliamsAccumulationDistribution, "Williams Accumulation Distribution", Sym()),
			D(IndicatorType.Pivot, "Pivot", Sym(), Opt("Time Frame", PivotsTimeFrame.DailyPivots), Int("Font Size", 10), Opt("Show Current Pivots", true)),
			D(IndicatorType.Alligator, "Alligator", Sym(), Int("Jaw Periods", 13), Int("Jaw Shift", 8), Int("Teeth Periods", 8), Int("Teeth Shift", 5), Int("Lips Periods", 5), Int("Lips Shift", 3)),
			D(IndicatorType.ATR, "ATR", Sym(), Periods()),
			D(IndicatorType.ClassicTargets, "Classic Targets", Sym()),
			D(IndicatorType.Encapsulation, IndicatorType.SessionHighLow, "Encapsulation", Opt("Start Time", new TimeSpan(9, 30, 0)), Opt("Start Day", DayOfWeek.Monday),
				Opt("End Time", new TimeSpan(16, 0, 0)), Opt("End Day", DayOfWeek.Friday), Opt("Repeat", EncapsulationRepeatType.Daily)),
			D(IndicatorType.Fractals, "Fractals", Sym(), P("Display Type", ParameterType.CustomIndicatorDisplayType, CustomIndicatorDisplayType.Block)),
			D(IndicatorType.HeikinAshi, "Heikin Ashi", Sym()),
			D(IndicatorType.T3Tilson, IndicatorType.T3TilsonIndicator, "T3 Tilson", Src(), Periods(5), Dbl("Volume Factor", 0.7)),
			D(IndicatorType.PaintAtTime, "Paint At Time", Sym(), Opt("Time", new TimeSpan(9, 30, 0))),
			D(IndicatorType.CDSTKEngulfing, "Engulfing", Sym(), Opt("Use Bodies", true)),
			D(IndicatorType.TrendFinder, "Trend Finder", Sym(), Int("Fast Periods", 5), Int("Slow Periods", 20)),
			D(IndicatorType.VolatilityStop, "Volatility Stop", Src(), Periods(7), Dbl("Multiplier", 3)),
			D(IndicatorType.AwesomeOscillator, "Awesome Oscillator", Sym(), Int("Fast Periods", 5), Int("Slow Periods", 34), Int("Signal Periods", 5), Int("MACD Fast Periods", 5)),
			D(IndicatorType.DynamicTrio, "Dynamic Trio", Sym(), Int("EMA Periods", 20), Opt("Use Current Bar", false), Dbl("Fill Threshold (%)", 50)),
			D(IndicatorType.SentimentStrengthLine, "Sentiment Strength Line", Int("EMA Periods", 14), Int("Short Periods", 5), Int("Length", 20)),
			D(IndicatorType.MicroPriceDetector, "Micro Price Detector", Int("Pip Multiplier", 1), Int("Signal Line", 3), Int("Minimum Segments", 2)),
			D(IndicatorType.SkyTrader, IndicatorType.WodkaKlosoff, "Sky Trader", Int("FATL Length", 10), Int("JFATL Length", 5), Int("RMA Length", 20), Int("Trend Shift", 5)),
			D(IndicatorType.SupplyAndDemand, IndicatorType.TASDKSupplyAndDemand, "Supply And Demand", Sym(), Opt("Show Continuation", true), Opt("Show Reversal", true),
				Opt("Show Switch", true), Opt("Show Based Continuation", true), Opt("Show Gamble", true)),
		};

		static IndicatorParameters Find(IndicatorType type) => Indicators.FirstOrDefault(i => i.IndicatorType == type || i.BaseType == type);

		public static List<IndicatorParameter> GetIndicatorParameters(IndicatorType type) => Find(type)?.Parameters.ToList() ?? new List<IndicatorParameter>();

		public static string GetIndicatorName(IndicatorType type) => Find(type)?.IndicatorRealName ?? type.ToString();
	}
}
