/*
 * Exercises economic-event trades and order names. A trade with manual low and high thresholds
 * creates one order per selected broker. An event's actual value then picks Buy, Cancel or None,
 * and deselecting brokers moves their orders to a removed list.
 */
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    [TestFixture]
    public class InterfacesTests
    {
        /// <summary>
        /// Builds a trade that waits for a USD event, with manual thresholds of 100 and 200.
        /// SetActualIsReady matches events later by the unique ID, and CreateTradeOrders runs only
        /// after the brokers are added.
        /// </summary>
        static ECEconomicEventTrade Trade(string symbol, params string[] brokers)
        {
            var ev = new ECEconomicEvent { EventIDUnique = "nfp-1", Country = new ECCountry { Currency = "USD" } };
            var trade = new ECEconomicEventTrade(ev, symbol) { State = ECEconomicEventOrderState.WaitForEvent };
            trade.EconomicEventTradeSettings.SettingsType = ECCompareTo.Manual;
            trade.EconomicEventTradeSettings.ManualSettings.GeneralLow = 100;
            trade.EconomicEventTradeSettings.ManualSettings.GeneralHigh = 200;
            foreach (var broker in brokers)
                trade.SelectedBrokers.Add(new STuple<string, bool>(broker, true));
            trade.CreateTradeOrders();
            return trade;
        }

        static ECEconomicEvent Actual(double value)
        {
            return new ECEconomicEvent { EventIDUnique = "nfp-1", Actual = value, Country = new ECCountry { Currency = "USD" } };
        }

        [Test]
        public void EventTrade_PlacesOneOrderPerBrokerOnTheSideTheActualValueGives()
        {
            var trade = Trade("USDJPY", "A", "B");
            Assert.AreEqual(2, trade.TradeOrdersSet.Count);

            // 250 is above the 200 high, so USDJPY, which has USD as its base, buys. The side is
            // set on every order, not only the first.
            Assert.AreEqual(ECEventOrderPlacingState.Buy, trade.SetActualIsReady(Actual(250)));
            Assert.AreEqual(ECEventOrderPlacingState.Buy, trade.TradeOrdersSet[1].PlaceSide);
            Assert.AreEqual(ECEventOrderPlacingState.Buy, Trade("EURUSD", "A").SetActualIsReady(Actual(50)), "USD is the quote currency: a low value buys");
            // An event with a different unique ID leaves the trade alone and gives None.
            Assert.AreEqual(ECEventOrderPlacingState.None, trade.SetActualIsReady(new ECEconomicEvent { EventIDUnique = "other" }));
        }

        [Test]
        public void EventTrade_CancelsBetweenTheThresholdsAndDropsUnselectedBrokers()
        {
            var trade = Trade("USDJPY", "A", "B");
            // Deselecting B and then creating orders again moves B's order into
            // RemovedTradeOrders.
            trade.SelectedBrokers.RemoveAt(1);
            trade.CreateTradeOrders();
            Assert.AreEqual("B", trade.RemovedTradeOrders[0].BrokerID);
            Assert.AreEqual(1, trade.TradeOrdersSet.Count);

            // 150 lies between 100 and 200, so the trade cancels, empties its orders and changes
            // its state.
            Assert.AreEqual(ECEventOrderPlacingState.Cancel, trade.SetActualIsReady(Actual(150)));
            Assert.IsTrue(trade.IsFullEmpty);
            Assert.AreEqual(ECEconomicEventOrderState.Canceled, trade.State);
            Assert.AreEqual(1, trade.CreateHistoricalOrdersFromRemoved("no trade").Count);
        }

        [Test]
        public void Order_PlacedByNameFollowsPlacedBy_AndACopyLeavesTheClosedByNameToBeSet()
        {
            var order = new Order { PlacedBy = EPlaceBy.Tester, NamePlacedBy = "Alice" };
            Assert.AreEqual("Alice", order.NamePlacedBy);
            // Once PlacedBy is API, the name is read from the enum rather than from the stored
            // text.
            order.PlacedBy = EPlaceBy.API;
            Assert.AreEqual("API", order.NamePlacedBy);

            // The source has no closer yet; the copy takes its closer when the order is closed.
            var copy = new Order();
            copy.CopyValuesFrom(new Order { Ticket = 7 });
            copy.NameClosedBy = "Bob";
            Assert.AreEqual("Bob", copy.NameClosedBy);
        }
    }
}
