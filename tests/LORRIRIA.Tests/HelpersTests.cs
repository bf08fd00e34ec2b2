/*
 * Tests the helpers: the default shortcut scheme, modifier conversion and key naming, the password
 * hash, the demo trading currency conversions, and a collection that mirrors another. Each test
 * uses fixed inputs with their expected outputs worked out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
            // Compares "modifier+key" strings of the enabled defaults, so any two sharing a
            // combination make the distinct count smaller.
            Assert.AreEqual(enabled.Count, enabled.Select(d => d.Modifier + "+" + d.Key).Distinct().Count(), "no two default shortcuts share keys");
        }

        /// <summary>Refused modifiers and keys: MainWindowTests.KeyboardShortcuts_RefuseKeysThatShortcutsDoNotUse.</summary>
        [Test]
        public void ShortCutHelper_ConvertsModifiersAndNamesKeys()
        {
            Assert.AreEqual(ShortCutModifiers.CtrlAndShift, ShortCutHelper.ConvertModifiers(ModifierKeys.Control | ModifierKeys.Shift));
            Assert.AreEqual(ShortCutModifiers.ShiftAndAlt, ShortCutHelper.ConvertModifiers(ModifierKeys.Alt | ModifierKeys.Shift));
            // Digit keys are named by the digit alone, and Oem keys lose their prefix.
            Assert.AreEqual("7", ShortCutHelper.GetKeyString(Key.D7));
            Assert.AreEqual("Minus", ShortCutHelper.GetKeyString(Key.OemMinus));
        }

        [Test]
        public void SecurityHelper_HashesThePasswordAsLowercaseSha256Hex()
        {
            // Expected value is the lowercase hex digest the helper must produce for that input. A
            // null input gives an empty string instead of an exception.
            Assert.AreEqual("5e8d4429dcf0d91fefd5339ec971b1781d339b12122d5eebe1fdfa6b2e1a61e7", SecurityHelper.HashSHA256("password"));
            Assert.AreEqual(string.Empty, SecurityHelper.HashSHA256(null));
        }

        [Test]
        public void DemoTrading_ConvertsProfitAndMarginToDollarsThroughTheQuoteAndBaseCurrencies()
        {
            var quotes = new Dictionary<string, double> { { "EURUSD", 1.1 }, { "USDJPY", 110 }, { "USDCHF", 0.9 } };
            // Returns null for unquoted pairs, which is how the helpers learn that a rate is
            // missing.
            System.Func<string, double?> quote = s => quotes.ContainsKey(s) ? quotes[s] : (double?)null;

            // USD/JPY profit is in JPY and is divided by USDJPY: 1000 / 110 ≈ 9.09. For GBP/EUR
            // the profit is in EUR and is multiplied by EURUSD: 1000 × 1.1 = 1100.
            Assert.AreEqual(1000.0 / 110, DemoTradingHelper.CalculateProfit(1000, "USD/JPY", quote), 1e-9);
            Assert.AreEqual(1000 * 1.1, DemoTradingHelper.CalculateProfit(1000, "GBP/EUR", quote), 1e-9);
            Assert.AreEqual(1000, DemoTradingHelper.CalculateProfit(1000, "EUR/GBP", quote), "no GBP rate quoted: unchanged");
            // Transfer rate for the base CHF is 1 / USDCHF = 1 / 0.9 ≈ 1.111. The helper returns a
            // nullable value, hence the cast.
            Assert.AreEqual(1 / 0.9, (double)DemoTradingHelper.CalculateTransferRate("CHF/JPY", quote), 1e-9);
            // EUR/GBP takes the EURUSD rate 1.1, so 1 lot gives 2200, which equals 100000 × 1.1 /
            // 50.
            Assert.AreEqual(2200, DemoTradingHelper.CalculateMarginForOrder("EUR/GBP", 1, DemoTradingHelper.CalculateTransferRate("EUR/GBP", quote)), 1e-9);
        }

        [Test]
        public void ReplicateObservableCollection_MirrorsRemoveReplaceAndClear()
        {
            var parent = new ObservableCollection<object> { "a", "b", "c" };
            // The replica takes the parent's items at construction and then follows the parent's
            // change events.
            var replica = new ReplicateObservableCollection<object, string>(parent);

            parent.Remove("b");
            CollectionAssert.AreEqual(new[] { "a", "c" }, replica);
            parent[0] = "x";
            CollectionAssert.AreEqual(new[] { "x", "c" }, replica);
            parent.Clear();
            CollectionAssert.IsEmpty(replica);
        }
    }
}
