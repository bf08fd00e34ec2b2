/*
 * Holds the chart control's fixed tables and a few small members: an attached string property, a
 * class logger, the set of drawing types that take object alerts, two tables of weekly sessions,
 * the assembly version, a shared list of weak references to charts, the parameter kinds counted as
 * sources, the handler that turns an economic calendar event request into an order, and the enum
 * of view tools. The session tables are built from pairs of weekday and time, each with an
 * inclusive start and an exclusive end. All static members here are created once for the type and
 * shared by every chart instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ModulusFE;
using ModulusFE.LineStudies;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Indicators.Encapsulations;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using NLog;
using Rectangle = ModulusFE.LineStudies.Rectangle;
using TimeFrame = LORRIRIA.Indicators.Encapsulations.TimeFrame;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        #region PreserveId property

        /// <summary>
        /// Attached property named PreserveId. It holds a string, is owned by ucChart and defaults
        /// to null. No metadata options are set, so a change to it neither triggers layout nor is
        /// inherited by child elements.
        /// </summary>
        public static readonly DependencyProperty PreserveIdProperty = DependencyProperty.RegisterAttached(
            "PreserveId", typeof(string), typeof(ucChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region Private Fields

        /// <summary>
        /// NLog logger named after this class. It is created once and shared by every chart.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Drawing types for which object alerts are offered. A HashSet of Type matches exact types
        /// only, so a subclass of one of these eleven classes is not a member unless it is listed
        /// itself. Rectangle here is the ModulusFE line study, through the alias at the top of the
        /// file, and not the WPF shape.
        /// </summary>
        private static readonly HashSet<Type> DrawingsSupportObjectAlerts = new HashSet<Type>
        {
            typeof(TrendLine),
              typeof(TrendAngle),
              typeof(HorizontalLine),
              typeof(VerticalLine),
              typeof(ParallelLine),
              typeof(Ellipse),
              typeof(AutoTrendUp),
              typeof(Rectangle),
              typeof(AutoSupportLine),
              typeof(AutoResistanceLine),
              typeof(AutoPivotLine),
        };

        //Note: This actually defines the trading sessions per the symbol spec
        private static readonly List<TimeFrame> DailyTimeFrames = new List<TimeFrame>
                                                                      {
                                                                          new TimeFrame()
                                                                              {
                                                                                  // Seven back-to-back frames, each 24 hours long and
                                                                                  // each starting at 17:00. The first runs from Sunday
                                                                                  // 17:00 to Monday 17:00, and the last runs from
                                                                                  // Saturday 17:00 round to Sunday 17:00. Because each
                                                                                  // start is inclusive and each end is exclusive, the
                                                                                  // frames meet with no gap and no overlap. For
                                                                                  // example, a time of exactly Monday 17:00 falls in
                                                                                  // the Monday to Tuesday frame, not the Sunday to
                                                                                  // Monday one.
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Sunday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Monday
                                                                                                     }
                                                                              },
                                                                          new TimeFrame()
                                                                              {
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Monday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Tuesday
                                                                                                     }
                                                                              },
                                                                          new TimeFrame()
                                                                              {
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Tuesday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Wednesday
                                                                                                     }
                                                                              },
                                                                          new TimeFrame()
                                                                              {
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Wednesday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Thursday
                                                                                                     }
                                                                              },
                                                                          new TimeFrame()
                                                                              {
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Thursday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Friday
                                                                                                     }
                                                                              },
                                                                          new TimeFrame()
                                                                              {
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Friday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Saturday
                                                                                                     }
                                                                              },
                                                                          new TimeFrame()
                                                                              {
                                                                                  StartInclusive = new TimeFrameItem()
                                                                                                       {
                                                                                                           Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Saturday
                                                                                                       },
                                                                                  EndExclusive = new TimeFrameItem()
                                                                                                     {
                                                                                                         Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Sunday
                                                                                                     }
                                                                              }
                                                                      };

        //Note: This actually defines the trading sessions per the symbol spec
        private static readonly List<TimeFrame> WeeklyTimeFrames = new List<TimeFrame>
                                                                       {
                                                                           new TimeFrame()
                                                                               {
                                                                                   // A single frame whose inclusive start and exclusive
                                                                                   // end are both Sunday at 17:00. The weekly table
                                                                                   // therefore has one boundary per week, at the same
                                                                                   // instant that opens the first frame of the daily
                                                                                   // table.
                                                                                   StartInclusive = new TimeFrameItem()
                                                                                                        {
                                                                                                            Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Sunday
                                                                                                        },
                                                                                   EndExclusive = new TimeFrameItem()
                                                                                                      {
                                                                                                          Time = new TimeSpan(17, 00, 00), Day = DayOfWeek.Sunday
                                                                                                      }
                                                                               }
                                                                       };
        #endregion

        #region Public Static Fields

        /// <summary>
        /// Read once, when the type is first initialized, from the assembly that contains this
        /// control. The value matches what CreateCurrentVersionState in ToolBarTrayState stamps on
        /// a saved state.
        /// </summary>
        public static readonly Version CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Shared by every chart and open to any code, because it is public and static. Each entry
        /// is a WeakReference, so the list does not keep a chart alive. A chart that has been
        /// collected leaves behind an entry whose Target is null, and code reading the list has to
        /// allow for that.
        /// </summary>
        public static List<WeakReference> _charts = new List<WeakReference>();

        #endregion

        #region Private Properties and Fields

        /// <summary>
        /// The six parameter kinds counted as sources: inputs, outputs, plots, gradients, price and
        /// source. The array is static and readonly, but only the reference is readonly, so its
        /// elements could still be overwritten.
        /// </summary>
        private static readonly ParameterType[] SourcesParams = 
        {
            ParameterType.Inputs,
            ParameterType.Outputs,
            ParameterType.Plots,
            ParameterType.Gradients,
            ParameterType.Price,
            ParameterType.Source
        };

        #endregion

        /// <summary>
        /// Handles a request for an order on an economic calendar event. args.Data carries the
        /// event's key as a string, and the chart's current Symbol is paired with it.
        /// </summary>
        private void OnEventOrderRequested(object sender, ModulusFE.EventArgs<string> args)
        {
            // The manager is asked first whether an order already exists for this symbol and
            // event. That answer alone picks the branch, so the handler itself never creates a
            // second order for the same pair.
            if (!_core.EconomicCalendarManager.IsOrderForEventExisting(Symbol, args.Data))
            {
                // No order exists yet, so one is created for the symbol and event.
                _core.EconomicCalendarManager.SetOrderForEvent(Symbol, args.Data);
            }
            else
            {
                // An order already exists, so the same request opens it for editing instead of
                // adding another.
                _core.EconomicCalendarManager.EditOrderForEvent(Symbol, args.Data);
            }
        }

        /// <summary>
        /// The view tools a chart can have active. It is private, so it is used only inside
        /// ucChart.
        /// </summary>
        private enum ViewTool
        {
            /// <summary>
            /// The first member, with value 0. A ViewTool field that has not been assigned holds
            /// None.
            /// </summary>
            None,
            /// <summary>
            /// Selects the cross-hairs tool.
            /// </summary>
            CrossHairs,
            /// <summary>
            /// Selects the info box tool.
            /// </summary>
            InfoBox
        }
    }
}
