/*
 * Manages the indicators drawn on one chart. A static registry maps each indicator type to the
 * class that computes it. AddIndicator creates an instance of that class, wraps it in a custom
 * chart series, adds extra "twin" series and horizontal lines, chooses a panel and Y scale, and
 * applies parameters by position. It then starts a BarsProvider, stored in the indicator's Tag,
 * which feeds the calculation. RemoveIndicator, Cleanup and IndicatorUpdateRequired all reach the
 * provider by casting Tag back. Chart zoom and scroll events are forwarded to every indicator.
 * Before the main panel paints, the bar colors and panel shades of all displayed indicators are
 * merged onto the chart.
 */
namespace LORRIRIA.Indicators
{
    #region

    using LORRIRIA.Helpers;
    using LORRIRIA.Indicators.Encapsulations;
    using LORRIRIA.Interfaces;
    using ModulusFE;
    using ModulusFE.Indicators;
    using ModulusFE.LineStudies;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Windows.Media;

    #endregion

    /// <summary>
    /// The indicator manager.
    /// </summary>
    public class IndicatorManager
    {
        /// <summary>
        /// Shared by all instances. It records parameter-count mismatches and bar-source values
        /// that cannot be applied.
        /// </summary>
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        #region Public Fields

        /// <summary>
        /// The registered indicators.
        /// </summary>
        public static Dictionary<IndicatorType, Type> RegisteredIndicators = new Dictionary<IndicatorType, Type>();

        #endregion

        #region Fields

        #region Static Fields

        /// <summary>
        /// The LORRIRIA bars source parameter's types.
        /// </summary>
        private static readonly ParameterType[] LorririaBarsSourceParameterTypes =
            new[]
                {
                    ParameterType.ViewLineBidBarsSource, ParameterType.ViewLineBidOpenBarsSource,
                    ParameterType.ViewLineBidHighBarsSource, ParameterType.ViewLineBidLowBarsSource,
                    ParameterType.ViewLineBidCloseBarsSource, ParameterType.SymbolSelectionBox
                };

        /// <summary>
        /// The lorriria sources suffixes.
        /// </summary>
        private static readonly string[] _lorririaSourcesSuffixes = { ".Open", ".High", ".Low", ".Close", "" };


        private Dictionary<DateTime, Color> _indicatorIntersectBarColors = new Dictionary<DateTime, Color>();

        #endregion

        /// <summary>
        /// The wireframe height collection.
        /// </summary>
        private readonly List<IndicatorType> wireframeHeightCollection = new List<IndicatorType>
        {
            IndicatorType.IntradayMomentumIndex,
            IndicatorType.MoneyFlowIndex,
            IndicatorType.RelativeStrengthIndex,
            IndicatorType.Aroon,
            IndicatorType.StochasticOscillator,
            IndicatorType.UltimateOscillator,
            IndicatorType.DirectionalMovementSystem,
            IndicatorType.SchaffTrendCycle,
        };
        /// <summary>
        /// The wireframe height collection.
        /// </summary>
        private readonly List<IndicatorType> indicatorHeightTypes1 = new List<IndicatorType>
        {
            IndicatorType.VerticalHorizontalFilter,
        };

        /// <summary>
        /// The wireframe height collection.
        /// </summary>
        private readonly List<IndicatorType> wireframeHeightCollection1 = new List<IndicatorType>
        {
            IndicatorType.AroonOscillator,
            IndicatorType.ChandeMomentumOscillator,
            IndicatorType.StochasticMomentumIndex,
            IndicatorType.ChaikinVolatility,
        };
        /// <summary>
        /// The wireframe height collection.
        /// </summary>
        private readonly List<IndicatorType> wireframeHeightCollection2 = new List<IndicatorType>
        {
            IndicatorType.ChandeForecastOscillator,
            IndicatorType.LinearRegressionRSquared,
        };

        /// <summary>
        /// The wireframe height collection3.
        /// </summary>
        private readonly List<IndicatorType> wireframeHeightCollection3 = new List<IndicatorType>
                                                                              {
                                                                                  IndicatorType.WilliamsPctR,
                                                                              };

