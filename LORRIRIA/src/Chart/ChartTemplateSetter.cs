/*
 * Applies a ChartTemplate to a chart part by part (settings, indicators, drawings, panel heights),
 * each part only once the chart is ready for it. _setItems records which parts are done. Each
 * Check method returns early while its precondition fails; otherwise it applies its part and sets
 * its flag. CheckAllConditions can therefore be called repeatedly and only fills in what is still
 * missing. Reset marks everything done, which turns later checks into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.LineStudies;
using static ModulusFE.StockChartX;
using Keys = System.Windows.Forms.Keys;

namespace LORRIRIA.Chart
{
    class ChartTemplateSetter
    {
        readonly IChart _stockChart;
        
        // Add callback for restore all indicators setting 
        private RestoreAllIndicatorsCallback _indicatorCallback = null;

        /// <summary>
        /// Passed to the template when settings or drawings alone are applied; indicators get
        /// _indicatorCallback instead.
        /// </summary>
        private RestoreChartSettings _restoreChartSettingsCallback;

        /// <summary>
        /// Raised just before drawings are applied, on both the combined and the drawings-only
        /// path.
        /// </summary>
        public event EventHandler ApplyingChartDrawings;

        public ChartTemplate Template { get; private set; }
        /// <summary>
        /// Flags of the template parts already applied or treated as applied; a clear flag means
        /// CheckAllConditions will still try that part.
        /// </summary>
        ChartTemplateItems _setItems;

        internal ChartTemplateSetter(IChart stockChartX, RestoreAllIndicatorsCallback indicatorCallback = null, RestoreChartSettings restoreChartSettingsCallback = null)
        {
            _stockChart = stockChartX;
            if (_stockChart == null)
                throw new NullReferenceException();

            _indicatorCallback = indicatorCallback;

            _restoreChartSettingsCallback = restoreChartSettingsCallback;
        }

        internal void SetTemplateAndWait(ChartTemplate template)
        {
            Template = template;
            // Clearing the flags makes every part pending but applies nothing; the first
            // CheckAllConditions call starts the work.
            _setItems = ChartTemplateItems.None;
        }

        internal void SetTemplateAndStart(ChartTemplate template)
        {
            Template = template;
            _setItems = ChartTemplateItems.None;
            CheckAllConditions();
        }

        internal void SetTemplateAndStart(ChartTemplateItems items, ChartTemplate template)
        {
            Template = template;
            // Marks every part except the requested ones as done. Example: items = Indicators
            // leaves only the Indicators bit clear, so CheckAllConditions applies the indicators,
            // and then the panel heights that the indicator step always follows with.
            _setItems = ChartTemplateItems.All & (~items);
            CheckAllConditions();
        }

        void CheckSettingsCondition(bool force = false)
        {
            if (Template == null)
                return;

            // Settings need records or a loaded chart, and either one is enough; force skips this
            // wait.
            if (!force && (_stockChart.RecordCount == 0 && !_stockChart.IsLoaded))
                return;

            Template.SetStockChartTemplate(ChartTemplateItems.Settings, _stockChart, null, _restoreChartSettingsCallback);

            _setItems |= ChartTemplateItems.Settings;
        }

        void CheckIndicatorsCondition()
        {
            if (Template == null)
                return;

            // Indicators need at least one record; IsLoaded is not checked on this path.
            if (_stockChart.RecordCount == 0)
                return;

            Template.SetStockChartTemplate(ChartTemplateItems.Indicators, _stockChart, _indicatorCallback, null);

            _setItems |= ChartTemplateItems.Indicators;

            CheckPanelsHeightCondition();
        }

        void CheckDrawingCondition()
        {
            if (Template == null)
                return;

            if (_stockChart.RecordCount == 0)
                return;

            OnApplyingChartDrawings();

            Template.SetStockChartTemplate(ChartTemplateItems.Drawings, _stockChart, null, _restoreChartSettingsCallback);

            _setItems |= ChartTemplateItems.Drawings;

            _stockChart.Update();
        }

        void CheckIndicatorsandDrawingsCondition()
        {
            // Besides records, this path needs a loaded chart. With records but no loaded chart,
            // CheckAllConditions falls through to the separate indicator and drawing steps.
            if (Template == null || !_stockChart.IsLoaded || _stockChart.RecordCount == 0)
            {
                return;
            }

            OnApplyingChartDrawings();

            Template.SetStockChartTemplate(ChartTemplateItems.Indicators | ChartTemplateItems.Drawings, _stockChart, _indicatorCallback, null);

            _setItems |= ChartTemplateItems.Indicators;
            _setItems |= ChartTemplateItems.Drawings;

            CheckPanelsHeightCondition();

            _stockChart.Update();
        }

        void CheckPanelsHeightCondition()
        {
            if (Template == null)
                return;

            // Panel heights are applied only after the Indicators flag is set.
            if ((_setItems & ChartTemplateItems.Indicators) != ChartTemplateItems.Indicators)
                return;

            Template.SetStockChartTemplate(ChartTemplateItems.PanelsHeight, _stockChart, null, null);

            _setItems |= ChartTemplateItems.PanelsHeight;

            try
            {
                // Once heights are applied, the Close series gets its tick box on the right and
                // shows its arrow value.
                _stockChart[SeriesTypeOHLC.Close].TickBox = TickBoxPosition.Right;
                _stockChart[SeriesTypeOHLC.Close].ShowArrowValue = true;
            }
            catch (Exception)
            {
                
                throw;
            }
        }

        internal void CheckAllConditions()
        {
            /* don't check condition if set all items*/
            if (_setItems == ChartTemplateItems.All)
            {
                return;
            }

            //Indicator template need to be set before Drawing template.
            if ((_setItems & ChartTemplateItems.Indicators) != ChartTemplateItems.Indicators &&
                (_setItems & ChartTemplateItems.Drawings) != ChartTemplateItems.Drawings)
            {
                CheckIndicatorsandDrawingsCondition();
            }
            
            // If the combined step ran, both flags are set and these steps skip; otherwise
            // indicators are tried before drawings.
            if ((_setItems & ChartTemplateItems.Indicators) != ChartTemplateItems.Indicators)
                CheckIndicatorsCondition();

            if ((_setItems & ChartTemplateItems.Drawings) != ChartTemplateItems.Drawings)
                CheckDrawingCondition();

            if ((_setItems & ChartTemplateItems.Settings) != ChartTemplateItems.Settings)
                CheckSettingsCondition();

            // Reached when panel heights are still pending while Indicators is already marked
            // done, e.g. after requesting only PanelsHeight.
            if ((_setItems & ChartTemplateItems.PanelsHeight) != ChartTemplateItems.PanelsHeight)
                CheckPanelsHeightCondition();
        }

        internal void ForceUpdateSettings()
        {
            // Applies settings even with no records and no loaded chart, but still only once.
            if ((_setItems & ChartTemplateItems.Settings) != ChartTemplateItems.Settings)
                CheckSettingsCondition(true);
        }

        internal void Reset()
        {
            // CheckAllConditions then returns at once until a Set method clears the flags.
            _setItems = ChartTemplateItems.All;
        }

        protected virtual void OnApplyingChartDrawings()
        {
            var handler = ApplyingChartDrawings;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// These properties read Template directly, so a template must be set first.
        /// </summary>
        internal List<DateTime> AutoABCDUp
        {
            get { return Template.AutoABCDUpTools; }
        }
        internal List<DateTime> AutoABCDDown
        {
            get { return Template.AutoABCDDownTools; }
        }

        internal List<AutoABCDToolSettings> AutoABCDUpSettings
        {
            get { return Template.AutoABCDUpToolsSettings; }
        }

        internal List<AutoABCDToolSettings> AutoABCDDownSettings
        {
            get { return Template.AutoABCDDownToolsSettings; }
        }
    }
}
