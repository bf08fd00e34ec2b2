/*
 * Runs the demo clients against live feed objects backed by local servers. The forex demo client
 * sits over the ActTrader feed replaying a quotes file; the stock demo client sits over the
 * Kibot/Xignite feed. Trade and TradeAapl hook the client's OnQuote so test steps run on the
 * feed's thread, one quote at a time. They set an event when done; the test thread waits on it,
 * then asserts on the values the steps captured. An exception in a step is carried back and
 * rethrown on the test thread. NextPoll reads the raw feed to see which symbols each poll carried.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using ActTraderServer;
using ForexDemo;
using LORRIRIA.ActTrader;
using LORRIRIA.KiBotXignite;
using NUnit.Framework;
using StockDemo;
using TradingAPI.MT4Server;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The forex demo broker over the ActTrader feed, whose price server stand-in replays
    /// Data/demobrokers/quotes.csv: EUR/USD bids 1.10000, 1.10500, 1.09000, one every 200 ms.
    /// </summary>
    [TestFixture]
    public class DemoBrokersTests
    {
        /// <summary>
        /// Contract turns a price difference of one lot into money. Example: bought at 1.1003 and
        /// valued at bid 1.105, one lot makes (1.105 - 1.1003) * 100000 = 47.
        /// </summary>
        const double Pip = 0.0001, Contract = 100000;
        /// <summary>
        /// The static data file in use before the test, restored in teardown so later fixtures read
        /// their own file.
        /// </summary>
        string _sampleData;
        ActTraderDataFeed _feed;
        ForexDemoClient _demo;
        readonly List<UpdateAction> _updates = new List<UpdateAction>();

        [SetUp]
        public void CreateFeed()
        {
            _sampleData = PriceServer.DataFile;
            PriceServer.DataFile = Path.Combine("Data", "demobrokers", "quotes.csv");
            // The feed is made but not logged in. LoginMain inside Trade starts the replay only
            // after the handlers are attached.
            _feed = new ActTraderDataFeed(false);
            // The list is a field reused across tests, so it is cleared before each one.
            _updates.Clear();
        }

        [TearDown]
        public void Logout()
        {
            _feed.Logout();
            // _demo is set only by Trade, which every test here calls.
            _demo.Disconnect();
            PriceServer.DataFile = _sampleData;
        }

        /// <summary>
        /// Opens a demo account and runs step i inside its OnQuote for the i-th replayed quote, so
        /// that each step sees the quote it is written for.
        /// </summary>
        void Trade(double balance, params Action<QuoteEventArgs>[] steps)
        {
            _demo = new ForexDemoClient(_feed, "Forex demo", balance, "Demo", "trader");
            // Records each order update in order; tests compare the whole sequence.
            _demo.OnOrderUpdate += (s, e) => _updates.Add(e.Action);
            var done = new ManualResetEventSlim();
            Exception error = null;
            // Shared with the handler, which runs on the feed's thread.
            var step = 0;
            _demo.OnQuote += (s, q) =>
            {
                // Quotes after the last step do nothing, so replayed quotes that arrive later
                // change no captured value.
                if (step == steps.Length)
                    return;
                try
                {
                    // The post-increment advances the index before the step runs, so a throwing
                    // step is not retried.
                    steps[step++](q);
                }
                catch (Exception e)
                {
                    error = e;
                    // Jumping to the end sets done right away, so a failure doesn't wait out the 5
                    // s.
                    step = steps.Length;
                }
                if (step == steps.Length)
                    done.Set();
            };
            _demo.Connect();
            // Connect and subscribe come before LoginMain, so the first replayed quote is not
            // missed.
            _feed.Subscribe("EUR/USD");
            Assert.IsNotEmpty(_feed.LoginMain());
            // Three quotes 200 ms apart need well under the 5 s allowed.
            Assert.IsTrue(done.Wait(5000), "the quotes stopped");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        Order Buy(double lots, double stopLoss = 0, double takeProfit = 0)
        {
            // A market buy with no price, comment or expiry (DateTime.MinValue); stopLoss and
            // takeProfit of 0 set none.
            return _demo.OrderSend("EUR/USD", Op.Buy, lots, 0, 0, stopLoss, takeProfit, "", 0, DateTime.MinValue);
        }

        /// <summary>
        /// Returns the exception's message, or null when send succeeds.
        /// </summary>
        static string Refusal(Action send)
        {
            try
            {
                send();
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        Order[] History()
        {
            // The whole history, from the earliest to the latest possible date.
            return _demo.DownloadOrderHistory(DateTime.MinValue, DateTime.MaxValue);
        }

        [Test]
        public void MarketBuy_FillsAtTheAskWithTheDemoSpread_AndItsProfitFollowsTheBid()
        {
            QuoteEventArgs first = null;
            Order order = null;
            var profits = new List<double>();
            // The three steps run on bids 1.1, 1.105 and 1.09.
            Trade(10000,
                q => { first = q; order = Buy(1); },
                q => profits.Add(order.Profit),
                q => profits.Add(order.Profit));

            Assert.AreEqual(1.1, first.Bid, "the feed's bid");
            // The range is widened by 1e-9 on each side so that floating-point rounding of the
            // spread doesn't fail the test.
            Assert.That(first.Ask - first.Bid, Is.InRange(2.5 * Pip - 1e-9, 3.5 * Pip + 1e-9), "2.5 to 3.5 pips");
            Assert.AreEqual(first.Ask, order.OpenPrice);
            Assert.AreEqual((1.105 - order.OpenPrice) * Contract, profits[0], 1e-6);
            Assert.AreEqual((1.09 - order.OpenPrice) * Contract, profits[1], 1e-6);
            Assert.AreEqual(profits[1], _demo.AccountProfit);
            Assert.AreEqual(_demo.AccountBalance + _demo.AccountProfit, _demo.AccountEquity);
            // One lot valued at its first mid, divided by leverage 50. A mid near 1.10015 gives
            // about 2200.3.
            Assert.AreEqual(Contract * (first.Bid + first.Ask) / 2 / 50, _demo.AccountMargin, 1e-6, "EUR at its first mid, leverage 50");
        }

        [Test]
        public void PendingOrders_FillOnceTheAskReachesTheLimit_AndExpireAtTheirTime()
        {
            Order limit = null, stop = null;
            // Op.Balance stands for "not set": no step writes it unless the second quote arrives.
            var typeOnSecondQuote = Op.Balance;
            Trade(10000,
                q =>
                {
                    limit = _demo.OrderSend("EUR/USD", Op.BuyLimit, 1, 1.095, 0, 0, 0, "", 0, DateTime.MinValue);
                    // The stop at 1.2 is far above the ask and expires 50 ms later, before the
                    // next quote 200 ms on.
                    stop = _demo.OrderSend("EUR/USD", Op.BuyStop, 1, 1.2, 0, 0, 0, "", 0, DateTime.UtcNow.AddMilliseconds(50));
                },
                q => typeOnSecondQuote = limit.Type,
                q => { });

            // On the second quote the ask is near 1.1053, above the 1.095 limit.
            Assert.AreEqual(Op.BuyLimit, typeOnSecondQuote, "ask 1.105 is above the limit");
            Assert.AreEqual(Op.Buy, limit.Type);
            // Filled on the third quote (ask near 1.0903) at the limit price, not at that ask.
            Assert.AreEqual(1.095, limit.OpenPrice);
            Assert.AreEqual((1.09 - 1.095) * Contract, limit.Profit, 1e-6, "priced on the quote that filled it");
            CollectionAssert.AreEqual(new[] { limit }, _demo.GetOpenedAndPendingOrders(), "the expired stop is gone");
            CollectionAssert.IsEmpty(History());
            // Two pending opens, then the stop's expiry as a pending close, then the limit's fill.
            CollectionAssert.AreEqual(new[] { UpdateAction.PendingOpen, UpdateAction.PendingOpen, UpdateAction.PendingClose, UpdateAction.PendingFill }, _updates);
        }

        [Test]
        public void PendingOrders_PayTheirCostOnlyWhenTheyFill()
        {
            Trade(10000,
                q =>
                {
                    _demo.OrderSend("EUR/USD", Op.BuyLimit, 1, 1.095, 0, 0, 0, "", 0, DateTime.MinValue);
                    _demo.OrderSend("EUR/USD", Op.BuyStop, 1, 1.2, 0, 0, 0, "", 0, DateTime.UtcNow.AddMilliseconds(50));
                },
                q => { },
                q => { });

            // Only the filled limit takes its cost from the balance: 1 lot at 1.095. The expired
            // stop takes nothing.
            Assert.AreEqual(10000 - 1.095, _demo.AccountBalance, 1e-9, "the limit filled, the stop expired");
        }

        [Test]
        public void TakeProfit_ClosesTheBuyAtTheBid()
        {
            Order order = null;
            double balance = 0;
            Trade(10000,
                q =>
                {
                    // The take profit of 1.104 is reached on the second bid of 1.105, and the
                    // order closes at that bid.
                    order = Buy(1, 1.095, 1.104);
                    balance = _demo.AccountBalance;
                },
                q => { });

            CollectionAssert.IsEmpty(_demo.GetOpenedAndPendingOrders());
            CollectionAssert.AreEqual(new[] { order }, History());
            Assert.AreEqual(1.105, order.ClosePrice);
            Assert.AreEqual((1.105 - order.OpenPrice) * Contract, order.Profit, 1e-6);
            Assert.AreEqual(balance + order.Profit, _demo.AccountBalance, 1e-6);
        }

        [Test]
        public void MarginCall_ClosesThePosition_OnceItsLossEatsTheFreeMargin()
        {
            Order order = null;
            string tooBig = null;
            double balance = 0, freeMargin = 0;
            // With 2500 of balance, 1 lot uses about 2200 of margin and leaves about 300 free. At
            // bid 1.09 the loss near (1.09 - 1.1003) * 100000 = -1030 exceeds it.
            Trade(2500,
                q =>
                {
                    tooBig = Refusal(() => Buy(2));
                    order = Buy(1);
                    balance = _demo.AccountBalance;
                },
                q => freeMargin = _demo.AccountFreeMargin,
                q => { });

            // 2 lots at 1.1 need 2 * 100000 * 1.1 / 50 = 4400.
            Assert.AreEqual("Not enough money.", tooBig, "2 lots need 4400 of margin");
            Assert.Greater(freeMargin, 0);
            Assert.AreEqual("Margin Call", order.Comment);
            CollectionAssert.IsEmpty(_demo.GetOpenedAndPendingOrders());
            CollectionAssert.AreEqual(new[] { order }, History());
            Assert.AreEqual(balance + order.Profit, _demo.AccountBalance, 1e-6);
            CollectionAssert.AreEqual(new[] { UpdateAction.PositionOpen, UpdateAction.PositionModify, UpdateAction.PositionClose }, _updates);
        }

        [Test]
        public void PartialClose_BooksTheClosedLots_AndKeepsTheRestAtTheOpenPrice_AndADepositIsBooked()
        {
            Order order = null, closed = null, rest = null;
            double deposited = 0;
            Trade(10000,
                q => order = Buy(1),
                q =>
                {
                    // Closes 0.3 of the lot at the second bid of 1.105.
                    closed = _demo.OrderClose("EUR/USD", order.Ticket, 0.3, 0, 0);
                    // The remaining 0.7 lots are held as a new order, the only open one.
                    rest = _demo.GetOpenedOrders().Single();
                },
                q =>
                {
                    var balance = _demo.AccountBalance;
                    _demo.MakeADeposit(500);
                    deposited = _demo.AccountBalance - balance;
                });

            Assert.AreEqual(0.3, closed.Lots);
            Assert.AreEqual(0.3 * (1.105 - order.OpenPrice) * Contract, closed.Profit, 1e-6);
            Assert.AreEqual(0.7, rest.Lots);
            Assert.AreEqual(order.OpenPrice, rest.OpenPrice);
            Assert.AreEqual("from #" + order.Ticket, rest.Comment);
            Assert.AreEqual(0.7 * (1.09 - order.OpenPrice) * Contract, rest.Profit, 1e-6);
            Assert.AreEqual(500, deposited);
            // The deposit is the latest history entry, booked as a balance operation.
            var deposit = History().Last();
            Assert.AreEqual(Op.Balance, deposit.Type);
            Assert.AreEqual("Deposit 500", deposit.Comment);
        }
    }

    /// <summary>
    /// The stock demo broker over the stock feed, with the Kibot stand-in (started as
    /// KibotXigniteTests does), which also answers the feed's last-sale polls.
    /// </summary>
    [TestFixture]
    public class StockDemoTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The Kibot test class starts and stops its local server once for the whole fixture.
        /// </summary>
        readonly KibotXigniteTests _kibot = new KibotXigniteTests();
        /// <summary>
        /// Filled from the feed's thread and drained by NextPoll on the test thread.
        /// </summary>
        readonly BlockingCollection<Interfaces.QuoteEventArgs> _quotes = new BlockingCollection<Interfaces.QuoteEventArgs>();
        /// <summary>
        /// The first quote of the following poll, carried from one NextPoll call to the next.
        /// </summary>
        Interfaces.QuoteData _next;

        [OneTimeSetUp]
        public void Start()
        {
            _kibot.StartKibot();
        }

        [OneTimeTearDown]
        public void Stop()
        {
            _kibot.StopKibot();
        }

        /// <summary>
        /// Waits for a poll whose symbols match. The stand-in stamps the quotes of one poll alike,
        /// so a poll ends where the next one's first quote, kept in _next, comes.
        /// </summary>
        void NextPoll(Func<string, bool> match)
        {
            // One deadline shared by every take in this call, so the whole search is bounded by
            // Wait.
            var deadline = DateTime.UtcNow + Wait;
            Func<Interfaces.QuoteData> take = () =>
            {
                Interfaces.QuoteEventArgs quote;
                Assert.IsTrue(_quotes.TryTake(out quote, deadline - DateTime.UtcNow), "no such poll");
                return quote.Quota;
            };
            string symbols;
            do
            {
                // Example: quotes stamped T1 for MSFT and AAPL, then T2 for MSFT, give
                // "MSFT,AAPL", with the T2 quote kept in _next.
                var first = _next ?? take();
                symbols = first.Symbol;
                while ((_next = take()).Date == first.Date)
                    symbols += "," + _next.Symbol;
            }
            while (!match(symbols));
        }

        /// <summary>
        /// Opens a stock demo account of 10000, has the feed quote AAPL and MSFT, and runs step on
        /// each AAPL quote, on the feed's thread, until it returns true.
        /// </summary>
        StockDemoClient TradeAapl(Func<StockDemoClient, TradingAPI.MT4Server.QuoteEventArgs, bool> step)
        {
            var feed = new KibotXigniteDataFeed();
            try
            {
                Assert.IsTrue(feed.LoginAdditional("trader,secret,xignite-user"));
                var demo = new StockDemoClient(feed, "Stock demo", 10000, "Demo", "trader");
                var done = new ManualResetEventSlim();
                // The IsSet check stops the step from running again after it returned true.
                demo.OnQuote += (s, q) => { if (q.Symbol == "AAPL" && !done.IsSet && step(demo, q)) done.Set(); };
                demo.Connect();
                feed.Subscribe("MSFT");
                feed.Subscribe("AAPL");
                Assert.IsTrue(done.Wait(Wait), "the AAPL quotes stopped");
                demo.Disconnect();
                return demo;
            }
            finally
            {
                // Logs out even when an assertion fails.
                feed.Logout();
            }
        }

        [Test]
        public void StockDemo_ChargesAPendingOrderItsCostOnceWhenItFills()
        {
            Order filled = null;
            double balance = 0;
            // On the next bid either the sell limit just above it or the sell stop just below fills.
            TradeAapl((demo, q) =>
            {
                if (demo.GetOpenedOrders().Length == 0)
                {
                    demo.OrderSend("AAPL", Op.SellLimit, 10, q.Bid + 0.001, 0, 0, 0, "", 0, DateTime.MinValue);
                    demo.OrderSend("AAPL", Op.SellStop, 10, q.Bid - 0.001, 0, 0, 0, "", 0, DateTime.MinValue);
                }
                filled = demo.GetOpenedOrders().FirstOrDefault(o => o.Type == Op.Sell);
                balance = demo.AccountBalance;
                return filled != null;
            });

            // 10 shares filled at the open price are taken from the 10000 balance.
            Assert.AreEqual(10000 - filled.OpenPrice * 10, balance, 1e-6);
        }

        [Test]
        public void StockDemo_GivesTheNotionalBackWhenAPositionCloses()
        {
            Order order = null, closed = null;
            double balance = 0;
            TradeAapl((demo, q) =>
            {
                if (order == null)
                {
                    // A market buy on the first AAPL quote, closed on the next one.
                    order = demo.OrderSend("AAPL", Op.Buy, 10, 0, 0, 0, 0, "", 0, DateTime.MinValue);
                    return false;
                }
                closed = demo.OrderClose("AAPL", order.Ticket, 10, 0, 0);
                balance = demo.AccountBalance;
                return true;
            });

            // The close gives the notional back together with the profit, leaving 10000 plus that
            // profit.
            Assert.AreEqual(10000 + closed.Profit, balance, 1e-6);
        }

        [Test]
        public void StockDemo_CountsTheBuyingPowerOfEveryPositionOnAQuoteForOne()
        {
            Order aapl = null, msft = null;
            double used = 0, expected = 0;
            TradeAapl((demo, q) =>
            {
                if (aapl == null)
                {
                    // Waits for an MSFT price before buying both symbols.
                    if (demo.GetQuote("MSFT") == null)
                        return false;
                    aapl = demo.OrderSend("AAPL", Op.Buy, 10, 0, 0, 0, 0, "", 0, DateTime.MinValue);
                    msft = demo.OrderSend("MSFT", Op.Buy, 5, 0, 0, 0, 0, "", 0, DateTime.MinValue);
                    return false;
                }
                used = demo.AccountUsedBuyingPower;
                // ClosePrice of an open order holds its current price, so the expected value is
                // the current value of both positions.
                expected = aapl.ClosePrice * 10 + msft.ClosePrice * 5;
                // Repeats until MSFT has been priced too.
                return msft.ClosePrice != 0;
            });

            Assert.AreEqual(expected, used, 1e-6);
        }

        [Test]
        public void StockDemo_HasTheStockFeedPollTheSymbolsOfItsOpenOrders()
        {
            var feed = new KibotXigniteDataFeed();
            // Attached before login, so no poll is missed.
            feed.OnQuote += (s, q) => _quotes.Add(q);
            try
            {
                Assert.IsTrue(feed.LoginAdditional("trader,secret,xignite-user"));
                var demo = new StockDemoClient(feed, "Stock demo", 10000, "Demo", "trader");
                var quoted = new ManualResetEventSlim();
                demo.OnQuote += (s, q) => { if (q.Symbol == "AAPL") quoted.Set(); };
                demo.Connect();
                // A chart's subscriptions bring the first AAPL price; then only MSFT stays.
                feed.Subscribe("MSFT");
                feed.Subscribe("AAPL");
                Assert.IsTrue(quoted.Wait(Wait), "no AAPL quote");
                feed.Unsubscribe("AAPL");
                // After the unsubscribe, polls carry MSFT alone.
                NextPoll(p => p == "MSFT");

                var order = demo.OrderSend("AAPL", Op.Buy, 10, 0, 0, 0, 0, "", 0, DateTime.MinValue);
                // With an open AAPL order, the feed polls AAPL again even though it was
                // unsubscribed.
                NextPoll(p => p.Contains("AAPL"));
                demo.OrderClose("AAPL", order.Ticket, 10, 0, 0);
                // Once the order is closed, polls go back to MSFT alone.
                NextPoll(p => p == "MSFT");
                demo.Disconnect();
            }
            finally
            {
                feed.Logout();
            }
        }
    }
}
