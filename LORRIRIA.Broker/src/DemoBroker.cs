/*
 * Simulates a broker in memory: orders are validated, priced from the latest quotes, stored in
 * Orders, and moved to a private history list when closed. Quotes arrive from one or two data
 * feeds through DataFeed_OnQuote, which widens the ask by a random spread, caches the quote, and
 * then calls ProcessOrders to fill pending orders, mark open positions to market and trigger
 * stop-loss or take-profit closes. Each feed is bound to one account, and account balance, profit,
 * equity and margin are recomputed after every order action. Order collections are guarded by
 * _orderLock, quotes by locking _lastQuotes, and subscribers are notified on thread-pool threads,
 * so notifications may arrive after the calling method has returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Broker
{
	/// <summary>
	/// Emulates trading process.
	/// </summary>
	public class DemoBroker : IBroker, IConnector
	{
		/// <summary>
		/// Year used as a "no value" sentinel: UnixBeginEpocheTime builds 1 January of this year as
		/// the "no expiration" marker, and the time-zone conversion leaves any date in this year
		/// untouched.
		/// </summary>
		private int _unixBeginEpoche = 1970;
		/// <summary>
		/// Divisor in CalculateMargin: a forex order of size 1 needs 1 * 100000 / 50 = 2000 margin.
		/// </summary>
		private int _contractSize = 50;
		public const string DemoForexName = "Demo Forex";
		public const string DemoStockName = "Demo Stock";

		/// <summary>
		/// Guards Orders and _historyOrders; _lastQuotes and _quotesLoadCallbacks are locked on
		/// themselves instead.
		/// </summary>
		private readonly object _orderLock = new object();
		private readonly List<Order> _historyOrders = new List<Order>();
		/// <summary>
		/// Latest quote per symbol with the simulated ask already applied, keyed by the symbol
		/// exactly as the feed sent it.
		/// </summary>
		private readonly Dictionary<string, QuoteData> _lastQuotes = new Dictionary<string, QuoteData>();
		/// <summary>
		/// Pending history requests keyed by the id the feed returned from GetHistory, so
		/// DataFeed_OnBars can route the bars back to the right callback and symbol.
		/// </summary>
		private readonly Dictionary<Guid, KeyValuePair<LoadQuoteCallback, ChartSelection>> _quotesLoadCallbacks = new Dictionary<Guid, KeyValuePair<LoadQuoteCallback, ChartSelection>>();
		/// <summary>
		/// Binds each account to the feed that serves it; PlaceOrder, GetOrderParams and
		/// LoadQuoteHistory index this by the account objects in Accounts, so an account must be
		/// registered here before it can trade.
		/// </summary>
		private readonly Dictionary<AccountParams, IDataFeed> _connectionAndFeed = new Dictionary<AccountParams, IDataFeed>();

		/// <summary>
		/// Next ticket number; the first order placed gets 1000.
		/// </summary>
		private int _ticket = 1000;
		/// <summary>
		/// Symbol names from the primary feed only; membership here decides forex treatment in
		/// GetContractSize, GetOrderParams and profit scaling.
		/// </summary>
		private readonly List<string> _forexSymbols = new List<string>();

		private AccountParams _accountA;
		private AccountParams _accountB;
		private IAccountInfo _accountInfo;
		private TimeZoneInfo _timeZone;
		private DateTime _timeForTimeZones;
		private readonly IDataFeed _dataFeed;
		private readonly IDataFeed _additionalDataFeed;
		private EventHandler<AccountInfoEventArgs> _accountUpdateNeeded;
		private EventHandler<SymbolUpdateNeadedEventArgs> _symbolUpdateNeeded;
		private EventHandler<OrderUpdateEventArgs> _orderUpdate;
		private EventHandler<EventArgs> _ordersCollectionChanged;
		private EventHandler<ConnectionsChangedEventArgs> _connectionsCollectionChenged;
		private EventHandler<EventArgs> _brokerConnected;
		private EventHandler<EventArgs> _brokerDisconnected;
		private EventHandler<BrokerJournalEventArgs> _brokerJournal;

		/// <summary>
		/// Instance of IBroker interface.
		/// </summary>
		/// <param name="dataFeed"> </param>
		/// <param name="additionalDataFeed"> </param>
		public DemoBroker(IDataFeed dataFeed, IDataFeed additionalDataFeed)
		{
			// Accounts are created for both feeds but added to Accounts only when their feed is
			// present, so with a null primary feed there is no default account and AllowedSymbols
			// stays null.
			_dataFeed = dataFeed;
			_additionalDataFeed = additionalDataFeed;
			Accounts = new List<AccountParams>();
			_accountA = new AccountParams
						{
							AccountID = 0.ToString(CultureInfo.InvariantCulture),
							IsDefault = true,
							IsConnected = true,
							User = 0.ToString(CultureInfo.InvariantCulture),
							BrokerName = "MT Broker",
							Host = "MT Broker",
							IsActive = true,
							IsManually = true,
							Port = 0,
							Name = "MT Broker",
							Password = string.Empty,
							ServerName = "MT Broker",
							UserName = "MT Broker",
							AccountInfo = new AccountInfo("MT Broker", 0.ToString(CultureInfo.InvariantCulture))
						};

			_accountB = new AccountParams
						{
							AccountID = 1.ToString(CultureInfo.InvariantCulture),
							IsConnected = true,
							User = 1.ToString(CultureInfo.InvariantCulture),
							BrokerName = "MT Broker2",
							Host = "MT Broker2",
							IsActive = true,
							IsManually = true,
							Port = 0,
							Name = "MT Broker2",
							Password = string.Empty,
							ServerName = "MT Broker2",
							UserName = "MT Broker2",
							AccountInfo = new AccountInfo("MT Broker2", 1.ToString(CultureInfo.InvariantCulture))
						};

			// The primary feed becomes the default account, and its symbols define both the forex
			// list and AllowedSymbols.
			if (_dataFeed != null)
			{
				_forexSymbols.AddRange(_dataFeed.AllowedSymbols.Select(x => x.Name));
				_dataFeed.OnQuote += DataFeed_OnQuote;
				_dataFeed.OnBars += DataFeed_OnBars;
				AllowedSymbols = _dataFeed.AllowedSymbols.Select(x => x.Name).ToList();
				_accountA.AccountInfo.AllowedSymbols = AllowedSymbols.ToList();
				_connectionAndFeed.Add(_accountA, dataFeed);
				Accounts.Add(_accountA);
			}

			if (_additionalDataFeed != null)
			{
				// Both feeds report to the same handlers; DataFeed_OnQuote tells them apart by the
				// feed name carried in each quote.
				_additionalDataFeed.OnQuote += DataFeed_OnQuote;
				_additionalDataFeed.OnBars += DataFeed_OnBars;
				// The second account trades the helper's stock list rather than the feed's own
				// symbols, while PlaceOrder still checks symbols against the feed.
				_accountB.AccountInfo.AllowedSymbols = CurrencyHelper.StocksList.ToList();
				_connectionAndFeed.Add(_accountB, additionalDataFeed);
				Accounts.Add(_accountB);
			}

			Name = "Demo Broker";
			IsConnected = true;
			Orders = new List<Order>();
		}

		#region public events

		/// <summary>
		/// Every event uses a lock-free accessor: the handler chain is rebuilt with
		/// Delegate.Combine or Delegate.Remove and swapped in with CompareExchange, retrying
		/// whenever another thread changed the field in between, so concurrent subscribes or
		/// unsubscribes are never lost.
		/// </summary>
		public event EventHandler<AccountInfoEventArgs> AccountUpdateNeaded
		{
			add
			{
				EventHandler<AccountInfoEventArgs> handler = _accountUpdateNeeded;
				EventHandler<AccountInfoEventArgs> current;

				do
				{
					current = handler;
					EventHandler<AccountInfoEventArgs> combined = (EventHandler<AccountInfoEventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _accountUpdateNeeded, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<AccountInfoEventArgs> handler = _accountUpdateNeeded;
				EventHandler<AccountInfoEventArgs> current;

				do
				{
					current = handler;
					EventHandler<AccountInfoEventArgs> remaining = (EventHandler<AccountInfoEventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _accountUpdateNeeded, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Ocurs when quote for symbol received.
		/// Provide info about new quotes for symbol.
		/// </summary>
		public event EventHandler<SymbolUpdateNeadedEventArgs> SymbolUpdateNeeded
		{
			// Same compare-and-swap subscription loop as AccountUpdateNeaded; raised from
			// DataFeed_OnQuote on the feed's thread, not on the thread pool.
			add
			{
				EventHandler<SymbolUpdateNeadedEventArgs> handler = _symbolUpdateNeeded;
				EventHandler<SymbolUpdateNeadedEventArgs> current;

				do
				{
					current = handler;
					EventHandler<SymbolUpdateNeadedEventArgs> combined = (EventHandler<SymbolUpdateNeadedEventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _symbolUpdateNeeded, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<SymbolUpdateNeadedEventArgs> handler = _symbolUpdateNeeded;
				EventHandler<SymbolUpdateNeadedEventArgs> current;

				do
				{
					current = handler;
					EventHandler<SymbolUpdateNeadedEventArgs> remaining = (EventHandler<SymbolUpdateNeadedEventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _symbolUpdateNeeded, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Order update event.
		/// </summary>
		public event EventHandler<OrderUpdateEventArgs> OrderUpdate
		{
			// Same compare-and-swap pattern; raised on thread-pool threads with Opened, Changed,
			// Activated or Closed actions.
			add
			{
				EventHandler<OrderUpdateEventArgs> handler = _orderUpdate;
				EventHandler<OrderUpdateEventArgs> current;

				do
				{
					current = handler;
					EventHandler<OrderUpdateEventArgs> combined = (EventHandler<OrderUpdateEventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _orderUpdate, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<OrderUpdateEventArgs> handler = _orderUpdate;
				EventHandler<OrderUpdateEventArgs> current;

				do
				{
					current = handler;
					EventHandler<OrderUpdateEventArgs> remaining = (EventHandler<OrderUpdateEventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _orderUpdate, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Order collection chenged event.
		/// </summary>
		public event EventHandler<EventArgs> OrderCollectionChenged
		{
			// Same compare-and-swap pattern; raised after orders are added to or removed from
			// Orders.
			add
			{
				EventHandler<EventArgs> handler = _ordersCollectionChanged;
				EventHandler<EventArgs> current;

				do
				{
					current = handler;
					EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _ordersCollectionChanged, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<EventArgs> handler = _ordersCollectionChanged;
				EventHandler<EventArgs> current;

				do
				{
					current = handler;
					EventHandler<EventArgs> remaining = (EventHandler<EventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _ordersCollectionChanged, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Conecctions collection chenged event.
		/// </summary>
		public event EventHandler<ConnectionsChangedEventArgs> ConnectionsCollectionChenged
		{
			// Same compare-and-swap pattern as the other events.
			add
			{
				EventHandler<ConnectionsChangedEventArgs> handler = _connectionsCollectionChenged;
				EventHandler<ConnectionsChangedEventArgs> current;

				do
				{
					current = handler;
					EventHandler<ConnectionsChangedEventArgs> combined = (EventHandler<ConnectionsChangedEventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _connectionsCollectionChenged, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<ConnectionsChangedEventArgs> handler = _connectionsCollectionChenged;
				EventHandler<ConnectionsChangedEventArgs> current;

				do
				{
					current = handler;
					EventHandler<ConnectionsChangedEventArgs> remaining = (EventHandler<ConnectionsChangedEventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _connectionsCollectionChenged, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Event fired when connection established.
		/// Fired only once after connect, won't be fired every quote.
		/// </summary>
		public event EventHandler<EventArgs> BrokerConnected
		{
			// Same compare-and-swap pattern as the other events.
			add
			{
				EventHandler<EventArgs> handler = _brokerConnected;
				EventHandler<EventArgs> current;

				do
				{
					current = handler;
					EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _brokerConnected, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<EventArgs> handler = _brokerConnected;
				EventHandler<EventArgs> current;

				do
				{
					current = handler;
					EventHandler<EventArgs> remaining = (EventHandler<EventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _brokerConnected, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Event fired when connection closed.
		/// </summary>
		public event EventHandler<EventArgs> BrokerDisconnected
		{
			// Same compare-and-swap pattern as the other events.
			add
			{
				EventHandler<EventArgs> handler = _brokerDisconnected;
				EventHandler<EventArgs> current;

				do
				{
					current = handler;
					EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _brokerDisconnected, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<EventArgs> handler = _brokerDisconnected;
				EventHandler<EventArgs> current;

				do
				{
					current = handler;
					EventHandler<EventArgs> remaining = (EventHandler<EventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _brokerDisconnected, remaining, current);
				}

				while (handler != current);
			}
		}

		/// <summary>
		/// Event on brocker opertion completed. Not connected with current session.
		/// </summary>
		public event EventHandler<BrokerJournalEventArgs> BrokerJournal
		{
			// Same compare-and-swap pattern as the other events.
			add
			{
				EventHandler<BrokerJournalEventArgs> handler = _brokerJournal;
				EventHandler<BrokerJournalEventArgs> current;

				do
				{
					current = handler;
					EventHandler<BrokerJournalEventArgs> combined = (EventHandler<BrokerJournalEventArgs>)Delegate.Combine(current, value);
					handler = Interlocked.CompareExchange(ref _brokerJournal, combined, current);
				}

				while (handler != current);
			}
			remove
			{
				EventHandler<BrokerJournalEventArgs> handler = _brokerJournal;
				EventHandler<BrokerJournalEventArgs> current;

				do
				{
					current = handler;
					EventHandler<BrokerJournalEventArgs> remaining = (EventHandler<BrokerJournalEventArgs>)Delegate.Remove(current, value);
					handler = Interlocked.CompareExchange(ref _brokerJournal, remaining, current);
				}

				while (handler != current);
			}
		}
		#endregion

		#region public properties

		/// <summary>
		/// Name of broker instance.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Collection of accounts.
		/// </summary>
		public List<AccountParams> Accounts
		{
			get;
			private set;
		}

		/// <summary>
		/// All available symbols.
		/// </summary>
		public List<string> AllowedSymbols
		{
			get;
			private set;
		}

		/// <summary>
		/// Collection of opened orders.
		/// </summary>
		public List<Order> Orders
		{
			get;
			private set;
		}

		/// <summary>
		/// Id of the default account, which its orders carry as BrokerID.
		/// </summary>
		public string ID
		{
			// Returns "-1" when no account is default, which is the same value PlaceOrder treats
			// as "use the default account".
			get
			{
				var acc = Accounts.FirstOrDefault(x => x.IsDefault);
				return acc != null ? acc.AccountID : (-1).ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Whether connection by broker is established or not.
		/// </summary>
		public bool IsConnected
		{
			get;
			private set;
		}

		/// <summary>
		/// Broker user.
		/// </summary>
		public string User
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns broker timezone.
		/// Broker send all time data based on broker timezone.
		/// For system work must be set to server time zone.
		/// </summary>
		public TimeZoneInfo TimeZone
		{
			get
			{
				return _timeZone;
			}

			// A null zone is ignored. The first assignment only stores the zone; every later one
			// first shifts the times of all current and history orders from the old zone to the
			// new one.
			set
			{
				if (value == null)
				{
					return;
				}

				if (_timeZone != null)
				{
					Lock(_timeZone, value);
				}

				_timeZone = value;
			}
		}

		/// <summary>
		/// Unix time start epoch.
		/// </summary>
		public DateTime UnixBeginEpocheTime
		{
			get
			{
				// 1 January 1970, the value stored in Expiration to mean "no expiration".
				return new DateTime(_unixBeginEpoche, 1, 1);
			}
		}
		#endregion

		/// <summary>
		/// Login to server.
		/// </summary>
		public string LoginMain()
		{
			return string.Empty;
		}

		/// <summary>
		/// Loging to broker.
		/// </summary>
		/// <param name="credentials">credentials.</param>
		/// <returns>Was login to broker sucessful.</returns>
		public bool LoginAdditional(string credentials)
		{
			return false;
		}

		/// <summary>
		/// Log out.
		/// </summary>
		public void Logout()
		{
		}

		/// <summary>
		/// Login emergent account.
		/// </summary>
		/// <param name="account">
		/// Account to connect.
		/// </param>
		/// <returns>
		/// </returns>
		public bool Login(AccountParams account)
		{
			return false;
		}

		/// <summary>
		/// Loggout emergent account.
		/// </summary>
		/// <param name="a"></param>
		public void Logout(AccountParams a)
		{
		}

		/// <summary>
		/// Sets initiate connection.
		/// </summary>
		/// <param name="account">
		/// The account.
		/// </param>
		public void SetDefaultConnection(AccountParams account)
		{
			// Every account's flag is cleared and only the one with a matching AccountID is set,
			// so an unknown id leaves no default account; GetOrderParams then returns null and ID
			// returns "-1".
			foreach (var a in Accounts)
			{
				a.IsDefault = false;
				if (a.AccountID == account.AccountID)
				{
					a.IsDefault = true;
					AllowedSymbols = account.AccountInfo.AllowedSymbols.ToList();
				}
			}
		}

		/// <summary>
		/// Returns control of login to broker screen.
		/// </summary>
		public UserControl GetLoginControl()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Try to place order.
		/// </summary>
		/// <param name="order">
		/// Order for placement.
		/// </param>
		/// <returns>
		/// ActionResult with success and order or error.
		/// </returns>
		public ActionResult PlaceOrder(Order order)
		{
			// A BrokerID of "-1" routes the order to the default account; the checks below run in
			// order: account exists, the symbol is offered by that account's feed, a price can be
			// found, and the OrderID is not already open.
			if (order.BrokerID.Equals((-1).ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
			{
				var acc = Accounts.FirstOrDefault(x => x.IsDefault);
				if (acc != null)
				{
					order.BrokerID = acc.AccountID;
				}
			}

			var connection = Accounts.FirstOrDefault(x => x.AccountID.Equals(order.BrokerID, StringComparison.OrdinalIgnoreCase));
			if (connection == null)
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(3), false, order.BrokerID);
			}

			if (!_connectionAndFeed[connection].AllowedSymbols.Any(x => x.Name.Equals(order.Symbol, StringComparison.OrdinalIgnoreCase)))
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(30), false, connection.AccountID);
			}

			// Market orders take the cached ask for buys and bid for sells; pending orders take
			// their nonzero Rate; with no quote or a zero rate the order is rejected.
			double? price = GetSymbolCurrentPrice(order);

			if (price == null)
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(36), false, connection.AccountID);
			}

			lock (_orderLock)
			{
				if (Orders.Any(x => x.OrderID.Equals(order.OrderID, StringComparison.OrdinalIgnoreCase)))
				{
					return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(1005), false, order.BrokerID);
				}
			}

			// The caller's order is left as it was; only the clone is stored and returned in the
			// result.
			var demoOrder = order.Clone();

			// Interlocked.Increment returns the new value, so subtracting one hands out the value
			// before the increment: 1000, then 1001, and so on.
			demoOrder.Ticket = Interlocked.Increment(ref _ticket) - 1;

			// Pip size comes from the default account's symbol parameters, with 0.00001 when they
			// are unavailable.
			OrderParams initialParams = GetOrderParams(order.Symbol);
			if (initialParams != null)
			{
				demoOrder.PipSize = initialParams.Point;
			}
			else
			{
				demoOrder.PipSize = 0.00001;
			}

			demoOrder.OpenPrice = price.Value;

			demoOrder.OpenTime = DateTime.Now;
			// Expiration is normalised so that both DateTime.MinValue and the 1970 marker mean "no
			// expiration"; ProcessOrders expires only orders whose date is neither.
			demoOrder.Expiration = UnixBeginEpocheTime;
			if (order.Expiration != UnixBeginEpocheTime && order.Expiration != DateTime.MinValue)
			{
				demoOrder.Expiration = order.Expiration;
			}

			SetOwningComponentToOrder(demoOrder);

			lock (_orderLock)
			{
				Orders.Add(demoOrder);
			}

			// Notifications run on the thread pool, so subscribers may see them before or after
			// this method returns.
			ThreadPool.QueueUserWorkItem(w =>
			{
				OnOrderUpdate(new OrderUpdateEventArgs(demoOrder, EUpdateAction.Opened, demoOrder.BrokerID));
				OnOrderCollectionChanged();
			});

			// Only market orders are paid for up front, with OpenPrice * Size: buying 2 at 1.1003
			// lowers the balance by 2.2006. Pending orders are charged when ProcessOrders
			// activates them.
			if (demoOrder.Type == EOrderType.Market)
			{
				connection.AccountInfo.Balance = connection.AccountInfo.Balance - GetCurrentOrderValue(demoOrder);
			}

			// Recomputes profit, equity and margin for every account so the new order is reflected
			// at once.
			ProcessOrders();

			return new ActionResult(demoOrder, string.Empty, true, connection.AccountID);
		}

		/// <summary>
		/// Try to modify order.
		/// </summary>
		/// <param name="order">
		/// Order to modify.
		/// </param>
		/// <returns>
		/// ActionResult with success and order or error.
		/// </returns>
		public ActionResult ModifyOrder(Order order)
		{
			// The stored order is edited in place; the returned result carries that stored
			// instance rather than the caller's copy.
			if (Accounts.FirstOrDefault(x => x.AccountID.Equals(order.BrokerID, StringComparison.OrdinalIgnoreCase)) == null)
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(3), false, order.BrokerID);
			}

			Order original;

			lock (_orderLock)
			{
				original = Orders.FirstOrDefault(x => x.OrderID.Equals(order.OrderID, StringComparison.OrdinalIgnoreCase));
			}

			if (original == null)
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(40), false, order.BrokerID);
			}

			// The same expiration rule as PlaceOrder: MinValue or the 1970 marker both become the
			// marker.
			if (order.Expiration != UnixBeginEpocheTime && order.Expiration != DateTime.MinValue)
			{
				original.Expiration = order.Expiration;
			}
			else
			{
				original.Expiration = UnixBeginEpocheTime;
			}

			original.SL = order.SL;
			original.TP = order.TP;

			// Only pending orders take a new entry price from Rate; a filled market order keeps
			// its OpenPrice.
			if (original.Type != EOrderType.Market)
			{
				original.OpenPrice = order.Rate;
				original.Rate = order.Rate;
			}

			ThreadPool.QueueUserWorkItem(w =>
			{
				OnOrderUpdate(new OrderUpdateEventArgs(
								original,
								EUpdateAction.Changed,
								original.BrokerID));
			});
			ProcessOrders();
			return new ActionResult(original, string.Empty, true, original.BrokerID);
		}

		/// <summary>
		/// Try to close order.
		/// </summary>
		/// <param name="order">
		/// Order to close.
		/// </param>
		/// <returns>
		/// ActionResult with success and order or error.
		/// </returns>
		public ActionResult CloseOrder(Order order)
		{
			// Closing settles against the account named by the caller's BrokerID.
			var connection = Accounts.FirstOrDefault(x => x.AccountID.Equals(order.BrokerID, StringComparison.OrdinalIgnoreCase));
			if (connection == null)
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(3), false, order.BrokerID);
			}

			Order current = null;

			lock (_orderLock)
			{
				current = Orders.FirstOrDefault(x => x.OrderID.Equals(order.OrderID, StringComparison.OrdinalIgnoreCase));

				if (current == null)
				{
					return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(40), false, order.BrokerID);
				}

				if (_historyOrders.Any(x => x.OrderID.Equals(order.OrderID, StringComparison.OrdinalIgnoreCase)))
				{
					return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(1005), false, current.BrokerID);
				}

				// Example: a market order of size 1 opened at 1.1 with profit 5 returns 5 + 1.1 =
				// 6.1 to the balance.
				if (current.Type == EOrderType.Market)
				{
					// Only market orders give their value back with their profit on close; a
					// remainder reopened below pays its own. A pending order never touched the balance.
					connection.AccountInfo.Balance += current.Profit + GetCurrentOrderValue(current);
				}

				current.CloseTime = DateTime.Now;

				// The close price is the CurrentPrice set during the last quote processing, not a
				// fresh quote.
				current.ClosePrice = current.CurrentPrice;
				Orders.Remove(current);
				_historyOrders.Add(current);
			}

			ThreadPool.QueueUserWorkItem(w =>
			{
				OnOrderUpdate(new OrderUpdateEventArgs(
								current,
								EUpdateAction.Closed,
								current.BrokerID));
				OnOrderCollectionChanged();
			});

			//partially close
			if ((decimal)current.Size > (decimal)order.Size)
			{
				Order newOrder = current.Clone();

				newOrder.Size = (double)((decimal)current.Size - (decimal)order.Size);
				// The remainder gets the next ticket number; its OpenPrice and other fields come
				// from the clone of the closed order.
				newOrder.Ticket = _ticket++;
				newOrder.Comment = "Closed from order #" + current.Ticket;

				lock (_orderLock)
				{
					Orders.Add(newOrder);
				}

				// Continuing the example, the 0.7 remainder at 1.1 costs 0.77, so the net balance
				// change is 6.1 - 0.77 = 5.33.
				if (newOrder.Type == EOrderType.Market)
				{
					connection.AccountInfo.Balance = connection.AccountInfo.Balance - GetCurrentOrderValue(newOrder);
				}

				ThreadPool.QueueUserWorkItem(w =>
				{
					OnOrderUpdate(new OrderUpdateEventArgs(
									newOrder,
									EUpdateAction.Opened,
									newOrder.BrokerID));
				});
			}

			ProcessOrders();
			// The result carries the caller's order, not the stored one or the reopened remainder.
			return new ActionResult(order, string.Empty, true, order.BrokerID);
		}

		/// <summary>
		/// Closes the open position with the ticket.
		/// </summary>
		public bool ClosePosition(int ticket)
		{
			// Matches market orders only, so a pending order with this ticket is not closed and
			// false is returned.
			var order = GetOrders(x => x.Ticket == ticket && x.Type == EOrderType.Market).FirstOrDefault();
			return order != null && CloseOrder(order).State;
		}

		/// <summary>
		/// Try to delete opened order.
		/// </summary>
		/// <param name="order">
		/// Order to delete.
		/// </param>
		/// <returns>
		/// ActionResult with success and order or error.
		/// </returns>
		public ActionResult DeleteOrder(Order order)
		{
			// Removes the order without touching the balance or adding it to history, so deleted
			// orders never appear in LoadOrdersHistory.
			if (Accounts.FirstOrDefault(x => x.AccountID.Equals(order.BrokerID, StringComparison.OrdinalIgnoreCase)) == null)
			{
				return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(3), false, order.BrokerID);
			}

			lock (_orderLock)
			{
				var current = Orders.FirstOrDefault(x => x.OrderID.Equals(order.OrderID, StringComparison.OrdinalIgnoreCase));
				if (current == null)
				{
					return new ActionResult(order, BrokerErrorsHelper.GetErrorMessage(40), false, order.BrokerID);
				}

				Orders.Remove(current);
			}

			ThreadPool.QueueUserWorkItem(w =>
			{
				// The Closed notification carries the caller's order object, not the instance that
				// was stored.
				OnOrderUpdate(new OrderUpdateEventArgs(order, EUpdateAction.Closed, order.BrokerID));
			});
			ProcessOrders();
			return new ActionResult(order, string.Empty, true, order.BrokerID);
		}

		/// <summary>
		/// Tells broker to reload active orders.
		/// </summary>
		public void ReloadOrders()
		{
		}

		/// <summary>
		/// Purge orders history.
		/// </summary>
		public void ClearOrdersHistory()
		{
		}

		/// <summary>
		/// Make a deposit.
		/// </summary>
		/// <param name="value">Value to deposit.</param>
		/// <param name="id">Account identifier. If account is emergent.</param>
		public void MakeADeposit(double value, string id)
		{
		}

		/// <summary>
		/// Returns static order params for symbol.
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public OrderParams GetOrderParams(string symbol)
		{
			// Parameters are always read from the default account's feed, whatever account will
			// trade the symbol.
			AccountParams a = Accounts.FirstOrDefault(x => x.IsDefault);
			if (a == null)
			{
				return null;
			}

			// The feed's pip size divided by ten gives the point size; a NaN result means the feed
			// cannot price the symbol.
			double pointSize = _connectionAndFeed[a].GetPipSize(symbol) / 10;

			if (double.IsNaN(pointSize))
			{
				return null;
			}

			// The digit count is the length of 1 / pointSize minus one: a pip of 0.0001 gives a
			// point of 0.00001, 1 / 0.00001 = 100000, six characters, so 5 digits.
			decimal vol = decimal.One / (decimal)pointSize;
			// Symbols outside the primary feed's list use a fixed 0.01 point and 100, giving 2
			// digits.
			if (!_forexSymbols.Contains(symbol))
			{
				vol = 100;
				pointSize = 0.01;
			}

			return new OrderParams(
										0.01,
										10000,
										0.01,
										vol.ToString(CultureInfo.InvariantCulture).Length - 1,
										pointSize);
		}

		#region history data
		/// <summary>
		/// Loads data previously saved while disconnected.
		/// be sure connection with broker is established before calling this method.
		/// </summary>
		/// <param name="callback">
		/// The callback.
		/// </param>
		public void LoadOrdersHistory(LoadOrdersCallback callback)
		{
			// A copy of the history is handed to the callback on a thread-pool thread, so the
			// callback never iterates the list the broker mutates.
			ThreadPool.QueueUserWorkItem(w => callback(_historyOrders.ToList()));
		}

		/// <summary>
		/// Loads quotes history.
		/// </summary>
		/// <param name="symbol">Symbol</param>
		/// <param name="timeFrame">Time frame.</param>
		/// <param name="from">Time when period starts.</param>
		/// <param name="count">Number of quotes to load.</param>
		/// <param name="callback">Callback method to which to pass loaded quotes.</param>
		public void LoadQuoteHistory(string symbol, TimeFrame timeFrame, DateTime from, short count, LoadQuoteCallback callback)
		{
			// History is fetched from the first connected account's feed; without one the callback
			// runs at once, on the caller's thread, with an empty list.
			AccountParams a = Accounts.FirstOrDefault(x => x.IsConnected);
			if (a == null)
			{
				callback(symbol, new List<BarData>());
				return;
			}

			// The request always asks for one-minute bars of the given count; timeFrame and from
			// are not passed on.
			var selection = new ChartSelection
			{
				Symbol = symbol,
				BarsAmount = count,
				Interval = 1,
				Periodicity = EPeriodicity.Minute
			};

// ReSharper disable InconsistentlySynchronizedField
			lock (_quotesLoadCallbacks)
// ReSharper restore InconsistentlySynchronizedField
			{
				// The callback is filed under the request id GetHistory returns, for
				// DataFeed_OnBars to pick up.
				_quotesLoadCallbacks.Add(_connectionAndFeed[a].GetHistory(selection), new KeyValuePair<LoadQuoteCallback, ChartSelection>(callback, selection));
			}
		}
		#endregion

		/// <summary>
		/// Returns last quote for given symbol.
		/// </summary>
		/// <param name="symbol">
		/// </param>
		/// <returns></returns>
		public QuoteData GetQuote(string symbol)
		{
			KeyValuePair<string, QuoteData> q;
			lock (_lastQuotes)
			{
				// Matches keys with CurrencyHelper.AreSymbolsEqual rather than a dictionary
				// lookup; a default pair has a null key, which signals that nothing matched.
				q = _lastQuotes.FirstOrDefault(a => CurrencyHelper.AreSymbolsEqual(a.Key, symbol));
				if (q.Key != null)
				{
					return q.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns last quote for given symbol.
		/// </summary>
		/// <param name="symbol">
		/// </param>
		/// <param name="id"></param>
		/// <returns></returns>
		public QuoteData GetQuote(string symbol, string id)
		{
			// The id is ignored; every account shares one quote cache.
			return GetQuote(symbol);
		}

		/// <summary>
		/// Return symbol's contract size.
		/// </summary>
		/// <param name="symbol">
		/// Symbol to by contract size.
		/// </param>
		/// <returns>
		/// Contract size of the symbol.
		/// </returns>
		public double? GetContractSize(string symbol)
		{
			// Symbols of the primary feed use 100000 per unit and every other symbol uses 10, so
			// the result is never null and callers may use .Value.
			if (_forexSymbols.Contains(symbol))
			{
				return 100000;
			}

			return 10;
		}

		/// <summary>
		/// Returns filtered orders.
		/// </summary>
		/// <param name="predicate">
		/// </param>
		/// <returns></returns>
		public List<Order> GetOrders(Func<Order, bool> predicate)
		{
			lock (_orderLock)
			{
				// Returns a copy taken under the lock, so callers can enumerate it while orders
				// change.
				return Orders.Where(predicate).ToList();
			}
		}

		/// <summary>
		/// Locks.
		/// </summary>
		/// <param name="oldZone">
		/// The old zone.
		/// </param>
		/// <param name="newZone">
		/// The new zone.
		/// </param>
		private void Lock(TimeZoneInfo oldZone, TimeZoneInfo newZone)
		{
			// Rewrites the times of both open and closed orders so every stored time stays in the
			// broker's current zone.
			foreach (var order in Orders)
			{
				this.Lock(oldZone, newZone, order);
			}

			foreach (var order in _historyOrders)
			{
				this.Lock(oldZone, newZone, order);
			}
		}

		/// <summary>
		/// MinValue and any date in 1970 are skipped so the "no value" sentinels survive a zone
		/// change. The kind is forced to Unspecified because TimeZoneInfo.ConvertTime throws when a
		/// Local or Utc kind disagrees with the source zone.
		/// </summary>
		private void Lock(TimeZoneInfo oldZone, TimeZoneInfo newZone, Order demoOrder)
		{
			if (demoOrder == null)
			{
				return;
			}

			if (demoOrder.OpenTime != DateTime.MinValue)
			{
				if (demoOrder.OpenTime.Year != _unixBeginEpoche)
				{
					var orderOpenTimeUnspecified = DateTime.SpecifyKind(demoOrder.OpenTime, DateTimeKind.Unspecified);
					demoOrder.OpenTime = TimeZoneInfo.ConvertTime(orderOpenTimeUnspecified, oldZone, newZone);
				}
			}

			if (demoOrder.CloseTime != DateTime.MinValue)
			{
				if (demoOrder.CloseTime.Year != _unixBeginEpoche)
				{
					DateTime orderCloseTimeUnspecified = DateTime.SpecifyKind(demoOrder.CloseTime, DateTimeKind.Unspecified);
					demoOrder.CloseTime = TimeZoneInfo.ConvertTime(orderCloseTimeUnspecified, oldZone, newZone);
				}
			}

			if (demoOrder.Expiration != DateTime.MinValue)
			{
				if (demoOrder.Expiration.Year != _unixBeginEpoche)
				{
					DateTime orderExpirationUnspecified = DateTime.SpecifyKind(demoOrder.Expiration, DateTimeKind.Unspecified);
					demoOrder.Expiration = TimeZoneInfo.ConvertTime(orderExpirationUnspecified, oldZone, newZone);
				}
			}
		}

		#region handle incoming data

		/// <summary>
		/// Handle incoming data.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062", Justification = "Reviewed. Suppression is OK here."), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201", Justification = "Reviewed. Suppression is OK here.")]
		private void DataFeed_OnQuote(object sender, QuoteEventArgs e)
		{
			// The quote is tied to an account by matching the quote's feed name to a feed's Name;
			// quotes from unknown feeds are dropped entirely.
			var connection = _connectionAndFeed.FirstOrDefault(w => w.Value.Name.Equals(e.Quota.FeedName, StringComparison.InvariantCulture)).Key;

			if (connection == null)
			{
				return;
			}

			const double MinSpread = 2.5;
			// A random spread from 2.5 to 3.5 pips is added to the bid: bid 1.1000 with pip 0.0001
			// and spread 3 gives ask 1.1003. Only the clone is changed, so the feed's quote object
			// stays as sent.
			double spread = new Random().NextDouble() * (3.5 - MinSpread) + MinSpread;
			var  last = e.Quota.Clone();

			last.AskPrice = last.BidPrice + (last.PipSize * spread);

			// The cache must be updated before order processing, since PlaceOrder and GetLastQuote
			// read prices from it.
			lock (_lastQuotes)
			{
				if (_lastQuotes.ContainsKey(e.Quota.Symbol))
				{
					_lastQuotes[e.Quota.Symbol] = last;
				}
				else
				{
					_lastQuotes.Add(e.Quota.Symbol, last);
				}
			}

			// Subscribers get the widened ask before any orders are processed.
			OnSymbolUpdateNeeded(new SymbolUpdateNeadedEventArgs(last.Symbol, last.BidPrice, last.AskPrice, last.Date, connection.AccountID));

			lock (_orderLock)
			{
				// A quick exit when no order uses this symbol, so other accounts' totals are not
				// recomputed on every tick.
				if (!Orders.Any(w => w.Symbol.Equals(e.Quota.Symbol, StringComparison.InvariantCultureIgnoreCase)))
				{
					return;
				}
			}

			ProcessOrders(last.Symbol, last.BidPrice, last.AskPrice);
		}

		/// <summary>
		/// Returns symbol current price.
		/// </summary>
		/// <param name="order">
		/// The order.
		/// </param>
		/// <returns>
		/// Symbol current price, if price not found null.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// Thrown if parameter is invalid.
		/// </exception>
		private double? GetSymbolCurrentPrice(Order order)
		{
			// Null input throws instead of returning null, because null here already means "no
			// price".
			if (order == null)
			{
				throw new ArgumentException();
			}
			
			switch (order.Type)
			{
				case EOrderType.Market:
				{
					lock (_lastQuotes)
					{
						if (_lastQuotes.ContainsKey(order.Symbol))
						{
							return order.Side == EOrderSide.Buy
										   ? _lastQuotes[order.Symbol].AskPrice
										   : _lastQuotes[order.Symbol].BidPrice;
						}
					}

					break;
				}

				case EOrderType.Limit:
				case EOrderType.Stop:
				{
					// A rate within double.Epsilon of zero counts as unset, and the order then has
					// no price.
					if (Math.Abs(order.Rate) > double.Epsilon)
					{
						return order.Rate;
					}

					break;
				}
			}

			return null;
		}
		#endregion

		#region order handling

		/// <summary>
		/// Runs per quote: pending orders may expire or fill first, then every market order,
		/// including any just filled, is marked to market and checked for stop-loss or take-profit,
		/// and finally all account totals are recomputed.
		/// </summary>
		private void ProcessOrders(string symbol, double bid, double ask)
		{
			List<Order> orders;

			lock (_orderLock)
			{
				orders = Orders.Where(x => x.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)).ToList();
			}

			// Reached when the symbol's orders were removed after DataFeed_OnQuote checked for
			// them; only the account totals are refreshed.
			if (orders.Count == 0)
			{
				ProcessOrders();
				return;
			}

			foreach (var order in orders.Where(x => x.Type != EOrderType.Market))
			{
				// A pending buy fills at the ask and a pending sell at the bid. Proximity is the
				// gap to the entry in pips: entry 1.1050, ask 1.1003, pip 0.00001 gives 470.
				order.CurrentPrice = order.Side == EOrderSide.Buy ? ask : bid;
				order.Proximity = (int)Math.Round(Math.Abs(order.OpenPrice - order.CurrentPrice) / order.PipSize, 0);

				// Expired pending orders go straight to history with no balance change, since
				// pending orders were never charged.
				if (order.Expiration < DateTime.Now && order.Expiration != UnixBeginEpocheTime
					&& order.Expiration != DateTime.MinValue)
				{
					order.CloseTime = DateTime.Now;
					order.ClosePrice = order.CurrentPrice;
					Orders.Remove(order);
					this._historyOrders.Add(order);
					ThreadPool.QueueUserWorkItem(w =>
					{
						OnOrderUpdate(new OrderUpdateEventArgs(order, EUpdateAction.Closed, order.BrokerID));
						OnOrderCollectionChanged();
					});

					continue;
				}

				// On activation the order becomes a market order at the current price and is
				// charged OpenPrice * Size, exactly as PlaceOrder charges market orders.
				if (OrderNeedToExecute(order))
				{
					order.OpenPrice = order.CurrentPrice;
					order.OpenTime = DateTime.Now;
					order.Type = EOrderType.Market;

					lock (_orderLock)
					{
						ThreadPool.QueueUserWorkItem(w =>
						{
							OnOrderUpdate(new OrderUpdateEventArgs(order, EUpdateAction.Activated, order.BrokerID));
							OnOrderCollectionChanged();
						});
					}

					AccountParams account = Accounts.FirstOrDefault(x => x.AccountID == order.BrokerID);
					if (account != null)
					{
						account.AccountInfo.Balance = account.AccountInfo.Balance - GetCurrentOrderValue(order);
						ThreadPool.QueueUserWorkItem(w => OnAccountUpdateNeaded(new AccountInfoEventArgs(account.AccountInfo)));
					}
				}
			}

			// The helper's result for one unit of this symbol, computed from mid-prices supplied
			// by GetLastQuote, scales every order's raw profit below.
			var gross = DemoTradingHelper.CalculateProfit(1, symbol, GetLastQuote);
			// The Where filters run only when this loop starts, after the loop above, so orders
			// activated on this tick are included and expired ones are skipped.
			foreach (var order in orders.Where(w => w.Type != EOrderType.Limit).Where(x => x.Type != EOrderType.Stop))
			{
				// Positions are valued at the price they would close at: bid for buys, ask for
				// sells.
				order.CurrentPrice = order.Side == EOrderSide.Buy ? bid : ask;
				order.Profit = DemoTradingHelper.CalculateTotalProfit(
																		order.Side,
																		order.OpenPrice,
																		order.CurrentPrice,
																		order.Size,
																		(int)GetContractSize(order.Symbol).Value);

				order.Commission = 0;
				order.Profit = (gross * order.Profit) - order.Commission;
				order.PipProfit = DemoTradingHelper.CalculatePipPL(order.OpenPrice, order.CurrentPrice, order.PipSize, order.Side);

				// Profit and pip profit of non-forex symbols are divided by ten.
				if (!_forexSymbols.Contains(order.Symbol))
				{
					order.PipProfit = order.PipProfit / 10;
					order.Profit = order.Profit / 10;
				}

				if (IsStopEvent(order, bid, ask))
				{
					order.ClosePrice = order.CurrentPrice;
					order.CloseTime = DateTime.Now;
					
					// The order passes its own size, so CloseOrder closes it in full and no
					// remainder is reopened.
					CloseOrder(order);
				}
			}

			// Recomputes every account after the prices and any closes above.
			ProcessOrders();
		}

		/// <summary>
		/// Feeds the profit helper the mid-price of a symbol: ask 1.1003 and bid 1.1000 give
		/// 1.10015, or null when no quote is cached.
		/// </summary>
		private Double? GetLastQuote(string arg)
		{
			QuoteData demoQuote = GetQuote(arg);
			if (demoQuote == null)
			{
				return null;
			}

			return (demoQuote.AskPrice + demoQuote.BidPrice) / 2;
		}

		/// <summary>
		/// A zero SL or TP means "not set"; casting to decimal makes the comparison an exact test
		/// for zero. Buys are judged on the bid and sells on the ask, the prices they would close
		/// at: a buy with SL 1.0950 stops once the bid reaches 1.0949.
		/// </summary>
		private bool IsStopEvent(Order order, double lastBid, double lastAsk)
		{
			if (order.Side == EOrderSide.Buy)
			{
				if ((decimal)order.SL != 0.0m && order.SL >= lastBid)
				{
					return true;
				}

				if (((decimal)order.TP != 0.0m) && (order.TP <= lastBid))
				{
					return true;
				}
			}
			else
			{
				if ((decimal)order.SL != 0.0m && order.SL <= lastAsk)
				{
					return true;
				}

				if (((decimal)order.TP != 0.0m) && (order.TP >= lastAsk))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Expects CurrentPrice already set to the ask for buys and the bid for sells. A buy limit
		/// fills when that price falls to the entry or below, a buy stop when it rises to the entry
		/// or above, and sells work the other way round; market orders return false.
		/// </summary>
		private bool OrderNeedToExecute(Order order)
		{
			if (order.Side == EOrderSide.Buy)
			{
				if (order.Type == EOrderType.Limit)
				{
					return order.OpenPrice >= order.CurrentPrice;
				}

				if (order.Type == EOrderType.Stop)
				{
					return order.OpenPrice <= order.CurrentPrice;
				}
			}
			else
			{
				if (order.Type == EOrderType.Limit)
				{
					return order.OpenPrice <= order.CurrentPrice;
				}

				if (order.Type == EOrderType.Stop)
				{
					return order.OpenPrice >= order.CurrentPrice;
				}
			}

			return false;
		}

		/// <summary>
		/// Sets LORRIRIA as owning component to order.
		/// </summary>
		/// <param name="order">
		/// </param>
		private static void SetOwningComponentToOrder(Order order)
		{
			if (order == null)
			{
				return;
			}

			// Stores the numeric value of the PlacedBy enum in Magic.
			order.Magic = (int)order.PlacedBy;
		}

		/// <summary>
		/// Gets value of what order currently worth.
		/// </summary>
		/// <param name="order">
		/// The order.
		/// </param>
		/// <returns>
		/// Order value.
		/// </returns>
		private double GetCurrentOrderValue(Order order)
		{
			// Price times size, without contract size: 2 units at 1.1003 are worth 2.2006.
			// PlaceOrder, CloseOrder and activation all use this to charge and refund the balance.
			return order.OpenPrice * order.Size;
		}

		private void ProcessOrders()
		{
			// Iterates a copy of Accounts; each account sees only the orders whose BrokerID
			// matches its AccountID.
			foreach (var account in Accounts.ToList())
			{
				List<Order> orders = new List<Order>();
				
				lock (_orderLock)
				{
					Console.WriteLine("Demo broker - Process Order");
					orders.AddRange(Orders.Where(x => x.BrokerID.Equals(account.AccountID, StringComparison.OrdinalIgnoreCase)));
				}

				// Equity is balance plus open profit, and free margin is equity minus margin:
				// balance 1000, profit 5 and one forex lot (margin 2000) give equity 1005 and free
				// margin -995.
				decimal profit = (decimal)orders.Sum(x => x.Profit);
				decimal equity = (decimal)account.AccountInfo.Balance + profit;
				account.AccountInfo.Margin = orders.Sum(x => CalculateMargin(x));
				account.AccountInfo.FreeMargin = (double)(equity - (decimal)account.AccountInfo.Margin);

				// The account notification goes out only when profit or equity changed, so quiet
				// ticks stay silent; margin changes alone do not trigger it.
				if (profit != (decimal)account.AccountInfo.Profit || equity != (decimal)account.AccountInfo.Equity)
				{
					account.AccountInfo.Profit = (double)profit;
					account.AccountInfo.Equity = (double)equity;

					ThreadPool.QueueUserWorkItem(w => OnAccountUpdateNeaded(new AccountInfoEventArgs(account.AccountInfo)));
				}
			}
		}

		/// <summary>
		/// Handle barsd.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031", Justification = "Reviewed. Suppression is OK here.")]
		private void DataFeed_OnBars(object sender, BarsEventArgs e)
		{
			LoadQuoteCallback callback;
			ChartSelection selection;

// ReSharper disable InconsistentlySynchronizedField
			lock (_quotesLoadCallbacks)
// ReSharper restore InconsistentlySynchronizedField
			{
				// Ids not registered by LoadQuoteHistory are ignored, and each entry is removed
				// once answered, so a callback runs at most once.
				if (!_quotesLoadCallbacks.ContainsKey(e.Id))
				{
					return;
				}

				callback = _quotesLoadCallbacks[e.Id].Key;
				selection = _quotesLoadCallbacks[e.Id].Value;
				_quotesLoadCallbacks.Remove(e.Id);
			}

			if (callback == null || selection == null)
			{
				return;
			}

			// The callback receives the symbol from the original request together with the feed's
			// bars.
			callback(selection.Symbol, e.Bars);
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Raise OnTick event
		/// </summary>
		/// <param name="e">
		/// The e.
		/// </param>
		protected virtual void OnSymbolUpdateNeeded(SymbolUpdateNeadedEventArgs e)
		{
			// The field is copied to a local first so an unsubscribe on another thread cannot null
			// it between the check and the call; the other raisers do the same.
			EventHandler<SymbolUpdateNeadedEventArgs> handler = _symbolUpdateNeeded;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raise OnOrderUpdate event
		/// </summary>
		/// <param name="e">
		/// The e.
		/// </param>
		protected virtual void OnOrderUpdate(OrderUpdateEventArgs e)
		{
			EventHandler<OrderUpdateEventArgs> handler = _orderUpdate;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raise OnOrderUpdate event
		/// </summary>
		protected virtual void OnOrderCollectionChanged()
		{
			EventHandler<EventArgs> handler = _ordersCollectionChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises OnAccountUpdate event
		/// </summary>
		/// <param name="e">
		/// The e.
		/// </param>
		protected virtual void OnAccountUpdateNeaded(AccountInfoEventArgs e)
		{
			EventHandler<AccountInfoEventArgs> handler = _accountUpdateNeeded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		#endregion

		#region utility methods
		/// <summary>
		/// Clean data base.
		/// </summary>
		public void CleanUp()
		{
			// Clears open and history orders in one locked step, then resets every account's info;
			// no events are raised.
			lock (_orderLock)
			{
				Orders.Clear();
				_historyOrders.Clear();
			}

			foreach (var account in Accounts)
			{
				account.AccountInfo.RefreshToDefault();
			}
		}

		private double CalculateMargin(Order arg)
		{
			// Size times contract size, divided by _contractSize: a non-forex order of size 1
			// needs 10 / 50 = 0.2.
			return (arg.Size * GetContractSize(arg.Symbol).Value) / _contractSize;
		}

		#endregion
	}
}
