using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActTraderServer;
using LORRIRIA.Interfaces;

namespace LORRIRIA.ActTrader
{
    /// <summary>
    /// Forex and crypto data feed of the ActTrader platform. History is answered through OnBars
    /// on a pool thread, after GetHistory has returned the request id; quotes of the subscribed
    /// symbols come through OnQuote.
    /// </summary>
    public class ActTraderDataFeed : PriceServerDataFeed
    {
        #region Fields

        /// <summary>
        /// Weeks and other groups of bars are counted from this Sunday midnight.
        /// </summary>
        private static readonly DateTime GroupsOrigin = new DateTime(1, 1, 7);

        #endregion

        #region Constructor

        public ActTraderDataFeed(bool useNewForexEndPoints)
            : base(useNewForexEndPoints)
        {
            AllowedSymbols = ActTraderHelper.AllowedSymbols.Select(s => new Symbol { Name = s, DataFeedName = Name }).ToList().AsReadOnly();
            // The crypto symbols are the sub-symbols. They are the same objects as in AllowedSymbols,
            // so callers can take them out of that list.
            AllowedSubSymbols = AllowedSymbols.Where(s => ActTraderHelper.AllowedCryptoSymbols.Contains(s.Name)).ToList().AsReadOnly();
        }

        #endregion

        #region Properties

        public override string Name
        {
            get { return "ActTrader"; }
        }

        public override ReadOnlyCollection<TimeFrame> SupportedTimeFrames
        {
            get { return ActTraderHelper.SupportedTimeFrames.AsReadOnly(); }
        }

        protected override string ServerTitle
        {
            get { return "ActTrader"; }
        }

        #endregion

        #region Login

        /// <summary>
        /// User is the session id the servers gave at login.
        /// </summary>
        protected override void OnSessionOpened(string session)
        {
            User = session;
        }

        #endregion

        #region Quotes

        /// <summary>
        /// NaN for a symbol without a known pip size.
        /// </summary>
        public override double GetPipSize(string symbol)
        {
            double pipSize;
            return ActTraderHelper.SymbolsPipSize.TryGetValue(symbol, out pipSize) ? pipSize : double.NaN;
        }

        #endregion

        #region History

        public override Guid GetHistory(ChartSelection chartSelection)
        {
            var request = new HistoryRequestParams(Guid.NewGuid(), chartSelection);
            SendHistory(request.Guid, request.Selection, (server, bars) => ReadBars(server, bars, request));
            return request.Guid;
        }

        protected override bool IsServed(string symbol)
        {
            return ActTraderHelper.SymbolIdByName(symbol) != string.Empty;
        }

        private static string ReadBars(PriceServer server, List<BarData> bars, HistoryRequestParams request)
        {
            var selection = request.Selection;
            BarPeriod period;
            if (!Enum.TryParse(selection.Periodicity.ToString(), out period))
                return string.Format("Unsupported time frame {0} {1}", selection.Interval, selection.Periodicity);
            foreach (var bar in server.GetBars(selection.Symbol, period, selection.Interval, selection.BarsAmount))
                AddToGroup(bars, bar, request);
            return null;
        }

        /// <summary>
        /// Adds the platform's bar to the list, or folds it into the last bar when both fall in one
        /// bar of the interval the user asked for.
        /// </summary>
        private static void AddToGroup(List<BarData> bars, Bar bar, HistoryRequestParams request)
        {
            var date = request.ArtificialInterval == ArtificialInterval.None ? bar.Time : GroupStart(bar.Time, request);
            var last = bars.LastOrDefault();
            if (last != null && last.Date == date)
            {
                last.UpdateBar(bar.High, bar.Volume);
                last.UpdateBar(bar.Low, 0);
                last.UpdateBar(bar.Close, 0);
            }
            else
                bars.Add(new BarData { Date = date, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.Volume });
        }

        /// <summary>
        /// Opening time of the asked bar that holds the given time. The request's selection is in
        /// the platform's interval by now: minutes, hours, days, weeks or months.
        /// </summary>
        private static DateTime GroupStart(DateTime time, HistoryRequestParams request)
        {
            int size;
            switch (request.ArtificialInterval)
            {
                case ArtificialInterval.FiveMinutesTo10Minutes: size = 10; break;
                case ArtificialInterval.HourTo2Hours: size = 2; break;
                case ArtificialInterval.HourTo3Hours: size = 3; break;
                case ArtificialInterval.HourTo4Hours: size = 4; break;
                case ArtificialInterval.HourTo8Hours: size = 8; break;
                case ArtificialInterval.MonthToYear: size = 12; break;
                default: size = request.OriginalInterval; break;
            }
            var periodicity = request.Selection.Periodicity;
            if (periodicity == EPeriodicity.Month)
            {
                var months = (time.Year * 12 + time.Month - 1) / size * size;
                return new DateTime(months / 12, months % 12 + 1, 1);
            }
            var span = size * (periodicity == EPeriodicity.Minute ? TimeSpan.TicksPerMinute
                : periodicity == EPeriodicity.Hour ? TimeSpan.TicksPerHour
                : periodicity == EPeriodicity.Week ? 7 * TimeSpan.TicksPerDay : TimeSpan.TicksPerDay);
            var ticks = (time - GroupsOrigin).Ticks;
            return GroupsOrigin.AddTicks(ticks - ticks % span);
        }

        #endregion
    }
}
