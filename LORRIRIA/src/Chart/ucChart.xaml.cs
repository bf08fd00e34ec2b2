/*
 * A partial piece of a WPF chart user control, holding the control's state fields and the ICommand
 * properties that its bound controls read. Each command property keeps its command in a private
 * backing field. When a setter receives a different value, it writes the field and then calls
 * OnPropertyChanged with the property's exact name, so WPF re-reads the getter. Most setters are
 * private, so only code inside the class, in any of its partial files, can install those commands;
 * the rest can also be replaced from outside. The key prefix and suffix constants are text that
 * every builder and reader of chart object keys has to share.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.CustomMenu;
using LORRIRIA.Chart.Encapsulation;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.UserServer;
using ModulusFE;
using ModulusFE.LineStudies;
using ModulusFE.Print;
using LORRIRIA.CustomControls;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.Windows;
using LORRIRIA.MwiWindows;
using LORRIRIA.Custom_Controls;
using NLog;
using Application = System.Windows.Application;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Windows.Threading;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : INotifyPropertyChanged, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, IIdleConsumer, IBarsSource
    {
        /// <summary>
        /// Each field backs the command property of the matching name in the ICommands region and
        /// starts as null. Bound controls are only notified when a value goes through the property
        /// setter; assigning one of these fields directly changes what the getter returns but
        /// raises no PropertyChanged.
        /// </summary>
        private ICommand _newsAlertsCommand;
        private ICommand _saveChartCommand;
        private ICommand _upAutoAbcdToolCommand;
        private ICommand _autoTrendlineUpToolCommand;
        private ICommand _removeAllDrawingsCommand;
        private ICommand _deleteKeyCommand;
        private ICommand _addCircleCommand;
        private ICommand _addAbcdToolCommand;
        private ICommand _refreshChart;
        private ICommand _addFreeHandDrawCommand;
        private ICommand _addHLineCommand;
        private ICommand _addParallelLineCommand;
        private ICommand _addTrendLineCommand;
        private ICommand _addVLineCommand;
        private ICommand _addRectangleCommand;
        private ICommand _addFiboArcCommand;
        private ICommand _addFiboChannelCommand;
        private ICommand _addFiboExpansionCommand;
        private ICommand _addFiboFanCommand;
        private ICommand _addFiboRetracementCommand;
        private ICommand _addFiboTimeZoneCommand;
        private ICommand _zoomUserAreaCommand;
        private ICommand _zoomInCommand;
        private ICommand _zoomOutCommand;
        private ICommand _resetZoomCommand;
        private ICommand _resetScaleCommand;
        private ICommand _addArrowBuyCommand;
        private ICommand _addArrowDnCommand;
        private ICommand _addArrowHoldCommand;
        private ICommand _addArrowLfCommand;
        private ICommand _addArrowRgCommand;
        private ICommand _addArrowSellCommand;
        private ICommand _addArrowUpCommand;
        private ICommand _chartSettingsCommand;
        private ICommand _indicatorsManagerCommand;
        private ICommand _compareSymbolsCommand;
        private ICommand _atsDeployCommand;
        private ICommand _drawTextCommand;
        private ICommand _pointerCommand;
        private ICommand _printCommand;
        private ICommand _autoTradingCommand;
        private ICommand _alarmCommand;
        private ICommand _showPropertiesCommand;
        private ICommand _resetCursorCommand;
        private ICommand _exportToCSVCommand;
        private ICommand _newsCommand;
        private ICommand _addAndrewsPithforkCommand;
        private ICommand _undoCommand;
        private ICommand _redoCommand;
        private ICommand _addLorririaFiboRetracementCommand;
        private ICommand _addTrendAngleCommand;
        private ICommand _addKingsCrownCommand;
        private ICommand _addHeadAndShoulderCommand;
        private ICommand _addElliottWaveCommand;
        private ICommand _addTrianglePatternCommand;
        private ICommand _addXABCDCommand;
        private ICommand _addAabcdeToolsCommand;
        private ICommand _add12345ToolsCommand;
        private ICommand _addArrowACommand;
        private ICommand _addArrowBCommand;
        private ICommand _addArrowCCommand;
        private ICommand _addArrowDCommand;
        private ICommand _wrapUnwrapCommand;
        private ICommand _marketBuyCommand;
        private ICommand _entryLimitBuyCommand;
        private ICommand _entryStopBuyCommand;
        private ICommand _marketSellCommand;
        private ICommand _entryLimitSellCommand;
        private ICommand _entryStopSellCommand;
        private ICommand _createPriceAlertCommand;
        private ICommand _createIndicatorAlertCommand;
        private ICommand _linkAllObjectCommand;
        private ICommand _linkAllObjectHigherTFCommand;
        private ICommand _linkAllObjectLowerTFCommand;
        private ICommand _loadTemplateCommand;
        private ICommand _saveTemplateCommand;
        private ICommand _saveCloudTemplateCommand;
        private ICommand _loadCloudTemplateCommand;
        private ICommand _saveChartToCloudCommand;
        private ICommand _saveDrawingTemplateCommand;
        private ICommand _applyDefaultDrawingTemplateCommand;
        private ICommand _applyDrawingTemplateCommand;
        private ICommand _addMatrixCommand;
        private ICommand _overlayBarsCommand;
        private ICommand _addImageCommand;

        /// <summary>
        /// This key identifies a linked drawing object by its tag. Every reader and writer of the
        /// tag must use this same text.
        /// </summary>
        private const string LinkObjectTagKey = "LinkObject";

        /// <summary>
        /// Incoming quotes wait in this queue until they are drained. Queue&lt;T&gt; gives no
        /// thread-safety of its own, so any cross-thread access has to be synchronized by the code
        /// that uses it.
        /// </summary>
        readonly Queue<QuoteData> _quoteData = new Queue<QuoteData>();

        /// <summary>
        /// C# initializes bool fields to false, so each flag in this group reads false until some
        /// code sets it.
        /// </summary>
        private bool _skipRealTimeQuotes;
        private bool _isObjectSettingsAppling;
        private bool _isDragging;
        private bool _useWatermark;
        private bool _showPrePostMarket;
        private bool _anchoredByDefault;
        private bool _isUserDraw;
        /// <summary>
        /// Templates are held by reference in this field and in _applyAllOptimizedTemplate and
        /// _applyAllLoadedNotShownTemplate, so two of these fields can point at the same
        /// ChartTemplate, and a change made through one is seen through the other.
        /// </summary>
        private ChartTemplate _template;
        /// <summary>
        /// _selection and _chartSelection (declared further down) are two separate fields of the
        /// same type. Assigning one leaves the other as it was, so code must update the field it
        /// actually reads later.
        /// </summary>
        private ChartSelection _selection;
        /// <summary>
        /// The alert containers, data manager, template setter, encapsulation managers, candlestick
        /// manager and indicator manager are read-only. They can be assigned only in a constructor,
        /// so each keeps the same instance for the life of the control.
        /// </summary>
        private readonly IndicatorsAlertsContainer _indicatorAlertContainer;
        private readonly ObjectAlertContainer _objectAlertContainer;
        /// <summary>
        /// The global:: qualifier makes the compiler look up IChart from the root namespace. An
        /// IChart type declared in one of the LORRIRIA namespaces therefore cannot take its place.
        /// The field is internal, so other classes in the assembly can read or replace it.
        /// </summary>
        internal global::IChart StockChartX;
        /// <summary>
        /// Reference fields in this group are null until assigned, so code that reads them before
        /// setup has to allow for null.
        /// </summary>
        private CurrentDrawingDecorator _currentDrawingDecorator;
        /// <summary>
        /// The full name picks the WPF Color struct, so a Color type from another imported
        /// namespace cannot make the short name ambiguous. As a struct, an unassigned Color field
        /// holds all-zero channels rather than null.
        /// </summary>
        private System.Windows.Media.Color _watermark;
        private System.Windows.Media.Color _postMarketColor;
        /// <summary>
        /// An enum field starts at the member whose underlying value is 0, until it is assigned.
        /// </summary>
        private LineStudy.StudyTypeEnum _studyType;
        /// <summary>
        /// _currentDrawing and _copiedStudy are independent references. Copying a study into
        /// _copiedStudy does not change which study _currentDrawing refers to.
        /// </summary>
        private LineStudy _currentDrawing;
        private ArtToolType _artTool;
        /// <summary>
        /// readonly fixes only which dictionary instance the field refers to. Entries can still be
        /// added, replaced or removed. Keys are compared with Pattern's own equality, and
        /// Dictionary.Add with a key already present throws ArgumentException, while the indexer
        /// overwrites the existing list.
        /// </summary>
        private readonly Dictionary<Pattern, List<string>> _patterns;
        private Pattern _lastCalculatedPattern;
        /// <summary>
        /// These prefixes and suffixes are combined with an identifier to form object keys on the
        /// chart. Code that finds or removes these objects by key depends on the exact text, so
        /// changing a value orphans objects that were created under the old one.
        /// </summary>
        internal const string OrdersLineKeyPrefix = "OrderLine_";
        /// <summary>
        /// For example, an identifier of 17 joined after this prefix gives the key
        /// EconomicMarker_17.
        /// </summary>
        internal const string EconomicMarkerKeyPrefix = "EconomicMarker_";
        internal const string PredefinedValuesLineKeyPrefix = "PredefinedValueLine_";
        /// <summary>
        /// This prefix does not begin with OrdersLineKeyPrefix, because it starts with "Pending". A
        /// StartsWith test for "OrderLine_" therefore never matches a key built from this prefix,
        /// and the two kinds of line stay apart.
        /// </summary>
        internal const string PendingOrdersLineKeyPrefix = "PendingOrderLine_";
        internal const string AlertsLineKeyPrefix = "AlertLine_";
        /// <summary>
        /// Suffixes go after the identifier, so an identifier X gives X_ATSArrow. A lookup has to
        /// use EndsWith rather than StartsWith to find these keys.
        /// </summary>
        internal const string AtsArrowSufix = "_ATSArrow";
        /// <summary>
        /// A const value is copied into each place that uses it when that code is compiled. Any
        /// code built separately against an older value keeps the old text until it is rebuilt.
        /// </summary>
        internal const string DayBreakSuffix = "_DBreak";
        /// <summary>
        /// The trailing space is part of the value. A name built as VOLUME plus a suffix relies on
        /// it as the separator.
        /// </summary>
        internal const string VOLUME = "Volume ";
        private bool _internalSymbolChange;
        /// <summary>
        /// A string field starts as null, not as an empty string, so code that formats or compares
        /// it before assignment has to handle null.
        /// </summary>
        private string _company;
        /// <summary>
        /// Double fields here start at 0.0 until assigned.
        /// </summary>
        private double _lastClose;
        private double _renkoBoxSize;
        private int _linesNumber;
        /// <summary>
        /// Both bounds start at 0.0, so until one of them is assigned the range they describe has
        /// zero width.
        /// </summary>
        private double _sslMin;
        private double _sslMax;
        private bool _useDDF;
        private readonly IDataManager _dataManager;
        /// <summary>
        /// This holds a progress window instance, or null when none has been created or stored.
        /// </summary>
        private wndProgressBar _progressBar;
        private LineStudy _copiedStudy;
        /// <summary>
        /// A null value means no mouse position is recorded.
        /// </summary>
        private Point? _mousePosition;
        private ChartSelection _chartSelection;
        private ChartSaveItem _savaItem;
        /// <summary>
        /// This flag is volatile so that a read on one thread sees the latest write from another
        /// without a lock. It does not make a check followed by a set atomic.
        /// </summary>
        private volatile bool _isLoadingData;
        /// <summary>
        /// The five series fields start as null. Of them, only _closeSeries is internal, so other
        /// classes in the assembly can read or replace it directly, while the others can be changed
        /// only from within this class.
        /// </summary>
        private ModulusFE.Series _openSeries;
        private ModulusFE.Series _highSeries;
        private ModulusFE.Series _lowSeries;
        internal ModulusFE.Series _closeSeries;
        private ModulusFE.Series _volumeSeries;
        /// <summary>
        /// The namespace and the class share the name CompareSymbolsManager. From inside
        /// LORRIRIA.Chart, the short name would resolve to the namespace
        /// LORRIRIA.CompareSymbolsManager, so the type is written with its full name.
        /// </summary>
        private LORRIRIA.CompareSymbolsManager.CompareSymbolsManager _compareSymbolsManager;
        private ChartPanel _chartPanel;
        private readonly ChartTemplateSetter _templateSetter;
        private bool _stockChartWasLoaded;
        private bool _showOrders;
        private bool _showPendingOrders;
        private bool _showAlerts;
        private bool _showEventMarkers;
        private EConfigurablePipSize _tickSize;
        /// <summary>
        /// The full namespace path selects this type from LORRIRIA.Interfaces.EconomicCalendar.
        /// Without it, the name EconomicCalendar could also refer to the LORRIRIA.EconomicCalendar
        /// namespace imported at the top of the file.
        /// </summary>
        private LORRIRIA.Interfaces.EconomicCalendar.ECEventVolatilityFilter _eventVolatilityFilter;
        /// <summary>
        /// Null until a move operation is recorded into it.
        /// </summary>
        private MoveUndoRedoLineStudy _currentMoveUndoRedoLineStudy;
        private readonly EncapsulationManager _dailyEncapsulation;
        private readonly EncapsulationManager _weeklyEncapsulation;
        private readonly CandlestickManager _candlestickManager;
        /// <summary>
        /// Unlike the encapsulation and candlestick managers, this builder is not readonly, so it
        /// can be created or swapped after construction and may be null before that.
        /// </summary>
        private TimeframeOverlayBuilder _timeframeOverlayBuilder;
        private bool _updateByTimer;
        private bool _isEconomicalCalendarLoaded;
        private readonly IndicatorManager _indManager;
        /// <summary>
        /// This field is public and not read-only, so code outside the class can set it directly
        /// without going through a property or raising a notification.
        /// </summary>
        public bool _fromUndoRedo;
        private bool _skipCheckAll;
        private BarData _lastLightSSlBar;
        /// <summary>
        /// The counter is an unsigned int, so incrementing it past its largest value wraps around
        /// to zero in an unchecked context rather than going negative.
        /// </summary>
        private uint _requestCount;
        private bool _indicatorsRestored;
        private bool _isLoadingChart;
        /// <summary>
        /// A null value here means no panel click has been recorded yet.
        /// </summary>
        private ChartPanel _lastClickedChartPanel;
        private ChartTemplate _applyAllOptimizedTemplate;
        private ChartTemplate _applyAllLoadedNotShownTemplate;
        /// <summary>
        /// The parent window reference starts as null. Code that reaches the window through it has
        /// to run after it is assigned.
        /// </summary>
        private MwiChild _parentWindow;
        private bool _showOrdersTable;
        private bool _showSpreadInfo;
        /// <summary>
        /// The menu view model starts as null. Commands or bindings that go through it are inert
        /// until it is assigned.
        /// </summary>
        private ChartCustomMenuVM _commandsVM;
        private ATSSystem _atsSystem;
        private double _lastQuotePrice;
        private string _selectedMenuName;
        private bool _needScrollAfterAdding;
        /// <summary>
        /// These are plain fields, not properties, so WPF data binding cannot use them as a source,
        /// whatever their names suggest. All four doubles start at 0.0.
        /// </summary>
        private double SpreadX;
        private double SpreadY;
        private double elementX;
        private double elementY;
        /// <summary>
        /// Starts false until some code sets it.
        /// </summary>
        private bool spread_IsPressed;
        private bool _isObjectSelected;
        private bool _isAllcandlestickSelected;

        #region ICommands
        /// <summary>
        /// Every command property below follows the same pattern. The static Equals call accepts
        /// null on either side, so clearing a command or setting it to null twice raises no
        /// exception. An unchanged value returns early, so bound toolbars and menus are not
        /// notified again for the same command.
        /// </summary>
        public ICommand NewsAlertsCommand
        {
            get { return _newsAlertsCommand; }
            set
            {
                // Unless the command's type overrides Equals, this compares references. A new
                // command instance with the same behavior therefore counts as a change and
                // notifies bindings.
                if (Equals(value, _newsAlertsCommand))
                    return;
                // The field is written before the notification, so any handler that reads
                // NewsAlertsCommand in response already gets the new command.
                _newsAlertsCommand = value;
                // The string passed to OnPropertyChanged must match the property name exactly,
                // because WPF bindings look up the property by that text. A misspelled name leaves
                // the bound control showing the old command with no error.
                OnPropertyChanged("NewsAlertsCommand");
            }
        }

        /// <summary>
        /// This setter is private, so only this class can replace the command. Properties with a
        /// public setter, such as NewsAlertsCommand, can also be replaced by outside code, and the
        /// bound controls update either way.
        /// </summary>
        public ICommand SaveChartCommand
        {
            // The getter returns the field as it stands and never creates a command on demand, so
            // reading it before the setter runs yields null.
            get { return _saveChartCommand; }
            // A private member is visible across every partial declaration of ucChart, so the
            // command can be installed from any file of this class.
            private set
            {
                if (Equals(value, _saveChartCommand))
                    return;
                _saveChartCommand = value;
                OnPropertyChanged("SaveChartCommand");
            }
        }

        public ICommand UpAutoAbcdToolCommand
        {
            // A public setter: code holding a reference to the control can replace this command,
            // and bound controls switch to the new instance.
            get { return _upAutoAbcdToolCommand; }
            set
            {
                if (Equals(value, _upAutoAbcdToolCommand))
                    return;
                _upAutoAbcdToolCommand = value;
                OnPropertyChanged("UpAutoAbcdToolCommand");
            }
        }

        public ICommand AutoTrendlineUpToolCommand
        {
            get { return _autoTrendlineUpToolCommand; }
            set
            {
                // Assigning the same instance again returns here, so repeated initialization does
                // not raise PropertyChanged and bound controls are not rebound.
                if (Equals(value, _autoTrendlineUpToolCommand))
                    return;
                _autoTrendlineUpToolCommand = value;
                OnPropertyChanged("AutoTrendlineUpToolCommand");
            }
        }

        public ICommand RemoveAllDrawingsCommand
        {
            get { return _removeAllDrawingsCommand; }
            // Only code in this class can replace this command. Setting it to null from a non-null
            // value still notifies, and bound controls are then left with no command.
            private set
            {
                if (Equals(value, _removeAllDrawingsCommand))
                    return;
                _removeAllDrawingsCommand = value;
                OnPropertyChanged("RemoveAllDrawingsCommand");
            }
        }
        public ICommand DeleteKeyCommand
        {
            get { return _deleteKeyCommand; }
            // Same private-setter pattern. The notification string must keep matching the property
            // name DeleteKeyCommand.
            private set
            {
                if (Equals(value, _deleteKeyCommand))
                    return;
                _deleteKeyCommand = value;
                OnPropertyChanged("DeleteKeyCommand");
            }
        }
        public ICommand AddCircleCommand
        {
            get { return _addCircleCommand; }
            private set
            {
                if (Equals(value, _addCircleCommand))
                    return;
                _addCircleCommand = value;
                OnPropertyChanged("AddCircleCommand");
            }
        }

        public ICommand AddAbcdToolCommand
        {
            get { return _addAbcdToolCommand; }
            private set
            {
                if (Equals(value, _addAbcdToolCommand))
                    return;
                _addAbcdToolCommand = value;
                OnPropertyChanged("AddAbcdToolCommand");
            }
        }
        /// <summary>
        /// The notified name is the property name, RefreshChartCommand, not the name of its backing
        /// field _refreshChart. Renaming either one means the string in the setter must follow the
        /// property.
        /// </summary>
        public ICommand RefreshChartCommand
        {
            // The backing field is _refreshChart, with no Command suffix, so a search for a field
            // named like the property will not find it.
            get { return _refreshChart; }
            private set
            {
                if (Equals(value, _refreshChart))
                    return;
                _refreshChart = value;
                // The notification carries the property name rather than the field name, because
                // bindings refer to RefreshChartCommand.
                OnPropertyChanged("RefreshChartCommand");
            }
        }
        public ICommand AddFreeHandDrawCommand
        {
            get { return _addFreeHandDrawCommand; }
            // Same change-check-then-notify pattern as the other drawing-tool commands, with a
            // setter private to the class.
            private set
            {
                if (Equals(value, _addFreeHandDrawCommand))
                    return;
                _addFreeHandDrawCommand = value;
                OnPropertyChanged("AddFreeHandDrawCommand");
            }
        }

        public ICommand AddHLineCommand
        {
            get { return _addHLineCommand; }
            private set
            {
                if (Equals(value, _addHLineCommand))
                    return;
                _addHLineCommand = value;
                OnPropertyChanged("AddHLineCommand");
            }
        }
        public ICommand AddParallelLineCommand
        {
            get { return _addParallelLineCommand; }
            private set
            {
                if (Equals(value, _addParallelLineCommand))
                    return;

                _addParallelLineCommand = value;
                OnPropertyChanged("AddParallelLineCommand");
            }
        }
        public ICommand AddTrendLineCommand
        {
            get { return _addTrendLineCommand; }
            private set
            {
                if (Equals(value, _addTrendLineCommand))
                    return;
                _addTrendLineCommand = value;
                OnPropertyChanged("AddTrendLineCommand");
            }
        }

        /// <summary>
        /// TrendAngle and KingsCrown keep private setters, while the pattern-tool commands that
        /// follow, from HeadAndShoulder through Add12345Tools, all have public setters.
        /// </summary>
        public ICommand AddTrendAngleCommand
        {
            get { return _addTrendAngleCommand; }
            private set
            {
                if (Equals(value, _addTrendAngleCommand))
                    return;
                _addTrendAngleCommand = value;
                OnPropertyChanged("AddTrendAngleCommand");
            }
        }

        public ICommand AddKingsCrownCommand
        {
            get { return _addKingsCrownCommand; }
            private set
            {
                if (Equals(value, _addKingsCrownCommand))
                    return;
                _addKingsCrownCommand = value;
                OnPropertyChanged("AddKingsCrownCommand");
            }
        }

        public ICommand AddHeadAndShoulderCommand
        {
            get { return _addHeadAndShoulderCommand; }
            // Public setter: outside code can assign this command, and the notification goes out
            // the same way as for a private setter.
            set
            {
                if (Equals(value, _addHeadAndShoulderCommand))
                    return;
                _addHeadAndShoulderCommand = value;
                OnPropertyChanged("AddHeadAndShoulderCommand");
            }
        }

        public ICommand AddElliottWaveCommand
        {
            get { return _addElliottWaveCommand; }
            set
            {
                if (Equals(value, _addElliottWaveCommand))
                    return;
                _addElliottWaveCommand = value;
                OnPropertyChanged("AddElliottWaveCommand");
            }
        }

        public ICommand AddTrianglePatternCommand
        {
            get { return _addTrianglePatternCommand; }
            set
            {
                if (Equals(value, _addTrianglePatternCommand))
                    return;
                _addTrianglePatternCommand = value;
                OnPropertyChanged("AddTrianglePatternCommand");
            }
        }

        /// <summary>
        /// The property is AddXabcdCommand while its field is _addXABCDCommand. Bindings and the
        /// notification string both use the property's casing, and binding paths are
        /// case-sensitive.
        /// </summary>
        public ICommand AddXabcdCommand
        {
            get { return _addXABCDCommand; }
            set
            {
                if (Equals(value, _addXABCDCommand))
                    return;
                _addXABCDCommand = value;
                OnPropertyChanged("AddXabcdCommand");
            }
        }

        public ICommand AddAabcdeToolsCommand
        {
            get { return _addAabcdeToolsCommand; }
            // Public setter, like the other pattern-tool commands in this run.
            set
            {
                if (Equals(value, _addAabcdeToolsCommand))
                    return;
                _addAabcdeToolsCommand = value;
                OnPropertyChanged("AddAabcdeToolsCommand");
            }
        }

        public ICommand Add12345ToolsCommand
        {
            get { return _add12345ToolsCommand; }
            // The property name begins with digits after "Add", and the notified string repeats
            // them exactly. A binding path has to use the same text.
            set
            {
                if (Equals(value, _add12345ToolsCommand))
                    return;
                _add12345ToolsCommand = value;
                OnPropertyChanged("Add12345ToolsCommand");
            }
        }

        public ICommand AddVLineCommand
        {
            get { return _addVLineCommand; }
            private set
            {
                if (Equals(value, _addVLineCommand))
                    return;
                _addVLineCommand = value;
                OnPropertyChanged("AddVLineCommand");
            }
        }

        public ICommand AddRectangleCommand
        {
            get { return _addRectangleCommand; }
            private set
            {
                if (Equals(value, _addRectangleCommand))
                    return;
                _addRectangleCommand = value;
                OnPropertyChanged("AddRectangleCommand");
            }
        }

        /// <summary>
        /// AddImageCommand has a public setter, while its neighbors AddVLineCommand and
        /// AddRectangleCommand keep private ones.
        /// </summary>
        public ICommand AddImageCommand
        {
            get { return _addImageCommand; }
            set
            {
                if (Equals(value, _addImageCommand))
                    return;
                _addImageCommand = value;
                OnPropertyChanged("AddImageCommand");
            }
        }

        /// <summary>
        /// Every Fibonacci-tool command, from AddFiboArcCommand through AddFiboTimeZoneCommand, has
        /// a private setter, so only this class can assign them.
        /// </summary>
        public ICommand AddFiboArcCommand
        {
            get { return _addFiboArcCommand; }
            private set
            {
                if (Equals(value, _addFiboArcCommand))
                    return;
                _addFiboArcCommand = value;
                OnPropertyChanged("AddFiboArcCommand");
            }
        }
        public ICommand AddFiboChannelCommand
        {
            get { return _addFiboChannelCommand; }
            private set
            {
                if (Equals(value, _addFiboChannelCommand))
                    return;
                _addFiboChannelCommand = value;
                OnPropertyChanged("AddFiboChannelCommand");
            }
        }
        public ICommand AddFiboExpansionCommand
        {
            get { return _addFiboExpansionCommand; }
            private set
            {
                if (Equals(value, _addFiboExpansionCommand))
                    return;
                _addFiboExpansionCommand = value;
                OnPropertyChanged("AddFiboExpansionCommand");
            }
        }
        public ICommand AddFiboFanCommand
        {
            get { return _addFiboFanCommand; }
            private set
            {
                if (Equals(value, _addFiboFanCommand))
                    return;
                _addFiboFanCommand = value;
                OnPropertyChanged("AddFiboFanCommand");
            }
        }
        public ICommand AddFiboRetracementCommand
        {
            get { return _addFiboRetracementCommand; }
            private set
            {
                if (Equals(value, _addFiboRetracementCommand))
                    return;
                _addFiboRetracementCommand = value;
                OnPropertyChanged("AddFiboRetracementCommand");
            }
        }

        /// <summary>
        /// The notified string keeps the property's exact casing, AddLORRIRIAFiboRetracementCommand,
        /// which differs from the field's casing. XAML bindings must use this same casing.
        /// </summary>
        public ICommand AddLORRIRIAFiboRetracementCommand
        {
            get { return _addLorririaFiboRetracementCommand; }
            private set
            {
                if (Equals(value, _addLorririaFiboRetracementCommand))
                    return;
                _addLorririaFiboRetracementCommand = value;
                OnPropertyChanged("AddLORRIRIAFiboRetracementCommand");
            }
        }

        public ICommand AddFiboTimeZoneCommand
        {
            get { return _addFiboTimeZoneCommand; }
            private set
            {
                if (Equals(value, _addFiboTimeZoneCommand))
                    return;
                _addFiboTimeZoneCommand = value;
                OnPropertyChanged("AddFiboTimeZoneCommand");
            }
        }

        /// <summary>
        /// The blank line between the property name and its body does not affect compilation. This
        /// property behaves like the other zoom commands.
        /// </summary>
        public ICommand ZoomUserAreaCommand

        {
            get { return _zoomUserAreaCommand; }
            private set
            {
                if (Equals(value, _zoomUserAreaCommand))
                    return;
                _zoomUserAreaCommand = value;
                OnPropertyChanged("ZoomUserAreaCommand");
            }
        }

        public ICommand ZoomInCommand
        {
            get { return _zoomInCommand; }
            private set
            {
                if (Equals(value, _zoomInCommand))
                    return;
                _zoomInCommand = value;
                OnPropertyChanged("ZoomInCommand");
            }
        }

        public ICommand ZoomOutCommand
        {
            get { return _zoomOutCommand; }
            private set
            {
                if (Equals(value, _zoomOutCommand))
                    return;
                _zoomOutCommand = value;
                OnPropertyChanged("ZoomOutCommand");
            }
        }

        public ICommand ResetZoomCommand
        {
            get { return _resetZoomCommand; }
            private set
            {
                if (Equals(value, _resetZoomCommand))
                    return;
                _resetZoomCommand = value;
                OnPropertyChanged("ResetZoomCommand");
            }
        }

        public ICommand ResetScaleCommand
        {
            get { return _resetScaleCommand; }
            private set
            {
                if (Equals(value, _resetScaleCommand))
                    return;
                _resetScaleCommand = value;
                OnPropertyChanged("ResetScaleCommand");
            }
        }

        /// <summary>
        /// Among the arrow commands, AddArrowACommand to AddArrowDCommand have public setters. The
        /// Buy, Dn, Hold, Lf, Rg, Sell and Up arrows have private ones.
        /// </summary>
        public ICommand AddArrowBuyCommand
        {
            get { return _addArrowBuyCommand; }
            private set
            {
                if (Equals(value, _addArrowBuyCommand))
                    return;
                _addArrowBuyCommand = value;
                OnPropertyChanged("AddArrowBuyCommand");
            }
        }

        public ICommand AddArrowDnCommand
        {
            get { return _addArrowDnCommand; }
            private set
            {
                if (Equals(value, _addArrowDnCommand))
                    return;
                _addArrowDnCommand = value;
                OnPropertyChanged("AddArrowDnCommand");
            }
        }

        public ICommand AddArrowHoldCommand
        {
            get { return _addArrowHoldCommand; }
            private set
            {
                if (Equals(value, _addArrowHoldCommand))
                    return;
                _addArrowHoldCommand = value;
                OnPropertyChanged("AddArrowHoldCommand");
            }
        }

        /// <summary>
        /// Public setter: outside code can replace this arrow command at any time, and bindings
        /// follow the new value.
        /// </summary>
        public ICommand AddArrowACommand
        {
            get { return _addArrowACommand; }
            set
            {
                if (Equals(value, _addArrowACommand))
                    return;
                _addArrowACommand = value;
                OnPropertyChanged("AddArrowACommand");
            }
        }

        public ICommand AddArrowBCommand
        {
            get { return _addArrowBCommand; }
            set
            {
                if (Equals(value, _addArrowBCommand))
                    return;
                _addArrowBCommand = value;
                OnPropertyChanged("AddArrowBCommand");
            }
        }

        public ICommand AddArrowCCommand
        {
            get { return _addArrowCCommand; }
            set
            {
                if (Equals(value, _addArrowCCommand))
                    return;
                _addArrowCCommand = value;
                OnPropertyChanged("AddArrowCCommand");
            }
        }

        public ICommand AddArrowDCommand
        {
            get { return _addArrowDCommand; }
            set
            {
                if (Equals(value, _addArrowDCommand))
                    return;
                _addArrowDCommand = value;
                OnPropertyChanged("AddArrowDCommand");
            }
        }

        public ICommand AddArrowLfCommand
        {
            get { return _addArrowLfCommand; }
            private set
            {
                if (Equals(value, _addArrowLfCommand))
                    return;
                _addArrowLfCommand = value;
                OnPropertyChanged("AddArrowLfCommand");
            }
        }

        public ICommand AddArrowRgCommand
        {
            get { return _addArrowRgCommand; }
            private set
            {
                if (Equals(value, _addArrowRgCommand))
                    return;
                _addArrowRgCommand = value;
                OnPropertyChanged("AddArrowRgCommand");
            }
        }

        public ICommand AddArrowSellCommand
        {
            get { return _addArrowSellCommand; }
            private set
            {
                if (Equals(value, _addArrowSellCommand))
                    return;
                _addArrowSellCommand = value;
                OnPropertyChanged("AddArrowSellCommand");
            }
        }

        public ICommand AddArrowUpCommand
        {
            get { return _addArrowUpCommand; }
            private set
            {
                if (Equals(value, _addArrowUpCommand))
                    return;
                _addArrowUpCommand = value;
                OnPropertyChanged("AddArrowUpCommand");
            }
        }

        /// <summary>
        /// From here to the end of the region, every command property has a private setter.
        /// </summary>
        public ICommand ChartSettingsCommand
        {
            get { return _chartSettingsCommand; }
            private set
            {
                if (Equals(value, _chartSettingsCommand))
                    return;
                _chartSettingsCommand = value;
                OnPropertyChanged("ChartSettingsCommand");
            }
        }

        public ICommand IndicatorsManagerCommand
        {
            get { return _indicatorsManagerCommand; }
            private set
            {
                if (Equals(value, _indicatorsManagerCommand))
                    return;
                _indicatorsManagerCommand = value;
                OnPropertyChanged("IndicatorsManagerCommand");
            }
        }

        public ICommand CompareSymbolsCommand
        {
            get { return _compareSymbolsCommand; }
            private set
            {
                if (Equals(value, _compareSymbolsCommand))
                    return;
                _compareSymbolsCommand = value;
                OnPropertyChanged("CompareSymbolsCommand");
            }
        }

        /// <summary>
        /// The notified string is "ATSDeployCommand", with ATS in capitals as in the property name,
        /// not "_atsDeployCommand" as in the field.
        /// </summary>
        public ICommand ATSDeployCommand
        {
            get { return _atsDeployCommand; }
            private set
            {
                if (Equals(value, _atsDeployCommand))
                    return;
                _atsDeployCommand = value;
                OnPropertyChanged("ATSDeployCommand");
            }
        }
        public ICommand DrawTextCommand
        {
            get { return _drawTextCommand; }
            private set
            {
                if (Equals(value, _drawTextCommand))
                    return;
                _drawTextCommand = value;
                OnPropertyChanged("DrawTextCommand");
            }
        }

        public ICommand PointerCommand
        {
            get { return _pointerCommand; }
            private set
            {
                if (Equals(value, _pointerCommand))
                    return;
                _pointerCommand = value;
                OnPropertyChanged("PointerCommand");
            }
        }

        public ICommand PrintCommand
        {
            get { return _printCommand; }
            private set
            {
                if (Equals(value, _printCommand))
                    return;
                _printCommand = value;
                OnPropertyChanged("PrintCommand");
            }
        }
        /// <summary>
        /// Same private-setter, change-only notification as the commands above. The notified name
        /// must match AutoTradingCommand exactly.
        /// </summary>
        public ICommand AutoTradingCommand
        {
            get { return _autoTradingCommand; }
            private set
            {
                if (Equals(value, _autoTradingCommand))
                    return;
                _autoTradingCommand = value;
                OnPropertyChanged("AutoTradingCommand");
            }
        }
        /// <summary>
        /// The last command in the region follows the same pattern. A null assignment after a real
        /// command notifies bindings and leaves them without a command.
        /// </summary>
        public ICommand AlarmCommand
        {
            get { return _alarmCommand; }
            private set
            {
                if (Equals(value, _alarmCommand))
                    return;
                _alarmCommand = value;
                OnPropertyChanged("AlarmCommand");
            }
        }
 
        #endregion  
    }
}
