using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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

        /// <summary>
        /// Fill prices, profit and margin are the server's (here the stand-in's); the client takes
        /// quotes of its subscribed symbols and hands orders and their updates on.
        /// </summary>
        [Test]
        public void SellOrder_IsOpenedOnASubscribedSymbolsQuote_AndClosingBooksIt()
        {
            Connect();
            var quotes = new BlockingCollection<QuoteEventArgs>();
            var updates = new List<UpdateAction>();
            _client.OnQuote += (s, e) => quotes.Add(e);
            _client.OnOrderUpdate += (s, e) => updates.Add(e.Action);
            _client.Subscribe("USDJPY");
            QuoteEventArgs quote;
            Assert.IsTrue(quotes.TryTake(out quote, 5000), "no quote");
            Assert.AreEqual("USDJPY", quote.Symbol);

            var order = _client.OrderSend("USDJPY", Op.Sell, 0.5, quote.Bid, 3, 0, 0, "mt4 test", 7, DateTime.MinValue);
            Assert.AreEqual(order.Ticket, _client.GetOpenedOrder(order.Ticket).Ticket);

            _client.OrderClose("USDJPY", order.Ticket, 0.5, quote.Ask, 3);
            Assert.IsEmpty(_client.GetOpenedOrders());
            Assert.AreEqual(order.Ticket, _client.DownloadOrderHistory(DateTime.MinValue, DateTime.MaxValue).Single().Ticket);
            CollectionAssert.AreEqual(new[] { UpdateAction.PositionOpen, UpdateAction.PositionClose }, updates);
        }

        /// <summary>The server gives lot limits in hundredths of a lot: 1 to 10000 in steps of 1 for a pair.</summary>
        [Test]
        public void SymbolInfo_GivesTheLotLimitsInLots()
        {
            Connect();

            var info = _client.GetSymbolInfo("EURUSD");

            Assert.AreEqual(new[] { 0.01, 100, 0.01 }, new[] { info.MinQuantity, info.MaxQuantity, info.StepQuantity });
        }

        /// <summary>
        /// An MT4 account's pending order changed and deleted as the program does it: through the
        /// broker (LORRIRIA.Broker), whose client for the account is MT4BrokerClient. The broker rounds the new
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
