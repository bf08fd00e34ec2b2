/*
 * Wraps one GridTradingSet so the rest of the program can read its identity, symbol, alerts,
 * stop-loss and take-profit through properties that always read the current set. It also keeps its
 * own order list, a timestamped log, and two stealth-order snapshots. CalculateStealthOrders moves
 * the current snapshot into OldStealthOrders before asking the set for a new one, so a caller can
 * compare the old and new levels. SetMarketOrderDetails writes the filled market order's ticket
 * and price back into the set; later grid and stealth calculations in the set read those values.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;

namespace LORRIRIA.GridTrading
{
    public class MatrixItem
    {
        /// <summary>
        /// Every read-through property dereferences this field, so replacing it through TradingSet
        /// changes what all of them return.
        /// </summary>
        private GridTradingSet _tradingSet;

        public MatrixItem(GridTradingSet tradingSet)
        {
            _tradingSet = tradingSet;
            Orders = new List<Order>();
            Log = new List<MatrixLogItem>();
        }

        #region Propertyes

        public string ID
        {
            get { return _tradingSet.ID; }
        }
        public string BrokerID
        {
            get { return _tradingSet.Broker.AccountID; }
        }

        public List<MatrixLogItem> Log { get; set; }

        public string AlertOpenID
        {
            // Returns an empty string rather than null when no activation alert is set.
            get { return _tradingSet.ActivationAlert == null ? string.Empty : _tradingSet.ActivationAlert.ID; }
        }

        public string AlertCloseID
        {
            get { return _tradingSet.CloseAlert == null ? string.Empty : _tradingSet.CloseAlert.ID; }
        }

        public bool UseStealth
        {
            get { return _tradingSet.MatrixOrdersType == MatrixOrdersType.Stealth; }
        }

        public string AlertName { get; set; }

        public int MarketOrderToken
        {
            get { return _tradingSet.MarketOrderTicket; }
        }

        public GridTradingSet TradingSet
        {
            get { return _tradingSet; }
            set { _tradingSet = value; }
        }

        public string Symbol
        {
            get { return _tradingSet.Symbol; }
        }

        public List<Order> Orders { get; set; }

        public bool UseCloseOnNet
        {
            get { return _tradingSet.UsePipsOnCloseAll; }
        }

        public decimal CloseOnNet
        {
            get { return _tradingSet.PipsOnCloseAll; }
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until CalculateStealthOrders first runs.
        /// </summary>
        public List<StealthOrder> StealthOrders { get; set; }

        public List<StealthOrder> OldStealthOrders { get; set; }

        public double StopLoss
        {
            get { return _tradingSet.SL; }

        }

        public double TakeProfit
        {
            get { return _tradingSet.TP; }
        }
        #endregion

        #region Public method

        public void CalculateStealthOrders()
        {
            // The previous list is kept rather than discarded so that an edited matrix can report
            // both the old and the new levels.
            OldStealthOrders = StealthOrders;
            StealthOrders= _tradingSet.GetStealthOrders();
            // Logs a removal only when a previous, non-empty set existed, which is never the case
            // on the first call.
            if(OldStealthOrders!=null&&OldStealthOrders.Count>0)
            {
                AddToLog("Remove stealth orders");
            }
            // GetStealthOrders always returns a list, possibly empty, so this loop needs no null
            // check.
            foreach (var stealthOrder in StealthOrders)
            {
                AddToLog(stealthOrder.CalculateStealthDescription());
            }
        }

        public void SetMarketOrderDetails(Order order)
        {
            // Once the ticket is nonzero, GetOrders in the set stops creating an initial market
            // order. A nonzero price replaces the live quote as the base price for grid levels.
            _tradingSet.MarketOrderTicket = order.Ticket;
            _tradingSet.MarketOrderPrice = order.OpenPrice;
        }

        #endregion

        #region Log

        public void AddToLog(string message)
        {
            // Entries are stamped in UTC and appended in call order.
            Log.Add(new MatrixLogItem
            {
                Time = DateTime.UtcNow,
                Description = message
            });
        }

        #endregion

    }

}
