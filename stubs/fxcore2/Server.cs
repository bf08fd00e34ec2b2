// Stand-in for FXCM's trading server, which the ForexConnect API (fxcore2) reaches over the
// network and which can't be had here. It lives in the process: it serves its own accounts, the
// FXCM rows of the accounts file beside the sample data, and those registered with AddAccount, and
// its instruments and prices come from a sample file of hourly bars named by
// DataFile (the bids; asks are 20 steps of the data's last decimal above). Prices don't move: each
// offer stands at its instrument's last bar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace fxcore2
{
    public static class TradingServer
    {
        /// <summary>
        /// The sample data (CSV: Symbol,Time,Open,High,Low,Close,Volume, hourly bars). A relative
        /// path is taken from the application's folder.
        /// </summary>
        public static string DataFile = Path.Combine("MarketData", "bars.csv");

        /// <summary>Most bars one market-data snapshot answers with.</summary>
        public static int MaxSnapshotBars = 300;

        /// <summary>
        /// The server's own accounts: the rows of the accounts file (CSV: Server,Host/Connection,User,
        /// Password,Name,Balance,Leverage; it takes no name and leverage) for the server "FXCM".
        /// </summary>
        private static readonly Dictionary<string, ServerAccount> Accounts = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketData", "accounts.csv"))
            .Select(line => line.Split(',')).Where(cells => cells[0] == "FXCM")
            .ToDictionary(cells => cells[2], cells => new ServerAccount(cells[2], cells[3], cells[1], double.Parse(cells[5], CultureInfo.InvariantCulture)));
        private static int _lastId;

        /// <summary>
        /// Opens an account, with this balance in dollars and nothing traded, that the user logs in
        /// to with this password over this connection (e.g. "Demo"). It replaces any account the user
        /// had.
        /// </summary>
        public static void AddAccount(string user, string password, string connection, double balance)
        {
            lock (Accounts)
            {
                Accounts[user] = new ServerAccount(user, password, connection, balance);
            }
        }

        /// <summary>The user's account when password and connection match it; otherwise null.</summary>
        internal static ServerAccount FindAccount(string user, string password, string connection)
        {
            ServerAccount account;
            lock (Accounts)
            {
                Accounts.TryGetValue(user, out account);
            }
            return account != null && account.Password == password
                   && string.Equals(account.Connection, connection, StringComparison.OrdinalIgnoreCase) ? account : null;
        }

        /// <summary>Ids of requests, orders and trades: one sequence of numbers.</summary>
        internal static string NextId()
        {
            return Interlocked.Increment(ref _lastId).ToString();
        }
    }

    internal class ServerAccount
    {
        internal readonly string Password;
        internal readonly string Connection;
        internal readonly List<O2GAccountTableRow> Accounts;
        internal readonly List<O2GOrderTableRow> Orders = new List<O2GOrderTableRow>();
        internal readonly List<O2GTradeTableRow> Trades = new List<O2GTradeTableRow>();
        internal readonly List<O2GClosedTradeRow> ClosedTrades = new List<O2GClosedTradeRow>();

        internal ServerAccount(string user, string password, string connection, double balance)
        {
            Password = password;
            Connection = connection;
            var id = TradingServer.NextId();
            Accounts = new List<O2GAccountTableRow>
            {
                new O2GAccountTableRow { AccountID = id, AccountName = user + "-" + id, Balance = balance, Equity = balance, UsableMargin = balance }
            };
        }
    }

    /// <summary>One hourly bar of the sample data, or bars grouped into a longer one.</summary>
    internal class Candle
    {
        internal DateTime Time;
        internal double Open, High, Low, Close;
        internal int Volume;
    }

    /// <summary>The sample data's instruments: their bars and an offer at the last one.</summary>
    internal class Market
    {
        internal readonly List<O2GOfferRow> Offers = new List<O2GOfferRow>();
        internal readonly Dictionary<string, List<Candle>> Bars = new Dictionary<string, List<Candle>>();

        internal Market(string file)
        {
            var rows = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).Skip(1)
                .Select(line => line.Split(',')).Where(cells => cells.Length == 7);
            foreach (var instrument in rows.GroupBy(cells => cells[0]))
            {
                Bars[instrument.Key] = instrument.Select(cells => new Candle
                {
                    Time = DateTime.ParseExact(cells[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    Open = Number(cells[2]),
                    High = Number(cells[3]),
                    Low = Number(cells[4]),
                    Close = Number(cells[5]),
                    Volume = int.Parse(cells[6], CultureInfo.InvariantCulture)
                }).ToList();
                var close = instrument.Last()[5];
                var digits = close.Length - close.IndexOf('.') - 1;
                var last = Bars[instrument.Key].Last();
                Offers.Add(new O2GOfferRow
                {
                    OfferID = (Offers.Count + 1).ToString(),
                    Instrument = instrument.Key,
                    Digits = digits,
                    PointSize = Math.Pow(10, 1 - digits),
                    Bid = last.Close,
                    Ask = Math.Round(last.Close + 20 * Math.Pow(10, -digits), digits),
                    Time = last.Time
                });
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
