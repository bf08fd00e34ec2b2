// Stand-in for the MT4 client library's quote connection (TradingAPI.MT4Server.QuoteClient), which
// talks to a broker's MT4 server that can't be had here. It holds only the members the program
// calls, and talks to the server's replacement in this process (TradeServer): it logs in to an
// account registered there and passes on the server's account data, quotes, order updates and
// history.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TradingAPI.MT4Server
{
    public class QuoteClient
    {
        public QuoteClient(uint user, string password, string host, int port)
        {
            Init(user, password, host, port);
        }

        public event ConnectEventHandler OnConnect;
        public event DisconnectEventHandler OnDisconnect;
        public event OrderUpdateEventHandler OnOrderUpdate;
        public event QuoteEventHandler OnQuote;
        public event QuoteHistoryEventHandler OnQuoteHistory;

        public uint User { get; private set; }
        private string _password;
        private string _host;
        private int _port;
        private readonly HashSet<string> _subscribed = new HashSet<string>();

        /// <summary>The account logged in to, kept after a disconnect; null before the first login.</summary>
        internal TradeServer.Account ServerAccount { get; private set; }

        internal IEnumerable<string> Subscribed
        {
            get { return _subscribed; }
        }

        public string PathForSavingSrv { get; set; }
        public string PathForSavingSym { get; set; }

        public bool Connected { get; protected set; }

        public string[] Symbols { get { return Connected ? TradeServer.Symbols : new string[0]; } }

        /// <summary>The company the server holds for the account; none before the first login.</summary>
        public AccountDetails Account { get { return new AccountDetails { company = ServerAccount == null ? null : ServerAccount.Company }; } }

        public DateTime ServerTime { get { return Connected ? TradeServer.Now : DateTime.MinValue; } }

        public double AccountBalance { get { return Figure(a => a.Balance); } }
        /// <summary>The replacement server gives no credit.</summary>
        public double AccountCredit { get { return 0; } }
        public double AccountEquity { get { return Figure(a => a.Equity); } }
        public double AccountFreeMargin { get { return Figure(a => a.FreeMargin); } }
        public double AccountLeverage { get { return Figure(a => a.Leverage); } }
        public double AccountMargin { get { return Figure(a => a.Margin); } }
        public double AccountProfit { get { return Figure(a => a.Profit); } }
        public string AccountName { get { return ServerAccount == null ? string.Empty : ServerAccount.Name; } }

        public void Init(uint user, string password, string host, int port)
        {
            User = user;
            _password = password;
            _host = host;
            _port = port;
        }

        /// <summary>Throws when the server knows no such account; the port is not checked.</summary>
        public void Connect()
        {
            ServerAccount = TradeServer.Login(this, _host, User, _password);
            Connected = true;
            if (OnConnect != null)
                OnConnect(this, new ConnectEventArgs());
        }

        public void Disconnect()
        {
            var wasConnected = Connected;
            Connected = false;
            TradeServer.Logout(this);
            if (wasConnected && OnDisconnect != null)
                OnDisconnect(this, new DisconnectEventArgs());
        }

        public void Subscribe(string symbol)
        {
            Request(() => _subscribed.Add(symbol));
        }

        public void Unsubscribe(string symbol)
        {
            Request(() => _subscribed.Remove(symbol));
        }

        public SymbolInfo GetSymbolInfo(string symbol)
        {
            return Request(() => TradeServer.Info(symbol));
        }

        /// <summary>The symbol's lot limits from the server: a currency pair in steps of 0.01 lot, a stock in whole lots.</summary>
        public SymbolGroupParams GetSymbolGroupParams(string symbol)
        {
            return Request(() => TradeServer.GroupParams(symbol));
        }

        public ServerInfo GetServerInfo()
        {
            return Request(() => new ServerInfo { name = _host });
        }

        public QuoteEventArgs GetQuote(string symbol)
        {
            return Connected ? Request(() => TradeServer.Quote(symbol)) : null;
        }

        public Order[] GetOpenedOrders()
        {
            return Request(() => ServerAccount.Orders.Select(o => o.Copy()).ToArray());
        }

        public Order GetOpenedOrder(int ticket)
        {
            return Request(() => ServerAccount.Orders.Where(o => o.Ticket == ticket).Select(o => o.Copy()).FirstOrDefault());
        }

        /// <summary>Orders closed or deleted within the time span.</summary>
        public Order[] DownloadOrderHistory(DateTime from, DateTime to)
        {
            return Request(() => ServerAccount.History.Where(o => o.CloseTime >= from && o.CloseTime <= to).Select(o => o.Copy()).ToArray());
        }

        /// <summary>The bars come later through OnQuoteHistory; for an unknown symbol nothing comes.</summary>
        public void DownloadQuoteHistory(string symbol, Timeframe timeframe, DateTime from, short count)
        {
            var bars = Request(() => TradeServer.Bars(symbol, timeframe, from, count));
            if (bars != null)
                ThreadPool.QueueUserWorkItem(state =>
                {
                    var handler = OnQuoteHistory;
                    if (handler != null)
                        handler(this, new QuoteHistoryEventArgs { Symbol = symbol, Timeframe = timeframe, Bars = bars });
                });
        }

        internal void Raise(QuoteEventArgs quote)
        {
            var handler = OnQuote;
            if (handler != null)
                handler(this, quote);
        }

        internal void Raise(UpdateAction action, Order order)
        {
            var handler = OnOrderUpdate;
            if (handler != null)
                handler(this, new OrderUpdateEventArgs { Action = action, Order = order });
        }

        private T Request<T>(Func<T> answer)
        {
            if (!Connected)
                throw NotConnected();
            lock (TradeServer.Lock)
                return answer();
        }

        private double Figure(Func<TradeServer.Account, double> figure)
        {
            lock (TradeServer.Lock)
                return ServerAccount == null ? 0 : figure(ServerAccount);
        }

        internal static Exception NotConnected()
        {
            return new InvalidOperationException("Not connected");
        }
    }
}
