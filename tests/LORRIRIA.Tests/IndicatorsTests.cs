/*
 * Tests bar grouping for grouped indicators, the bars subscription, and EncapsulationBuilder's
 * session boxes. Bars are either twelve synthetic hourly bars or rows from MarketData/bars.csv.
 * For the session boxes, the expected result is worked out independently by grouping the sample
 * bars with LINQ. Both sides are then printed in the same "ddHH-ddHH:max/min" form, so a mismatch
 * shows up as a readable string difference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LORRIRIA.Indicators;
using LORRIRIA.Indicators.Encapsulations;
using LORRIRIA.Interfaces;
using NUnit.Framework;
using TimeFrame = LORRIRIA.Indicators.Encapsulations.TimeFrame;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The parts of the indicators that Mono can load (the indicators themselves hold WPF colours):
    /// resampling bars for grouped indicators, the bars subscription and the session boxes.
    /// </summary>
    [TestFixture]
    public class IndicatorsTests
    {
        static List<BarData> SampleBars(string symbol)
        {
            Func<string, double> number = s => double.Parse(s, CultureInfo.InvariantCulture);
            // Skips the header row and keeps rows whose first column matches the symbol; columns 1
            // to 6 are date, open, high, low, close and volume.
            return File.ReadLines(Path.Combine(TestContext.CurrentContext.TestDirectory, "MarketData", "bars.csv")).Skip(1)
                .Select(line => line.Split(',')).Where(row => row[0] == symbol)
                .Select(row => new BarData
                {
                    Date = DateTime.ParseExact(row[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    Open = number(row[2]), High = number(row[3]), Low = number(row[4]), Close = number(row[5]), Volume = number(row[6])
                }).ToList();
        }

        static string Print(IEnumerable<BarData> bars)
        {
            // Each bar prints as day and hour followed by OHLCV; for example, 1 Jan at 01:00
            // begins "0101:".
            return string.Join(" ", bars.Select(b => b.Date.ToString("ddHH") + ":" + b.Open + "/" + b.High + "/" + b.Low + "/" + b.Close + "/" + b.Volume));
        }

        /// <summary>Twelve hourly bars: bar i opens at i, highs i + 0.5, lows i - 0.5, closes i + 0.25.</summary>
        static List<BarData> HourlyBars()
        {
            return Enumerable.Range(0, 12).Select(i => new BarData
            {
                Date = new DateTime(2020, 1, 1).AddHours(i), Open = i, High = i + 0.5, Low = i - 0.5, Close = i + 0.25, Volume = 1
            }).ToList();
        }

        [Test, Timeout(10000)]
        public void Grouper_GroupsIntoTheCallersOwnBarsAndMapsValuesBackInPlace()
        {
            var bars = HourlyBars();
            var grouper = new Grouper();

            // Twelve bars in groups of 4 are expected to yield two bars, dated 01:00 and 02:00 on
            // 1 Jan.
            var grouped = grouper.Group(bars, 4, null);

            Assert.AreEqual("0101:1/1.5/-0.5/1.25/1 0102:2/2.5/-0.5/2.25/1", Print(grouped));
            Assert.IsTrue(grouped.All(g => bars.Contains(g)), "the group bars are the caller's bar objects");
            var values = new double?[] { 0, 10 };
            // Ungrouping with false hands back the same array instance, and its values are left
            // unchanged.
            Assert.AreSame(values, grouper.UnGroup(values, false));
            CollectionAssert.AreEqual(new double?[] { 0, 10 }, values);
        }

        [Test, Timeout(10000)]
        public void Grouper_GroupOfOneEndsAndContinuousValuesStay()
        {
            var bars = HourlyBars();
            var grouper = new Grouper();

            // With a group size of 1, twelve bars yield ten groups, as asserted here.
            Assert.AreEqual(10, grouper.Group(bars, 1, null).Count);
            CollectionAssert.AreEqual(new double?[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90 },
                grouper.UnGroup(new double?[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90 }, true));

            // A chart's first bar alone starts no group, and its value stays as it is.
            var first = new Grouper();
            first.Group(bars.Take(1).ToList(), 1, null);
            var value = new double?[] { 5 };
            // With a single bar there are no groups, so UnGroup hands back the caller's array
            // untouched.
            Assert.AreSame(value, first.UnGroup(value, false));
        }

        /// <summary>
        /// A fake that records "+symbol" for each subscribe and "-" for each unsubscribe, so the
        /// order of calls can be checked.
        /// </summary>
        class BarsSource : IBarsSource
        {
            public readonly List<string> Calls = new List<string>();

            public void Subscribe(IBarsSubscriber subscriber, ChartSelection selection)
            {
                Calls.Add("+" + selection.Symbol);
            }

            public void Unsubscribe(IBarsSubscriber subscriber)
            {
                Calls.Add("-");
            }
        }

        [Test]
        public void BarsProvider_MovesItsSubscriptionToTheSourceOfTheLastRun()
        {
            var provider = new BarsProvider(null, null);
            var first = new BarsSource();
            var second = new BarsSource();

            provider.Run(first, new ChartSelection { Symbol = "EUR/USD" });
            // Running on a second source must unsubscribe from the first one, and Stop must
            // unsubscribe from the second; each source sees exactly one subscribe followed by one
            // unsubscribe.
            provider.Run(second, new ChartSelection { Symbol = "GBP/USD" });
            provider.Stop();

            CollectionAssert.AreEqual(new[] { "+EUR/USD", "-" }, first.Calls);
            CollectionAssert.AreEqual(new[] { "+GBP/USD", "-" }, second.Calls);
        }

        /// <summary>The seven windows the Encapsulation study builds for a daily session.</summary>
        static List<TimeFrame> DailySession(TimeSpan start, TimeSpan end)
        {
            // When the start is later than the end, the session crosses midnight and ends on the
            // next day; the % 7 wraps Saturday to Sunday, so 22:00–06:00 on Saturday ends on
            // Sunday.
            return Enumerable.Range(0, 7).Select(d => new TimeFrame
            {
                StartInclusive = new TimeFrameItem { Day = (DayOfWeek)d, Time = start },
                EndExclusive = new TimeFrameItem { Day = (DayOfWeek)((d + (start > end ? 1 : 0)) % 7), Time = end }
            }).ToList();
        }

        static string Boxes(IEnumerable<BarData> bars, Func<BarData, DateTime> session)
        {
            // Each group becomes one box, spanning its first to last bar with the highest high and
            // the lowest low; this relies on the bars being in date order.
            return string.Join(" ", bars.GroupBy(session).Select(g => g.First().Date.ToString("ddHH") + "-" + g.Last().Date.ToString("ddHH") + ":" + g.Max(b => b.High) + "/" + g.Min(b => b.Low)));
        }

        static string Boxes(IEnumerable<Region> regions)
        {
            return string.Join(" ", regions.OrderBy(r => r.StartBarDate).Select(r => r.StartBarDate.ToString("ddHH") + "-" + r.EndBarDate.ToString("ddHH") + ":" + r.Max + "/" + r.Min));
        }

        [Test]
        public void Encapsulation_BoxesEachDaysSessionInTheSessionsTimeZone()
        {
            var bars = SampleBars("EUR/USD");
            // A fixed offset with no daylight saving keeps the shift at exactly two hours on every
            // date.
            var plusTwo = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");

            // 08:00 to 12:00 at UTC+2 holds the bars of 06:00 to 09:00 UTC.
            var regions = EncapsulationBuilder.CreateRegions(bars, DailySession(TimeSpan.FromHours(8), TimeSpan.FromHours(12)), TimeZoneInfo.Utc, plusTwo, null);

            // With an exclusive end at 12:00 UTC+2, which is 10:00 UTC, the hourly bars from 06:00
            // to 09:00 fall in the session.
            Assert.AreEqual(Boxes(bars.Where(b => b.Date.Hour >= 6 && b.Date.Hour < 10), b => b.Date.Date), Boxes(regions));
            Assert.AreEqual(3, regions.Count);
            Assert.AreEqual("0706-0710", regions[0].StartDate.ToString("ddHH") + "-" + regions[0].EndDate.ToString("ddHH"), "the panel shade spans the whole session, in the bars' zone");
        }

        [Test]
        public void Encapsulation_SessionsOverMidnightAndOverDaysAreOneBoxEach()
        {
            var bars = SampleBars("EUR/USD");

            var overnight = EncapsulationBuilder.CreateRegions(bars, DailySession(TimeSpan.FromHours(22), TimeSpan.FromHours(6)), TimeZoneInfo.Utc, TimeZoneInfo.Utc, null);
            // Shifting by two hours puts a night's bars under one date: 23:00 on the 7th becomes
            // 01:00 on the 8th, the same key as 05:00 on the 8th.
            Assert.AreEqual(Boxes(bars.Where(b => b.Date.Hour >= 22 || b.Date.Hour < 6), b => b.Date.AddHours(2).Date), Boxes(overnight));
            Assert.AreEqual(4, overnight.Count);

            var week = new TimeFrame
            {
                StartInclusive = new TimeFrameItem { Day = DayOfWeek.Monday, Time = TimeSpan.FromHours(9) },
                EndExclusive = new TimeFrameItem { Day = DayOfWeek.Wednesday, Time = TimeSpan.FromHours(9) }
            };
            var weekly = EncapsulationBuilder.CreateRegions(bars, new List<TimeFrame> { week }, TimeZoneInfo.Utc, TimeZoneInfo.Utc, null);
            // All bars share one key, so they form a single box; the test relies on bars[9] being
            // the window's first bar and bars[57] the first bar after it.
            Assert.AreEqual(Boxes(bars.Where(b => b.Date >= bars[9].Date && b.Date < bars[57].Date), b => DateTime.MinValue), Boxes(weekly));
        }
    }
}
