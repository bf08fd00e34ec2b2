// Stand-in for Kibot's HTTP service, which HistoricalBarFeed (LORRIRIA.KiBotXignite) reaches through
// the KiBotClientCreationFormat and KiBotDownloadFormat settings. Kibot can't be had here, so this
// listens on 127.0.0.1 and answers from a sample file of hourly bars named by DataFile (times UTC):
//   login?user={0}&password={1}
//       "1: <user>" for the one account it was started with, an error text otherwise;
//   history?symbol={0}&interval={1}&days={2}&session={3}
//       the symbol's bars of its last <days> dates as CSV rows "yyyy-MM-dd,HH:mm,open,high,low,close,volume"
//       in New York time, oldest first; session "bars" keeps the regular session (09:30-16:00).
//       Interval 60 gives the file's own hourly bars; daily, weekly, monthly and yearly group them
//       into bars of a day, a week from Sunday, a month or a year, each a row of its first day's
//       date alone ("yyyy-MM-dd,open,high,low,close,volume"). Minute intervals get an error text.
// It also answers Xignite's last-sale service (XigniteLastSale) at <address>xNASDAQLastSale.asmx.
// Run "KibotServer <port> <user> <password>" and point the two settings and the Xignite endpoint at
// the addresses it prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using StandInServers;

namespace KibotServer
{
    public sealed class KibotServer : IDisposable
    {
        /// <summary>
        /// The sample data (CSV: Symbol,Time,Open,High,Low,Close,Volume, hourly bars). A relative
        /// path is taken from the application's folder.
        /// </summary>
        public static string DataFile = Path.Combine("MarketData", "bars.csv");

        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        private static readonly string[] Intervals = { "60", "daily", "weekly", "monthly", "yearly" };
        private static readonly TimeSpan SessionOpen = new TimeSpan(9, 30, 0);
        private readonly TimeZoneInfo _newYork = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        private readonly List<string[]> _rows;
        private readonly string _user;
        private readonly string _password;
        private readonly XigniteLastSale _xignite;
        private readonly LoopbackListener _http;

        /// <summary>Starts serving; port 0 takes a free one.</summary>
        public KibotServer(int port, string user, string password)
        {
            _user = user;
            _password = password;
            _rows = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile)).Skip(1)
                .Select(line => line.Split(',')).ToList();
            _xignite = new XigniteLastSale(_rows, _newYork);
            _http = new LoopbackListener(port, Answer);
        }

        /// <summary>Base address, e.g. "http://127.0.0.1:8080/".</summary>
        public string Address
        {
            get { return _http.Address; }
        }

        public void Dispose()
        {
            _http.Dispose();
        }

        public static void Main(string[] args)
        {
            using (var server = new KibotServer(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("KiBotClientCreationFormat: " + server.Address + "login?user={0}&password={1}");
                Console.WriteLine("KiBotDownloadFormat: " + server.Address + "history?symbol={0}&interval={1}&days={2}&session={3}");
                Console.WriteLine("XigniteNASDAQLastSaleSoap endpoint: " + server.Address.TrimEnd('/') + XigniteLastSale.Path);
                Console.ReadLine();
            }
        }

        private string Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (context.Request.Url.AbsolutePath == XigniteLastSale.Path)
            {
                context.Response.ContentType = "text/xml; charset=utf-8";
                return _xignite.Answer(context.Request.InputStream);
            }
            return context.Request.Url.AbsolutePath == "/login"
                ? (query["user"] == _user && query["password"] == _password ? "1: " + _user : "Invalid user or password.")
                : History(query["symbol"], query["interval"], int.Parse(query["days"]), query["session"]);
        }

        private string History(string symbol, string interval, int days, string session)
        {
            if (!Intervals.Contains(interval))
                return "Interval " + interval + " is not available.";
            var bars = _rows.Where(r => r[0] == symbol)
                .Select(r => new { Values = r.Skip(2).Select(v => double.Parse(v, Ci)).ToArray(), Time = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(r[1], "yyyy-MM-dd HH:mm", Ci), _newYork) })
                .Where(b => session != "bars" || b.Time.TimeOfDay >= SessionOpen && b.Time.TimeOfDay < new TimeSpan(16, 0, 0))
                .ToList();
            if (bars.Count == 0)
                return "Symbol " + symbol + " not found.";
            var dates = bars.Select(b => b.Time.Date).Distinct().OrderByDescending(d => d).Take(days).ToList();
            return string.Concat(bars.Where(b => dates.Contains(b.Time.Date)).GroupBy(b => Start(b.Time, interval))
                .Select(g => g.Key.ToString(interval == "60" ? "yyyy-MM-dd,HH:mm" : "yyyy-MM-dd", Ci) + "," + string.Join(",", new[]
                {
                    g.First().Values[0], g.Max(b => b.Values[1]), g.Min(b => b.Values[2]), g.Last().Values[3], g.Sum(b => b.Values[4])
                }.Select(v => v.ToString(Ci))) + "\r\n"));
        }

        /// <summary>Opening time of the bar of the interval that holds the hour.</summary>
        private static DateTime Start(DateTime time, string interval)
        {
            switch (interval)
            {
                case "60":
                    return time;
                case "daily":
                    return time.Date + SessionOpen;
                case "weekly":
                    return time.Date.AddDays(-(int)time.DayOfWeek) + SessionOpen;
                case "monthly":
                    return new DateTime(time.Year, time.Month, 1) + SessionOpen;
                default:
                    return new DateTime(time.Year, 1, 1) + SessionOpen;
            }
        }
    }
}