        /// <summary>
        /// The indicators.
        /// </summary>
        private readonly ObservableCollection<CustomCalculatedIndicator> _indicators = new ResetNotifyObservableCollection<CustomCalculatedIndicator>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes static members of the <see cref="IndicatorManager"/> class.
        /// </summary>
        static IndicatorManager()
        {
            // Keys are set with the indexer, so registering a type twice replaces the earlier
            // entry instead of throwing. AddIndicator builds each registered class with Activator,
            // passing the manager as the only constructor argument. ValidateParameters finds a
            // static ValidateParameters method on the same class by reflection. A type missing
            // from this map makes AddIndicator throw and makes ValidateParameters return an empty
            // list.
            RegisteredIndicators[IndicatorType.ParabolicSAR] = typeof(ParabolicSAR);
            RegisteredIndicators[IndicatorType.WellesWilderSmoothing] = typeof(WellesWilderSmoothing);
            RegisteredIndicators[IndicatorType.ExponentialMovingAverage] = typeof(ExponentialMovingAverage);
            RegisteredIndicators[IndicatorType.HighLowBands] = typeof(HighLowBands);
            RegisteredIndicators[IndicatorType.MovingAverageEnvelope] = typeof(MovingAverageEnvelope);
            RegisteredIndicators[IndicatorType.SimpleMovingAverage] = typeof(SimpleMovingAverage);
            RegisteredIndicators[IndicatorType.TimeSeriesMovingAverage] = typeof(TimeSeriesMovingAverage);
            RegisteredIndicators[IndicatorType.TriangularMovingAverage] = typeof(TriangularMovingAverage);
            RegisteredIndicators[IndicatorType.VariableMovingAverage] = typeof(VariableMovingAverage);
            RegisteredIndicators[IndicatorType.VIDYA] = typeof(VIDYA);
            RegisteredIndicators[IndicatorType.WeightedMovingAverage] = typeof(WeightedMovingAverage);
            RegisteredIndicators[IndicatorType.AccumulativeSwingIndex] = typeof(AccumulativeSwingIndex);
            RegisteredIndicators[IndicatorType.CommodityChannelIndex] = typeof(CommodityChannelIndex);
            RegisteredIndicators[IndicatorType.ElderForceIndex] = typeof(ElderForceIndex);
            RegisteredIndicators[IndicatorType.GopalakrishnanRangeIndex] = typeof(GopalakrishnanRangeIndex);
            RegisteredIndicators[IndicatorType.IntradayMomentumIndex] = typeof(IntradayMomentumIndex);
            RegisteredIndicators[IndicatorType.MarketFacilitationIndex] = typeof(MarketFacilitationIndex);
            RegisteredIndicators[IndicatorType.MassIndex] = typeof(MassIndex);
            RegisteredIndicators[IndicatorType.MoneyFlowIndex] = typeof(MoneyFlowIndex);
            RegisteredIndicators[IndicatorType.NegativeVolumeIndex] = typeof(NegativeVolumeIndex);
            RegisteredIndicators[IndicatorType.OnBalanceVolume] = typeof(OnBalanceVolume);
            RegisteredIndicators[IndicatorType.PerformanceIndex] = typeof(PerformanceIndex);
            RegisteredIndicators[IndicatorType.PositiveVolumeIndex] = typeof(PositiveVolumeIndex);
            RegisteredIndicators[IndicatorType.RandomWalkIndex] = typeof(RandomWalkIndex);
            RegisteredIndicators[IndicatorType.RelativeStrengthIndex] = typeof(RelativeStrengthIndex);
            RegisteredIndicators[IndicatorType.StochasticMomentumIndex] = typeof(StochasticMomentumIndex);
            RegisteredIndicators[IndicatorType.SwingIndex] = typeof(SwingIndex);
            RegisteredIndicators[IndicatorType.TradeVolumeIndex] = typeof(TradeVolumeIndex);
            RegisteredIndicators[IndicatorType.StochRSI] = typeof(StochRSI);
            RegisteredIndicators[IndicatorType.Aroon] = typeof(Aroon);
            RegisteredIndicators[IndicatorType.ChandelierStops] = typeof(ChandelierStops);
            RegisteredIndicators[IndicatorType.ChandeForecastOscillator] = typeof(ChandeForecastOscillator);
            RegisteredIndicators[IndicatorType.ChandeMomentumOscillator] = typeof(ChandeMomentumOscillator);
            RegisteredIndicators[IndicatorType.DetrendedPriceOscillator] = typeof(DetrendedPriceOscillator);
            RegisteredIndicators[IndicatorType.FractalChaosOscillator] = typeof(FractalChaosOscillator);
            RegisteredIndicators[IndicatorType.KlingerVolumeOscillator] = typeof(KlingerVolumeOscillator);
            RegisteredIndicators[IndicatorType.MACD] = typeof(MACD);
            RegisteredIndicators[IndicatorType.MomentumOscillator] = typeof(MomentumOscillator);
            RegisteredIndicators[IndicatorType.PrettyGoodOscillator] = typeof(PrettyGoodOscillator);
            RegisteredIndicators[IndicatorType.PriceOscillator] = typeof(PriceOscillator);
            RegisteredIndicators[IndicatorType.PrimeNumberOscillator] = typeof(PrimeNumberOscillator);
            RegisteredIndicators[IndicatorType.RainbowOscillator] = typeof(RainbowOscillator);
            RegisteredIndicators[IndicatorType.StandardDeviation] = typeof(StandardDeviation);
            RegisteredIndicators[IndicatorType.StochasticOscillator] = typeof(StochasticOscillator);
            RegisteredIndicators[IndicatorType.UltimateOscillator] = typeof(UltimateOscillator);
            RegisteredIndicators[IndicatorType.VolumeOscillator] = typeof(VolumeOscillator);
            RegisteredIndicators[IndicatorType.WilliamsPctR] = typeof(WilliamsPctR);
            RegisteredIndicators[IndicatorType.ErgodicCandlestickOscillator] = typeof(ErgodicCandlestickOscillator);
            RegisteredIndicators[IndicatorType.BollingerBands] = typeof(BollingerBands);
            RegisteredIndicators[IndicatorType.LinearRegressionForecast] = typeof(LinearRegressionForecast);
            RegisteredIndicators[IndicatorType.LinearRegressionIntercept] = typeof(LinearRegressionIntercept);
            RegisteredIndicators[IndicatorType.LinearRegressionRSquared] = typeof(LinearRegressionRSquared);
            RegisteredIndicators[IndicatorType.LinearRegressionSlope] = typeof(LinearRegressionSlope);
            RegisteredIndicators[IndicatorType.PriceVolumeTrend] = typeof(PriceVolumeTrend);
            RegisteredIndicators[IndicatorType.WeightedClose] = typeof(WeightedClose);
            RegisteredIndicators[IndicatorType.Flipit] = typeof(Flipit);
            RegisteredIndicators[IndicatorType.AroonOscillator] = typeof(AroonOscillator);
            RegisteredIndicators[IndicatorType.CenterOfGravity] = typeof(CenterOfGravity);
            RegisteredIndicators[IndicatorType.ChaikinMoneyFlow] = typeof(ChaikinMoneyFlow);
            RegisteredIndicators[IndicatorType.ChaikinVolatility] = typeof(ChaikinVolatility);
            RegisteredIndicators[IndicatorType.ComparativeRelativeStrength] = typeof(ComparativeRelativeStrength);
            RegisteredIndicators[IndicatorType.CoppockCurve] = typeof(CoppockCurve);
            RegisteredIndicators[IndicatorType.DirectionalMovementSystem] = typeof(DirectionalMovementSystem);
            RegisteredIndicators[IndicatorType.EaseOfMovement] = typeof(EaseOfMovement);
            RegisteredIndicators[IndicatorType.EhlerFisherTransform] = typeof(EhlerFisherTransform);
            RegisteredIndicators[IndicatorType.ElderRayBearPower] = typeof(ElderRayBearPower);
            RegisteredIndicators[IndicatorType.ElderRayBullPower] = typeof(ElderRayBullPower);
            RegisteredIndicators[IndicatorType.ElderThermometer] = typeof(ElderThermometer);
            RegisteredIndicators[IndicatorType.FractalChaosBands] = typeof(FractalChaosBands);
            RegisteredIndicators[IndicatorType.HighMinusLow] = typeof(HighMinusLow);
            RegisteredIndicators[IndicatorType.HistoricalVolatility] = typeof(HistoricalVolatility);
            RegisteredIndicators[IndicatorType.KeltnerChannel] = typeof(KeltnerChannel);
            RegisteredIndicators[IndicatorType.MACDHistogram] = typeof(MACDHistogram);
            RegisteredIndicators[IndicatorType.Median] = typeof(Median);
            RegisteredIndicators[IndicatorType.CIAverage] = typeof(CIAverage);
            RegisteredIndicators[IndicatorType.PriceROC] = typeof(PriceROC);
            RegisteredIndicators[IndicatorType.PrimeNumberBands] = typeof(PrimeNumberBands);
            RegisteredIndicators[IndicatorType.QStick] = typeof(QStick);
            RegisteredIndicators[IndicatorType.RAVI] = typeof(RAVI);
            RegisteredIndicators[IndicatorType.SchaffTrendCycle] = typeof(SchaffTrendCycle);
            RegisteredIndicators[IndicatorType.StollerAverageRangeChannels] = typeof(StollerAverageRangeChannels);
            RegisteredIndicators[IndicatorType.TRIX] = typeof(TRIX);
            RegisteredIndicators[IndicatorType.TrueRange] = typeof(TrueRange);
            RegisteredIndicators[IndicatorType.TwiggsMoneyFlow] = typeof(TwiggsMoneyFlow);
            RegisteredIndicators[IndicatorType.TypicalPrice] = typeof(TypicalPrice);
            RegisteredIndicators[IndicatorType.VerticalHorizontalFilter] = typeof(VerticalHorizontalFilter);
            RegisteredIndicators[IndicatorType.VolumeROC] = typeof(VolumeROC);
            RegisteredIndicators[IndicatorType.WilliamsAccumulationDistribution] = typeof(WilliamsAccumulationDistribution);
            RegisteredIndicators[IndicatorType.Pivot] = typeof(Pivot);
            RegisteredIndicators[IndicatorType.Alligator] = typeof(Alligator);
            RegisteredIndicators[IndicatorType.ATR] = typeof(ATR);
            RegisteredIndicators[IndicatorType.ClassicTargets] = typeof(ClassicTargets);
            RegisteredIndicators[IndicatorType.Encapsulation] = typeof(Encapsulation);
            RegisteredIndicators[IndicatorType.Fractals] = typeof(Fractals);
            RegisteredIndicators[IndicatorType.HeikinAshi] = typeof(HeikinAshi);
            RegisteredIndicators[IndicatorType.T3Tilson] = typeof(T3Tilson);
            RegisteredIndicators[IndicatorType.PaintAtTime] = typeof(PaintAtTime);
            RegisteredIndicators[IndicatorType.CDSTKEngulfing] = typeof(CDSTKEngulfing);
            RegisteredIndicators[IndicatorType.TrendFinder] = typeof(TrendFinder);
            RegisteredIndicators[IndicatorType.VolatilityStop] = typeof(VolatilityStop);
            RegisteredIndicators[IndicatorType.AwesomeOscillator] = typeof(AwesomeOscillator);
            RegisteredIndicators[IndicatorType.DynamicTrio] = typeof(DynamicTrio);
            RegisteredIndicators[IndicatorType.SentimentStrengthLine] = typeof(SentimentStrengthLine);
            RegisteredIndicators[IndicatorType.MicroPriceDetector] = typeof(MicroPriceDetector);
            RegisteredIndicators[IndicatorType.SkyTrader] = typeof(SkyTrader);
            RegisteredIndicators[IndicatorType.SupplyAndDemand] = typeof(SupplyAndDemand);
        }

