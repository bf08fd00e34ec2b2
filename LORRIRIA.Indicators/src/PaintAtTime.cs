/*
 * Marks every bar whose time of day equals a configured time, either by colouring those bars or by
 * drawing a vertical line study at each of them, depending on the chosen draw type.
 * ProcessHistoryAndCalculate collects matching timestamps into TimesToPaint, fills BarColors, and
 * subscribes to the wrapped indicator's painted event so the marks are rebuilt after every paint.
 * Property changes rebuild them too. Line studies are tracked by key in LinesDrawn, reused across
 * rebuilds and removed in OnRemoving. Shared lists are copied under their locks and the copies are
 * worked on outside them.
 */
#region Using directives

#region .Net

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#endregion

#region ModulusFE

using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;

#endregion

#region LORRIRIA

using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.Helpers;

#endregion

#endregion

namespace LORRIRIA.Indicators
{
    public class PaintAtTime : CustomCalculatedIndicator
    {
        /// <summary>
        /// Line study keys are this prefix plus a counter, e.g. PaintAtTime_0, PaintAtTime_1.
        /// </summary>
        public const string KeyPrefix = "PaintAtTime_";
        /// <summary>
        /// Timestamps of matching bars; cleared and refilled on each recalculation and read by both
        /// the colouring and the line-drawing paths.
        /// </summary>
        List<DateTime> TimesToPaint = new List<DateTime>();

        public PaintAtTime(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.PaintAtTime)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            FindTimesToPaint(bars);
            PaintTimes();

            // Detaching before attaching keeps a single handler on the event even though this runs
            // on every recalculation.
            WrappedIndicator.IndicatorPaintedEvent -= PaintTimes;
            WrappedIndicator.IndicatorPaintedEvent += PaintTimes;
            // An all-null array the size of the bars, so the indicator plots no values of its own.
            return new double?[bars.Count]; // No output into Twins
        }

        internal override void OnSeriesPropertiesChanged(string propertyName)
        {
            RemoveLines();
            PaintTimes();

            base.OnSeriesPropertiesChanged(propertyName);
        }

        /// <summary>
        /// Event form of the rebuild: RemoveLines refreshes the vertical lines, then PaintTimes
        /// refreshes the bar colours.
        /// </summary>
        void PaintTimes(object sender, EventArgs e)
        {
            RemoveLines();
            PaintTimes();
        }

        public override void OnRemoving()
        {
            if (WrappedIndicator != null)
            {
                WrappedIndicator.IndicatorPaintedEvent -= PaintTimes;
            }
            base.OnRemoving();

            // The painted handler is detached first, so no rebuild can add keys while the tracked
            // lines are deleted here.
            lock (LinesDrawn)
            {
                LinesDrawn.ForEach(RemoveLine);
            }
        }

        private void FindTimesToPaint(List<BarData> bars)
        {
            // Parameter 1 is compared exactly with each bar's time of day, so 09:30:00 matches a
            // 09:30 setting but 09:30:30 does not.
            TimeSpan compareTime = (TimeSpan)WrappedIndicator.GetParameterValue(1);

            lock (TimesToPaint)
            {
                TimesToPaint.Clear();

                for (int i = 0; i < bars.Count; i++)
                {
                    if (bars[i].Date.TimeOfDay == compareTime)
                    {
                        TimesToPaint.Add(bars[i].Date);
                    }
                }
            }
        }

        void PaintTimes()
        {
            List<DateTime> timesToPaint;
            lock (TimesToPaint)
            {
                // Snapshot so the colour loop below does not hold the TimesToPaint lock.
                timesToPaint = TimesToPaint.ToList();
            }

            lock (BarColors)
            {
                // Colours are cleared first, so switching to line mode or hiding the indicator
                // leaves no coloured bars behind.
                BarColors.Clear();
                if (WrappedIndicator.CustomDrawTypeIndex == (int)PaintAtTimeOptions.VerticalLines)
                {
                    return;
                }

                if (WrappedIndicator.Visible)
                {
                    Color chosenColor = WrappedIndicator.StrokeColor;

                    for (int i = 0; i < timesToPaint.Count; i++)
                    {
                        BarColors[timesToPaint[i]] = chosenColor;
                    }
                }
            }
        }

        List<string> LinesDrawn = new List<string>();
        /// <summary>
        /// Rebuilds the vertical lines. It takes all current keys out of LinesDrawn. When the
        /// indicator is visible, displayed and in line mode, it reuses those keys in order, one per
        /// time, creating new studies once they run out. Whatever keys remain unused afterward are
        /// deleted. In any other mode every previous line is removed.
        /// </summary>
        void RemoveLines()
        {
            LineStudy study;

            List<string> linesDrawn;
            lock (LinesDrawn)
            {
                linesDrawn = LinesDrawn.ToList();
                LinesDrawn.Clear();
            }

            if (WrappedIndicator.Visible && WrappedIndicator.CustomDrawTypeIndex == (int)PaintAtTimeOptions.VerticalLines && WrappedIndicator.DisplayIndicator)
            {
                string key;

                List<DateTime> timesToPaint;
                lock (TimesToPaint)
                {
                    timesToPaint = TimesToPaint.ToList();
                }

                foreach (DateTime time in timesToPaint)
                {
                    study = null;
                    if (linesDrawn.Count > 0)
                    {
                        // Reuse lines instead of destroying them.
                        key = linesDrawn.First();
                        linesDrawn.RemoveAt(0);

                        study = IndicatorManager.StockChartX.GetLineStudy(key);
                        // A reused line sitting on a different panel is deleted and replaced by a
                        // fresh one on the indicator's current panel.
                        if (study != null && WrappedIndicator.Panel != study.Panel)
                        {
                            IndicatorManager.StockChartX.RemoveObject(key);
                            study = null;
                        }
                    }

                    if (study == null)
                    {
                        // Probes PaintAtTime_0, PaintAtTime_1 and so on until a key with no
                        // existing study is found, so keys held by other instances are skipped.
                        int i = 0;
                        do
                        {
                            key = KeyPrefix + i++;
                        } while (IndicatorManager.StockChartX.GetLineStudy(key) != null);

                        study = IndicatorManager.StockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.VerticalLine, key,
                            WrappedIndicator.StrokeColorBrush, WrappedIndicator.Panel.Index);

                        study.Selectable = false;
                        study.IsSaveable = false;
                        study.isLineStudyHidden = false;
                        study.SetArgs(new object[] { false, false });
                    }

                    // The timestamp becomes an x index; both ends share that x, giving a vertical
                    // line at the bar.
                    double point = IndicatorManager.StockChartX.GetTimeStampIndex(time);
                    study.SetXYValues(point, 0, point, 0);
                    study.StrokeThickness = WrappedIndicator.StrokeThickness;
                    study.Stroke = WrappedIndicator.StrokeColorBrush;
                    study.StrokeType = WrappedIndicator.StrokePattern;

                    // Only keys actually placed are re-recorded, so the next rebuild sees exactly
                    // the lines now on the chart.
                    lock (LinesDrawn)
                    {
                        LinesDrawn.Add(study.Key);
                    }
                }
            }

            // Remove extra lines.
            foreach (string key in linesDrawn)
            {
                IndicatorManager.StockChartX.RemoveObject(key);
            }
        }

        void RemoveLine(string key)
        {
            IndicatorManager.StockChartX.RemoveObject(key);
        }
    }
}
