// Stand-in for the MT4 client library's trading connection (TradingAPI.MT4Server.OrderClient),
// built on a connected QuoteClient. It holds only the members the program calls, and sends its
// requests to the server's replacement in this process (TradeServer), which fills and values the
// account's orders at its quotes. A refused request throws with the server's reason; the
// Async forms do the same at once and return the order's ticket.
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
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        /// <summary>
        /// A market order fills at the quote, whatever price is asked, if the free margin covers it;
        /// a pending order waits for the quote to reach its price.
        /// </summary>
        public Order OrderSend(string symbol, Op operation, double volume, double price, int slippage, double stoploss, double takeprofit, string comment, int magic, DateTime expiration)
        {
            return Trade(account =>
            {
                var quote = TradeServer.OpenQuote(symbol);
                var order = new Order
                {
                    Ticket = TradeServer.NextTicket(), Symbol = symbol, Type = operation, Lots = volume, OpenPrice = price, OpenTime = TradeServer.Now,
                    StopLoss = stoploss, TakeProfit = takeprofit, Comment = comment, MagicNumber = magic, Expiration = expiration
                };
                if (operation <= Op.Sell)
                {
                    TradeServer.Fill(order, quote);
                    if (account.FreeMargin < account.MarginOf(order))
                        throw new InvalidOperationException("Not enough money");
                }
                account.Orders.Add(order);
                TradeServer.Notify(account, operation <= Op.Sell ? UpdateAction.PositionOpen : UpdateAction.PendingOpen, order);
                return order.Copy();
            });
        }

        /// <summary>Price and expiration change only for a pending order.</summary>
        public void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            Trade(account =>
            {
                var order = account.Find(ticket, o => true);
                var pending = order.Type > Op.Sell;
                if (pending)
                {
                    order.OpenPrice = price;
                    order.Expiration = expiration;
                }
                order.StopLoss = stoploss;
                order.TakeProfit = takeprofit;
                TradeServer.Notify(account, pending ? UpdateAction.PendingModify : UpdateAction.PositionModify, order);
                return order;
            });
        }

        public int OrderModifyAsync(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            OrderModify(type, ticket, price, stoploss, takeprofit, expiration);
            return ticket;
        }

        /// <summary>Closes the volume of a position at the quote; the rest stays open under a new ticket.</summary>
        public Order OrderClose(string symbol, int ticket, double volume, double price, int slippage)
        {
            return Trade(account => TradeServer.Close(account, account.Find(ticket, o => o.Type <= Op.Sell), volume));
        }

        public int OrderCloseAsync(string symbol, int ticket, double volume, double price, int slippage)
        {
            return OrderClose(symbol, ticket, volume, price, slippage).Ticket;
        }

        public void OrderDelete(int ticket, Op type, string symbol, double volume, double price)
        {
            Trade(account => TradeServer.Remove(account, account.Find(ticket, o => o.Type > Op.Sell), UpdateAction.PendingClose));
        }

        public int OrderDeleteAsync(int ticket, Op type, string symbol, double volume, double price)
        {
            OrderDelete(ticket, type, symbol, volume, price);
            return ticket;
        }

        /// <summary>Runs the request at the server and then raises the order updates it made.</summary>
        private T Trade<T>(Func<TradeServer.Account, T> request)
        {
            if (!Connected || !_quoteClient.Connected)
                throw QuoteClient.NotConnected();
            T result;
            lock (TradeServer.Lock)
                result = request(_quoteClient.ServerAccount);
            TradeServer.Flush();
            return result;
        }
    }
}
