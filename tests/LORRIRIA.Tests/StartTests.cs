using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
            Assembly.Load("LORRIRIA.KiBotXignite");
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

        /// <summary>
        /// The groups of the user server's login answer (the test's peer), handed to the permission
        /// manager as LoginViewModel.LoginMain hands them; the view model itself goes through Core,
        /// which Mono doesn't load.
        /// </summary>
        [Test]
        public void Permissions_NoneBeforeLogin_ThenOnlyThoseOfTheLoginsGroupsInTheirSubscription()
        {
            var permissions = new PermissionManager();
            var all = Enum.GetValues(typeof(PermissionType)).Cast<PermissionType>().ToList();
            foreach (var permission in all)
                Assert.IsFalse(permissions[permission], permission.ToString());

            using (var peer = new UserServerTests.UserServerPeer())
            {
                var server = new UserServer.UserServer();
                peer.Groups = new[]
                {
                    new UserGroup { ID = 1, Name = "matrix" },
                    new UserGroup { ID = 2, Name = "SkyTrader" },
                    new UserGroup { ID = 3, Name = "3" },
                    new UserGroup { ID = 4, Name = "Traders" }
                };
                peer.SubscriptionDates = new[] { new SubscriptionDates { ID = 2, END_DATE = UnixMilliseconds(DateTime.UtcNow.AddDays(-1)) } };
                var login = server.Login(peer.Host, "trader", "secret", "1.0");
                permissions.SetUserGroups(login.UserGroups, login.SubscriptionGroupDates);
                var granted = new List<PermissionType>();
                foreach (var permission in all)
                    if (permissions[permission])
                        granted.Add(permission);
                CollectionAssert.AreEqual(new[] { PermissionType.Matrix }, granted,
                                          "an ended subscription, a number and an unknown name grant nothing");

                peer.Groups = null;
                login = server.Login(peer.Host, "trader", "secret", "1.0");
                permissions.SetUserGroups(login.UserGroups, login.SubscriptionGroupDates);
                Assert.IsFalse(permissions[PermissionType.Matrix], "the next login without the group withdraws it");
            }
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

        /// <summary>
        /// DataFeed's own rules: its time frames. Its session, quotes and history errors are the
        /// price-server feed's, as ActTraderTests runs them.
        /// </summary>
        [Test]
        public void SecondaryFeed_AnswersHourlyHistoryAndRefusesMinuteBars()
        {
            PriceServer.DataFile = Path.Combine(TestContext.CurrentContext.TestDirectory, "MarketData", "bars.csv");
            IDataFeed feed = new DataFeed.DataFeed("trader", "2.1.3.1");
            var answers = new BlockingCollection<BarsEventArgs>();
            feed.OnBars += (s, e) => answers.Add(e);
            Func<EPeriodicity, BarsEventArgs> history = periodicity =>
            {
                var id = feed.GetHistory(new ChartSelection { Symbol = "EUR/USD", Periodicity = periodicity, Interval = 1, BarsAmount = 4 });
                BarsEventArgs answer;
                Assert.IsTrue(answers.TryTake(out answer, 5000), "no answer");
                Assert.AreEqual(id, answer.Id);
                return answer;
            };

            Assert.IsNotEmpty(feed.LoginMain());
            try
            {
                Assert.AreEqual(4, history(EPeriodicity.Hour).Bars.Count);
                StringAssert.StartsWith("Unsupported time frame", history(EPeriodicity.Minute).Error);
            }
            finally
            {
                feed.Logout();
            }
        }
    }
}
