using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LORRIRIA.EconomicCalendar.FxStreetAPIClient;
using LORRIRIA.Interfaces.EconomicCalendar;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The calendar manager over the FXStreet client against a local peer that hands out a token
    /// and serves Data/calendar. Event dates are set relative to "tomorrow" in a UTC+5 zone.
    /// The calendar panel's view model, ECEconomicCalendarVM (the selected event's details and
    /// history, the day header rows), has WPF types in its fields and can't be loaded under Mono.
    /// </summary>
    [TestFixture]
    public class EconomicCalendarTests
    {
        static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("UTC+5", TimeSpan.FromHours(5), "UTC+5", "UTC+5");
        readonly EconomicCalendarManager _manager = EconomicCalendarManager.Instance;
        readonly BlockingCollection<string> _served = new BlockingCollection<string>();
        HttpListener _peer;
        string _calendar, _history, _authorization;
        DateTime _localTomorrow;

        [OneTimeSetUp]
        public void StartPeer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _peer = new HttpListener();
            _peer.Prefixes.Add(address + "/");
            _peer.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            HTTPRequestHelper.TokenUrl = address + "/GetToken";
            EconomicCalendar.FxStreetAPIClient.Helper.CalendarUrl = address;

            string data = Path.Combine(TestContext.CurrentContext.TestDirectory, "Data", "calendar");
            _history = File.ReadAllText(Path.Combine(data, "history.json"));
            _localTomorrow = TimeZoneInfo.ConvertTime(DateTime.UtcNow, Zone).Date.AddDays(1);
            // Local times 10:00 and 02:00 tomorrow, 01:00 the day after and 12:00 today, given in UTC.
            _calendar = File.ReadAllText(Path.Combine(data, "calendar.json"))
                .Replace("$A", Utc(5)).Replace("$B", Utc(-3)).Replace("$C", Utc(20)).Replace("$D", Utc(-17));
            _manager.SetTimeZone(Zone);
        }

        [OneTimeTearDown]
        public void StopPeer()
        {
            _peer.Close();
        }

        string Utc(int hoursFromLocalTomorrow)
        {
            return _localTomorrow.AddHours(hoursFromLocalTomorrow).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _peer.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                string body = path == "/GetToken" ? "\"Bearer test-token\"" : path.StartsWith("/event/nfp/historycsv") ? _history : Calendar;
                if (path != "/GetToken")
                    _authorization = context.Request.Headers["Authorization"];
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                if (path != "/GetToken")
                    _served.Add(path);
            }
        }

        string Calendar { get; set; }

        /// <summary>
        /// Loads the events as the manager's timer does, and waits until the peer has answered.
        /// </summary>
        void Request(string calendar)
        {
            while (_served.TryTake(out _)) { }
            Calendar = calendar;
            _manager.RequestActualEvents(Zone);
            Take(_served);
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
            Calendar = _calendar.Replace("$NFP", "null");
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
            Assert.AreEqual(ECEconomicEventRelativity.Better, events[1].ActualValueRelativity);
            Assert.AreEqual("Bearer test-token", _authorization);
        }

        [Test]
        public void GetSimpleHistory_GivesTheEventsPastValuesInTheTimeZone()
        {
            var results = new BlockingCollection<ECEconomicEventSimpleHistory>();
            _manager.GetSimpleHistory("nfp", results.Add);
            var history = Take(results);

            Assert.AreEqual("nfp", history.EventId);
            Assert.AreEqual("K,", history.Unit);
            CollectionAssert.AreEqual(new double?[] { 150, 254 }, history.History.Select(h => h.Actual));
            Assert.AreEqual(new DateTime(2026, 11, 6, 18, 30, 0), history.History[0].DateTime);
        }

        [Test]
        public void RequestActualEvents_KeepsTheEventsThroughABadAnswerAndReportsAReleasedFigureOnce()
        {
            var ready = new BlockingCollection<string>();
            var released = new BlockingCollection<ECEconomicEvent>();
            var journal = new BlockingCollection<string>();
            _manager.ActualEventsAreReady += ready.Add;
            _manager.EventActualValueKnown += released.Add;
            _manager.AddToJournal += journal.Add;
            try
            {
                Request(_calendar.Replace("$NFP", "null"));
                Take(ready);
                Assert.IsTrue(_manager.IsCalendarReady);
                CollectionAssert.AreEquivalent(new[] { "nfp-a", "cpi-b" }, _manager.GetEvents("EUR/USD").Select(e => e.EventIDUnique));

                Request("<html>Service Unavailable</html>");

                Request(_calendar.Replace("$NFP", "250"));
                var nfp = Take(released);
                Assert.AreEqual("nfp-a", nfp.EventIDUnique);
                Assert.AreEqual(250.0, nfp.Actual);
                Assert.AreEqual("US Nonfarm Payrolls: actual 250K", Take(journal));
                Assert.AreEqual(250.0, _manager.GetEvents().Single(e => e.EventID == "nfp").Actual);

                // The CPI figure was known from the first answer, and the calendar was ready once.
                Request(_calendar.Replace("$NFP", "250"));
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
    }
}
