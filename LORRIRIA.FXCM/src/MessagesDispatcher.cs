/*
 * Watches the session's messages table and reacts to row adds, changes, deletes and table
 * refreshes. Each event leads to a check of the row count, which is only logged; nothing is
 * forwarded to the main dispatcher.
 */
using NLog;
using fxcore2;

namespace LORRIRIA.FXCM
{
    internal class MessagesDispatcher : DispatcherBaseTableListener
    {

        #region Properties and Fields

        private readonly O2GMessagesTable _messagesTable;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        public MessagesDispatcher(FXCMDispatcher dispatcher, O2GSession session)
            : base(dispatcher, session)
        {
            // The "as" cast leaves the field null if GetTable returns something that is not a
            // messages table.
            _messagesTable = GetTable(_logger, O2GTableType.Messages) 
                as O2GMessagesTable;
        }

        /// <summary>
        /// Returns false for every request id, so no failed request is ever claimed here.
        /// </summary>
        internal override bool ProcessRequestFailure(string requestId, string errorMsg)
        {
            return false;
        }

        public override void onAdded(string rowID, O2GRow rowData)
        {
            ProcessAndSendUpdatedData();
        }

        public override void onChanged(string rowID, O2GRow rowData)
        {
            ProcessAndSendUpdatedData();
        }

        public override void onDeleted(string rowID, O2GRow rowData)
        {
            ProcessAndSendUpdatedData();
        }

        /// <summary>
        /// Unlike the row events, only the Refreshed status triggers a check; other status changes
        /// are ignored.
        /// </summary>
        public override void onStatusChanged(O2GTableStatus status)
        {
            if (status == O2GTableStatus.Refreshed)
            {
                ProcessAndSendUpdatedData();
            }
        }

        /// <summary>
        /// Reads only the row count and writes one info line when it is non-zero.
        /// </summary>
        private void ProcessAndSendUpdatedData()
        {
            if (_messagesTable.Count > 0)
            {
                _logger.Info("Messages table contains some messages. Not implemented");
            }
        }
    }
}
