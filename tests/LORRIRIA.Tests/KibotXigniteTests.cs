using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Threading;
using LORRIRIA.Interfaces;
using LORRIRIA.KiBotXignite;
using LORRIRIA.KiBotXignite.Properties;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The stock feed against the Kibot stand-in (stubs/KibotServer) on 127.0.0.1, which also
    /// answers the feed's Xignite client.
    /// </summary>
    [TestFixture]
    public class KibotXigniteTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        KibotServer.KibotServer _server;
        KibotXigniteDataFeed _feed;
        string _tzDir;
        ClientSection _clients;
        ChannelEndpointElement _xignite;

        [OneTimeSetUp]
        public void StartKibot()
        {
            // Mono on Linux knows only IANA zone names; give it the Windows name the feed asks for.
            try
            {
                TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                _tzDir = Path.Combine(Path.GetTempPath(), "kibot-tz-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(_tzDir);
                File.Copy("/usr/share/zoneinfo/America/New_York", Path.Combine(_tzDir, "Eastern Standard Time"));
                Environment.SetEnvironmentVariable("TZDIR", _tzDir);
            }
            _server = new KibotServer.KibotServer(0, "trader", "secret");
            Settings.Default["KiBotClientCreationFormat"] = _server.Address + "login?user={0}&password={1}";
            Settings.Default["KiBotDownloadFormat"] = _server.Address + "history?symbol={0}&interval={1}&days={2}&session={3}";
            // The feed's SOAP client takes its endpoint from the configuration; Mono lets a test add it.
            _xignite = new ChannelEndpointElement { Address = new Uri(_server.Address + "xNASDAQLastSale.asmx"), Binding = "basicHttpBinding", Contract = "RemoteNASDAQLastSale.XigniteNASDAQLastSaleSoap" };
            _clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            _clients.Endpoints.Add(_xignite);
        }

        [OneTimeTearDown]
        public void StopKibot()
        {
            _clients.Endpoints.Remove(_xignite);
            _server.Dispose();
            if (_tzDir == null)
                return;
            Environment.SetEnvironmentVariable("TZDIR", null);
            Directory.Delete(_tzDir, true);
        }

        [SetUp]
        public void NewFeed()
        {
            _feed = new KibotXigniteDataFeed();
        }

        [TearDown]
        public void Logout()
        {
            _feed.Logout();
        }

        BarsEventArgs History(string symbol, int barsAmount, EPeriodicity periodicity = EPeriodicity.Hour)
        {
            BarsEventArgs answer = null;
            var arrived = new ManualResetEventSlim();
            _feed.OnBars += (s, e) => { answer = e; arrived.Set(); };
            var id = _feed.GetHistory(new ChartSelection { Symbol = symbol, Periodicity = periodicity, Interval = 1, BarsAmount = barsAmount });
            Assert.IsTrue(arrived.Wait(Wait), "no OnBars");
            Assert.AreEqual(id, answer.Id);
            return answer;
        }

        [Test]
        public void HourlyHistory_ComesBackThroughOnBarsAsTheSamplesBarsOfTheAskedDays()
        {
            // Four hourly bars ask Kibot for 4*1/2 = 2 days: the sample's last two AAPL dates.
            var rows = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketData", "bars.csv"))
                .Select(l => l.Split(',')).Where(r => r[0] == "AAPL").ToList();
            var lastDates = rows.Select(r => r[1].Substring(0, 10)).Distinct().OrderBy(d => d).Skip(1).ToList();
            var expected = rows.Where(r => lastDates.Contains(r[1].Substring(0, 10))).ToList();

            var bars = History("AAPL", 4).Bars;

            Assert.AreEqual(expected.Count, bars.Count);
            for (int i = 0; i < bars.Count; i++)
            {
                var row = expected[i];
                Assert.AreEqual(DateTime.ParseExact(row[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), bars[i].Date);
                Assert.AreEqual(DateTimeKind.Utc, bars[i].Date.Kind);
                CollectionAssert.AreEqual(row.Skip(2).Select(v => double.Parse(v, CultureInfo.InvariantCulture)),
                                          new[] { bars[i].Open, bars[i].High, bars[i].Low, bars[i].Close, bars[i].Volume });
                // 14:00 UTC is 09:00 in New York in December, before the 09:30 open.
                Assert.AreEqual(bars[i].Date.Hour == 14, bars[i].IsPostMarketData, row[1]);
            }
        }

        /// <summary>Kibot's daily rows carry their date alone (six fields); the feed reads them as day bars.</summary>
        [Test]
        public void DailyHistory_GivesADayBarForEachOfTheSamplesDates()
        {
            var days = History("AAPL", 6).Bars.Select(b => b.Date.Date).Distinct();

            var daily = History("AAPL", 3, EPeriodicity.Day).Bars;

            CollectionAssert.AreEqual(days, daily.Select(b => b.Date.Date));
        }

        /// <summary>Also the path of any reply that is not bars: it goes to the journal, and no bars come.</summary>
        [Test]
        public void OneMinuteHistory_AsksKibotForTheInterval1()
        {
            var journal = new List<string>();
            _feed.DataFeedJournal += (s, e) => journal.Add(e.Msg);

            CollectionAssert.IsEmpty(History("AAPL", 10, EPeriodicity.Minute).Bars);

            // The stand-in serves only the sample's hourly bars and names the interval it was asked.
            CollectionAssert.AreEqual(new[] { "Interval 1 is not available." }, journal);
        }

        /// <summary>
        /// The stand-in's n-th poll (from 0) replays each stock's n-th close, stamped n + 1 hours
        /// after the sample's last hour (sent in New York time), with the close before it as the
        /// previous one: the quote's UTC hour, price and previous close show the feed read the sale.
        /// </summary>
        [Test]
        public void LastSales_ListTheSamplesStocksAndQuoteASubscribedOnesLastSaleInUtc()
        {
            var rows = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketData", "bars.csv")).Skip(1)
                .Select(l => l.Split(',')).ToList();
            var end = rows.Max(r => DateTime.ParseExact(r[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            var closes = rows.Where(r => r[0] == "MSFT").Select(r => double.Parse(r[5], CultureInfo.InvariantCulture)).ToList();
            var quotes = new BlockingCollection<QuoteData>();
            _feed.OnQuote += (s, e) => quotes.Add(e.Quota);

            Assert.IsTrue(_feed.LoginAdditional("trader,secret,xignite-user"));
            CollectionAssert.AreEqual(new[] { "AAPL", "MSFT" }, _feed.AllowedSymbols.Select(s => s.Name));
            _feed.Subscribe("MSFT");

            QuoteData quote;
            Assert.IsTrue(quotes.TryTake(out quote, Wait), "no quote");
            Assert.AreEqual("MSFT", quote.Symbol);
            var poll = (int)(quote.Date - end).TotalHours - 1;
            Assert.GreaterOrEqual(poll, 0);
            Assert.AreEqual(closes[poll % closes.Count], quote.Price);
            Assert.AreEqual(closes[(poll + closes.Count - 1) % closes.Count], quote.Close);
        }

        /// <summary>A second login replaces the last-sale poller, so each poll's quote is raised once, by one thread.</summary>
        [Test]
        public void LastSales_ComeFromOnePollerAfterASecondLogin()
        {
            var threads = new BlockingCollection<int>();
            _feed.OnQuote += (s, e) => threads.Add(Thread.CurrentThread.ManagedThreadId);
            Assert.IsTrue(_feed.LoginAdditional("trader,secret,xignite-user"));
            Assert.IsTrue(_feed.LoginAdditional("trader,secret,xignite-user"));
            _feed.Subscribe("MSFT");

            int poller;
            Assert.IsTrue(threads.TryTake(out poller, Wait), "no quote");
            Thread.Sleep(TimeSpan.FromSeconds(3));

            CollectionAssert.AreEqual(new[] { poller }, threads.Distinct());
        }

        /// <summary>The feed takes a login reply not starting "1:" or "CREATED" as a refusal.</summary>
        [Test]
        public void WrongKibotPassword_FailsTheLoginAndReportsDisconnected()
        {
            var statuses = new List<bool>();
            _feed.ConnectionStatus += (s, e) => statuses.Add(e.IsConnected);

            Assert.IsFalse(_feed.LoginAdditional("trader,wrong,key"));

            CollectionAssert.AreEqual(new[] { false }, statuses);
            Assert.IsFalse(_feed.IsConnected);
        }
    }
}
