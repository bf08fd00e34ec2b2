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
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using fxstreetClient.Model;
using Newtonsoft.Json;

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
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _token = "Bearer " + Guid.NewGuid().ToString("N");

        /// <summary>Starts serving; port 0 takes a free one.</summary>
        public CalendarServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The calendar's address, e.g. "http://127.0.0.1:8088"; the token's is Address + "/GetToken".</summary>
        public string Address { get; private set; }

        public void Dispose()
        {
            _listener.Close();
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

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                int status = 200;
                string reply;
                if (request.Url.AbsolutePath == "/GetToken")
                    reply = JsonConvert.SerializeObject(_token);
                else if (request.Headers["Authorization"] != _token)
                {
                    status = 401;
                    reply = "A valid token is needed.";
                }
                else
                {
                    try
                    {
                        reply = Answer(request.Url.AbsolutePath, request.QueryString);
                        if (reply == null)
                        {
                            status = 404;
                            reply = "Not found.";
                        }
                    }
                    catch (Exception ex)
                    {
                        status = 500;
                        reply = ex.Message;
                    }
                }
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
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
