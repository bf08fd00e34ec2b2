using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using fxcore2;

namespace LORRIRIA.FXCM
{
    /// <summary>
    /// A wait for the server's answer to an order request, as FXCMBroker's table handlers see it
    /// arrive.
    /// </summary>
    internal interface IWaitResponse
    {
        /// <summary>False when the answer did not come within the timeout.</summary>
        bool WaitResponse(TimeSpan timeout);

        void Cleanup();

        /// <summary>The server's reason when the request failed; null otherwise.</summary>
        string Error { get; }

        /// <summary>The row the request produced: a trade for a market order, an order otherwise.</summary>
        O2GRow Row { get; }
    }

    /// <summary>
    /// Ends when the answer is complete or the request failed. Cleanup releases the wait, so it
    /// comes after the watch is taken out of the lists the handlers search.
    /// </summary>
    internal abstract class ResponseWatch
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        public string Error { get; private set; }

        public bool WaitResponse(TimeSpan timeout)
        {
            return _done.WaitOne(timeout);
        }

        public void SetError(string error)
        {
            Error = error;
            _done.Set();
        }

        public void Cleanup()
        {
            _done.Close();
        }

        protected void Complete()
        {
            _done.Set();
        }
    }

    /// <summary>
    /// The answer to an opening order: its row, then the take-profit and stop-loss it asked for.
    /// </summary>
    internal abstract class WaitOpenResponse : ResponseWatch, IWaitResponse
    {
        private readonly bool _hasTp;
        private readonly bool _hasSl;
        private bool _tpCome;
        private bool _slCome;

        protected WaitOpenResponse(bool hasTp, bool hasSl)
        {
            _hasTp = hasTp;
            _hasSl = hasSl;
        }

        public O2GRow Row { get; private set; }

        public void SetTp()
        {
            _tpCome = true;
            Check();
        }

        public void SetSl()
        {
            _slCome = true;
            Check();
        }

        protected void SetRow(O2GRow row)
        {
            Row = row;
            Check();
        }

        private void Check()
        {
            if (Row != null && (_tpCome || !_hasTp) && (_slCome || !_hasSl))
            {
                Complete();
            }
        }
    }

    /// <summary>Waits for the entry order that an OrderSend request creates.</summary>
    internal class WaitOpenOrderResponse : WaitOpenResponse
    {
        public WaitOpenOrderResponse(string requestId, bool hasTp, bool hasSl)
            : base(hasTp, hasSl)
        {
            Id = requestId;
        }

        public string Id { get; private set; }

        public string OrderId { get; private set; }

        public void SetResponse(O2GOrderTableRow row)
        {
            OrderId = row.OrderID;
            SetRow(row);
        }

        public void SetTp(O2GOrderTableRow row)
        {
            SetRow(row);
            SetTp();
        }

        public void SetSl(O2GOrderTableRow row)
        {
            SetRow(row);
            SetSl();
        }
    }

    /// <summary>Waits for the trade that a market OrderSend request opens.</summary>
    internal class WaitOpenTradeResponse : WaitOpenResponse
    {
        public WaitOpenTradeResponse(string requestId, bool hasTp, bool hasSl)
            : base(hasTp, hasSl)
        {
            RequestId = requestId;
        }

        public string RequestId { get; private set; }

        public string TradeId { get; private set; }

        public bool DoesMainOrderCome
        {
            get { return Row != null; }
        }

        public void SetResponse(O2GTradeTableRow row)
        {
            TradeId = row.TradeID;
            SetRow(row);
        }
    }

    /// <summary>Waits until the trade has left the trades table and reached the closed trades.</summary>
    internal class WaitCloseTrade : ResponseWatch
    {
        private bool _deleted;
        private bool _closed;

        public WaitCloseTrade(string tradeId, string requestId)
        {
            TradeId = tradeId;
            CloseOrderRequestId = requestId;
        }

        public string TradeId { get; private set; }

        public string CloseOrderRequestId { get; private set; }

        public void SetDeleteFromTradesTable()
        {
            _deleted = true;
            Check();
        }

        public void SetAddToClosedTradesTable()
        {
            _closed = true;
            Check();
        }

        private void Check()
        {
            if (_deleted && _closed)
            {
                Complete();
            }
        }
    }

    /// <summary>Waits until the pending order has left the orders table.</summary>
    internal class WaitDeletePendingOrder : ResponseWatch
    {
        public WaitDeletePendingOrder(string requestId, string orderId)
        {
            Id = requestId;
            OrderId = orderId;
        }

        public string Id { get; private set; }

        public string OrderId { get; private set; }

        public void SetResponse()
        {
            Complete();
        }
    }

    internal enum ModifyItem
    {
        Rate,
        SL,
        TP
    }

    /// <summary>One request of an OrderModify and the value the row must show once it is done.</summary>
    internal class ModifyUnit : ResponseWatch
    {
        public ModifyUnit(ModifyItem item, O2GRequest request, double newValue)
        {
            Item = item;
            Request = request;
            NewValue = newValue;
        }

        public ModifyItem Item { get; private set; }

        public O2GRequest Request { get; private set; }

        public double NewValue { get; private set; }

        public void SetResponse()
        {
            Complete();
        }
    }

    /// <summary>Waits until every unit of an OrderModify is done or failed.</summary>
    internal class WaitModifyOrderResponse
    {
        public WaitModifyOrderResponse(List<ModifyUnit> modifyUnits, string mainOrderId, string tradeId)
        {
            ModifyUnits = modifyUnits;
            MainOrderId = mainOrderId;
            TradeId = tradeId;
        }

        public List<ModifyUnit> ModifyUnits { get; private set; }

        public string MainOrderId { get; private set; }

        public string TradeId { get; private set; }

        /// <summary>The timeout covers all the units together.</summary>
        public bool WaitResponse(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            return ModifyUnits.All(unit => unit.WaitResponse(TimeSpan.FromTicks(Math.Max(0, (deadline - DateTime.UtcNow).Ticks))));
        }

        public void Cleanup()
        {
            ModifyUnits.ForEach(unit => unit.Cleanup());
        }
    }
}
