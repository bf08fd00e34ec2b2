/*
 * Draws dashed rectangles on a chart from the data provider's bars for the configured time frames,
 * through an EncapsulationBuilder. The builder is drawn again when the chart's close series is
 * painted, when the chart scrolls, when the bar collection changes or when the source element
 * changes. It is cleared when drawing is switched off or the source disconnects. Scroll and bar
 * handlers are attached in the constructor, but Refresh does nothing until IsEnable is true;
 * Cleanup detaches the constructor's handlers and removes the drawn objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.Interfaces;
using System.Collections.Specialized;

namespace LORRIRIA.Chart.Encapsulation
{
    /// <summary>
    /// Settings passed once to the EncapsulationManager constructor, which copies what it needs
    /// into its own fields.
    /// </summary>
    internal class EncapsulationConfiguration
    {
        public IChart Chart { get; set; }
        public IAlertDataProvider DataProvider { get; set; }
        public List<LORRIRIA.Indicators.Encapsulations.TimeFrame> TimeFrames { get; set; }
        public String Alias { get; set; }
        public System.Windows.Media.Brush Brush { get; set; }
        public System.Threading.SynchronizationContext ViewContext { get; set; }
    }

    internal class EncapsulationManager
    {
        /// <summary>
        /// Start of every object key the builder creates. The alias and a per-instance id follow
        /// it, for example "Encapsulation_ES_0_" for alias ES and the first instance.
        /// </summary>
        internal const string KeyPrefix = "Encapsulation_";

        /// <summary>
        /// Shared by all instances, so each manager gets its own number and its own key prefix.
        /// </summary>
        private static int _lastId = 0;

        private readonly IAlertDataProvider _alertDataProvider;
        private readonly List<LORRIRIA.Indicators.Encapsulations.TimeFrame> _timeFrames;
        private readonly String _alias;
        private readonly Core _core;
        private bool _isEnable;
        private readonly LORRIRIA.Indicators.Encapsulations.EncapsulationBuilder _builder;
        /// <summary>
        /// One dashed, 1-pixel outline in the configured brush, passed to the builder on every
        /// Refresh.
        /// </summary>
        private readonly LORRIRIA.Indicators.Encapsulations.EncapsulationBuilder.RectangleProperties _properties;
        private IChart _chart;

        public bool IsEnable
        {
            get
            {
                return _isEnable;
            }
            set
            {
                // The field must be set before Refresh runs, because Refresh returns at once while
                // IsEnable is false.
                _isEnable = value;
                if (this.IsEnable)
                {
                    // The close series is looked up by the chart symbol plus ".close". If the
                    // chart has no such series, drawing goes on without repaint-driven refreshes.
                    ModulusFE.Series closeSer = _chart.GetSeriesByName(_chart.Symbol + ".close");
                   if(closeSer != null) 
                    closeSer.IndicatorPaintedEvent += closeSer_IndicatorPaintedEvent;
                    Refresh();
                    _alertDataProvider.OnSourceElementChanged += AlertDataProviderOnOnSourceElementChanged;
                    
                }
                else
                {
                    ModulusFE.Series closeSer = _chart.GetSeriesByName(_chart.Symbol + ".close");
                    if(closeSer != null) 
                    closeSer.IndicatorPaintedEvent -= closeSer_IndicatorPaintedEvent;

                    _alertDataProvider.OnSourceElementChanged -= AlertDataProviderOnOnSourceElementChanged;
                    // Switching off removes the drawn rectangles, and the source-element handler
                    // is detached so no later refresh is triggered from there.
                    _builder.ClearObjects();
                }
            }
        }

        private void closeSer_IndicatorPaintedEvent(object sender, EventArgs e)
        {
            Refresh();
        }

        internal EncapsulationManager(EncapsulationConfiguration configuration)
        {
            var id = _lastId++;

            _builder = new LORRIRIA.Indicators.Encapsulations.EncapsulationBuilder(configuration.Chart, KeyPrefix + configuration.Alias + "_" + id + "_");

            _properties = new LORRIRIA.Indicators.Encapsulations.EncapsulationBuilder.RectangleProperties { Stroke = configuration.Brush, LinePattern = ModulusFE.LinePattern.Dash, StrokeThickness = 1 };

            _core = Core.GlobalCore;
            _alertDataProvider = configuration.DataProvider;
            _timeFrames = configuration.TimeFrames;
            _alias = configuration.Alias;
            _chart = configuration.Chart;

            // These are attached regardless of IsEnable; Refresh itself blocks drawing while
            // disabled.
            _chart.ChartScroll += ChartOnChartScroll;
            _chart.ChartZoom +=ChartOnChartZoom;

            _alertDataProvider.Bars.CollectionChanged += BarsOnCollectionChanged;
            _alertDataProvider.OnSourceDisconnected += AlertDataProviderOnOnSourceDisconnected;
        }

        private void ChartOnChartZoom(object sender, EventArgs eventArgs)
        {
        }

        private void ChartOnChartScroll(object sender, EventArgs args)
        {
            // No redraw while the left mouse button is held, which skips the many scroll events
            // fired during a drag.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                Refresh();
            }
        }

        private void BarsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // New bars only extend what is drawn, so the existing objects are kept.
                case NotifyCollectionChangedAction.Add:
                    Refresh();
                    break;
                // On remove, replace, move or reset, the old rectangles may no longer match the
                // bars, so they are cleared before redrawing.
                default:
                    _builder.ClearObjects();
                    Refresh();
                    break;
            }
        }

        private void AlertDataProviderOnOnSourceElementChanged(object sender, EventArgs eventArgs)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                // Besides the mouse check, this path also requires a loaded chart before drawing.
                if (_chart != null && _chart.IsLoaded)
                Refresh();
            }
        }

        protected void Refresh()
        {
            if(!IsEnable) return;

            DateTime? lastFromChart = null;
            // The chart's last scrolled record is turned into a timestamp. When the chart gives
            // none, null is passed to the builder as the last time.
            var _lastScrollRecord = (int)_chart.LastScrollRecord;
            var timeStampToScrollRecordValue = _chart.GetTimestampByIndex(_lastScrollRecord);
            if (timeStampToScrollRecordValue != null)
                lastFromChart = timeStampToScrollRecordValue;

            // ToList takes a copy, so the builder works on a fixed list even if the bar collection
            // changes during drawing.
            var bars = _alertDataProvider.Bars.ToList();
            _builder.Refresh(bars, _core.TimeZone, _timeFrames, _properties, lastFromChart);
        }

        private void AlertDataProviderOnOnSourceDisconnected(object sender, EventArgs eventArgs)
        {
            this.Cleanup();
        }

        public void Cleanup()
        {
            _chart.ChartScroll -= ChartOnChartScroll;
            _chart.ChartZoom -= ChartOnChartZoom;
            _alertDataProvider.OnSourceElementChanged -= AlertDataProviderOnOnSourceElementChanged;
            _alertDataProvider.Bars.CollectionChanged -= BarsOnCollectionChanged;
            _alertDataProvider.OnSourceDisconnected -= AlertDataProviderOnOnSourceDisconnected;
            _builder.ClearObjects();
        }
    }
}
