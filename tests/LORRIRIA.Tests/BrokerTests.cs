/*
 * Drives the broker through its container with a mocked data feed whose quotes each test picks.
 * The fixture logs in a forex demo account, makes it the default connection and prices it with a
 * first quote. Tests then place orders and raise further quotes to watch the broker and its order
 * managers react: OCO, trailing, multi-target and SL/TP securing. Managers act asynchronously, so
 * results are polled with Until rather than asserted at once. Other fixtures check server-file
 * logins, the demo broker's balance accounting on a partial close, and the empty broker's
 * refusals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using LORRIRIA.Broker;
using LORRIRIA.Interfaces;
using LORRIRIA.Windows;
using Moq;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// Broker (LORRIRIA.Broker) with a forex demo account of the fixture's user on a feed whose quotes the test
    /// chooses, in the broker container as Core installs it.
    /// </summary>
    public abstract class DemoForexBrokerFixture
    {
        /// <summary>
        /// The only symbol the mocked feed lists as allowed; every order in these tests uses it.
        /// </summary>
        protected const string Eur = "EUR/USD";

        /// <summary>
        /// Becomes the account's User; after login the account id reads "1001" for user "1001", so
        /// the account id follows it.
        /// </summary>
        readonly string _user;
        protected Mock<IDataFeed> _feed;
        /// <summary>
        /// The quote GetLastPrice hands back. Quote replaces it before raising each new quote.
        /// </summary>
        protected QuoteData _last;
        protected Broker.Broker _broker;
        protected IBrokerContainer _container;
        protected AccountParams _account;

        protected DemoForexBrokerFixture(string user)
        {
            _user = user;
        }

        [SetUp]
        public void LogIn()
        {
            _feed = new Mock<IDataFeed>();
            _feed.Setup(f => f.AllowedSymbols).Returns(new ReadOnlyCollection<Symbol>(new List<Symbol> { new Symbol { Name = Eur } }));
            _feed.Setup(f => f.GetPipSize(It.IsAny<string>())).Returns(0.0001);
            // The lambda overload of Returns is evaluated on every call, so GetLastPrice follows
            // _last as Quote replaces it. A plain value would freeze the null the field holds at
            // setup.
            _feed.Setup(f => f.GetLastPrice(It.IsAny<string>())).Returns(() => _last);

            _container = new BrokerContainer();
            _container.InitializeBroker(new Broker.Broker());
            _container.InitializeDemoBroker(_feed.Object, null);
            // The cast only holds while the container's current broker is the Broker.Broker
            // installed above; tests call its members directly.
            _broker = (Broker.Broker)_container.CurrentBroker;

            _account = new AccountParams { Name = "Demo", BrokerName = Broker.Broker.FOREX_DEMO_BROKER, User = _user, Balance = 100000, ServerName = "Demo server", IsDemo = true };
            // Place sends BrokerID "-1" and the order still lands on this account, so orders are
            // routed through the default connection set next.
            Assert.IsTrue(_broker.Login(_account));
            _broker.SetDefaultConnection(_account);
            // Bid 1.1000 and ask 1.1005, so a market order can be priced from the start.
            Quote(1.1000);
        }

        [TearDown]
        public void LogOut()
        {
            // Logs out after every test, so the next setup starts from a fresh login.
            _broker.Logout();
        }

        /// <summary>The feed quotes a 5-pip spread, wider than the demo client's own 2.5 to 3.5.</summary>
        protected void Quote(double bid)
        {
            // Example: Quote(1.1000) gives bid 1.1000 and ask 1.1005. The field is set before the
            // event is raised, so a handler that calls GetLastPrice sees this same quote.
            _last = new QuoteData { Symbol = Eur, BidPrice = bid, AskPrice = bid + 0.0005, PipSize = 0.0001, Date = DateTime.UtcNow, FeedName = "Test" };
            // Moq's Raise names the event through "+= null" and runs its handlers on the calling
            // thread before returning.
            _feed.Raise(f => f.OnQuote += null, new QuoteEventArgs(_last));
        }
    }

    /// <summary>
    /// The order managers joined to the demo broker as Core.DataManagersInitialized joins them.
    /// </summary>
    [TestFixture]
    public class BrokerTests : DemoForexBrokerFixture
    {
        public BrokerTests() : base("1001")
        {
        }

        /// <summary>
        /// Always 0.1 lots of EUR/USD. rate is the trigger price of a pending type and 0 for a
        /// market order; sl of 0 sets no stop.
        /// </summary>
        ActionResult Place(EOrderSide side, EOrderType type = EOrderType.Market, double rate = 0, double sl = 0)
        {
            return _broker.PlaceOrder(new Order { BrokerID = "-1", Symbol = Eur, Side = side, Type = type, Size = 0.1, Rate = rate, SL = sl });
        }

        /// <summary>Waits up to 10 s for the condition, calling retry (a new quote) between looks.</summary>
        static void Until(Func<bool> done, Action retry = null)
        {
            // The deadline is fixed once, so retries and sleeps together are bounded by 10 s.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                // The condition is checked before each retry, so one that already holds costs no
                // quote.
                Assert.Less(DateTime.UtcNow, end, "timed out");
                if (retry != null)
                    retry();
                // At 50 ms a look, the 10 s bound allows roughly 200 looks.
                Thread.Sleep(50);
            }
        }

        Order Held(int ticket)
        {
            // Returns null once the ticket is no longer held (closed, filled into nothing, or
            // deleted), which is what the Until conditions wait for.
            return _broker.GetOrders(o => o.Ticket == ticket).SingleOrDefault();
        }

        [Test]
        public void LoggedInDemoAccount_TakesTheOrder_AndItsClientRefusesAHedge()
        {
            Assert.AreEqual("1001", _account.AccountID);
            Assert.IsTrue(_broker.IsConnected && _account.IsConnected);

            var result = Place(EOrderSide.Buy);

            Assert.IsTrue(result.State, result.Msg);
            Assert.AreEqual(_account.AccountID, result.AccountID);
            var held = Held(result.Obj.Ticket);
            Assert.AreEqual(EOrderType.Market, held.Type);
            Assert.AreEqual(_account.AccountID, held.BrokerID);
            // Bid 1.1000 plus 2.5 to 3.5 pips gives 1.10025 to 1.10035. The fill comes from the
            // demo client's own spread, not from the feed's ask of 1.1005.
            Assert.That(held.OpenPrice, Is.InRange(1.10025, 1.10035), "the demo client's ask");

            // The opposite side on the same symbol and account while the buy is open.
            var refused = Place(EOrderSide.Sell);

            Assert.IsFalse(refused.State);
            Assert.AreEqual("Hedge is prohibited.", refused.Msg);
            // The refused sell is not added; only the buy is held.
            Assert.AreEqual(1, _broker.Orders.Count);
        }

        [Test]
        public void SetDefaultConnection_ToASecondAccount_LeavesOnlyItDefault_AndOrdersGoToIt()
        {
            var second = new AccountParams { Name = "Demo 2", BrokerName = Broker.Broker.FOREX_DEMO_BROKER, User = "1003", Balance = 100000, ServerName = "Demo server", IsDemo = true };
            // A second login of user "1003" on the same broker.
            Assert.IsTrue(_broker.Login(second));

            _broker.SetDefaultConnection(second);

            Assert.IsTrue(second.IsDefault);
            Assert.IsFalse(_account.IsDefault, "the earlier default is cleared");
            var result = Place(EOrderSide.Buy);
            Assert.IsTrue(result.State, result.Msg);
            // The account id follows the new default, not the first login.
            Assert.AreEqual("1003", result.AccountID);
        }

        [Test]
        public void OCO_WhenOneOrderFills_TheOtherIsDeleted()
        {
            var oco = new OCOManager(_container);
            // A buy stop above the ask and a sell stop below the bid. Neither triggers on the
            // 1.1000 quote.
            var buyStop = Place(EOrderSide.Buy, EOrderType.Stop, 1.1050).Obj.Ticket;
            var sellStop = Place(EOrderSide.Sell, EOrderType.Stop, 1.0950).Obj.Ticket;
            // Groups every order the manager offers, here both stops. A non-empty name means the
            // group was made.
            Assert.IsNotEmpty(oco.CreateOCO("Simple OCO", oco.GetAvailableOrders()));

            // Ask 1.1065 passes the buy stop at 1.1050, while the bid stays above the sell stop at
            // 1.0950.
            Quote(1.1060);

            Until(() => Held(sellStop) == null);
            // The triggered buy stop is now held as a market order.
            Assert.AreEqual(EOrderType.Market, Held(buyStop).Type);
            // The group disappears once one of its orders fills.
            Assert.IsEmpty(oco.Groups);
        }

        [Test]
        public void OCO_AGroupIsNamedAfterItsAccountsAndTitle_AClashGetsANumber()
        {
            var oco = new OCOManager(_container);
            Place(EOrderSide.Buy, EOrderType.Stop, 1.1050);
            Place(EOrderSide.Sell, EOrderType.Stop, 1.0950);
            var orders = oco.GetAvailableOrders();

            // The name is "OCO ", then the account id, then "-" and the title. The same title
            // again gets "-1" appended.
            Assert.AreEqual("OCO 1001-x", oco.CreateOCO("x", orders));
            Assert.AreEqual("OCO 1001-x-1", oco.CreateOCO("x", orders));
            CollectionAssert.AreEqual(new[] { "OCO 1001-x", "OCO 1001-x-1" }, oco.Groups.Select(g => g.Description));
        }

        [Test]
        public void Trailing_MovesTheStopBehindTheRisingPrice()
        {
            var trailing = new TrailingManager(_container);
            // A market buy filled near 1.1003, with its stop at 1.0980.
            var result = Place(EOrderSide.Buy, sl: 1.0980);
            trailing.AddOrder(result.Obj, new TrailingDescription { OrderSide = EOrderSide.Buy, PipSize = 0.00001m, SLTrailingType = ETrailingType.Stop, SLMgn = 1 });
            // SLTrailingDif stays NaN until a quote has priced the tracked order, so the same
            // quote is re-sent until it is set.
            Until(() => !double.IsNaN(trailing.GetDescription(result.Obj.Ticket).SLTrailingDif), () => Quote(1.1000));

            // Each retry raises the bid by 10 pips to 1.1010.
            Until(() => Held(result.Obj.Ticket).SL > 1.0980, () => Quote(1.1010));

            // Started at bid 1.1000 with stop 1.0980, a 20-pip distance. At bid 1.1010 the same
            // distance puts the stop at 1.0990.
            Assert.AreEqual(1.0990, Held(result.Obj.Ticket).SL, 1e-9, "20 pips behind the bid, as when it started");
        }

        [Test]
        public void Trailing_AClosedOrderIsNoLongerTracked()
        {
            var trailing = new TrailingManager(_container);
            var result = Place(EOrderSide.Buy, sl: 1.0980);
            // The manager tracks a clone, so only the broker's own close can tell it the order is
            // gone.
            trailing.AddOrder(result.Obj.Clone(), new TrailingDescription { OrderSide = EOrderSide.Buy, PipSize = 0.00001m, SLTrailingType = ETrailingType.Stop, SLMgn = 1 });

            Assert.IsTrue(_broker.CloseOrder(result.Obj).State);

            // The manager drops the order by itself; the test only waits for that.
            Until(() => trailing.GetDescription(result.Obj.Ticket) == null);
        }

        [Test]
        public void Trailing_AnOrderRemovedWhileAQuoteIsPricingIt_LeavesTheOthersTrailing()
        {
            var trailing = new TrailingManager(_container);
            // The clone is what the manager updates. Its PropertyChanged handler removes it
            // mid-pass, while kept is the broker's own order.
            var removed = Place(EOrderSide.Buy, sl: 1.0980).Obj.Clone();
            var kept = Place(EOrderSide.Buy, sl: 1.0980).Obj;
            foreach (var order in new[] { removed, kept })
                trailing.AddOrder(order, new TrailingDescription { OrderSide = EOrderSide.Buy, PipSize = 0.00001m, SLTrailingType = ETrailingType.Stop, SLMgn = 1 });
            removed.PropertyChanged += (s, e) => trailing.RemoveOrder(removed.Ticket);

            // Passes only if the quote pass goes on to price kept after the other order was
            // removed during that pass.
            Until(() => !double.IsNaN(trailing.GetDescription(kept.Ticket).SLTrailingDif), () => Quote(1.1000));
        }

        [Test]
        public void Trailing_APendingOrdersModifiedStopIsTakenUp()
        {
            var trailing = new TrailingManager(_container);
            // A buy stop at 1.1050 with its stop loss at 1.0980, still pending at bid 1.1000.
            var pending = Place(EOrderSide.Buy, EOrderType.Stop, 1.1050, sl: 1.0980).Obj;
            var tracked = pending.Clone();
            trailing.AddOrder(tracked, new TrailingDescription { OrderSide = EOrderSide.Buy, PipSize = 0.00001m, SLTrailingType = ETrailingType.Stop, SLMgn = 50 });
            Until(() => !double.IsNaN(trailing.GetDescription(pending.Ticket).SLTrailingDif), () => Quote(1.1000));
            // The modification goes to the broker on a separate clone. tracked is never touched by
            // the test.
            var modified = pending.Clone();
            modified.SL = 1.0990;

            Assert.IsTrue(_broker.ModifyOrder(modified).State);

            // tracked reaching 1.0990 shows the manager copies the broker's modified stop into the
            // order it tracks.
            Until(() => tracked.SL == 1.0990);
        }

        [Test]
        public void MultiTargets_ClosePartsAtTheirTargets()
        {
            var targets = new MultyTargetsManager(_container);
            // ToList runs the selector once, so exactly two market buys are placed, each with its
            // own take profit.
            var parts = new[] { 1.1020m, 1.1040m }.Select(tp =>
            {
                var part = Place(EOrderSide.Buy);
                targets.AddOrder(part.Obj, part.AccountID, new TargetDescription { Side = EOrderSide.Buy, Points = 0.00001, UseTP = true, TP = tp });
                return part.Obj.Ticket;
            }).ToList();

            // Bid 1.1025 passes the first target of 1.1020 but not the second of 1.1040.
            Until(() => Held(parts[0]) == null, () => Quote(1.1025));
            Assert.IsNotNull(Held(parts[1]));

            Until(() => Held(parts[1]) == null, () => Quote(1.1045));
            // Both parts are closed and nothing is left held.
            Assert.IsEmpty(_broker.Orders);
        }

        [Test]
        public void MultiTargets_AnOrderRemovedWhileAQuoteIsPricingIt_LeavesTheOthersTargets()
        {
            var targets = new MultyTargetsManager(_container);
            var removed = Place(EOrderSide.Buy).Obj.Clone();
            // This order has no take profit, only a stop trailing type. Its PropertyChanged
            // handler removes it from the manager mid-pass.
            targets.AddOrder(removed, removed.BrokerID, new TargetDescription { Side = EOrderSide.Buy, Points = 0.00001, SLTrailigType = ETrailingType.Stop });
            removed.PropertyChanged += (s, e) => targets.RemoveOrder(removed.Ticket);
            var kept = Place(EOrderSide.Buy);
            targets.AddOrder(kept.Obj, kept.AccountID, new TargetDescription { Side = EOrderSide.Buy, Points = 0.00001, UseTP = true, TP = 1.1020m });

            // kept must still close at its 1.1020 target after the other order was removed.
            Until(() => Held(kept.Obj.Ticket) == null, () => Quote(1.1025));
        }

        [Test]
        public void SecureSLTP_ClosesOnAFeedQuoteThatReachesTheStop()
        {
            // A sell filled near the bid, with its stop 12 pips above 1.1000.
            var sell = Place(EOrderSide.Sell, sl: 1.1012).Obj.Ticket;
            var journal = new List<string>();
            var manager = new SecuteSLTPManager(_feed.Object, _container);
            // The lock is needed because the journal may be written from the manager's thread
            // while the test reads it.
            manager.JournalEvent += (s, e) => { lock (journal) journal.Add(e.Msg); };
            manager.Start();

            // Bid 1.1008 gives ask 1.1013, which is at or above the sell's stop of 1.1012.
            Quote(1.1008);

            Until(() => Held(sell) == null);
            Until(() => { lock (journal) return journal.Count > 0; });
            StringAssert.StartsWith("Close Sell order of 0.1 volume", journal[0]);
            manager.Stop();
        }
    }

    /// <summary>
    /// Accounts of the trading-server stand-ins' accounts file (MarketData/accounts.csv beside the
    /// program), as the account window saves them for a broker of the Meta Trader Servers folder,
    /// logged in through the broker container that Core installs.
    /// </summary>
    [TestFixture]
    public class ServerAccountsTests
    {
        static string[] ServerFiles(string broker)
        {
            // The server files under "Meta Trader Servers/<broker>" beside the test binaries.
            return Directory.GetFiles(Path.Combine(TestContext.CurrentContext.TestDirectory, "Meta Trader Servers", broker));
        }

        /// <summary>The account (holding a wrong password) is refused; with this password it connects.</summary>
        static void LogsInOnlyWith(string password, AccountParams account)
        {
            // A fresh container with no demo broker, so each login stands alone.
            var container = new BrokerContainer();
            container.InitializeBroker(new Broker.Broker());
            Assert.IsFalse(container.CurrentBroker.Login(account), "a wrong password is refused");
            account.Password = password;
            Assert.IsTrue(container.CurrentBroker.Login(account));
            Assert.IsTrue(account.IsConnected);
            // Logs out only this account.
            container.CurrentBroker.Logout(account);
        }

        [Test]
        public void MT4Account_LogsInToItsServer()
        {
            // Single requires exactly one server file. Its name without extension is the server
            // name, and BrokerHelper reads the host and port from it.
            var file = ServerFiles("MT4 Stand-in").Single();
            LogsInOnlyWith("demo5001", new AccountParams
            {
                Name = "MT4 demo", BrokerName = "MT4 Stand-in", ServerName = Path.GetFileNameWithoutExtension(file), User = "5001", Password = "wrong",
                Host = BrokerHelper.GetServerHost(file), Port = BrokerHelper.GetServerPort(file)
            });
        }

        /// <summary>The window offers Trading Station only for the broker folder "FXCM", which must hold a server file.</summary>
        [Test]
        public void FXCMTradingStationAccount_LogsInThroughTheFXCMClient()
        {
            Assert.IsNotEmpty(ServerFiles("FXCM"));
            LogsInOnlyWith("demo", new AccountParams
            {
                Name = "FXCM demo", BrokerName = "FXCM", ServerName = Broker.Broker.FXCM_API_DEMO, User = "fxcmdemo", Password = "wrong", UseCurrentAPIImplementation = true
            });
        }
    }

    [TestFixture]
    public class DemoBrokerTests
    {
        /// <summary>The whole position's value comes back at a close; a remainder reopened pays only its own.</summary>
        [Test]
        public void DemoBroker_PartialClose_ChargesOnlyTheRemaindersValue()
        {
            var feed = new Mock<IDataFeed>();
            feed.Setup(f => f.Name).Returns("Test");
            feed.Setup(f => f.GetPipSize(It.IsAny<string>())).Returns(0.0001);
            feed.Setup(f => f.AllowedSymbols).Returns(new ReadOnlyCollection<Symbol>(new List<Symbol> { new Symbol { Name = "EUR/USD" } }));
            var broker = new DemoBroker(feed.Object, null);
            feed.Raise(f => f.OnQuote += null, new QuoteEventArgs(new QuoteData { Symbol = "EUR/USD", BidPrice = 1.1, AskPrice = 1.1, PipSize = 0.0001, Date = DateTime.UtcNow, FeedName = "Test" }));
            // Example: with open price p, the open of 1 lot takes p from the balance. Closing 0.4
            // gives p back, and the 0.6 remainder reopened takes 0.6p, so the balance ends at
            // start minus 0.6p.
            var account = broker.Accounts.Single();
            var start = account.AccountInfo.Balance;

            var order = broker.PlaceOrder(new Order { BrokerID = "-1", Symbol = "EUR/USD", Side = EOrderSide.Buy, Type = EOrderType.Market, Size = 1 }).Obj;
            Assert.AreEqual(start - order.OpenPrice, account.AccountInfo.Balance, 1e-9);
            // The size set on the order before CloseOrder is the amount closed; 0.6 stays open.
            order.Size = 0.4;
            Assert.IsTrue(broker.CloseOrder(order).State);

            Assert.AreEqual(start - order.OpenPrice * 0.6, account.AccountInfo.Balance, 1e-9);
        }
    }

    /// <summary>
    /// Without the MT4 server library Core installs the empty broker (EmptyBroker) in the broker container,
    /// and trading is not available: the demo account Core adds on a first start is not kept nor
    /// logged in, and orders are refused.
    /// </summary>
    [TestFixture]
    public class EmptyBrokerTests
    {
        [Test]
        public void EmptyBroker_RefusesAccountsAndOrders()
        {
            var container = new BrokerContainer();
            container.InitializeBroker(new EmptyBroker.EmptyBroker());
            container.InitializeDemoBroker(new Mock<IDataFeed>().Object, null);
            var demo = container.CreateDemoForex();
            // Add raises no error, but the next assertion shows the list stays empty.
            container.CurrentBroker.Accounts.Add(demo);

            Assert.IsEmpty(container.CurrentBroker.Accounts);
            Assert.IsFalse(container.CurrentBroker.Login(demo));
            var refused = container.CurrentBroker.PlaceOrder(new Order { BrokerID = "-1", Symbol = "EUR/USD", Side = EOrderSide.Buy, Type = EOrderType.Market, Size = 0.1 });
            Assert.IsFalse(refused.State);
            Assert.AreEqual("Traiding is disabled.", refused.Msg);
            // Even after InitializeDemoBroker, the container does not report demo mode.
            Assert.IsFalse(container.IsDemo);
            Assert.IsEmpty(container.CurrentBroker.Orders);
        }
    }
}
