// Stand-in for the tables of FXCM's ForexConnect API (fxcore2). A session's table manager holds
// the tables of the account it logged in to; every session of that account shares the rows, and a
// change raises its events on the session whose request made it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace fxcore2
{
    public enum O2GTableType
    {
        Offers,
        Accounts,
        Orders,
        Trades,
        ClosedTrades,
        Summary,
        Messages
    }

    public enum O2GTableStatus
    {
        Refreshed
    }

    public enum O2GTableManagerStatus
    {
        TablesLoading,
        TablesLoaded,
        TablesLoadFailed
    }

    public enum O2GTableManagerMode
    {
        Yes
    }

    public interface IO2GTableListener
    {
        void onAdded(string rowID, O2GRow rowData);
        void onChanged(string rowID, O2GRow rowData);
        void onDeleted(string rowID, O2GRow rowData);
        void onStatusChanged(O2GTableStatus status);
    }

    public class RowEventArgs : EventArgs
    {
        internal RowEventArgs(O2GRow row)
        {
            RowData = row;
        }

        public O2GRow RowData { get; private set; }
    }

    public abstract class O2GTable
    {
        private readonly List<IO2GTableListener> _listeners = new List<IO2GTableListener>();

        /// <summary>
        /// Takes only the listener, which then hears every add, change and delete in the table.
        /// ForexConnect's subscribeUpdate also takes an O2GTableUpdateType and calls the listener
        /// for that kind of update only.
        /// </summary>
        public void subscribeUpdate(IO2GTableListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        protected void Notify(Action<IO2GTableListener> call)
        {
            IO2GTableListener[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners)
            {
                call(listener);
            }
        }
    }

    public abstract class O2GTable<TRow> : O2GTable where TRow : O2GRow
    {
        private readonly object _sync;
        private readonly List<TRow> _rows;

        internal O2GTable(object sync, List<TRow> rows)
        {
            _sync = sync;
            _rows = rows;
        }

        public event EventHandler<RowEventArgs> RowAdded;
        public event EventHandler<RowEventArgs> RowChanged;
        public event EventHandler<RowEventArgs> RowDeleted;

        public int Count
        {
            get { lock (_sync) return _rows.Count; }
        }

        public TRow getRow(int index)
        {
            lock (_sync) return _rows[index];
        }

        internal TRow Find(Func<TRow, bool> match)
        {
            lock (_sync) return _rows.FirstOrDefault(match);
        }

        internal List<TRow> FindAll(Func<TRow, bool> match)
        {
            lock (_sync) return _rows.Where(match).ToList();
        }

        /// <summary>Adds the row, dropping the oldest rows beyond keep.</summary>
        internal void Add(TRow row, int keep = int.MaxValue)
        {
            lock (_sync)
            {
                _rows.Add(row);
                _rows.RemoveRange(0, Math.Max(0, _rows.Count - keep));
            }
            Raise(RowAdded, row, listener => listener.onAdded(row.RowID, row));
        }

        internal void Change(TRow row)
        {
            Raise(RowChanged, row, listener => listener.onChanged(row.RowID, row));
        }

        internal void Delete(TRow row)
        {
            lock (_sync)
            {
                _rows.Remove(row);
            }
            Raise(RowDeleted, row, listener => listener.onDeleted(row.RowID, row));
        }

        private void Raise(EventHandler<RowEventArgs> handler, TRow row, Action<IO2GTableListener> call)
        {
            if (handler != null)
            {
                handler(this, new RowEventArgs(row));
            }
            Notify(call);
        }
    }

    public class O2GAccountsTable : O2GTable<O2GAccountTableRow>
    {
        internal O2GAccountsTable(object sync, List<O2GAccountTableRow> rows) : base(sync, rows)
        {
        }
    }

    public class O2GOrdersTable : O2GTable<O2GOrderTableRow>
    {
        internal O2GOrdersTable(object sync, List<O2GOrderTableRow> rows) : base(sync, rows)
        {
        }
    }

    public class O2GTradesTable : O2GTable<O2GTradeTableRow>
    {
        internal O2GTradesTable(object sync, List<O2GTradeTableRow> rows) : base(sync, rows)
        {
        }
    }

    public class O2GClosedTradesTable : O2GTable<O2GClosedTradeRow>
    {
        internal O2GClosedTradesTable(object sync, List<O2GClosedTradeRow> rows) : base(sync, rows)
        {
        }
    }

    /// <summary>Stays empty here: the server keeps no per-instrument summary.</summary>
    public class O2GSummaryTable : O2GTable<O2GRow>
    {
        internal O2GSummaryTable(object sync) : base(sync, new List<O2GRow>())
        {
        }
    }

    /// <summary>Stays empty here: the server sends no messages.</summary>
    public class O2GMessagesTable : O2GTable<O2GRow>
    {
        internal O2GMessagesTable(object sync) : base(sync, new List<O2GRow>())
        {
        }
    }

    /// <summary>The tables of the logged-in account; they are loaded by the time login succeeds.</summary>
    public class O2GTableManager
    {
        private readonly ServerAccount _account;
        internal readonly O2GAccountsTable Accounts;
        internal readonly O2GOrdersTable Orders;
        internal readonly O2GTradesTable Trades;
        internal readonly O2GClosedTradesTable ClosedTrades;
        private readonly Dictionary<O2GTableType, O2GTable> _tables;

        internal O2GTableManager(ServerAccount account)
        {
            _account = account;
            Accounts = new O2GAccountsTable(account, account.Accounts);
            Orders = new O2GOrdersTable(account, account.Orders);
            Trades = new O2GTradesTable(account, account.Trades);
            ClosedTrades = new O2GClosedTradesTable(account, account.ClosedTrades);
            _tables = new Dictionary<O2GTableType, O2GTable>
            {
                { O2GTableType.Accounts, Accounts },
                { O2GTableType.Orders, Orders },
                { O2GTableType.Trades, Trades },
                { O2GTableType.ClosedTrades, ClosedTrades },
                { O2GTableType.Summary, new O2GSummaryTable(account) },
                { O2GTableType.Messages, new O2GMessagesTable(account) }
            };
        }

        /// <summary>
        /// Always TablesLoaded in this stub, as the rows are in place before login returns;
        /// ForexConnect reports TablesLoading until its tables have finished loading.
        /// </summary>
        public O2GTableManagerStatus getStatus()
        {
            return O2GTableManagerStatus.TablesLoaded;
        }

        /// <summary>Null for the offers, which come with the login rules and the table updates.</summary>
        public O2GTable getTable(O2GTableType type)
        {
            O2GTable table;
            _tables.TryGetValue(type, out table);
            return table;
        }

        /// <summary>Holds back the server's changes to the account's rows until unlockUpdates.</summary>
        public void lockUpdates()
        {
            Monitor.Enter(_account);
        }

        public void unlockUpdates()
        {
            Monitor.Exit(_account);
        }
    }
}
