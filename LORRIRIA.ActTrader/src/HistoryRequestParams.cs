/*
 * Turns a chart request for a bar size the history source does not serve directly into a request
 * for a finer base size, and records how the requested bars relate to those base bars. The
 * constructor rewrites Periodicity, Interval and BarsAmount on the passed selection and sets
 * ArtificialInterval, plus OriginalInterval for custom sizes. Each branch reads Interval before
 * overwriting it.
 */
using LORRIRIA.Interfaces;
using System;

namespace LORRIRIA.ActTrader
{
    class HistoryRequestParams
    {
        public Guid Guid { get; private set; }
        public ChartSelection Selection { get; private set; }

        public ArtificialInterval ArtificialInterval { get; private set; }
        /// <summary>
        /// Holds the requested size in base units, and is set only for Custom cases; otherwise it
        /// keeps its default of 0. For years it counts months, so 2 years gives 24.
        /// </summary>
        public int OriginalInterval { get; private set; }
        
        public HistoryRequestParams(Guid guid, ChartSelection selection)
        {
            Guid = guid;
            Selection = selection;
            if (selection.Periodicity == EPeriodicity.Minute)
            {
                if (selection.Interval == 10)
                {
                    // 10 minutes is built from 5-minute bars: 100 requested bars become
                    // 2*(100+2)=204 and then 209, because the addition runs after Interval is
                    // already 5.
                    selection.Interval = 5;
                    selection.BarsAmount = 2*(selection.BarsAmount + 2);
                    selection.BarsAmount += selection.Interval;
                    ArtificialInterval = ArtificialInterval.FiveMinutesTo10Minutes;
                }
                else if (selection.Interval != 1 && selection.Interval != 5 && selection.Interval != 15 && selection.Interval != 30)
                {
                    // Any other non-native minute size is built from 1-minute bars.
                    // OriginalInterval is saved before Interval is reset; for example, 3 minutes
                    // with 100 bars asks for 3*(100+2)=306 bars.
                    ArtificialInterval = ArtificialInterval.Custom;
                    OriginalInterval = selection.Interval;
                    selection.BarsAmount = selection.Interval*(selection.BarsAmount + 2);
                    selection.Interval = 1;
                }
            }
            else if (selection.Periodicity == EPeriodicity.Hour)
            {
                // This runs for every hour size, including 1 hour, where it only adds 2 bars. For
                // example, 4 hours with 50 bars becomes 4*52=208 one-hour bars. It must run before
                // Interval is set to 1.
                selection.BarsAmount = selection.Interval*(selection.BarsAmount + 2);

                if (selection.Interval == 2)
                {
                    ArtificialInterval = ArtificialInterval.HourTo2Hours;
                }
                else if (selection.Interval == 3)
                {
                    ArtificialInterval = ArtificialInterval.HourTo3Hours;
                }
                else if(selection.Interval == 4)
                {
                    ArtificialInterval = ArtificialInterval.HourTo4Hours;
                }
                else if (selection.Interval == 8)
                {
                    ArtificialInterval = ArtificialInterval.HourTo8Hours;
                }
                else if (selection.Interval != 1)
                {
                    ArtificialInterval = ArtificialInterval.Custom;
                    OriginalInterval = selection.Interval;
                    
                }
                selection.Interval = 1;
            }
            else if (selection.Periodicity == EPeriodicity.Day && selection.Interval != 1)
            {
                ArtificialInterval = ArtificialInterval.Custom;
                OriginalInterval = selection.Interval;
                // Day, Week and Month use their own margins instead of the 2-bar one. For example,
                // 3-day bars with 10 requested gives 3*10+40=70 days.
                selection.BarsAmount = selection.Interval * selection.BarsAmount + 40;
                selection.Interval = 1;

            }
            else if (selection.Periodicity == EPeriodicity.Week && selection.Interval != 1)
            {
                ArtificialInterval = ArtificialInterval.Custom;
                OriginalInterval = selection.Interval;
                selection.BarsAmount = selection.Interval * (selection.BarsAmount + 3);
                selection.Interval = 1;
            }
            else if (selection.Periodicity == EPeriodicity.Month && selection.Interval != 1)
            {
                ArtificialInterval = ArtificialInterval.Custom;
                OriginalInterval = selection.Interval;
                selection.BarsAmount = selection.Interval * selection.BarsAmount + 15;
                selection.Interval = 1;
            }
            else if (selection.Periodicity == EPeriodicity.Year)
            {
                if (selection.Interval == 1)
                {
                    // Years are always built from months. One year with 5 bars requests
                    // 12*(5+2)=84 months, while 2 years with 5 bars requests 5*24+15=135 months
                    // with OriginalInterval 24.
                    selection.Periodicity = EPeriodicity.Month;
                    selection.BarsAmount = 12*(selection.BarsAmount + 2);
                    ArtificialInterval = ArtificialInterval.MonthToYear;
                }
                else
                {
                    ArtificialInterval = ArtificialInterval.Custom;
                    OriginalInterval = selection.Interval*12;
                    selection.Periodicity = EPeriodicity.Month;
                    selection.BarsAmount = selection.BarsAmount*(12 * selection.Interval) + 15;
                }
                selection.Interval = 1;
            }
            else
            {
                if (selection.Interval != 1 && (selection.Periodicity == EPeriodicity.Day || selection.Periodicity == EPeriodicity.Week || selection.Periodicity == EPeriodicity.Month || selection.Periodicity == EPeriodicity.Year))
                {
                    ArtificialInterval = ArtificialInterval.Custom;
                    OriginalInterval = selection.Interval;
                    selection.BarsAmount = selection.Interval * (selection.BarsAmount + 2);
                    selection.Interval = 1;
                }
            }
        }
    }
}
