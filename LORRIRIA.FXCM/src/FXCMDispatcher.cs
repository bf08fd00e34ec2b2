using System;
using System.Collections.Generic;
using fxcore2;
using LORRIRIA.Interfaces;

namespace LORRIRIA.FXCM
{
    /// <summary>
    /// Runs the dispatcher family over a logged-in session whose table manager is in use: it hands
    /// the session's responses and failures to the dispatchers, subscribes the table dispatchers to
    /// their tables, and passes on what they report.
    /// </summary>
    public class FXCMDispatcher : IO2GResponseListener
    {
        private readonly HistoryDispatcher _historyDispatcher;
        private readonly QuoteDispatcher _quoteDispatcher;
        private readonly List<DispatcherBase> _dispatchers;

        public FXCMDispatcher(O2GSession session)
        {
            _historyDispatcher = new HistoryDispatcher(this, session);
            _quoteDispatcher = new QuoteDispatcher(this, session);
            _dispatchers = new List<DispatcherBase> { _historyDispatcher, _quoteDispatcher };
            var tableManager = session.getTableManager();
            Listen(tableManager, O2GTableType.Accounts, new AccountDispatcher(this, session));
            Listen(tableManager, O2GTableType.Summary, new SummaryDispatcher(this, session));
            Listen(tableManager, O2GTableType.Messages, new MessagesDispatcher(this, session));
            session.subscribeResponse(this);
        }

        /// <summary>The account as last reported.</summary>
        public O2GAccountTableRow Account { get; private set; }

        public event EventHandler<EventArgs<O2GOfferRow>> QuoteReceived;

        /// <summary>Raised once per GetHistory that returned a non-empty id, and for a failed send.</summary>
        public event EventHandler<BarEventArgs> HistoryReceived;

        /// <summary>
        /// Asks for the last barsAmount bars; they come with HistoryReceived under the returned id.
        /// </summary>
        public Guid GetHistory(string symbol, uint barsAmount, FXCMTimeFrame timeFrame, bool isIncludeWeekends = true)
        {
            return _historyDispatcher.GetHistory(symbol, barsAmount, timeFrame, isIncludeWeekends);
        }

        private void Listen(O2GTableManager tableManager, O2GTableType tableType, DispatcherBaseTableListener dispatcher)
        {
            _dispatchers.Add(dispatcher);
            tableManager.getTable(tableType).subscribeUpdate(dispatcher);
        }

        /// <summary>A null row (one that could not be read) leaves Account as it was.</summary>
        internal void OnAccountInfoCallback(O2GAccountTableRow row)
        {
            if (row != null)
            {
                Account = row;
            }
        }

        internal void OnQuoteCallback(O2GOfferRow row)
        {
            var handler = QuoteReceived;
            if (handler != null)
            {
                handler(this, new EventArgs<O2GOfferRow>(row));
            }
        }

        internal void OnHistoryCallback(Guid id, List<Bar> bars, string error)
        {
            var handler = HistoryReceived;
            if (handler != null)
            {
                handler(this, new BarEventArgs { RequestId = id, Bars = bars, Error = error });
            }
        }

        public void onRequestCompleted(string requestId, O2GResponse response)
        {
            if (response.Type == O2GResponseType.MarketDataSnapshot)
            {
                _historyDispatcher.ProcessResponse(requestId, response);
            }
        }

        /// <summary>The first dispatcher that owns the request handles the failure.</summary>
        public void onRequestFailed(string requestId, string error)
        {
            foreach (var dispatcher in _dispatchers)
            {
                if (dispatcher.ProcessRequestFailure(requestId, error))
                {
                    break;
                }
            }
        }

        public void onTablesUpdates(O2GResponse data)
        {
            if (data.Type == O2GResponseType.TablesUpdates || data.Type == O2GResponseType.GetOffers)
            {
                _quoteDispatcher.ProcessResponse(data);
            }
        }
    }
}
