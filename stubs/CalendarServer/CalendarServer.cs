// Stand-in for FXStreet's calendar service and its token server, which the economic calendar's
// client (LORRIRIA.EconomicCalendar: Helper.CalendarUrl, HTTPRequestHelper.TokenUrl) reaches. Neither
// can be had here, so this listens on 127.0.0.1 and answers from a sample file of event dates in the
// service's JSON form (DataFile, read at each request), whose dates are offsets from today's UTC date
// (see the file's header):
//   GetToken
//       the JSON string "Bearer <token>", a token made when the server starts;
// and, with that token as the Authorization header (without it: 401),
//   eventdate/?view=range[&start=yyyyMMdd&end=yyyyMMdd]
//       the event dates from the start date to the end date (UTC, whole days; without them, all);
//   eventdate/?view=Today
//       the event dates of yesterday, today and tomorrow (UTC), which hold the user's today in any zone;
//       both only of the countries of &countrycode=a,b (InternationalCode, any case) and the
//       categories of &categories=a,b (IdEcoCalendarType), where given; other parameters are not read;
//   event/<id>/historycsv/
//       the past dates of the event <id>, newest first, as history rows.
// A date still to come is served without its figure (Actual, DisplayActual, Better, Worst).
// Run "CalendarServer <port>" and point the program's CalendarUrl and TokenUrl settings at the
// addresses it prints.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using fxstreetClient.Model;
using Newtonsoft.Json;
using StandInServers;

namespace CalendarServer
{
    public sealed class CalendarServer : IDisposable
    {
        /// <summary>
        /// The sample event dates. A relative path is taken from the application's folder.
        /// </summary>
        public static string DataFile = Path.Combine("MarketData", "calendar.json");

        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        private static readonly Regex Offset = new Regex(@"^([+-]\d+)(d|mo) (\d\d:\d\d(:\d\d)?)$");
        private readonly string _token = "Bearer " + Guid.NewGuid().ToString("N");
        private readonly LoopbackListener _http;

        /// <summary>Starts serving; port 0 takes a free one.</summary>
        public CalendarServer(int port)
        {
            _http = new LoopbackListener(port, Reply);
        }

        /// <summary>The calendar's address, e.g. "http://127.0.0.1:8088"; the token's is Address + "/GetToken".</summary>
        public string Address
        {
            get { return _http.Address.TrimEnd('/'); }
        }

        public void Dispose()
        {
            _http.Dispose();
        }

        public static void Main(string[] args)
        {
            using (var server = new CalendarServer(int.Parse(args[0])))
            {
                Console.WriteLine("CalendarUrl: " + server.Address);
                Console.WriteLine("TokenUrl: " + server.Address + "/GetToken");
                Console.ReadLine();
            }
        }

        private string Reply(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Url.AbsolutePath == "/GetToken")
                return JsonConvert.SerializeObject(_token);
            if (request.Headers["Authorization"] != _token)
            {
                context.Response.StatusCode = 401;
                return "A valid token is needed.";
            }
            try
            {
                var reply = Answer(request.Url.AbsolutePath, request.QueryString);
                if (reply != null)
                    return reply;
                context.Response.StatusCode = 404;
                return "Not found.";
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                return ex.Message;
            }
        }

        private static string Answer(string path, NameValueCollection query)
        {
            var now = DateTime.UtcNow;
            var dates = JsonConvert.DeserializeObject<List<EconomicalEvent>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile)))
                .Select(e => new { Event = e, Time = Place(e.DateTime.Date, now.Date) }).ToList();
            foreach (var date in dates)
            {
                date.Event.DateTime.Date = date.Time.ToString("yyyy-MM-ddTHH:mm:ss", Ci);
                if (date.Time <= now)
                    continue;
                date.Event.Actual = null;
                date.Event.DisplayActual = null;
                date.Event.Better = date.Event.Worst = false;
            }

            var parts = path.Split('/');
            if (parts.Length == 5 && parts[1] == "event" && parts[3] == "historycsv")
                return JsonConvert.SerializeObject(dates.Where(d => d.Event.IdEcoCalendar == parts[2] && d.Time <= now)
                    .OrderByDescending(d => d.Time).Select(d => new
                    {
                        EventId = d.Event.IdEcoCalendar,
                        EventDateId = d.Event.IdEcoCalendarDate,
                        DateUtc = d.Event.DateTime.Date,
                        d.Event.Actual,
                        d.Event.Consensus,
                        d.Event.Previous,
                        PotencySymbol = d.Event.PotActual,
                        Symbol = d.Event.Unit
                    }));
            if (path != "/eventdate/")
                return null;

            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            if (string.Equals(query["view"], "Today", StringComparison.OrdinalIgnoreCase))
            {
                from = now.Date.AddDays(-1);
                to = now.Date.AddDays(2);
            }
            else if (query["start"] != null)
            {
                from = DateTime.ParseExact(query["start"], "yyyyMMdd", Ci);
                to = DateTime.ParseExact(query["end"], "yyyyMMdd", Ci).AddDays(1);
            }
            var countries = Values(query["countrycode"]);
            var categories = Values(query["categories"]);
            return JsonConvert.SerializeObject(dates.Where(d => d.Time >= from && d.Time < to
                    && (countries.Length == 0 || countries.Contains(d.Event.InternationalCode, StringComparer.OrdinalIgnoreCase))
                    && (categories.Length == 0 || categories.Contains(d.Event.IdEcoCalendarType)))
                .Select(d => d.Event));
        }

        /// <summary>"+1d 12:30" is tomorrow at 12:30, "-2mo 09:00" two months before today at 09:00.</summary>
        private static DateTime Place(string offset, DateTime today)
        {
            var match = Offset.Match(offset);
            if (!match.Success)
                throw new FormatException("Not a date offset: " + offset);
            int amount = int.Parse(match.Groups[1].Value, Ci);
            var day = match.Groups[2].Value == "d" ? today.AddDays(amount) : today.AddMonths(amount);
            return day + TimeSpan.Parse(match.Groups[3].Value, Ci);
        }

        private static string[] Values(string list)
        {
            return (list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
