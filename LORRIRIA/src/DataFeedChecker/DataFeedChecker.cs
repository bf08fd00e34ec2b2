/*
 * Polls a data feed with a one-bar history request every three minutes, but only in the weekend
 * window in US Eastern time. It shows a message window when the reply to the latest request
 * carries an error. The constructor sets everything up, and only for one named feed. The timer
 * drives DoChecking, which stores the request id that the OnBars handler compares against.
 */
using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.DataFeedChecker
{
    public class DataFeedChecker
    {
        private IDataFeed _dataFeed;
        private ChartSelection _chartSelection;
        private Guid _historyRequestID;
        private System.Timers.Timer _timer = new System.Timers.Timer();
        private TimeZoneInfo _eastTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        private TimeSpan marketTime = new DateTime(1,1,1,17,0,0).TimeOfDay;
        private bool _connectionStateChagingShowed = false;
        
        public DataFeedChecker(IDataFeed dataFeed)
        {
            // Any other feed, or null, leaves the checker inert: no bars handler is attached and
            // no timer is started.
            if (dataFeed != null && dataFeed.Name == "ActTrader")
            {
                _dataFeed = dataFeed;
                _dataFeed.OnBars += _dataFeed_OnBars;
                _chartSelection = new ChartSelection { BarsAmount = 1, Interval = 1, Periodicity = EPeriodicity.Minute, Symbol = "EUR/USD" };
                _timer.Interval = TimeSpan.FromMinutes(3).TotalMilliseconds;
                _timer.Elapsed += Timer_Elapsed;
                _timer.Start();
            }
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DoChecking();
        }

        private void DoChecking()
        {
            DateTime dt = TimeZoneInfo.ConvertTime(DateTime.Now, _eastTimeZone);          
            // Because && binds tighter than ||, this is true on Friday after 17:00, all of
            // Saturday, and Sunday before 17:00 Eastern time.
            if ((dt.DayOfWeek == DayOfWeek.Friday && dt.TimeOfDay > marketTime) || (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday && dt.TimeOfDay < marketTime))
                _historyRequestID = _dataFeed.GetHistory(_chartSelection);
        }

        //show window message after error
        void _dataFeed_OnBars(object sender, BarsEventArgs e)
        {
            // Each check overwrites _historyRequestID, so an error reply to an older request is
            // ignored once a newer request has been sent.
            if (e.Id == _historyRequestID && !String.IsNullOrEmpty(e.Error) && !_connectionStateChagingShowed)
            {
                LORRIRIA.MwiWindows.wndMessageForUser wnd = new MwiWindows.wndMessageForUser();
                wnd.Show();
            }
        }
    }
}
