/*
 * Loads the session's accounts table once at construction and passes each row to the owning
 * dispatcher's account callback. As a table listener, it then re-sends the whole table whenever a
 * row is added, changed or deleted, or the table is refreshed.
 */
using System;
using fxcore2;
using NLog;

namespace LORRIRIA.FXCM
{
	internal class AccountDispatcher
		: DispatcherBaseTableListener
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private readonly O2GAccountsTable _accountsTable;

		internal AccountDispatcher(FXCMDispatcher dispatcher, O2GSession session)
			: base(dispatcher, session)
		{
			// GetTable gives null when the table manager is missing, not yet loaded, or has no
			// such table; the constructor then returns without sending any rows.
			_accountsTable = GetTable(_logger, O2GTableType.Accounts) as O2GAccountsTable;

			if (_accountsTable == null)
			{
				return;
			}

			for (var i = 0; i < _accountsTable.Count; i++)
			{
				O2GAccountTableRow row = null;
				try
				{
					row = _accountsTable.getRow(i);
				}
				catch (Exception ex)
				{
					_logger.Error("Failed to obtain row: " + ex);
				}

				_FxcmDispatcher.OnAccountInfoCallback(row);
			}
		}

		#region Overrides 

		internal override bool ProcessRequestFailure(string requestId, string errorMsg)
		{
			return false;
		}

		public override void onAdded(String rowID, O2GRow rowData)
		{
			ProcessAndSendUpdatedData();
		}

		public override void onChanged(String rowID, O2GRow rowData)
		{
			ProcessAndSendUpdatedData();
		}

		public override void onDeleted(String rowID, O2GRow rowData)
		{
			ProcessAndSendUpdatedData();
		}

		public override void onStatusChanged(O2GTableStatus status)
		{
			switch (status)
			{
				// Only the Refreshed status triggers a resend; every other status is ignored.
				case O2GTableStatus.Refreshed:
					ProcessAndSendUpdatedData();
					break;
			}
		}

		/// <summary>
		/// Walks the table by index and sends every row, so a change to one account still produces
		/// a callback for each account in the table.
		/// </summary>
		private void ProcessAndSendUpdatedData()
		{
			for (var i = 0; i < _accountsTable.Count; i++)
			{
				O2GAccountTableRow row = null;
				try
				{
					row = _accountsTable.getRow(i);
				}
				catch (Exception ex)
				{
					_logger.Error("Failed to obtain row: " + ex);
				}

				_FxcmDispatcher.OnAccountInfoCallback(row);
			}
		}

		#endregion
	}
}
