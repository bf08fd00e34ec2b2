/*
 * Exercises the FXCM broker and its history dispatcher against a trading server running in the
 * same process, which serves bars from TradingServer.DataFile. The expected prices are computed
 * from that same file, so the assertions hold for whatever sample data ships with the tests. Each
 * test gets a broker that SetUp logs in as a freshly added 10000-balance account and TearDown
 * disconnects. Results come back through events on other threads, so they are collected in
 * BlockingCollections and taken with a bounded wait. The history tests log in a raw session
 * themselves and temporarily shrink the static TradingServer.MaxSnapshotBars, restoring it in
 * finally.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using fxcore2;
using LORRIRIA.FXCM;
using Moq;
using NUnit.Framework;
using TradingAPI.MT4Server;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// FXCMBroker (LORRIRIA.FXCM) and its dispatchers over the in-process ForexConnect replacement, which
    /// prices EUR/USD at its last sample bar: the bid is that close, the ask 0.0002 above.
    /// </summary>
    [TestFixture]
    public class FXCMTests
    {
        /// <summary>
        /// Bounds every wait for an event or session status, so a missing answer fails the
        /// assertion instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private FXCMBroker _broker;

        /// <summary>The sample data's EUR/USD bars.</summary>
        private static readonly (DateTime Time, double Close)[] EurUsd = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TradingServer.DataFile))
            .Where(line => line.StartsWith("EUR/USD,")).Select(line => line.Split(','))
            .Select(cells => (DateTime.Parse(cells[1], CultureInfo.InvariantCulture), Price(cells[5])))
            .ToArray();

        /// <summary>
        /// Taken from the last EUR/USD line of the data file, which is the bar the server prices
        /// from.
        /// </summary>
        private static readonly double Bid = EurUsd.Last().Close;
        /// <summary>
        /// Rounding to five places keeps floating-point noise from the addition out of the exact
        /// equality checks; for example, a close of 1.0850 gives 1.0852.
        /// </summary>
        private static readonly double Ask = Math.Round(Bid + 0.0002, 5);

        /// <summary>
        /// The invariant culture makes "1.0850" parse the same on machines whose locale uses a
        /// decimal comma.
        /// </summary>
        private static double Price(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        [SetUp]
        public void Connect()
        {
            // Registers the credentials the broker logs in with; the balance of 10000 is what the
            // account assertions expect.
            TradingServer.AddAccount("trader", "secret", "Demo", 10000);
            _broker = new FXCMBroker("trader", "secret", "Demo");
            _broker.Connect();
        }

        [TearDown]
        public void Disconnect()
        {
            _broker.Disconnect();
        }

        [Test]
        public void Connect_ListsTheSampleInstrumentsAndSendsQuotesOfSubscribedOnes()
        {
            // Quotes are raised off the test thread, and the collection lets the test block until
            // one arrives.
            var quotes = new BlockingCollection<QuoteEventArgs>();
            _broker.OnQuote += (sender, args) => quotes.Add(args);
            // The handler is attached before subscribing, so the first quote can't be missed.
            _broker.Subscribe("EUR/USD");

            Assert.IsTrue(quotes.TryTake(out var quote, Timeout));
            Assert.AreEqual(new object[] { "EUR/USD", Bid, Ask }, new object[] { quote.Symbol, quote.Bid, quote.Ask });
            // GetQuote must hand back the very instance raised with the event, not an equal copy.
            Assert.AreSame(quote, _broker.GetQuote("EUR/USD"));
            Assert.AreEqual(0.001, _broker.GetSymbolInfo("USD/JPY").Point, 1e-12);
            Assert.AreEqual(10000, _broker.AccountBalance);
        }

        [Test]
        public void Disconnect_LeavesTheBrokerNotConnected()
        {
            // Uses its own broker, so disconnecting here leaves the fixture's broker for TearDown.
            var broker = new FXCMBroker("trader", "secret", "Demo");
            broker.Connect();
            Assert.IsTrue(broker.Connected);

            broker.Disconnect();

            Assert.IsFalse(broker.Connected);
        }

        [Test]
        public void DownloadDayQuoteHistory_SendsTheLastDailyAskBars()
        {
            var histories = new BlockingCollection<QuoteHistoryEventArgs>();
            _broker.OnQuoteHistory += (sender, args) => histories.Add(args);
            _broker.DownloadDayQuoteHistory("EUR/USD", 2);

            Assert.IsTrue(histories.TryTake(out var history, Timeout));
            // Bars[1] is the later of the two daily bars, and its close equals Ask, which shows
            // the day bars are built from ask prices.
            Assert.AreEqual(new object[] { "EUR/USD", Timeframe.D1, 2, Ask }, new object[] { history.Symbol, history.Timeframe, history.Bars.Length, history.Bars[1].Close });
        }

        [Test]
        public void History_SplitsALargeRequestAndDropsTheBarsTwoAnswersShare()
        {
            // This session bypasses FXCMBroker so the dispatcher can be driven directly.
            var session = O2GTransport.createSession();
            session.useTableManager(O2GTableManagerMode.Yes, null);
            session.login("trader", "secret", "http://www.fxcorporate.com/Hosts.jsp", "Demo");
            // Login completes asynchronously, so the test spins until the status reports Connected
            // or the timeout expires.
            Assert.IsTrue(SpinWait.SpinUntil(() => session.getSessionStatus() == O2GSessionStatusCode.Connected, Timeout));
            var dispatcher = new FXCMDispatcher(session);
            var answers = new BlockingCollection<BarEventArgs>();
            dispatcher.HistoryReceived += (sender, args) => answers.Add(args);
            Assert.AreEqual(10000, dispatcher.Account.Balance);

            var cap = TradingServer.MaxSnapshotBars;
            // With at most 20 bars per snapshot, requests for 50 or 100 bars need several server
            // answers, which the dispatcher must join into one event.
            TradingServer.MaxSnapshotBars = 20;
            try
            {
                foreach (var asked in new[] { 50, 100 })
                {
                    var id = dispatcher.GetHistory("EUR/USD", (uint)asked, FXCMTimeFrame.Hour_1);
                    Assert.IsTrue(answers.TryTake(out var answer, Timeout));
                    // The expected bars are the last "asked" sample bars, or all of them when the
                    // sample is shorter; for example, 80 sample bars and asked = 50 skips 30.
                    var expected = EurUsd.Skip(Math.Max(0, EurUsd.Length - asked)).ToList();
                    Assert.AreEqual(id, answer.RequestId);
                    // Matching dates in order proves that no bar appears twice where two parts
                    // overlap.
                    Assert.AreEqual(expected.Select(bar => bar.Time), answer.Bars.Select(bar => bar.Date));
                    Assert.AreEqual(expected.Select(bar => bar.Close), answer.Bars.Select(bar => bar.BidClose));
                }

                // The hourly sample has no minute bars: the request fails at once.
                Assert.AreEqual(Guid.Empty, dispatcher.GetHistory("EUR/USD", 10, FXCMTimeFrame.Min_1));
                // A request that fails still raises HistoryReceived, carrying the error text.
                Assert.IsTrue(answers.TryTake(out var failed, Timeout));
                StringAssert.Contains("Error", failed.Error);
            }
            finally
            {
                // MaxSnapshotBars is static server state, so it is restored even when an assertion
                // throws.
                TradingServer.MaxSnapshotBars = cap;
                session.Dispose();
            }
        }

        [Test]
        public void History_EndsWithAnErrorWhenTheSessionLogsOutBeforeTheNextPart()
        {
            var session = O2GTransport.createSession();
            session.useTableManager(O2GTableManagerMode.Yes, null);
            session.login("trader", "secret", "http://www.fxcorporate.com/Hosts.jsp", "Demo");
            Assert.IsTrue(SpinWait.SpinUntil(() => session.getSessionStatus() == O2GSessionStatusCode.Connected, Timeout));
            // Heard before the dispatcher: the session logs out as the first part arrives.
            var logout = new Mock<IO2GResponseListener>();
            // Logging out on the first completed request cuts the split request off after its
            // first part.
            logout.Setup(listener => listener.onRequestCompleted(It.IsAny<string>(), It.IsAny<O2GResponse>())).Callback(session.logout);
            session.subscribeResponse(logout.Object);
            var dispatcher = new FXCMDispatcher(session);
            var answers = new BlockingCollection<BarEventArgs>();
            dispatcher.HistoryReceived += (sender, args) => answers.Add(args);

            var cap = TradingServer.MaxSnapshotBars;
            TradingServer.MaxSnapshotBars = 20;
            try
            {
                var id = dispatcher.GetHistory("EUR/USD", 50, FXCMTimeFrame.Hour_1);
                Assert.IsTrue(answers.TryTake(out var answer, Timeout));
                // The partial result is still delivered: the first part's 20 bars, together with
                // an error.
                Assert.AreEqual(new object[] { id, 20 }, new object[] { answer.RequestId, answer.Bars.Count });
                StringAssert.Contains("Error", answer.Error);
            }
            finally
            {
                TradingServer.MaxSnapshotBars = cap;
                session.Dispose();
            }
        }

        [Test]
        public void MarketOrder_OpensTakesAndChangesStopsAndClosesIntoTheHistory()
        {
            // A market buy fills at the ask; the comment and magic number 7 must come back on the
            // order.
            var order = _broker.OrderSend("EUR/USD", Op.OP_BUY, 0.1, 0, 0, 0, 0, "note", 7, DateTime.MinValue);
            Assert.AreEqual(new object[] { Ask, 0.1, "note", 7 }, new object[] { order.OpenPrice, order.Lots, order.Comment, order.MagicNumber });

            _broker.OrderModify(Op.OP_BUY, order.Ticket, 0, 1.07, 1.1, DateTime.MinValue);
            var modified = _broker.GetOpenedOrder(order.Ticket);
            Assert.AreEqual(new[] { 1.07, 1.1 }, new[] { modified.StopLoss, modified.TakeProfit });
            // A second modify proves that existing stops are replaced, not only set the first
            // time.
            _broker.OrderModify(Op.OP_BUY, order.Ticket, 0, 1.075, 1.095, DateTime.MinValue);
            modified = _broker.GetOpenedOrder(order.Ticket);
            Assert.AreEqual(new[] { 1.075, 1.095 }, new[] { modified.StopLoss, modified.TakeProfit });

            // Closing a buy fills at the bid, which leaves the order list empty and puts the
            // ticket into the history.
            var closed = _broker.OrderClose("EUR/USD", order.Ticket, 0.1, Bid, 0);
            Assert.AreEqual(Bid, closed.ClosePrice);
            Assert.IsEmpty(_broker.GetOpenedOrders());
            Assert.AreEqual(order.Ticket, _broker.DownloadOrderHistory(DateTime.MinValue, DateTime.MaxValue).Single().Ticket);
        }

        [Test]
        public void PendingOrder_IsPlacedAndDeleted()
        {
            // A buy limit placed 0.01 below the bid stays pending, with its stop 0.02 below the
            // bid.
            var order = _broker.OrderSend("EUR/USD", Op.OP_BUYLIMIT, 0.1, Bid - 0.01, 0, Bid - 0.02, 0, "", 0, DateTime.MinValue);
            Assert.AreEqual(new object[] { Op.OP_BUYLIMIT, Bid - 0.02 }, new object[] { order.Type, order.StopLoss });
            Assert.AreEqual(order.Ticket, _broker.GetOpenedAndPendingOrders().Single().Ticket);

            // Deleting by ticket must remove the order from the combined open and pending list.
            _broker.OrderDelete(order.Ticket, Op.OP_BUYLIMIT, "EUR/USD", 0.1, order.OpenPrice);
            Assert.IsEmpty(_broker.GetOpenedAndPendingOrders());
        }
    }
}
