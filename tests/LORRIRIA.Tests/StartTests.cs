using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActTraderServer;
using LORRIRIA.Interfaces;
using LORRIRIA.PernissionManager;
using LORRIRIA.SettingsManagers;
using LORRIRIA.UserServer.Income;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// Mono finds the Xignite client's contract by its configuration name in the types of the
    /// loaded assemblies, in load order, and can't load all of the program's (WPF) types: the
    /// stock feed's assembly is loaded before any test loads the program. For the same reason no
    /// test's signature or lambda may name a program type, which Mono would load while discovering.
    /// </summary>
    [SetUpFixture]
    public class ProgramLoadOrder
    {
        [OneTimeSetUp]
        public void LoadTheStockFeedFirst()
        {
            Assert.IsNotNull(typeof(KiBotXignite.KibotXigniteDataFeed).Assembly);
        }
    }

    /// <summary>
    /// The start chain's pieces that Mono can load: the permission gates the login opens, the
    /// licence choice kept by the application settings, and the secondary forex feed over the
    /// price-server stand-in. (The accounts file is written through Core, whose static constructor
    /// builds the whole WPF program, so it is not loaded here.)
    /// </summary>
    [TestFixture]
    public class StartTests
    {
        static long UnixMilliseconds(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        [Test]
        public void Permissions_NoneBeforeLogin_ThenOnlyThoseOfTheLoginsGroupsInTheirSubscription()
        {
            var permissions = new PermissionManager();
            var all = Enum.GetValues(typeof(PermissionType)).Cast<PermissionType>().ToList();
            foreach (var permission in all)
                Assert.IsFalse(permissions[permission], permission.ToString());

            permissions.SetUserGroups(
                new[]
                {
                    new UserGroup { ID = 1, Name = "matrix" },
                    new UserGroup { ID = 2, Name = "SkyTrader" },
                    new UserGroup { ID = 3, Name = "3" },
                    new UserGroup { ID = 4, Name = "Traders" }
                },
                new[] { new SubscriptionDates { ID = 2, END_DATE = UnixMilliseconds(DateTime.UtcNow.AddDays(-1)) } });
            var granted = new List<PermissionType>();
            foreach (var permission in all)
                if (permissions[permission])
                    granted.Add(permission);
            CollectionAssert.AreEqual(new[] { PermissionType.Matrix }, granted,
                                      "an ended subscription, a number and an unknown name grant nothing");

            permissions.SetUserGroups(new UserGroup[0], null);
            Assert.IsFalse(permissions[PermissionType.Matrix], "the next login without the group withdraws it");
        }

        [Test]
        public void LicenceNotShownAgain_IsKeptInTheSettingsFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var settings = new ApplicationSettingsManager(dir);
                settings.LoadSettings();
                Assert.IsTrue(settings.ShowLicense, "without a file the licence shows");
                settings.ShowLicense = false;

                var next = new ApplicationSettingsManager(dir);
                next.LoadSettings();
                Assert.IsFalse(next.ShowLicense);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>The saved list is stamped with the program's version, which must not be below the oldest one it loads.</summary>
        [Test]
        public void SavedScanners_ComeBackAtTheNextStart()
        {
            var dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var scanners = new ScannerSettingsManager(dir);
                ((ISettingsManager)scanners).LoadSettings();
                scanners.AddOrUpdateScanner(new StockScanner.Models.ScannerM { Id = Guid.NewGuid(), Name = "Gappers" });

                var next = new ScannerSettingsManager(dir);
                ((ISettingsManager)next).LoadSettings();
                Assert.AreEqual("Gappers", next.Scanners.Single().Name);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Test]
        public void SecondaryFeed_AnswersHistoryAndQuotesThroughThePriceServer()
        {
            PriceServer.DataFile = Path.Combine(TestContext.CurrentContext.TestDirectory, "MarketData", "bars.csv");
            IDataFeed feed = new DataFeed.DataFeed("trader", "2.1.3.1");
            var answers = new BlockingCollection<BarsEventArgs>();
            var quotes = new BlockingCollection<QuoteData>();
            feed.OnBars += (s, e) => answers.Add(e);
            feed.OnQuote += (s, e) => quotes.Add(e.Quota);
            Func<EPeriodicity, int, int, BarsEventArgs> history = (periodicity, interval, amount) =>
            {
                var id = feed.GetHistory(new ChartSelection { Symbol = "EUR/USD", Periodicity = periodicity, Interval = interval, BarsAmount = amount });
                BarsEventArgs answer;
                Assert.IsTrue(answers.TryTake(out answer, 5000), "no answer");
                Assert.AreEqual(id, answer.Id);
                return answer;
            };

            StringAssert.StartsWith("Not connected", history(EPeriodicity.Hour, 1, 4).Error);
            feed.Subscribe("EUR/USD");
            Assert.IsNotEmpty(feed.LoginMain());
            try
            {
                var hourly = history(EPeriodicity.Hour, 1, 4).Bars;
                var twoHours = history(EPeriodicity.Hour, 2, 2).Bars;
                Assert.AreEqual(4, hourly.Count);
                Assert.AreEqual(2, twoHours.Count);
                Assert.AreEqual(hourly[0].Date, twoHours[0].Date);
                Assert.AreEqual(Math.Max(hourly[2].High, hourly[3].High), twoHours[1].High);
                Assert.AreEqual(hourly[3].Close, twoHours[1].Close);
                StringAssert.StartsWith("Unsupported time frame", history(EPeriodicity.Minute, 1, 4).Error);

                QuoteData quote;
                Assert.IsTrue(quotes.TryTake(out quote, 5000), "no quote");
                Assert.AreEqual("EUR/USD", quote.Symbol);
                Assert.Greater(quote.AskPrice, quote.BidPrice);
                Assert.AreEqual(0.0001, quote.PipSize);
                Assert.AreSame(quote, feed.GetLastPrice("EUR/USD"));
            }
            finally
            {
                feed.Logout();
            }
        }
    }
}
