/*
 * Extension helpers over the FXCM table manager and request factory. The three row enumerators
 * yield order, trade and closed trade rows while table updates are locked, so the rows keep a
 * steady count during iteration. The order request helper retries creation for a short time when
 * the instrument is not yet tradable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using fxcore2;

namespace LORRIRIA.FXCM
{
    public static class O2GTableHelper
    {
        /// <summary>
        /// The iterator is lazy: the table lookup and lockUpdates run only on the first MoveNext,
        /// and unlockUpdates runs when iteration ends or the enumerator is disposed, as foreach
        /// does. An enumerator that is abandoned early and never disposed leaves updates locked.
        /// </summary>
        public static IEnumerable<O2GOrderTableRow> Orders(this O2GTableManager manager)
        {
            var orders = (O2GOrdersTable)manager.getTable(O2GTableType.Orders);
            manager.lockUpdates();
            try
            {
                for (int i = 0; i < orders.Count; i++)
                {
                    yield return orders.getRow(i);
                }
            }
            finally
            {
                manager.unlockUpdates();
            }
        }

        /// <summary>
        /// Same locked, lazy iteration as Orders, over the trades table.
        /// </summary>
        public static IEnumerable<O2GTradeTableRow> Trades(this O2GTableManager manager)
        {
            var trades = (O2GTradesTable) manager.getTable(O2GTableType.Trades);
            manager.lockUpdates();
            try
            {
                for (int i = 0; i < trades.Count; i++)
                {
                    yield return trades.getRow(i);
                }
            }
            finally
            {
                manager.unlockUpdates();
            }
        }

        /// <summary>
        /// Same locked, lazy iteration as Orders, over the closed trades table.
        /// </summary>
        public static IEnumerable<O2GClosedTradeRow> ClosedTrades(this O2GTableManager manager)
        {
            var closedTrades = (O2GClosedTradesTable)manager.getTable(O2GTableType.ClosedTrades);
            manager.lockUpdates();
            try
            {
                for (int i = 0; i < closedTrades.Count; i++)
                {
                    yield return closedTrades.getRow(i);
                }
            }
            finally
            {
                manager.unlockUpdates();
            }
        }

        /// <summary>
        /// Tries up to 15 times. Only the "not available for trading" error is retried, with a 200
        /// ms sleep between tries, so the total wait is at most about 3 s. Any other error stops at
        /// once, and both paths end by throwing with the last error text.
        /// </summary>
        public static O2GRequest createAndCheckOrderRequest(this O2GRequestFactory factory, O2GValueMap valueMap)
        {
            var attempt = 15;
            O2GRequest request = null;
            string lastError = null;
            // The post-decrement runs the body exactly 15 times; the attempt count printed inside
            // goes 14, 13, … 0.
            while ((attempt--) > 0)
            {
                request = factory.createOrderRequest(valueMap);
                if (request != null)
                {
                    return request;
                }
                lastError = factory.getLastError();
                if (lastError == "Instrument is not available for trading.")
                {
                    Thread.Sleep(200);
                    Console.WriteLine("Warning: Instrument is not available for trading, try skip: " + attempt);
                
                    continue;
                }
                break;
            }
            throw new Exception(lastError);
        }
    }
}