        #endregion


        /// <summary>
        /// The zoom and scroll subscriptions stay until Cleanup removes them. Indicators is a
        /// read-only view over _indicators, so adds and removals made here show up in it at once.
        /// </summary>
        public IndicatorManager(IChart stockChartX, IBarsSource source, Func<TimeZoneInfo> timeZoneCallback)
        {
            StockChartX = stockChartX;
            BarsSource = source;
            this.timeZoneCallback = timeZoneCallback;
            StockChartX.ChartZoom += OnChartZoom;
            StockChartX.ChartScroll += OnChartScroll;
            Indicators = new ReadOnlyObservableCollection<CustomCalculatedIndicator>(_indicators);
        }

        #region Public Properties

        /// <summary>
        /// Every chart operation in this class goes through this chart: panels, series, line
        /// studies, scales and bar brushes.
        /// </summary>
        internal IChart StockChartX { get; private set; }

        #endregion

        /// <summary>
        /// Raised through OnIndicatorUpdated each time OnIndicatorNewData is called.
        /// </summary>
        public event EventHandler IndicatorUpdated;

        /// <summary>
        /// AddIndicator locks any indicator whose name begins with this prefix.
        /// </summary>
        public string LORRIRIACustomPrefix { get; set; }
        /// <summary>
        /// Handed to every BarsProvider in Run as the source of bars for the calculation.
        /// </summary>
        public IBarsSource BarsSource { get; private set; }

        /// <summary>
        /// Holds parents only. Twin series are reached through each parent's Twins list.
        /// </summary>
        public ReadOnlyObservableCollection<CustomCalculatedIndicator> Indicators { get; private set; }

        /// <summary>
        /// Returns the timestamp at the chart's first visible record index, or null when there is
        /// no chart.
        /// </summary>
        internal DateTime? FirstVisibleDate
        {
            get
            {
                if (StockChartX == null) { return null; }
                var id = StockChartX.FirstVisibleRecord;
                return StockChartX.GetTimestampByIndex(id);
            }
        }

        internal DateTime? LastVisibleDate
        {
            get
            {
                if (StockChartX == null) { return null; }
                // Subtracts one from LastScrollRecord, treating it as one past the last visible
                // record, before reading that record's timestamp.
                var id = StockChartX.LastScrollRecord - 1;
                return StockChartX.GetTimestampByIndex(id);
            }
        }

        internal DateTime? LastRecordDate
        {
            get
            {
                // The RecordCount check keeps RecordCount - 1 from becoming -1 on an empty chart.
                if (StockChartX == null || StockChartX.RecordCount == 0) { return null; }
                return StockChartX.GetTimestampByIndex(StockChartX.RecordCount - 1);
            }
        }

        /// <summary>
        /// Read each time Run builds a selection, so a change here affects only providers that run
        /// after it.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Used by Run only when the indicator's own Periodicity is null.
        /// </summary>
        public EPeriodicity DefaultPeriodicity { get; set; }

        /// <summary>
        /// Used by Run only when the indicator's own Interval is null.
        /// </summary>
        public int DefaultInterval { get; set; }

        private readonly Func<TimeZoneInfo> timeZoneCallback;

        /// <summary>
        /// Calls the callback on every read, so it always returns whatever zone the callback gives
        /// at that moment.
        /// </summary>
        public TimeZoneInfo BarsTimeZone { get { return timeZoneCallback(); } }


        /// <summary>
        /// Each indicator decides for itself how to respond to the new visible range.
        /// FirstVisibleDate and LastVisibleDate expose that range.
        /// </summary>
        private void OnChartScroll(object sender, EventArgs e)
        {
            foreach (var indicator in Indicators)
            {
                indicator.OnVisibleDateChanged();
            }
        }

        /// <summary>
        /// Handled the same way as a scroll: every managed indicator is told that the visible dates
        /// changed.
        /// </summary>
        private void OnChartZoom(object sender, EventArgs e)
        {
            foreach (var indicator in Indicators)
            {
                indicator.OnVisibleDateChanged();
            }
        }

