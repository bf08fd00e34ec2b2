/*
 * Shows a dialog for editing the indicators, chart patterns and trading-system symbols of one
 * chart symbol. The constructor turns the chart's current custom indicators, their drawn series,
 * the patterns and the symbols into list-item wrappers and hands them to the IndicatorsList
 * control, merging custom indicators into named groups on the way. GetList builds one wrapper,
 * copying each series' look from the chart onto the indicator's defined series. When OK is
 * pressed, the control's selections and removal lists are split into add, update and remove lists
 * and DialogResult is set; callers should read those properties only after a true result. Two
 * static helpers convert between IndicatorTimeFrame values and periodicity/interval pairs.
 */
namespace LORRIRIA.Chart
{
    using ModulusFE;
    using ModulusFE.Indicators;
    using LORRIRIA.Classes;
    using LORRIRIA.CustomControls;
    using LORRIRIA.Helper;
    using LORRIRIA.Indicators;
    using LORRIRIA.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    ///     Interaction logic for wndAddIndicators.xaml
    /// </summary>
    public partial class wndAddIndicators : Window
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="wndAddIndicators" /> class.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="allSeries">All series.</param>
        /// <param name="listIndicators">The list indicators.</param>
        /// <param name="indicatorsSeries">The indicators series.</param>
        /// <param name="patterns">Patterns</param>
        /// <param name="atsSymbols">ATS Symbols</param>
        public wndAddIndicators(string symbol, List<Series> allSeries, List<CustomCalculatedIndicator> listIndicators, IEnumerable<Indicator> indicatorsSeries, IEnumerable<Pattern> patterns, List<TradingSystemSymbols> atsSymbols)
        {
            // These are static members of IndicatorPropertyEditor, so every editor shares the last
            // symbol and series list assigned here. They are set before InitializeComponent, and
            // so before any control of this window is built.
            IndicatorPropertyEditor.Symbol = symbol;
            IndicatorPropertyEditor.Series = allSeries;

            this.InitializeComponent();

            this.IndicatorsList.IsAdditionalSymbol = Core.GlobalCore.DataManager.IsAdditionalSymbol(symbol);
            // The catalog of indicators that can be added is the whole parameter table except
            // summation indicators.
            this.IndicatorsList.Indicators = StockChartX_IndicatorsParameters.Indicators.Where(p => p.IndicatorType != IndicatorType.SummationIndicator).ToList();

            var lstList = new List<ListItemWrapper>();
            foreach (var indicator in listIndicators)
            {
                // Twin indicators get no entry of their own, so only non-twin indicators appear in
                // the selected list.
                if (!indicator.WrappedIndicator.IsTwin)
                {
                    var list = GetList(indicator, indicatorsSeries, allSeries);
                    lstList.Add(list);
                }
            }

            // Each pattern is shown under its file name without extension. The wrapper holds a new
            // Pattern built from the path and color, not the instance that was passed in.
            lstList.AddRange(patterns.Select(i => new ListItemWrapper(System.IO.Path.GetFileNameWithoutExtension(i.Path), new Pattern(i.Path, i.Color))));

            // Items whose name starts with "LORRIRIACustom_" are pulled out of the flat list and
            // re-added as one grouped entry per group name. The group is the second '_'-separated
            // token, so "LORRIRIACustom_A_x" and "LORRIRIACustom_A_y" both land in group "A".
            var customIndicators = lstList.Where(p => p.Name.StartsWith("LORRIRIACustom_")).ToList();
            // The custom items are taken out of the flat list first so they are not shown both on
            // their own and inside their group.
            foreach (var ci in customIndicators)
                lstList.Remove(ci);
            var groups = new List<string>();
            foreach (var ci in customIndicators)
            {
                // Every such name starts with the prefix, so the split always yields at least two
                // tokens; a name of just "LORRIRIACustom_" yields the empty group "". Groups keep
                // the order in which they are first seen.
                var m = ci.Name.Split('_');
                if (m.Length >= 2 && !groups.Contains(m[1]))
                    groups.Add(m[1]);
            }
            foreach (var group in groups)
            {
                // The prefix includes the trailing '_', so group "A" does not pick up
                // "LORRIRIACustom_AB_x". For the empty group the prefix becomes
                // "LORRIRIACustom__", which the bare name does not match; the list is then empty
                // and the next line skips the group.
                var lstItems = customIndicators.Where(p => p.Name.StartsWith("LORRIRIACustom_" + group + "_")).Select(p => p.Params).ToList();
                if (lstItems.Count == 0) continue;

                var lstIndicators = lstItems.OfType<IndicatorEx>().ToList();

                // A group shows values only if its first IndicatorEx does; a group with no
                // IndicatorEx items gets false.
                var showValues = lstIndicators.Count > 0 && lstIndicators[0].ShowValues;
                // Each indicator in the group is stamped with the group name.
                lstItems.OfType<IndicatorEx>().ForEach(ex => ex.Group = group);

                lstList.Add(new LockableListItemWrapper(lstItems, group, false) { ShowValues = showValues });
            }

            // The control receives plain indicators first, then patterns, then the grouped custom
            // entries.
            this.IndicatorsList.SelectedIndicators = lstList;
            this.IndicatorsList.SelectedATSSymbols = atsSymbols.Select(i => new ListItemWrapper(i, i.DisplayName)).ToList();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Indicators2Add.
        /// </summary>
        public List<IndicatorEx> Indicators2Add { get; private set; }

        /// <summary>
        ///     Gets Indicators2Update.
        /// </summary>
        public List<IndicatorEx> Indicators2Update { get; private set; }

        /// <summary>
        ///     Gets Indicators2Remove.
        /// </summary>
        public List<IndicatorEx> Indicators2Remove { get; private set; }




        /// <summary>
        /// Gets ATSIndicators2Add.
        /// </summary>
        public List<ATSIndicator> ATSIndicators2Add { get; private set; }

        /// <summary>
        ///     Gets ATSIndicators2Update.
        /// </summary>
        public List<ATSIndicator> ATSIndicators2Update { get; private set; }

        /// <summary>
        ///     Gets ATSIndicators2Remove.
        /// </summary>
        public List<ATSIndicator> ATSIndicators2Remove { get; private set; }



        /// <summary>
        /// Gets Patterns.
        /// </summary>
        public List<Pattern> Patterns { get; private set; }

        /// <summary>
        ///     Gets Patterns2Remove.
        /// </summary>
        public List<Pattern> Patterns2Remove { get; private set; }

        /// <summary>
        ///     Gets Patterns2Update.
        /// </summary>
        public List<Pattern> Patterns2Update { get; private set; }

        public List<TradingSystemSymbols> Symbols2Add { get; private set; }
        public List<TradingSystemSymbols> Symbols2Remove { get; private set; }
        public List<TradingSystemSymbols> Symbols2Update { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The get list.
        /// </summary>
        /// <param name="indicator">
        /// The indicator.
        /// </param>
        /// <param name="indicatorsSeries">
        /// The indicators series.
        /// </param>
        /// <param name="allSeries">
        /// The all series.
        /// </param>
        /// <returns>
        /// The <see cref="ListItemWrapper"/>.
        /// </returns>
        public static ListItemWrapper GetList(CustomCalculatedIndicator indicator, IEnumerable<Indicator> indicatorsSeries, List<Series> allSeries)
        {
            // The series defined for this indicator type are copied into a new list, which is then
            // filled with the styles currently on the chart. Series with no chart match keep their
            // defined defaults.
            var lstSeries = new List<SeriesProperty>(SeriesDefinition.GetDefinedSeries(indicator.IndicatorType));
            var showValues = false;
            foreach (var seriesProperty in lstSeries)
            {
                // Chart series are found by the name "<indicator name> <series name>", trimmed.
                // For indicator "MACD" and series "Signal" the lookup is "MACD Signal"; an empty
                // series name gives "MACD " and, after Trim, "MACD".
                var s =
                    indicatorsSeries.FirstOrDefault(
                        p => p.Name.Equals(string.Format("{0} {1}", indicator.Name, seriesProperty.Name).Trim()));
                if (s == null) continue;

                seriesProperty.Color = s.StrokeColor;
                seriesProperty.Thickness = (int)s.StrokeThickness;
                seriesProperty.DrawType = s.DrawType;
                seriesProperty.DisplayType = s.DisplayType;
                seriesProperty.CustomDrawTypeIndex = s.CustomDrawTypeIndex;
                seriesProperty.ShadeOpacity = s.ShadePanelOpacity;
                seriesProperty.FillAreaOpacity = s.FillAreaOpacity;
                seriesProperty.Style = s.StrokePattern;
                seriesProperty.Show = s.Visible;

                // This is overwritten for each matched series, so the title type of the last
                // matched series decides whether values are shown.
                showValues = s.TitleType == SeriesTitleType.Title;

                // Supply and demand series also carry zone colors and opacities. A null up or down
                // color leaves the defined color unchanged.
                if (s.IsSupplyAndDemand)
                {
                    if (s.UpColor != null)
                        seriesProperty.DemandColor = (Color)s.UpColor;
                    if (s.DownColor != null)
                        seriesProperty.SupplyColor = (Color)s.DownColor;

                    // The active-zone opacity comes from the series Opacity cast to byte, and the
                    // expired-zone opacity from the fill-area opacity.
                    seriesProperty.SDActiveZoneOpacity = (byte)s.Opacity;
                    seriesProperty.SDExpiredZoneOpacity = s.FillAreaOpacity;
                }
            }


            // Indicators recognised by the global core as ATS indicators get a plain list of their
            // current parameter values and are named by indicator.Name. This branch returns early,
            // so none of the code below runs for them, and ShowValues is not set on their wrapper.
            if (Core.GlobalCore.IsATSIndicator(indicator.Name))
            {
                List<object> lstParameters = new List<object>();

                for (int j = 0; j < indicator.WrappedIndicator.IndicatorParams.Count; j++)
                {
                    lstParameters.Add(indicator.WrappedIndicator.GetParameterValue(j));
                }

                var listItem = new ListItemWrapper(lstParameters, lstSeries, indicator.Name, indicator.IndicatorType)
                {
                    TimeFrame = ToIndicatorTimeFrame(indicator.Periodicity, indicator.Interval)
                };
                // Lines and the panel index are copied only when the wrapper's Params is an
                // IndicatorPropertyBase.
                if (listItem.Params is IndicatorPropertyBase)
                {
                    var p = ((IndicatorPropertyBase) listItem.Params);
                    if (indicator.Lines != null)
                    {
                        for (int j = 0; j < indicator.Lines.Count; j++)
                        {
                            p.Lines.Add(new IndicatorLineProperty(indicator.Lines[j]));
                        }
                    }
                    // The panel index is read from the wrapped indicator's panel only when the
                    // chart has at least one series.
                    if (allSeries.Count > 0)
                    {
                        p.PanelIndex = (IndicatorPanel) (indicator.WrappedIndicator).Panel.Index;
                    }
                }
                return listItem;
            }


            // All other indicators get full parameter descriptors whose DefaultValue holds the
            // current value, so the editor opens with the values now in use.
            var lstParameters1 = new List<IndicatorParameterEx>();

            for (int j = 0; j < indicator.WrappedIndicator.IndicatorParams.Count; j++)
            {
                lstParameters1.Add(new IndicatorParameterEx
                {
                    Name = indicator.WrappedIndicator.IndicatorParams[j].Name,
                    ParameterType = indicator.WrappedIndicator.IndicatorParams[j].ParameterType,
                    ValueType = indicator.WrappedIndicator.IndicatorParams[j].ValueType,
                    DefaultValue = indicator.WrappedIndicator.GetParameterValue(j)
                });
            }


            // These wrappers are named by the wrapped indicator's FullName rather than
            // indicator.Name, and ShowValues is set both on the wrapper and on its Params.
            var list = new ListItemWrapper(lstParameters1, lstSeries, indicator.WrappedIndicator.FullName, indicator.IndicatorType)
            {
                TimeFrame = ToIndicatorTimeFrame(indicator.Periodicity, indicator.Interval),
                ShowValues = showValues
            };
            if (list.Params is IndicatorPropertyBase)
            {
                var p = ((IndicatorPropertyBase) list.Params);
                p.ShowValues = showValues;
                if (indicator.Lines != null)
                {
                    for (int j = 0; j < indicator.Lines.Count; j++)
                    {
                        p.Lines.Add(new IndicatorLineProperty(indicator.Lines[j]));
                    }
                }
                if (allSeries.Count > 0)
                {
                    p.PanelIndex = (IndicatorPanel) indicator.WrappedIndicator.Panel.Index;
                }
            }
            return list;
        }

        /// <summary>
        /// Maps a fixed time frame to a periodicity and interval, such as H4 to Hour with interval
        /// 4. Any value not listed, including Chart, gives null, so callers must handle a null
        /// result.
        /// </summary>
        internal static TimeFrame FromIndicatorTimeFrame(IndicatorTimeFrame timeFrame)
        {
            switch (timeFrame)
            {
                case IndicatorTimeFrame.m1:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Minute, Interval = 1 };
                case IndicatorTimeFrame.m5:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Minute, Interval = 5 };
                case IndicatorTimeFrame.m10:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Minute, Interval = 10 };
                case IndicatorTimeFrame.m15:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Minute, Interval = 15 };
                case IndicatorTimeFrame.m30:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Minute, Interval = 30 };
                case IndicatorTimeFrame.H1:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Hour, Interval = 1 };
                case IndicatorTimeFrame.H2:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Hour, Interval = 2 };
                case IndicatorTimeFrame.H3:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Hour, Interval = 3 };
                case IndicatorTimeFrame.H4:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Hour, Interval = 4 };
                case IndicatorTimeFrame.H6:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Hour, Interval = 6 };
                case IndicatorTimeFrame.H8:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Hour, Interval = 8 };
                case IndicatorTimeFrame.D1:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Day, Interval = 1 };
                case IndicatorTimeFrame.W1:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Week, Interval = 1 };
                case IndicatorTimeFrame.M1:
                    return new TimeFrame { Periodicity = LORRIRIA.Interfaces.EPeriodicity.Month, Interval = 1 };
                default:
                    return null;
            }
        }



        /// <summary>
        /// This is the inverse of FromIndicatorTimeFrame: a missing periodicity or interval, or any
        /// pair not in the table, gives Chart. For example, Minute with interval 20 gives Chart,
        /// while Hour with interval 6 gives H6. The fourteen pairs here match the fourteen cases
        /// above, so each of them maps back to the same value.
        /// </summary>
        internal static IndicatorTimeFrame ToIndicatorTimeFrame(LORRIRIA.Interfaces.EPeriodicity? periodicity, int? interval)
        {
            if (periodicity == null || interval == null)
                return IndicatorTimeFrame.Chart;

            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Minute && interval == 1)
                return IndicatorTimeFrame.m1;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Minute && interval == 5)
                return IndicatorTimeFrame.m5;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Minute && interval == 10)
                return IndicatorTimeFrame.m10;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Minute && interval == 15)
                return IndicatorTimeFrame.m15;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Minute && interval == 30)
                return IndicatorTimeFrame.m30;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Hour && interval == 1)
                return IndicatorTimeFrame.H1;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Hour && interval == 2)
                return IndicatorTimeFrame.H2;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Hour && interval == 3)
                return IndicatorTimeFrame.H3;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Hour && interval == 4)
                return IndicatorTimeFrame.H4;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Hour && interval == 6)
                return IndicatorTimeFrame.H6;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Hour && interval == 8)
                return IndicatorTimeFrame.H8;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Day && interval == 1)
                return IndicatorTimeFrame.D1;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Week && interval == 1)
                return IndicatorTimeFrame.W1;
            if (periodicity == LORRIRIA.Interfaces.EPeriodicity.Month && interval == 1)
                return IndicatorTimeFrame.M1;

            return IndicatorTimeFrame.Chart;
        }

        /// <summary>
        /// The select indicator.
        /// </summary>
        /// <param name="indicator">
        /// The indicator.
        /// </param>
        public void SelectIndicator(Indicator indicator)
        {
            // Selection is by name, so the item must have been added under the indicator's Name.
            this.IndicatorsList.SelectItem(indicator.Name);
        }

        /// <summary>
        /// Overload for custom indicators, which also selects by Name. Items created in GetList for
        /// non-ATS indicators are named by FullName, so selection finds them only when the two
        /// names match.
        /// </summary>
        public void SelectIndicator(CustomCalculatedIndicator indicator)
        {
            this.IndicatorsList.SelectItem(indicator.Name);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Results are built only here, so after Cancel every result list stays null. Items marked
        /// IsNew become additions and all other selected items become updates; removals come from
        /// the control's own removal lists. Each Cast requires every Params in that list to be of
        /// the target type, otherwise it throws.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Indicators2Add = this.IndicatorsList.SelectedIndicators.Where(p => p.IsNew).Select(p => p.Params).Cast<IndicatorEx>().ToList();
            Indicators2Update = this.IndicatorsList.SelectedIndicators.Where(p => !p.IsNew).Select(p => p.Params).Cast<IndicatorEx>().ToList();
            Indicators2Remove = this.IndicatorsList.Indicators4Remove.Select(p => p.Params).Cast<IndicatorEx>().ToList();

            // A new ATS item may carry either a list of ATS indicators, which is flattened, or a
            // single ATS indicator. Both kinds end up in the same add list, lists first.
            ATSIndicators2Add = this.IndicatorsList.SelectedATSIndicators.Where(p => p.IsNew && p.Params is List<ATSIndicator>).Select(p => p.Params).Cast<List<ATSIndicator>>().SelectMany(o=>o).ToList();
            var newSingleAtsIndicators = this.IndicatorsList.SelectedATSIndicators.Where(p => p.IsNew && p.Params is ATSIndicator).Select(p => p.Params).Cast<ATSIndicator>().ToList();
            ATSIndicators2Add.AddRange(newSingleAtsIndicators);
            // Existing ATS items must each carry a single ATSIndicator.
            ATSIndicators2Update = this.IndicatorsList.SelectedATSIndicators.Where(p => !p.IsNew).Select(p => p.Params).Cast<ATSIndicator>().ToList();
            ATSIndicators2Remove = this.IndicatorsList.ATSIndicators4Remove.Select(p => p.Params).Cast<ATSIndicator>().ToList();


            // Patterns holds only the newly added patterns. Existing ones go to Patterns2Update.
            Patterns = this.IndicatorsList.SelectedPatterns.Where(p => p.IsNew).Select(p => p.Params).Cast<Pattern>().ToList();
            Patterns2Remove = this.IndicatorsList.Patterns4Remove.Select(p => p.Params).Cast<Pattern>().ToList();
            Patterns2Update = this.IndicatorsList.SelectedPatterns.Where(p => !p.IsNew).Select(p => p.Params).Cast<Pattern>().ToList();
            // Trading-system symbols follow the same split: IsNew items are added, other selected
            // items are updated, and the control's removal list gives the removals.
            Symbols2Add = this.IndicatorsList.SelectedATSSymbols.Where(p => p.IsNew).Select(p => p.Params).Cast<TradingSystemSymbols>().ToList();
            Symbols2Remove = this.IndicatorsList.ATSSymbols4Remove.Select(p => p.Params).Cast<TradingSystemSymbols>().ToList();
            Symbols2Update = this.IndicatorsList.SelectedATSSymbols.Where(p => !p.IsNew).Select(p => p.Params).Cast<TradingSystemSymbols>().ToList();
         // Setting DialogResult to true closes a dialog opened with ShowDialog and tells the
         // caller to read the lists above.
         this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
              // False closes the dialog without building any result lists.
              this.DialogResult = false;
        }

        #endregion
    }
}
