/*
 * Handles the indicator dialog: it opens wndAddIndicators, then applies what the user chose to the
 * chart in a fixed order. The order is removals, panel renumbering, updates, additions, validation
 * messages and patterns. The whole pass runs with the chart frozen and _skipRealTimeQuotes set;
 * afterwards the chart is melted and redrawn, and the quotes held in _quoteData are replayed
 * through OnQuote. AddIndicator and UpdateIndicator write their too-few-bars warnings into one
 * shared StringBuilder, which is shown once at the end. ValidateIndicatorSources fills empty
 * source parameters and rejects duplicates before any add or update is applied. ATSDeployWindow
 * reopens the deploy dialog after each confirmed deployment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.PaintObjects;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.Classes;
using LORRIRIA.CustomControls;
using LORRIRIA.DataManager;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LineStudy = ModulusFE.LineStudies.LineStudy;
using MessageBox = System.Windows.MessageBox;
using ParameterType = ModulusFE.ParameterType;
using Series = ModulusFE.Series;
using Text = System.Text;
using static LORRIRIA.Core;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {

        #region Indicators

        /// <summary>
        /// Opens the dialog modally and applies its result; when a selectedIndicator is given, the
        /// dialog opens with it preselected.
        /// </summary>
        private void ShowIndicatorsPropertyWindow(Indicator selectedIndicator = null)
        {
            // The dialog gets every series currently on the chart, not just a selection, along
            // with the managed indicators, the chart's own indicators and the known patterns.
            List<Series> selectedSeries = StockChartX.SeriesCollection.ToList();
            wndAddIndicators wndIndicators = new wndAddIndicators(
                Symbol,
                selectedSeries,
                _indManager.Indicators.ToList(),
                StockChartX.IndicatorsCollection,
                _patterns.Select(p => p.Key),
                new List<TradingSystemSymbols>());
            // Preselects the requested indicator, or else the first managed one; with no managed
            // indicators nothing is preselected.
            if (selectedIndicator != null)
                wndIndicators.SelectIndicator(selectedIndicator);
            else
            {
                var firstIndicator = _indManager.Indicators.FirstOrDefault();
                if (firstIndicator != null)
                    wndIndicators.SelectIndicator(firstIndicator);
            }
            wndIndicators.Owner = (Window) Core.GlobalCore.MainWindow;
            var result = wndIndicators.ShowDialog();
            // A cancelled or closed dialog (null or false) returns before the chart is frozen, so
            // nothing is changed.
            if (result == null || result == false)
                return;

            // Freeze and the quote flag must be undone together at the end; the finally block
            // below does so even when the pass throws.
            StockChartX.Freeze();
            _skipRealTimeQuotes = true;
            try
            {
            //remove selected indicators
            foreach (var indicatorGroup in wndIndicators.Indicators2Remove.GroupBy(ex => ex.Group))
            {
                var createUndo = new List<ICreateUndoRedo>();
                foreach (var indicatorEx in indicatorGroup)
                {
                    var customIndicator = _indManager.GetParentIndicatorByName(indicatorEx.Name);
                    if (customIndicator != null)
                    {
                        // The undo object is constructed from the indicator before RemoveIndicator
                        // runs.
                        var createUndoRedoIndicator = new CreateUndoRedoIndicator(this, _indManager, customIndicator);
                        _indManager.RemoveIndicator(indicatorEx.Name);
                        if (indicatorGroup.Key == null)
                        {
                            var restorePanelDecorator = new PreservePanelStructureDecorator(createUndoRedoIndicator, StockChartX);
                            UndoRedoManagerEx.TrackDeleteChange(_undoRedoManager, restorePanelDecorator);
                        }
                        else
                            createUndo.Add(createUndoRedoIndicator);
                        // A failure while recoloring post-market bars is logged and does not stop
                        // the remaining removals.
                        try
                        {
                            ColorPostMarketBars();
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn<Exception>("Failed to color post market bars.", ex);
                        }
                    }
                }
                // One delete change is tracked for the whole named group, wrapped so the panel
                // layout is preserved on undo.
                if (indicatorGroup.Key != null)
                {
                    var restorePanelDecorator = new PreservePanelStructureDecorator(new GroupCreateUndoRedo(createUndo), StockChartX);
                    UndoRedoManagerEx.TrackDeleteChange(_undoRedoManager, restorePanelDecorator);
                }
            }

            // ATS indicators are removed without any undo tracking.
            foreach (var atsIndicator in wndIndicators.ATSIndicators2Remove)
            {
                _indManager.RemoveIndicator(atsIndicator.Name);
            }

            foreach (var pattern in wndIndicators.Patterns2Remove)
            {
                RemovePatternObjects(pattern.Path);
            }

            // Gathers every panel index used by added or updated indicators, so the panels can be
            // renumbered without gaps.
            var requiredPanelsCount = new List<int>();
            requiredPanelsCount.AddRange(wndIndicators.Indicators2Add.Select(p => (int)p.PanelIndex));
            requiredPanelsCount.AddRange(wndIndicators.Indicators2Update.Select(p => (int)p.PanelIndex));
            requiredPanelsCount.AddRange(wndIndicators.ATSIndicators2Add.Select(p => (int)p.PanelIndex));
            requiredPanelsCount.AddRange(wndIndicators.ATSIndicators2Update.Select(p => (int)p.PanelIndex));
            requiredPanelsCount = requiredPanelsCount.Distinct().OrderBy(p => p).ToList();
            // Panel 0 is left out because it always keeps index 0 in the map below.
            if (requiredPanelsCount.Contains(0))
                requiredPanelsCount.Remove(0);
            // Maps each requested index to a consecutive one from 1 in ascending order. Example:
            // requested {0, 3, 5} gives [3, 5], mapped 3→1 and 5→2, leaving nextIdx at 3.
            var panelIdxs = new Dictionary<int, int> {{0, 0}};
            var nextIdx = 1;
            for (int i = 0; i < requiredPanelsCount.Count; i++)
            {
                panelIdxs[requiredPanelsCount[i]] = nextIdx;
                nextIdx++;
            }
            // Rewrites PanelIndex in place on the dialog's objects, so all later code sees the
            // compacted index. Each lookup succeeds because every collected index was put in the
            // map.
            foreach (var indicator2Add in wndIndicators.Indicators2Add)
            {
                indicator2Add.PanelIndex = (IndicatorPanel)panelIdxs[(int)indicator2Add.PanelIndex];
            }
            foreach (var indicator2Update in wndIndicators.Indicators2Update)
            {
                indicator2Update.PanelIndex = (IndicatorPanel)panelIdxs[(int)indicator2Update.PanelIndex];
            }
            foreach (var atsIndicator2Add in wndIndicators.ATSIndicators2Add)
            {
                atsIndicator2Add.PanelIndex = (IndicatorPanel)panelIdxs[(int)atsIndicator2Add.PanelIndex];
            }
            foreach (var atsIndicator2Update in wndIndicators.ATSIndicators2Update)
            {
                atsIndicator2Update.PanelIndex = (IndicatorPanel)panelIdxs[(int)atsIndicator2Update.PanelIndex];
            }
            // A visible volume series counts one more panel; in the example above nextIdx becomes
            // 4.
            var volumeSeries = StockChartX.GetSeriesByName(VOLUME);
            if (volumeSeries != null && volumeSeries.Visible)
                nextIdx++;
            // Adds panels until the count reaches nextIdx. The loop stops early if AddChartPanel
            // returns null, so it cannot spin forever. New panels copy the first panel's
            // background.
            while (StockChartX.PanelsCount < nextIdx)
            {
                var panel = StockChartX.AddChartPanel();
                if (panel == null)
                    break;
                panel.Background = StockChartX.PanelsCollection.First().Background;
            }

            // Shared collector for too-few-bars warnings from UpdateIndicator and AddIndicator,
            // shown once after all changes.
            var IndicatorsValidationResult = new Text.StringBuilder();
            foreach (var indicator2Update in wndIndicators.Indicators2Update)
            {
                // Validation may also fill empty source parameters; a duplicate source skips only
                // this indicator.
                if (!ValidateIndicatorSources(indicator2Update))
                {
                    MessageBox.Show(
                        string.Format("Can't update indicator '{0}', it has same value for few sources, verify its.", indicator2Update.Name),
                        "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    continue;
                }
                var updatableIndicator = _indManager.GetParentIndicatorByName(indicator2Update.Name);
                if (updatableIndicator != null)
                {
                    // Properties are snapshotted before and after the update. An undo step is
                    // recorded only if UpdateIndicator returned true and the snapshots differ.
                    var propertiesUndoRedo = new PropertiesUndoRedoIndicator(this, _indManager, updatableIndicator);
                    propertiesUndoRedo.SaveOldProperties();
                    if (UpdateIndicator(indicator2Update, IndicatorsValidationResult))
                    {
                        propertiesUndoRedo.SaveNewProperties();
                        if (propertiesUndoRedo.HasChanges())
                            _undoRedoManager.TrackChange(() => propertiesUndoRedo.ApplyNewProperties(),
                                () => propertiesUndoRedo.ApplyOldProperties());
                    }
                }
            }

            // ATS updates go through the managed indicator when one exists; otherwise the chart's
            // own indicator of the same name is used.
            foreach (var indicator in wndIndicators.ATSIndicators2Update)
            {
                var customIndicator = _indManager.GetParentIndicatorByName(indicator.Name);
                if (customIndicator != null)
                {
                    if (customIndicator.WrappedIndicator != null)
                    {
                        // A null time frame clears Periodicity and Interval.
                        var tf = wndAddIndicators.FromIndicatorTimeFrame(indicator.IndicatorTimeFrame);
                        customIndicator.Periodicity = tf?.Periodicity;
                        customIndicator.Interval = tf?.Interval;
                        SetIndicatorParams(customIndicator.WrappedIndicator, indicator.Params);
                        customIndicator.Update();
                        // When the panel changed, the indicator's series and each "Name
                        // SeriesName" sub-series are moved. Its horizontal lines are deleted and
                        // recreated on the new panel, because lines are not moved with series.
                        if (customIndicator.WrappedIndicator.Panel.Index != (int) indicator.PanelIndex)
                        {
                            int panelIdx = (int)indicator.PanelIndex;
                            StockChartX.MoveSeries(indicator.Name, panelIdx);
                            foreach (SeriesProperty seriesProperty in indicator.Series)
                            {
                                StockChartX.MoveSeries(string.Format("{0} {1}", indicator.Name, seriesProperty.Name), panelIdx);
                            }
                            if (indicator.Lines != null)
                            {
                                foreach (var plotSeriesIndicatorLine in indicator.Lines)
                                {
                                    StockChartX.RemoveObject(plotSeriesIndicatorLine.PlotName);
                                    var line = (LineStudy)StockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.Horizontal,
                                                                             plotSeriesIndicatorLine.PlotName, new SolidColorBrush(plotSeriesIndicatorLine.Color), panelIdx);
                                    // Recreated lines are not saved with the chart and cannot be
                                    // selected by the user.
                                    line.IsSaveable = false;
                                    line.Selectable = false;
                                }
                            }
                        }
                        UpdateIndicatorSeries(indicator.Series, indicator.Name, false);
                        UpdateIndicatorLines(indicator.Lines, indicator.Name, customIndicator);
                    }
                }
                else
                {
                    // Fallback for indicators that exist only in the chart's collection, matched
                    // by exact, case-sensitive name; only parameters, series and lines are
                    // updated.
                    var atsIndicator = StockChartX.IndicatorsCollection.FirstOrDefault(p => p.Name.Equals(indicator.Name));
                    if (atsIndicator != null)
                    {
                        SetIndicatorParams(atsIndicator, indicator.Params);
                        UpdateIndicatorSeries(indicator.Series, indicator.Name, false);
                        UpdateIndicatorLines(indicator.Lines, indicator.Name, customIndicator);
                    }
                }
            }

            foreach (var pattern in wndIndicators.Patterns2Update)
            {
                // When no entry matches, FirstOrDefault yields a default pair whose Key is null,
                // which the check below detects.
                var oldPattern = _patterns.FirstOrDefault(p => p.Key.Path.Equals(pattern.Path));
                if (oldPattern.Key != null)
                {
                    oldPattern.Key.Color = pattern.Color;
                    UpdatePatternObjects(oldPattern);
                }

            }

            foreach (var indicatorGroup in wndIndicators.Indicators2Add.GroupBy(ex => ex.Group))
            {
                var createUndo = new List<ICreateUndoRedo>();
                foreach (var indicator in indicatorGroup)
                {
                    // Sky Trader is refused on the MPD price style with a message, and no undo
                    // step is recorded.
                    if (SelectedChartType == EChartType.MPD && indicator.Type == IndicatorType.SkyTrader)
                    {
                        MessageBox.Show("Sky Trader indicator is not available for MPD price style.");
                    }
                    else
                    {
                        CustomCalculatedIndicator addedIndicator = null;
                        // AddIndicator returns false when the indicator was added, so the negated
                        // result means success; only then is the feature tracked and an undo step
                        // created.
                        var ok2AddIndicator = AddIndicator(indicator, IndicatorsValidationResult, out addedIndicator);
                        if (!ok2AddIndicator)
                        {
                            AnalyticHelper.TrackFeature(EFeatureGroup.ATS, indicator.Type.ToString());
                            var createUndoRedoIndicator = new CreateUndoRedoIndicator(this, _indManager, addedIndicator);
                            // Same grouping rule as for removals: ungrouped adds are tracked one
                            // by one, grouped adds as one change.
                            if (indicatorGroup.Key == null)
                            {
                                var restorePanelDecorator = new PreservePanelStructureDecorator(createUndoRedoIndicator, StockChartX);
                                UndoRedoManagerEx.TrackCreateChange(_undoRedoManager, restorePanelDecorator);
                            } else
                                createUndo.Add(createUndoRedoIndicator);
                        }
                    }
                }
                if (indicatorGroup.Key != null)
                {
                    var restorePanelDecorator = new PreservePanelStructureDecorator(new GroupCreateUndoRedo(createUndo), StockChartX);
                    UndoRedoManagerEx.TrackCreateChange(_undoRedoManager, restorePanelDecorator);
                }
            }

            // ATS indicators are added without a panel (null) and without undo tracking; series
            // and lines are styled only if the manager returned an indicator.
            foreach (var atsIndicator in wndIndicators.ATSIndicators2Add)
            {
                CustomCalculatedIndicator createIndicator;
                var apldTf = wndAddIndicators.FromIndicatorTimeFrame(atsIndicator.IndicatorTimeFrame);
                // With no time frame the indicator is added with null periodicity and interval.
                if (apldTf == null)
                    createIndicator = _indManager.AddIndicator(atsIndicator.Type, atsIndicator.Name, null, null, null,
                        atsIndicator.Params, atsIndicator.Lines, GlobalCore._appTimeZone);
                else
                    createIndicator = _indManager.AddIndicator(atsIndicator.Type, atsIndicator.Name, null, apldTf.Periodicity, apldTf.Interval,
                        atsIndicator.Params, atsIndicator.Lines, GlobalCore._appTimeZone);
                if (createIndicator != null)
                {
                    UpdateIndicatorSeries(atsIndicator.Series, atsIndicator.Name, false);
                    UpdateIndicatorLines(atsIndicator.Lines, atsIndicator.Name, createIndicator);
                }
            }

            // All collected warnings are shown in one message box rather than one per indicator.
            string error = IndicatorsValidationResult.ToString();
            if (!string.IsNullOrWhiteSpace(error))
            {
                MessageBox.Show(error, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // Adds every pattern in the dialog's Patterns list.
            foreach (var pattern in wndIndicators.Patterns)
            {
                AddPatterns(pattern);
            }
            // Panel titles are refreshed once, after all series have been added, moved or removed.
            StockChartX.PanelsCollection.ForEach(p => p.RefreshTitileCollection());
            }
            finally
            {
                // Melt and the forced refresh run before the quote flag is cleared, so the
                // replayed quotes reach a chart that is already redrawn.
                StockChartX.Melt();
                RefreshChartForce();
                _skipRealTimeQuotes = false;
                // The queue is drained inside a lock on _quoteData, in arrival order, until it is
                // empty.
                lock (_quoteData)
                {
                    while (_quoteData.Count > 0)
                    {
                        OnQuote(_quoteData.Dequeue());
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the indicator was not added, either because of duplicate sources or
        /// because the manager returned null; it returns false on success. ind stays null on the
        /// validation failure path.
        /// </summary>
        private bool AddIndicator(IndicatorEx indicator, StringBuilder IndicatorsValidationResult, out CustomCalculatedIndicator ind)
        {
            ind = null;
            if (!ValidateIndicatorSources(indicator))
            {
                MessageBox.Show(
                    string.Format("Can't add indicator '{0}', it has same value for few sources, verify it.", indicator.Name),
                    "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            var tf = wndAddIndicators.FromIndicatorTimeFrame(indicator.IndicatorTimeFrame);
            // PanelIndex has already been compacted by the caller, so this picks the renumbered
            // panel.
            var panel = StockChartX.GetPanelByIndex((int)indicator.PanelIndex);
            // Parameters are passed as null here and applied afterwards through SetIndicatorParams
            // on the wrapped indicator.
            if (tf == null)
                ind = _indManager.AddIndicator(indicator.Type, indicator.Name, panel, null, null, null, indicator.Lines, GlobalCore._appTimeZone);
            else
                ind = _indManager.AddIndicator(indicator.Type, indicator.Name, panel, tf.Periodicity, tf.Interval, null, indicator.Lines, GlobalCore._appTimeZone);
            if (ind == null)
                return true;
            SetIndicatorParams(ind.WrappedIndicator, indicator);
            UpdateCustomIndicatorDisplayType(indicator);
            UpdateIndicatorSeries(indicator.Series, indicator.Name, indicator.ShowValues);
            UpdateIndicatorLines(indicator.Lines, indicator.Name, ind);
            // Checks the current parameter values against the chart's record count. A non-empty
            // result only adds a warning and still counts as a successful add.
            var validationResult = ind.ValidateParameters(
                indicator.Params.Select(x => x.DefaultValue).ToList(), StockChartX.RecordCount);
            if (validationResult != null && validationResult.Count > 0)
            {
                IndicatorsValidationResult.AppendFormat("{0}:", indicator.Name);
                IndicatorsValidationResult.AppendLine();
                IndicatorsValidationResult.AppendLine("Too few bars selected to display the indicator correctly. Add more bars to the chart to display the indicator correctly.");
            }
            return false;
        }

        /// <summary>
        /// Returns false when the managed indicator has no wrapped indicator, or when no chart
        /// indicator has this name; otherwise it applies the changes and returns true.
        /// </summary>
        public bool UpdateIndicator(IndicatorEx indicatorEx, StringBuilder indicatorsValidationResult)
        {
            var customIndicator = _indManager.GetParentIndicatorByName(indicatorEx.Name);
            if (customIndicator != null)
            {
                if (customIndicator.WrappedIndicator == null)
                    return false;
                var tf = wndAddIndicators.FromIndicatorTimeFrame(indicatorEx.IndicatorTimeFrame);
                customIndicator.Periodicity = tf?.Periodicity;
                customIndicator.Interval = tf?.Interval;
                SetIndicatorParams(customIndicator.WrappedIndicator, indicatorEx);
                var validationResult = customIndicator.ValidateParameters(
                    indicatorEx.Params.Select(x => x.DefaultValue).ToList(), StockChartX.RecordCount);
                // Warnings are written only when a builder is supplied, so callers may pass null
                // to skip them.
                if (validationResult != null && validationResult.Count > 0 && indicatorsValidationResult != null)
                {
                    indicatorsValidationResult.AppendFormat("{0}:", indicatorEx.Name);
                    indicatorsValidationResult.AppendLine();
                    indicatorsValidationResult.AppendLine("Too few bars selected to display the indicator correctly. Add more bars to the chart to display the indicator correctly.");
                }
                // Recalculates after the time frame and parameters are set, and before any panel
                // move.
                customIndicator.Update();
                if (customIndicator.WrappedIndicator.Panel.Index != (int) indicatorEx.PanelIndex)
                {
                    int panelIdx = (int)indicatorEx.PanelIndex;
                    // The target panel's fixed height for this indicator type is applied before
                    // the series move into it.
                    _indManager.ApplyPanelFixedHeightForIndicator(StockChartX.GetPanelByIndex(panelIdx), indicatorEx.Type);
                    StockChartX.MoveSeries(indicatorEx.Name, panelIdx);
                    foreach (SeriesProperty seriesProperty in indicatorEx.Series)
                    {
                        StockChartX.MoveSeries(string.Format("{0} {1}", indicatorEx.Name, seriesProperty.Name), panelIdx);
                    }
                    if (indicatorEx.Lines != null)
                    {
                        foreach (var plotSeriesIndicatorLine in indicatorEx.Lines)
                        {
                            StockChartX.RemoveObject(plotSeriesIndicatorLine.PlotName);
                            var line = StockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.Horizontal,
                                                                     plotSeriesIndicatorLine.PlotName, new SolidColorBrush(plotSeriesIndicatorLine.Color), panelIdx);
                            line.IsSaveable = false;
                            line.Selectable = false;
                        }
                    }
                }
                UpdateCustomIndicatorDisplayType(indicatorEx);
                UpdateIndicatorSeries(indicatorEx.Series, indicatorEx.Name, indicatorEx.ShowValues);
                UpdateIndicatorLines(indicatorEx.Lines, indicatorEx.Name, customIndicator);
            }
            else
            {
                // Chart-only indicators get new parameters and series styling, but no panel move,
                // line update or display-type change.
                var atsIndicator = StockChartX.IndicatorsCollection.FirstOrDefault(p => p.Name.Equals(indicatorEx.Name));
                if (atsIndicator == null)
                    return false;
                SetIndicatorParams(atsIndicator, indicatorEx);
                UpdateIndicatorSeries(indicatorEx.Series, indicatorEx.Name, indicatorEx.ShowValues);
            }
            return true;
        }

        /// <summary>
        /// Looks for the first parameter of type CustomIndicatorDisplayType and derives two display
        /// types from it; if there is none, nothing changes.
        /// </summary>
        private void UpdateCustomIndicatorDisplayType(IndicatorEx indicator)
        {
            for (int i = 0; i < indicator.Params.Count; ++i)
            {
                if (indicator.Params[i].ParameterType == ParameterType.CustomIndicatorDisplayType)
                {
                    // Any value other than the three cases below leaves both types as Area.
                    IndicatorDisplayType sin = IndicatorDisplayType.Area;
                    IndicatorDisplayType cos = IndicatorDisplayType.Area;
                    var displayType = (CustomIndicatorDisplayType)indicator.Params[i].DefaultValue;
                    switch (displayType)
                    {
                        case CustomIndicatorDisplayType.Histogram:
                            sin = cos = IndicatorDisplayType.Histogram;
                            break;
                        case CustomIndicatorDisplayType.SimpleLine:
                            sin = cos = IndicatorDisplayType.SimpleLine;
                            break;
                        case CustomIndicatorDisplayType.SpectrumAccumulator:
                            sin = IndicatorDisplayType.Accumulator;
                            cos = IndicatorDisplayType.Spectrum;
                            break;
                    }

                    // Series alternate by position: even indexes get the first type, odd indexes
                    // the second. Example: SpectrumAccumulator with 4 series gives 0 and 2
                    // Accumulator, 1 and 3 Spectrum.
                    for (int j = 0; j < indicator.Series.Count; j++)
                    {
                        if (j % 2 == 0)
                            indicator.Series[j].DisplayType = sin;
                        else
                            indicator.Series[j].DisplayType = cos;
                    }
                    // Only the first matching parameter is used.
                    return;
                }
            }
        }

        #endregion Indicators

        #region ATS
        /// <summary>
        /// Shows the deploy dialog. After each confirmed deployment it shows the system's view
        /// modally and then calls itself again, so the cycle repeats until the user cancels. Each
        /// confirmation adds one nested call.
        /// </summary>
        private void ATSDeployWindow()
        {
            var window = new Auto_Trading_System.wndATSDeploy(this, AtsSystem) { ShowOrders = this.ShowOrdersTable };
            window.Owner = (Window)GlobalCore.MainWindow;
            var ok = window.ShowDialog();
            if (ok.HasValue && ok.Value)
            {
                var view = new Auto_Trading_System.ucAutoTradingSystemView(window.SelectedSystem);
                // The view window has a fixed width of 800, and its height is taken from the
                // view's parentHeight.
                var wndView = new Window
                {
                    Width = 800,
                    Height = view.parentHeight,
                    Content = view,
                    Owner = (Window)GlobalCore.MainWindow,
                    Title = "Auto Trading System"
                };
                wndView.ShowDialog();
                ATSDeployWindow();
            }
        }
        #endregion ATS
        
        /// <summary>
        /// Checks only parameters whose type is in SourcesParams, and returns false as soon as two
        /// of them resolve to the same value.
        /// </summary>
        private bool ValidateIndicatorSources(IndicatorEx indicatorEx)
        {
            // Candidate sources are the full names of all chart series, upper-cased.
            List<string> seriesNames = StockChartX.SeriesCollection.Select(series1 => series1.FullName.ToUpper()).ToList();

            List<string> resultList = new List<string>();
            foreach (var param in indicatorEx.Params.Where(ex => SourcesParams.Contains(ex.ParameterType)))
            {
                // An empty Symbol parameter is set to the chart's symbol and is not counted in the
                // duplicate check.
                if (param.ParameterType == ParameterType.Symbol && string.IsNullOrEmpty(param.DefaultValue.ToString()))
                    param.DefaultValue = StockChartX.Symbol;
                else
                {
                    if (string.IsNullOrEmpty(param.DefaultValue.ToString()))
                    {
                        // An empty source is filled with the first series name not yet used.
                        // Example: series A and B, first parameter "A", second empty: A is taken,
                        // so the second becomes B.
                        foreach (var seriesName in seriesNames)
                        {
                            if (!resultList.Exists(p => p.Equals(seriesName)))
                            {
                                param.DefaultValue = seriesName;
                                break;
                            }
                        }
                    }
                    // The comparison is exact and case-sensitive, so a user-entered value
                    // differing only in case from an upper-cased fill counts as distinct.
                    if (!resultList.Exists(p => p.Equals(param.DefaultValue.ToString())))
                        resultList.Add(param.DefaultValue.ToString());
                    else
                        return false;
                }
            }
            return true;
        }
	}
}
