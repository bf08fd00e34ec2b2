/*
 * Implements both the broker and connector interfaces with no connection behind them. Read-only
 * properties report empty strings, false or newly created empty lists, and every order action
 * fails with the same fixed message. No event declared here is ever raised, and no callback passed
 * in is ever invoked. The only stored state is the two auto-properties near the end. Callers can
 * treat it as a broker that stays disconnected, except that GetLoginControl throws.
 */
using System;
using System.Collections.Generic;
namespace EmptyBroker
{
    public class EmptyBroker : LORRIRIA.Interfaces.IBroker, LORRIRIA.Interfaces.IConnector
    {
        public string Name
        {
            get
            {
                return string.Empty;
            }
        }

        public string ID
        {
            get
            {
                return string.Empty;
            }
        }

        public string LoginMain()
        {
            return string.Empty;
        }

        public bool LoginAdditional(string credentials)
        {
            return false;
        }

        public void Logout()
        { }

        /// <summary>
        /// A new list is built on every read, so items a caller adds to it are lost and the next
        /// read is empty again.
        /// </summary>
        public List<LORRIRIA.Interfaces.AccountParams> Accounts
        {
            get
            {
                return new List<LORRIRIA.Interfaces.AccountParams>();
            }
        }

        /// <summary>
        /// This is the one member that throws, so code showing a login UI must not call it on this
        /// broker.
        /// </summary>
        public System.Windows.Controls.UserControl GetLoginControl()
        {
            throw new NotImplementedException();
        }

        public List<string> AllowedSymbols
        {
            get
            {
                return new List<string>();
            }
        }

        public List<LORRIRIA.Interfaces.Order> Orders
        {
            get
            {
                return new List<LORRIRIA.Interfaces.Order>();
            }
        }

        /// <summary>
        /// Handlers attached to any of this class's events never run, since nothing here raises
        /// them.
        /// </summary>
        public event EventHandler<LORRIRIA.Interfaces.AccountInfoEventArgs> AccountUpdateNeaded;

        public event EventHandler<LORRIRIA.Interfaces.SymbolUpdateNeadedEventArgs> SymbolUpdateNeeded;

        public bool IsConnected
        {
            get { return false; }
        }

        public event EventHandler<LORRIRIA.Interfaces.OrderUpdateEventArgs> OrderUpdate;

        public event EventHandler<EventArgs> OrderCollectionChenged;

        public event EventHandler<LORRIRIA.Interfaces.ConnectionsChangedEventArgs> ConnectionsCollectionChenged;

        /// <summary>
        /// The account is never read, so any argument, null included, yields false.
        /// </summary>
        public bool Login(LORRIRIA.Interfaces.AccountParams account)
        {
            return false;
        }

        public void Logout(LORRIRIA.Interfaces.AccountParams account)
        {}

        public void SetDefaultConnection(LORRIRIA.Interfaces.AccountParams account)
        {}

        /// <summary>
        /// The order is handed back inside the result along with the message and a false success
        /// flag; the next three methods build the same result.
        /// </summary>
        public LORRIRIA.Interfaces.ActionResult PlaceOrder(LORRIRIA.Interfaces.Order order)
        {
            return new LORRIRIA.Interfaces.ActionResult(order, "Traiding is disabled.", false, String.Empty);
        }

        public LORRIRIA.Interfaces.ActionResult ModifyOrder(LORRIRIA.Interfaces.Order order)
        {
            return new LORRIRIA.Interfaces.ActionResult(order, "Traiding is disabled.", false, String.Empty);
        }

        public LORRIRIA.Interfaces.ActionResult CloseOrder(LORRIRIA.Interfaces.Order order)
        {
            return new LORRIRIA.Interfaces.ActionResult(order, "Traiding is disabled.", false, String.Empty);
        }

        public LORRIRIA.Interfaces.ActionResult DeleteOrder(LORRIRIA.Interfaces.Order order)
        {
            return new LORRIRIA.Interfaces.ActionResult(order, "Traiding is disabled.", false, String.Empty);
        }

        /// <summary>
        /// Every ticket gets false, whether or not such a position exists.
        /// </summary>
        public bool ClosePosition(int ticket)
        {
            return false;
        }

        public void ReloadOrders()
        { }

        public void ClearOrdersHistory()
        { }

        public void MakeADeposit(double value, string id)
        {}

        public string User
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Every symbol gets the same params object, built by passing 1 for all five constructor
        /// arguments.
        /// </summary>
        public LORRIRIA.Interfaces.OrderParams GetOrderParams(string symbol)
        {
            return new LORRIRIA.Interfaces.OrderParams(1, 1, 1, 1, 1);
        }

        /// <summary>
        /// The callback is dropped without being invoked, so code that waits for it to report
        /// orders will wait forever.
        /// </summary>
        public void LoadOrdersHistory(LORRIRIA.Interfaces.LoadOrdersCallback callback)
        {}

        public void LoadQuoteHistory(string symbol, LORRIRIA.Interfaces.TimeFrame timeFrame, DateTime from, short count, LORRIRIA.Interfaces.LoadQuoteCallback callback)
        {}

        /// <summary>
        /// A default-constructed QuoteData is returned on every call, whatever the symbol.
        /// </summary>
        public LORRIRIA.Interfaces.QuoteData GetQuote(string symbol)
        {
            return new LORRIRIA.Interfaces.QuoteData();
        }

        public LORRIRIA.Interfaces.QuoteData GetQuote(string symbol, string id)
        {
            return new LORRIRIA.Interfaces.QuoteData();
        }

        /// <summary>
        /// Although the return type allows null, 1 is returned for every symbol.
        /// </summary>
        public double? GetContractSize(string symbol)
        {
            return 1;
        }

        public event EventHandler<LORRIRIA.Interfaces.BrokerJournalEventArgs> BrokerJournal;

        public event EventHandler<EventArgs> BrokerConnected;

        public event EventHandler<EventArgs> BrokerDisconnected;

        /// <summary>
        /// These two are the only writable members, and nothing in this class reads back the stored
        /// values.
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; }

        public DateTime UnixBeginEpocheTime { get; set; }

        /// <summary>
        /// The predicate is never called, so it cannot filter anything and its side effects never
        /// happen.
        /// </summary>
        public System.Collections.Generic.List<LORRIRIA.Interfaces.Order> GetOrders(Func<LORRIRIA.Interfaces.Order, bool> predicate)
        {
            return new List<LORRIRIA.Interfaces.Order>();
        }
    }
}
