// Stand-in for the requests and responses of FXCM's ForexConnect API (fxcore2): requests are built
// through the factory and value maps, sent with O2GSession.sendRequest and answered by the
// in-process server (see Dealing.cs) through the response and table listeners.
using System;
using System.Collections.Generic;

namespace fxcore2
{
    public enum O2GRequestParamsEnum
    {
        Command,
        SubscriptionStatus,
        OfferID,
        OrderType,
        AccountID,
        BuySell,
        TimeInForce,
        ExpireDateTime,
        CustomID,
        Amount,
        Rate,
        RateLimit,
        RateStop,
        OrderID,
        TradeID,
        ContingentOrderID,
        ContingencyType
    }

    public enum O2GResponseType
    {
        TablesUpdates,
        MarketDataSnapshot,
        GetOffers,
        GetClosedTrades
    }

    public class O2GValueMap
    {
        private readonly Dictionary<O2GRequestParamsEnum, object> _values = new Dictionary<O2GRequestParamsEnum, object>();

        public void setString(O2GRequestParamsEnum param, string value)
        {
            _values[param] = value;
        }

        public void setInt(O2GRequestParamsEnum param, int value)
        {
            _values[param] = value;
        }

        public void setDouble(O2GRequestParamsEnum param, double value)
        {
            _values[param] = value;
        }

        internal T Get<T>(O2GRequestParamsEnum param)
        {
            object value;
            return _values.TryGetValue(param, out value) ? (T)value : default(T);
        }
    }

    public class O2GRequest
    {
        internal O2GRequest(O2GValueMap values)
        {
            RequestID = TradingServer.NextId();
            Values = values;
        }

        public string RequestID { get; private set; }

        /// <summary>The command's parameters; null for a market-data snapshot.</summary>
        internal readonly O2GValueMap Values;

        internal O2GOfferRow Offer;
        internal O2GTimeframe Timeframe;
        internal int MaxBars;
        internal DateTime From = DateTime.MinValue;
        internal DateTime To = DateTime.MaxValue;
        internal bool IncludeWeekends = true;
    }

    /// <summary>A bar period; Start gives the opening time of the bar a moment falls in.</summary>
    public class O2GTimeframe
    {
        internal readonly Func<DateTime, DateTime> Start;

        internal O2GTimeframe(Func<DateTime, DateTime> start)
        {
            Start = start;
        }
    }

    /// <summary>
    /// The periods served: hours (H1, H2, ...), D1, W1 (from Sunday) and M1. The sample data is
    /// hourly, so minute periods are not served and give null.
    /// </summary>
    public class O2GTimeframeCollection
    {
        public O2GTimeframe this[string id]
        {
            get
            {
                switch (id)
                {
                    case "D1":
                        return new O2GTimeframe(t => t.Date);
                    case "W1":
                        return new O2GTimeframe(t => t.Date.AddDays(-(int)t.DayOfWeek));
                    case "M1":
                        return new O2GTimeframe(t => new DateTime(t.Year, t.Month, 1));
                }
                int hours;
                if (id.StartsWith("H") && int.TryParse(id.Substring(1), out hours) && hours > 0)
                {
                    return new O2GTimeframe(t => t.Date.AddHours(t.Hour / hours * hours));
                }
                return null;
            }
        }
    }

    public class O2GRequestFactory
    {
        private static readonly HashSet<string> Commands = new HashSet<string> { "SetSubscriptionStatus", "CreateOrder", "EditOrder", "DeleteOrder" };
        private readonly List<O2GOfferRow> _offers;
        private string _lastError;

        internal O2GRequestFactory(List<O2GOfferRow> offers)
        {
            _offers = offers;
            Timeframes = new O2GTimeframeCollection();
        }

        /// <summary>As the start of a snapshot: no lower bound.</summary>
        public DateTime ZERODATE
        {
            get { return DateTime.MinValue; }
        }

        public O2GTimeframeCollection Timeframes { get; private set; }

        /// <summary>The reason the last request that came back null could not be built.</summary>
        public string getLastError()
        {
            return _lastError;
        }

        public O2GValueMap createValueMap()
        {
            return new O2GValueMap();
        }

