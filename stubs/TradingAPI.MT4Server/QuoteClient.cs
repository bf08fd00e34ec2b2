// Stand-in for the MT4 client library's quote connection (TradingAPI.MT4Server.QuoteClient), which
// talks to a broker's MT4 server that can't be had here. It holds only the members the program
// calls; it reaches no server, so it never connects and raises no data.
using System;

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

        public string PathForSavingSrv { get; set; }
        public string PathForSavingSym { get; set; }

        public bool Connected { get; protected set; }

        public string[] Symbols { get { return new string[0]; } }

        public AccountDetails Account { get { return new AccountDetails(); } }

        public DateTime ServerTime { get { return DateTime.MinValue; } }

        public double AccountBalance { get { return 0; } }
        public double AccountCredit { get { return 0; } }
        public double AccountEquity { get { return 0; } }
        public double AccountFreeMargin { get { return 0; } }
        public double AccountLeverage { get { return 0; } }
        public double AccountMargin { get { return 0; } }
        public double AccountProfit { get { return 0; } }
        public string AccountName { get { return string.Empty; } }

        public void Init(uint user, string password, string host, int port)
        {
            User = user;
            _password = password;
            _host = host;
            _port = port;
        }

        public void Connect()
        {
            throw new Exception("No MT4 server can be reached at " + _host + ":" + _port);
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public void Subscribe(string symbol)
        {
            throw NotConnected();
        }

        public void Unsubscribe(string symbol)
        {
            throw NotConnected();
        }

        public SymbolInfo GetSymbolInfo(string symbol)
        {
            throw NotConnected();
        }

        public SymbolGroupParams GetSymbolGroupParams(string symbol)
        {
            throw NotConnected();
        }

        public ServerInfo GetServerInfo()
        {
            throw NotConnected();
        }

        public QuoteEventArgs GetQuote(string symbol)
        {
            return null;
        }

        public Order[] GetOpenedOrders()
        {
            throw NotConnected();
        }

        public Order GetOpenedOrder(int ticket)
        {
            throw NotConnected();
        }

        public Order[] DownloadOrderHistory(DateTime from, DateTime to)
        {
            throw NotConnected();
        }

        public void DownloadQuoteHistory(string symbol, Timeframe timeframe, DateTime from, short count)
        {
            throw NotConnected();
        }

        internal static Exception NotConnected()
        {
            return new InvalidOperationException("Not connected");
        }
    }
}
