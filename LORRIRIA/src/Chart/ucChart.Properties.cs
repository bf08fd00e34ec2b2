/*
 * Holds the chart control's bindable state and the reactions to it: most setters skip equal values
 * and raise a property change; symbol, timeframe and chart-type changes on a loaded chart are
 * deferred to the UI dispatcher, where confirmation prompts decide whether to revert or to reload
 * the chart. The constructor wraps the view in drawing and chart decorators, subscribes to chart,
 * shortcut and calendar events and starts a one-second timer that applies pending light refreshes.
 * The top-right panel label is shared: an automated trading system shows its name and position
 * side there, and a matrix label with its own context menu can take the same slot. Broker events
 * keep the market item and the Spread text current, always writing them on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.CustomControls;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.PernissionManager;
using LORRIRIA.Trading;

using Xceed.Wpf.Toolkit;

using Binding = System.Windows.Data.Binding;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using GroupBox = System.Windows.Controls.GroupBox;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using LORRIRIA.Broker;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Helpers;

using Environment = System.Environment;
using Image = System.Windows.Controls.Image;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Rectangle = System.Windows.Shapes.Rectangle;
using ModulusFE.IndicatorEngine;
using LORRIRIA.Chart.Alerts;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider
    {
        /// <summary>
        /// Tears down the running system: stops it, detaches this chart from its three events and
        /// from core alerts, removes its indicators, then drops the reference. ShowATSLabel runs
        /// even when no system was attached, so the label is always redrawn, here with empty text
        /// because AtsSystem is null by then.
        /// </summary>
        public void StopAndRemoveATSSystem()
        {
            if (AtsSystem != null)
            {
                AtsSystem.StopSystem();
                AtsSystem.TradingAction -= AtsSystemOnTradingAction;
                AtsSystem.AddToPositionStateChanged -= AtsSystem_AddToPositionStateChanged;
                AtsSystem.CandleEncapsulation -= AtsSystem_CandleEncapsulation;
                _core.UnsubscribeFromAlerts(this);
                RemoveATSDataFromChart();
                AtsSystem = null;
            }

            ShowATSLabel();
        }

        /// <summary>
        /// Indicator removal, symbol removal, forced refresh and clearing all happen under the lock
        /// on _atsIndicatorsList. Other code that locks the same list therefore never sees it half
        /// removed. The list is cleared only after every indicator has left the indicator manager.
        /// </summary>
        private void RemoveATSDataFromChart()  {
            lock (_atsIndicatorsList) {
                foreach (var indicator in _atsIndicatorsList)
                {
                    _indManager.RemoveIndicator(indicator);
                }

                RemoveATSSymbolFromChart();
                RefreshChartForce();

                _atsIndicatorsList.Clear();
            }
        }

        /// <summary>
        /// When the panel or its root canvas is missing, or the main window is closing, the label
        /// is left alone and only a chart update runs.
        /// </summary>
        private void ShowATSLabel()
        {
            if (_chartPanel == null || _chartPanel._rootCanvas == null || _core.MainWindow.IsClosing)
            {
                StockChartX.Update();
                return;
            }

            var panel = StockChartXView.GetPanelByIndex(_chartPanel.Index);
            if (panel == null) return;

            var lbl = panel.ATSLabel;
            
            if (lbl == null)
                return;

            lbl.FontSize = 12;
            lbl.Foreground = StockChartXView.BoxInfoForecolor;

            // The double-click handler is reset before it is reattached, so repeated calls never
            // stack handlers; it is attached only when a system name is shown.
            panel.ATSLabelDoubleClick = null;
            lbl.Text = AtsSystem != null? AtsSystem.Name : string.Empty;
            lbl.HorizontalAlignment = HorizontalAlignment.Right;

            Canvas.SetRight(lbl, 10);
            Canvas.SetTop(lbl, 4);
            if (!string.IsNullOrEmpty(lbl.Text))
                panel.ATSLabelDoubleClick += LblATSOnMouseDown;

            // Appends the position side to the text set just above, when the system reports one.
            UpdateATSLablePositionSide();
            StockChartX.Update();
        }


        /// <summary>
        /// Rewrites the label as name plus upper-cased side, e.g. a system named "Trend" with side
        /// "long" shows "Trend / LONG". It does nothing when the system reports no side, so the
        /// plain name stays.
        /// </summary>
        private void UpdateATSLablePositionSide()
        {
            if (AtsSystem == null || _chartPanel == null || _chartPanel._rootCanvas == null || _core.MainWindow.IsClosing)
                return;

            var side = AtsSystem.GetPositionSide();
            if (string.IsNullOrEmpty(side)) return;
            var panel = StockChartXView.GetPanelByIndex(_chartPanel.Index);
            if (panel == null) return;
            var lbl = panel.ATSLabel;
            
            if (lbl == null)
                return;

            lbl.Text = AtsSystem.Name + " / " + side.ToUpper();
        }

        /// <summary>
        /// Shares the panel's ATSLabel with the trading-system label. Passing remove=true clears
        /// the text, the Tag marker and the context menu, then asks for order data again. Otherwise
        /// the label is (re)built as a matrix label.
        /// </summary>
        public void UpdateMatrixLabel(string alertName = null, bool remove = false)
        {
            if (_chartPanel == null || _core.MainWindow.IsClosing)
                return;

            var panel = StockChartXView.GetPanelByIndex(_chartPanel.Index);
            if (panel == null) return;

            var lbl = panel.ATSLabel;
            
            if (lbl == null)
                return;

            if (remove)
            {
                lbl.Text = string.Empty;
                lbl.Tag = null;
                lbl.ContextMenu = null;
                OnOrdersDataNeeded();
                return;
            }

            AddMatrixLabel(lbl, alertName);
        }

        /// <summary>
        /// The text is refreshed on every call: a null or empty alertName gives "Matrix", and "X"
        /// gives "Matrix (Alert: X)". The styling and menu that follow are built only once.
        /// </summary>
        private void AddMatrixLabel(TextBlock lbl, string alertName)
        {
            if (string.IsNullOrEmpty(alertName))
            {
                lbl.Text              = "Matrix";
            }
            else
            {
                lbl.Text     = $"Matrix (Alert: {alertName})";
            }

            // A Tag of "Matrix" marks a label whose menu is already built; returning here stops a
            // second menu and duplicate Click handlers from being added.
            if (lbl.Tag != null && lbl.Tag.ToString() == "Matrix")
                return;

            lbl.Foreground        = StockChartXView.BoxInfoForecolor;
            lbl.Tag               = "Matrix";

            lbl.ContextMenu = new ContextMenu();
            var editItem = new MenuItem { Header = "Edit" };
            editItem.Click += editItem_Click;
            lbl.ContextMenu.Items.Add(editItem);

            var removeItem = new MenuItem { Header = "Remove" };
            removeItem.Click += removeItem_Click;
            lbl.ContextMenu.Items.Add(removeItem);

            lbl.HorizontalAlignment = HorizontalAlignment.Right;

            Canvas.SetRight(lbl, 10);
            Canvas.SetTop(lbl, 4);
        }

        void removeItem_Click(object sender, RoutedEventArgs e)
        {
            // Removes the matrix tied to this chart's current Symbol through the global
            // grid-trading manager. The label is not cleared here.
            Core.GlobalCore.GridTradingManager.RemoveMatrix(Symbol);
        }

        void editItem_Click(object sender, RoutedEventArgs e)
        {
            ShowAddMatrixWindow();
        }

        private void LblATSOnMouseDown(object sender, EventArgs e)
        {
            ATSDeployWindow();
        }

        /// <summary>
        /// Backing field for HasNewMessages; the setter raises a change only when the value
        /// differs.
        /// </summary>
        private bool _hasNewMessages;

        public bool HasNewMessages
        {
            get { return _hasNewMessages; }
            set
            {
                if (value.Equals(_hasNewMessages))
                {
                    return;
                }
                _hasNewMessages = value;
                OnPropertyChanged("HasNewMessages");
            }
        }

        /// <summary>
        /// Backing field for NotifyNewMessage, guarded the same way.
        /// </summary>
        private bool _notifyNewMessage;

        public bool NotifyNewMessage
        {
            get { return _notifyNewMessage; }
            set
            {
                if (value.Equals(_notifyNewMessage))
                {
                    return;
                }
                _notifyNewMessage = value;
                OnPropertyChanged("NotifyNewMessage");
            }
        }

        /// <summary>
        /// Spread is kept as display text and starts at "0"; broker handlers below set it.
        /// </summary>
        private string _spread = "0";

        public string Spread
        {
            get { return _spread; }
            set
            {
                if (value == _spread) return;
                _spread = value;
                OnPropertyChanged("Spread");
            }
        }

        /// <summary>
        /// Nullable so that "no price" differs from any real price; Nullable.Equals treats two
        /// nulls as equal, so clearing it twice raises one change.
        /// </summary>
        private double? _rightClickPrice;

        public double? RightClickPrice
        {
            get { return _rightClickPrice; }
            set
            {
                if (value.Equals(_rightClickPrice))
                {
                    return;
                }
                _rightClickPrice = value;
                OnPropertyChanged("RightClickPrice");
            }
        }

        /// <summary>
        /// The getter returns false while StockChartX is not yet created, but the setter reads
        /// StockChartX directly, so it needs the chart decorator to exist.
        /// </summary>
        public bool MagnetTool
        {
            get { if (StockChartX == null) return false; return StockChartX.MagnetTool; }
            set
            {
                if (StockChartX.MagnetTool == value)
                {
                    return;
                }
              
                // The highlight brush is taken from the current template's magnet colour only when
                // the tool is being switched on; switching it off keeps the last brush.
                if (value)
                {
                    StockChartX.HighlitedBarColor = new SolidColorBrush(LastTemplate.MagnetToolColor);
                }

                StockChartX.MagnetTool = value;
                OnPropertyChanged("MagnetTool");
            }
        }

        /// <summary>
        /// Volatile so that reads from other threads see the latest flag without caching.
        /// </summary>
        private volatile bool _isCrosshairActive;

        public bool IsCrosshairActive
        {
            get { return _isCrosshairActive; }
            set
            {
                if (value.Equals(_isCrosshairActive))
                {
                    return;
                }
                _isCrosshairActive = value;
                
                OnPropertyChanged("IsCrosshairActive");

                // Turning crosshairs on cancels any drawing in progress before switching the view
                // tool. Turning them off disables crosshairs and moves the info panel back to the
                // top left.
                if (_isCrosshairActive)
                {
                    StockChartX.CancelDrawing();
                    ChangeViewTool(ViewTool.CrossHairs);
                }
                else
                {
                    StockChartX.CrossHairs = false;
                    StockChartX.InfoPanelPosition = ModulusFE.InfoPanelPositionEnum.TopLeft;
                }
            }
        }

        private AutoCompleteFilterPredicate<object> _symbolFilterPredicate;

        public AutoCompleteFilterPredicate<object> SymbolFilterPredicate
        {
            get
            {
                return _symbolFilterPredicate;
            }
            set
            {
                // Equals compares delegate targets and methods, so assigning the same lambda
                // instance again raises nothing.
                if (Equals(value, _symbolFilterPredicate)) return;
                _symbolFilterPredicate = value;
                OnPropertyChanged("SymbolFilterPredicate");
            }
        }

        private bool _isInfoBoxActive;

        public bool IsInfoBoxActive
        {
            get { return _isInfoBoxActive; }
            set
            {
                if (value.Equals(_isInfoBoxActive))
                {
                    return;
                }
                _isInfoBoxActive = value;
               
                OnPropertyChanged("IsInfoBoxActive");

                // Mirrors the crosshair setter: on enables the info-box view tool, off hides the
                // box and resets the panel position.
                if (IsInfoBoxActive)
                {
                    ChangeViewTool(ViewTool.InfoBox);
                }
                else
                {
                    StockChartX.InfoPanelPosition = ModulusFE.InfoPanelPositionEnum.TopLeft;
                    StockChartX.BoxInfo = false;
                }
            }
        }

        private List<Symbol> _predefinedSymbols;

        public List<Symbol> PredefinedSymbols
        {
            get { return _predefinedSymbols; }
            set
            {
                if (Equals(value, _predefinedSymbols)) return;
                _predefinedSymbols = value;
                OnPropertyChanged("PredefinedSymbols");
            }
        }

        /// <summary>
        /// Symbols that take a one-day timeframe instead of one-minute when the chart type is MPD;
        /// the symbol and timeframe setters both check this list.
        /// </summary>
        private List<string> _specSymbols = new List<string>() { "USDOLLAR", "XAU/USD", "XAG/USD" , "XPT/USD"};

        /// <summary>
        /// Volatile because the queued dispatcher action below reads and may restore this field
        /// after the setter has returned.
        /// </summary>
        private volatile Symbol _selectedSymbol;

        public Symbol  SelectedSymbol
        {
            get { return _selectedSymbol; }
            set
            {
                // Reference comparison: a different Symbol instance with the same name still
                // counts as a change.
                if (value == _selectedSymbol) return;
                var tmp = _selectedSymbol;
                _selectedSymbol = value;
                if (IsChartLoaded)
                {
                    // On a loaded chart the new value is stored at once, and the PropertyChanged
                    // at the end of the setter fires with it. The confirmation prompts run later
                    // on the UI thread, reached through a thread-pool hop. If any prompt refuses,
                    // the field is set back to the previous symbol and a second change
                    // notification restores the binding. Otherwise ChangeSymbol receives the new
                    // and the old symbol.
                    ThreadPool.QueueUserWorkItem(state => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The PowerFib prompt is asked only when an earlier symbol existed; the
                        // ATS, alerts and compare-symbol prompts are asked every time.
                        if ((tmp != null && !PowerFibConfirmation()) || !AtsConfirmation() || !AlertsConfirmation() || !CompareSymbolConfirmation())
                        {
                            _selectedSymbol = tmp;
                            OnPropertyChanged("SelectedSymbol");
                            return;
                        }

                        ChangeSymbol(_selectedSymbol, tmp);
                    })));
                }
                else
                {
                    //если меняем на mpd, выбираем valtf сами, иначе показываем данные по прошлому символу
                    if (SelectedChartType == EChartType.MPD && _selectedSymbol != null)
                    {
                        // Before the chart loads, choosing a symbol on an MPD chart picks the
                        // timeframe: 1 Minute normally, 1 Day for a symbol in _specSymbols, e.g.
                        // "XAU/USD" gives 1 Day.
                        var per = EPeriodicity.Minute;
                        if (_specSymbols.Contains(SelectedSymbol.Name))
                        {
                            per = EPeriodicity.Day;
                        }
                         SelectedTimeFrame = new TimeFrame { Interval = 1, Periodicity = per };
                    }
                }

                OnPropertyChanged("SelectedSymbol");
            }
        }

        private bool _isRegularWsp;

        public bool IsRegularWsp
        {
            get { return _isRegularWsp; }
            set
            {
                if (value == _isRegularWsp)
                {
                    return;
                }
                _isRegularWsp = value;
                OnPropertyChanged("IsRegularWsp");
            }
        }

        private object _lastUpdateTimeLocker = new object();

        private DateTime _lastUpdateTime = DateTime.Now;

        /// <summary>
        /// Read-only view of _symbol, which starts as an empty string.
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
        }

        public int Interval { get; set; }

        public EPeriodicity Periodicity { get; set; }

        public PriceStyleSettings PriceStyleSettings { get; set; }

        public int BarsAmount { get; set; }


        public bool IsGap { get; set; }
        public string chartTimeZoneInfo { get; set; }

        private TimeFrame _selectedTimeFrame;

        public TimeFrame SelectedTimeFrame
        {
            get { return _selectedTimeFrame; }
            set
            {
                // An equal timeframe is ignored, except on MPD charts, where every assignment goes
                // on to the checks below.
                if (Equals(value, _selectedTimeFrame) && SelectedChartType != EChartType.MPD)
                    return;

                var tmp = _selectedTimeFrame;

                _selectedTimeFrame = value;
                if (IsChartLoaded)
                {

                    // Like SelectedSymbol, the new value is stored and announced at once; the
                    // checks and the reload run later on the UI thread and may put the old value
                    // back.
                    ThreadPool.QueueUserWorkItem(state => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (SelectedChartType == EChartType.MPD)
                        {
                            // On an MPD chart, a change away from the fixed timeframe is refused.
                            // A regular symbol whose previous timeframe was 1 Minute, or a
                            // _specSymbols symbol whose previous one was 1 Day, gets that previous
                            // value restored. For example, picking 5 Minute on a regular MPD chart
                            // returns it to 1 Minute. This check reads tmp and SelectedSymbol
                            // without null tests.
                            if ((!_specSymbols.Contains(SelectedSymbol.Name) && tmp.Interval == 1 && tmp.Periodicity == EPeriodicity.Minute)
                                ||
                                (_specSymbols.Contains(SelectedSymbol.Name) && tmp.Interval == 1 &&
                                 tmp.Periodicity == EPeriodicity.Day))
                            {
                                _selectedTimeFrame = tmp;
                                OnPropertyChanged("SelectedTimeFrame");
                                return;
                            }
                        }



                        // The PowerFib prompt is asked only when a previous timeframe existed; the
                        // ATS prompt is always asked.
                        if ((tmp != null && !PowerFibConfirmation()) || !AtsConfirmation())
                        {
                            _selectedTimeFrame = tmp;
                            OnPropertyChanged("SelectedTimeFrame");
                            return;
                        }

                        // IsChartLoaded is read again because it may have changed while the action
                        // waited in the dispatcher queue. Chart objects are removed before the
                        // reload, and selection and order data are refreshed after it.
                        if (IsChartLoaded)
                        {
                            RemoveObjectsWhenChartChanged(false);
                            LoadChart(Symbol, _selectedTimeFrame.Periodicity, _selectedTimeFrame.Interval,
                              BarsAmount, IsGap, ShowPrePostMarket);

                            OnSelectionChanged();
                            OnOrdersDataNeeded();
                        }
                    })));

                }


                OnPropertyChanged("SelectedTimeFrame");

            }

        }

        /// <summary>
        /// Reads the permission on every access, so a permission change takes effect at the next
        /// check without any notification.
        /// </summary>
        public bool ExtraPriceStylesAllowed { get { return Core.GlobalCore.PermissionManager[PermissionType.ExtraPriceStylesAllowed]; } }

        private EChartType _selectedChartType;

        public EChartType SelectedChartType
        {
            get { return _selectedChartType; }
            set
            {
                if (value == _selectedChartType) return;
                // tmp holds the requested type; unlike the other two setters, the field is not
                // changed before the queued action. On a loaded chart the PropertyChanged at the
                // end of the setter therefore reports the old type, and the new type is stored
                // only after every prompt accepts.
                var tmp = value;
                if (IsChartLoaded)
                {

                    ThreadPool.QueueUserWorkItem(state => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A refusal here returns without any notification; the binding was already
                        // reset by the setter's own notification.
                        if (!PowerFibConfirmation() || !AtsConfirmation())
                        {
                            return;
                        }
                        //если mpd или ssl на статичное юзерсервера, делать нечего
                        if (tmp == EChartType.MPD || tmp == EChartType.SSL)
                        {
                            // MPD and SSL need the extra-price-styles permission and the
                            // compare-symbol confirmation; without them a change notification
                            // sends the control back to the stored type. Compare symbols are
                            // cleared before either type is applied.
                            if (!ExtraPriceStylesAllowed || !CompareSymbolConfirmation())
                            {
                                OnPropertyChanged("SelectedChartType");
                                return;
                            }
                            //если общий - очищаем, потом добавим
                            if (_compareSymbolsManager != null)
                            {
                                _compareSymbolsManager.Clear();
                            }
                        }

                        _selectedChartType = tmp;

                        OnPropertyChanged("SelectedChartType");
                        if (_selectedChartType == EChartType.MPD)
                        {
                            // Entering MPD removes the first NonTimeLine indicator, if there is
                            // one. It then assigns the fixed 1 Minute or 1 Day timeframe through
                            // the SelectedTimeFrame setter, which queues its own confirmation and
                            // reload pass. BarsAmount is capped at 500, so 800 becomes 500 and 300
                            // stays.
                            var i = _indManager.Indicators.FirstOrDefault(a => a.IndicatorType == ModulusFE.IndicatorType.NonTimeLine);
                            if (i != null)
                                _indManager.RemoveIndicator(i);
                            var per = EPeriodicity.Minute;
                            if (_specSymbols.Contains(SelectedSymbol.Name))
                            {
                                per = EPeriodicity.Day;
                            }
                            SelectedTimeFrame = new TimeFrame { Interval = 1, Periodicity = per };

                            if (BarsAmount > 500)
                                BarsAmount = 500;
                        }

                        if (IsChartLoaded)
                        {
                            RemoveObjectsWhenChartChanged(false);
                            LoadChart(Symbol, _selectedTimeFrame.Periodicity, _selectedTimeFrame.Interval, BarsAmount, IsGap, ShowPrePostMarket);

                            OnSelectionChanged();
                            OnOrdersDataNeeded();
                        }
                    })));

                }
                else
                {
                    // Before the chart loads, MPD or SSL without the permission falls back to
                    // Candle; any other type is stored as given.
                    if (!ExtraPriceStylesAllowed && (tmp == EChartType.MPD || tmp == EChartType.SSL))
                    {
                        _selectedChartType = EChartType.Candle;
                    }
                    else
                        _selectedChartType = tmp;
                  }
                OnPropertyChanged("SelectedChartType");
               
            }
        }

        private ModulusFE.LinePattern _selectedLinePattern;
        public ModulusFE.LinePattern SelectedLinePattern
        {
            get { return _selectedLinePattern; }
            set
            {
                // After the stored pattern changes, it is pushed to the selected chart object;
                // setting the same pattern does nothing.
                if (value == _selectedLinePattern) return;
                _selectedLinePattern = value;
                OnPropertyChanged("SelectedLinePattern");

                //применяем паттерн к обьекту
                OnSelectedObjectStrokeTypeChanged();
            }
        }

        private Color _selectedColor = Colors.Black;
        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                // Color is a struct, so Equals compares channel values; after a change the colour
                // is applied to the selected object.
                if (value.Equals(_selectedColor)) return;
                _selectedColor = value;
                OnPropertyChanged("SelectedColor");
                //применяем цвет кисти к обькту
                OnSelectedObjectColorChanged();
            }
        }

        private int _selectedThickness = 2;
        public int SelectedThickness
        {
            get { return _selectedThickness; }
            set
            {
                // A changed thickness, default 2, is applied to the selected object's stroke right
                // after the notification.
                if (value == _selectedThickness) return;
                _selectedThickness = value;
                OnPropertyChanged("SelectedThickness");
                //применяем трешнесс к обькту
                OnSelectedObjectStrokeThicknessChanged();
            }
        }

        public Core _core { get; set; }

        private bool _toolsAutoSelect;
        /// <summary>
        /// No equality guard: every assignment raises PropertyChanged, even one with the same
        /// value.
        /// </summary>
        public bool ToolAutoSelect
        {
            get { return _toolsAutoSelect; }
            set
            {
                _toolsAutoSelect = value;
                OnPropertyChanged("ToolAutoSelect");
            }
        }

        public string Id { get; private set; }
        public DateTime CreationDateTime { get; set; }

        /// <summary>
        /// Set of line study types kept in a read-only list for template customisation lookups.
        /// </summary>
        private readonly List<ModulusFE.LineStudies.LineStudy.StudyTypeEnum> _objectsForTemplateCastomizations = new List
            <ModulusFE.LineStudies.LineStudy.StudyTypeEnum>
                      {
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Normal,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.MultiLine,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Studies_Line,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.TLine,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Arrow,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.LongShortPosition,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Fibonacci_Retracement,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Fibonacci_Arc,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Gann_Line,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Gann_Fan,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.GannBox,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.AndrewsPitchforkLine,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Triangle,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Ellipse,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Rectangle,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.RegressionLine,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.PriceChannel,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.PriceProjection,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.PriceRetracement,
                      };


        /// <summary>
        /// One undo/redo manager per chart instance, created with the control.
        /// </summary>
        private readonly UndoRedoManager _undoRedoManager = new UndoRedoManager();


        #region Индикаторы и параметры

        /// <summary>
        /// Open key/value store on the control, public and created empty.
        /// </summary>
        public Dictionary<object, object> Tags = new Dictionary<object, object>();

        #endregion

        private DelayedEmailsSender _atsEmailSender = new DelayedEmailsSender();


        private ModulusFE.LineStudies.LineStudy.StudyTypeEnum _lastStudyType = ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Unknown;

        private Guid _sessionId = Guid.NewGuid();
        private string _symbol = string.Empty;
        private DateTime _lastBarTime = DateTime.MaxValue;
        private int _ticksInBar = 1;
        private volatile bool _firstChartLoading = true;
        private ChartTemplateItems _templateItemsLoadingChart = ChartTemplateItems.All;
        private ChartTemplateItems _templateSavingItems = ChartTemplateItems.All;

        /// <summary>
        /// Second set of line study types, holding the SmartFib and MultiLine kinds.
        /// </summary>
        private List<ModulusFE.LineStudies.LineStudy.StudyTypeEnum> _templateSavingIgnoreTypes = new List<ModulusFE.LineStudies.LineStudy.StudyTypeEnum>
                      {
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.SmartFib,
                          ModulusFE.LineStudies.LineStudy.StudyTypeEnum.MultiLine
                      };

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms, so its handler
        /// must not touch WPF objects directly.
        /// </summary>
        private System.Timers.Timer _updateTimer = new System.Timers.Timer(1000);
        private MarketInfoViewModel _marketItem = new MarketInfoViewModel("", 1);
        private DateTime _lastUpdate = DateTime.Now;
        private bool _settingsApplied = true;
        /// <summary>
        /// Maps each alert to a flag; public and created empty.
        /// </summary>
        public Dictionary<Alerts.Alert, bool> _alertsForAdding = new Dictionary<Alerts.Alert, bool>();
        /// <summary>
        /// -1 stands for no right-click price recorded yet.
        /// </summary>
        private double _lastRightClickPrice = -1;
        /// <summary>
        /// Indicators added for the trading system; RemoveATSDataFromChart locks on this list and
        /// empties it.
        /// </summary>
        private readonly List<LORRIRIA.Indicators.CustomCalculatedIndicator> _atsIndicatorsList = new List<LORRIRIA.Indicators.CustomCalculatedIndicator>();
        private readonly List<LORRIRIA.Indicators.IBarsSubscriber> _subscribers = new List<LORRIRIA.Indicators.IBarsSubscriber>();
        private DateTime _lastQuoteTime = DateTime.MinValue;
        private readonly Dictionary<string, TradableSmartFibStyle> _smartFibsStyle = new Dictionary<string, TradableSmartFibStyle>();
        /// <summary>
        /// -1 stands for no bar waiting to be selected.
        /// </summary>
        private int _needSelectBarIdx = -1;
        private Dictionary<DateTime, Color> _AppliedBarColors = new Dictionary<DateTime, Color>();

        public ucChart()
        {
            // DataContext is set to the control itself before InitializeComponent, so the XAML
            // bindings resolve against these properties while the markup loads.
            IsRegularWsp = true;
            DataContext = this;
            InitializeComponent();
            CreationDateTime = DateTime.UtcNow;

            // StockChartX wraps the drawing decorator, which wraps StockChartXView, so chart calls
            // made through StockChartX go through both layers.
            _currentDrawingDecorator = new CurrentDrawingDecorator(StockChartXView);
            StockChartX = new ChartDecorator(_currentDrawingDecorator);
            _currentDrawingDecorator.UserPartialDrawingCompleted += CurrentDrawingDecorator_OnUserPartialOrFullDrawingCompleted;
            // Charts are registered through a WeakReference, so the shared _charts list does not
            // keep a closed chart alive.
            _charts.Add(new WeakReference(this));
            IsVisibleChanged += OnIsVisibleChanged;
            _quoteData = new Queue<QuoteData>();

            StockChartX.DisableZoomArea = true;
            StockChartX.EditIndicator += StockChartXOnEditIndicator;
            StockChartX.EditIndicatorAlert += StockChartXOnEditIndicatorAlert;
            _patterns = new Dictionary<Pattern, List<string>>();

            // The template setter receives callbacks that restore indicators and chart settings
            // when a template is applied.
            _templateSetter = new ChartTemplateSetter(StockChartX, RestoreAllIndicators, RestoreChartSettings);
            _templateSetter.ApplyingChartDrawings += TemplateSetterOnApplyingChartDrawings;

            Bars = new RangeObservableCollection<BarData>();
            IsGap = false;
            _studyType = ModulusFE.LineStudies.LineStudy.StudyTypeEnum.Unknown;
            _artTool = ModulusFE.ArtToolType.None;

            StockChartX.UserDrawingComplete += StockChartXOnUserDrawingComplete;
            StockChartX.UserDrawingStarting += StockChartXOnUserDrawingStarting;
            StockChartX.ChartZoom += StockChartXOnChartZoom;
            Id = Guid.NewGuid().ToString();
            StockChartX.DragDropStarted += StockChartXOnDragDropStarted;
            StockChartX.DragDropEnded += StockChartXOnDragDropEnded;
            StockChartX.LineStudiesLoad += StockChartXOnLineStudiesLoad;
            StockChartX.LineStudyBeforeDelete += ChartOnLineStudyBeforeDelete;

            InitializeCommands();

            // Symbol search matches the typed text against both the name and the company of each
            // item, which is cast to Symbol.
            SymbolFilterPredicate = (search, item) => LORRIRIA.Interfaces.Symbol.PartialSymbolMatchByNameAndCompany(search, (LORRIRIA.Interfaces.Symbol)item);

            StockChartX.MouseMove += StockChartXOMouseMove;
            StockChartX.PreviewMouseUp += StockChartXOnPreviewMouseUp;
            StockChartX.AlertIconDoubleClick += StockChartXOnAlertIconDoubleClick;
            StockChartX.EditLineStudy += StockChartX_EditLineStudy;
            StockChartX.SmartFibChanged += StockChartX_SmartFibChanged;
            StockChartX.AddIndicatorAlert += StockChartXOnAddIndicatorAlert;
            StockChartX.RemoveIndicator += StockChartXOnRemoveIndicator;

            // The timer starts in the constructor, so it ticks before the chart loads; its handler
            // checks flags before doing any work.
            _updateTimer.Elapsed += UpdatingTimerOnElapsed;
            _updateTimer.Start();

            AtsLaunchSettings = new ATSLaunchSettings();
            _timeframeOverlayBuilder = new TimeframeOverlayBuilder(this);

            // A second visibility handler that only clears the cached optimised template whenever
            // visibility changes.
            IsVisibleChanged += (sender, args) => _applyAllOptimizedTemplate = null;

            // Subscribes to the global shortcut and economic calendar managers, which hold a
            // reference to this chart while subscribed.
            Core.GlobalCore.ShortCutManager.OnAction += ShortCutManagerOnOnAction;
            Core.GlobalCore.EconomicCalendarManager.ActiveOrdersUpdated += EconomicCalendarManagerOnActiveOrdersUpdated;
        }

        private void StockChartX_SmartFibChanged()
        {
            UpdateSmartFibs();
        }

        /// <summary>
        /// Setting a different market item also hands it to the ucMSW child control before the
        /// change notification.
        /// </summary>
        private MarketInfoViewModel MarketItem
        {
            get { return _marketItem; }
            set
            {
                if (value == _marketItem) return;
                _marketItem = value;
                ucMSW.SetMarketItem(value);
                OnPropertyChanged("MarketItem");
            }
        }

        /// <summary>
        /// Only quotes for the connected default account of the current broker are used; updates
        /// for any other account are ignored.
        /// </summary>
        private void Broker_SymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs e)
        {
            if (Core.GlobalCore.Broker == null)
                return;

            var account = Core.GlobalCore.Broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsConnected && p.IsDefault);
            if (account == null || e.BrokerAccount != account.AccountID)
                return;

            // Bid and Ask are copied only when the quote's symbol matches the current market item,
            // and the spread text is shown with one decimal, e.g. 1.27 gives "1.3".
            Action update = () =>
            {
                if (MarketItem != null && MarketItem.Symbol == e.Symbol)
                {
                    MarketItem.Bid = e.Bid;
                    MarketItem.Ask = e.Ask;
                    Spread = MarketItem.Spread.ToString("N1");
                }
            };

            // Runs at once on the UI thread, otherwise it is queued on the dispatcher.
            if (Dispatcher.CheckAccess())
                update();
            else
                Dispatcher.BeginInvoke(update);
        }

        /// <summary>
        /// A disconnect resets the spread text to "0" on the UI thread.
        /// </summary>
        private void Broker_BrokerDisconnected(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                Spread = "0";
            else
                Dispatcher.BeginInvoke(new Action(() => Spread = "0"));
        }

        private void Broker_BrokerConnected(object sender, EventArgs e)
        {
            UpdateSpreadInfo();
        }

        private void BrokerOnBrokerChanged(object sender, EventArgs eventArgs)
        {
            UpdateSpreadInfo();
        }

        /// <summary>
        /// Calls from other threads are queued back onto the dispatcher, so the body below always
        /// runs on the UI thread.
        /// </summary>
        private void UpdateSpreadInfo()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateSpreadInfo));
                return;
            }

            var brokerSymbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            var orderParams = Core.GlobalCore.Broker.CurrentBroker.GetOrderParams(brokerSymbol);
            // When the broker has no order parameters for the symbol, a point size of 1 is used.
            var point = orderParams == null ? 1d : orderParams.Point;
            // A new market item replaces the old one, then the quantity saved for that symbol is
            // restored into it.
            MarketItem = new MarketInfoViewModel(brokerSymbol, point);
            MarketItem.Qty = SymbolLotsQuantityKeeper.GInstance.GetSavedQty(MarketItem.Symbol);
        }

        /// <summary>
        /// Runs once per second on a timer thread. Until the economic calendar reports ready, it
        /// polls on each tick; on the tick where it becomes ready, event markers are added if they
        /// are enabled.
        /// </summary>
        private void UpdatingTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            if (!_isEconomicalCalendarLoaded)
            {
                _isEconomicalCalendarLoaded = _core.EconomicCalendarManager.IsCalendarReady;
                if (_isEconomicalCalendarLoaded && _showEventMarkers)
                    AddEconomicEventOnChart();
            }

            // _updateByTimer is cleared before the refresh, so any number of requests between two
            // ticks lead to a single light refresh.
            if (!_updateByTimer)
                return;

            _updateByTimer = false;
            RefreshChartLight();
        }

        private void StockChartXOnRemoveIndicator(object sender, ModulusFE.EventArgs<ModulusFE.Indicators.Indicator> eventArgs)
        {
            // Indicator removal requested from the chart is ignored while commands cannot run.
            if (!CanExecuteCommand())
                return;

            RemoveIndicator(eventArgs.Data);
        }

    }
}
