/*
 * Turns a trading script into chart indicator settings, and separately decides from time, weekday
 * and price windows whether trading is allowed. GetIndicatorsFromScript runs the script against
 * synthetic bars and keeps the variable names that are shaped like single function calls.
 * ParseVariablesForIndicators and GenerateIndicatorInfo map each call name to a ModulusFE
 * indicator type and turn its arguments into typed values through ParseValue. Parameter order
 * comes either from an explicit layout in _ts2scxMap or from matching the chart's parameter list
 * by position, with a SYMBOL placeholder filling one missing leading argument. ValidateScript
 * checks script text on its own, and CheckRanges keeps the IsActiveRange flag on each range object
 * from one call to the next.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.TradeScript;
using System.Linq;
using NLog;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Auto_Trading_System {
    /// <summary>
    /// All state is static and set up once by the static constructor. The lookup tables are only
    /// read after that, while GetIndicatorsFromScript writes to ParsedIndicatorCache on every call.
    /// </summary>
    public static class TSHelper {
        #region static fields

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One slot of an explicit parameter layout. Either ParamIndex points at an argument of the
        /// script call, or DefaultValue supplies a fixed value. GenerateIndicatorInfo checks
        /// ParamIndex first.
        /// </summary>
        private class MapRecord {
            public int? ParamIndex {
                get;
                set;
            }

            public object DefaultValue {
                get;
                set;
            }

            /// <summary>
            /// An int argument binds to this overload, so new MapRecord(0) means "take the first
            /// call argument", not a fixed value of zero.
            /// </summary>
            public MapRecord(int paramIndex) {
                this.ParamIndex = paramIndex;
            }

            /// <summary>
            /// Any non-int argument, such as the string TSHelper.Symbol, binds here and leaves
            /// ParamIndex null.
            /// </summary>
            public MapRecord(object value) {
                this.DefaultValue = value;
            }
        }

        /// <summary>
        /// Decides which call names count as indicators and which chart type each becomes, ignoring
        /// case. Short and long spellings, and different lines of one indicator (BBT, BBM and BBB
        /// all give BollingerBands), map to the same type. GenerateIndicatorInfo keeps only the
        /// type, not which key matched. ParseVariablesForIndicators drops any name that is not
        /// listed here.
        /// </summary>
        public static readonly Dictionary<string, ModulusFE.IndicatorType> TsIndicator2SCXIndicatorMap = new Dictionary<string, ModulusFE.IndicatorType>(StringComparer.OrdinalIgnoreCase) {
        {"R2", ModulusFE.IndicatorType.R2Indicator },
			{"RSQUARED", ModulusFE.IndicatorType.R2Indicator },
			{"SLOPE",ModulusFE.IndicatorType.SlopeIndicator},
			{"INTERCEPT",ModulusFE.IndicatorType.InterceptIndicator},
			{ "FORECAST",ModulusFE.IndicatorType.ForecastIndicator},

			{"SMA",IndicatorType.MovingAverage},
			{"SIMPLEMOVINGAVERAGE",IndicatorType.MovingAverage},
			{ "EMA",ModulusFE.IndicatorType.AverageExponential},
			{ "EXPONENTIALMOVINGAVERAGE",ModulusFE.IndicatorType.AverageExponential},
			{ "TSMA",ModulusFE.IndicatorType.AverageTimeSeries},
			{ "TIMESERIESMOVINGAVERAGE",ModulusFE.IndicatorType.AverageTimeSeries},
			{ "VMA",ModulusFE.IndicatorType.AverageVariable},
			{ "VARIABLEMOVINGAVERAGE",ModulusFE.IndicatorType.AverageVariable},
			{ "TMA",ModulusFE.IndicatorType.AverageTriangular},
			{ "TRIANGULARMOVINGAVERAGE",ModulusFE.IndicatorType.AverageTriangular},
			{ "WMA",ModulusFE.IndicatorType.AverageWeighted},
			{ "WEIGHTEDMOVINGAVERAGE",ModulusFE.IndicatorType.AverageWeighted},
			{ "WWS",ModulusFE.IndicatorType.AverageWilder},
			{ "WELLESWILDERSMOOTHING",ModulusFE.IndicatorType.AverageWilder},
			{ "VIDYA",ModulusFE.IndicatorType.VIDYA},

			{ "BBT",ModulusFE.IndicatorType.BollingerBands},
			{ "BOLLINGERBANDSTOP",ModulusFE.IndicatorType.BollingerBands},
			{ "BBM",ModulusFE.IndicatorType.BollingerBands},
			{ "BOLLINGERBANDSMIDDLE",ModulusFE.IndicatorType.BollingerBands},
			{ "BBB",ModulusFE.IndicatorType.BollingerBands},
			{ "BOLLINGERBANDSBOTTOM",ModulusFE.IndicatorType.BollingerBands},

			{ "KCT",IndicatorType.KeltnerChannel},
			{ "KELTNERCHANNELTOP",IndicatorType.KeltnerChannel},
			{ "KCM",ModulusFE.IndicatorType.KeltnerChannel},
			{ "KELTNERCHANNELMEDIAN",ModulusFE.IndicatorType.KeltnerChannel},
			{ "KCB",ModulusFE.IndicatorType.KeltnerChannel},
			{ "KELTNERCHANNELBOTTOM",ModulusFE.IndicatorType.KeltnerChannel},

			{ "MAET",ModulusFE.IndicatorType.MovingAverageEnvelope},
			{ "MOVINGAVERAGEENVELOPETOP",ModulusFE.IndicatorType.MovingAverageEnvelope},
			{ "MAEB",ModulusFE.IndicatorType.MovingAverageEnvelope},
			{ "MOVINGAVERAGEENVELOPEBOTTOM",ModulusFE.IndicatorType.MovingAverageEnvelope},

			{ "PNBT",ModulusFE.IndicatorType.PrimeNumberBands},
			{ "PNBB",ModulusFE.IndicatorType.PrimeNumberBands},
			{ "CMO",ModulusFE.IndicatorType.ChandeMomentumOscillator},
			{ "CHANDEMOMENTUMOSCILLATOR",ModulusFE.IndicatorType.ChandeMomentumOscillator},
			{ "MO",ModulusFE.IndicatorType.MomentumOscillator},
			{ "MOMENTUMOSCILLATOR",ModulusFE.IndicatorType.MomentumOscillator},
			{ "TRIX",ModulusFE.IndicatorType.TRIX},
			{ "VHF",ModulusFE.IndicatorType.VerticalHorizontalFilter},
			{ "VERTICALHORIZONTALFILTER",ModulusFE.IndicatorType.VerticalHorizontalFilter},
			{ "WPR",ModulusFE.IndicatorType.WilliamsPctR},
			{ "WILLIAMSPCTR",ModulusFE.IndicatorType.WilliamsPctR},
			{ "WAD",ModulusFE.IndicatorType.WilliamsAccumulationDistribution},
			{ "WILLIAMSACCUMULATIONDISTRIBUTION",ModulusFE.IndicatorType.WilliamsAccumulationDistribution},
			{ "VO",ModulusFE.IndicatorType.VolumeOscillator},
			{ "VOLUMEOSCILLATOR",ModulusFE.IndicatorType.VolumeOscillator},
			{ "CV",ModulusFE.IndicatorType.ChaikinVolatility},
			{ "CHAIKINVOLATILITY",ModulusFE.IndicatorType.ChaikinVolatility},
			{ "PO",ModulusFE.IndicatorType.PriceOscillator},
			{ "PRICEOSCILLATOR",ModulusFE.IndicatorType.PriceOscillator},
			{ "EOM",ModulusFE.IndicatorType.EaseOfMovement},
			{ "EASEOFMOVEMENT",ModulusFE.IndicatorType.EaseOfMovement},
			{ "DPO",ModulusFE.IndicatorType.DetrendedPriceOscillator},
			{ "DETRENDEDPRICEOSCILLATOR",ModulusFE.IndicatorType.DetrendedPriceOscillator},
			{ "PNO",ModulusFE.IndicatorType.PrimeNumberOscillator},
			{ "PRIMENUMBEROSCILLATOR",ModulusFE.IndicatorType.PrimeNumberOscillator},
			{ "TR",ModulusFE.IndicatorType.TrueRange},
			{ "TRUERANGE",ModulusFE.IndicatorType.TrueRange},
			{ "FCO",ModulusFE.IndicatorType.FractalChaosOscillator},
			{ "FRACTALCHAOSOSCILLATOR",ModulusFE.IndicatorType.FractalChaosOscillator},
			{ "RBO",ModulusFE.IndicatorType.RainbowOscillator},
			{ "RAINBOWOSCILLATOR",ModulusFE.IndicatorType.RainbowOscillator},
			{ "PSAR",ModulusFE.IndicatorType.ParabolicSAR},
			{ "PARABOLICSAR",ModulusFE.IndicatorType.ParabolicSAR},
			{ "MACD",ModulusFE.IndicatorType.MACD},
			{ "MACDSIGNAL",ModulusFE.IndicatorType.MACD},
			{ "MACDS",ModulusFE.IndicatorType.MACD},
			{ "ADX",ModulusFE.IndicatorType.DX},
			{ "ADXR",ModulusFE.IndicatorType.DX},
			{ "DIP",ModulusFE.IndicatorType.DX},
			{ "DIN",ModulusFE.IndicatorType.DX},
			{ "TRSUM",ModulusFE.IndicatorType.DX},
			{ "DX",ModulusFE.IndicatorType.DX},
			{ "AROONUP",ModulusFE.IndicatorType.Aroon},
			{ "AROONDOWN",ModulusFE.IndicatorType.Aroon},
			{ "AROONOSCILLATOR",ModulusFE.IndicatorType.AroonOscillator},
			{ "SOPD",ModulusFE.IndicatorType.StochasticOscillator},
			{ "STOCHASTICOSCILLATORPCTD",ModulusFE.IndicatorType.StochasticOscillator},
			{ "SOPK",ModulusFE.IndicatorType.StochasticOscillator},
			{ "STOCHASTICOSCILLATORPCTK",ModulusFE.IndicatorType.StochasticOscillator},

			{ "VS",ModulusFE.IndicatorType.VolatilityStop},
			{ "VOLATILITYSTOP",ModulusFE.IndicatorType.VolatilityStop},
			{ "VSU",ModulusFE.IndicatorType.VolatilityStop},
			{ "VOLATILITYSTOPUP",ModulusFE.IndicatorType.VolatilityStop},
			{ "VSD",ModulusFE.IndicatorType.VolatilityStop},
			{ "VOLATILITYSTOPDOWN",ModulusFE.IndicatorType.VolatilityStop},
			{ "AO",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AWESOMEOSCILLATOR",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AOWMA",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AWESOMEOSCILLATORWMA",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AOMA",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AWESOMEOSCILLATORMA",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AOEMA",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "AWESOMEOSCILLATOREMA",ModulusFE.IndicatorType.AwesomeOscillator},
			{ "ECO",ModulusFE.IndicatorType.ErgodicCandlestickOscillator},
			{ "ERGODICCANDLESTICKOSCILLATOR",ModulusFE.IndicatorType.ErgodicCandlestickOscillator},
			{ "ECOS",ModulusFE.IndicatorType.ErgodicCandlestickOscillator},
			{ "ERGODICCANDLESTICKOSCILLATORSIGNAL",ModulusFE.IndicatorType.ErgodicCandlestickOscillator},
			{ "CMF",ModulusFE.IndicatorType.ChaikinMoneyFlow},
			{ "CHAIKINMONEYFLOW",ModulusFE.IndicatorType.ChaikinMoneyFlow},
			{ "MFI",ModulusFE.IndicatorType.MoneyFlowIndex},
			{ "MONEYFLOWINDEX",ModulusFE.IndicatorType.MoneyFlowIndex},
			{ "MI",ModulusFE.IndicatorType.MassIndex},
			{ "MASSINDEX",ModulusFE.IndicatorType.MassIndex},
			{ "HVI",ModulusFE.IndicatorType.HistoricalVolatilityIndex},
			{ "HISTORICALVOLATILITYINDEX",ModulusFE.IndicatorType.HistoricalVolatilityIndex},
			{ "HISTORICALVOLATILITY",ModulusFE.IndicatorType.HistoricalVolatilityIndex},
			{ "HISTORICVOLATILITY",ModulusFE.IndicatorType.HistoricalVolatilityIndex},
			{ "HISTORICVOLATILITYINDEX",ModulusFE.IndicatorType.HistoricalVolatilityIndex},
			{ "RSI",ModulusFE.IndicatorType.RSI},
			{ "RELATIVESTRENGTHINDEX",ModulusFE.IndicatorType.RSI},
			{ "CRSI",ModulusFE.IndicatorType.CRSI},
			{ "COMPARATIVERELATIVESTRENGTHINDEX",ModulusFE.IndicatorType.CRSI},
			{ "PVT",ModulusFE.IndicatorType.PriceVolumeTrend},
			{ "PRICEVOLUMETREND",ModulusFE.IndicatorType.PriceVolumeTrend},
			{ "PVI",ModulusFE.IndicatorType.PositiveVolumeIndex},
			{ "POSITIVEVOLUMEINDEX",ModulusFE.IndicatorType.PositiveVolumeIndex},
			{ "NVI",ModulusFE.IndicatorType.NegativeVolumeIndex},
			{ "NEGATIVEVOLUMEINDEX",ModulusFE.IndicatorType.NegativeVolumeIndex},
			{ "PFI",ModulusFE.IndicatorType.PerformanceIndex},
			{ "PERFORMANCEINDEX",ModulusFE.IndicatorType.PerformanceIndex},
			{ "OBV",ModulusFE.IndicatorType.OnBalanceVolume},
			{ "ONBALANCEVOLUME",ModulusFE.IndicatorType.OnBalanceVolume},
			{ "TVI",ModulusFE.IndicatorType.TradeVolumeIndex},
			{ "TRADEVOLUMEINDEX",ModulusFE.IndicatorType.TradeVolumeIndex},
			{ "CCI",ModulusFE.IndicatorType.CCI},
			{ "COMMODITYCHANNELINDEX",ModulusFE.IndicatorType.CCI},
			{ "SI",ModulusFE.IndicatorType.SwingIndex},
			{ "SWINGINDEX",ModulusFE.IndicatorType.SwingIndex},
			{ "ASI",ModulusFE.IndicatorType.AccumulativeSwingIndex},
			{ "ACCUMULATIVESWINGINDEX",ModulusFE.IndicatorType.AccumulativeSwingIndex},
			{ "SMIK",ModulusFE.IndicatorType.StochasticMomentumIndex},
			{ "SMID",ModulusFE.IndicatorType.StochasticMomentumIndex},
			{ "FLIPIT",ModulusFE.IndicatorType.FlipItIndicator},
			{ "FLIPITLONG",ModulusFE.IndicatorType.FlipItIndicator},
			{ "FLIPITSHORT",ModulusFE.IndicatorType.FlipItIndicator},
			{ "STOCHRSI",ModulusFE.IndicatorType.StochRSI},
			{ "STOCHRSID",ModulusFE.IndicatorType.StochRSI},
			{ "STOCHRSIDSLOW",ModulusFE.IndicatorType.StochRSI},
			{ "CHANDELIERSTOPUP",ModulusFE.IndicatorType.ChandelierStop},
			{ "CHANDELIERSTOPDOWN",ModulusFE.IndicatorType.ChandelierStop},
			{ "T3TILSON",ModulusFE.IndicatorType.T3TILSON},
			{ "ATR",ModulusFE.IndicatorType.AverageTrueRange},
			{ "AVERAGETRUERANGE",ModulusFE.IndicatorType.AverageTrueRange},
			{ "ALLIGATORJAWS",ModulusFE.IndicatorType.Alligator},
			{ "AJAWS",ModulusFE.IndicatorType.Alligator},
			{ "ALLIGATORTEETH",ModulusFE.IndicatorType.Alligator},
			{ "ATEETH",ModulusFE.IndicatorType.Alligator},
			{ "ALLIGATORLIPS",ModulusFE.IndicatorType.Alligator},
			{ "ALIPS",ModulusFE.IndicatorType.Alligator},
			{ "CENTEROFGRAVITY",ModulusFE.IndicatorType.CenterOfGravity},
			{ "CENTEROFGRAVITYTRIGGER",ModulusFE.IndicatorType.CenterOfGravity},
			{ "COG",ModulusFE.IndicatorType.CenterOfGravity},
			{ "COGTRIGGER",ModulusFE.IndicatorType.CenterOfGravity},
			{ "CHANDEFORECASTOSCILLATOR",ModulusFE.IndicatorType.ChandeForecastOscillator},
			{ "CFO",ModulusFE.IndicatorType.ChandeForecastOscillator},
			{ "COPPOCKCURVE",ModulusFE.IndicatorType.CoppockCurve},
			{ "EHLERSFISHERTRANSFORM",ModulusFE.IndicatorType.EhlersFisherTransform},
			{ "ELDERRAYBEARPOWER",ModulusFE.IndicatorType.ElderRayBearPower},
			{ "ELDERRAYBULLPOWER",ModulusFE.IndicatorType.ElderRayBullPower},
            { "SCHAFFTRENDCYCLE", IndicatorType.SchaffTrendCycle },
			{ "KLINGERVOLUMEOSCILLATOR",ModulusFE.IndicatorType.KlingerVolumeOscillator},
			{ "PRETTYGOODOSCILLATOR",ModulusFE.IndicatorType.PrettyGoodOscillator},
			{ "ELDERTHERMOMETER",ModulusFE.IndicatorType.ElderThermometer},
			{ "QSTICK",ModulusFE.IndicatorType.Qstick},
			{ "GOPALAKRISHNANRANGEINDEX",ModulusFE.IndicatorType.GopalakrishnanRangeIndex},
			{ "INTRADAYMOMENTUMINDEX",ModulusFE.IndicatorType.IntradayMomentumIndex},
			{ "RAVI",ModulusFE.IndicatorType.RAVI},
			{ "RANDOMWALKINDEXHIGH",ModulusFE.IndicatorType.RandomWalkIndex},
			{ "RANDOMWALKINDEXLOW",ModulusFE.IndicatorType.RandomWalkIndex},
			{ "FRACTALCHAOSBANDSHIGH",ModulusFE.IndicatorType.FractalChaosBands},
			{ "FRACTALCHAOSBANDSLOW",ModulusFE.IndicatorType.FractalChaosBands},
			{ "SARC",ModulusFE.IndicatorType.STOLLER},
			{ "STOLLERAVERAGERANGECHANNELSTOP",ModulusFE.IndicatorType.STOLLER},
			{ "STOLLERAVERAGERANGECHANNELSMEDIAN",ModulusFE.IndicatorType.STOLLER},
			{ "SARCB",ModulusFE.IndicatorType.STOLLER},
			{ "STOLLERAVERAGERANGECHANNELSBOTTOM",ModulusFE.IndicatorType.STOLLER},
			{ "HIGHLOWBANDSTOP",ModulusFE.IndicatorType.HighLowBands},
			{ "HIGHLOWBANDSMEDIAN",ModulusFE.IndicatorType.HighLowBands},
			{ "HIGHLOWBANDSBOTTOM",ModulusFE.IndicatorType.HighLowBands},
			{ "MACDHISTOGRAM",ModulusFE.IndicatorType.MACDHistogram},
			{ "ULTIMATEOSCILLATOR",ModulusFE.IndicatorType.UltimateOscillator},
			{ "FRACTALSUP",ModulusFE.IndicatorType.FractalsSupPlot},
			{ "FRACTALSDOWN",ModulusFE.IndicatorType.FractalsSupPlot},
			{ "HEIKENASHIOPEN",ModulusFE.IndicatorType.HeikenAshi},
			{ "HEIKENASHIHIGH",ModulusFE.IndicatorType.HeikenAshi},
			{ "HEIKENASHILOW",ModulusFE.IndicatorType.HeikenAshi},
			{ "HEIKENASHICLOSE",ModulusFE.IndicatorType.HeikenAshi},
			{ "PIVOT",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTP",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTR1",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTR2",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTR3",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTS1",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTS2",ModulusFE.IndicatorType.Pivots},
			{ "PIVOTS3",ModulusFE.IndicatorType.Pivots},
			{ "CLASSICTARGETSDAY",ModulusFE.IndicatorType.ClassicTargets},
			{ "CLASSICTARGETS",ModulusFE.IndicatorType.ClassicTargets},
			{ "CLASSICTARGETSWEEK",ModulusFE.IndicatorType.ClassicTargets},
			{ "CLASSICTARGETSMONTH",ModulusFE.IndicatorType.ClassicTargets},
			{ "ENCAPSULATIONHIGH",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONLOW",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONDAYHIGH",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONDAYLOW",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONWEEKHIGH",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONWEEKLOW",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONMONTHHIGH",ModulusFE.IndicatorType.Encapsulation},
			{ "ENCAPSULATIONMONTHLOW",ModulusFE.IndicatorType.Encapsulation},
			{ "CIAVERAGE",ModulusFE.IndicatorType.CIAverage},
			{ "CIAVERAGEUP",ModulusFE.IndicatorType.CIAverage},
			{ "CIAVERAGEDOWN",ModulusFE.IndicatorType.CIAverage},
			{ "ELDERFORCEINDEX",ModulusFE.IndicatorType.ElderForceIndex},
			{ "MARKETFACILITATIONINDEX",ModulusFE.IndicatorType.MarketFacilitationIndex},
			{ "TWIGGSMONEYFLOW",ModulusFE.IndicatorType.TwiggsMoneyFlow},
			{ "DYNAMICTRIO",ModulusFE.IndicatorType.DynamicTrio},
			{ "DYNAMICTRIOLONG",ModulusFE.IndicatorType.DynamicTrio},
			{ "DYNAMICTRIOSHORT",ModulusFE.IndicatorType.DynamicTrio},
			{ "SSL",ModulusFE.IndicatorType.SSLIndicator},
			{ "MPD",ModulusFE.IndicatorType.MPD},
			{ "ICloud",ModulusFE.IndicatorType.IchimokuIndicator},
        };

        /// <summary>
        /// Explicit parameter layouts for call names whose arguments don't line up with the chart
        /// parameter list by position; the i-th record fills the i-th chart parameter. Aliases
        /// point at the same List instance, so changing one layout changes it for every alias.
        /// </summary>
        private static readonly Dictionary<string, List<MapRecord>> _ts2scxMap = new Dictionary<string, List<MapRecord>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Synthetic bars given to each Script before it runs, so a script can be evaluated without
        /// market data. The static constructor builds them once.
        /// </summary>
        public static List<DataRecord> _fakeRecords;

        /// <summary>
        /// Field initializers run before this body, so _ts2scxMap already exists when it is filled
        /// here.
        /// </summary>
        static TSHelper() {
            // CMF layout: chart parameters 0 and 1 get the fixed SYMBOL value, and parameter 2 is
            // parsed from the first call argument, so CMF(close) needs only one argument.
            MapRecord val = new MapRecord(TSHelper.Symbol);
            MapRecord fastMa = new MapRecord(TSHelper.Symbol);
            MapRecord applyToPrice = new MapRecord(0);
            _ts2scxMap["CMF"] = new List<MapRecord>();
            _ts2scxMap["CMF"].Add(val);
            _ts2scxMap["CMF"].Add(fastMa);
            _ts2scxMap["CMF"].Add(applyToPrice);
            _ts2scxMap["ChaikinMoneyFlow"] = (_ts2scxMap["CMF"]);
		
		    // MACD layout: SYMBOL, then call arguments 0, 1 and 2 in order. MACDSIGNAL reuses the
		    // same list.
		    MapRecord val2 = new MapRecord(TSHelper.Symbol);
            MapRecord applyToPrice2 = new MapRecord(0);
            MapRecord fastPeriod2 = new MapRecord(1);
            MapRecord signalPeriod2 = new MapRecord(2);
            _ts2scxMap["MACD"] = new List<MapRecord>();
            _ts2scxMap["MACD"].Add(val2);
            _ts2scxMap["MACD"].Add(applyToPrice2);
            _ts2scxMap["MACD"].Add(fastPeriod2);
            _ts2scxMap["MACD"].Add(signalPeriod2);
			_ts2scxMap["MACDSIGNAL"] = (_ts2scxMap["MACD"]);

			// MFI and MONEYFLOWINDEX share the CMF list instance, so all four names use one
			// layout.
			_ts2scxMap["MFI"] = (_ts2scxMap["CMF"]);
			_ts2scxMap["MONEYFLOWINDEX"] = (_ts2scxMap["MFI"]);
			
		    // VIDYA has no SYMBOL slot: its three chart parameters take call arguments 0, 1 and 2
		    // directly.
		    MapRecord applyToPrice3 = new MapRecord(0);
            MapRecord displacement3 = new MapRecord(1);
            MapRecord indicatorSpeed3 = new MapRecord(2);
            _ts2scxMap["VIDYA"] = new List<MapRecord>();
            _ts2scxMap["VIDYA"].Add(applyToPrice3);
            _ts2scxMap["VIDYA"].Add(displacement3);
            _ts2scxMap["VIDYA"].Add(indicatorSpeed3);
			
		    // VO layout skips call argument 2. The chart parameters get SYMBOL, then arguments 0,
		    // 1 and 3, so a VO call needs at least four arguments for the index lookup in
		    // GenerateIndicatorInfo to succeed.
		    MapRecord val4 = new MapRecord(TSHelper.Symbol);
            MapRecord applyToPrice4 = new MapRecord(0);
            MapRecord periodToCalculate4 = new MapRecord(1);
            MapRecord displacement4 = new MapRecord(3);
            _ts2scxMap["VO"] = new List<MapRecord>();
            _ts2scxMap["VO"].Add(val4);
            _ts2scxMap["VO"].Add(applyToPrice4);
            _ts2scxMap["VO"].Add(periodToCalculate4);
            _ts2scxMap["VO"].Add(displacement4);
			_ts2scxMap["VOLUMEOSCILLATOR"] = (_ts2scxMap["VO"]);
			
			
			
			// Builds 3000 hourly bars starting five days before the current time, each with volume
			// 100. Because i / 10000 is integer division and i stays below 3000, every price field
			// is 1.3.
			_fakeRecords = new List<DataRecord>();
            for(int i = 0; i < 3000; i++) {
                if(i == 0) {
                    _fakeRecords.Add(new DataRecord{DateTime = DateTime.Now.AddDays(-5), Open = 1.3, High = 1.3, Low = 1.3, Close = 1.3000, Volume = 100});
                    continue;
                }

                // Each bar's time is one hour after the last bar added, so the times rise
                // strictly.
                var r = _fakeRecords.Last();
                _fakeRecords.Add(new DataRecord {
                    DateTime = r.DateTime.AddHours(1),
                    Open = 1.3 + i / 10000,
                    High = 1.3 + i / 10000,
                    Low = 1.3 + i / 10000,
                    Close = 1.3 + i / 10000,
                    Volume = 100
                });
            }


        }

        #endregion

        #region constants

        /// <summary>
        /// Lowercase series names. GenerateIndicatorInfo lowercases each argument and requires
        /// every series-type argument to contain one of these.
        /// </summary>
        public const string Open = "open";
        public const string High = "high";
        public const string Low = "low";
        public const string Close = "close";
        public const string Volume = "volume";
        /// <summary>
        /// Placeholder written into a parameter slot that the script call leaves out. It enters
        /// both through _ts2scxMap defaults and through the delta path in GenerateIndicatorInfo.
        /// </summary>
        public const string Symbol = "SYMBOL";

        #endregion

        #region Static fields

        /// <summary>
        /// Results of GetIndicatorsFromScript, keyed by the exact script text with ordinal,
        /// case-sensitive comparison. A later call with the same text replaces the entry.
        /// </summary>
        private static readonly Dictionary<string, List<IndicatorState>> ParsedIndicatorCache = new Dictionary<string, List<IndicatorState>>();
        private static readonly string[] SeriesList = {TSHelper.Open, TSHelper.High, TSHelper.Low, TSHelper.Close, TSHelper.Volume};

        #endregion


        /// <summary>
        /// Runs the script against _fakeRecords so its variables get defined, then treats each name
        /// shaped like a single call, such as "SMA(close,14)", as a possible indicator. Errors
        /// while running are logged and swallowed, so variables registered before the failure are
        /// still parsed. Duplicates are removed using IndicatorState's own equality, and the list
        /// is cached and returned.
        /// </summary>
        public static List<IndicatorState> GetIndicatorsFromScript(string script) {
            Script s = new Script {
                m_records = _fakeRecords
            };

            // Stays empty if RunScript throws, so the trace line then logs an empty result.
            string result = String.Empty;
            try {
                result = s.RunScript(script, false);
            } catch (Exception ex) {
                _logger.Trace("Result: " + result);
                _logger.Error(ex);
            }

            // Filtering comes before normalizing, so nested calls are dropped first. Spaces are
            // then removed so that "SMA( close, 14)" and "SMA(close,14)" become one entry under
            // Distinct.
            var variables =
                s.VariableNames.Where(IsFunctionVariable).Select(NormalizeName).Distinct().ToList();

            var parsedIndicator = ParseVariablesForIndicators(variables);
            parsedIndicator = parsedIndicator.Distinct().ToList();
            ParsedIndicatorCache[script] = parsedIndicator;
            return parsedIndicator;
        }

        /// <summary>
        /// Keeps the names whose text before '(' is a key of TsIndicator2SCXIndicatorMap and splits
        /// each into an upper-cased name and raw argument strings. It then builds one
        /// IndicatorState per call and drops every call for which GenerateIndicatorInfo returns
        /// null.
        /// </summary>
        private static List<IndicatorState> ParseVariablesForIndicators(IEnumerable<string> variables) {
            var indicatorFunctions =
                variables.Where(
                    variable =>
                        TsIndicator2SCXIndicatorMap.Keys.Any(s => s.Equals(GetName(variable), StringComparison.OrdinalIgnoreCase))).ToList();

            List<KeyValuePair<string, List<string>>> indicators =
                new List<KeyValuePair<string, List<string>>>();
            foreach(var function in indicatorFunctions) {
                // Worked case: "SMA(close,14)" becomes "SMA,close,14)", is cut at the first ')' to
                // "SMA,close,14", and splits into name SMA with arguments close and 14. "SMA()"
                // yields one empty-string argument. A name with no ')' makes Remove throw, because
                // IndexOf returns -1.
                var s = function.Replace('(', ',');
                var list = s.Remove(s.IndexOf(')')).Split(',').ToList();
                string indicatorName = list.First().ToUpper();
                list.RemoveAt(0);
                indicators.Add(new KeyValuePair<string, List<string>>(indicatorName, list));
            }

            return indicators.Select(GenerateIndicatorInfo).Where(state => state != null).ToList();
        }

        /// <summary>
        /// Precondition: the name contains '(', which IsFunctionVariable has checked for every name
        /// that reaches here. Without it IndexOf returns -1 and Substring throws.
        /// </summary>
        private static string GetName(string function) {
            return function.Substring(0, function.IndexOf('('));
        }

        /// <summary>
        /// Returns null when the name has no chart type, a series argument names no price or volume
        /// series, or an argument fails to convert in the positional path. Names in _ts2scxMap use
        /// their layout. All other names are matched to the chart parameters by position, after
        /// known short forms are padded and one missing leading argument is allowed, which becomes
        /// SYMBOL.
        /// </summary>
        private static IndicatorState GenerateIndicatorInfo(KeyValuePair<string, List<string>> indicator) {
            ModulusFE.IndicatorType type;
            if(!TsIndicator2SCXIndicatorMap.TryGetValue(indicator.Key, out type)) {
                return null;
            }

            // Ordered descriptions of the chart type's parameters. Their ValueType drives
            // ParseValue and their ParameterType drives the series check below.
            var paramList =
                StockChartX_IndicatorsParameters.GetIndicatorParameters(type);

            // Offset between chart parameter index and call argument index: 1 when the call omits
            // the first chart parameter, otherwise 0.
            int delta = 0;
            IndicatorState indicatorState = new IndicatorState { IndicatorType = type };

            List<MapRecord> mapRecords;
            // This lookup ignores case, so a mixed-case key such as ChaikinMoneyFlow is found.
            if(_ts2scxMap.TryGetValue(indicator.Key.ToUpper(), out mapRecords)) {
                // Record i fills chart parameter i, so a layout may not have more records than
                // paramList has entries. There is no try block here: a ParamIndex past the end of
                // the arguments, or a ParseValue throw, escapes to the caller of
                // GetIndicatorsFromScript. Arguments on this path are also not trimmed or
                // lowercased.
                for(int i = 0; i < mapRecords.Count; i++) {
                    if(mapRecords[i].ParamIndex != null) {
                        string param = indicator.Value[mapRecords[i].ParamIndex.Value];
                        indicatorState.IndicatorParamStates.Add(ParseValue(paramList[i].ValueType, param));
                    } else {
                        indicatorState.IndicatorParamStates.Add(mapRecords[i].DefaultValue);
                    }
                }
            } else {
                // Some calls are written with one argument fewer than the chart expects, the group
                // interval; a "1" (no grouping) is appended so the counts line up before the symbol check below.
                switch(type) {
                    case ModulusFE.IndicatorType.MovingAverage:
                        // For example, SMA(close,14) arrives with two arguments and leaves with
                        // close, 14 and 1.
                        if(indicator.Value.Count == 2) {
                            indicator.Value.Add("1");
                        }
                        break;

                    case ModulusFE.IndicatorType.EhlersFisherTransform:
                        if(indicator.Value.Count == 1) {
                            indicator.Value.Add("1");
                        }
                        break;

                    // This check and the Bear one fire for any count under four, but each adds
                    // only one "1", so two arguments become three.
                    case ModulusFE.IndicatorType.ElderRayBullPower:
                        if(indicator.Value.Count < 4) {
                            indicator.Value.Add("1");
                        }
                        break;

					case ModulusFE.IndicatorType.ElderRayBearPower:
                        if(indicator.Value.Count < 4) {
                            indicator.Value.Add("1");
                        }
                        break;

					case ModulusFE.IndicatorType.FlipItIndicator:
                        if(indicator.Value.Count == 2) {
                            indicator.Value.Add("1");
                        }
                        break;

                    case ModulusFE.IndicatorType.ChandelierStop:
                        if(indicator.Value.Count == 3) {
                            indicator.Value.Add("1");
                        }
                        break;

                    case ModulusFE.IndicatorType.StochRSI:
                        if(indicator.Value.Count == 5) {
                            indicator.Value.Add("1");
                        }
                        break;

                    case ModulusFE.IndicatorType.StochasticMomentumIndex:
                        if(indicator.Value.Count == 6) {
                            indicator.Value.Add("1");
                        }
                        break;

                    case ModulusFE.IndicatorType.StochasticOscillator:
                        if(indicator.Value.Count == 4) {
                            indicator.Value.Add("1");
                        }
                        break;
                }


                // A Pivots call with one argument, checked against four parameters, is padded with
                // "12" and "false" to reach three, which the next check accepts as exactly one
                // short. Any other mismatch only logs a warning and carries on with delta 0. Too
                // few arguments then fail on an index caught below, and extra arguments are
                // ignored.
                if(paramList.Count != indicator.Value.Count) {
                    if(type == ModulusFE.IndicatorType.Pivots && paramList.Count == 4 && indicator.Value.Count == 1) {
                        indicator.Value.Add("12");
                        indicator.Value.Add("false");
                    }
                    if((paramList.Count - 1) == indicator.Value.Count) {
                        delta = 1;
                    } else {
                        _logger.Warn("parameters count and parsed parameters count didn`t mathch:" + indicator.Key);
                    }
                }

                // SYMBOL takes chart parameter 0, and the loop below then starts at 1 and reads
                // argument i - 1.
                if(delta != 0) { //set symbol
                    indicatorState.IndicatorParamStates.Add(TSHelper.Symbol);
                }

                // Holds the argument being converted so the catch block can log it.
                string ind = string.Empty;
                try {
                    for(int i = delta; i < paramList.Count; i++) {
                        var param = paramList[i];
                        // Arguments are trimmed and lowercased before both the series check and
                        // conversion, so a string parameter receives lowercase text.
                        ind = indicator.Value[i - delta].ToLower().Trim();
                        switch(param.ParameterType) {
                            case ModulusFE.ParameterType.IndicatorSeries:
                            case ModulusFE.ParameterType.Series:
                            case ModulusFE.ParameterType.DoubleSeries:
                            case ModulusFE.ParameterType.SortedSeries:
                            case ModulusFE.ParameterType.IntSeries:
                                // A substring test, so "close" and "closept" both pass, while
                                // "hl2" fails and discards the whole indicator.
                                if(!SeriesList.Any(s => ind.ToLower().Contains(s))) {
                                    _logger.Warn("Series doesn`t contain relative symbol e.g. 'close'");
                                    return null;
                                }
                                break;
                        }

                        indicatorState.IndicatorParamStates.Add(ParseValue(param.ValueType, ind));
                    }
                } catch(Exception e) {
                    // Covers a missing argument when too few were given, and any
                    // InvalidOperationException from ParseValue on an unknown type, price name or
                    // average name. The indicator is dropped rather than left partly filled.
                    _logger.Warn(string.Format("Failed to parse indicator params: {0}; {1}", ind, e));
                    return null;
                }
            }
            return indicatorState;
        }

        /// <summary>
        /// Converts one argument's text to the parameter's declared type. Numeric and bool parses
        /// never throw: unparseable text such as "abc" gives 0, 0.0 or false. double.TryParse reads
        /// the number using the current culture.
        /// </summary>
        private static object ParseValue(Type valueType, string value) {
            if(valueType == typeof (string)) {
                return value;
            }

            if(valueType == typeof (int)) {
                int res = 0;
                int.TryParse(value, out res);
                return res;
            }

            if(valueType == typeof (double)) {
                double res = 0.0;
                double.TryParse(value, out res);
                return res;
            }

            if(valueType == typeof (bool)) {
                bool res;
                bool.TryParse(value, out res);
                return res;
            }

            if(valueType == typeof (ModulusFE.IndicatorType)) {
                return ParseIndicatorType(value);
            }

            if(valueType == typeof (ModulusFE.CustomPriceType)) {
                return ParsePriceType(value);
            }

            // Display type and encapsulation repeat type ignore the argument and always return
            // these fixed values.
            if(valueType == typeof (ModulusFE.CustomIndicatorDisplayType)) {
                return ModulusFE.CustomIndicatorDisplayType.Block;
            }

            if(valueType == typeof (ModulusFE.EncapsulationRepeatType)) {
                return ModulusFE.EncapsulationRepeatType.Simple;
            }

            // The argument is read as the enum's underlying number, and text that isn't an integer
            // gives 0.
            if(valueType == typeof (ModulusFE.PivotsTimeFrame)) {
                int res = 0;
                int.TryParse(value, out res);
                return (ModulusFE.PivotsTimeFrame) res;
            }

            // Any other type throws. GenerateIndicatorInfo catches this in the positional path and
            // drops the indicator, but not in the _ts2scxMap path.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Accepts only the seven price names below, ignoring case, and throws for anything else,
        /// including plain series names such as "close".
        /// </summary>
        private static ModulusFE.CustomPriceType ParsePriceType(string type) {
            if(type.Equals("openpt", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.OpenPt;
            } else if(type.Equals("highpt", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.HighPt;
            } else if(type.Equals("lowpt", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.LowPt;
            } else if(type.Equals("closept", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.ClosePt;
            } else if(type.Equals("medianpt", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.MedianPt;
            } else if(type.Equals("typicalpt", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.TypicalPt;
            } else if(type.Equals("weightedpt", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.CustomPriceType.WeightedPt;
            } else {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Maps average-type words to chart indicator types, ignoring case. "volatility" gives
        /// VIDYA, and any other word throws.
        /// </summary>
        private static ModulusFE.IndicatorType ParseIndicatorType(string type) {
            if(type.Equals("simple", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.MovingAverage;
            } else if(type.Equals("exponential", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.AverageExponential;
            } else if(type.Equals("time_series", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.AverageTimeSeries;
            } else if(type.Equals("variable", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.AverageVariable;
            } else if(type.Equals("triangular", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.AverageTriangular;
            } else if(type.Equals("weighted", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.AverageWeighted;
            } else if(type.Equals("volatility", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.VIDYA;
            } else if(type.Equals("wilder", StringComparison.OrdinalIgnoreCase)) {
                return ModulusFE.IndicatorType.AverageWilder;
            } else {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// True only for names with exactly one '(': "SMA(close,14)" passes, while "x" and the
        /// nested "SMA(EMA(close,5),14)" fail. The loop returns as soon as it meets a second '('.
        /// </summary>
        private static bool IsFunctionVariable(string name) {
            if(string.IsNullOrEmpty(name)) {
                return false;
            }

            if(name.IndexOf("(") == -1) {
                return false;
            }

            bool isFoundOpen = false;
            foreach(var ch in name.Where(ch => ch == '(')) {
                if(!isFoundOpen) {
                    isFoundOpen = true;
                } else {
                    return false;
                }
            }

            if(!isFoundOpen) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes every space character, one at a time from the left, while tabs and other
        /// whitespace stay. "SMA( close , 14 )" becomes "SMA(close,14)".
        /// </summary>
        private static string NormalizeName(string name) {
            while(true) {
                int spaceIdx = name.IndexOf(' ');
                if(spaceIdx == -1) {
                    break;
                }

                name = name.Remove(spaceIdx, 1);
            }
            return name;
        }

        /// <summary>
        /// Returns error text, string.Empty when the validator accepts the script, or null when the
        /// validator's message is exactly "ALERT". The script goes to ExtendValidate by ref, so the
        /// caller's string may be replaced. Scripts that are null, blank or under five characters
        /// are rejected before the validator runs.
        /// </summary>
        public static string ValidateScript(ref string script) {
            if(string.IsNullOrWhiteSpace(script) || script.Length < 5) {
                return "Error: script is not set";
            }

            // Validation.
            string res = String.Empty;
			Script s = new Script();
			
			try
			{
				ValidationResult Result = new Validator().ExtendValidate(ref script);
				if(Result != null && Result.IsValid == false)
				{
					res = Result.FullErrorMessage;
				}
			}
			catch (Exception e)
			{
				// Validator exceptions become error text instead of propagating.
				return "Error: " + e.Message;
			}
		
            // Checking.
            return (res == "ALERT") ? null : res;
        }

        /// <summary>
        /// Matches the current time of day, weekday and last price against three lists of ranges.
        /// canTrade is true when every non-empty list has at least one matching range, so three
        /// empty lists allow trading. needToClose is true when a range that an earlier call marked
        /// active, and whose Close flag is set, no longer matches. The IsActiveRange flag carries
        /// that state between calls.
        /// </summary>
        public static void CheckRanges(List<ActivityRange> tf, List<DaysRange> df, List<PriceRange> pf, TimeSpan timeOfDay, DayOfWeek dayOfWeek, double lastPrice, out bool needToClose, out bool canTrade) {
            needToClose = false;
            canTrade = false;
            List<AtsRange> intersectedTimeRanges = tf.Where(p => {
                // Normal ranges exclude both ends: 09:00 to 17:00 does not match exactly 09:00 or
                // 17:00, and a range with equal ends matches nothing.
                if(p.From.TimeOfDay <= p.To.TimeOfDay) {
                    return (p.From.TimeOfDay < timeOfDay) && (p.To.TimeOfDay > timeOfDay);
                }
                else {
                    // A From later than To wraps past midnight. For 22:00 to 02:00, 23:30 matches
                    // through the first clause and 01:00 through the second, but 12:00 matches
                    // neither. The FromDays bounds hold for any time between 0 and 24 hours.
                    return (p.From.TimeOfDay < timeOfDay &&  TimeSpan.FromDays(1) >= timeOfDay) || (TimeSpan.FromDays(0) <= timeOfDay &&  p.To.TimeOfDay > timeOfDay);
                }
            }).Cast<AtsRange>().ToList();

            // Inclusive at both ends and compared in DayOfWeek order, from Sunday = 0 to Saturday
            // = 6. Monday to Friday matches Wednesday, while a range with From after To, such as
            // Friday to Monday, matches no day.
            List<AtsRange> intersectedDayRanges = df.Where(p => (p.From <= dayOfWeek && p.To >= dayOfWeek)).Cast<AtsRange>().ToList();

            // Inclusive bounds, compared as decimal. The cast throws OverflowException when
            // lastPrice is NaN, infinite or outside decimal's range.
            List<AtsRange> intersectedPriceRanges = pf.Where(p => (p.From <= (decimal) lastPrice && p.To >= (decimal) lastPrice)).Cast<AtsRange>().ToList();

            List<AtsRange> activeRanges = intersectedTimeRanges.ToList();
            activeRanges.AddRange(intersectedDayRanges);
            activeRanges.AddRange(intersectedPriceRanges);

            // Holds every range from all three lists; removing the matched ones with Except leaves
            // those to reset.
            var inactiveRanges = tf.Cast<AtsRange>().ToList();
            inactiveRanges.AddRange(pf);
            inactiveRanges.AddRange(df);

            var toReset = inactiveRanges.Except(activeRanges).ToList();
            foreach (var range in toReset) {
                // IsActiveRange still holds the value from the previous call at this point, which
                // is why it is read before being cleared. A range that was already inactive never
                // sets needToClose.
                if (range.IsActiveRange && range.Close) {
                    needToClose = true;
                }
                range.IsActiveRange = false;
            }

            // Trading is blocked when any list has ranges but none of them match. For example, df
            // holding only Monday to Friday gives canTrade false on a Saturday, even if time and
            // price match.
            if(!(intersectedPriceRanges.Count == 0 && pf.Count != 0 || intersectedDayRanges.Count == 0 && df.Count != 0 || intersectedTimeRanges.Count == 0 && tf.Count != 0)) {
                canTrade = true;
            }

            // Runs after the reset. Matched ranges were left out of the reset, so each range ends
            // with IsActiveRange equal to whether it matched on this call.
            foreach (var range in activeRanges) {
                range.IsActiveRange = true;           
            }
        }
    }
}
