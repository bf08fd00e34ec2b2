/*
 * Shared bases for the dispatchers, each holding the session and the owning FXCMDispatcher and
 * required to implement ProcessRequestFailure. The table-listener variant makes the four fxcore2
 * table callbacks abstract and offers a helper that fetches a table only after the table manager
 * reports TablesLoaded.
 */
using System;
using fxcore2;
using NLog;

namespace LORRIRIA.FXCM
{
	internal abstract class DispatcherBase
	{
		protected readonly O2GSession _session;
		protected readonly FXCMDispatcher _FxcmDispatcher;

		internal abstract bool ProcessRequestFailure(string requestId, string errorMsg);

		internal DispatcherBase(FXCMDispatcher dispatcher, O2GSession session)
		{
			_FxcmDispatcher = dispatcher;
			_session = session;
		}
	}

	internal abstract class DispatcherBaseTableListener : DispatcherBase, IO2GTableListener
	{
		#region Overrides 

		public abstract void onAdded(String rowID, O2GRow rowData);

		public abstract void onChanged(String rowID, O2GRow rowData);

		public abstract void onDeleted(String rowID, O2GRow rowData);

		public abstract void onStatusChanged(O2GTableStatus status);

		#endregion

		internal DispatcherBaseTableListener(FXCMDispatcher dispatcher, O2GSession session)
			: base(dispatcher, session)
		{
		}

		/// <summary>
		/// Logs a warning and returns null when the manager is absent or its status is not
		/// TablesLoaded, so callers must check the result for null.
		/// </summary>
		protected O2GTable GetTable(Logger logger, O2GTableType tableType)
		{
			var tableManager = _session.getTableManager();
			if (tableManager == null)
			{
				logger.Warn("Table manager == null");
				return null;
			}

			if (tableManager.getStatus() != O2GTableManagerStatus.TablesLoaded)
			{
				logger.Warn("Table manager status is not 'TablesLoaded'");
				return null;
			}

			var pricesTable = tableManager.getTable(tableType);
			if (pricesTable == null)
			{
				logger.Warn("Failed to get table");
			}
			return pricesTable;
		}
	}
}
