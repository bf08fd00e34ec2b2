/*
 * Watches the session's summary table and reacts to row adds, changes, deletes and status changes.
 * It also checks the table once when it is built. Each check only reads the row count and logs, so
 * nothing is forwarded.
 */
using fxcore2;
using NLog;

namespace LORRIRIA.FXCM
{
    internal class SummaryDispatcher : DispatcherBaseTableListener
    {
        #region Properties and Field

        private readonly O2GSummaryTable _summaryTable;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        public SummaryDispatcher(FXCMDispatcher dispatcher, O2GSession session)
            : base(dispatcher, session)
        {
            // The cast yields null if the table lookup returns something else. In that case the
            // constructor returns before the first check.
            _summaryTable = GetTable(_logger, O2GTableType.Summary) as O2GSummaryTable;
            if (_summaryTable == null)
            {
                return;
            }
            ProcessAndSendUpdatedData();
        }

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
        /// Unlike the messages dispatcher, every status value triggers a check, not only Refreshed.
        /// </summary>
        public override void onStatusChanged(O2GTableStatus status)
        {
            ProcessAndSendUpdatedData();
        }

        /// <summary>
        /// Only logs when the summary table has at least one row; the data itself is not read.
        /// </summary>
        private void ProcessAndSendUpdatedData()
        {
            if (_summaryTable.Count > 0)
            {
                _logger.Info("Messages table contains some messages. Not implemented");
            }
        }
    }
}
