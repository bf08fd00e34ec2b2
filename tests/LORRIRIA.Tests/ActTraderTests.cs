/*
 * Checks the ActTrader data feed against bars read from the CSV file named by
 * PriceServer.DataFile. CreateFeed points it at the sample file and makes a fresh feed, Logout
 * ends each test, and Login connects where a test needs a connection. History subscribes to OnBars
 * before calling GetHistory, then waits up to five seconds for the answer whose Id matches the
 * request, so an answer raised during the call is not missed.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using ActTraderServer;
using LORRIRIA.ActTrader;
using LORRIRIA.Interfaces;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    [TestFixture]
    public class ActTraderTests
    {
        ActTraderDataFeed _feed;

        [SetUp]
        public void CreateFeed()
        {
            PriceServer.DataFile = Path.Combine(TestContext.CurrentContext.TestDirectory, "MarketData", "bars.csv");
            _feed = new ActTraderDataFeed(false);
        }

        [TearDown]
        public void Logout()
        {
            _feed.Logout();
        }

        void Login()
        {
            var connected = false;
            // Subscribed before LoginMain so the event raised during login is seen; both the event
            // and the feed's own IsConnected must report a connection.
            _feed.ConnectionStatus += (s, e) => connected = e.IsConnected;
            Assert.IsNotEmpty(_feed.LoginMain());
            Assert.IsTrue(connected && _feed.IsConnected);
        }

        BarsEventArgs History(string symbol, EPeriodicity periodicity, int interval, int barsAmount)
        {
            var answers = new BlockingCollection<BarsEventArgs>();
            // Each call adds its own handler and none is removed, so the collections of earlier
            // calls keep filling unread; the Id check ties the taken answer to this request.
            _feed.OnBars += (s, e) => answers.Add(e);
            var id = _feed.GetHistory(new ChartSelection { Symbol = symbol, Periodicity = periodicity, Interval = interval, BarsAmount = barsAmount });
            BarsEventArgs answer;
            Assert.IsTrue(answers.TryTake(out answer, 5000), "no answer");
            Assert.AreEqual(id, answer.Id);
            return answer;
        }

        static string[] SampleRow(Func<string, bool> pick)
        {
            return File.ReadLines(PriceServer.DataFile).Where(pick).First().Split(',');
        }

        /// <summary>The feed asks the server for hourly bars (HistoryRequestParams) and groups them itself.</summary>
        [Test]
        public void FourHourHistory_IsBuiltFromHourlyBars()
        {
            Login();
            var hourly = History("GBP/USD", EPeriodicity.Hour, 1, 14).Bars;
            var fourHours = History("GBP/USD", EPeriodicity.Hour, 4, 2).Bars;

            // Each request gets two bars more than asked: 14 hourly bars give 16, and the 2
            // four-hour bars come from 4 × (2 + 2) = 16 hourly bars grouped four at a time.
            Assert.AreEqual(16, hourly.Count);
            Assert.AreEqual(4, fourHours.Count, "4*(2+2) hourly bars make four 4-hour bars");
            for (var i = 0; i < fourHours.Count; i++)
            {
                // Bar i merges hourly bars 4i to 4i+3 (bar 1 covers hourly bars 4 to 7): first
                // time and open, highest high, lowest low, last close and summed volume.
                var group = hourly.Skip(4 * i).Take(4).ToList();
                Assert.AreEqual(0, fourHours[i].Date.Hour % 4);
                Assert.AreEqual(group[0].Date, fourHours[i].Date);
                Assert.AreEqual(group[0].Open, fourHours[i].Open);
                Assert.AreEqual(group.Max(b => b.High), fourHours[i].High);
                Assert.AreEqual(group.Min(b => b.Low), fourHours[i].Low);
                Assert.AreEqual(group[3].Close, fourHours[i].Close);
                Assert.AreEqual(group.Sum(b => b.Volume), fourHours[i].Volume);
            }
        }

        /// <summary>Two-year bars are built from monthly bars: 24 months a bar, and 15 more.</summary>
        [Test]
        public void TwoYearHistory_AsksTheServerFor24MonthsABar()
        {
            // Five years of one hourly bar a month, each of volume 1, so the volumes count the months served.
            PriceServer.DataFile = Path.Combine(Path.GetTempPath(), "bars-" + Guid.NewGuid().ToString("N") + ".csv");
            // Sixty monthly rows at midnight with every price 1.1. The file has a unique name, and
            // the finally block deletes it even when an assert fails.
            File.WriteAllLines(PriceServer.DataFile, new[] { "Symbol,Time,Open,High,Low,Close,Volume" }.Concat(
                Enumerable.Range(0, 60).Select(m => "EUR/USD," + new DateTime(2022, 1, 3).AddMonths(m).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + ",1.1,1.1,1.1,1.1,1")));
            try
            {
                Login();
                var bars = History("EUR/USD", EPeriodicity.Year, 2, 1).Bars;

                // Whatever the grouping, the summed volume counts the months requested: 24 for the
                // one bar plus 15 more, which is 39 of the 60 rows in the file.
                Assert.AreEqual(1 * 24 + 15, bars.Sum(b => b.Volume));
            }
            finally
            {
                File.Delete(PriceServer.DataFile);
            }
        }

        [Test]
        public void QuotesOfASymbolSubscribedBeforeLogin_ReachOnQuote()
        {
            var quotes = new BlockingCollection<QuoteData>();
            _feed.OnQuote += (s, e) => quotes.Add(e.Quota);
            _feed.Subscribe("USD/JPY");
            Login();

            QuoteData quote;
            Assert.IsTrue(quotes.TryTake(out quote, 5000), "no quote");
            var first = SampleRow(l => l.StartsWith("USD/JPY,"));
            Assert.AreEqual("USD/JPY", quote.Symbol);
            Assert.AreEqual("ActTrader", quote.FeedName);
            // The first quote's bid must equal field 5 of the symbol's first row in the sample
            // file, and Price repeats the bid.
            Assert.AreEqual(double.Parse(first[5], CultureInfo.InvariantCulture), quote.BidPrice);
            Assert.AreEqual(quote.BidPrice, quote.Price);
            Assert.Greater(quote.AskPrice, quote.BidPrice);
            Assert.AreEqual(0.01, quote.PipSize);
            Assert.AreEqual("USD/JPY", _feed.GetLastPrice("USD/JPY").Symbol);
            Assert.IsNull(_feed.GetLastPrice("EUR/USD"));
        }

        /// <summary>The servers have no second bars: the request is refused, not thrown on the pool thread.</summary>
        [Test]
        public void HistoryErrors_ComeBackThroughOnBarsAndTheJournal()
        {
            var journal = new BlockingCollection<string>();
            _feed.DataFeedJournal += (s, e) => journal.Add(e.Msg);
            StringAssert.StartsWith("Not connected", History("EUR/USD", EPeriodicity.Hour, 1, 10).Error);

            Login();
            var unknown = History("FOO/BAR", EPeriodicity.Hour, 1, 10);
            Assert.AreEqual("Unknown symbol FOO/BAR", unknown.Error);
            Assert.IsEmpty(unknown.Bars);
            var seconds = History("EUR/USD", EPeriodicity.Second, 1, 10);
            Assert.AreEqual("Unsupported time frame 1 Second", seconds.Error);
            Assert.IsEmpty(seconds.Bars);
            // Checked without waiting, so the error must already be in DataFeedJournal by the time
            // its OnBars answer arrived.
            CollectionAssert.Contains(journal, seconds.Error);
        }
    }
}
