// Stand-in for the dealing of FXCM's trading server (see Server.cs): a session carries out its
// requests against the account it logged in to. Market orders fill at the offer's ask (buy) or bid
// (sell); a stop ("S") or limit ("L") attaches to a trade or an entry order, whose Stop and Limit
// then show its rate; profit is turned into dollars through the offers. Prices don't move here, so
// entry orders, stops and limits wait until they are changed or deleted, and expiry isn't enforced.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace fxcore2
{
    public partial class O2GSession
    {
        /// <summary>The expiry date of an order that doesn't expire.</summary>
        private static readonly DateTime NoExpiry = new DateTime(1899, 12, 30);

        /// <summary>The margin of a position is its value in dollars over this leverage.</summary>
        private const double Leverage = 100;

        private void Process(O2GRequest request)
        {
            var values = request.Values;
            string error;
            switch (values == null ? "Snapshot" : values.Get<string>(O2GRequestParamsEnum.Command))
            {
                case "Snapshot":
                    AnswerSnapshot(request);
                    return;
                case "GetOffers":
                    Notify(_responseListeners, listener => listener.onTablesUpdates(new O2GResponse(O2GResponseType.GetOffers) { Offers = _market.Offers }));
                    return;
                case "SetSubscriptionStatus":
                    error = Subscribe(values);
                    break;
                case "CreateOrder":
                    error = CreateOrder(request);
                    break;
                case "EditOrder":
                    error = EditOrder(values);
                    break;
                default:
                    error = DeleteOrder(values);
                    break;
            }
            if (error != null)
            {
                Notify(_responseListeners, listener => listener.onRequestFailed(request.RequestID, error));
            }
        }

        /// <summary>Prices don't move, so a subscription is answered with the offer as it stands.</summary>
        private string Subscribe(O2GValueMap values)
        {
            var offer = Offer(values.Get<string>(O2GRequestParamsEnum.OfferID));
            if (offer == null)
            {
                return "Unknown offer";
            }
            if (values.Get<string>(O2GRequestParamsEnum.SubscriptionStatus) == "T")
            {
                Notify(_responseListeners, listener => listener.onTablesUpdates(new O2GResponse(O2GResponseType.TablesUpdates) { Offers = new List<O2GOfferRow> { offer } }));
            }
            return null;
        }

        private string CreateOrder(O2GRequest request)
        {
            var values = request.Values;
            var offer = Offer(values.Get<string>(O2GRequestParamsEnum.OfferID));
            var account = _tables.Accounts.getRow(0);
            if (offer == null || values.Get<string>(O2GRequestParamsEnum.AccountID) != account.AccountID)
            {
                return "Unknown offer or account";
            }
            var type = values.Get<string>(O2GRequestParamsEnum.OrderType);
            var side = values.Get<string>(O2GRequestParamsEnum.BuySell);
            var amount = values.Get<int>(O2GRequestParamsEnum.Amount);
            var price = side == "B" ? offer.Ask : offer.Bid;
            var rate = values.Get<double>(O2GRequestParamsEnum.Rate);
            var id = TradingServer.NextId();
            switch (type)
            {
                case "OM":
                    var trade = new O2GTradeTableRow
                    {
                        TradeID = id, AccountID = account.AccountID, OfferID = offer.OfferID, Amount = amount, BuySell = side,
                        OpenRate = price, OpenTime = getServerTime(), OpenOrderID = id, OpenOrderReqID = request.RequestID,
                        OpenOrderRequestTXT = values.Get<string>(O2GRequestParamsEnum.CustomID)
                    };
                    trade.GrossPL = Profit(trade, offer);
                    _tables.Trades.Add(trade);
                    Revalue();
                    return AttachStops(request, id);
                case "LE":
                case "SE":
                    // An entry limit buys below the market and sells above it; an entry stop the other way.
                    if ((rate < price) != ((type == "LE") == (side == "B")))
                    {
                        return "Rate is on the wrong side of the market";
                    }
                    _tables.Orders.Add(new O2GOrderTableRow
                    {
                        OrderID = id, TradeID = id, RequestID = request.RequestID, RequestTXT = values.Get<string>(O2GRequestParamsEnum.CustomID),
                        OfferID = offer.OfferID, Type = type, Status = "W", Stage = "O", BuySell = side,
                        Amount = amount, Rate = rate, StatusTime = getServerTime(), ExpireDate = Expiry(values)
                    });
                    return AttachStops(request, id);
                case "L":
                case "S":
                    return Attach(request, type, rate, side, values.Get<string>(O2GRequestParamsEnum.TradeID), values.Get<string>(O2GRequestParamsEnum.ContingentOrderID));
                case "CM":
                    return Close(request, offer, price, id);
            }
            return "Unsupported order type: " + type;
        }

        /// <summary>The stop and limit an opening order asks for, on the side that closes it.</summary>
        private string AttachStops(O2GRequest request, string id)
        {
            var closingSide = request.Values.Get<string>(O2GRequestParamsEnum.BuySell) == "B" ? "S" : "B";
            var limit = request.Values.Get<double>(O2GRequestParamsEnum.RateLimit);
            var stop = request.Values.Get<double>(O2GRequestParamsEnum.RateStop);
            return (limit > 0 ? Attach(request, "L", limit, closingSide, id, id) : null)
                   ?? (stop > 0 ? Attach(request, "S", stop, closingSide, id, id) : null);
        }

        /// <summary>Attaches a stop or limit to the trade tradeId or, when there is none, to the entry order mainOrderId.</summary>
        private string Attach(O2GRequest request, string type, double rate, string side, string tradeId, string mainOrderId)
        {
            var target = Target(tradeId, mainOrderId);
            if (target == null)
            {
                return "No trade or entry order to attach to";
            }
            var values = request.Values;
            _tables.Orders.Add(new O2GOrderTableRow
            {
                OrderID = TradingServer.NextId(), TradeID = tradeId, ContingentOrderID = mainOrderId, PrimaryID = mainOrderId, ContingencyType = 3,
                RequestID = request.RequestID, OfferID = values.Get<string>(O2GRequestParamsEnum.OfferID),
                Type = type, Status = "W", Stage = "C", BuySell = side, Amount = values.Get<int>(O2GRequestParamsEnum.Amount), Rate = rate,
                StatusTime = getServerTime(), ExpireDate = NoExpiry
            });
            SetStop(target, type, rate);
            return null;
        }

        private O2GRow Target(string tradeId, string mainOrderId)
        {
            return (O2GRow)_tables.Trades.Find(trade => trade.TradeID == tradeId)
                   ?? _tables.Orders.Find(order => order.OrderID == mainOrderId && string.IsNullOrEmpty(order.ContingentOrderID));
        }

        /// <summary>Shows the rate of an attached limit ("L") or stop on the trade or entry order.</summary>
        private void SetStop(O2GRow target, string type, double rate)
        {
            var trade = target as O2GTradeTableRow;
            var order = target as O2GOrderTableRow;
            if (trade != null)
            {
                if (type == "L") trade.Limit = rate; else trade.Stop = rate;
                _tables.Trades.Change(trade);
            }
            else if (order != null)
            {
                if (type == "L") order.Limit = rate; else order.Stop = rate;
                _tables.Orders.Change(order);
            }
        }

        /// <summary>Closes a whole trade at price; its stop and limit go with it.</summary>
        private string Close(O2GRequest request, O2GOfferRow offer, double price, string id)
        {
            var trade = _tables.Trades.Find(row => row.TradeID == request.Values.Get<string>(O2GRequestParamsEnum.TradeID));
            if (trade == null)
            {
                return "Trade not found";
            }
            if (request.Values.Get<int>(O2GRequestParamsEnum.Amount) != trade.Amount)
            {
                return "Only a whole trade can be closed";
            }
            _tables.Orders.FindAll(order => order.TradeID == trade.TradeID).ForEach(Cancel);
            _tables.Trades.Delete(trade);
            var closed = new O2GClosedTradeRow
            {
                TradeID = trade.TradeID, AccountID = trade.AccountID, OfferID = trade.OfferID, Amount = trade.Amount, BuySell = trade.BuySell,
                OpenRate = trade.OpenRate, OpenTime = trade.OpenTime, OpenOrderID = trade.OpenOrderID, OpenOrderReqID = trade.OpenOrderReqID,
                OpenOrderRequestTXT = trade.OpenOrderRequestTXT, GrossPL = Profit(trade, offer),
                CloseRate = price, CloseTime = getServerTime(), CloseOrderID = id, CloseOrderReqID = request.RequestID
            };
            _tables.Accounts.getRow(0).Balance += closed.GrossPL;
            _tables.ClosedTrades.Add(closed, _closedHistorySize);
            Revalue();
            return null;
        }

        private string EditOrder(O2GValueMap values)
        {
            var order = _tables.Orders.Find(row => row.OrderID == values.Get<string>(O2GRequestParamsEnum.OrderID));
            if (order == null)
            {
                return "Order not found";
            }
            order.Rate = values.Get<double>(O2GRequestParamsEnum.Rate);
            if (values.Get<string>(O2GRequestParamsEnum.TimeInForce) != null)
            {
                order.ExpireDate = Expiry(values);
            }
            _tables.Orders.Change(order);
            SetStop(Target(order.TradeID, order.ContingentOrderID), order.Type, order.Rate);
            return null;
        }

        /// <summary>Deletes an order; an entry order takes its stop and limit with it.</summary>
        private string DeleteOrder(O2GValueMap values)
        {
            var order = _tables.Orders.Find(row => row.OrderID == values.Get<string>(O2GRequestParamsEnum.OrderID));
            if (order == null)
            {
                return "Order not found";
            }
            _tables.Orders.FindAll(row => row.ContingentOrderID == order.OrderID).ForEach(Cancel);
            Cancel(order);
            SetStop(Target(order.TradeID, order.ContingentOrderID), order.Type, 0);
            return null;
        }

        private void Cancel(O2GOrderTableRow order)
        {
            order.Status = "C";
            _tables.Orders.Delete(order);
        }

        /// <summary>The last MaxBars bars (at most TradingServer.MaxSnapshotBars) opening in the request's time.</summary>
        private void AnswerSnapshot(O2GRequest request)
        {
            var bars = _market.Bars[request.Offer.Instrument]
                .Where(bar => request.IncludeWeekends || (bar.Time.DayOfWeek != DayOfWeek.Saturday && bar.Time.DayOfWeek != DayOfWeek.Sunday))
                .GroupBy(bar => request.Timeframe.Start(bar.Time))
                .Where(group => request.From <= group.Key && group.Key <= request.To)
                .Select(group => new Candle
                {
                    Time = group.Key, Open = group.First().Open, High = group.Max(bar => bar.High), Low = group.Min(bar => bar.Low),
                    Close = group.Last().Close, Volume = group.Sum(bar => bar.Volume)
                })
                .ToList();
            bars.RemoveRange(0, Math.Max(0, bars.Count - Math.Min(request.MaxBars, TradingServer.MaxSnapshotBars)));
            var response = new O2GResponse(O2GResponseType.MarketDataSnapshot) { Offer = request.Offer, Bars = bars };
            Notify(_responseListeners, listener => listener.onRequestCompleted(request.RequestID, response));
        }

        /// <summary>Brings the account's profit and margins up to date with its trades.</summary>
        private void Revalue()
        {
            var account = _tables.Accounts.getRow(0);
            var trades = _tables.Trades.FindAll(trade => true);
            account.GrossPL = Math.Round(trades.Sum(trade => trade.GrossPL), 2);
            account.UsedMargin = Math.Round(trades.Sum(trade => ToDollars(Offer(trade.OfferID), trade.Amount * trade.OpenRate)) / Leverage, 2);
            account.Equity = account.Balance + account.GrossPL;
            account.UsableMargin = account.Equity - account.UsedMargin;
            _tables.Accounts.Change(account);
        }

        /// <summary>The trade's profit, in dollars, if it were closed at the offer's quote.</summary>
        private double Profit(O2GTradeRow trade, O2GOfferRow offer)
        {
            var change = trade.BuySell == "B" ? offer.Bid - trade.OpenRate : trade.OpenRate - offer.Ask;
            return Math.Round(ToDollars(offer, change * trade.Amount), 2);
        }

        /// <summary>Turns a sum in the instrument's second currency into dollars; a stock's prices are in dollars.</summary>
        private double ToDollars(O2GOfferRow offer, double value)
        {
            var currency = offer.Instrument.Substring(offer.Instrument.IndexOf('/') + 1);
            var direct = _market.Offers.Find(o => o.Instrument == currency + "/USD");
            if (direct != null)
            {
                return value * direct.Bid;
            }
            var inverse = _market.Offers.Find(o => o.Instrument == "USD/" + currency);
            return inverse == null ? value : value / inverse.Bid;
        }

        private O2GOfferRow Offer(string offerId)
        {
            return _market.Offers.Find(offer => offer.OfferID == offerId);
        }

        private static DateTime Expiry(O2GValueMap values)
        {
            return values.Get<string>(O2GRequestParamsEnum.TimeInForce) == "GTD"
                ? DateTime.ParseExact(values.Get<string>(O2GRequestParamsEnum.ExpireDateTime), "yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture)
                : NoExpiry;
        }
    }
}
