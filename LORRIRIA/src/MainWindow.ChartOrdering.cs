/*
 * Ranks MDI child windows for sorting: a comparer built with a CompareType orders two windows by
 * their chart's timeframe length or creation time. A window whose content is not a ucChart ranks
 * below any chart window, and two such windows rank equal. Any CompareType other than the four
 * timeframe and creation values leaves charts equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls.Ribbon;
using LORRIRIA.Chart;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using NLog;

namespace LORRIRIA
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {   
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #region Chart ordering

        private class MviChildChartComparer : IComparer<MwiChild>
        {
            /// <summary>
            /// Set once at construction; it selects which comparison branch Compare uses.
            /// </summary>
            private CompareType _compareType;

            public MviChildChartComparer(CompareType compareType)
            {
                _compareType = compareType;
            }

            public int Compare(MwiChild w1, MwiChild w2)
            {
                return Compare(w1, w2, _compareType);
            }

            private int Compare(MwiChild w1, MwiChild w2, CompareType compareType)
            {
                int result = 0;
                var chart1 = w1.Content as ucChart;
                var chart2 = w2.Content as ucChart;

                if (chart1 != null && chart2 != null)
                {
                    if (compareType == CompareType.TimeFrameASC || compareType == CompareType.TimeFrameDesc)
                    {
                        // Both timeframes become TimeSpans and are compared by whole seconds. For
                        // example, a 1-minute chart against a 1-hour chart gives 60 - 3600 =
                        // -3540, so under TimeFrameDesc the 1-minute chart comes first.
                        result = (int)(Interfaces.Converters.TimeFrameToTimeSpan(chart1.Periodicity, chart1.Interval).TotalSeconds
                                       - Interfaces.Converters.TimeFrameToTimeSpan(chart2.Periodicity, chart2.Interval).TotalSeconds);
                        // With TimeFrameASC the sign is flipped, so the longer timeframe compares
                        // as smaller and is placed first.
                        if (compareType == CompareType.TimeFrameASC)
                            result *= -1;
                    }
                    else if (compareType == CompareType.DateTimeCreationASC || compareType == CompareType.DateTimeCreationDESC)
                    {
                        result = DateTime.Compare(chart1.CreationDateTime, chart2.CreationDateTime);
                        // The ASC value flips the sign here as well, which places the
                        // later-created chart first, while DESC puts the earlier one first.
                        if (compareType == CompareType.DateTimeCreationASC)
                            result *= -1;
                    }
                }
                else if (chart1 != null)
                {
                    // Only the first window holds a chart, so it sorts after the window without
                    // one.
                    result = 1;
                }
                else if (chart2 != null)
                {
                    result = -1;
                }

                return result;
            }
        }

        #endregion
    }
}
