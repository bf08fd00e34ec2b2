// Stand-in for the MT4 client library (TradingAPI.MT4Server, assembly MT4ServerAPI), which no
// package registry serves: its data types, enums, event arguments and delegates, holding only the
// members the program calls. They are plain working classes.
using System;

namespace TradingAPI.MT4Server
{
    /// <summary>Order operation. Callers use two spellings; both name the same values.</summary>
    public enum Op
    {
        Buy = 0,
        Sell = 1,
        BuyLimit = 2,
        SellLimit = 3,
        BuyStop = 4,
        SellStop = 5,
        Balance = 6,

        OP_BUY = Buy,
        OP_SELL = Sell,
        OP_BUYLIMIT = BuyLimit,
        OP_SELLLIMIT = SellLimit,
        OP_BUYSTOP = BuyStop,
        OP_SELLSTOP = SellStop
    }

    /// <summary>What happened to an order. Callers use two spellings; both name the same values.</summary>
    public enum UpdateAction
    {
        PositionOpen,
        PositionClose,
        PositionModify,
        PendingOpen,
        PendingClose,
        PendingModify,
        PendingFill,
        Balance,
        Credit,

        Open = PositionOpen,
        Close = PositionClose,
        Modify = PositionModify,
        Pending = PendingOpen,
        PendingDelete = PendingClose,
        PendingTrigger = PendingFill
    }

    public enum Timeframe
    {
        M1 = 1,
        M5 = 5,
        M15 = 15,
        M30 = 30,
        H1 = 60,
        H4 = 240,
        D1 = 1440,
        W1 = 10080,
        MN1 = 43200
    }

    public class Order
    {
        public int Ticket { get; set; }
        public string Symbol { get; set; }
        public Op Type { get; set; }
        public double Lots { get; set; }
        public double OpenPrice { get; set; }
        public DateTime OpenTime { get; set; }
        public double ClosePrice { get; set; }
        public DateTime CloseTime { get; set; }
        public double StopLoss { get; set; }
        public double TakeProfit { get; set; }
        public double Profit { get; set; }
        public double Commission { get; set; }
        public double Swap { get; set; }
        public string Comment { get; set; }
        public int MagicNumber { get; set; }
        public DateTime Expiration { get; set; }

        internal Order Copy()
        {
            return (Order)MemberwiseClone();
        }
    }

    public struct Bar
    {
        public DateTime Time { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Volume { get; set; }
    }

    public class SymbolInfo
    {
        public double ContractSize { get; set; }
        public int Digits { get; set; }
        public double Point { get; set; }
    }

    /// <summary>Lot limits of a symbol's group, in hundredths of a lot.</summary>
    public class SymbolGroupParams
    {
        public int lot_min;
        public int lot_max;
        public int lot_step;
    }

    public class ServerInfo
    {
        public string name;
    }

    public class AccountDetails
    {
        public string company;
    }

    public class QuoteEventArgs : EventArgs
    {
        public string Symbol { get; set; }
        public double Bid { get; set; }
        public double Ask { get; set; }
        public DateTime Time { get; set; }
    }

    public struct QuoteHistoryEventArgs
    {
        public string Symbol { get; set; }
        public Timeframe Timeframe { get; set; }
        public Bar[] Bars { get; set; }
    }

    public class OrderUpdateEventArgs
    {
        public UpdateAction Action { get; set; }
        public Order Order { get; set; }
    }

    public class ConnectEventArgs : EventArgs
    {
    }

    public class DisconnectEventArgs : EventArgs
    {
    }

    public delegate void ConnectEventHandler(object sender, ConnectEventArgs args);
    public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs args);
    public delegate void QuoteEventHandler(object sender, QuoteEventArgs args);
    public delegate void QuoteHistoryEventHandler(object sender, QuoteHistoryEventArgs args);
    public delegate void OrderUpdateEventHandler(object sender, OrderUpdateEventArgs args);
}
