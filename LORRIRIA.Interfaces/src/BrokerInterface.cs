/*
 * Declares the contracts between the application and its trading backends. IBrokerClient works
 * directly on TradingAPI.MT4Server types, and IBrokerContainer holds a single IBroker that can be
 * replaced, including a demo broker built from two data feeds. IDataFeed supplies quotes and bars
 * through events. The remaining manager interfaces look up their state by order ticket, by smart
 * fib id, or by symbol plus event id. On IBrokerClient, Init is the only member that receives
 * credentials and an endpoint, since Connect takes no arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using JetBrains.Annotations;
using LORRIRIA.Interfaces.EconomicCalendar;
using TradingAPI.MT4Server;

namespace LORRIRIA.Interfaces
{
	/// <summary>
	/// Returned orders and quotes are raw TradingAPI.MT4Server objects, not types defined in this
	/// namespace.
	/// </summary>
	public interface IBrokerClient
	{
		bool Connected { get; }
		string User { get; }
		string[] Symbols { get; }

		/// <summary>
		/// Has no parameters, so the user, password, host and port given to Init are the only
		/// connection details it can use.
		/// </summary>
		void Connect();
		void Disconnect();

		BrokerClientRestrictions Restrictions { get; }

		// One connection - subscribe to many quotes
		// Many connections - subscribes duplications and limits per connection
		void Subscribe(string symbol);
		/// <summary>
		/// Array overload for subscribing to many symbols at once; only the single-symbol
		/// Unsubscribe exists.
		/// </summary>
		void Subscribe(string[] symbols);
		void Unsubscribe(string symbol);

		/// <summary>
		/// Marked CanBeNull, so every caller must handle a null result for a symbol.
		/// </summary>
		[CanBeNull]
		TradingAPI.MT4Server.QuoteEventArgs GetQuote(string symbol);

		/// <summary>
		/// Returns nothing, so the history has to reach callers another way; OnQuoteHistory is this
		/// interface's only history channel. count is a short, which caps one request at 32767.
		/// </summary>
		void DownloadDayQuoteHistory(string symbol, short count);

		/// <summary>
		/// Drops the quotes and history the client keeps in memory.
		/// </summary>
		void ClearCache();

		SymbolInfo GetSymbolInfo(string symbol);

		string TempFilesDirectory { get; set; }

		string ServerName { get; }

		DateTime ServerTime { get; }

		double AccountBalance { get; }

		double AccountCredit { get; }

		double AccountEquity { get; }

		double AccountFreeMargin { get; }

		double AccountLeverage { get; }

		double AccountMargin { get; }

		double AccountProfit { get; }

		string AccountName { get; }

		event ConnectEventHandler OnConnect;

		event DisconnectEventHandler OnDisconnect;

		event QuoteEventHandler OnQuote;

		event QuoteHistoryEventHandler OnQuoteHistory;

		event OrderUpdateEventHandler OnOrderUpdate;

		/// <summary>
		/// Takes the connection details that Connect later uses.
		/// </summary>
		void Init(string user, string password, string host, int port);

		/// <summary>
		/// Covers pending orders as well as open ones, unlike GetOpenedOrders and GetOpenedOrder
		/// below.
		/// </summary>
		TradingAPI.MT4Server.Order[] GetOpenedAndPendingOrders();

		TradingAPI.MT4Server.Order GetOpenedOrPendingOrder(int ticket);

		TradingAPI.MT4Server.Order[] DownloadOrderHistory(DateTime from, DateTime to);

		TradingAPI.MT4Server.Order OrderSend(string symbol, Op operation, double lots, double price, int slippage,
						double stoploss, double takeprofit, string comment, int magic,
						DateTime expiration);

		/// <summary>
		/// Returns void, so a caller that needs the updated order must fetch it again by ticket.
		/// </summary>
		void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit,
						 DateTime expiration);

		TradingAPI.MT4Server.Order OrderClose(string symbol, int ticket, double volume, double price, int slippage);

		/// <summary>
		/// Takes symbol, volume and price as well as the ticket and Op type needed to identify the
		/// order.
		/// </summary>
		void OrderDelete(int ticket, Op type, string symbol, double volume, double price);

		TradingAPI.MT4Server.Order[] GetOpenedOrders();

		TradingAPI.MT4Server.Order GetOpenedOrder(int ticket);
	}

	/// <summary>
	/// Exposes one CurrentBroker at a time; InitializeBroker and InitializeDemoBroker replace it,
	/// and the events pass on its connection, journal, order and account changes.
	/// </summary>
	public interface IBrokerContainer
	{
		event EventHandler<AccountInfoEventArgs> AccountUpdateNeaded;

		event EventHandler<SymbolUpdateNeadedEventArgs> SymbolUpdateNeeded;

		event EventHandler<OrderUpdateEventArgs> OrderUpdate;

		event EventHandler<EventArgs> OrderCollectionChenged;

		event EventHandler<ConnectionsChangedEventArgs> ConnectionsCollectionChenged;

		event EventHandler<EventArgs> BrokerConnected;

		event EventHandler<EventArgs> BrokerDisconnected;

		event EventHandler<BrokerJournalEventArgs> BrokerJournal;

		event EventHandler<EventArgs> BrokerChanged;

		IBroker CurrentBroker { get; }

		bool IsDemo { get; }

		bool IsStock { get; }

		void InitializeBroker(IBroker broker);

		/// <summary>
		/// Builds the demo broker from a forex feed and a stock feed, matching the IsStock flag and
		/// the two CreateDemo methods.
		/// </summary>
		void InitializeDemoBroker(IDataFeed forex, IDataFeed stock);

		AccountParams CreateDemoForex();

		AccountParams CreateDemoStock();
	}

	/// <summary>
	/// Basic interface for connectors (if someday we'll made them non static)
	/// </summary>
	public interface IConnector
	{
		string Name { get; }

		[Obsolete]
		string LoginMain();

		[Obsolete]
		bool LoginAdditional(string credentials);

		void Logout();

		[Obsolete]
		UserControl GetLoginControl();
	}

	/// <summary>
	/// Unlike IBrokerClient, its events use the generic EventHandler&lt;T&gt; pattern.
	/// </summary>
	public interface IDataFeed : IConnector
	{
		ReadOnlyCollection<Symbol> AllowedSymbols { get; }

		ReadOnlyCollection<Symbol> AllowedSubSymbols { get; }

		ReadOnlyCollection<TimeFrame> SupportedTimeFrames { get; }

		// Indicates if network connection to datafeed is live
		bool IsConnected { get; }

		string User { get; }

		event EventHandler<QuoteEventArgs> OnQuote;

		event EventHandler<BarsEventArgs> OnBars;

		event EventHandler<DataFeedJournalEventArgs> DataFeedJournal;

		event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

		[Obsolete]
		void Subscribe(string symbol);

		[Obsolete]
		void Unsubscribe(string symbol);

		/// <summary>
		/// Returns a Guid instead of bars; OnBars is this interface's only way to deliver bars.
		/// </summary>
		Guid GetHistory(ChartSelection chartSelection);

		double GetPipSize(string symbol);

		QuoteData GetLastPrice(string symbol);

		string GetCompanyName(string symbol);
	}

	/// <summary>
	/// Generic contract for a type to return a copy of itself as T.
	/// </summary>
	public interface IDeepClone<T>
	{
		T Clone();
	}

	/// <summary>
	/// Orders are addressed by the pair of symbol and eventIdUnique; only removal also takes a
	/// BrokerID.
	/// </summary>
	public interface IEconomicalCalendarManager
	{
		event EventHandler<EventArgs> ActiveOrdersUpdated;

		event EventHandler<EventArgs> HistoricalOrdersUpdated;

		bool IsCalendarReady { get; }

		List<ECEconomicEvent> GetEvents();

		List<ECEconomicEvent> GetEvents(string symbol);

		List<ECEconomicEvent> GetHistoricalEvents(string symbol);

		bool IsOrderForEventExisting(string symbol, string eventIdUnique);

		void SetOrderForEvent(string symbol, string eventIdUnique);

		void EditOrderForEvent(string symbol, string eventIdUnique);

		/// <summary>
		/// Takes a TimeZoneInfo that applies to the whole manager rather than to one event.
		/// </summary>
		void ChangeTimeZone(TimeZoneInfo timeZone);

		void RemoveOrderForEvent(string symbol, string eventIdUnique, string BrokerID);

		void ViewHistoricalDetails(HistoricalEventTradeOrder order);

		List<ECEconomicEventTradeOrder> GetActivEventOrders(string symbol);

		List<ECEconomicEventTradeOrder> GetActivEventOrders();

		List<HistoricalEventTradeOrder> GetHistoricalEventOrders();
	}

	/// <summary>
	/// Upload takes the workspace content as a string buffer, and Download returns content in the
	/// same string form.
	/// </summary>
	public interface IExpertWorkspaceManager
	{
		event EventHandler<ExpertWorkspacesEventArgs> WorkspaceUpdated;

		bool IsExpertUser { get; }

		List<ExpertWorkspace> ExpertWorkspaces { get; }

		void UpdateExpertWorkspacesList();

		TaskResult Upload(string buffer, ExpertWorkspace description);

		TaskResult EditExpertWorkspace(ExpertWorkspace description);

		TaskResult RemoveExpertWorkspace(ExpertWorkspace description);

		string Download(ExpertWorkspace description);

		Dictionary<string, string> Download(List<ExpertWorkspace> description);
	}

	/// <summary>
	/// Addressed by ticket once AddOrder has registered an order with its broker id and targets.
	/// </summary>
	public interface IMultyTargetsManager
	{
		void AddOrder(Order order, string brokerID, TargetDescription targets);

		void RemoveOrder(int ticket);

		void CleanUp();

		TargetDescription GetTargets(int ticket);

		TrailingDescription GetTrailing(int ticket);
	}

	/// <summary>
	/// CreateOCO returns the string id that RemoveGroup and RemoveOrderFromGroup take; Groups is
	/// read-only, so changes go through these methods.
	/// </summary>
	public interface IOCOManager
	{
		event EventHandler GroupsChanged;

		ReadOnlyObservableCollection<OCOGroup> Groups { get; }

		string CreateOCO(string title, List<Order> orders);

		bool RemoveGroup(string id);

		bool RemoveOrderFromGroup(string id, int ticket);

		List<Order> GetAvailableOrders();

		void RemoveGroupsByAccount(string accountID);

		bool CheckGroupByAccount(string accountID);

		bool CheckGroups();

		void CleanUp();
	}

	/// <summary>
	/// A long task reports through this interface and reads IsStopped to learn whether Stop was
	/// called.
	/// </summary>
	public interface IProgressWorker
	{
		bool IsStopped { get; }

		void SetProgress(int i);

		void SetAdditionalInfo(string info);

		void Stop();
	}

	/// <summary>
	/// Start and Stop switch the manager, and IsManagerStarted reports which state it is in.
	/// </summary>
	public interface ISecuteSLTPManager
	{
		event EventHandler<BrokerJournalEventArgs> JournalEvent;

		bool IsManagerStarted { get; }

		void Start();

		void Stop();
	}

	/// <summary>
	/// DoAction takes WPF ModifierKeys, while UpdateScheme takes this namespace's ShortCutModifiers
	/// enum.
	/// </summary>
	public interface IShortCutManager
	{
		event EventHandler<UserActionArgs> OnAction;

		void DoAction(System.Windows.Input.ModifierKeys modifier, System.Windows.Input.Key key, object invoker);

		List<ShortCutDefinition> GetDefaultScheme();

		List<ShortCutDefinition> GetCurrentScheme();

		void SetScheme(List<ShortCutDefinition> definitions);

		void UpdateScheme(UserActions actions, System.Windows.Input.Key key, ShortCutModifiers mod, bool isActive);
	}

	/// <summary>
	/// Every method is looked up by smartFibID; SetFiboDescription also ties that id to a symbol.
	/// </summary>
	public interface ISmartFibsTradingManager
	{
		event EventHandler<EventArgs<string>> OrdersUpdatedForFib;

		void UpdateFiboTrades
			(List<SmartFibTradingLevelDescription> orders, List<SmartFibLevel> levels, string smartFibID,
				RangeSettings rangeSettings);

		List<KeyValuePair<decimal, double>> GetFiboMarketOrders(string smartFibID);

		List<KeyValuePair<decimal, double>> GetFiboRatesLines(string smartFibID);

		List<SmartFibTradingLevelDescription> GetFiboTrades(string smartFibID);

		List<FibTradeHistoryItem> GetLog(string smartFibID);

		void ClearFiboTrades(string smartFibID);

		void FiboDrawingRemoved(string smartFibID);

		bool IsFiboTradesExist(string smartFibID);

		/// <summary>
		/// Returns a bool, and also takes the security's last price and whether this fib is the
		/// current one.
		/// </summary>
		bool UpdateFiboLevels(List<SmartFibLevel> nweLevels, string smartFibID, double lastPriceForSecurity,
			bool isCurrentFib);

		void SetFiboDescription(string smartFibId, string symbol, List<SmartFibLevel> description);
	}

	/// <summary>
	/// Keyed by order ticket, like IMultyTargetsManager, with descriptions replaced through
	/// ModifyOrder.
	/// </summary>
	public interface ITrailingManager
	{
		void AddOrder(Order order, TrailingDescription description);

		void RemoveOrder(int ticket);

		void ModifyOrder(int ticket, TrailingDescription description);

		TrailingDescription GetDescription(int ticket);

		void CleanUp();
	}

	public delegate void LoadOrdersCallback(List<Order> orders);

	public delegate void LoadQuoteCallback(string symbol, List<BarData> bars);

	public delegate void OnActionComplete();

	public enum RangeType
	{
		Time,

		Day,

		Price
	}

	/// <summary>
	/// Not a Flags enum: each allowed pair of modifiers is its own value, and no value covers all
	/// three keys.
	/// </summary>
	public enum ShortCutModifiers
	{
		None,

		Ctrl,

		Shift,

		Alt,

		ShiftAndAlt,

		CtrlAndShift,

		CtrlAndAlt
	}
}
