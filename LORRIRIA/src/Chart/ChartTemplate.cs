/*
 * Holds a chart's saved look and state, reads it from a live chart and writes it back.
 * GetStockChartTemplate reads colours, settings, indicator states, panel height fractions, a
 * drawings buffer and the scroll position from an IChart into this object. A ChartTemplateItems
 * flag turns each of those groups on or off. SetStockChartTemplate applies settings and colours at
 * once, then applies indicators, drawings and the view either straight away or, on an empty chart,
 * from a pool thread that waits for records and posts back with BeginInvoke. Before indicators
 * reach the restore callback, IndicatorsVersionCompatibility rewrites their parameter lists
 * according to the Version the template was saved with. Most property setters return early on an
 * unchanged value and otherwise raise PropertyChanged, so listeners hear only real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Xml.Serialization;
using JetBrains.Annotations;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.PropertyGrid;
using NLog;

using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using static ModulusFE.StockChartX;

namespace LORRIRIA.Chart {
    /// <summary>
    /// One instance carries both display settings and captured chart state. Public properties and
    /// fields hold the values. Private Get* methods fill them from a chart, and Set* methods push
    /// them back.
    /// </summary>
    [Serializable]
    [DisplayName("Chart Template")]
    public class ChartTemplate : INotifyPropertyChanged, IDeepClone<ChartTemplate> {
        /// <summary>
        /// These names are passed to VisibleCategory on the properties below, which places each
        /// property in the Chart, Trading, Tool or Price Style group.
        /// </summary>
        public const string ChartCategory = "Chart Category";
        public const string TradingCategory = "Trading Category";
        public const string ToolCategory = "Tool Category";
        public const string PriceStyleCategory = "Price Style Category";

        /// <summary>
        /// The list is kept sorted by version key; each entry holds the messages for that version.
        /// </summary>
        public static SortedList<Version, List<string>> BreakingChanges = new SortedList<Version, List<string>>() {
            {new Version(1, 0, 0, 29), new List<string> {"Trend Line Extended state might not be properly restored", "Chart drawing position might not be restored property because of history changes (filtering regular sessions)"}}
        };

        /// <summary>
        /// Used only in GetStockChartColors, to log a failure while reading the volume series
        /// colour.
        /// </summary>
        private Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Initialised here rather than in the constructor. A new template therefore starts with a
        /// black ruler line until RulerLineColor is set or read from the chart.
        /// </summary>
        private Color _rulerLineColor = Colors.Black;

        /// <summary>
        /// Sets the defaults for a new template. Every list and style object is created here, so
        /// later code can append to them or clone them without null checks. The property setters
        /// already run in this constructor, but no one can have subscribed to PropertyChanged yet,
        /// so no events are heard.
        /// </summary>
        public ChartTemplate() {
            // A new template is stamped with the running version, so
            // IndicatorsVersionCompatibility treats its indicators as already current.
            Version = ucChart.CurrentVersion;
            // Starts empty because GetStockChartIndicators only appends to this list.
            Indicators = new List<IndicatorSaveItem>();
            ATSSymbols = new List<ATSSymbolsWrapper>();
            // Starts empty because GetPanelsSize only appends. SetPanelsSize compares its count
            // with the chart's panel count.
            PanelsRelativeHeight = new List<double>();
            PriceStyleSettings = new PriceStyleSettings();
            BarUp = Colors.White;
            BarUpOutline = Colors.Blue;
            BarDown = Colors.Blue;
            BarDownOutline = Colors.Blue;
            Grid = Colors.SlateGray;
            PanelBackgroundTop = Colors.MistyRose;
            VolumeLine = BarUp;
            VolumeLine = Colors.Green;
            InfoBox = Colors.Cornsilk;
            CrossHairs = Colors.Black;
            InfoPanel = Colors.Black;
            InfoPanelBackground = Colors.LightBlue;
            AxisColor = Colors.Cornsilk;
            PanelBackgroundBottom = Colors.White;
            PanelBackgroundTop = Colors.White;
            PostMarketColor = Colors.Cyan;
            XGridStyle = ChartAxisStyle.Dash;
            YGridStyle = ChartAxisStyle.Dash;
            // Symbol is the default tick size choice. It is passed back to the restore callback as
            // TickSize.
            TickSize = EConfigurablePipSize.Symbol;
            ZoomScroll = true;
            AnchorObjects = true;
            // An empty save item. SetStockChartDrawings returns without loading anything while the
            // item's buffer is null or empty.
            Drawings = new DrawingSaveItem();
            // Goes through the Bars setter. _bars starts at 0, so 500 is stored, and it lies
            // inside the 5..10000 clamp.
            Bars = 500;

            // Gap is handed to the restore callback as IsGap.
            Gap = true;
            // An empty Id until GetStockChartTemplate copies restoreSettings.Id in.
            Id = string.Empty;

            // No extra empty bars on the right until GetStockChartTemplate reads RightExtraBars
            // from a chart.
            ExtraBars = 0;
            // -1 marks the view as not captured, and restoring the view skips it.
            VisibleRecordCount = -1;
            // -1 fails the >= 0 test in ApplyIndicatorsAndDrawings, so a template that never
            // captured a chart leaves LastScrollRecord alone.
            LastScrolledRecordOffset = -1;

            ToolsAutoSelect = false;
            // 9 lies inside the 6..14 range that the FontSize editor offers.
            FontSize = 9;

            UseWatermark = true;
            // Alpha 57 of 255 makes the default watermark mostly transparent.
            Watermark = Color.FromArgb(57, 119, 119, 119);


            // The four AutoABCD lists are created empty so they are never null. Nothing else in
            // this class reads or writes them.
            AutoABCDUpTools = new List<DateTime>();
            AutoABCDUpToolsSettings = new List<AutoABCDToolSettings>();
            AutoABCDDownTools = new List<DateTime>();
            AutoABCDDownToolsSettings = new List<AutoABCDToolSettings>();

            ShowPendingOrders = true;
            ShowIndicatorsName = true;
            PendingOrdersColor = Colors.Blue;
            // ConvertFromString returns object, so the result is cast to Color. A string it cannot
            // parse would throw here, in the constructor.
            PriceAlertsColor = (Color)ColorConverter.ConvertFromString("#FFF79646");
            OpenOrdersColor = Colors.Green;
            PredefinedStopLoss = Colors.Red;
            PredefinedTakeProfit = Colors.LimeGreen;
            AtsBuyColor = Colors.LimeGreen;
            AtsSellColor = Colors.Red;
            AtsCloseColor = Colors.DarkOrange;
            MagnetToolColor = Colors.Red;
            // Created so that Clone's DeepCloneBySerialization and CopySettingsFrom's assignment
            // start from an object rather than null.
            AppDrawingsStyle = new AppDrawingsStyle();
            // Created so the ?.Clone calls in GetStockChartSettings, SetStockChartSettings and
            // CopySettingsFrom yield a copy rather than null on a new template.
            BarsOverlayStyle = new OverlayBarStyle();
        }

        /// <summary>
        /// The attribute names XmlVersion as the type the XML serializer uses for this element.
        /// IndicatorsVersionCompatibility compares this value with fixed versions to choose its
        /// migration steps.
        /// </summary>
        [XmlElement(typeof(XmlVersion))]
        public Version Version { get; set; }
        /// <summary>
        /// Holds saved indicator states. GetStockChartIndicators appends to it,
        /// IndicatorsVersionCompatibility rewrites it in place, and SetStockChartIndicators passes
        /// this same list, not a copy, to the callback.
        /// </summary>
        [Browsable(false)]
        public List<IndicatorSaveItem> Indicators { get; set; }
        /// <summary>
        /// Copied from restoreSettings.Id when the template captures a chart, and handed back as Id
        /// to the restore callback.
        /// </summary>
        [Browsable(false)]
        public string Id { get; set; }
        /// <summary>
        /// GetStockChartSettings fills this from the settings. SetStockChartSettings passes a
        /// ToList copy to the callback.
        /// </summary>
        [Browsable(false)]
        public List<ATSSymbolsWrapper> ATSSymbols { get; set; }
        /// <summary>
        /// Holds the serialized drawings that IChart.Save returns. GetStockChartDrawings replaces
        /// the whole item on each capture.
        /// </summary>
        [Browsable(false)]
        public DrawingSaveItem Drawings { get; set; }
        /// <summary>
        /// One fraction of the total panel height per panel, in PanelsCollection order. With a
        /// non-zero total the fractions add up to 1.
        /// </summary>
        [Browsable(false)]
        public List<double> PanelsRelativeHeight { get; set; }
        /// <summary>
        /// The number of records from FirstVisibleRecord up to LastScrollRecord at capture time. -1
        /// means none was captured.
        /// </summary>
        [Browsable(false)]
        public int VisibleRecordCount { get; set; }
        /// <summary>
        /// The number of records between LastScrollRecord and the end of the data at capture time.
        /// It is counted from the end so the view follows the newest bars.
        /// </summary>
        [Browsable(false)]
        public int LastScrolledRecordOffset { get; set; }
        /// <summary>
        /// The overlay values are copied from the settings on capture and returned to the restore
        /// callback. Nothing in this class applies them to the chart directly.
        /// </summary>
        [Browsable(false)]
        public bool ShowBarsOverlay { get; set; }
        [Browsable(false)]
        public EPeriodicity BarsOverlayPeriodicity { get; set; }
        [Browsable(false)]
        public int BarsOverlayInterval { get; set; }
        [Browsable(false)]
        public OverlayBarStyle BarsOverlayStyle { get; set; }

        /// <summary>
        /// This and the candle-pattern flags below are only carried through here. They are copied
        /// from RestoreSettings on capture and handed back to the restore callback unchanged.
        /// </summary>
        [Browsable(false)]
        public bool DailyEncapsulation { get; set; }

        [Browsable(false)]
        public bool WeeklyEncapsulation { get; set; }

        [Browsable(false)]
        public bool BearishEngulfing { get; set; }

        [Browsable(false)]
        public bool BearishShootingStar { get; set; }

        [Browsable(false)]
        public bool BearishDarkCloudCover { get; set; }

        [Browsable(false)]
        public bool BearishTweezerTops { get; set; }

        [Browsable(false)]
        public bool BearishEveningStars { get; set; }

        [Browsable(false)]
        public bool BullishEngulfing { get; set; }

        [Browsable(false)]
        public bool BullishShootingStar { get; set; }

        [Browsable(false)]
        public bool BullishPiercingLine { get; set; }

        [Browsable(false)]
        public bool BullishTweezerBottoms { get; set; }

        [Browsable(false)]
        public bool BullishMorningStars { get; set; }

        /// <summary>
        /// Nothing in this class fills or reads the AutoABCD lists. They only hold whatever was
        /// assigned or deserialized.
        /// </summary>
        [Browsable(false)]
        public List<DateTime> AutoABCDUpTools { get; set; }

        [Browsable(false)]
        public List<AutoABCDToolSettings> AutoABCDUpToolsSettings { get; set; }

        [Browsable(false)]
        public List<DateTime> AutoABCDDownTools { get; set; }

        [Browsable(false)]
        public List<AutoABCDToolSettings> AutoABCDDownToolsSettings { get; set; }

        /// <summary>
        /// Cloned in GetStockChartSettings, in the object passed to the restore callback and in
        /// CopySettingsFrom. Those calls call Clone on it without a null check, so a null value
        /// throws there.
        /// </summary>
        public PriceStyleSettings PriceStyleSettings { get; set; }

        /// <summary>
        /// Backs UseBoxesMaxCount. Its value decides which editor limit the setter writes into the
        /// Bars attribute.
        /// </summary>
        private bool _useBoxesMaxCount;

        /// <summary>
        /// RefreshProperties.All makes a property grid re-read all properties, so the new Bars
        /// limit is picked up.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        public bool UseBoxesMaxCount {
            get {
                return _useBoxesMaxCount;
            }
            // Unlike most setters here, this one has no equality check and raises no
            // PropertyChanged. Every assignment rewrites the attribute limit, even with an
            // unchanged value.
            set {
                _useBoxesMaxCount = value;
                // The attribute instance comes from the type's property descriptors, not from this
                // object. Changing its private _max therefore changes the Bars editor limit for
                // every instance. If the field is absent, nothing changes.
                var attr = (NumericUpDownAttribute)TypeDescriptor.GetProperties(GetType())["Bars"].Attributes[typeof(NumericUpDownAttribute)];
                // The Bars property carries NumericUpDown(5, 10000, 1), so the lookup finds that
                // attribute. Only a private instance field named _max is changed.
                var fi = attr.GetType().GetField("_max", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null) {
                    // Only the editor limit changes: 500 in box mode, 10000 otherwise. The Bars
                    // setter still clamps to 5..10000 either way.
                    fi.SetValue(attr, _useBoxesMaxCount ? 500 : 10000);
                }
            }
        }

        /// <summary>
        /// Starts at 0, so the constructor's first Bars assignment always passes the equality
        /// check.
        /// </summary>
        private int _bars;

        [DisplayName("Bars")]
        [VisibleCategory(ChartCategory)]
        [NumericUpDown(5, 10000, 1)]
        public int Bars {
            get {
                return _bars;
            }
            set {
                // The equality check sees the raw value before clamping. Example: 3 is stored as
                // 5, and 20000 as 10000, and either one raises the event even when the stored
                // value ends up the same.
                if (value == _bars) {
                    return;
                }
                _bars = value;
                if (_bars < 5) {
                    _bars = 5;
                }
                if (_bars > 10000) {
                    _bars = 10000;
                }
                // Raised after clamping, so a listener reading Bars sees the stored value, not the
                // value that was assigned.
                OnPropertyChanged("Bars");
            }
        }

        private Color _barUp;

        [DisplayName("Bar Up")]
        [VisibleCategory(ChartCategory)]
        public Color BarUp {
            get {
                return _barUp;
            }
            set {
                if (value.Equals(_barUp)) {
                    return;
                }
                _barUp = value;
                OnPropertyChanged("BarUp");
            }
        }

        private Color _barDown;
        [DisplayName("Bar Down")]
        [VisibleCategory(ChartCategory)]
        public Color BarDown {
            get {
                return _barDown;
            }
            set {
                if (value.Equals(_barDown)) {
                    return;
                }
                _barDown = value;
                OnPropertyChanged("BarDown");
            }
        }

        private Color _barUpOutline;

        [DisplayName("Bar Up Outline")]
        [VisibleCategory(ChartCategory)]
        public Color BarUpOutline {
            get {
                return _barUpOutline;
            }
            set {
                if (value.Equals(_barUpOutline)) {
                    return;
                }
                _barUpOutline = value;
                OnPropertyChanged("BarUpOutline");
            }
        }

        private Color _barDownOutline;

        [DisplayName("Bar Down Outline")]
        [VisibleCategory(ChartCategory)]
        public Color BarDownOutline {
            get {
                return _barDownOutline;
            }
            set {
                if (value.Equals(_barDownOutline)) {
                    return;
                }
                _barDownOutline = value;
                OnPropertyChanged("BarDownOutline");
            }
        }

        private Color _panelBackgroundTop;

        [DisplayName("Background Top")]
        [VisibleCategory(ChartCategory)]
        public Color PanelBackgroundTop {
            get {
                return _panelBackgroundTop;
            }
            set {
                if (value.Equals(_panelBackgroundTop)) {
                    return;
                }
                _panelBackgroundTop = value;
                OnPropertyChanged("PanelBackgroundTop");
            }
        }

        private Color _panelBackgroundBottom;

        [DisplayName("Background Bottom")]
        [VisibleCategory(ChartCategory)]
        public Color PanelBackgroundBottom {
            get {
                return _panelBackgroundBottom;
            }
            set {
                if (value.Equals(_panelBackgroundBottom)) {
                    return;
                }
                _panelBackgroundBottom = value;
                OnPropertyChanged("PanelBackgroundBottom");
            }
        }

        private Color _volumeLine;

        [DisplayName("Volume Line")]
        [VisibleCategory(ChartCategory)]
        public Color VolumeLine {
            get {
                return _volumeLine;
            }
            set {
                if (value.Equals(_volumeLine)) {
                    return;
                }
                _volumeLine = value;
                OnPropertyChanged("VolumeLine");
            }
        }

        private Color _axisFontColor;

        [DisplayName("Axis Font Color")]
        [VisibleCategory(ChartCategory)]
        public Color AxisColor {
            get {
                return _axisFontColor;
            }
            set {
                if (value.Equals(_axisFontColor)) {
                    return;
                }
                _axisFontColor = value;
                OnPropertyChanged("AxisFontColor");
            }
        }

        private Color _highLowColor;

        private Color _infoBox;
        [Browsable(false)]
        public Color InfoBox {
            get {
                return _infoBox;
            }
            set {
                if (value.Equals(_infoBox)) {
                    return;
                }
                _infoBox = value;
                OnPropertyChanged("InfoBox");
            }
        }

        private Color _crossHairs;

        [DisplayName("CrossHair")]
        [VisibleCategory(ChartCategory)]
        public Color CrossHairs {
            get {
                return _crossHairs;
            }
            set {
                if (value.Equals(_crossHairs)) {
                    return;
                }
                _crossHairs = value;
                OnPropertyChanged("CrossHairs");
            }
        }


        [Browsable(false)]
        public Color RulerLineColor {
            get {
                return _rulerLineColor;
            }
            set {
                if (value.Equals(_rulerLineColor)) {
                    return;
                }
                _rulerLineColor = value;
                OnPropertyChanged("RulerLineColor");
            }
        }

        private Color _watermark;
        private Color _postMarketColor;

        private Color _inforPanel;

        [DisplayName("Info Panel Fore Color")]
        [VisibleCategory(ChartCategory)]
        public Color InfoPanel {
            get {
                return _inforPanel;
            }
            set {
                if (value.Equals(_inforPanel)) {
                    return;
                }
                _inforPanel = value;
                OnPropertyChanged("InfoPanel");
            }
        }

        private Color _inforPanelBackground;

        [DisplayName("Info Panel Back Color")]
        [VisibleCategory(ChartCategory)]
        public Color InfoPanelBackground {
            get {
                return _inforPanelBackground;
            }
            set {
                if (value.Equals(_inforPanelBackground)) {
                    return;
                }
                _inforPanelBackground = value;
                OnPropertyChanged("InfoPanelBackground");
            }
        }

        private Color _grid;

        [VisibleCategory(ChartCategory)]
        public Color Grid {
            get {
                return _grid;
            }
            set {
                if (value.Equals(_grid)) {
                    return;
                }
                _grid = value;
                OnPropertyChanged("Grid");
            }
        }
        private ChartAxisStyle _xGridStyle;

        [DisplayName("Show Watermark")]
        [VisibleCategory(ChartCategory)]
        public bool UseWatermark {
            get {
                return _useWatermark;
            }
            set {
                if (value.Equals(_useWatermark)) {
                    return;
                }
                _useWatermark = value;
                OnPropertyChanged("UseWatermark");
            }
        }

        [VisibleCategory(ChartCategory)]
        public Color Watermark {
            get {
                return _watermark;
            }
            set {
                if (value.Equals(_watermark)) {
                    return;
                }
                _watermark = value;
                OnPropertyChanged("Watermark");
            }
        }

        [DisplayName("Grid X-axis")]
        [VisibleCategory(ChartCategory)]
        public ChartAxisStyle XGridStyle {
            get {
                return _xGridStyle;
            }
            set {
                if (value.Equals(_xGridStyle)) {
                    return;
                }
                _xGridStyle = value;
                OnPropertyChanged("XGridStyle");
            }
        }

        private ChartAxisStyle _yGridStyle;

        [DisplayName("Grid Y-axis")]
        [VisibleCategory(ChartCategory)]
        public ChartAxisStyle YGridStyle {
            get {
                return _yGridStyle;
            }
            set {
                if (value.Equals(_yGridStyle)) {
                    return;
                }
                _yGridStyle = value;
                OnPropertyChanged("YGridStyle");
            }
        }

        private EConfigurablePipSize _tickSize;

        [DisplayName("Symbol Tick Size")]
        [VisibleCategory(ChartCategory)]
        public EConfigurablePipSize TickSize {
            get {
                return _tickSize;
            }
            set {
                if (value == _tickSize) {
                    return;
                }
                _tickSize = value;
                OnPropertyChanged("TickSize");
            }
        }

        private bool _threeDStyle;

        [DisplayName("3D Style")]
        [VisibleCategory(ChartCategory)]
        public bool ThreeDStyle {
            get {
                return _threeDStyle;
            }
            set {
                if (value.Equals(_threeDStyle)) {
                    return;
                }
                _threeDStyle = value;
                OnPropertyChanged("ThreeDStyle");
            }
        }

        private bool _volumePanel;

        [DisplayName("Volume Panel")]
        [VisibleCategory(ChartCategory)]
        public bool VolumePanel {
            get {
                return _volumePanel;
            }
            set {
                if (value.Equals(_volumePanel)) {
                    return;
                }
                _volumePanel = value;
                OnPropertyChanged("VolumePanel");
            }
        }

        private bool _zoomScroll;

        [DisplayName("Zoom Scroll")]
        [VisibleCategory(ChartCategory)]
        public bool ZoomScroll {
            get {
                return _zoomScroll;
            }
            set {
                if (value.Equals(_zoomScroll)) {
                    return;
                }
                _zoomScroll = value;
                OnPropertyChanged("ZoomScroll");
            }
        }

        /// <summary>
        /// Backing fields for the properties that follow. _gap is also read directly when
        /// SetStockChartSettings builds the callback settings.
        /// </summary>
        private bool _gap;
        private bool _useWatermark;
        private bool _showOrders;
        private bool _showAlerts;
        private bool _showEventMarkers;
        private bool _showHistoricalEventMarkers;
        private bool _toolsautoSelect;
        private int _fontSize;
        private bool _showPendingOrders;
        private bool _showIndicatorsName;
        private bool _showPostMarket;
        private Color _openOrdersColor;
        private Color _pendingOrdersColor;
        private Color _predefinedStopLossColor;
        private Color _predefinedTakeProfitColor;
        private Color _priceAlertsColor;
        private Color _atsBuyColor;
        private Color _atsSellColor;
        private Color _atsCloseColor;
        /// <summary>
        /// The three preview colour fields have no property here and are not set in this class.
        /// </summary>
        private Color _atsPreviewBuyColor;
        private Color _atsPreviewSellColor;
        private Color _atsPreviewCloseColor;
        private Color _magnetToolColor;
        /// <summary>
        /// Backs EventVolatilityFilter. Its default is the enum's zero value until a capture or
        /// copy sets it.
        /// </summary>
        private ECEventVolatilityFilter _eventVolatilityFilter;

        [DisplayName("Checked = Gaps ARE Possible")]
        [Browsable(false)]
        public bool Gap {
            get {
                return _gap;
            }
            set {
                if (value.Equals(_gap)) {
                    return;
                }
                _gap = value;
                OnPropertyChanged("Gap");
            }
        }

        /// <summary>
        /// This is a field, not a property, so changes to it raise no PropertyChanged.
        /// </summary>
        [Browsable(false)]
        public int ExtraBars;

        [DisplayName("Show Open Orders")]
        [VisibleCategory(TradingCategory)]
        public bool ShowOrders {
            get {
                return _showOrders;
            }
            set {
                if (value.Equals(_showOrders)) {
                    return;
                }
                _showOrders = value;
                OnPropertyChanged("ShowOrders");
            }
        }

        [DisplayName("Show Pending Orders")]
        [VisibleCategory(TradingCategory)]
        public bool ShowPendingOrders {
            get {
                return _showPendingOrders;
            }
            set {
                if (value.Equals(_showPendingOrders)) {
                    return;
                }
                _showPendingOrders = value;
                OnPropertyChanged("ShowPendingOrders");
            }
        }

        [DisplayName("Font size")]
        [NumericUpDown(6, 14, 1)]
        [VisibleCategory(ChartCategory)]
        public int FontSize {
            get {
                return _fontSize;
            }
            set {
                if (value.Equals(_fontSize)) {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// _stop is written by StopWaite and read by the pool thread that SetStockChartTemplate
        /// starts.
        /// </summary>
        private bool _anchorObjects;
        private bool _stop;

        [DisplayName("Show pre/post market")]
        [VisibleCategory(TradingCategory)]
        public bool ShowPostMarket {
            get {
                return _showPostMarket;
            }
            set {
                if (value.Equals(_showPostMarket)) {
                    return;
                }
                _showPostMarket = value;
                OnPropertyChanged("ShowPostMarket");
            }
        }

        [DisplayName("Pre/post market color")]
        [VisibleCategory(TradingCategory)]
        public Color PostMarketColor {
            get {
                return _postMarketColor;
            }
            set {
                if (value.Equals(_postMarketColor)) {
                    return;
                }
                _postMarketColor = value;
                OnPropertyChanged("PostMarketColor");
            }
        }

        [DisplayName("Anchor Objects")]
        [VisibleCategory(ChartCategory)]
        public bool AnchorObjects {
            get {
                return _anchorObjects;
            }
            set {
                if (value.Equals(_anchorObjects)) {
                    return;
                }
                _anchorObjects = value;
                OnPropertyChanged("AnchorObjects");
            }
        }

        [DisplayName("Show Price Alerts")]
        [VisibleCategory(ChartCategory)]
        public bool ShowAlerts {
            get {
                return _showAlerts;
            }
            set {
                if (value.Equals(_showAlerts)) {
                    return;
                }
                _showAlerts = value;
                OnPropertyChanged("ShowAlerts");
            }
        }

        [DisplayName("Show Event Markers")]
        [VisibleCategory(ChartCategory)]
        public bool ShowEventMarkers {
            get {
                return _showEventMarkers;
            }
            set {
                if (value.Equals(_showEventMarkers)) {
                    return;
                }
                _showEventMarkers = value;
                OnPropertyChanged("ShowEventMarkers");
            }
        }

        [DisplayName("Show History Event Markers")]
        [VisibleCategory(ChartCategory)]
        public bool ShowHistoricalEventMarkers {
            get {
                return _showHistoricalEventMarkers;
            }
            set {
                if (value.Equals(_showHistoricalEventMarkers)) {
                    return;
                }
                _showHistoricalEventMarkers = value;
                OnPropertyChanged("ShowHistoricalEventMarkers");
            }
        }

        [DisplayName("Events Volatility Filter")]
        [VisibleCategory(ChartCategory)]
        public ECEventVolatilityFilter EventVolatilityFilter {
            get {
                return _eventVolatilityFilter;
            }
            set {
                if (_eventVolatilityFilter != value) {
                    _eventVolatilityFilter = value;
                    OnPropertyChanged("EventVolatilityFilter");
                }
            }
        }

        [DisplayName("Tools auto select")]
        [VisibleCategory(ChartCategory)]
        public bool ToolsAutoSelect {
            get {
                return _toolsautoSelect;
            }
            set {
                if (value.Equals(_toolsautoSelect)) {
                    return;
                }
                _toolsautoSelect = value;
                OnPropertyChanged("ToolsAutoSelect");
            }
        }

        [DisplayName("Show Indicators Name")]
        [VisibleCategory(ChartCategory)]
        public bool ShowIndicatorsName {
            get {
                return _showIndicatorsName;
            }
            set {
                if (value.Equals(_showIndicatorsName)) {
                    return;
                }
                _showIndicatorsName = value;
                OnPropertyChanged("ShowIndicatorsName");
            }
        }

        [DisplayName("Market Buy")]
        [VisibleCategory(TradingCategory)]
        public Color AtsBuyColor {
            get {
                return _atsBuyColor;
            }
            set {
                if (value.Equals(_atsBuyColor)) {
                    return;
                }
                _atsBuyColor = value;
                OnPropertyChanged("AtsBuyColor");
            }
        }

        [DisplayName("Market Sell")]
        [VisibleCategory(TradingCategory)]
        public Color AtsSellColor {
            get {
                return _atsSellColor;
            }
            set {
                if (value.Equals(_atsSellColor)) {
                    return;
                }
                _atsSellColor = value;
                OnPropertyChanged("AtsSellColor");
            }
        }

        [DisplayName("Close Position")]
        [VisibleCategory(TradingCategory)]
        public Color AtsCloseColor {
            get {
                return _atsCloseColor;
            }
            set {
                if (value.Equals(_atsCloseColor)) {
                    return;
                }
                _atsCloseColor = value;
                OnPropertyChanged("AtsCloseColor");
            }
        }

        [DisplayName("Open Orders")]
        [VisibleCategory(TradingCategory)]
        public Color OpenOrdersColor {
            get {
                return _openOrdersColor;
            }
            set {
                if (value.Equals(_openOrdersColor)) {
                    return;
                }
                _openOrdersColor = value;
                OnPropertyChanged("OpenOrdersColor");
            }
        }

        [DisplayName("Pending Orders")]
        [VisibleCategory(TradingCategory)]
        public Color PendingOrdersColor {
            get {
                return _pendingOrdersColor;
            }
            set {
                if (value.Equals(_pendingOrdersColor)) {
                    return;
                }
                _pendingOrdersColor = value;
                OnPropertyChanged("PendingOrdersColor");
            }
        }

        [DisplayName("Stop Loss")]
        [VisibleCategory(TradingCategory)]
        public Color PredefinedStopLoss {
            get {
                return _predefinedStopLossColor;
            }
            set {
                if (value.Equals(_predefinedStopLossColor)) {
                    return;
                }
                _predefinedStopLossColor = value;
                OnPropertyChanged("PredefinedStopLoss");
            }
        }

        [DisplayName("Take Profit")]
        [VisibleCategory(TradingCategory)]
        public Color PredefinedTakeProfit {
            get {
                return _predefinedTakeProfitColor;
            }
            set {
                if (value.Equals(_predefinedTakeProfitColor)) {
                    return;
                }
                _predefinedTakeProfitColor = value;
                OnPropertyChanged("PredefinedTakeProfit");
            }
        }

        [DisplayName("Price Alerts")]
        [VisibleCategory(TradingCategory)]
        public Color PriceAlertsColor {
            get {
                return _priceAlertsColor;
            }
            set {
                if (value.Equals(_priceAlertsColor)) {
                    return;
                }
                _priceAlertsColor = value;
                OnPropertyChanged("PriceAlertsColor");
            }
        }

        [DisplayName("Magnet Tool")]
        [VisibleCategory(TradingCategory)]
        [Browsable(false)]
        public Color MagnetToolColor {
            get {
                return _magnetToolColor;
            }
            set {
                if (value.Equals(_magnetToolColor)) {
                    return;
                }
                _magnetToolColor = value;
                OnPropertyChanged("MagnetToolColor");
            }
        }


        [Browsable(false)]
        public AppDrawingsStyle AppDrawingsStyle { get; set; }

        /// <summary>
        /// Version is set to the current one because the captured state is in the current format.
        /// ExtraBars and the scroll offsets are captured whatever items are selected.
        /// </summary>
        public void GetStockChartTemplate(ChartTemplateItems items, IChart stockChartX, List<CustomCalculatedIndicator> indicators, RestoreSettings restoreSettings, List<LineStudy.StudyTypeEnum> ignoreSaveDrawingType = null) {
            // The Id and Version are set before any flag check, so even a call with no items
            // selected updates them.
            Id = restoreSettings.Id;
            Version = ucChart.CurrentVersion;
            // Each flag is tested on its own, so any mix of Settings, Indicators, PanelsHeight and
            // Drawings can be captured in one call.
            if ((items & ChartTemplateItems.Settings) == ChartTemplateItems.Settings) {
                // Colours are read before the other settings. Both only write to this template and
                // change nothing on the chart.
                GetStockChartColors(stockChartX);
                GetStockChartSettings(stockChartX, restoreSettings);
            }
            // Indicators and PanelsRelativeHeight are appended to. On a template that already
            // holds entries, these steps add to them instead of replacing them.
            if ((items & ChartTemplateItems.Indicators) == ChartTemplateItems.Indicators) {
                GetStockChartIndicators(indicators);
            }
            if ((items & ChartTemplateItems.PanelsHeight) == ChartTemplateItems.PanelsHeight) {
                GetPanelsSize(stockChartX);
            }
            if ((items & ChartTemplateItems.Drawings) == ChartTemplateItems.Drawings) {
                // The drawings are saved against the time frame that the caller put in
                // restoreSettings.DrawingTimeFrame.
                GetStockChartDrawings(stockChartX, restoreSettings.DrawingTimeFrame, ignoreSaveDrawingType);
            }


            ExtraBars = stockChartX.RightExtraBars;

            // These are stored relative to RecordCount so they still make sense when the restored
            // chart has a different amount of history.
            LastScrolledRecordOffset = stockChartX.RecordCount - stockChartX.LastScrollRecord;
            // When LastScrollRecord is beyond RecordCount, the offset is negative, and the >= 0
            // test on restore then leaves LastScrollRecord unchanged.
            VisibleRecordCount = stockChartX.LastScrollRecord - stockChartX.FirstVisibleRecord;
        }

        /// <summary>
        /// Drawing types in the ignore list are left out of the saved buffer.
        /// </summary>
        private void GetStockChartDrawings(IChart stockChartX, TimeSpan timeFrame, List<LineStudy.StudyTypeEnum> ignoreSaveDrawingType = null) {
            // The previous Drawings object is replaced, not merged with.
            Drawings = new DrawingSaveItem {
                Buffer = stockChartX.Save(SerializationTypeEnum.WPF, timeFrame, ignoreSaveDrawingType)
            };
        }

        /// <summary>
        /// Sets a flag that is never reset in this class. Once this is called, every later wait for
        /// data on this instance returns without applying anything.
        /// </summary>
        public void StopWaite() {
            // The flag is only checked by the waiting thread. Calling this after the chart already
            // has records changes nothing, because SetStockChartTemplate then applies everything
            // at once.
            _stop = true;

        }
        /// <summary>
        /// Settings and colours are applied at once. Indicators and drawings need loaded records,
        /// so they wait for data when the chart is still empty.
        /// </summary>
        public void SetStockChartTemplate(ChartTemplateItems items, IChart stockChartX, RestoreAllIndicatorsCallback indicatorCallback = null, RestoreChartSettings restoreBars = null) {
            // This step runs at once, whether or not data has loaded. The volume panel step inside
            // it therefore behaves differently on an empty chart.
            if ((items & ChartTemplateItems.Settings) == ChartTemplateItems.Settings) {
                SetStockChartColors(stockChartX);
                SetStockChartSettings(stockChartX, restoreBars);
            }

            // The test is for exactly 0 records. The loop below keeps waiting while the count is 0
            // or less.
            if (stockChartX.RecordCount == 0) {
                // The chart has no records yet, so indicators and drawings are applied later from
                // a pool thread. It polls every 300 ms for at most 180 checks, about 54 seconds in
                // all. After that limit it goes on and applies them even if RecordCount is still
                // zero. StopWaite ends the wait early, and then nothing is applied.
                ThreadPool.QueueUserWorkItem(state => {
                    // Counts the sleeps, so the wait stops once 180 checks have passed without
                    // records.
                    int retryCount = 0;
                    while (stockChartX.RecordCount <= 0 && retryCount++ < 180) {
                        if (_stop) {
                            return;
                        }
                        Thread.Sleep(300);
                    }
                    // Checked again after the loop, because StopWaite may have been called during
                    // the last sleep or after the limit was reached.
                    if (_stop) {
                        return;
                    }
                    // Chart members must be touched on the chart's own thread, so the work is
                    // posted back with BeginInvoke and not run on the pool thread.
                    stockChartX.BeginInvoke((Action)(() => ApplyIndicatorsAndDrawings(items, stockChartX, indicatorCallback)));
                });
            }
            else {
                // On this path the work runs on the caller's thread, unlike the delayed path,
                // which posts it to the chart with BeginInvoke.
                ApplyIndicatorsAndDrawings(items, stockChartX, indicatorCallback);
            }
        }

        /// <summary>
        /// Applies whatever needs records, in a fixed order: colours, extra bars, migrated
        /// indicators with the scroll view, then drawings. Panel heights are restored last, after
        /// the drawings have loaded.
        /// </summary>
        private void ApplyIndicatorsAndDrawings(ChartTemplateItems items, IChart stockChartX, RestoreAllIndicatorsCallback indicatorCallback) {
            // Colours are applied again here because this can run after data arrives. Panels
            // existing at that point then get the brushes too.
            SetStockChartColors(stockChartX);
            // Set before the scroll position, because the extra bars on the right are part of the
            // layout when the visible range is restored.
            stockChartX.RightExtraBars = ExtraBars;

            if ((items & ChartTemplateItems.Indicators) == ChartTemplateItems.Indicators) {
                // The migration runs before the callback, so the callback gets parameter lists
                // already in the current shape. Version is not changed here, so a second apply
                // runs the same steps again.
                IndicatorsVersionCompatibility();
                // The indicators are restored before the scroll position. Adding indicators could
                // otherwise disturb the range set below.
                SetStockChartIndicators(indicatorCallback);

                // Both offsets count from the end of the data, so the view re-anchors to the
                // newest bars however many records were loaded. Example: saved with 1000 records,
                // LastScrollRecord 990 and FirstVisibleRecord 890 gives offset 10 and a count of
                // 100. Restored with 1200 records, this gives LastScrollRecord 1190 and
                // FirstVisibleRecord 1090.
                if (LastScrolledRecordOffset >= 0 && stockChartX.RecordCount > LastScrolledRecordOffset) {
                    stockChartX.LastScrollRecord = stockChartX.RecordCount - LastScrolledRecordOffset;
                }
                // A value of -1 (the constructor default) means no view was saved. A negative
                // first record is raised to 0.
                if (VisibleRecordCount != -1) {
                    var firstvisiblerecord = stockChartX.LastScrollRecord - VisibleRecordCount;
                    stockChartX.FirstVisibleRecord = firstvisiblerecord > 0 ? firstvisiblerecord : 0;
                }
                // LastScrollRecord is set again after FirstVisibleRecord, so the saved end
                // position is the last value written to the chart.
                if (LastScrolledRecordOffset >= 0 && stockChartX.RecordCount > LastScrolledRecordOffset) {
                    stockChartX.LastScrollRecord = stockChartX.RecordCount - LastScrolledRecordOffset;
                }
            }
            // Drawings are restored last. SetStockChartDrawings also schedules the panel height
            // restore after them.
            if ((items & ChartTemplateItems.Drawings) == ChartTemplateItems.Drawings) {
                SetStockChartDrawings(stockChartX);
            }
        }

        /// <summary>
        /// Loads the saved drawings into the chart and then restores the panel heights after a
        /// delay.
        /// </summary>
        private void SetStockChartDrawings(IChart stockChartX) {
            // A missing or empty buffer leaves the chart's drawings untouched.
            if (Drawings == null || Drawings.Buffer == null || Drawings.Buffer.Length == 0) {
                return;
            }
            // The global time delta is passed only when it is non-zero; otherwise null goes to
            // Load.
            stockChartX.Load(Drawings.Buffer, SerializationTypeEnum.WPF, Core.GlobalCore._deltaTime != TimeSpan.Zero ? (TimeSpan?)Core.GlobalCore._deltaTime : null);
            // Panel heights are restored only from here. That happens 500 ms after the drawings
            // load, on the chart thread. A template with no drawings buffer therefore never
            // restores panel heights.
            ThreadPool.QueueUserWorkItem(state => {
                // The 500 ms pause gives the chart time after Load before the heights are set.
                Thread.Sleep(500);
                stockChartX.BeginInvoke((Action)(() => SetPanelsSize(stockChartX)));
            });
        }

        /// <summary>
        /// Stores each panel's share of the total height. Example: heights 300, 100 and 100 give
        /// 0.6, 0.2 and 0.2. The list is appended to, so it must start empty for its count to match
        /// PanelsCount when restored. A total height of 0 gives NaN fractions.
        /// </summary>
        private void GetPanelsSize(IChart stockChartX) {
            // The total is taken before the loop, so each fraction is the panel height divided by
            // the same total.
            double totalHeight = stockChartX.PanelsCollection.Sum(panel => panel.Height);
            foreach (var panel in stockChartX.PanelsCollection) {
                PanelsRelativeHeight.Add(panel.Height / totalHeight);
            }
        }

        /// <summary>
        /// Nothing happens unless the chart has exactly as many panels as were saved. The current
        /// total height is shared out by the saved fractions. Example: total 800 with fractions
        /// 0.6, 0.2, 0.2 gives 480, 160 and 160. panel.Index is used as the list index, so indexes
        /// must run from 0 to Count-1.
        /// </summary>
        private void SetPanelsSize(IChart stockChartX) {
            if (stockChartX.PanelsCount != PanelsRelativeHeight.Count) {
                return;
            }
            // The current total is used, so a larger window gives proportionally taller panels.
            double height = stockChartX.PanelsCollection.Sum(panel => panel.Height);
            foreach (var panel in stockChartX.PanelsCollection) {
                stockChartX.SetPanelHeight(panel.Index, height * PanelsRelativeHeight[panel.Index]);
            }
        }

        /// <summary>
        /// Reads each colour setting from the chart's current brushes and colours. Each assignment
        /// goes through its setter, so only changed values raise PropertyChanged.
        /// </summary>
        private void GetStockChartColors(IChart stockChartX) {
            BarUp = stockChartX.UpColor;
            BarDown = stockChartX.DownColor;
            Grid = SolidBrush2Color(stockChartX.GridStroke);
            // When the chart has no up outline colour, the up colour stands in. For example,
            // UpColor white with a null outline gives a white BarUpOutline.
            BarUpOutline = stockChartX.CandleUpOutlineColor ?? stockChartX.UpColor;
            BarDownOutline = stockChartX.CandleDownOutlineColor ?? stockChartX.DownColor;
            // Only the first panel is read, because the loop always breaks after it. A gradient
            // without exactly two stops leaves the current background colours unchanged. A
            // background that is not a gradient gives Bisque.
            foreach (var panel in stockChartX.PanelsCollection) {
                if (panel.Background is LinearGradientBrush) {
                    var brush = (LinearGradientBrush)panel.Background;
                    if (brush.GradientStops.Count != 2) {
                        break;
                    }
                    PanelBackgroundTop = brush.GradientStops[0].Color;
                    PanelBackgroundBottom = brush.GradientStops[1].Color;
                }
                else {
                    PanelBackgroundTop = Colors.Bisque;
                    PanelBackgroundBottom = Colors.Bisque;
                }
                break;
            }
            // Reading the volume series can throw. The error is logged and VolumeLine keeps its
            // previous value.
            try {
                VolumeLine = stockChartX[SeriesTypeOHLC.Volume].StrokeColor;
            }
            catch (Exception e) {
                _logger.Error(e);
            }
            AxisColor = SolidBrush2Color(stockChartX.FontForeground);
            // The info box and the ruler line come from the box-info fore and stroke brushes. A
            // brush that is not solid reads as black.
            InfoBox = SolidBrush2Color(stockChartX.BoxInfoForecolor);
            RulerLineColor = SolidBrush2Color(stockChartX.BoxInfoStrokeColor);
            CrossHairs = SolidBrush2Color(stockChartX.CrossHairsStroke);
            InfoPanel = SolidBrush2Color(stockChartX.InfoPanelLabelsForeground);
            InfoPanelBackground = SolidBrush2Color(stockChartX.InfoPanelLabelsBackground);
        }

        /// <summary>
        /// Writes the template's colours into the chart, turning each colour into a brush through
        /// SolidColorBrushCache, and ends with Update so the chart redraws.
        /// </summary>
        private void SetStockChartColors(IChart stockChartX) {
            stockChartX.UpColor = BarUp;
            stockChartX.DownColor = BarDown;
            stockChartX.GridStroke = SolidColorBrushCache.GetBrush(Grid);
            stockChartX.CandleUpOutlineColor = BarUpOutline;
            stockChartX.CandleDownOutlineColor = BarDownOutline;
            // Every panel and its Y axis get the same vertical gradient, which runs from the top
            // colour to the bottom colour at 90 degrees.
            foreach (ChartPanel panel in stockChartX.PanelsCollection) {
                // Each panel gets its own new brush. That one brush instance is shared by the
                // panel background and its Y axes background.
                var brush = new LinearGradientBrush(PanelBackgroundTop, PanelBackgroundBottom, 90);
                panel.Background = brush;
                panel.YAxesBackground = brush;
            }
            // The calendar and the chart background take the bottom colour as a solid brush,
            // matching the lower end of the panel gradient.
            stockChartX.CalendarBackground = SolidColorBrushCache.GetBrush(PanelBackgroundBottom);
            stockChartX.Background = SolidColorBrushCache.GetBrush(PanelBackgroundBottom);
            // Setting a series that may not exist can throw. Failures are ignored so the remaining
            // colours are still applied.
            try {
                // The close line uses the up-bar outline colour; no separate colour is stored for
                // it.
                stockChartX[SeriesTypeOHLC.Close].StrokeColor = BarUpOutline;
                // The volume indicator colour is refreshed after each series change, so it runs in
                // both try blocks.
                ucChart.UpdateVolumeIndicatorColor(stockChartX);
            }
            catch {
                // ignored
            }

            try {
                // Runs even when the Close series step failed, because each try block stands
                // alone.
                stockChartX[SeriesTypeOHLC.Volume].StrokeColor = VolumeLine;
                ucChart.UpdateVolumeIndicatorColor(stockChartX);
            }
            catch {
                // ignored
            }


            stockChartX.FontForeground = SolidColorBrushCache.GetBrush(AxisColor);
            stockChartX.BoxInfoForecolor = SolidColorBrushCache.GetBrush(InfoBox);
            stockChartX.BoxInfoStrokeColor = SolidColorBrushCache.GetBrush(RulerLineColor);
            stockChartX.CrossHairsStroke = SolidColorBrushCache.GetBrush(CrossHairs);
            // Labels and values use the same colours, so the info panel shows a single fore colour
            // and a single back colour.
            stockChartX.InfoPanelLabelsForeground = SolidColorBrushCache.GetBrush(InfoPanel);
            stockChartX.InfoPanelValuesForeground = SolidColorBrushCache.GetBrush(InfoPanel);
            stockChartX.InfoPanelLabelsBackground = SolidColorBrushCache.GetBrush(InfoPanelBackground);
            stockChartX.InfoPanelValuesBackground = SolidColorBrushCache.GetBrush(InfoPanelBackground);
            // Update is called after all the brushes are set, so the chart redraws once with the
            // full set.
            stockChartX.Update();

        }

        /// <summary>
        /// Fills the non-colour settings. Grid, 3D, volume, scroller and indicator title values
        /// come from the chart, and the rest from RestoreSettings.
        /// </summary>
        public void GetStockChartSettings(IChart stockChartX, RestoreSettings settings) {
            // A grid that is turned off is stored as None whatever its pattern. Otherwise the dash
            // pattern is mapped, so {5, 5} gives Dash.
            XGridStyle = !stockChartX.XGrid ? ChartAxisStyle.None : Convert2AxisStyle(stockChartX.VerticalGridLinePattern);
            YGridStyle = !stockChartX.YGrid ? ChartAxisStyle.None : Convert2AxisStyle(stockChartX.HorizontalGridLinePattern);
            ThreeDStyle = stockChartX.ThreeDStyle;
            // The match is exact, including the trailing space in "Volume ".
            VolumePanel = stockChartX.IndicatorsCollection.Any(indicator => indicator.Name.Equals("Volume "));
            ZoomScroll = stockChartX.IsChartScrollerVisible;
            // Bars is set before UseBoxesMaxCount. The clamp in Bars is 5..10000 either way, so a
            // box-mode limit of 500 does not reduce a larger value here.
            Bars = settings.BarsAmount;
            UseBoxesMaxCount = settings.UseBoxesMaxCount;
            Gap = settings.IsGap;
            ShowOrders = settings.ShowOrders;
            ShowPendingOrders = settings.ShowPendingOrders;
            PostMarketColor = settings.PostMarketColor;
            ShowPostMarket = settings.ShowPostMarket;
            ShowAlerts = settings.ShowAlerts;
            ShowEventMarkers = settings.ShowEventMarkers;
            ShowHistoricalEventMarkers = settings.ShowHistoricalEventMarkers;
            EventVolatilityFilter = settings.EventVolatilityFilter;
            ATSSymbols = settings.ATSSymbols.ToList();
            ToolsAutoSelect = settings.ToolsAutoSelect;
            FontSize = settings.FontSize;
            Watermark = settings.Watermark;
            UseWatermark = settings.UseWatermark;
            AnchorObjects = settings.AnchoredObjects;
            ShowIndicatorsName = stockChartX.ShowIndicatorsTitle;
            DailyEncapsulation = settings.DailyEncapsulation;
            WeeklyEncapsulation = settings.WeeklyEncapsulation;
            BearishEngulfing = settings.BearishEngulfing;
            BearishShootingStar = settings.BearishShootingStar;
            BearishDarkCloudCover = settings.BearishDarkCloudCover;
            BearishTweezerTops = settings.BearishTweezerTops;
            BearishEveningStars = settings.BearishEveningStars;
            BullishEngulfing = settings.BullishEngulfing;
            BullishShootingStar = settings.BullishShootingStar;
            BullishPiercingLine = settings.BullishPiercingLine;
            BullishTweezerBottoms = settings.BullishTweezerBottoms;
            BullishMorningStars = settings.BullishMorningStars;
            ATSSymbols = settings.ATSSymbols;
            ShowBarsOverlay = settings.ShowBarsOverlay;
            BarsOverlayInterval = settings.BarsOverlayInterval;
            BarsOverlayPeriodicity = settings.BarsOverlayPeriodicity;
            // Copies are stored so later changes to the settings objects do not reach this
            // template.
            BarsOverlayStyle = settings.BarsOverlayStyle?.Clone();

            TickSize = settings.TickSize;


            // No null check here: a null settings.PriceStyleSettings throws
            // NullReferenceException.
            PriceStyleSettings = settings.PriceStyleSettings.Clone();
        }

        /// <summary>
        /// Applies the chart-level settings, then gives everything else to the restoreBars callback
        /// as a fresh RestoreSettings. It ends with Update.
        /// </summary>
        private void SetStockChartSettings(IChart stockChartX, RestoreChartSettings restoreBars) {
            stockChartX.XGrid = XGridStyle != ChartAxisStyle.None;
            // The line pattern is written only when the grid is on. ChartAxisStyle.None is stored
            // as the grid being off.
            if (stockChartX.XGrid) {
                stockChartX.VerticalGridLinePattern = ConvertFromAxisStyle(XGridStyle);
            }
            stockChartX.YGrid = YGridStyle != ChartAxisStyle.None;
            if (stockChartX.YGrid) {
                stockChartX.HorizontalGridLinePattern = ConvertFromAxisStyle(YGridStyle);
            }
            // Written directly, without checking whether it changed.
            stockChartX.ThreeDStyle = ThreeDStyle;
            // With no records yet, the volume indicator is not added here. VolumePanel is also
            // passed to the indicator callback.
            if (VolumePanel == false) {
                ucChart.RemoveVolumeIndicator(stockChartX);
            }
            else if (stockChartX.RecordCount > 0) {
                ucChart.AddVolumeIndicator(stockChartX, null);
            }
            // Shows or hides the chart scroller as the template says.
            stockChartX.IsChartScrollerVisible = ZoomScroll;
            // The callback gets a copy of the symbol list and clones of the style objects, so it
            // cannot change this template's instances through them.
            if (restoreBars != null) {
                // The callback runs synchronously, before ShowIndicatorsTitle and Update below.
                // With no callback, the carried settings are not applied anywhere.
                restoreBars.Invoke(new RestoreSettings {
                    BarsAmount = Bars,
                    ShowOrders = ShowOrders,
                    IsGap = _gap,
                    ShowPendingOrders = ShowPendingOrders,
                    ShowAlerts = ShowAlerts,
                    EventVolatilityFilter = EventVolatilityFilter,
                    ShowEventMarkers = ShowEventMarkers,
                    ShowHistoricalEventMarkers = ShowHistoricalEventMarkers,
                    ToolsAutoSelect = ToolsAutoSelect,
                    FontSize = FontSize,
                    Watermark = Watermark,
                    UseWatermark = UseWatermark,
                    AnchoredObjects = AnchorObjects,
                    ATSSymbols = ATSSymbols.ToList(),
                    Id = Id,
                    WeeklyEncapsulation = WeeklyEncapsulation,
                    DailyEncapsulation = DailyEncapsulation,
                    ShowPostMarket = ShowPostMarket,
                    PostMarketColor = PostMarketColor,
                    BearishEngulfing = BearishEngulfing,
                    BearishShootingStar = BearishShootingStar,
                    BearishDarkCloudCover = BearishDarkCloudCover,
                    BearishTweezerTops = BearishTweezerTops,
                    BearishEveningStars = BearishEveningStars,
                    BullishEngulfing = BullishEngulfing,
                    BullishShootingStar = BullishShootingStar,
                    BullishPiercingLine = BullishPiercingLine,
                    BullishTweezerBottoms = BullishTweezerBottoms,
                    BullishMorningStars = BullishMorningStars,
                    ShowBarsOverlay = ShowBarsOverlay,
                    BarsOverlayInterval = BarsOverlayInterval,
                    BarsOverlayPeriodicity = BarsOverlayPeriodicity,
                    BarsOverlayStyle = BarsOverlayStyle?.Clone(),
                    TickSize = TickSize,
                    PriceStyleSettings = PriceStyleSettings.Clone()
                });
            }   
            // Set after the callback, so this template's value is the one that stays on the chart.
            stockChartX.ShowIndicatorsTitle = ShowIndicatorsName;
            // Redraws the chart once the grid, style, volume and title changes are all in place.
            stockChartX.Update();
        }

        /// <summary>
        /// An empty dash array draws a solid line. None, and any unlisted value, also give an empty
        /// array.
        /// </summary>
        private DoubleCollection ConvertFromAxisStyle(ChartAxisStyle style) {
            // Each pattern maps back to its style through Convert2AxisStyle. {} gives Solid, {5,
            // 5} Dash, {2, 4} Dot, four entries DashDot and six DashDotDot. None is not passed
            // here by SetStockChartSettings, because the grid is turned off instead.
            switch (style) {
                case ChartAxisStyle.Solid:
                    return new DoubleCollection();
                case ChartAxisStyle.Dash:
                    return new DoubleCollection(new List<double> { 5, 5 });
                case ChartAxisStyle.Dot:
                    return new DoubleCollection(new List<double> { 2, 4 });
                case ChartAxisStyle.DashDot:
                    return new DoubleCollection(new List<double> { 5, 5, 2, 5 });
                case ChartAxisStyle.DashDotDot:
                    return new DoubleCollection(new List<double> { 5, 5, 2, 5, 2, 5 });
            }
            return new DoubleCollection();
        }

        /// <summary>
        /// Anything that is not a SolidColorBrush, null included, reads as black.
        /// </summary>
        private static Color SolidBrush2Color(Brush brush) {
            // Only a solid brush has one colour to return. Gradients and other brushes fall
            // through to black.
            if (brush is SolidColorBrush) {
                return ((SolidColorBrush)brush).Color;
            }
            return Colors.Black;
        }

        /// <summary>
        /// This is the reverse of ConvertFromAxisStyle. Two entries with a first value of 5 or more
        /// read as Dash, and under 5 as Dot, so {2, 4} gives Dot. Four entries give DashDot and six
        /// give DashDotDot. Any other count, including empty, gives Solid, and null gives None.
        /// </summary>
        private ChartAxisStyle Convert2AxisStyle(IEnumerable<double> data) {
            if (data == null) {
                return ChartAxisStyle.None;
            }
            // The sequence is turned into a list once, so the count and the first entry are read
            // from one snapshot.
            List<double> list = data.ToList();
            // The first dash length decides between Dash and Dot. {5, 5} passes the >= 5 test, and
            // {2, 4} fails it.
            if (list.Count == 2 && list[0] >= 5) {
                return ChartAxisStyle.Dash;
            }

            if (list.Count == 2 && list[0] < 5) {
                return ChartAxisStyle.Dot;
            }
            if (list.Count == 4) {
                return ChartAxisStyle.DashDot;
            }
            if (list.Count == 6) {
                return ChartAxisStyle.DashDotDot;
            }
            return ChartAxisStyle.Solid;
        }

        /// <summary>
        /// Appends to Indicators without clearing it first.
        /// </summary>
        private void GetStockChartIndicators(List<CustomCalculatedIndicator> indicators) {
            foreach (var Indicator in indicators) {
                // Indicators named with this prefix are never saved in a template.
                if (Indicator.Name.StartsWith("ATSLive_")) {
                    continue;
                }
                var item = new IndicatorSaveItem();
                // Each item reads its state from one live indicator. The item list keeps the order
                // of the indicators passed in.
                item.GetIndicatorState(Indicator);
                Indicators.Add(item);
            }
        }

        /// <summary>
        /// Gives the saved indicators to the caller's callback, which does the actual restoring.
        /// </summary>
        private void SetStockChartIndicators(RestoreAllIndicatorsCallback indicatorCallback) {
            // With no callback, the saved indicators are not restored.
            if (indicatorCallback == null) {
                return;
            }
            // The callback gets this template's own Indicators list and the VolumePanel flag, so
            // it can decide whether the volume indicator is needed.
            indicatorCallback.Invoke(Indicators, VolumePanel);
        }

        /// <summary>
        /// Copies display settings only. Indicators, drawings, panel heights, Id, Version, ATS
        /// symbols, pattern flags and overlay flags are left as they are. Bars goes through its
        /// setter, so it is clamped.
        /// </summary>
        public void CopySettingsFrom(ChartTemplate template) {
            // Each value goes through its setter, so PropertyChanged fires only for the values
            // that differ from the source.
            Bars = template.Bars;
            BarUp = template.BarUp;
            BarDown = template.BarDown;
            BarUpOutline = template.BarUpOutline;
            BarDownOutline = template.BarDownOutline;
            PanelBackgroundTop = template.PanelBackgroundTop;
            PanelBackgroundBottom = template.PanelBackgroundBottom;
            CrossHairs = template.CrossHairs;
            Grid = template.Grid;
            UseWatermark = template.UseWatermark;
            Watermark = template.Watermark;
            XGridStyle = template.XGridStyle;
            YGridStyle = template.YGridStyle;
            ThreeDStyle = template.ThreeDStyle;
            VolumePanel = template.VolumePanel;
            VolumeLine = template.VolumeLine;
            ZoomScroll = template.ZoomScroll;
            ShowOrders = template.ShowOrders;
            TickSize = template.TickSize;
            ShowPendingOrders = template.ShowPendingOrders;
            FontSize = template.FontSize;
            AxisColor = template.AxisColor;
            ShowPostMarket = template.ShowPostMarket;
            PostMarketColor = template.PostMarketColor;
            AnchorObjects = template.AnchorObjects;
            ShowAlerts = template.ShowAlerts;
            ShowEventMarkers = template.ShowEventMarkers;
            ShowHistoricalEventMarkers = template.ShowHistoricalEventMarkers;
            EventVolatilityFilter = template.EventVolatilityFilter;
            ToolsAutoSelect = template.ToolsAutoSelect;
            ShowIndicatorsName = template.ShowIndicatorsName;
            AtsBuyColor = template.AtsBuyColor;
            AtsSellColor = template.AtsSellColor;
            AtsCloseColor = template.AtsCloseColor;
            OpenOrdersColor = template.OpenOrdersColor;
            PendingOrdersColor = template.PendingOrdersColor;
            PredefinedStopLoss = template.PredefinedStopLoss;
            PredefinedTakeProfit = template.PredefinedTakeProfit;
            PriceAlertsColor = template.PriceAlertsColor;
            MagnetToolColor = template.MagnetToolColor;
            RulerLineColor = template.RulerLineColor;
            InfoBox = template.InfoBox;
            InfoPanel = template.InfoPanel;
            InfoPanelBackground = template.InfoPanelBackground;
            BarsOverlayStyle = template.BarsOverlayStyle?.Clone();
            // No null check here: a null PriceStyleSettings on the source throws
            // NullReferenceException.
            PriceStyleSettings = template.PriceStyleSettings.Clone();

            // Assigned, not cloned, unlike in Clone.
            AppDrawingsStyle = template.AppDrawingsStyle;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            // The handler is copied first so a subscriber removed between the check and the call
            // cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            // The event arguments carry the name string passed in by the setter.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// MemberwiseClone is shallow. The lists, Drawings, PriceStyleSettings and BarsOverlayStyle
        /// are shared with the original, and only AppDrawingsStyle is deep-copied. The
        /// PropertyChanged delegate is copied as well, so handlers on the original also hear the
        /// clone's changes.
        /// </summary>
        public ChartTemplate Clone() {
            var clone = (ChartTemplate)MemberwiseClone();
            // The copy is made by serializing with BaseStyleSetting.KnownTypes, which lists the
            // style types the serializer must know.
            clone.AppDrawingsStyle = AppDrawingsStyle.DeepCloneBySerialization(BaseStyleSetting.KnownTypes);
            return clone;
        }

        private void IndicatorsVersionCompatibility() {

            // With no indicators there is nothing to migrate, and the early return also skips the
            // RemoveAll and ForEach calls below.
            if (Indicators == null || Indicators.Count == 0) {
                return;
            }
            if (Version < new Version(1, 0, 0, 48)) {
                return;
            }

            // Strictly below 1.0.0.52. Index 1 is written without a length check, so a
            // RateOfChange with fewer than two parameters throws ArgumentOutOfRangeException here.
            if (Version < new Version(1, 0, 0, 52)) {
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.RateOfChange)) {
                    indicator.Parameters[1] = 1;
                    if (indicator.Parameters.Count >= 6) {
                        // The sixth entry is set only when the list is long enough, so shorter
                        // lists keep their length.
                        indicator.Parameters[5] = 3;
                    }
                }
            }
            if (Version < new Version(1, 0, 0, 54)) {
                // At most one entry is added. A Highest list with one entry reaches two, but an
                // empty list ends with one.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.Highest)) {
                    if (indicator.Parameters.Count < 2) {
                        indicator.Parameters.Add(default(CustomIndicatorDisplayType));
                    }
                }
            }
            if (Version < new Version(1, 1, 1, 4)) {
                // Parameters are replaced without looking at the old values, so any saved settings
                // of this type are lost.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.HighLowOfCandle)) {
                    indicator.Parameters.Clear();
                    indicator.Parameters.Add("Close");
                    indicator.Parameters.Add(5);
                    indicator.Parameters.Add(0.7);
                }
            }
            if (Version < new Version(1, 1, 2, 1)) {
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.HilliganPattern)) {
                    indicator.Parameters.Clear();
                    indicator.Parameters.Add("");
                    indicator.Parameters.Add(14);
                    indicator.Parameters.Add(3.0);
                    indicator.Parameters.Add(false);
                }
            }

            if (Version < new Version(1, 3, 4, 4)) {
                // VolatilityCycle is reset to two entries, and its earlier values are dropped.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.VolatilityCycle)) {
                    indicator.Parameters.Clear();
                    indicator.Parameters.Add("");
                    indicator.Parameters.Add(false);
                }
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.RateOfChange)) {
                    indicator.Parameters.Clear();
                    indicator.Parameters.Add("Close");
                    indicator.Parameters.Add(14);
                    indicator.Parameters.Add(8);
                    indicator.Parameters.Add(5);
                    indicator.Parameters.Add(3);
                }
            }
            if (Version <= new Version(1, 3, 4, 9)) {
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.Linear)) {
                    // The old values are copied before Clear, because Clear empties the list they
                    // would be read from.
                    var oldValues = indicator.Parameters.ToList();
                    indicator.Parameters.Clear();
                    indicator.Parameters.Add("Close");
                    indicator.Parameters.Add(14);
                    indicator.Parameters.Add(0.015);
                    // The old period is kept only when the old list had exactly two entries with
                    // an int second. Example: ["Close", 20] becomes ["Close", 20, 0.015]. Any
                    // other shape gets the default 14.
                    if (oldValues.Count == 2 && oldValues[1] is int) {
                        indicator.Parameters[1] = oldValues[1];
                    }
                }

                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.PivotsAutomatic)) {
                    // A two-entry list keeps its entries and gains 12 and false. Any other length
                    // is replaced by four defaults.
                    if (indicator.Parameters.Count != 2) {
                        indicator.Parameters.Clear();
                        indicator.Parameters.Add("");
                        indicator.Parameters.Add(default(PivotsTimeFrame));
                        indicator.Parameters.Add(12);
                        indicator.Parameters.Add(false);
                    }
                    else {
                        indicator.Parameters.Add(12);
                        indicator.Parameters.Add(false);
                    }
                }

                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.GannHiLow)) {
                    // As with Linear, the old list is saved first so its period can be carried
                    // across after the reset.
                    var oldValues = indicator.Parameters.ToList();
                    indicator.Parameters.Clear();
                    indicator.Parameters.Add("");
                    indicator.Parameters.Add(CustomPriceType.Close);
                    indicator.Parameters.Add(10);
                    indicator.Parameters.Add(IndicatorType.Sma);
                    indicator.Parameters.Add(3);
                    // The old period moves from index 1 to index 2. Example: [x, 7] becomes ["",
                    // Close, 7, Sma, 3].
                    if (oldValues.Count == 2 && oldValues[1] is int) {
                        indicator.Parameters[2] = oldValues[1];
                    }
                }

                // Only index 2 is converted, and only when it holds an int. A double there is left
                // unchanged.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.VerticalLine)) {
                    if (indicator.Parameters.Count > 2 && indicator.Parameters[2] is int) {
                        // The boxed int must be unboxed as int before the conversion. A direct
                        // cast of the object to double would throw InvalidCastException. Example:
                        // 3 becomes 3.0.
                        indicator.Parameters[2] = (double)(int)indicator.Parameters[2];
                    }
                }
                // Indicators of this type saved by these versions are dropped from the template.
                Indicators.RemoveAll(o => o.IndicatorType == IndicatorType.VolumeByPriceVertical);
            }

            if (Version <= new Version(1, 4, 4, 2)) {
                // A Seasonal list that already has five entries is left as it is.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.Seasonal)) {
                    // Four entries gain the repeat type as a fifth. Any other length except five
                    // is reset to five defaults.
                    if (indicator.Parameters.Count != 5) {

                        if (indicator.Parameters.Count == 4) {
                            indicator.Parameters.Add(ModulusFE.EncapsulationRepeatType.EveryYears);
                        }
                        else {
                            indicator.Parameters.Clear();
                            indicator.Parameters.Add(new TimeSpan());
                            indicator.Parameters.Add(DayOfWeek.Monday);
                            indicator.Parameters.Add(new TimeSpan());
                            indicator.Parameters.Add(DayOfWeek.Monday);
                            indicator.Parameters.Add(ModulusFE.EncapsulationRepeatType.EveryYears);
                        }
                    }
                }

            }

            // Each step appends only when the count equals the old length. Lists already in the
            // new shape stay as they are, and a repeated run adds nothing.
            if (Version <= new Version(2, 0, 4, 1)) {
                // Chained with the earlier reset: a RateOfChange migrated to five entries here
                // reaches six.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.RateOfChange)) {
                    if (indicator.Parameters.Count == 5) {
                        indicator.Parameters.Add(0);
                    }
                }
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.HilliganPattern)) {
                    if (indicator.Parameters.Count == 4) {
                        indicator.Parameters.Add(0);
                    }
                } foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.VerticalLine)) {
                    // A VerticalLine with three entries, including one whose third entry was just
                    // turned into a double, gets a fourth entry, 0.
                    if (indicator.Parameters.Count == 3) {
                        indicator.Parameters.Add(0);
                    }
                }

                // An Sma with two entries becomes three by adding 0.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.Sma)) {
                    if (indicator.Parameters.Count == 2) {
                        indicator.Parameters.Add(0);
                    }
                }

                // Kagi goes from 7 to 8 entries, and JapaneseLineBreak below from 5 to 6.
                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.KagiStyle)) {
                    if (indicator.Parameters.Count == 7) {
                        indicator.Parameters.Add(0);
                    }
                }

                foreach (var indicator in Indicators.ToList().Where(p => p.IndicatorType == IndicatorType.JapaneseLineBreak)) {
                    if (indicator.Parameters.Count == 5) {
                        indicator.Parameters.Add(0);
                    }
                }
            }

            // A saved opacity of 0 from these versions is read as unset and becomes 77. A real 0
            // from them cannot be kept.
            if (Version <= new Version(2, 0, 9, 7)) {
                // Applies to every indicator type, not only the ones with parameter steps.
                Indicators.ForEach(a => {
                    if (a.FillAreaOpacity == 0) {
                        a.FillAreaOpacity = 77;
                    }
                });
            }

            if (Version <= new Version(2, 1, 1, 6)) {
                // Bollinger Bands and Moving Average Envelope grow from 2 to 3 entries; the next
                // loop takes MACD and Slow Stochastic from 3 to 4.
                foreach (var indicator in Indicators.Where(p => p.IndicatorType == IndicatorType.BollingerBands
                || p.IndicatorType == IndicatorType.MovingAverageEnvelope).ToList()) {
                    if (indicator.Parameters.Count == 2) {
                        indicator.Parameters.Add(0);
                    }
                }

                foreach (var indicator in Indicators.Where(p => p.IndicatorType == IndicatorType.MovingAverageConvergenceDivergence
                || p.IndicatorType == IndicatorType.SlowStochastic).ToList()) {
                    // A MACD or Slow Stochastic that already has four or more entries is left
                    // unchanged.
                    if (indicator.Parameters.Count == 3) {
                        indicator.Parameters.Add(0);
                    }
                }
            }
        }
    }
}
