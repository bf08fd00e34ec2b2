/*
 * Holds the settings of one grid matrix and turns them into orders: an initial market order and
 * then a ladder of levels spaced PipsDistance pips apart above, below, or on both sides of a base
 * price. GetOrders builds broker orders. For the pending type these include limit or stop orders
 * per level. For the stealth type only the market order is built, while GetStealthOrders computes
 * locally watched levels and caches them. CreateOrderFromStealth arms a one-shot flag, so the next
 * GetOrders returns just one market order for the triggered level. Quotes, point size, existing
 * orders and accounts all come from GlobalCore.Broker.CurrentBroker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static LORRIRIA.Core;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.GridTrading;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.UserServer.Classes;

namespace LORRIRIA.GridTrading
{
    public class GridTradingSet
    {
        private string _id;
        private IBroker _broker;
        private OrderParams _orderParams;
        private bool _placeFromStealth;
        private int _placeFromStealthLevel;
        private bool _placeFromStealthisAbove;
        /// <summary>
        /// Cache of the last computed stealth levels. GetStealthOrders returns copies of it for
        /// stable stealth matrices, and SetStealthFilled removes entries from it.
        /// </summary>
        private List<StealthOrder> _stealthOrders = new List<StealthOrder>();

        public GridTradingSet()
        {
            // The ID is "M #" followed by the first eight characters of a new GUID.
            // CreateInitOrder writes it into each order's Comment.
            _id = "M #" + Guid.NewGuid().ToString().Substring(0, 8);
        }

        public AccountParams Broker { get; set; }

        public string ID
        {
            get { return _id; }
        }

        public MatrixOrdersType MatrixOrdersType { get; set; }
        public MatrixState State { get; set; }
        public string Symbol { get; set; }
        public int Level { get; set; }
        public decimal  LotsPerLevel { get; set; }
        public decimal PipsDistance { get; set; }

        public bool UsePipsOnCloseAll { get; set; }
        public decimal PipsOnCloseAll { get; set; }
        public MatrixOrdersPlaceMode PendingOrdersPlaceMode { get; set; }
        public EOrderSide OrderSide
        {
            get { return SimpleOrderSide == LORRIRIA.UserServer.Classes.OrderSide.Buy ? EOrderSide.Buy : EOrderSide.Sell; }
        }
        public OrderSide SimpleOrderSide { get; set; }
        public ActivationMode ActivationMode { get; set; }

        public double SL { get; set; }
        public double TP { get; set; }

        public bool Modifying { get; set;}

        /// <summary>
        /// Zero means no initial market order has been recorded yet; GetOrders uses this to decide
        /// whether to create one.
        /// </summary>
        public int MarketOrderTicket { get; set; }
        public double MarketOrderPrice { get; set; }

        private string symbolBrokerFomat
        {
            get { return GlobalCore.SymbolToBrokerFormat(Symbol); }
        }

        public Alert ActivationAlert { get; set; }
        public bool UseAlertOnCloseAll { get; set; }
        public Alert CloseAlert { get; set; }

        
        public bool IsOpenAlertChanged(GridTradingSet trSet)
        {
            // A null set counts as unchanged.
            return trSet != null && IsAlertChanged( ActivationAlert, trSet.ActivationAlert);
        }

        public bool IsCloseAlertChanged(GridTradingSet trSet)
        {
            return trSet != null && IsAlertChanged(CloseAlert, trSet.CloseAlert);
        }

        /// <summary>
        /// Reports a change when exactly one alert is null or when the IDs differ; two null alerts
        /// count as unchanged.
        /// </summary>
        public bool IsAlertChanged(Alert localAlert, Alert alert)
        {
            if (localAlert!= null)
            {
                if (alert == null) return true;
                return localAlert.ID != alert.ID;
            }
            else
            {
                if (alert == null) return false;
                else return true;
            }
        }

        #region  public methods

        /// <summary>
        /// Shallow copy: the alerts, the broker fields and the stealth list are the same instances
        /// as in this set. The clone keeps the same ID.
        /// </summary>
        public GridTradingSet Clone()
        {
            return new GridTradingSet
            {
                _stealthOrders = _stealthOrders,
                _broker = _broker,
                _id = _id,
                _orderParams = _orderParams,
                _placeFromStealth = _placeFromStealth,
                ActivationAlert = ActivationAlert,
                ActivationMode = ActivationMode,
                CloseAlert = CloseAlert,
                Level = Level,
                LotsPerLevel = LotsPerLevel,
                MarketOrderPrice = MarketOrderPrice,
                MarketOrderTicket = MarketOrderTicket,
                MatrixOrdersType = MatrixOrdersType,
                Modifying = Modifying,
                PendingOrdersPlaceMode = PendingOrdersPlaceMode,
                PipsDistance = PipsDistance,
                PipsOnCloseAll = PipsOnCloseAll,
                SimpleOrderSide = SimpleOrderSide,
                SL = SL,
                State = State,
                Symbol = Symbol,
                TP = TP,
                UseAlertOnCloseAll = UseAlertOnCloseAll,
                UsePipsOnCloseAll = UsePipsOnCloseAll,
                Broker = Broker
            };
        }

        /// <summary>
        /// Applies the same comparison as IsAlertChanged, with CloseAlert as the local alert.
        /// </summary>
        public bool IsCloseAlertChanged(Alert alert)
        {
            if (CloseAlert != null)
            {
                if (alert == null) return true;
                return CloseAlert.ID != alert.ID;
            }
            else
            {
                if (alert == null) return false;
                else return true;
            }
        }

        public Order GetMarketOrder()
        {
            return new Order();
        }

        public void CreateOrderFromStealth(int level, bool isAbove)
        {
            // Consumed and cleared by the next GetOrders call.
            _placeFromStealth = true;
            _placeFromStealthLevel = level;
            _placeFromStealthisAbove = isAbove;
        } 

        public void  SetStealthFilled(int level,bool above)
        {
            // Only the first entry matching both level and side is removed; if there is no match,
            // nothing happens.
            var removeItem = _stealthOrders.FirstOrDefault(a => a.Level == level && a.Above == above);
            if (removeItem != null) _stealthOrders.Remove(removeItem);
            
        }

        public List<StealthOrder> GetStealthOrders()
        {
            var retList = new List<StealthOrder>();
            // Pending matrices and matrices still in the Wait state have no stealth levels.
            if (MatrixOrdersType == MatrixOrdersType.Pending || State == MatrixState.Wait) return retList;
            // A stable stealth matrix reuses the cached levels instead of recomputing them from a
            // moved price. The list is a new copy, but its elements are the cached objects.
            if (MatrixOrdersType == MatrixOrdersType.Stealth && State == MatrixState.Stable) return _stealthOrders.ToList(); 
            // Uses the filled market order's price as the base once it is known. Otherwise it uses
            // the live quote: the ask for buys, the bid for sells.
            double currentRate = MarketOrderPrice == 0 ? GetRate() : MarketOrderPrice;
            _orderParams = GlobalCore.Broker.CurrentBroker.GetOrderParams(symbolBrokerFomat);
            int i = 0;
            // The post-increment runs levels 1 through Level; a Level of zero or less yields no
            // entries. Example: base 1.1000, PipsDistance 20 and Point 0.00001 give a step of 20 ×
            // 0.00001 × 10 = 0.002, so level 1 is 1.1020 above and 1.0980 below.
            while (i++ < Level)
            {
                if (PendingOrdersPlaceMode == MatrixOrdersPlaceMode.AboveTheMarket)
                {
                    var order = new StealthOrder
                    {
                        Above = true,
                        Level = i,
                        Price = currentRate + i * (double)PipsDistance * _orderParams.Point * 10,
                        Placed = false
                    };
                    retList.Add(order);
                }

                else if (PendingOrdersPlaceMode == MatrixOrdersPlaceMode.BelowTheMarket)
                {
                    retList.Add(new StealthOrder
                    {
                        Above = false,
                        Level = i,
                        Price = currentRate - i * (double)PipsDistance * _orderParams.Point * 10,
                        Placed = false
                    });
                }
                else
                {
                    retList.Add(new StealthOrder
                    {
                        Above = true,
                        Level = i,
                        Price = currentRate + i * (double)PipsDistance * _orderParams.Point * 10,
                        Placed = false
                    });

                    retList.Add(new StealthOrder
                    {
                        Above = false,
                        Level = i,
                        Price = currentRate - i * (double)PipsDistance * _orderParams.Point * 10,
                        Placed = false
                    });
                }

            }
            // Caches a copy so that changes to the returned list do not alter the cache.
            _stealthOrders = retList.ToList();
            return retList;
        }

        public List<MatrixWrappedOrder> GetOrders()
        {
            var retList = new List<MatrixWrappedOrder>();
            // A stealth trigger produces a single market order tagged with its level and side, and
            // nothing else. The flag is cleared so the next call returns to normal behaviour.
            if (_placeFromStealth)
            {
               
                var stealhOrder=new MatrixWrappedOrder
                {
                    Level = (byte)_placeFromStealthLevel,
                    PlaceMode = _placeFromStealthisAbove ? MatrixOrdersPlaceMode.AboveTheMarket : MatrixOrdersPlaceMode.BelowTheMarket,
                    Order = CreateInitOrder()
                };
                retList.Add(stealhOrder);
                _placeFromStealth = false;
               return retList;
            }
            _orderParams =GlobalCore.Broker.CurrentBroker.GetOrderParams(symbolBrokerFomat);
            var currentRate = GetRate();
            // With no recorded ticket, the first order is the initial market order.
            if (MarketOrderTicket == 0)
            {
                var firstOrder=new MatrixWrappedOrder{isInitial=true};
                firstOrder.Order = CreateInitOrder();
                firstOrder.isInitial = true;
                retList.Add(firstOrder);
            }
            else
            {
                // Refreshes the base price from the broker's copy of the market order. If the
                // ticket is not found, the stored price is kept.
                var marketOrder =
                    GlobalCore.Broker.CurrentBroker.GetOrders(a => a.Ticket == MarketOrderTicket).FirstOrDefault();
                if (marketOrder != null)
                {
                    MarketOrderPrice = marketOrder.OpenPrice;
                }
            }
            // Stealth matrices get at most the initial order here; their levels come from
            // GetStealthOrders.
            if (MatrixOrdersType == MatrixOrdersType.Stealth) return retList;
            // Grid prices are laid from the market order price when known, else from the current
            // rate. The current rate alone decides each order's type.
            retList.AddRange(CratePendingOrders(MarketOrderPrice == 0 ? currentRate : MarketOrderPrice, currentRate));
            return retList;
        }

        private List<MatrixWrappedOrder> CratePendingOrders(double marketOrderPrice, double currentRate)
        {
            var rates = GetRates(marketOrderPrice);
            foreach (var matrixWrapped in rates)
            {
                var order = CreateInitOrder();
                order.Rate = matrixWrapped.Rate;
                // A buy below the current rate is a Limit, and a buy at or above it is a Stop;
                // sells use the mirror rule. Example: current rate 1.1000 and a buy at 1.0980
                // gives Limit, while a buy at 1.1020 gives Stop.
                if (order.Side == EOrderSide.Buy)
                    order.Type= currentRate > order.Rate ? EOrderType.Limit : EOrderType.Stop;
                else
                    order.Type = currentRate < order.Rate ?EOrderType.Limit : EOrderType.Stop;
                matrixWrapped.Order = order;
            }
            return rates;
        }

        /// <summary>
        /// Returns levels with only Rate, PlaceMode and Level filled; CratePendingOrders attaches
        /// the orders.
        /// </summary>
        private List<MatrixWrappedOrder> GetRates(double marketRate)
        {
            var rates = new List<MatrixWrappedOrder>();
            if (PendingOrdersPlaceMode == MatrixOrdersPlaceMode.AboveTheMarket)
                rates.AddRange(GetAboveRates(marketRate));
            else if (PendingOrdersPlaceMode == MatrixOrdersPlaceMode.BelowTheMarket)
                rates.AddRange(GetBelowRates(marketRate));
            else
            {
                rates.AddRange(GetAboveRates(marketRate));
                rates.AddRange(GetBelowRates(marketRate));
            }
            return rates;
        }

        private List<MatrixWrappedOrder> GetAboveRates(double marketRate)
        {
            return CalculateRates(marketRate, (a, b) => a + b, MatrixOrdersPlaceMode.AboveTheMarket);
        }

        private List<MatrixWrappedOrder> GetBelowRates(double marketRate)
        {
            return CalculateRates(marketRate, (a, b) => a - b, MatrixOrdersPlaceMode.BelowTheMarket);
        }

        private List<MatrixWrappedOrder> CalculateRates(double rate, Func<double, double, double> func,
            MatrixOrdersPlaceMode placeMode )
        {
            var retRates = new List<MatrixWrappedOrder>();
            int i = 0;
            while (i++ < Level)
            {
                // Uses the same step formula as GetStealthOrders; func adds the step for levels
                // above and subtracts it for levels below.
                var currentRate = func(rate, i * (double)PipsDistance * _orderParams.Point * 10);
                retRates.Add(new MatrixWrappedOrder { Rate = currentRate , PlaceMode=placeMode,Level = (byte)i });
            }
            return retRates;
        }

        /// <summary>
        /// Every order starts as a market order with the set's lots, side, SL and TP.
        /// CratePendingOrders later changes Rate and Type for grid levels.
        /// </summary>
        private Order CreateInitOrder()
        {
            return new Order()
            {
                Symbol = SymbolToBrokerFormat(Symbol, Broker.AccountID),
                Comment = _id,
                SL = SL,
                TP = TP,
                Side = OrderSide,
                Type = EOrderType.Market,
                Size = (double)LotsPerLevel,
                PlacedBy = EPlaceBy.User1,
                BrokerID = Broker.AccountID
            };
        }

        /// <summary>
        /// Returns the symbol unchanged if the account allows it. Otherwise it returns the first
        /// allowed symbol that CurrencyHelper treats as equal, or null if none matches. An unknown
        /// account gives an empty string.
        /// </summary>
        public static string SymbolToBrokerFormat(string symbol, string brokerID)
        {
            var account = GlobalCore.Broker.CurrentBroker.Accounts.FirstOrDefault(p => p.AccountID == brokerID);
            if (account != null)
            {
                return account.AccountInfo.AllowedSymbols.Contains(symbol) ? symbol : account.AccountInfo.AllowedSymbols.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(p, symbol));
            }
            return string.Empty;
        }

        private Order OrderToOrderSymbolBrokerFormat(Order order)
        {
            if (order == null) return null;
            order.Symbol = GlobalCore.SymbolToBrokerFormat(order.Symbol);
            return order;
        }

        private double GetRate()
        {
            var quote = GlobalCore.Broker.CurrentBroker.GetQuote(SymbolToBrokerFormat(Symbol, Broker.AccountID), Broker.AccountID);
            // Buys are priced at the ask and sells at the bid.
            return SimpleOrderSide == LORRIRIA.UserServer.Classes.OrderSide.Buy ? quote.AskPrice : quote.BidPrice;
            
        }
        #endregion
    }

    /// <summary>
    /// Pairs an order with its grid level and side for placement and logging. Rate carries the
    /// computed level price before the order exists, and isInitial marks the first market order.
    /// </summary>
    public class MatrixWrappedOrder
    {
        public Order Order { get; set; }
        public byte Level { get; set; }
        public MatrixOrdersPlaceMode PlaceMode { get; set; }
        public bool isInitial { get; set; }

        public double Rate { get; set; }

        #region Public methods

        public string TryPlaceDescription()
        {
            if(isInitial) return string.Format("Try to place initial market order");
            return string.Format("Try to place {0} order on level {1} {2}",Order.Type,Level,PlaceMode==MatrixOrdersPlaceMode.AboveTheMarket?"above":"below");
        }

        public string OrderPlacedDescription(double price,int ticketNumber)
        {
            // Prices are formatted with up to five decimal places, and trailing zeros are dropped.
            if (isInitial) return string.Format("Initial market order placed; price: {0}; ticket: {1}", string.Format("{0:0.#####}",price), ticketNumber);
            return string.Format("{0} order on level {1} {2} placed; price: {3}; ticket: {4}", Order.Type, Level, PlaceMode == MatrixOrdersPlaceMode.AboveTheMarket ? "above" : "below",string.Format("{0:0.#####}",price),ticketNumber);
        }

        /// <summary>
        /// Does not check isInitial, so it always reports the order type, level and side.
        /// </summary>
        public string OrderNotPlacedDescription(string errMessage)
        {
            return string.Format("{0} order on level {1} {2} not placed:{3} ", Order.Type, Level,
                PlaceMode == MatrixOrdersPlaceMode.AboveTheMarket ? "above" : "below",errMessage);
        }
        #endregion

    }

}