        /// <summary>
        /// To LORRIRIA <see cref="CustomCalculatedIndicator"/> adds standard custom LORRIRIA <see cref="CustomIndicator"/> for drawing by StockChartX.
        /// Populates real <see cref="CustomCalculatedIndicator.WrappedIndicator"/> built-in parameters with default values at first.
        /// If <paramref name="parameters"/> != null then populates real built-in parameters with parameters from <paramref name="parameters"/> resetting default values.
        /// Parameters must have equal length. If they are no equal then error to the log will be written and indicator will be with default parameters.
        /// Determines and sets Y scale of <paramref name="chartPanel"/>.
        /// Adds requested <see cref="CustomCalculatedIndicator"/> to <see cref="Indicators"/> and creates BarsProvider for running calculation.
        /// If indicator is pivot or SDZones, appropriate fields in <see cref="CustomIndicator.WrappedIndicator"/> sets to true.
        /// If indicator is ichimoku cloud, creates and apply paint helper instance to wrapped indicator and all twins.
        /// </summary>
        /// <param name="type">Requested indicator type.</param>
        /// <param name="name">Requested indicator name.</param>
        /// <param name="chartPanel">Requested panel to attach.</param>
        /// <param name="parameters">Indicator built-in parameters.</param>
        /// <param name="restored">If this indicator is being restored after reboot.</param>
        /// <returns>Specialized indicator object</returns>
        public CustomCalculatedIndicator AddIndicator(IndicatorType type, string name = null, ChartPanel chartPanel = null,
                                                      EPeriodicity? periodicity = null, int? interval = null,
                                                      List<object> parameters = null,
                                                      List<IndicatorLineProperty> lines = null, TimeZoneInfo timeZoneInfo = null, bool restored = true)
        {

            // Only panel 0 gets the paint hook. The handler is removed before it is added, so
            // calling AddIndicator many times still leaves a single subscription and the colors
            // are not merged twice per paint.
            var panel1 = StockChartX.GetPanelByIndex(0);
            if (panel1 != null)
            {
                panel1.BeforPanelPaintedEvent -= PanelOnBeforPanelPaintedEvent;
                panel1.BeforPanelPaintedEvent += PanelOnBeforPanelPaintedEvent;
            }
            // Thrown before any series is created. The paint hook above is already in place at
            // this point.
            if (!RegisteredIndicators.ContainsKey(type)) { throw new Exception("Indicator not found"); }
            // The registered class must derive from CustomCalculatedIndicator and have a
            // constructor that takes this manager.
            var parentIndicator = Activator.CreateInstance(RegisteredIndicators[type], this) as CustomCalculatedIndicator;

            parentIndicator.AppTimeZone = timeZoneInfo;
            parentIndicator.Periodicity = periodicity;
            parentIndicator.Interval = interval;
            var indicatorName = name;
            // With no requested name, the type's standard display name is used.
            // GetIndicatorUniqueName then adds a "-n" suffix. For example, the first RSI-style
            // name gets "Name-" and the next one "Name-1".
            if (string.IsNullOrEmpty(indicatorName)) { indicatorName = StockChartX_IndicatorsParameters.GetIndicatorName(type); }
            var inputName = GetIndicatorUniqueName(indicatorName);
            // The overlay test uses the type's standard name, not the caller's name. A renamed
            // overlay therefore still goes to the main panel, and a renamed oscillator still gets
            // a new panel.
            var panel = chartPanel ?? GetPanelByIndicator(StockChartX_IndicatorsParameters.GetIndicatorName(type));
            // The fixed scale is applied only when the chosen panel has no series yet. A panel
            // that already holds price data is reset to automatic scaling.
            ApplyPanelFixedHeightForIndicator(panel, type);
            if (type == IndicatorType.Alligator)
            {
                // The Alligator gets three decimal places on its Y axis, whatever scale was set
                // above.
                panel.YAxisScalePrecision = 3;
            }

            if (type == IndicatorType.ATR && StockChartX.PanelsCount > 0)
            {
                // ATR copies the main panel's precision so its values read in the same units as
                // prices. The PanelsCount check keeps GetPanelByIndex(0) from running on a chart
                // with no panels.
                panel.YAxisScalePrecision = StockChartX.GetPanelByIndex(0).YAxisScalePrecision;
            }

            // The chart draws a generic Custom series. The computed values come from
            // parentIndicator. If the chart does not return a CustomIndicator, nothing is added or
            // run, but the panel scale and precision set above stay as they are.
            parentIndicator.WrappedIndicator = StockChartX.AddIndicator(IndicatorType.Custom, inputName, panel, false) as ModulusFE.Indicators.CustomIndicator;
            if (parentIndicator.WrappedIndicator == null) { return null; }
            parentIndicator.WrappedIndicator.IsPivot = parentIndicator.IndicatorType == IndicatorType.Pivot;
            parentIndicator.WrappedIndicator.IsSupplyAndDemand = parentIndicator.IndicatorType == IndicatorType.SupplyAndDemand;
            // Defaults are added in definition order. logMessage later sets values by index, so
            // the positions in this list decide which supplied value goes to which parameter.
            var indicatorParameters = StockChartX_IndicatorsParameters.GetIndicatorParameters(parentIndicator.IndicatorType);
            foreach (var parameter in indicatorParameters)
            {
                parentIndicator.WrappedIndicator.AddParameter(parameter.Name, parameter.ParameterType, parameter.DefaultValue, parameter.ValueType);
            }
            parentIndicator.WrappedIndicator.Restored = restored;
            if (parameters != null)
            {
                // When the counts differ, the defaults are passed through logMessage rather than
                // skipped. Bar-source and symbol parameters are still rewritten to the current
                // chart symbol. The caller's values are then reported as an error.
                if (indicatorParameters.Count != parameters.Count)
                {
                    logMessage(
                        parentIndicator,
                        indicatorParameters.Select(item => item.DefaultValue).ToList());
                    // Format slots: {0} is the definition list, {1} is the supplied values, {2} is
                    // the unique name, {3} is the type, and {4} is a line break.
                    Logger.Error(string.Format("{0} ! = {1}{4}Indicator{4}'{2}  {3}'{4}has incorrect number of parameters. Default built-in parameters will be applied to indicator.",
                                               string.Join(",", indicatorParameters),
                                               string.Join(",", parameters),
                                               Environment.NewLine,
                                               inputName,
                                               parentIndicator.IndicatorType
                                     ));
                }
                else
                {
                    // Counts match, so each supplied value is applied at the same index as its
                    // definition.
                    logMessage(parentIndicator, parameters);
                }
            }

            // Each series defined with a custom color gets its own chart series on the same panel,
            // named "<parent>-<series>". That is the pattern GetSeriesProperties searches for. Its
            // only parameter is "Decimal places", set to 0.
            foreach (var indicator in SeriesDefinition.GetDefinedSeries(parentIndicator.IndicatorType).Where(series => series.IsCustomColor))
            {
                var ind = StockChartX.AddIndicator(IndicatorType.Custom, parentIndicator.Name + "-" + indicator.Name, panel, false) as ModulusFE.Indicators.CustomIndicator;
                ind.AddParameter("Decimal places", ParameterType.Numeric, 0, typeof(int));
                ind.IsPivot = parentIndicator.IndicatorType == IndicatorType.Pivot;
                ind.IsSupplyAndDemand = parentIndicator.IndicatorType == IndicatorType.SupplyAndDemand;
                // Twins are appended in series-definition order. The SkyTrader block below depends
                // on that order for indexes 3 and 4.
                parentIndicator.Twins.Add(new CustomIndicator { WrappedIndicator = ind });
            }
            {
                IchimokuCloudPaintHelper ichimokuCloudPaintHelper = null;
                // Applies only when a SkyTrader has exactly five twins. One shared helper is built
                // from the main series and twins 3 and 4. It is then assigned to every twin, and
                // every twin is flagged as Ichimoku. The main series is not assigned the helper in
                // this loop.
                if (parentIndicator.IndicatorType == IndicatorType.SkyTrader && parentIndicator.Twins.Count == 5)
                {
                    ichimokuCloudPaintHelper = new IchimokuCloudPaintHelper(
                     parentIndicator.WrappedIndicator,
                     parentIndicator.Twins[3].WrappedIndicator,
                     parentIndicator.Twins[4].WrappedIndicator
                     );
                    foreach (var ind in parentIndicator.Twins)
                    {
                        ind.WrappedIndicator.IchimokuCloudPaintHelper = ichimokuCloudPaintHelper;
                        ind.WrappedIndicator.IsIchimoku = true;
                    }
                }
                // Each requested level becomes a non-saveable, non-selectable horizontal line on
                // the indicator's panel. The PlotName is written back onto the caller's line
                // object, and RemoveIndicator later deletes the line by that name.
                if (lines != null)
                {


                    foreach (var line in lines)
                    {
                        line.PlotName = "IND-" + parentIndicator.Name + "-" + line.Name;
                        // If the chart does not create the study, the line is skipped and not
                        // recorded in Lines, so removal never looks for it.
                        var study = StockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.HorizontalLine, line.PlotName, new SolidColorBrush(line.Color), panel.Index);
                        if (study != null)
                        {
                            study.StrokeType = line.Style;
                            study.StrokeThickness = line.Show ? line.Thickness : 0;
                            // Both ends of the line are set to line.Value, which keeps it
                            // horizontal at that level.
                            study.SetXYValues(0, line.Value, 0, line.Value);
                            study.IsSaveable = false;
                            study.Selectable = false;
                            // A hidden line gets zero thickness and a transparent stroke, so it is
                            // kept but not seen.
                            if (!line.Show)
                            {
                                study.Stroke = Brushes.Transparent;
                            }
                            parentIndicator.Lines.Add(new IndicatorLineProperty(line));
                        }
                    }
                }
                // LORRIRIACustomPrefix must be set before indicators are added, because StartsWith
                // throws on a null prefix.
                if (parentIndicator.Name.StartsWith(LORRIRIACustomPrefix))
                { parentIndicator.IsLocked = true; }
                // Adding to the collection before the provider starts means the paint handler and
                // name lookups can see the indicator as soon as results arrive.
                _indicators.Add(parentIndicator);
                var provider = new BarsProvider(StockChartX, parentIndicator);
                // Tag must hold this BarsProvider. RemoveIndicator, Cleanup and
                // IndicatorUpdateRequired cast Tag back to BarsProvider.
                parentIndicator.Tag = provider;
                // Starts computing over the chart's current record count, using the indicator's
                // periodicity and interval or the manager's defaults.
                Run(provider);
                return parentIndicator;
            }
        }

