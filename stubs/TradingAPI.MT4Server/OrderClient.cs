// Stand-in for the MT4 client library's trading connection (TradingAPI.MT4Server.OrderClient),
// built on a connected QuoteClient. It holds only the members the program calls; with no MT4 server
// to reach it never connects and refuses every order.
using System;

namespace TradingAPI.MT4Server
{
    public class OrderClient
    {
        private readonly QuoteClient _quoteClient;

        public OrderClient(QuoteClient quoteClient)
        {
            _quoteClient = quoteClient;
        }

        public bool Connected { get; protected set; }

        public void Connect()
        {
            if (!_quoteClient.Connected)
                throw QuoteClient.NotConnected();
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public Order OrderSend(string symbol, Op operation, double volume, double price, int slippage, double stoploss, double takeprofit, string comment, int magic, DateTime expiration)
        {
            throw QuoteClient.NotConnected();
        }

        public void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            throw QuoteClient.NotConnected();
        }

        public int OrderModifyAsync(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            throw QuoteClient.NotConnected();
        }

        public Order OrderClose(string symbol, int ticket, double volume, double price, int slippage)
        {
            throw QuoteClient.NotConnected();
        }

        public int OrderCloseAsync(string symbol, int ticket, double volume, double price, int slippage)
        {
            throw QuoteClient.NotConnected();
        }

        public void OrderDelete(int ticket, Op type, string symbol, double volume, double price)
        {
            throw QuoteClient.NotConnected();
        }

        public int OrderDeleteAsync(int ticket, Op type, string symbol, double volume, double price)
        {
            throw QuoteClient.NotConnected();
        }
    }
}
