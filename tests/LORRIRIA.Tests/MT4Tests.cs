using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LORRIRIA.Broker;
using NUnit.Framework;
using TradingAPI.MT4Server;

namespace LORRIRIA.Tests
{
    /// <summary>MT4 accounts through the program's MT4BrokerClient over the MT4 server replacement.</summary>
    [TestFixture]
    public class MT4Tests
    {
        const string Host = "127.0.0.1";
        MT4BrokerClient _client;

        [SetUp]
        public void OpenAccount()
        {
            TradeServer.QuoteInterval = TimeSpan.FromMilliseconds(500);
            TradeServer.AddAccount(Host, 4001, "secret", "Test Trader", 10000, 100);
            _client = new MT4BrokerClient("4001", "secret", Host, 443);
        }

        [TearDown]
        public void Disconnect()
        {
            if (_client.Connected)
                _client.Disconnect();
        }

        void Connect()
        {
            var connected = false;
            _client.OnConnect += (s, e) => connected = true;
            _client.Connect();
            Assert.IsTrue(connected && _client.Connected);
        }

        [Test]
        public void Connect_RefusesAWrongPassword_AndDayHistoryIsBuiltFromTheHourlyBars()
        {
            Assert.Throws<InvalidOperationException>(() => new MT4BrokerClient("4001", "wrong", Host, 443).Connect());
            Connect();
            Assert.AreEqual("Test Trader", _client.AccountName);
            CollectionAssert.Contains(_client.Symbols, "EURUSD");

            var answers = new BlockingCollection<QuoteHistoryEventArgs>();
            _client.OnQuoteHistory += (s, e) => answers.Add(e);
            _client.DownloadDayQuoteHistory("EURUSD", 100);
            QuoteHistoryEventArgs answer;
            Assert.IsTrue(answers.TryTake(out answer, 5000), "no history");

            var day = File.ReadLines(Path.Combine(TestContext.CurrentContext.TestDirectory, TradeServer.DataFile))
                .Where(l => l.StartsWith("EUR/USD,2026-12-08"))
                .Select(l => l.Split(',').Skip(2).Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray()).ToList();
            var bar = answer.Bars[1];
            Assert.AreEqual(3, answer.Bars.Length);
            Assert.AreEqual(new DateTime(2026, 12, 8), bar.Time);
            Assert.AreEqual(new[] { day[0][0], day.Max(r => r[1]), day.Min(r => r[2]), day.Last()[3], day.Sum(r => r[4]) },
                new[] { bar.Open, bar.High, bar.Low, bar.Close, bar.Volume });
        }

        [Test]
        public void SellOrder_FillsAtTheBid_ProfitFollowsTheQuotes_ClosingBooksIt()
        {
            Connect();
            var quotes = new BlockingCollection<QuoteEventArgs>();
            var updates = new List<UpdateAction>();
            _client.OnQuote += (s, e) => quotes.Add(e);
            _client.OnOrderUpdate += (s, e) => updates.Add(e.Action);
            _client.Subscribe("USDJPY");
            QuoteEventArgs quote, later;
            Assert.IsTrue(quotes.TryTake(out quote, 5000), "no quote");

            var order = _client.OrderSend("USDJPY", Op.Sell, 0.5, quote.Bid, 3, 0, 0, "mt4 test", 7, DateTime.MinValue);
            Assert.AreEqual(quote.Bid, order.OpenPrice);
            Assert.IsTrue(quotes.TryTake(out later, 5000), "no quote");
            var open = _client.GetOpenedOrder(order.Ticket);
            Assert.AreEqual(later.Ask, open.ClosePrice);
            Assert.AreEqual(Math.Round((order.OpenPrice - later.Ask) * 0.5 * 100000 / later.Bid, 2), open.Profit, "yen in dollars");

            var closed = _client.OrderClose("USDJPY", order.Ticket, 0.5, later.Ask, 3);
            Assert.AreEqual(10000 + closed.Profit, _client.AccountBalance, 1e-9);
            Assert.IsEmpty(_client.GetOpenedOrders());
            Assert.AreEqual(order.Ticket, _client.DownloadOrderHistory(DateTime.MinValue, DateTime.MaxValue).Single().Ticket);
            CollectionAssert.AreEqual(new[] { UpdateAction.PositionOpen, UpdateAction.PositionClose }, updates);
        }

        [Test]
        public void Orders_AreRefusedWithoutMargin()
        {
            TradeServer.AddAccount(Host, 4002, "secret", "Small Trader", 500, 100);
            _client = new MT4BrokerClient("4002", "secret", Host, 443);
            Connect();

            var refused = Assert.Throws<InvalidOperationException>(() => _client.OrderSend("EURUSD", Op.Buy, 1, 0, 3, 0, 0, "", 0, DateTime.MinValue));
            Assert.AreEqual("Not enough money", refused.Message, "a lot of EURUSD takes about 1085 dollars at 1:100");
            Assert.IsEmpty(_client.GetOpenedOrders());
        }

        /// <summary>
        /// An MT4 account's pending order changed and deleted as the program does it: through the
        /// broker (005), whose client for the account is MT4BrokerClient. The broker rounds the new
        /// rate to the symbol's digits, and its own copy of the order follows the server's updates.
        /// </summary>
        [Test]
        public void PendingOrder_IsModifiedAndDeletedThroughTheBroker()
        {
            TradeServer.AddAccount(Host, 4003, "secret", "Pending Trader", 10000, 100);
            var account = new Interfaces.AccountParams { Name = "MT4", BrokerName = "MT4 Stand-in", ServerName = "MT4 Stand-in Server", User = "4003", Password = "secret", Host = Host, Port = 443 };
            var broker = new Broker.Broker();
            var updates = new BlockingCollection<Interfaces.EUpdateAction>();
            broker.OrderUpdate += (s, e) => updates.Add(e.Action);
            Action<Interfaces.EUpdateAction> awaitUpdate = expected =>
            {
                Interfaces.EUpdateAction action;
                do
                    Assert.IsTrue(updates.TryTake(out action, 5000), "no " + expected);
                while (action != expected);
            };
            Assert.IsTrue(broker.Login(account));
            try
            {
                var placed = broker.PlaceOrder(new Interfaces.Order
                {
                    BrokerID = account.AccountID, Symbol = "EURUSD", Side = Interfaces.EOrderSide.Buy, Type = Interfaces.EOrderType.Limit, Size = 0.1, Rate = 1.05
                });
                Assert.IsTrue(placed.State, placed.Msg);
                awaitUpdate(Interfaces.EUpdateAction.Accepted);
                var held = broker.GetOrders(o => o.Ticket == placed.Obj.Ticket).Single();

                var change = held.Clone();
                change.Rate = 1.0412345;
                change.SL = 1.03;
                Assert.IsTrue(broker.ModifyOrder(change).State);
                awaitUpdate(Interfaces.EUpdateAction.PendingOrderModified);
                Assert.AreEqual(new[] { 1.04123, 1.03 }, new[] { held.Rate, held.SL }, "the rate rounded to the symbol's 5 digits");

                Assert.IsTrue(broker.DeleteOrder(held).State);
                awaitUpdate(Interfaces.EUpdateAction.Deleted);
                Assert.IsEmpty(broker.GetOrders(o => true));
            }
            finally
            {
                broker.Logout();
            }
        }
    }
}
