/*
 * Keeps a list of active economic-event trade orders that callers add to, remove from and query
 * under one shared lock. Queries return copies, so callers can iterate them while other threads
 * change the list.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Broker;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA
{
    class TradesOrdersHolder
    {
        #region holder

		readonly Dictionary<string, List<ECEconomicEventTradeOrder>> _tradeOrders = new Dictionary<string, List<ECEconomicEventTradeOrder>>();

		public void RemoveTradeOrders(List<ECEconomicEventTradeOrder> tradeOrders)
        {
            lock (_locker)
            {
                // List.Remove drops only the first equal entry, so an order added twice needs two
                // removals.
                foreach (ECEconomicEventTradeOrder tradeOrder in tradeOrders)
                {
                    activeTradeOrders.Remove(tradeOrder);
                }
            }
        }

        public void RemoveTradeOrders(ECEconomicEventTradeOrder tradeOrder)
        {
            lock (_locker)
            {
                activeTradeOrders.Remove(tradeOrder);
            }
        }

        public void RemoveTradeOrder(string symbol, string eventIdUnique, string BrokerID)
        {
            lock (_locker)
            {
                // Only the first order matching all three keys is removed; any further matches
                // stay.
                ECEconomicEventTradeOrder tradeOrder = activeTradeOrders.FirstOrDefault(a => a.Symbol==symbol && a.EventIDUnique == eventIdUnique && a.BrokerID == BrokerID);
                if (tradeOrder != null)
                    activeTradeOrders.Remove(tradeOrder);
            }
        }

        public void AddTradeOrders(List<ECEconomicEventTradeOrder> tradeOrders)
        {
            lock (_locker)
            {
                // Nothing is deduplicated, so adding an order already held keeps both copies.
                activeTradeOrders.AddRange(tradeOrders);
            }
        }


        public void AddTradeOrder(ECEconomicEventTradeOrder tradeOrder)
        {
            lock (_locker)
            {
                activeTradeOrders.Add(tradeOrder);
            }
        }

        public List<ECEconomicEventTradeOrder> GetActivEventOrders(string symbol = null)
        {
            // A null or empty symbol returns every order instead of filtering.
            if (string.IsNullOrEmpty(symbol))
            {
                lock (_locker)
                    return activeTradeOrders.ToList();
            }
            lock (_locker)
                return activeTradeOrders.Where(a => a.Symbol == symbol).ToList();
        }

        /// <summary>
        /// Guards activeTradeOrders; every method touching the list locks it.
        /// </summary>
        private object _locker = new object();
        private readonly List<ECEconomicEventTradeOrder> activeTradeOrders = new List<ECEconomicEventTradeOrder>();
        #endregion
    }
}
