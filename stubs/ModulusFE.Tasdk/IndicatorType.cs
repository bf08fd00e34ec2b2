// Stands in for ModulusFE's IndicatorType enum (ModulusFE StockChartX/Tasdk): every value the tree names.
// It lives in the Tasdk assembly because Tasdk functions take it as the moving-average type and stubs/ModulusFE references Tasdk.
namespace ModulusFE
{
	/// <summary>Indicator kinds; Simple..Volume are the moving-average types, CenterOfGravity = 74, CIAverage = 84 and Custom = 94 as callers cast them.</summary>
	public enum IndicatorType
	{
		None, Error, Simple, Exponential, TimeSeries, Triangluar, Variable, VIDYA,
		Weighted, Wilder, Volatility, Volume, ATR, AccDistOscillator, AccOsc, AccumDistribution,
		AccumOscillator, AccumulationDistribution, AccumulativeSwingIndex, Alligator, Aroon, AroonOsc, AroonOscillator,
		AwesomeOscillator, BalanceOfPower,
		BandPass, BarMomentum, Bollinger, BollingerBands, CDSTKEngulfing, ChaikinMoneyFlow,
		ChaikinOscillator, ChaikinVolatility, ChandeForecastOscillator, ChandeMomentum, ChandeMomentumOscillator, ChandelierStops, ClassicTargets,
		CommodityChannelIndex, ComparativeRelativeStrength, CoppockCurve, CycleOscillator, DetrendedOsc, DetrendedOscillator, DetrendedPriceOscillator,
		Directional, DirectionalMovementSystem, DirectionalSys, DivergentZoneSystem, DoubleExponentialMA, DynamicTrio, EaseOfMovement, EhlerFisherTransform,
		ElderForceIndex, ElderRayBearPower, ElderRayBullPower, ElderThermometer, Encapsulation, Envelope, ErgodicCandlestickOscillator,
		ExponentialMA, ExponentialMovingAverage, CenterOfGravity = 74, FastStochastic, FibRetracements, FinalBar, Flipit,
		ForCaster, Forecast, FourPrice, CIAverage = 84, Fractal, FractalChaosBands, FractalChaosOscillator,
		Fractals, GannHiLow, GopalakrishnanRangeIndex, HeikinAshi, Custom = 94, HighLowBands,
		HighLowOfCandle, HighMinusLow, Highest, HighestValue, HilliganPattern, HistoricalVolatility, Ichimoku,
		IchimokuIndicator, IndexChart, Inertia, Intercept, IntradayMomentumIndex, JapaneseLineBreak, KDJ,
		KagiStyle, Keltner, KeltnerChannel, KeyReversal, KlingerVolumeOscillator, LORRIRIA_Ergodic_Candlestick_Oscillator, LORRIRIA_Exponential_Moving_Average, LORRIRIA_FLIPIT,
		LRS, Linear, LinearReg, LinearRegIntercept, LinearRegRSquared, LinearRegSlope, LinearRegressionForecast, LinearRegressionIntercept,
		LinearRegressionRSquared, LinearRegressionSlope, LowestValue, MACD, MACDHistogram, MFI, MarketFacilitationIndex,
		Mass, MassIndex, Median, MedianPrice, MicroPriceDetector, ModFastStochasticsPDS, Mom, Momentum,
		MomentumOscillator, MoneyFlowIndex, MovingAverageADDS, MovingAverageConvergenceDivergence, MovingAverageEnvelope, MovingLinesGapOscillator, NVI,
		NegativeVolumeIndex, NonTimeLine, OPENINGRANGE, OnBalanceVolume, PAINTBAR_H2, PPOBands, PVI, PaintAtTime,
		ParabolicSAR, Performance, PerformanceIndex, Pivot, PivotsAutomatic, PositiveVolumeIndex, Potential1,
		PrettyGoodOscillator, Price, PriceChannel, PriceOscillator, PriceROC, PriceRateOfChange, PriceVolumeTrend, PrimeNumberBands,
		PrimeNumberOscillator, QStick, RAVI, ROCBands, RSquared,
		RVIBands, RainbowOscillator, RandomWalkIndex, RateOfChange, RegBand, RelativeStrengthIndex, RelativeVigorIndex, SMI,
		SchaffTrendCycle, Seasonal, Seasonality, SentimentStrengthLine, SessionHighLow, SimilarityIndex,
		SimpleMovingAverage, SineWave, SineWaveWeightedMA, SkyTrader, SkyTraderSignalIndicator, Slope, SlowStochastic,
		SlowStochasticMemementum, Sma, StandardDeviation, StarcBands, StarcBands_12_3, StdDev, StdErr, StochKD,
		StochRSI, StochasticMemementum, StochasticMomentum, StochasticMomentumIndex, StochasticOscillator, StochasticRSI, StochasticSlow, StochasticsFast,
		StollerAverageRangeChannels, SummationIndicator, SupplyAndDemand, SwingIndex, T3Tilson, T3TilsonIndicator, TASDKStollerAverageRangeChannels,
		TASDKSupplyAndDemand, TASDKSwingIndex, TASDKTRIX, TASDKTimeSeriesMovingAverage, TASDKTradeVolumeIndex, TIMELINE, TRIX, TTMDivergence,
		TTMScalper, TTMSession, TTMSqueeze, TTMTrend, TimeSeriesForeCast, TimeSeriesMA, TimeSeriesMovingAverage, TradeVolumeIndex,
		TrendFinder, TriangularMA, TriangularMovingAverage, TrueRange, TwiggsMoneyFlow, Typical, TypicalPrice, UltimateOscillator,
		VarIndOnBalance, VarRatio, VariableMA, VariableMovingAverage, VarianceHistorical, VerticalHorizontalFilter, VerticalLine, VolAvg,
		VolOscillator, VolRateOfChange, VolWeightedAvg, VolatilityCycle, VolatilityStop, VolumeByPriceVertical, VolumeOscillator, VolumeROC,
		VolumeRateOfChange, WeightedClose, WeightedMA, WeightedMovingAverage, WellesWilderSmoothing, WilliamsAccumDistribution, WilliamsAccumulationDistribution, WilliamsPctR,
		WilliamsPerOfR, WodkaKlosoff,
		// The names the program's indicator map (TSHelper) gives the indicators that LORRIRIA.Indicators registers under another name.
		R2Indicator = LinearRegressionRSquared, SlopeIndicator = LinearRegressionSlope, InterceptIndicator = LinearRegressionIntercept, ForecastIndicator = LinearRegressionForecast,
		MovingAverage = SimpleMovingAverage, AverageExponential = ExponentialMovingAverage, AverageTimeSeries = TimeSeriesMovingAverage, AverageVariable = VariableMovingAverage,
		AverageTriangular = TriangularMovingAverage, AverageWeighted = WeightedMovingAverage, AverageWilder = WellesWilderSmoothing, DX = DirectionalMovementSystem,
		HistoricalVolatilityIndex = HistoricalVolatility, RSI = RelativeStrengthIndex, CRSI = ComparativeRelativeStrength, CCI = CommodityChannelIndex,
		FlipItIndicator = Flipit, ChandelierStop = ChandelierStops, T3TILSON = T3Tilson, AverageTrueRange = ATR,
		EhlersFisherTransform = EhlerFisherTransform, Qstick = QStick, STOLLER = StollerAverageRangeChannels, FractalsSupPlot = Fractals,
		HeikenAshi = HeikinAshi, Pivots = Pivot, SSLIndicator = SentimentStrengthLine, MPD = MicroPriceDetector
	}

	/// <summary>Price a Tasdk function reads from the bars.</summary>
	public enum CustomPriceType
	{
		Open, High, Low, Close, Median, Typical, Weighted,
		OpenPt, HighPt, LowPt, ClosePt, MedianPt, TypicalPt, WeightedPt
	}
}
