/*
 * Restores saved indicators, manages the single volume indicator, and turns history responses into
 * chart bars. OnHistoryCallBack ignores responses for other symbols, and for standard charts it
 * also ignores responses whose periodicity or interval differ. For MPD and SSL charts it converts
 * the raw bars and may ask for more history instead. The remaining work is then marshalled to the
 * chart's thread, where ProcessHistoryCallback appends the bars, records the last bar time and
 * close, refills Bars, reapplies auto ABCD tools and rewires broker events. RestoreAllIndicators
 * rebuilds saved indicators through RestoreIndicator, optionally adds volume, and then binds
 * pending alerts to indicators by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.PaintObjects;
using ModulusFE.Periodicity;
using static ModulusFE.StockChartX;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Classes;
using LORRIRIA.DataManager;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.UserServer;
using NLog;
using Xceed.Wpf.Toolkit;



using Color = System.Windows.Media.Color;
using CustomIndicator = LORRIRIA.Indicators.CustomIndicator;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.MessageBox;

namespace LORRIRIA.Chart
{
    public partial class ucChart : IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider
    {
        #region Public methods

        /// <summary>
        /// Rebuilds one saved indicator on the chart. It returns the CustomCalculatedIndicator
        /// wrapper when one was created, or the bare Indicator series for volume. It returns null
        /// when the saved panel cannot be ensured or a volume indicator already exists.
        /// RestoreAllIndicators checks the returned type to decide whether an extra Update call is
        /// needed.
        /// </summary>
        internal object RestoreIndicator(IndicatorSaveItem indicator)
        {            
			// The saved panel index is mapped to a panel on the chart; a null panel stops the
			// restore with a warning and nothing is added.
			var chartPanel = IndicatorSaveItem.EnsurePanelExists(StockChartX, indicator.PanelIndex);

            if (chartPanel == null)
            {
				_logger.Warn("Failed to load indicator. Indicator`s panel doesn`t exits");
                return null;
            }

            Indicator series;
			CustomCalculatedIndicator customIndicator = null;
			// Volume goes through AddVolumeIndicator. That call returns null when a volume
			// indicator already exists, and then nothing more is restored for it.
			if (indicator.Name.Equals(VOLUME))
            {
                series = AddVolumeIndicator(StockChartX, chartPanel);
                if (series == null)
                {
                    _logger.Warn("Volume indicator already exists");
                    return null;
                }
            }
            else
            {
				// Every non-volume indicator is built by the indicator manager from the saved
				// type, periodicity, interval, parameters and lines in the application time zone.
				// The saved display settings below are then copied onto the chart indicator it
				// wraps.
				customIndicator = _indManager.AddIndicator(indicator.IndicatorType, indicator.Name, chartPanel, indicator.EPeriodicity,
                                                                 indicator.Interval,
                                                                 indicator.Parameters, indicator.Lines,
                                                                 Core.GlobalCore._appTimeZone, false);

				series = customIndicator.WrappedIndicator;

                series.DrawType = indicator.DrawType;
                series.DisplayType = indicator.DisplayType;
                series.CustomDrawTypeIndex = indicator.CustomDrawTypeIndex;
                series.ShadePanelOpacity = indicator.ShadePanelOpacity;
                              
                series.Visible = indicator.Show;
				series.DisplayIndicator = indicator.DisplayIndicator;
                series.FillAreaOpacity = indicator.FillAreaOpacity;

                // Supply and demand series reuse the up and down colors for demand and supply
                // zones. Their two opacities go to active and expired zones, which overrides the
                // FillAreaOpacity set just above.
                if (series.IsSupplyAndDemand)
                {
                    series.UpColor = indicator.DemandColor;
                    series.DownColor = indicator.SupplyColor;                    
                    series.Opacity = indicator.SDActiveZoneOpacity;
                    series.FillAreaOpacity = indicator.SDExpiredZoneOpacity;
                }

                // A saved title type of None hides the title on the main series and on every twin
                // alike.
                var hideTitle = indicator.Titletype == SeriesTitleType.None;

				CheckIndicatorTitile(series, indicator.Name, true, hideTitle);

				// Twins are matched by position, so saved styles apply only when the saved and
				// newly created twin counts agree. For example, with 2 saved twins and 3 created,
				// no twin is restyled, the twins keep their defaults, and only a warning is
				// logged.
				if (indicator.Twins.Count == customIndicator.Twins.Count)
				{
					for (int i = 0; i < customIndicator.Twins.Count; i++)
					{
						var twin = customIndicator.Twins[i];
						twin.WrappedIndicator.StrokeColor = indicator.Twins[i].StrokeColor;
						twin.WrappedIndicator.StrokeThickness = indicator.Twins[i].StrokeThickness;
						twin.WrappedIndicator.StrokePattern = indicator.Twins[i].StrokePattern;
						twin.WrappedIndicator.Visible = indicator.Twins[i].Show;
						twin.WrappedIndicator.DisplayIndicator = indicator.Twins[i].DisplayIndicator;
						twin.WrappedIndicator.DrawType = indicator.Twins[i].DrawType;
						twin.WrappedIndicator.DisplayType = indicator.Twins[i].DisplayType;
						twin.WrappedIndicator.CustomDrawTypeIndex = indicator.Twins[i].CustomDrawTypeIndex;
						twin.WrappedIndicator.ShadePanelOpacity = indicator.Twins[i].ShadePanelOpacity;
						twin.WrappedIndicator.FillAreaOpacity = indicator.Twins[i].FillAreaOpacity;
						CheckIndicatorTitile(twin.WrappedIndicator, indicator.Name, false, hideTitle);
					}
				} else
				{
					_logger.Warn("Saved indicator`s twins count differs to added indicator twins count");	
				}
            }

			// Stroke settings apply on both paths. For volume this replaces the color that
			// AddVolumeIndicator copied from the chart's volume series.
			series.StrokeColor = indicator.StrokeColor;
			series.StrokeThickness = indicator.StrokeThickness;
			series.StrokePattern = indicator.StrokePattern;

			((ModulusFE.Indicators.CustomIndicator)series).Restored = true;

			// Titles on every panel are refreshed after all styling, so they pick up the
			// hidden-title choice and the newly added series.
			StockChartX.PanelsCollection.ForEach(p => p.RefreshTitileCollection());

	        // return actual calculated indicator if possible
			if (customIndicator != null)
			{
				return customIndicator;
			}
			return series;
        }

        /// <summary>
        /// Supplies data only for the indicator named VOLUME, copying every value of the chart's
        /// volume series. When there is no parent window, or it is neither visible nor windowed,
        /// the handler returns without setting e.Values.
        /// </summary>
        private void StockChartX_OnCustomIndicatorNeedsData(object sender,
            CustomIndicatorNeedsDataEventArgs e)
        {
            if (ParentWindow == null || (!ParentWindow.IsVisible && !ParentWindow.IsWindowed))
            {
                return;
            }
            if (e.Indicator.Name.Equals(VOLUME))
            {
                e.Values = StockChartX[SeriesTypeOHLC.Volume].AllValues.ToArray();
            }
        }

		/// <summary>
		/// Keeps at most one indicator named VOLUME per chart. Returns null when one already
		/// exists, when no panel was given and a new percentage-of-window panel cannot be added, or
		/// when the added indicator is not a CustomIndicator.
		/// </summary>
		internal static ModulusFE.Indicators.Indicator AddVolumeIndicator(IChart stockChartX, ChartPanel volumePanel = null)
		{
			if (stockChartX.IndicatorsCollection.Any(ind => ind.Name.Equals(VOLUME)))
			{
				return null;
			}

			if (volumePanel == null)
			{
				volumePanel = stockChartX.AddChartPanel(ChartPanel.PositionType.PercentageOfWindow);
				if (volumePanel == null)
				{
					return null;
				}
			}

			// The panel takes the first panel's background and shows whole numbers through zero
			// precision and the N0 format. Dragging is locked for this panel.
			volumePanel.Background = stockChartX.PanelsCollection.First().Background;
			volumePanel.YAxisScalePrecision = 0;
			volumePanel.FormatYValueString = "N0";
			stockChartX.SetYScale(volumePanel.Index, 0);
			volumePanel.DraggingLock = true;

            var ind = stockChartX.AddIndicator(IndicatorType.Volume, VOLUME, volumePanel, false) as ModulusFE.Indicators.CustomIndicator;
            if (ind == null)
            {
                return null;
            }                
            ind.ForceOscilatorPaint = true;
            ind.AddParameter(VOLUME, ParameterType.Integer, 0, typeof(int));
            // The stroke color follows the chart's volume series. If reading it throws, the error
            // is logged and the indicator is still returned.
            try
            {
                ind.StrokeColor = stockChartX[SeriesTypeOHLC.Volume].StrokeColor;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
   
            return ind;
		}

		/// <summary>
		/// Must run on the chart's thread. When called from another thread it re-invokes itself
		/// through Invoke and returns. Only the first indicator named VOLUME is removed, and a
		/// chart without one is left unchanged.
		/// </summary>
		internal static void RemoveVolumeIndicator(IChart stockChartX)
        {
			if (!stockChartX.CheckAccess())
			{
				stockChartX.Invoke((Action) (() => RemoveVolumeIndicator(stockChartX)));
				return;
			}

            if (stockChartX != null && stockChartX.IndicatorsCollection != null)
            {
                var volumeIndicator = stockChartX.IndicatorsCollection.FirstOrDefault(series => series != null && !string.IsNullOrEmpty(series.Name) && series.Name.Equals(VOLUME));

                if (volumeIndicator == null)
                {
                    return;
                }

                stockChartX.RemoveSeries(volumeIndicator);
            }     
		}
        
		/// <summary>
		/// Finds the volume indicator by name, as AddVolumeIndicator does, and copies the current
		/// volume series color onto it. A missing indicator is a no-op, and a failed color read is
		/// only logged.
		/// </summary>
		internal static void UpdateVolumeIndicatorColor(IChart stockChartX)
        {
			var indicator = stockChartX.IndicatorsCollection.FirstOrDefault(series => series.Name.Equals(VOLUME));
			if (indicator == null)
			{
				return;
			}
            try
            {
                indicator.StrokeColor = stockChartX[SeriesTypeOHLC.Volume].StrokeColor;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

		}

		/// <summary>
		/// Recalculates every indicator on the chart, not only volume.
		/// </summary>
		internal static void UpdateVolumeIndicatorValue(StockChartX stockChartX)
		{
			//it should recalculated to get new indicator values            
            
		    stockChartX.RecalculateIndicators();
		}

        /// <summary>
        /// Runs on the chart's thread after OnHistoryCallBack. Null bars do nothing. Only the
        /// newest BarsAmount bars are kept: for example, 1200 bars with BarsAmount 1000 give
        /// GetRange(200, 1000), which is indexes 200 to 1199.
        /// </summary>
        private void ProcessHistoryCallback(List<BarData> bars, Indicators.Request request)
        {
            if (bars == null)
            {
                return;
            }

            if (bars.Count > BarsAmount)
            {
                bars = bars.GetRange(bars.Count - BarsAmount, BarsAmount).ToList();
            }

			try
			{
                foreach (var bar in bars)
                {
                    StockChartX.AppendOHLCVValues(Symbol, bar.Date, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, false);
                }

				// Real-time X labels are used only for periodicities up to Minute in the enum's
				// order.
				StockChartX.RealTimeXLabels = Periodicity <= EPeriodicity.Minute;

				if (bars.Count > 0)
				{
					var lastBar = bars.LastOrDefault();

					// For SSL the last time and close were already set in OnHistoryCallBack, so
					// this block is skipped. For MPD, _lastBarTime was set there from the raw
					// bars, so only the close is taken here.
					if (lastBar != null && SelectedChartType != EChartType.SSL)
					{
					    if (SelectedChartType != EChartType.MPD)
					    {
					        _lastBarTime = lastBar.Date;
					    }
                        _lastClose = lastBar.Close;
						StockChartX.LastOrigClose = _lastClose;
                        StockChartX.LastOrigDate = _lastBarTime;
					}

                    // The compare-symbols manager gets the first shown bar of the main series as
                    // its reference.
                    _compareSymbolsManager.SetMainFirstBar(bars.FirstOrDefault());
				}             

				_isLoadingData = false;
                
				// Bars is cleared and refilled under its own lock, so code that locks the same
				// list never sees it half filled.
				lock (Bars)
				{
					Bars.Clear();
					Bars.AddRange(bars);
				}

                // Auto ABCD tools are added after the bars because AddAutoFib maps each date to a
                // bar index. The saved item is used once and then cleared, while the template
                // setter is applied again on every history load.
                if (_savaItem != null)
                {
                    LoadAutoABCD(_savaItem.ChartTemplate.AutoABCDUpTools, _savaItem.ChartTemplate.AutoABCDDownTools, _savaItem.ChartTemplate.AutoABCDUpToolsSettings, _savaItem.ChartTemplate.AutoABCDDownToolsSettings);
                    _savaItem = null;
                }
                else if (_templateSetter != null)
                {
					var upABCds = _templateSetter.AutoABCDUp;
					var downABCds = _templateSetter.AutoABCDDown;
					LoadAutoABCD(upABCds, downABCds, _templateSetter.AutoABCDUpSettings, _templateSetter.AutoABCDDownSettings);
                }

                HideLoadingIcon();
                RefreshChartForce();
                // Market info uses the broker's form of the symbol. The point size comes from the
                // broker's order parameters, or 1 when there are none.
                var brokeSymbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
                var orderParams = Core.GlobalCore.Broker.CurrentBroker.GetOrderParams(brokeSymbol);
                var pipCost = (orderParams != null) ? orderParams.Point : 1;

                MarketItem = new MarketInfoViewModel(brokeSymbol, pipCost);
                MarketItem.Qty = SymbolLotsQuantityKeeper.GInstance.GetSavedQty(MarketItem.Symbol);


                // Each handler is removed before it is added, so repeated history loads leave one
                // subscription per event.
                Core.GlobalCore.Broker.SymbolUpdateNeeded -= Broker_SymbolUpdateNeeded;
                Core.GlobalCore.Broker.SymbolUpdateNeeded += Broker_SymbolUpdateNeeded;

                Core.GlobalCore.Broker.BrokerConnected -= Broker_BrokerConnected;
                Core.GlobalCore.Broker.BrokerConnected += Broker_BrokerConnected;
                Core.GlobalCore.Broker.BrokerDisconnected -= Broker_BrokerDisconnected;
                Core.GlobalCore.Broker.BrokerDisconnected += Broker_BrokerDisconnected;
                Core.GlobalCore.Broker.BrokerChanged -= BrokerOnBrokerChanged;
                Core.GlobalCore.Broker.BrokerChanged += BrokerOnBrokerChanged;
				if (_templateSetter != null)
				{
					_templateSetter.CheckAllConditions();
				}
                // Everything above is in one try block, so an exception is logged and the later
                // steps are skipped; for example, an early failure means HideLoadingIcon is never
                // called.
                NotifyBarsChanged(false);                
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

    	/// <summary>
    	/// Dates and settings are paired by index. Each direction loads only when both of its lists
    	/// are non-null and the same length. A mismatched up pair is skipped entirely while the
    	/// down pair still loads, and the reverse also holds.
    	/// </summary>
    	private void LoadAutoABCD(List<DateTime> upABCD, List<DateTime> downABCD, List<AutoABCDToolSettings> upSettings, List<AutoABCDToolSettings> downSettings)
    	{
    		if (upABCD != null&& upSettings != null && upABCD.Count == upSettings.Count)
            {
                for (int i = 0; i < upABCD.Count; i++)
                {
                    AddAutoFib(true, upABCD[i], upSettings[i]);
                }
            }
            if (downABCD != null && downSettings != null && downABCD.Count == downSettings.Count)
            {
                for (int i = 0; i < downABCD.Count; i++)
                {
                    AddAutoFib(false, downABCD[i], downSettings[i]);
                }
            }
    	}

        /// <summary>
        /// Starts the timeframe overlay only once. It needs a builder that has not started yet, an
        /// overlay periodicity above the chart's own, an interval of at least 1, and
        /// ShowBarsOverlay set. When no style is set, a default OverlayBarStyle is used.
        /// </summary>
        private void TryShowBarsOverlay()
        {
            if (_timeframeOverlayBuilder == null || _timeframeOverlayBuilder.IsStarted)
            {
                return;
            }
            if (Periodicity >= BarsOverlayPeriodicity ||
                BarsOverlayInterval < 1 ||
                !ShowBarsOverlay)
            {
                return;
            }

            _timeframeOverlayBuilder.StartAndDraw(new TimeFrame() { Periodicity = BarsOverlayPeriodicity, Interval = BarsOverlayInterval },
                                                  BarsOverlayStyle ?? new OverlayBarStyle());
        }

        /// <summary>
        /// A date that is not found on the chart gives -1 and adds no tool. The tool's two anchor
        /// points share the same x and y, and the up and down fill colors are set for both the
        /// normal and the AutoDown variants.
        /// </summary>
        private void AddAutoFib(bool isUp, DateTime date, AutoABCDToolSettings style)
		{
			int xValue = GetIndex(date);
			if (xValue == -1)
			{
				return;
			}

		    const LineStudy.StudyTypeEnum paintMode = LineStudy.StudyTypeEnum.AutoABCDUpTool;
            AutoABCDUpTool AutoFib = (AutoABCDUpTool)StockChartX.CreateLineStudy(paintMode, StockChartX.GenerateUniqueName(paintMode.ToString()), SolidColorBrushCache.GetBrush(style.Color), 0);
		    AutoFib.isLineStudyHidden = false;
			AutoFib.IsUp = isUp;
			double y = isUp ? 0 : 100000000;
            AutoFib.SetXYValues(xValue, y, xValue, y);
            AutoFib.FillUpStroke = AutoFib.AutoDownFillUpStroke = style.UpColor;
            AutoFib.FillDownStroke = AutoFib.AutoDownFillDownStroke = style.DownColor;
		}

    	/// <summary>
    	/// Converts a date to a bar index using the chart's dates and the span of the current
    	/// timeframe. Any result other than OK gives -1.
    	/// </summary>
    	private int GetIndex(DateTime date)
        {
			var tf = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);
            var dates = AnchorDetails.GetChartDates(StockChartX);
            double? value;
            if (AnchorDetails.DateToIndex(date, dates, tf, out value) != DateToIndexResults.OK)
			{
				return -1;
			}
        	return (int) value.Value;
		}

        #endregion //Public methods

        #region IChartSelectedSymbolProvider

        /// <summary>
        /// Ignores responses for a different symbol. MPD and SSL charts convert the raw bars and,
        /// when the conversion comes up short, ask for more history and stop there. Other charts
        /// drop responses whose periodicity or interval no longer match the chart.
        /// </summary>
        public void OnHistoryCallBack(Indicators.Request request, List<BarData> bars)
        {
            var info = request.Selection;

            if (Symbol != info.Symbol)
            {
				return;
            }

            _company = Core.GlobalCore.DataManager.GetCompanyName(Symbol);
            if (bars.Count > 0)
            {
                int size = bars.Count;
                // With more than one raw bar, the last raw bar sets the last bar time, the last
                // quote time and the last quote price before conversion. The box size is derived
                // from the raw bars, the MPD settings, the pip size, and whether the symbol is in
                // _specSymbols.
                if (SelectedChartType == EChartType.MPD)
                {
                    if (bars.Count > 1)
                    {
                        var last = bars.Last();
                        StockChartX.LastOrigDate = _lastBarTime = _lastQuoteTime = last.Date;
                        _lastQuotePrice = last.Close;
                    }
					_renkoBoxSize = NonStandardPriceStylesHelper.GetBoxSize(bars, _template.PriceStyleSettings.MPDSettings, Core.GlobalCore.DataManager.GetPipSize(_selection.Symbol), _specSymbols.Contains(SelectedSymbol.Name));
                    bars = NonStandardPriceStylesHelper.ConvertToRenko(bars, _renkoBoxSize, BarsAmount, true);
                    // For example, with BarsAmount 500, a response holding the full 2000 raw bars
                    // requested, 300 converted bars and an unchanged periodicity, history is asked
                    // for again with 2000 and 300. If the response held fewer bars than requested,
                    // the 300 converted bars are shown.
                    if (bars.Count < BarsAmount && size >= info.BarsAmount && info.Periodicity == Periodicity)
                    {
                        ReAskMDP_SSL_History(size, bars.Count);
                        return;
                    }

                    // Only the newest BarsAmount converted bars are kept.
                    int count = bars.Count;
                    if (count > BarsAmount)
                    {
                        bars = bars.Skip(count - BarsAmount).ToList();
                    }
                }
                
                else if (SelectedChartType == EChartType.SSL)
                {
                    _linesNumber = _template.PriceStyleSettings.SSLSettings.NumberOfLines;
                    if (bars.Count > 1)
                    {
                        var last = bars.Last();
                        StockChartX.LastOrigDate = _lastBarTime = last.Date;
                    }
                    bars = NonStandardPriceStylesHelper.ConvertToLineBreak(bars, _linesNumber);
                    // Unlike MPD, the re-ask here does not check periodicity. It stops once the
                    // raw response reaches 20000 bars, so repeated requests cannot grow without
                    // end.
                    if (bars.Count < BarsAmount && size >= info.BarsAmount && size < 20000)
                    {
                        ReAskMDP_SSL_History(size, bars.Count);
                        return;
                    }

					// With more than two converted bars, the last close comes from the newest bar
					// dated strictly before the final bar, and the light SSL bar is reset.
					if (bars.Count > 2)
					{
						var last = bars.Last();
						var close = bars.LastOrDefault(a => a.Date < last.Date);
						if (close != null)
						{
							StockChartX.LastOrigClose = _lastClose = close.Close;
						}
						_lastLightSSlBar = null;
					}

                    // _sslMax and _sslMin span the open and close of the newest _linesNumber bars,
                    // walking back from the end. For example, with 3 lines and 10 bars, indexes 9,
                    // 8 and 7 are scanned; with fewer bars than lines, every bar is scanned.
                    _sslMax = 0;
                    _sslMin = double.MaxValue;
                    var shift = bars.Count - 1;
                    for (int i = 0; i < bars.Count; i++)
                    {
                        if (i >= _linesNumber)
                        {
                            break;
                        }
                        _sslMax = Math.Max(bars[shift - i].Close, _sslMax);
                        _sslMax = Math.Max(bars[shift - i].Open, _sslMax);
                        _sslMin = Math.Min(bars[shift - i].Close, _sslMin);
                        _sslMin = Math.Min(bars[shift - i].Open, _sslMin);
                    }
                }

                else
                {
                    if (Periodicity != info.Periodicity)
                    {
                        return;
                    }
                    if (Interval != info.Interval)
                    {
                        return;
                    }
                }
            }

			// The rest runs on the chart's thread. Each empty response is journaled and retried
			// while _requestCount is below 2: the count goes 0 to 1, then 1 to 2, and the third
			// empty list is processed as is. Any response that gets past the retries resets the
			// count.
			StockChartX.BeginInvokeIfNeeded(() =>
											{
                                                if (bars.Count == 0)
                                                {
                                                    Core.GlobalCore.AddItemToJournal("Feed", string.Format("Empty history received for symbol: {0}", info.Symbol), null);
                                                    if (_requestCount < 2)
                                                    {
                                                        _requestCount++;
                                                        _dataManager.GetHistory(request, true);
                                                        return;
                                                    }                                                    
                                                }
                                                _requestCount = 0;
												if (ParentWindow != null)
												{
													ParentWindow.Title = GetChartTitle();
													ParentWindow.ShortTitle = GetShortChartTitle();
												}

											    ProcessHistoryCallback(bars, request);
											});
        }

        #endregion IChartSelectedSymbolProvider

        #region Restoring Chart
        /// <summary>
        /// Skips items that do not need restoring. TrendFinder and SupplyAndDemand results are
        /// updated right after they are restored.
        /// </summary>
        private void RestoreAllIndicators(List<IndicatorSaveItem> indicators, bool restoreVolume)
        {
            foreach (var indicator in indicators)
            {
                if (!indicator.RestoreNeeded)
                {   
                    continue;
                }

                var restoredIndObject = RestoreIndicator(indicator);

                if (restoredIndObject is TrendFinder)
                {
                    ((TrendFinder)restoredIndObject).Update();
                }
                else if (restoredIndObject is SupplyAndDemand)
                {
                    ((SupplyAndDemand)restoredIndObject).Update();
                }
            }

            if (restoreVolume)
            {
                AddVolumeIndicator(StockChartX);
            }

            RefreshChartForce();
            // _indicatorsRestored is set on a pool thread about three seconds after the restore,
            // not at once.
            ThreadPool.QueueUserWorkItem(state =>
                                {
                                    Thread.Sleep(3000);
                                    _indicatorsRestored = true;
                                });
            // Makes one flat list of the manager's indicators and all their twins, so an alert can
            // bind by name to a twin line.
            List<CustomIndicator> indColl = new List<CustomIndicator>();
            foreach (var ind in _indManager.Indicators)
            {
                indColl.Add(ind);
                foreach (CustomIndicator twin in ind.Twins)
                {
                    indColl.Add(twin);
                }
            }
            // Each pending alert key is the alert, and its value says whether to start it. Symbol
            // alerts bind to the close series and the current symbol, while indicator alerts need
            // a matching first indicator. Second and third operands bind only when supported and
            // not fixed. A missing name or indicator skips that alert without adding it, and the
            // list is cleared afterwards anyway.
            if (_alertsForAdding.Count > 0)
            {
                foreach (var alert in _alertsForAdding)
                {
                    if (alert.Key is SeriesAlert)
                    {
                        var seriesAlert = alert.Key as SeriesAlert;
                        if (seriesAlert.IsSymbolAlert)
                        {
                            seriesAlert.SymbolSource = new SeriesSymbolSource(_closeSeries);
                            seriesAlert.Symbol = Symbol;
                        }
                        else
                        {
                            var ind = indColl.FirstOrDefault(p => p.Name.Equals(seriesAlert.IndicatorSeriesName));
                            if (ind == null)
                            {
                                continue;
                            }
                            seriesAlert.Indicator = ind;
                        }
                        CustomIndicator ind2 = null;
                        if (seriesAlert.SupportsParameter2 && !seriesAlert.IsFixedValue2)
                        {
                            if (seriesAlert.IndicatorSeriesName2 == null)
                            {
                                continue;
                            }
                            ind2 = indColl.FirstOrDefault(p => p.Name.Equals(seriesAlert.IndicatorSeriesName2));
                            if (ind2 == null)
                            {
                                continue;
                            }
                        }
                        CustomIndicator ind3 = null;
                        if (seriesAlert.SupportsParameter3 && !seriesAlert.IsFixedValue3)
                        {
                            if (seriesAlert.IndicatorSeriesName3 == null)
                            {
                                continue;
                            }
                            ind3 = indColl.FirstOrDefault(p => p.Name.Equals(seriesAlert.IndicatorSeriesName3));
                            if (ind3 == null)
                            {
                                continue;
                            }
                        }
                        seriesAlert.Indicator2 = ind2;
                        seriesAlert.Indicator3 = ind3;
                        _indicatorAlertContainer.AddAlert(seriesAlert);
                        try
                        {
                            // The alert starts when its value is true, or when it was running
                            // before.
                            if (alert.Value)
                            {
                                seriesAlert.Start();
                            }
                            else
                            {
                                if (seriesAlert.WasRunning)
                                {
                                    seriesAlert.Start();
                                }
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
                _alertsForAdding.Clear();
            }
			
        }

        /// <summary>
        /// Stops and removes the ATS system, then loads a selection built from the arguments, where
        /// postData set means StockRegularSession is false.
        /// </summary>
        private void LoadChart(string symbol, EPeriodicity periodicity, int interval, int barsAmount, bool gap, bool postData)
		{
            StopAndRemoveATSSystem();
            LoadChart(new ChartSelection{ Symbol = symbol, Periodicity = periodicity, Interval = interval, BarsAmount = barsAmount,
                StockRegularSession = !postData, IsGap = gap}, false);
		}

        /// <summary>
        /// Collects the horizontal line studies for orders, pending orders, alerts and predefined
        /// values, recognized by key prefix.
        /// </summary>
        private List<LineStudy> GetHLineStudiesCollection()
        {
            return StockChartX.LineStudiesCollection.Where(study => study.Key.StartsWith(OrdersLineKeyPrefix) ||
                                                        study.Key.StartsWith(PendingOrdersLineKeyPrefix) ||
                                                        study.Key.StartsWith(AlertsLineKeyPrefix) || 
                                                        study.Key.StartsWith(PredefinedValuesLineKeyPrefix)).ToList();
        }
        /// <summary>
        /// Collects ATS arrows, recognized by key suffix.
        /// </summary>
        private List<LineStudy> GetAtsArrowList()
        {
            return StockChartX.LineStudiesCollection.Where(study => study.Key.EndsWith(AtsArrowSufix)).ToList();
        }

        #endregion

		#region Reload

	    public void ReloadChart()
		{
			// Clearing _lastBarTime makes the next history load take the last bar time afresh.
			// _lastQuoteTime is cleared too, so quotes stamped in a new time zone are not
			// dropped as older than the last one seen.
			_lastBarTime = DateTime.MinValue;
			_lastQuoteTime = DateTime.MinValue;
			// Reloads the current symbol and settings with true as the second argument, whereas
			// the overload above passes false and also stops the ATS system first.
			LoadChart(new ChartSelection {Symbol = Symbol, Periodicity = Periodicity, Interval = Interval, BarsAmount = BarsAmount,
                IsGap = IsGap, StockRegularSession = !ShowPrePostMarket}, true);
		}

		#endregion
	}
}