        /// <summary>
        /// The apply panel fixed height for indicator.
        /// </summary>
        /// <param name="pnl">
        /// The panel.
        /// </param>
        /// <param name="indType">
        /// The indicator type.
        /// </param>
        public void ApplyPanelFixedHeightForIndicator(ChartPanel pnl, IndicatorType indType)
        {
            // A null panel is ignored. The lists are checked in a fixed order and the first match
            // sets the range. For example, RSI gets 0 to 100 with 2 decimals, the Vertical
            // Horizontal Filter gets 0 to 1 with 6 decimals, and Williams %R gets -100 to 0.
            if (pnl == null) { return; }
            // Only an empty panel takes a fixed range. A panel that already has series, such as
            // the main price panel, is reset to automatic scaling so the new series cannot
            // override it.
            if (pnl.SeriesCount == 0)
            {
                if (this.wireframeHeightCollection.Contains(indType))
                {
                    SetYScale(pnl, 0.0, 100.0);
                }
                else if (this.wireframeHeightCollection1.Contains(indType))
                {
                    SetYScale(pnl, -100.0, 100.0);
                }
                else if (this.indicatorHeightTypes1.Contains(indType))
                {
                    SetYScale(pnl, 0.0, 1.0, 6);
                }
                else if (this.wireframeHeightCollection2.Contains(indType))
                {
                    SetYScale(pnl, -1.0, 1.0, 6);
                }
                else if (this.wireframeHeightCollection3.Contains(indType))
                {
                    SetYScale(pnl, -100, 0.0);
                }
                else
                {
                    // Types in none of the lists get automatic scaling, even on an empty panel.
                    pnl.ResetYScale();
                }
            }
            else
                pnl.ResetYScale();
        }

        /// <summary>
        /// Takes the range as (min, max) but passes it to the chart as (max, min). It also sets the
        /// label precision and sets DraggingLock on the panel.
        /// </summary>
        private void SetYScale(ChartPanel pnl, double x0, double x1, int scalePrecision = 2)
        {
            StockChartX.SetYScale(pnl.Index, x1, x0);
            pnl.YAxisScalePrecision = scalePrecision;
            pnl.DraggingLock = true;
        }

