using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    [TestFixture]
    public class HelpersTests
    {
        [Test]
        public void ShortCutHelper_BuildsTheDefaultSchemeAndGroupsFromUserActions()
        {
            var trendLine = ShortCutHelper.DefaultScheme.Single(d => d.Action == UserActions.TrendLine);
            Assert.AreEqual(Key.T, trendLine.Key);
            Assert.AreEqual(ShortCutModifiers.Alt, trendLine.Modifier);
            Assert.IsTrue(trendLine.IsEnabled);
            Assert.AreEqual("Trend line", trendLine.ActionName);
            Assert.AreEqual(UserActions.TrendLine, ShortCutHelper.ShortCutsGroups["Drawings"].First());

            var enabled = ShortCutHelper.DefaultScheme.Where(d => d.IsEnabled).ToList();
            Assert.AreEqual(enabled.Count, enabled.Select(d => d.Modifier + "+" + d.Key).Distinct().Count(), "no two default shortcuts share keys");
        }

        [Test]
        public void ShortCutHelper_ConvertsModifiersAndFiltersKeys()
        {
            Assert.AreEqual(ShortCutModifiers.CtrlAndShift, ShortCutHelper.ConvertModifiers(ModifierKeys.Control | ModifierKeys.Shift));
            Assert.AreEqual(ShortCutModifiers.ShiftAndAlt, ShortCutHelper.ConvertModifiers(ModifierKeys.Alt | ModifierKeys.Shift));
            Assert.IsNull(ShortCutHelper.ConvertModifiers(ModifierKeys.Alt | ModifierKeys.Shift | ModifierKeys.Control));
            Assert.IsTrue(ShortCutHelper.AreKeyAllowed(Key.F9));
            Assert.IsFalse(ShortCutHelper.AreKeyAllowed(Key.F10));
            Assert.AreEqual("7", ShortCutHelper.GetKeyString(Key.D7));
            Assert.AreEqual("Minus", ShortCutHelper.GetKeyString(Key.OemMinus));
        }

        [Test]
        public void SecurityHelper_HashesThePasswordAsLowercaseSha256Hex()
        {
            Assert.AreEqual("5e884898da28047151d0e56f8dc6292773603d0d6aabbdd62a11ef721d1542d8", SecurityHelper.EncryptSHA265("password"));
            Assert.AreEqual(string.Empty, SecurityHelper.EncryptSHA265(null));
        }

        [Test]
        public void CurrencyHelper_ComparesBrokerSpellingsOfOnePair()
        {
            Assert.IsTrue("EUR/USD".AreSymbolsEqual("eurusdm"));
            Assert.IsFalse("GOOG".AreSymbolsEqual("GOOGL"));
            Assert.IsFalse(CurrencyHelper.AreSymbolsEqual(null, "EURUSD"));
        }

        [Test]
        public void Fillbetween_DrawsAStraightLineOverTheGap()
        {
            var values = new List<double?> { 1, null, null, 4 };
            Helpers.Helpers.Fillbetween(values, 1, 3);
            CollectionAssert.AreEqual(new double?[] { 1, 2, 3, 4 }, values);
        }
    }

    [TestFixture]
    public class DemoTradingHelperTests
    {
        static readonly Dictionary<string, double> Quotes = new Dictionary<string, double> { { "EURUSD", 1.1 }, { "USDJPY", 110 }, { "USDCHF", 0.9 } };

        static double? Quote(string symbol)
        {
            double price;
            return Quotes.TryGetValue(symbol, out price) ? price : (double?)null;
        }

        [Test]
        public void ProfitIsTakenAtTheClosingSideAndTurnedIntoDollars()
        {
            Assert.AreEqual(1.1025, DemoTradingHelper.GetTickBasedClosePrice(EOrderSide.Sell, 1.1020, 1.1025));
            Assert.AreEqual(-250, DemoTradingHelper.CalculateTotalProfit(EOrderSide.Sell, 1.1000, 1.1020, 1.1025, 1, 100000), 1e-6);
            Assert.AreEqual(1000.0 / 110, DemoTradingHelper.CalculateProfit(1000, "USDJPY", Quote), 1e-9);
            Assert.AreEqual(1000 * 1.1, DemoTradingHelper.CalculateProfit(1000, "GBPEUR", Quote), 1e-9);
            Assert.AreEqual(1000, DemoTradingHelper.CalculateProfit(1000, "EURGBP", Quote), "no GBP rate quoted: unchanged");
        }

        [Test]
        public void MarginUsesTheBaseCurrencyRate()
        {
            Assert.AreEqual(1 / 0.9, (double)DemoTradingHelper.CalculateTransferRate("CHFJPY", Quote), 1e-9);
            Assert.AreEqual(1m, DemoTradingHelper.CalculateTransferRate("USDJPY", Quote));
            decimal eur = DemoTradingHelper.CalculateTransferRate("EURGBP", Quote);
            Assert.AreEqual(2200, DemoTradingHelper.CalculateMarginForOrder("EURGBP", 1, eur), 1e-9);
        }

        [Test]
        public void PipsAndLevelsFollowTheSide()
        {
            Assert.AreEqual(25, DemoTradingHelper.CalculatePipPL(1.1000, 1.1025, 0.0001, EOrderSide.Buy), 1e-9);
            Assert.AreEqual(-25, DemoTradingHelper.CalculatePipPL(1.1000, 1.1025, 0.0001, EOrderSide.Sell), 1e-9);
            Assert.AreEqual(-0.01, DemoTradingHelper.GetSignedSL(EOrderSide.Buy, 0.01));
            Assert.AreEqual(-0.01, DemoTradingHelper.GetSignedTP(EOrderSide.Sell, 0.01));
        }
    }
}
