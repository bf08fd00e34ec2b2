// Stand-in for the broker's MT4 trading server that QuoteClient and OrderClient talk to, which can't
// be had here: a small one in the process. It serves its own accounts, the MT4 rows of the accounts
// file beside the sample data, and those registered with AddAccount (a login with another host,
// user or password is refused), and its market is a sample file of hourly
// bars named by DataFile. Symbols are the file's without the slash ("EUR/USD" is "EURUSD"). The
// server clock starts at the file's last hour and moves one hour every QuoteInterval while the file's
// hours are replayed over and over: a symbol's quote is its bar's close as the bid (the ask is 20
// steps of the data's last decimal above), and its market is closed at hours without a bar. Orders
// fill at those quotes and are valued at them in dollars; accounts are in dollars.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace TradingAPI.MT4Server
{
    public static class TradeServer
    {
        /// <summary>
        /// The sample data (CSV: Symbol,Time,Open,High,Low,Close,Volume, hourly bars), read when the
        /// first client connects. A relative path is taken from the application's folder.
        /// </summary>
        public static string DataFile = Path.Combine("MarketData", "bars.csv");

        /// <summary>Time in which the server clock moves one hour.</summary>
        public static TimeSpan QuoteInterval = TimeSpan.FromMilliseconds(200);

        private const int SpreadPoints = 20;
        internal static readonly object Lock = new object();
        /// <summary>
        /// The server's own accounts: the rows of the accounts file (CSV: Server,Host/Connection,User,
        /// Password,Name,Balance,Leverage) for the server "MT4".
        /// </summary>
        private static readonly List<Account> Accounts = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketData", "accounts.csv"))
            .Select(line => line.Split(',')).Where(cells => cells[0] == "MT4").Select(cells => new Account
            {
                Host = cells[1], User = uint.Parse(cells[2]), Password = cells[3], Name = cells[4], Company = cells[1],
                Balance = double.Parse(cells[5], CultureInfo.InvariantCulture), Leverage = int.Parse(cells[6])
            }).ToList();
        private static readonly List<QuoteClient> Clients = new List<QuoteClient>();
        private static readonly List<Action> Events = new List<Action>();
        private static List<Row> _rows;
        private static DateTime _first;
        private static int _hours, _step, _lastTicket;
        private static Timer _timer;

        /// <summary>
        /// Opens an account at the server on this host, with this balance in dollars and nothing
        /// traded; the user logs in to it with this password. It replaces any account the user had there.
        /// The broker company that the account reports is the host.
        /// </summary>
        public static void AddAccount(string host, uint user, string password, string name, double balance, int leverage)
        {
            lock (Lock)
            {
                Accounts.RemoveAll(a => a.Host == host && a.User == user);
                Accounts.Add(new Account { Host = host, User = user, Password = password, Name = name, Balance = balance, Leverage = leverage, Company = host });
            }
        }

        internal static DateTime Now
        {
            get { return _first.AddHours(_step); }
        }

        internal static string[] Symbols
        {
            get { return _rows.Select(r => r.Symbol).Distinct().ToArray(); }
        }

        internal static Account Login(QuoteClient client, string host, uint user, string password)
        {
            lock (Lock)
            {
                var account = Accounts.FirstOrDefault(a => string.Equals(a.Host, host, StringComparison.OrdinalIgnoreCase) && a.User == user && a.Password == password);
                if (account == null)
                    throw new InvalidOperationException("Invalid account");
                if (Clients.Count == 0)
                    Start();
                if (!Clients.Contains(client))
                    Clients.Add(client);
                return account;
            }
        }

        internal static void Logout(QuoteClient client)
        {
            lock (Lock)
                Clients.Remove(client);
        }

        /// <summary>A lot is 100000 units of a currency pair's first currency, or 100 shares.</summary>
        internal static SymbolInfo Info(string symbol)
        {
            var row = First(symbol);
            return new SymbolInfo { ContractSize = row.Pair ? 100000 : 100, Digits = row.Digits, Point = Math.Pow(10, -row.Digits) };
        }

        /// <summary>
        /// Lot limits in hundredths of a lot: a currency pair trades from 0.01 lot in steps of 0.01,
        /// a stock (100 shares a lot) in whole lots; at most 100 lots.
        /// </summary>
        internal static SymbolGroupParams GroupParams(string symbol)
        {
            var step = First(symbol).Pair ? 1 : 100;
            return new SymbolGroupParams { lot_min = step, lot_max = 10000, lot_step = step };
        }

        /// <summary>The symbol's quote now; null when its market is closed or it is unknown.</summary>
        internal static QuoteEventArgs Quote(string symbol)
        {
            var hour = _first.AddHours(_step % _hours);
            var row = _rows.FirstOrDefault(r => r.Symbol == symbol && r.Time == hour);
            return row == null ? null : new QuoteEventArgs
            {
                Symbol = symbol, Time = Now, Bid = row.Close, Ask = Math.Round(row.Close + SpreadPoints * Math.Pow(10, -row.Digits), row.Digits)
            };
        }

        internal static QuoteEventArgs OpenQuote(string symbol)
        {
            First(symbol);
            var quote = Quote(symbol);
            if (quote == null)
                throw new InvalidOperationException("Market is closed");
            return quote;
        }

        /// <summary>
        /// The symbol's bars of the timeframe from the given time on, at most count; null for an
        /// unknown symbol. The sample holds hourly bars, so shorter bars are never served.
        /// </summary>
        internal static Bar[] Bars(string symbol, Timeframe timeframe, DateTime from, int count)
        {
            var rows = _rows.Where(r => r.Symbol == symbol).ToList();
            var minutes = (int)timeframe;
            return rows.Count == 0 ? null : rows.Where(r => minutes >= 60).GroupBy(r => timeframe == Timeframe.MN1 ? new DateTime(r.Time.Year, r.Time.Month, 1)
                    : timeframe == Timeframe.W1 ? r.Time.Date.AddDays(-(int)r.Time.DayOfWeek)
                    : r.Time.Date.AddMinutes((int)r.Time.TimeOfDay.TotalMinutes / minutes * minutes))
                .Where(g => g.Key >= from).Take(count).Select(g => new Bar
                {
                    Time = g.Key, Open = g.First().Open, High = g.Max(r => r.High), Low = g.Min(r => r.Low), Close = g.Last().Close, Volume = g.Sum(r => r.Volume)
                }).ToArray();
        }

        internal static int NextTicket()
        {
            return ++_lastTicket;
        }

        /// <summary>Opens the order at the quote: buys at the ask, sells at the bid.</summary>
        internal static void Fill(Order order, QuoteEventArgs quote)
        {
            order.OpenPrice = order.Type == Op.Buy ? quote.Ask : quote.Bid;
            order.OpenTime = Now;
            Value(order, quote);
        }

        internal static Order Close(Account account, Order order, double volume)
        {
            var quote = OpenQuote(order.Symbol);
            if (volume < order.Lots)
            {
                // The rest stays open under a new ticket.
                var rest = order.Copy();
                rest.Ticket = NextTicket();
                rest.Lots = Math.Round(order.Lots - volume, 2);
                rest.Comment = "from #" + order.Ticket;
                Value(rest, quote);
                account.Orders.Add(rest);
                Notify(account, UpdateAction.PositionOpen, rest);
                order.Lots = volume;
            }
            Value(order, quote);
            account.Balance += order.Profit;
            return Remove(account, order, UpdateAction.PositionClose);
        }

        internal static Order Remove(Account account, Order order, UpdateAction action)
        {
            account.Orders.Remove(order);
            order.CloseTime = Now;
            account.History.Add(order);
            Notify(account, action, order);
            return order.Copy();
        }

        /// <summary>Raises the update, after the server lock is left, on the clients logged in to the account.</summary>
        internal static void Notify(Account account, UpdateAction action, Order order)
        {
            var copy = order.Copy();
            foreach (var client in Clients.Where(c => c.ServerAccount == account))
                Events.Add(() => client.Raise(action, copy));
        }

        internal static void Flush()
        {
            Action[] events;
            lock (Lock)
            {
                events = Events.ToArray();
                Events.Clear();
            }
            foreach (var raise in events)
                raise();
        }

        /// <summary>A position's price to close at now and its profit in dollars.</summary>
        private static void Value(Order order, QuoteEventArgs quote)
        {
            var buy = order.Type == Op.Buy;
            order.ClosePrice = buy ? quote.Bid : quote.Ask;
            var pair = First(order.Symbol).Pair;
            order.Profit = Math.Round(Dollars(pair ? order.Symbol.Substring(3) : "USD",
                (buy ? 1 : -1) * (order.ClosePrice - order.OpenPrice) * order.Lots * Info(order.Symbol).ContractSize), 2);
        }

        /// <summary>Margin of a position in dollars at leverage 1: what its lots are worth.</summary>
        private static double Margin(Order order)
        {
            var size = order.Lots * Info(order.Symbol).ContractSize;
            return First(order.Symbol).Pair ? Dollars(order.Symbol.Substring(0, 3), size) : size * order.OpenPrice;
        }

        private static Row First(string symbol)
        {
            var row = _rows.FirstOrDefault(r => r.Symbol == symbol);
            if (row == null)
                throw new InvalidOperationException("Unknown symbol " + symbol);
            return row;
        }

        private static double Dollars(string currency, double amount)
        {
            if (currency == "USD")
                return amount;
            var quote = Quote(currency + "USD");
            return quote != null ? amount * quote.Bid : amount / Quote("USD" + currency).Bid;
        }

        private static void Start()
        {
            _rows = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile)).Skip(1).Select(line => new Row(line.Split(','))).ToList();
            _first = _rows.Min(r => r.Time);
            _hours = (int)(_rows.Max(r => r.Time) - _first).TotalHours + 1;
            _step = _hours - 1;
            if (_timer == null)
                _timer = new Timer(Tick);
            _timer.Change(QuoteInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Moves the clock an hour, sends the clients the quotes they subscribed to, and carries out
        /// what the quotes trigger: a pending order fills or expires, a position closes at its stop
        /// loss or take profit.
        /// </summary>
        private static void Tick(object state)
        {
            lock (Lock)
            {
                if (Clients.Count == 0)
                    return;
                _step++;
                foreach (var client in Clients)
                    foreach (var quote in client.Subscribed.Select(Quote).Where(q => q != null))
                        Events.Add(() => client.Raise(quote));
                foreach (var account in Accounts)
                    foreach (var order in account.Orders.ToList())
                        Trigger(account, order);
            }
            Flush();
            lock (Lock)
                if (Clients.Count > 0)
                    _timer.Change(QuoteInterval, Timeout.InfiniteTimeSpan);
        }

        private static void Trigger(Account account, Order order)
        {
            var quote = Quote(order.Symbol);
            if (quote == null)
                return;
            var sign = (int)order.Type % 2 == 0 ? 1 : -1;
            if (order.Type <= Op.Sell)
            {
                Value(order, quote);
                if (order.StopLoss > 0 && sign * (order.ClosePrice - order.StopLoss) <= 0 || order.TakeProfit > 0 && sign * (order.ClosePrice - order.TakeProfit) >= 0)
                    Close(account, order, order.Lots);
            }
            else if (order.Expiration > new DateTime(1970, 1, 1) && Now >= order.Expiration)
                Remove(account, order, UpdateAction.PendingClose);
            // Limits fill at their price or better, stops at their price or worse.
            else if (sign * ((sign > 0 ? quote.Ask : quote.Bid) - order.OpenPrice) * (order.Type < Op.BuyStop ? -1 : 1) >= 0)
            {
                order.Type = sign > 0 ? Op.Buy : Op.Sell;
                Fill(order, quote);
                Notify(account, UpdateAction.PendingFill, order);
            }
        }

        internal class Account
        {
            internal string Host, Password, Name, Company;
            internal uint User;
            internal double Balance;
            internal int Leverage;
            internal readonly List<Order> Orders = new List<Order>();
            internal readonly List<Order> History = new List<Order>();

            internal double Profit
            {
                get { return Orders.Where(o => o.Type <= Op.Sell).Sum(o => o.Profit); }
            }

            internal double Equity
            {
                get { return Balance + Profit; }
            }

            internal double FreeMargin
            {
                get { return Equity - Margin; }
            }

            internal double Margin
            {
                get { return Orders.Where(o => o.Type <= Op.Sell).Sum(o => MarginOf(o)); }
            }

            internal double MarginOf(Order order)
            {
                return TradeServer.Margin(order) / Leverage;
            }

            internal Order Find(int ticket, Func<Order, bool> kind)
            {
                var order = Orders.FirstOrDefault(o => o.Ticket == ticket && kind(o));
                if (order == null)
                    throw new InvalidOperationException("Invalid ticket");
                return order;
            }
        }

        private class Row
        {
            internal readonly string Symbol;
            internal readonly bool Pair;
            internal readonly DateTime Time;
            internal readonly double Open, High, Low, Close, Volume;
            internal readonly int Digits;

            internal Row(string[] fields)
            {
                Symbol = fields[0].Replace("/", "");
                Pair = fields[0].Contains("/");
                Time = DateTime.ParseExact(fields[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                Open = double.Parse(fields[2], CultureInfo.InvariantCulture);
                High = double.Parse(fields[3], CultureInfo.InvariantCulture);
                Low = double.Parse(fields[4], CultureInfo.InvariantCulture);
                Close = double.Parse(fields[5], CultureInfo.InvariantCulture);
                Volume = double.Parse(fields[6], CultureInfo.InvariantCulture);
                Digits = fields[5].Length - fields[5].IndexOf('.') - 1;
            }
        }
    }
}
