// Stand-in for Xignite's NASDAQ last-sale SOAP service, which LastSaleQuoteFeed (LORRIRIA.KiBotXignite)
// polls through its SOAP client at the endpoint that the program's configuration names. Xignite
// can't be had here, so KibotServer answers it at Path on its own address, from the same sample file:
//   ListTradedSymbols  the file's stocks (its symbols without a slash), at most Count of them, each
//                      named by its symbol, as the file holds no company names;
//   GetLastSales       a last sale for each listed stock that the poll names (a comma between
//                      them): the n-th poll replays each stock's n-th bar (from
//                      its first again after its last), its close as the last sale and the bar
//                      before's as the previous close, stamped n hours after the file's last hour,
//                      in New York time, so the quotes go on from the history. Other symbols get none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace KibotServer
{
    public sealed class XigniteLastSale
    {
        public const string Path = "/xNASDAQLastSale.asmx";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Xignite = "http://www.xignite.com/services/";
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        private readonly TimeZoneInfo _newYork;
        private readonly Dictionary<string, List<string[]>> _stocks;
        private readonly DateTime _end;
        private int _polls;

        /// <param name="rows">The sample file's rows: Symbol,Time,Open,High,Low,Close,Volume</param>
        public XigniteLastSale(List<string[]> rows, TimeZoneInfo newYork)
        {
            _newYork = newYork;
            _stocks = rows.Where(r => !r[0].Contains("/")).GroupBy(r => r[0]).ToDictionary(g => g.Key, g => g.ToList());
            _end = rows.Max(r => DateTime.ParseExact(r[1], "yyyy-MM-dd HH:mm", Ci));
        }

        /// <summary>Answers one SOAP request with its response envelope.</summary>
        public string Answer(Stream request)
        {
            var call = XDocument.Load(request).Root.Element(Soap + "Body").Elements().First();
            var result = new XElement(Xignite + (call.Name.LocalName + "Result"));
            if (call.Name.LocalName == "ListTradedSymbols")
                result.Add(new XElement(Xignite + "Outcome", "Success"), new XElement(Xignite + "SecurityDescriptions",
                    _stocks.Keys.Take((int)call.Element(Xignite + "Count")).Select(s => new XElement(Xignite + "SecurityDescription",
                        new XElement(Xignite + "Symbol", s), new XElement(Xignite + "Name", s)))));
            else
            {
                var poll = _polls++;
                var time = TimeZoneInfo.ConvertTimeFromUtc(_end.AddHours(poll + 1), _newYork);
                foreach (var symbol in ((string)call.Element(Xignite + "Symbols")).Split(',').Where(_stocks.ContainsKey))
                {
                    var bars = _stocks[symbol];
                    var bar = bars[poll % bars.Count];
                    double last = double.Parse(bar[5], Ci), previous = double.Parse(bars[(poll + bars.Count - 1) % bars.Count][5], Ci);
                    result.Add(new XElement(Xignite + "LastSaleQuote",
                        new XElement(Xignite + "Outcome", "Success"), new XElement(Xignite + "Symbol", symbol),
                        new XElement(Xignite + "CompanyName", symbol), new XElement(Xignite + "Date", time.ToString("yyyy-MM-dd", Ci)),
                        new XElement(Xignite + "Time", time.ToString("HH:mm:ss", Ci)), new XElement(Xignite + "Open", bar[2]),
                        new XElement(Xignite + "Close", bar[5]), new XElement(Xignite + "High", bar[3]),
                        new XElement(Xignite + "Low", bar[4]), new XElement(Xignite + "Last", bar[5]),
                        new XElement(Xignite + "Volume", bar[6]), new XElement(Xignite + "PreviousClose", previous),
                        new XElement(Xignite + "Change", last - previous),
                        new XElement(Xignite + "PercentChange", (last - previous) / previous * 100)));
                }
            }
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body", new XElement(Xignite + (call.Name.LocalName + "Response"), result))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