        /// <summary>
        /// Runs before panel 0 paints. It clears the shades on every panel, merges the bar colors
        /// of all displayed indicators into one map, re-applies each indicator's shades to its own
        /// panel, and then brushes the bars. When two indicators color the same timestamp, the one
        /// later in Indicators wins.
        /// </summary>
        private void PanelOnBeforPanelPaintedEvent(object sender, EventArgs e)
        {
            foreach (var panel in StockChartX.PanelsCollection)
            {
                panel.ClearPanelShade();
            }

            Dictionary<DateTime, Color> newIndicatorBarColors = new Dictionary<DateTime, Color>();

            foreach (var indicator in Indicators)
            {
                if (indicator.WrappedIndicator != null && indicator.WrappedIndicator.DisplayIndicator)
                {
                    Dictionary<DateTime, Color> barColors = indicator.BarColors;
                    bool lockTaken = false;
                    Dictionary<DateTime, Color> barColorsCopy;
                    try
                    {
                        // The lockTaken pattern releases the monitor only if it was actually
                        // acquired. The dictionary is copied while the lock is held, so the loops
                        // below work on a snapshot and do not hold the lock while painting.
                        Monitor.Enter(barColors, ref lockTaken);
                        barColorsCopy = new Dictionary<DateTime, Color>(indicator.BarColors);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(barColors);
                    }

                    foreach (var series in barColorsCopy)
                    {
                        newIndicatorBarColors[series.Key] = series.Value;
                    }

                    List<ModulusFE.PanelShadeItem> colors = indicator.ShadeColors;

                    List<PanelShadeItem> shadeColorsCopy;
                    lockTaken = false;
                    try
                    {
                        // Same snapshot pattern for the shade list, taken under the list's own
                        // monitor.
                        Monitor.Enter(colors, ref lockTaken);
                        shadeColorsCopy = new List<ModulusFE.PanelShadeItem>(indicator.ShadeColors);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(colors);
                    }


                    // An indicator whose series has no panel keeps its shades out of the drawing.
                    // Each shade is keyed "Test" plus its index, so equal indexes from different
                    // indicators share a key.
                    if (indicator.WrappedIndicator.Panel != null)
                    {
                        shadeColorsCopy.ForEach(item => indicator.WrappedIndicator.Panel.SetShade("Test" + item.Index, item.StartDate, item.EndDate, item.Color));
                    }
                }
            }

            // Bars with no entry in the merged map are not brushed here.
            foreach (var barColor in newIndicatorBarColors)
            {
                StockChartX.BarBrush(barColor.Key, new SolidColorBrush(barColor.Value));
            }
        }

        /// <summary>
        /// Builds the same merged timestamp-to-color map as the paint handler, using lock instead
        /// of Monitor.Enter. It returns a new dictionary each time, empty when there are no
        /// indicators, and later indicators overwrite earlier ones on the same timestamp.
        /// </summary>
        public Dictionary<DateTime, Color> IndicatorBarColors
        {
            get
            {
                if (Indicators.Count == 0)
                {
                    return new Dictionary<DateTime, Color>();
                }
                else
                {
                    Dictionary<DateTime, Color> colors = new Dictionary<DateTime, Color>();

                    foreach (CustomCalculatedIndicator indicator in Indicators)
                    {
                        if (indicator.WrappedIndicator != null && indicator.WrappedIndicator.DisplayIndicator)
                        {
                            Dictionary<DateTime, Color> colorsToAdd;
                            lock (indicator.BarColors)
                            {
                                Dictionary<DateTime, Color> copy = new Dictionary<DateTime, Color>(indicator.BarColors);
                                colorsToAdd = new Dictionary<DateTime, Color>(copy);
                            }
                            foreach (var color in colorsToAdd)
                            {
                                colors[color.Key] = color.Value;
                            }
                        }
                    }

                    return colors;
                }
            }
        }

        /// <summary>
        /// Sets parameters on the wrapped series by position. parameters must have at least as many
        /// items as the definition list. Ordinary values are set as given, and IndicatorType-valued
        /// ones are cast first. Bar-source parameters are rewritten relative to the chart's current
        /// symbol. A return in the source branch stops all remaining parameters, not just the
        /// current one.
        /// </summary>
        private void logMessage(CustomCalculatedIndicator indicator, List<object> parameters)
        {
            var indicatorParameters = StockChartX_IndicatorsParameters.GetIndicatorParameters(indicator.IndicatorType);
            for (int i = 0; i < indicatorParameters.Count; i++)
            {
                if (!LorririaBarsSourceParameterTypes.Contains(indicatorParameters[i].ParameterType))
                {
                    if (indicatorParameters[i].ValueType == typeof(IndicatorType))
                    {
                        // The cast requires the supplied object to unbox as an IndicatorType.
                        var enumValue = (IndicatorType)parameters[i];
                        indicator.WrappedIndicator.SetParameterValue(i, enumValue);
                    }
                    else
                    {
                        indicator.WrappedIndicator.SetParameterValue(i, parameters[i]);
                    }
                    continue;
                }


                switch (indicatorParameters[i].ParameterType)
                {
                    case ParameterType.ViewLineBidBarsSource:
                    case ParameterType.ViewLineBidOpenBarsSource:
                    case ParameterType.ViewLineBidHighBarsSource:
                    case ParameterType.ViewLineBidLowBarsSource:
                    case ParameterType.ViewLineBidCloseBarsSource:
                        // A chart symbol that contains "_" counts as combined. In that case a
                        // value needs more than one underscore to count as naming a provider. On a
                        // plain symbol, one underscore is enough.
                        var value = parameters[i].ToString();
                        var isCombinedIndicator = StockChartX.Symbol.IndexOf("_", StringComparison.InvariantCultureIgnoreCase) > -1;
                        var hasProviderSymbol = !(value.IndexOf("_", StringComparison.InvariantCultureIgnoreCase) == -1);
                        if (hasProviderSymbol && isCombinedIndicator)
                        {
                            hasProviderSymbol = value.Count(c => c == '_') > 1;
                        }

                        if (!hasProviderSymbol)
                        {
                            // Takes the first suffix the value ends with. "" comes last and is
                            // matched by any string. For example, with chart symbol "AB",
                            // "AB.Close" matches ".Close" and becomes "AB_.Close".
                            var suffix = _lorririaSourcesSuffixes.FirstOrDefault(s => value.EndsWith(s));
                            if (suffix == null)
                            {
                                Logger.Warn("Unexpected lorriria bar source. Unable to apply it.");
                                // Leaves the method, so parameters after this index keep their
                                // defaults.
                                return;
                            }
                            value = StockChartX.Symbol + "_" + suffix;
                            indicator.WrappedIndicator.SetParameterValue(i, value);
                            continue;
                        }

                        if (!isCombinedIndicator)
                        {
                            // On a non-combined chart, a provider value must split on '.' into
                            // exactly two parts. For example, with chart symbol "AB", "P_X.High"
                            // becomes "AB_High". On a combined chart, the value is kept unchanged.
                            var ar = value.Split(new[] { '.' });
                            if (ar.Length != 2)
                            {
                                Logger.Warn("This provider for indicator is not supported yet: " + value);
                                // Same early exit: later parameters are left at their defaults.
                                return;
                            }
                            value = StockChartX.Symbol + "_" + ar[1];
                        }
                        indicator.WrappedIndicator.SetParameterValue(i, value);
                        break;
                    case ParameterType.SymbolSelectionBox:
                        // The symbol box always takes the chart's current symbol and ignores the
                        // supplied value.
                        indicator.WrappedIndicator.SetParameterValue(i, StockChartX.Symbol);
                        break;
                }
            }
        }