        public O2GRequest createOrderRequest(O2GValueMap values)
        {
            var command = values.Get<string>(O2GRequestParamsEnum.Command);
            if (!Commands.Contains(command ?? ""))
            {
                _lastError = "Unsupported command: " + command;
                return null;
            }
            return new O2GRequest(values);
        }

        /// <summary>Only the offers are refreshed by request; the answer comes as GetOffers table updates.</summary>
        public O2GRequest createRefreshTableRequest(O2GTableType table)
        {
            if (table != O2GTableType.Offers)
            {
                _lastError = "Table cannot be refreshed: " + table;
                return null;
            }
            var values = createValueMap();
            values.setString(O2GRequestParamsEnum.Command, "GetOffers");
            return new O2GRequest(values);
        }

        /// <summary>Asks for the last maxBars bars of the instrument, up to now unless the time is filled in.</summary>
        public O2GRequest createMarketDataSnapshotRequestInstrument(string instrument, O2GTimeframe timeframe, int maxBars)
        {
            var offer = _offers.Find(o => o.Instrument == instrument);
            if (offer == null)
            {
                _lastError = "Unknown instrument: " + instrument;
                return null;
            }
            return new O2GRequest(null) { Offer = offer, Timeframe = timeframe, MaxBars = maxBars };
        }

        /// <summary>Bars opening from 'from' to 'to', both included.</summary>
        public void fillMarketDataSnapshotRequestTime(O2GRequest request, DateTime from, DateTime to, bool includeWeekends)
        {
            request.From = from;
            request.To = to;
            request.IncludeWeekends = includeWeekends;
        }
    }

    public class O2GResponse
    {
        internal O2GResponse(O2GResponseType type)
        {
            Type = type;
        }

        public O2GResponseType Type { get; private set; }

        internal List<O2GOfferRow> Offers;
        internal O2GOfferRow Offer;
        internal List<Candle> Bars;
    }

    public class O2GResponseReaderFactory
    {
        /// <summary>Null unless the response carries offers.</summary>
        public O2GOffersTableResponseReader createOffersTableReader(O2GResponse response)
        {
            return response.Offers == null ? null : new O2GOffersTableResponseReader(response.Offers);
        }

        public O2GMarketDataSnapshotResponseReader createMarketDataSnapshotReader(O2GResponse response)
        {
            return response.Bars == null ? null : new O2GMarketDataSnapshotResponseReader(response);
        }

        /// <summary>Null: the server's responses never carry closed trades, which come through the table.</summary>
        public O2GClosedTradesTableResponseReader createClosedTradesTableReader(O2GResponse response)
        {
            return null;
        }
    }

    public class O2GOffersTableResponseReader
    {
        private readonly List<O2GOfferRow> _rows;

        internal O2GOffersTableResponseReader(List<O2GOfferRow> rows)
        {
            _rows = rows;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public O2GOfferRow getRow(int index)
        {
            return _rows[index];
        }
    }

    public class O2GClosedTradesTableResponseReader
    {
    }

    /// <summary>The bars, oldest first. Bids are the sample data's prices; asks are the offer's spread above.</summary>
    public class O2GMarketDataSnapshotResponseReader
    {
        private readonly List<Candle> _bars;
        private readonly O2GOfferRow _offer;

        internal O2GMarketDataSnapshotResponseReader(O2GResponse response)
        {
            _bars = response.Bars;
            _offer = response.Offer;
        }

        public int Count
        {
            get { return _bars.Count; }
        }

        public DateTime getDate(int index) { return _bars[index].Time; }
        public double getBidOpen(int index) { return _bars[index].Open; }
        public double getBidHigh(int index) { return _bars[index].High; }
        public double getBidLow(int index) { return _bars[index].Low; }
        public double getBidClose(int index) { return _bars[index].Close; }
        public double getBid(int index) { return getBidClose(index); }
        public double getAskOpen(int index) { return Ask(_bars[index].Open); }
        public double getAskHigh(int index) { return Ask(_bars[index].High); }
        public double getAskLow(int index) { return Ask(_bars[index].Low); }
        public double getAskClose(int index) { return Ask(_bars[index].Close); }
        public double getAsk(int index) { return getAskClose(index); }
        public int getVolume(int index) { return _bars[index].Volume; }

        private double Ask(double bid)
        {
            return Math.Round(bid + _offer.Ask - _offer.Bid, _offer.Digits);
        }
    }
}
