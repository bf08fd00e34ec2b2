using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.GridTrading;
using LORRIRIA.Interfaces;
using LORRIRIA.SmartToolsTrading;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The trading windows' logic that Mono can load, over the demo forex broker (LORRIRIA.Broker's Broker with a
    /// demo account, on a feed whose quotes the test chooses).
    /// </summary>
    [TestFixture]
    public class TradingTests : DemoForexBrokerFixture
    {
        public TradingTests() : base("1002")
        {
        }

        /// <summary>
        /// A smart fib as the chart lays it out (level 0 at 1.1100, level 1 at 1.1000, extensions
        /// beyond level 0): with the 5% rule the 0.618 level's buy goes 5% of the A-B span before
        /// the level, as SmartFibsTradingManager works out its rate; above the market it is a stop,
        /// and the broker holds the order at that rate.
        /// </summary>
        [Test]
        public void SmartFibOrder_IsPlacedAtItsLevel_WithTheFivePercentRule()
        {
            var levels = new[] { 0, 0.236, 0.382, 0.5, 0.618, 0.786, 0.86, 1, 1.18, 1.27, 1.618 }
                .Select(l => new SmartFibLevel { Level = l, Price = l <= 1 ? 1.1100 - 0.0100 * l : 1.1000 + 0.0100 * l }).ToList();
            var rate = SmartFibTradingHelper.GetRateCondition(5, 1.1000, levels.Single(l => l.Level == 0.618).Price, SmartFibTradingHelper.CalculateABDistance(levels));
            Assert.AreEqual(1.10432, rate, 1e-9, "5 pips above the level at 1.10382");

            var order = SmartFibTradingHelper.GetOrderFromFibtrade(new SmartFibTrade(Eur, EOrderSide.Buy) { Size = 0.1, Comments = "Power fibs #1" });
            order.Type = EOrderType.Stop;
            order.Rate = rate;
            var result = _broker.PlaceOrder(order);

            Assert.IsTrue(result.State, result.Msg);
            var held = _broker.GetOrders(o => o.Ticket == result.Obj.Ticket).Single();
            Assert.AreEqual(rate, held.OpenPrice, 1e-9);
            Assert.IsTrue(held.IsPlaced);
        }

        /// <summary>
        /// A buy on a Smart Fib's 0.618 level as the chart sets it (ShowTradableSmartFibsSettings):
        /// levels as the chart library gives them (extensions beyond level 0), side, stop and target
        /// from the helper, and the description's offsets; when the fib moves, the offsets give the
        /// stop and target again as SmartFibsTradingManager.UpdateFiboLevels works them out, moved
        /// with the fib. The manager itself can't be run here: its UpdateFiboTrades names Core,
        /// whose main window Mono can't load.
        /// </summary>
        [Test]
        public void SmartFibOrder_SetOnALevel_KeepsItsStopAndTargetWhenTheFibMoves()
        {
            Func<double, List<SmartFibLevel>> fib = shift => new[] { 0, 0.236, 0.382, 0.5, 0.618, 0.786, 0.86, 1, 1.18, 1.27, 1.618 }
                .Select(l => new SmartFibLevel { Level = l, Price = shift + (l <= 1 ? 1.1100 - 0.0100 * l : 1.1000 + 0.0100 * l) }).ToList();
            var levels = fib(0);
            var level = new SmartFibTradableLevel { FiboLine = levels.Single(l => l.Level == 0.618) };
            var style = new TradableSmartFibStyle { DistanceBeyondAStopType = PercentageBeyondAStop.Pips };

            Assert.AreEqual(EOrderSide.Buy, SmartFibTradingHelper.GetOrderSide(levels));
            var sl = SmartFibTradingHelper.CalculateSL(levels, style, 0.0001, level.FiboLine);
            var tp = SmartFibTradingHelper.CalculateTP(levels, level.FiboLine, style, 0.0001);
            Assert.AreEqual(1.0990, sl, 1e-9, "10 pips below level 1");
            Assert.AreEqual(1.11518, tp, 1e-9, "the 1.618 extension less 10 pips, above the entry at 1.10382");
            var slOffset = SmartFibTradingHelper.CalculateSLOffset(levels, sl);
            var tpOffset = SmartFibTradingHelper.CalculateTPOffset(levels, tp, level);

            var moved = fib(0.0050);
            Assert.AreEqual(sl + 0.0050, SmartFibTradingHelper.CalculateNewSL(moved, slOffset), 1e-9);
            Assert.AreEqual(tp + 0.0050, SmartFibTradingHelper.CalculateNewTP(moved, moved.Single(l => l.Level == 0.618), tpOffset), 1e-9);
        }

        /// <summary>
        /// A stealth level of a grid set fires once the price reaches it from either side; the first
        /// price only sets where the check starts, and a start exactly on the level sees no crossing.
        /// </summary>
        [Test]
        public void StealthOrder_FiresWhenThePriceReachesIt()
        {
            var above = new StealthOrder { Above = true, Level = 1, Price = 1.1020 };
            Assert.IsFalse(above.PriceCrossed(1.1030), "the first price only starts the check");
            Assert.IsFalse(above.PriceCrossed(1.1025));
            Assert.IsTrue(above.PriceCrossed(1.1020));

            var below = new StealthOrder { Above = false, Level = 1, Price = 1.0980 };
            below.PriceCrossed(1.0980);
            Assert.IsFalse(below.PriceCrossed(1.0970), "a start on the level is on neither side");
            Assert.IsTrue(below.PriceCrossed(1.0990));
        }
    }
}