        #region Methods

        /// <summary>
        /// Checked whether indicator is overlay.
        /// It can be applied to main panel on the chart.
        /// </summary>
        /// <param name="name">
        /// The indicator name.
        /// </param>
        /// <returns>
        /// True if <paramref name="name"/> starts with a known overlay name, false overwise.
        /// </returns>
        public static bool IsOverlay(string name)
        {

            // Matching is by name prefix, so one entry covers several names. For example, "Simple"
            // covers every simple moving average. The Chande oscillators and R-Squared are not
            // overlays: they get their own panels and the fixed scales that AddIndicator gives them.
            return new[]
                {
                    "Parabolic","Wells","Exp","High Low Bands","Envelope","Simple","Time Series","Triangular","Variable Moving","VIDYA","Weighted","Bollinger",
                    "Linear Regression Forecast","Linear Regression Intercept","Linear Regression Slope","Rainbow","Chandelier","High-Minus","Weighted Close","Flipit",
                }
                .Any(name.StartsWith);
        }

        /// <summary>
        /// Returns <see cref="ChartPanel"/> according to standard indicator approach.
        /// If <param name="name">indicator</param> is overlay then returns first panel on the chart,
        /// otherwise, new <see cref="ChartPanel"/> will be created and returned.
        /// </summary>
        /// <param name="name">
        /// The name of requested indicator.
        /// </param>
        /// <returns>
        /// The <see cref="ChartPanel"/> instance in which indicator should be plotted.
        /// </returns>
        private ChartPanel GetPanelByIndicator(string name)
        {
            // First() throws if the chart has no panels. An overlay returns the main panel. Any
            // other indicator gets a new panel with the main panel's background. If AddChartPanel
            // returns null, the indicator falls back to the main panel.
            var panel = StockChartX.PanelsCollection.First();
            if (IsOverlay(name)) { return panel; }
            var newPanel = StockChartX.AddChartPanel();
            if (newPanel != null)
            {
                panel = newPanel;
                panel.Background = StockChartX.PanelsCollection.First().Background;
            }
            return panel;
        }

        /// <summary>
        /// The get indicator unique name.
        /// </summary>
        /// <param name="requestedName">
        /// The requested name.
        /// </param>
        /// <returns>
        /// The <see>
        ///         <cref>string</cref>
        ///     </see> .
        /// </returns>
        internal string GetIndicatorUniqueName(string requestedName)
        {
            // Takes the text after the last '-' of each chart series whose name contains
            // requestedName, treating an empty tail as "0". It then picks the smallest
            // non-negative number not in use. With no matches the result is "Name-". If "Name-"
            // exists it is "Name-1", then "Name-2". Because matching is by substring, twin names
            // such as "Name-1-Signal" also add their tails.
            var names = StockChartX.IndicatorsCollection.Where(i => i.Name.Contains(requestedName)).Select(n => n.Name).Select(s => s.Split('-').Last()).Select(s => s == string.Empty ? "0" : s).ToList();
            int score = 0;
            while (names.Contains(score.ToString()))
                score++;
            return (requestedName + "-" + (score == 0 ? string.Empty : score.ToString())).Trim();
        }

        /// <summary>
        /// A null indicator is ignored. The order is: notify the indicator, drop it from the
        /// collection (so the paint handler stops merging it), stop its provider, and remove the
        /// parent and twin series. It then resets the draw helpers and removes the horizontal lines
        /// by their PlotName.
        /// </summary>
        public void RemoveIndicator(CustomCalculatedIndicator parentIndicator)
        {
            if (parentIndicator == null)
                return;

            parentIndicator.OnRemoving();
            _indicators.Remove(parentIndicator);
            ((BarsProvider)parentIndicator.Tag).Stop();
            StockChartX.RemoveSeries(parentIndicator.Name);
            foreach (var child in parentIndicator.Twins)
            {
                // Only twins carry the shared Ichimoku helper, so it is reset through them before
                // their series are removed.
                if (child.WrappedIndicator.IchimokuCloudPaintHelper != null)
                {
                    child.WrappedIndicator.IchimokuCloudPaintHelper.FullReset();
                }
                StockChartX.RemoveSeries(child.Name);
            }
            parentIndicator.WrappedIndicator.FullResetFillArea();
            parentIndicator.WrappedIndicator.FullResetCustomDrawHelper();
            parentIndicator.WrappedIndicator.FullResetSDDrawHelper();
            foreach (var twin in parentIndicator.Twins)
            {
                twin.WrappedIndicator.FullResetFillArea();
                twin.WrappedIndicator.FullResetCustomDrawHelper();
            }
            foreach (var line in parentIndicator.Lines)
            {
                StockChartX.RemoveObject(line.PlotName);
            }
        }

        /// <summary>
        /// Unlike GetParentIndicatorByName, an unknown name throws here instead of returning null.
        /// </summary>
        public void RemoveIndicator(string parentIndicatorName)
        {
            var indicator = Indicators.FirstOrDefault(i => i.Name == parentIndicatorName);
            if (indicator == null) { throw new Exception(); }
            RemoveIndicator(indicator);
        }

        public void RemoveAllIndicators()
        {
            // Enumerates a copy, because RemoveIndicator changes _indicators. Enumerating the live
            // view while it changes would throw InvalidOperationException.
            foreach (var item in Indicators.ToList())
            {
                RemoveIndicator(item);
            }
        }

        /// <summary>
        /// Searches parents only. Returns null if no parent has this exact name.
        /// </summary>
        public CustomCalculatedIndicator GetParentIndicatorByName(string name)
        {
            return Indicators.FirstOrDefault(indicator => indicator.Name == name);
        }

        /// <summary>
        /// Builds a fresh selection on each call, so the bar count follows the chart's RecordCount
        /// at that moment. For example, with Periodicity null and DefaultPeriodicity set, the
        /// default is used.
        /// </summary>
        public void Run(BarsProvider provider)
        {
            var periodicity = provider.Indicator.Periodicity;
            var interval = provider.Indicator.Interval;
            var selection = new ChartSelection { Symbol = Symbol, Periodicity = periodicity ?? DefaultPeriodicity, Interval = interval ?? DefaultInterval, BarsAmount = StockChartX.RecordCount };
            provider.Run(BarsSource, selection);
        }

