// Stand-in for the rows of FXCM's ForexConnect API (fxcore2): plain rows holding the fields the
// program reads. The in-process server (see Server.cs) fills and changes them.
using System;

namespace fxcore2
{
    public class O2GRow
    {
        /// <summary>The id a table listener is given with the row.</summary>
        internal virtual string RowID { get { return null; } }
    }

    /// <summary>An instrument's current quote.</summary>
    public class O2GOfferRow : O2GRow
    {
        public string OfferID { get; internal set; }
        public string Instrument { get; internal set; }
        public int Digits { get; internal set; }
        public double PointSize { get; internal set; }
        public double Bid { get; internal set; }
        public double Ask { get; internal set; }
        public DateTime Time { get; internal set; }
        public bool isBidValid { get { return Bid > 0; } }
        public bool isAskValid { get { return Ask > 0; } }
        public bool isTimeValid { get { return Time != default(DateTime); } }
        internal override string RowID { get { return OfferID; } }
    }

    public class O2GAccountTableRow : O2GRow
    {
        public string AccountID { get; internal set; }
        public string AccountName { get; internal set; }
        public double Balance { get; internal set; }
        public double Equity { get; internal set; }
        public double UsedMargin { get; internal set; }
        public double UsableMargin { get; internal set; }
        public double GrossPL { get; internal set; }
        internal override string RowID { get { return AccountID; } }
    }

    /// <summary>
    /// An order. A stop or limit attached to a trade or an entry order names that order in
    /// ContingentOrderID and PrimaryID; a main order leaves both empty.
    /// </summary>
    public class O2GOrderRow : O2GRow
    {
        public string OrderID { get; internal set; }
        public string TradeID { get; internal set; }
        public string RequestID { get; internal set; }
        public string RequestTXT { get; internal set; }
        public string OfferID { get; internal set; }
        public string Type { get; internal set; }
        public string Status { get; internal set; }
        public string Stage { get; internal set; }
        public string BuySell { get; internal set; }
        public int Amount { get; internal set; }
        public double Rate { get; internal set; }
        public double Limit { get; internal set; }
        public double Stop { get; internal set; }
        public string ContingentOrderID { get; internal set; }
        public string PrimaryID { get; internal set; }
        public int ContingencyType { get; internal set; }
        public DateTime StatusTime { get; internal set; }
        public DateTime ExpireDate { get; internal set; }
        internal override string RowID { get { return OrderID; } }
    }

    public class O2GOrderTableRow : O2GOrderRow
    {
    }

    /// <summary>An open position.</summary>
    public class O2GTradeRow : O2GRow
    {
        public string TradeID { get; internal set; }
        public string AccountID { get; internal set; }
        public string OfferID { get; internal set; }
        public int Amount { get; internal set; }
        public string BuySell { get; internal set; }
        public double OpenRate { get; internal set; }
        public DateTime OpenTime { get; internal set; }
        public string OpenOrderID { get; internal set; }
        public string OpenOrderReqID { get; internal set; }
        public string OpenOrderRequestTXT { get; internal set; }
        public double Limit { get; internal set; }
        public double Stop { get; internal set; }
        internal override string RowID { get { return TradeID; } }
    }

    public class O2GTradeTableRow : O2GTradeRow
    {
        /// <summary>Profit at the current quote, in the account's currency.</summary>
        public double GrossPL { get; internal set; }
    }

    public class O2GClosedTradeRow : O2GTradeTableRow
    {
        public double CloseRate { get; internal set; }
        public DateTime CloseTime { get; internal set; }
        public string CloseOrderID { get; internal set; }
        public string CloseOrderReqID { get; internal set; }
    }
}
