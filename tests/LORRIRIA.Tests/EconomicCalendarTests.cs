using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LORRIRIA.EconomicCalendar.FxStreetAPIClient;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;
using LORRIRIA.Interfaces.EconomicCalendar;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The calendar manager over the FXStreet client against the calendar stand-in
    /// (stubs/CalendarServer) on 127.0.0.1, serving Data/calendar with its dates placed relative to
    /// "tomorrow" in a UTC+5 zone.
    /// The calendar panel's view model, ECEconomicCalendarVM (the selected event's details and
    /// history, the day header rows), has WPF types in its fields and can't be loaded under Mono.
    /// </summary>
    [TestFixture]
    public class EconomicCalendarTests
    {
        static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("UTC+5", TimeSpan.FromHours(5), "UTC+5", "UTC+5");
        readonly EconomicCalendarManager _manager = EconomicCalendarManager.Instance;
        CalendarServer.CalendarServer _server;
        string _calendar, _dataFile;
        DateTime _localTomorrow;

        [OneTimeSetUp]
        public void StartServer()
        {
            _server = new CalendarServer.CalendarServer(0);
            HTTPRequestHelper.TokenUrl = _server.Address + "/GetToken";
            EconomicCalendar.FxStreetAPIClient.Helper.CalendarUrl = _server.Address;
            _dataFile = Path.Combine(Path.GetTempPath(), "calendar-" + Guid.NewGuid().ToString("N") + ".json");
            CalendarServer.CalendarServer.DataFile = _dataFile;
            _calendar = File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "Data", "calendar", "calendar.json"));
            _localTomorrow = TimeZoneInfo.ConvertTime(DateTime.UtcNow, Zone).Date.AddDays(1);
            _manager.SetTimeZone(Zone);
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            _server.Dispose();
            File.Delete(_dataFile);
        }

        /// <summary>
        /// Serves the events, the NFP date at the given UTC time and the others at local 02:00 tomorrow,
        /// 01:00 the day after and 12:00 today.
        /// </summary>
        void Serve(DateTime nfpUtc)
        {
            File.WriteAllText(_dataFile, _calendar.Replace("$A", Offset(nfpUtc)).Replace("$B", Offset(_localTomorrow.AddHours(-3)))
                .Replace("$C", Offset(_localTomorrow.AddHours(20))).Replace("$D", Offset(_localTomorrow.AddHours(-17))));
        }

        /// <summary>
        /// The UTC time as the stand-in's data file places it: days from today's UTC date and the time.
        /// </summary>
        static string Offset(DateTime utc)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:+0;-0}d {1:HH:mm:ss}", (utc.Date - DateTime.UtcNow.Date).Days, utc);
        }

        static T Take<T>(BlockingCollection<T> results)
        {
            T result;
            Assert.IsTrue(results.TryTake(out result, 10000), "answer in time");
            return result;
        }

        [Test]
        public void GetCalendar_ParsesTheEventsShiftedToTheTimeZoneWithinThePeriod()
        {
            Serve(_localTomorrow.AddHours(5));
            var results = new BlockingCollection<ECEconomicCalendar>();
            _manager.GetCalendar(new ECParameters { Period = ECPeriod.Tomorrow }, results.Add);
            var events = Take(results).EconomicEvents;

            // 02:00 local tomorrow is still today in UTC and 01:00 the day after is tomorrow in UTC:
            // the period follows the local day.
            CollectionAssert.AreEqual(new[] { "nfp-a", "cpi-b" }, events.Select(e => e.EventIDUnique));
            var nfp = events[0];
            Assert.AreEqual(_localTomorrow.AddHours(5), nfp.TimeUTC);
            Assert.AreEqual(_localTomorrow.AddHours(10), nfp.Time);
            Assert.AreEqual(ECEconomicEventCategory.Labor, nfp.Category);
            Assert.AreEqual(ECEconomicEventVolatility.HighVolatility, nfp.Volatility);
            Assert.AreEqual("USD", nfp.Country.Currency);
            Assert.AreEqual("180K", nfp.ConsensusDisplay);
            Assert.AreEqual("http://www.bls.gov/", nfp.Link);
            Assert.AreEqual("Jobs added outside farming. Source", nfp.Description);
        }

        /// <summary>Weeks start on Sunday in the time zone; events at local 01:00 on the edge days.</summary>
        [Test]
        public void GetCalendar_AWeekRunsFromItsFirstDaysStartToItsLastDaysEnd()
        {
            var today = TimeZoneInfo.ConvertTime(DateTime.UtcNow, Zone).Date;
            var sunday = today.AddDays(-(int)today.DayOfWeek).AddHours(1);
            File.WriteAllText(_dataFile, _calendar.Replace("$A", Offset(sunday.AddHours(-5))).Replace("$B", Offset(sunday.AddDays(7).AddHours(-5)))
                .Replace("$C", Offset(sunday.AddDays(14).AddHours(-5))).Replace("$D", Offset(sunday.AddHours(-7))));
            var results = new BlockingCollection<ECEconomicCalendar>();

            _manager.GetCalendar(new ECParameters { Period = ECPeriod.ThisWeek }, results.Add);
            CollectionAssert.AreEqual(new[] { "nfp-a" }, Take(results).EconomicEvents.Select(e => e.EventIDUnique), "this week");
            _manager.GetCalendar(new ECParameters { Period = ECPeriod.NextWeek }, results.Add);
            CollectionAssert.AreEqual(new[] { "cpi-b" }, Take(results).EconomicEvents.Select(e => e.EventIDUnique), "next week");
        }

        [Test]
        public void GetSimpleHistory_GivesTheEventsPastValuesInTheTimeZone()
        {
            Serve(_localTomorrow.AddHours(5));
            var results = new BlockingCollection<ECEconomicEventSimpleHistory>();
            _manager.GetSimpleHistory("nfp", results.Add);
            var history = Take(results);

            Assert.AreEqual("nfp", history.EventId);
            CollectionAssert.AreEqual(new double?[] { 150, 254 }, history.History.Select(h => h.Actual));
            Assert.AreEqual(DateTime.UtcNow.Date.AddMonths(-1).AddHours(18.5), history.History[0].DateTime);
        }

        [Test]
        public void RequestActualEvents_ReportsAFigureOnceItIsReleased()
        {
            var ready = new BlockingCollection<string>();
            var released = new BlockingCollection<ECEconomicEvent>();
            var journal = new BlockingCollection<string>();
            _manager.ActualEventsAreReady += ready.Add;
            _manager.EventActualValueKnown += released.Add;
            _manager.AddToJournal += journal.Add;
            try
            {
                // The payrolls come out in a few seconds; last months' figures are out.
                var release = DateTime.UtcNow.AddSeconds(4);
                Serve(release);
                _manager.RequestActualEvents(Zone);
                Take(ready);
                Assert.IsTrue(_manager.IsCalendarReady);
                CollectionAssert.AreEquivalent(new[] { "nfp-a", "cpi-b", "nfp-1", "nfp-2" }, _manager.GetEvents("EUR/USD").Select(e => e.EventIDUnique));
                Assert.IsNull(_manager.GetEvents().Single(e => e.EventIDUnique == "nfp-a").Actual);
                Assert.AreEqual(ECEconomicEventRelativity.Worst, _manager.GetEvents().Single(e => e.EventIDUnique == "nfp-1").ActualValueRelativity);

                while (DateTime.UtcNow < release.AddSeconds(1))
                    Thread.Sleep(100);
                _manager.RequestActualEvents(Zone);
                var nfp = Take(released);
                Assert.AreEqual("nfp-a", nfp.EventIDUnique);
                Assert.AreEqual(250.0, nfp.Actual);
                Assert.AreEqual("US Nonfarm Payrolls: actual 250K", Take(journal));
                Assert.AreEqual(250.0, _manager.GetEvents().Single(e => e.EventIDUnique == "nfp-a").Actual);

                // Last months' figures were known from the first answer, and the calendar was ready once.
                Thread.Sleep(200);
                Assert.AreEqual(0, released.Count + ready.Count);
            }
            finally
            {
                _manager.ActualEventsAreReady -= ready.Add;
                _manager.EventActualValueKnown -= released.Add;
                _manager.AddToJournal -= journal.Add;
            }
        }

        /// <summary>OK (which can warn through a WPF message box, so Mono can't run it) saves the mode with the limits.</summary>
        [Test]
        public void ManualSettings_OpensInTheSavedModeWithItsPercents()
        {
            var settings = new ECEventTradeManualSettings
            {
                ManualTradeType = ECManualTradeOn.PercentOfConsensus, Consensus = 2, PercentHigh = 0.1, PercentLow = -0.05, GeneralHigh = 2.2, GeneralLow = 1.9
            };

            var dialog = new ManualSettingsVM(settings);
            Assert.AreEqual(ECManualTradeOn.PercentOfConsensus, dialog.SelectedManualTradeOn);
            Assert.AreEqual(new[] { 0.1, -0.05 }, new[] { dialog.ConsensusPercentHigh, dialog.ConsensusPercentLow });
        }
    }
}