        /// <summary>
        /// Searches under the lock on _indicators, checking each parent before its twins. The first
        /// exact name match wins, and null means nothing matched.
        /// </summary>
        public CustomIndicator GetIndicatorByName(string name)
        {
            lock (_indicators)
            {
                foreach (CustomCalculatedIndicator ind in Indicators)
                {
                    if (ind.Name.Equals(name))
                    {
                        return ind;
                    }
                    foreach (CustomIndicator indTwin in ind.Twins)
                    {
                        if (indTwin.Name.Equals(name))
                        {
                            return indTwin;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Calls the registered class's static ValidateParameters method by reflection. Any
        /// exception, such as an unregistered type, a missing method or an error thrown inside the
        /// method, returns an empty list, so an empty result can also mean nothing was checked. A
        /// return value that is not a List&lt;string&gt; comes back as null.
        /// </summary>
        public static List<string> ValidateParameters(IndicatorType type, List<object> parameters, int valuesAmount)
        {
            try
            {
                return RegisteredIndicators[type].GetMethod("ValidateParameters").Invoke(null, new object[] { parameters, valuesAmount }) as List<string>;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Looks up the chart series by exact name and returns an empty list if it is missing. The
        /// entry for each extra series carries its series name, and that name is resolved against
        /// the chart by the same "&lt;name&gt;-&lt;series&gt;" pattern used when twins are created.
        /// </summary>
        public List<AtsIndicaroeSaveItem> GetSeriesProperties(string name)
        {
            List<AtsIndicaroeSaveItem> result = new List<AtsIndicaroeSaveItem>();
            Indicator mainInd = StockChartX.IndicatorsCollection.FirstOrDefault(item => item.Name.Equals(name));
            if (mainInd == null)
            {
                return result;
            }
            AtsIndicaroeSaveItem mainItem;
            // The main series always comes first, with an empty name. Each extra series follows
            // only if a chart series named "<name>-<series>" exists, so the list may be shorter
            // than the definition. Thickness is truncated, so 1.5 is saved as 1.
            result.Add(mainItem = new AtsIndicaroeSaveItem
            {
                Color = mainInd.StrokeColor,
                Style = mainInd.StrokePattern,
                Thickness = (int)mainInd.StrokeThickness,
                CustomDrawTypeIndex = mainInd.CustomDrawTypeIndex,
                DrawType = mainInd.DrawType,
                DisplayType = mainInd.DisplayType,
                ShadeOpacity = mainInd.ShadePanelOpacity,
                FillAreaOpacity = mainInd.FillAreaOpacity,
                Name = string.Empty
            });
            // For supply-and-demand series, the up and down colors are saved only when set. The
            // active-zone opacity is cast to byte, and the expired-zone opacity reuses the
            // fill-area opacity.
            if (mainInd.IsSupplyAndDemand)
            {
                if (mainInd.UpColor.HasValue)
                {
                    mainItem.DemandColor = mainInd.UpColor.Value;
                }
                if (mainInd.DownColor.HasValue)
                {
                    mainItem.SupplyColor = mainInd.DownColor.Value;
                }
                mainItem.SDActiveZoneOpacity = (byte)mainInd.Opacity;
                mainItem.SDExpiredZoneOpacity = mainInd.FillAreaOpacity;
            }
            List<string> seriesNames = new List<string>();
            // TryGetValue replaces the empty list. A type with no series entry returns only the
            // main item.
            if (!SeriesDefinition.Series.TryGetValue(mainInd.IndicatorType, out seriesNames))
            {
                return result;
            }
            foreach (var seriesName in seriesNames)
            {
                var ind =
                    StockChartX.IndicatorsCollection.FirstOrDefault(item => item.Name.Equals(string.Format("{0}-{1}", name, seriesName).Trim()));
                if (ind != null)
                {
                    result.Add(new AtsIndicaroeSaveItem
                    {
                        Color = ind.StrokeColor,
                        Style = ind.StrokePattern,
                        Thickness = (int)ind.StrokeThickness,
                        CustomDrawTypeIndex = ind.CustomDrawTypeIndex,
                        DrawType = ind.DrawType,
                        DisplayType = ind.DisplayType,
                        ShadeOpacity = ind.ShadePanelOpacity,
                        FillAreaOpacity = ind.FillAreaOpacity,
                        Name = seriesName,
                    });
                }
            }
            return result;
        }

        public void BeginInvokeInUi(Action<IChart> action)
        {
            // Queues the action on the chart's own thread and returns without waiting for it to
            // run.
            StockChartX.BeginInvoke(() => action(StockChartX));
        }

        public void SeriesPropertiesChanged(string key)
        {
            // The key may name a parent or one of its twins. Either way the owning parent is
            // notified with that key, and an unknown key is ignored.
            var mainInd = Indicators.FirstOrDefault(ind => ind.Name == key || ind.Twins.Any(i => i.Name == key));
            if (mainInd == null) { return; }
            mainInd.OnSeriesPropertiesChanged(key);
        }

        public void Cleanup()
        {
            // Stops every provider but leaves the indicators in the collection and on the chart.
            // Each Tag must be a BarsProvider, or the cast throws.
            StockChartX.ChartZoom -= OnChartZoom;
            StockChartX.ChartScroll -= OnChartScroll;
            foreach (var item in _indicators.Select(item => item.Tag).Cast<BarsProvider>())
            {
                item.Stop();
            }
        }

        #endregion

        public void OnIndicatorNewData()
        {
            // Lets outside code, such as the calculations, raise IndicatorUpdated without access
            // to the protected raiser.
            OnIndicatorUpdated();
        }


        protected virtual void OnIndicatorUpdated()
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invoke.
            EventHandler handler = this.IndicatorUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }


        public bool IsIndicatorExists(CustomIndicator indicator)
        {
            // True only when the indicator is in this manager's collection and the chart still has
            // a series with the same SeriesIndex.
            return _indicators.Contains(indicator) && StockChartX.IndicatorsCollection.Any(ind => indicator.WrappedIndicator.SeriesIndex == ind.SeriesIndex);
        }

        internal void IndicatorUpdateRequired(CustomCalculatedIndicator calculatedIndicator)
        {
            // Re-runs the indicator's existing provider with a new selection, picking up the
            // current record count and any changed periodicity or interval.
            Run((BarsProvider)calculatedIndicator.Tag);
        }

        public List<CustomIndicator> GetIndicatorsSeries()
        {
            // Returns a flat list in which each parent is followed directly by its twins, in Twins
            // order.
            List<CustomIndicator> indicators = new List<CustomIndicator>();
            foreach (CustomCalculatedIndicator calculatedInd in Indicators)
            {
                indicators.Add(calculatedInd);
                foreach (CustomIndicator twin in calculatedInd.Twins)
                {
                    indicators.Add(twin);
                }
            }
            return indicators;
        }
    }
}
