using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActTraderServer;
using LORRIRIA.ActTrader;
using LORRIRIA.Interfaces;

namespace LORRIRIA.DataFeed
{
    /// <summary>
    /// The secondary forex feed, opened for the program's user. Its own price servers are not part
    /// of this program, so it takes its prices from the price-server stand-in the primary feed uses
    /// (stubs/ActTraderServer). History is answered through OnBars on a pool thread, after
    /// GetHistory has returned the request id; quotes of the subscribed symbols come through OnQuote.
    /// </summary>
    public class DataFeed : PriceServerDataFeed
    {
        #region Fields

        private static readonly string[] ForexSymbols =
        {
            "EUR/USD", "GBP/USD", "USD/JPY", "USD/CHF", "EUR/GBP", "EUR/JPY", "GBP/JPY", "AUD/USD", "USD/CAD", "NZD/USD",
            "EUR/CHF", "EUR/AUD", "EUR/CAD", "GBP/CHF", "AUD/JPY", "CAD/JPY", "CHF/JPY", "NZD/JPY", "XAU/USD", "XAG/USD"
        };

        /// <summary>
        /// Pip sizes other than 0.0001.
        /// </summary>
        private static readonly Dictionary<string, double> OtherPipSizes = new Dictionary<string, double>
        {
            { "USD/JPY", 0.01 }, { "EUR/JPY", 0.01 }, { "GBP/JPY", 0.01 }, { "AUD/JPY", 0.01 }, { "CAD/JPY", 0.01 },
            { "CHF/JPY", 0.01 }, { "NZD/JPY", 0.01 }, { "XAU/USD", 0.01 }, { "XAG/USD", 0.001 }
        };

        private static readonly List<TimeFrame> TimeFrames = new List<TimeFrame>
        {
            new TimeFrame(1, EPeriodicity.Hour),
            new TimeFrame(2, EPeriodicity.Hour),
            new TimeFrame(4, EPeriodicity.Hour),
            new TimeFrame(8, EPeriodicity.Hour),
            new TimeFrame(1, EPeriodicity.Day),
            new TimeFrame(1, EPeriodicity.Week),
            new TimeFrame(1, EPeriodicity.Month)
        };

        private readonly string _version;

        #endregion

        #region Constructor

        /// <param name="user">The program's user, for whom the session is opened.</param>
        /// <param name="version">Version of the feed's protocol the program speaks.</param>
        public DataFeed(string user, string version)
            : base(false)
        {
            User = user;
            _version = version;
            AllowedSymbols = ForexSymbols.Select(s => new Symbol { Name = s, DataFeedName = Name }).ToList().AsReadOnly();
            AllowedSubSymbols = new List<Symbol>().AsReadOnly();
        }

        #endregion

        #region Properties

        public override string Name
        {
            get { return "DataFeed"; }
        }

        public override ReadOnlyCollection<TimeFrame> SupportedTimeFrames
        {
            get { return TimeFrames.AsReadOnly(); }
        }

        protected override string ServerTitle
        {
            get { return "the data feed"; }
        }

        protected override string ConnectedMessage
        {
            get { return string.Format("Connected to the data feed as {0} (protocol {1}).", User, _version); }
        }

        #endregion

        #region Quotes

        /// <summary>
        /// NaN for a symbol the feed doesn't serve.
        /// </summary>
        public override double GetPipSize(string symbol)
        {
            if (!ForexSymbols.Contains(symbol))
                return double.NaN;
            double pipSize;
            return OtherPipSizes.TryGetValue(symbol, out pipSize) ? pipSize : 0.0001;
        }

        #endregion

        #region History

        public override Guid GetHistory(ChartSelection chartSelection)
        {
            var id = Guid.NewGuid();
            SendHistory(id, chartSelection, (server, bars) => ReadBars(server, bars, chartSelection));
            return id;
        }

        protected override bool IsServed(string symbol)
        {
            return ForexSymbols.Contains(symbol);
        }

        /// <summary>
        /// Hours come in any number of hours; days, weeks and months one at a time.
        /// </summary>
        private static string ReadBars(PriceServer server, List<BarData> bars, ChartSelection selection)
        {
            if (!TimeFrames.Any(t => t.Periodicity == selection.Periodicity && (t.Interval == selection.Interval || selection.Periodicity == EPeriodicity.Hour)))
                return string.Format("Unsupported time frame {0} {1}", selection.Interval, selection.Periodicity);
            var period = (BarPeriod)Enum.Parse(typeof(BarPeriod), selection.Periodicity.ToString());
            bars.AddRange(server.GetBars(selection.Symbol, period, selection.Interval, selection.BarsAmount)
                                .Select(bar => new BarData { Date = bar.Time, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.Volume }));
            return null;
        }

        #endregion
    }
}
