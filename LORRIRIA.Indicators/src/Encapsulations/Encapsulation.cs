/*
 * Draws repeating time windows on the chart instead of plotting values. Each calculation turns the
 * wrapped indicator's parameters into a list of TimeFrame windows (daily, weekly or monthly),
 * stores them with a copy of the bars, and redraws through OnRecordsChanged. Depending on the
 * wrapped indicator's draw-type index, that redraw has EncapsulationBuilder draw rectangles, fills
 * BarColors for every bar inside each region, or fills ShadeColors with panel shades; it then asks
 * the chart to re-render on the UI thread. Redraws also follow the DisplayIndicatorChanged event,
 * which is subscribed on the first calculation, and series-property changes. OnRemoving undoes the
 * subscription and clears drawn objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators.Encapsulations
{
    public class Encapsulation : CustomCalculatedIndicator
    {
        private EncapsulationBuilderSeriesPropertiesWrapper properties;
        /// <summary>
        /// True means the DisplayIndicatorChanged handler is not yet attached; it flips to false
        /// after the first attach, so repeated calculations do not add the handler again.
        /// </summary>
        private bool isSubscribedRecordsChanged = true;
        #region Instancing
        /// <summary>
        /// Shared by every instance; each constructor takes the current value and then advances it,
        /// so instances get 0, 1, 2 and so on.
        /// </summary>
        private static int currentTag = 0;
        private readonly int tag;
        private readonly EncapsulationBuilder _builder;
        /// <summary>
        /// Combined with the tag to give each builder its own key, for example
        /// "EncapsulationIndicator_0" for the first instance.
        /// </summary>
        public const string KeyPrefix = "EncapsulationIndicator_";
        #endregion

        public Encapsulation(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.SessionHighLow)
        {
            tag = currentTag++;
            _builder = new EncapsulationBuilder(indicatorManager.StockChartX, KeyPrefix + tag);
        }

        /// <summary>
        /// Handler for the wrapped indicator's DisplayIndicatorChanged event; it redraws up to the
        /// last record date and does nothing when there is no manager or no last date.
        /// </summary>
        private void OnRecordSetChanged(object sender, EventArgs e)
        {
            if (IndicatorManager != null)
            {
                var lastDate = IndicatorManager.LastRecordDate;
                if (lastDate.HasValue)
                {
                    OnRecordsChanged(lastDate.Value);
                }
            }
        }

        #region CustomCalculatedIndicator Members
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Created once from WrappedIndicator on the first calculation and then reused; it
            // reads the indicator's style live, so later style changes need no new wrapper.
            if (properties == null)
            {
                properties = new EncapsulationBuilderSeriesPropertiesWrapper(WrappedIndicator);
            }
            
            #region Indicator connection
            if (isSubscribedRecordsChanged && WrappedIndicator != null)
            {
                WrappedIndicator.DisplayIndicatorChanged += OnRecordSetChanged;
                isSubscribedRecordsChanged = false;
            }
            #endregion

            #region Logic
            // Parameter layout read here: index 0 is the start time of day, 1 the start day, 2 the
            // end time of day, 3 the end day and 4 the repeat type. A repeat type not matched
            // below leaves _timeFrames as it was, which is null on a first run, so
            // OnRecordsChanged then draws nothing.
            var repeatType = (EncapsulationRepeatType)WrappedIndicator.GetParameterValue(4);
            switch (repeatType)
            {
                case EncapsulationRepeatType.Daily:
                    {
                        var lefttime = (TimeSpan)WrappedIndicator.GetParameterValue(0);
                        var righttime = (TimeSpan)WrappedIndicator.GetParameterValue(2);

                        // A start later than the end means the window crosses midnight, so each
                        // day's window ends on the next day, with Sunday wrapping to Monday: start
                        // 22:00 and end 06:00 give Monday 22:00 to Tuesday 06:00, and so on. Equal
                        // times fall to the same-day branch.
                        if (lefttime > righttime)
                        {
                            _timeFrames = new List<TimeFrame>
                                {
                                    new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Monday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Tuesday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Tuesday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Wednesday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Wednesday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Thursday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Thursday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Friday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Friday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Saturday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Saturday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Sunday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Sunday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Monday, Time = righttime}
                                        }
                                };
                        }
                        else
                        {
                            // Same-day windows, one per weekday: start 09:30 and end 16:00 give
                            // Monday 09:30 to Monday 16:00, and likewise through Sunday.
                            _timeFrames = new List<TimeFrame>
                                {
                                    new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Monday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Monday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Tuesday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Tuesday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Wednesday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Wednesday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Thursday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Thursday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Friday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Friday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Saturday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Saturday, Time = righttime}
                                        },
                                        new TimeFrame
                                        {
                                            StartInclusive = new TimeFrameItem {Day = DayOfWeek.Sunday, Time = lefttime},
                                            EndExclusive = new TimeFrameItem {Day = DayOfWeek.Sunday, Time = righttime}
                                        }
                                };
                        }
                        break;
                    }
                case EncapsulationRepeatType.Weekly:
                    {
                        // A single window between two weekday-and-time points, for example Friday
                        // 16:00 to Monday 09:00; the days come from parameters 1 and 3, which the
                        // daily case does not read.
                        var startTimeOfDay = (TimeSpan)WrappedIndicator.GetParameterValue(0);
                        var startDayOfWeek = (DayOfWeek)WrappedIndicator.GetParameterValue(1);

                        var endTimeOfDay = (TimeSpan)WrappedIndicator.GetParameterValue(2);
                        var endDayOfWeek = (DayOfWeek)WrappedIndicator.GetParameterValue(3);

                        var startItem = new TimeFrameItem { Time = startTimeOfDay, Day = startDayOfWeek };
                        var endItem = new TimeFrameItem { Time = endTimeOfDay, Day = endDayOfWeek };

                        _timeFrames = new List<TimeFrame>
                                    {
                                        new TimeFrame
                                            {
                                                StartInclusive = startItem,
                                                EndExclusive = endItem
                                            }
                                    };
                        break;
                    }
                case EncapsulationRepeatType.Monthly:
                    {
                        // The start and end items keep their default values; the window is marked
                        // by IsMonthEncapsulation instead of by day and time.
                        _timeFrames = new List<TimeFrame> { new TimeFrame { StartInclusive = new TimeFrameItem(), EndExclusive = new TimeFrameItem(), IsMonthEncapsulation = true } };
                        break;
                    }
            }
            #endregion

            // ToList stores a separate list, so later changes to the caller's list do not alter
            // what redraws use.
            _bars = bars.ToList();
            var lastDate = IndicatorManager.LastRecordDate;
            // The manager's last record date is preferred. Without one, the last bar's date is
            // used, and Last throws InvalidOperationException if bars is empty.
            if (lastDate.HasValue)
            {
                OnRecordsChanged(lastDate.Value);
            }
            else
            {
                OnRecordsChanged(bars.Last().Date);
            }
            // Every entry is null, so nothing is plotted as a line. The visible output comes from
            // the builder and the colour collections, and the array length only matches the bar
            // count.
            return new double?[bars.Count];
        }

        public override void OnRemoving()
        {
            // Detaching before clearing keeps later DisplayIndicatorChanged events from calling
            // OnRecordsChanged on a removed indicator.
            if (WrappedIndicator != null)
            {
                WrappedIndicator.DisplayIndicatorChanged -= OnRecordSetChanged;
            }
            base.OnRemoving();

            _builder.ClearObjects();
        }

        internal override void OnSeriesPropertiesChanged(string propertyName)
        {
            // Redraws with the current properties; this is skipped when the manager has no last
            // record date.
            var lastDate = IndicatorManager.LastRecordDate;
            if (lastDate.HasValue)
            {
                OnRecordsChanged(lastDate.Value);
            }
        }

        /// <summary>
        /// Empty body: a change of visible dates triggers no redraw here.
        /// </summary>
        internal override void OnVisibleDateChanged()
        {
        }

        #endregion

        private List<BarData> _bars = null;
        private List<TimeFrame> _timeFrames = null;

        /// <summary>
        /// endDate is passed on to the builder and to region creation; every caller in this class
        /// supplies a value.
        /// </summary>
        private void OnRecordsChanged(DateTime? endDate)
        {
            // Both colour collections are emptied under their own lock, as at every access in this
            // class, before any other check. An early return or a hidden indicator therefore
            // leaves no stale bar or panel colours.
            lock (BarColors) BarColors.Clear();

            lock (ShadeColors) ShadeColors.Clear();
            // Nothing is drawn until a calculation has stored both bars and time frames.
            if (_bars == null || _timeFrames == null)
            {
                return;
            }

            if (WrappedIndicator.DisplayIndicator)
            {

                // An index other than 0, 1 or 2 draws nothing new and leaves existing builder
                // objects in place.
                switch (WrappedIndicator.CustomDrawTypeIndex)
                {
                    case 0: //Rectangle
                        {
                            // The builder draws the rectangles itself, styled through the
                            // properties wrapper.
                            _builder.Refresh(_bars, IndicatorManager.BarsTimeZone, _timeFrames, properties, endDate);
                            break;
                        }
                    case 2: //BarColor
                        {
                            // Rectangles left from the rectangle mode are removed before bars are
                            // coloured.
                            _builder.ClearObjects();
                            var regions = EncapsulationBuilder.CreateRegions(_bars, _timeFrames, IndicatorManager.BarsTimeZone, _builder._timeZone, endDate);
                            var applicableDates = new List<DateTime>();
                            foreach (var region in regions)
                            {
                                // Each region maps to an inclusive index range on the chart: a
                                // region from index 10 to 12 colours the bars at 10, 11 and 12,
                                // and an index without a timestamp is skipped. A date covered by
                                // two regions is simply assigned the same colour again.
                                var leftIndex = IndicatorManager.StockChartX.GetTimeStampIndex(region.StartBarDate);
                                var rightIndex = IndicatorManager.StockChartX.GetTimeStampIndex(region.EndBarDate);
                                for (var i = leftIndex; i <= rightIndex; i++)
                                {
                                    var stampOut = IndicatorManager.StockChartX.GetTimestampByIndex(i);
                                    if (stampOut != null)
                                    {
                                        applicableDates.Add((DateTime)stampOut);
                                    }
                                }
                            }
                            lock (BarColors)
                            {
                                applicableDates.ForEach(date => BarColors[date] = WrappedIndicator.StrokeColor);
                            }
                            break;
                        }
                    case 1://Panel
                    {
                        _builder.ClearObjects();
                        var regions = EncapsulationBuilder.CreateRegions(_bars, _timeFrames, IndicatorManager.BarsTimeZone, _builder._timeZone, endDate);
                        // Uses the stroke colour's RGB with ShadePanelOpacity as alpha: an opacity
                        // of 64 and a red stroke give ARGB 64, 255, 0, 0.
                        var color = Color.FromArgb(WrappedIndicator.ShadePanelOpacity,
                            WrappedIndicator.StrokeColor.R, WrappedIndicator.StrokeColor.G, WrappedIndicator.StrokeColor.B);
                        lock (ShadeColors)
                        {
                            regions.ForEach(item =>
                            {
                                 ShadeColors.Add(new PanelShadeItem
                                 {
                                     StartDate = item.StartDate,
                                     EndDate = item.EndDate,
                                     Color = color,
                                     StartBarDate = item.StartBarDate,
                                     EndBarDate = item.EndBarDate,
                                 });
                            });
                        }
                        break;
                    }
                }
            }
            else
            {
                // A hidden indicator keeps no drawn objects, and its colours were already cleared
                // above.
                _builder.ClearObjects();
            }

            // A re-render is requested on the UI thread on every path past the early return,
            // including the hidden case.
            IndicatorManager.BeginInvokeInUi(chart => chart.RequestPreRender());
        }

        #region Proxies
        /// <summary>
        /// Adapts the wrapped indicator to the rectangle properties the builder expects. Each
        /// getter reads the indicator at the time of the call, and every setter throws
        /// NotSupportedException, so style can only be changed on the indicator itself.
        /// </summary>
        private class EncapsulationBuilderSeriesPropertiesWrapper : EncapsulationBuilder.RectangleProperties
        {
            private ModulusFE.Indicators.CustomIndicator _indicator;
            public EncapsulationBuilderSeriesPropertiesWrapper(ModulusFE.Indicators.CustomIndicator indicator)
            {
                _indicator = indicator;
            }

            public override Brush Stroke
            {
                get { return _indicator.StrokeColorBrush; }
                set { throw new NotSupportedException(); }
            }

            public override LinePattern LinePattern
            {
                get { return _indicator.StrokePattern; }
                set { throw new NotSupportedException(); }
            }

            public override double StrokeThickness
            {
                get
                {
                    // A hidden indicator reports zero thickness, so rectangles drawn from it show
                    // no outline.
                    if (_indicator.Visible == false) return 0;
                    return _indicator.StrokeThickness;
                }
                set { throw new NotSupportedException(); }
            }
        }
        #endregion
    }
}
