/*
 * Keeps the one broker the program trades through and re-raises that broker's events as its own,
 * so subscribers attach once to this container. InitializeBroker detaches the handlers from the
 * old broker, attaches them to the new one and then raises BrokerChanged. IsDemo and IsStock read
 * the connected default account of the current broker. The demo helpers build demo account
 * parameters and hand the data feeds to a broker that supports demo trading.
 */
using System;
using System.Linq;
using LORRIRIA.Interfaces;

namespace LORRIRIA
{
    /// <summary>
    /// Holds the broker the program trades through and passes its events on, so that handlers stay
    /// subscribed when InitializeBroker puts another broker in its place.
    /// </summary>
    public class BrokerContainer : IBrokerContainer
    {
        public event EventHandler<AccountInfoEventArgs> AccountUpdateNeaded;
        public event EventHandler<SymbolUpdateNeadedEventArgs> SymbolUpdateNeeded;
        public event EventHandler<OrderUpdateEventArgs> OrderUpdate;
        public event EventHandler<EventArgs> OrderCollectionChenged;
        public event EventHandler<ConnectionsChangedEventArgs> ConnectionsCollectionChenged;
        public event EventHandler<EventArgs> BrokerConnected;
        public event EventHandler<EventArgs> BrokerDisconnected;
        public event EventHandler<BrokerJournalEventArgs> BrokerJournal;
        public event EventHandler<EventArgs> BrokerChanged;

        /// <summary>
        /// Null until the first InitializeBroker call.
        /// </summary>
        public IBroker CurrentBroker { get; private set; }

        /// <summary>
        /// The current connection is the first connected account flagged as default.
        /// </summary>
        public bool IsDemo
        {
            get
            {
                var account = CurrentAccount();
                return account != null && account.IsDemo;
            }
        }

        public bool IsStock
        {
            get
            {
                var account = CurrentAccount();
                // The broker name is compared with the stock demo broker's name, ignoring case.
                return account != null && Broker.Broker.STOCKS_DEMO_BROKER.Equals(account.BrokerName, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public void InitializeBroker(IBroker broker)
        {
            // Detaching from the old broker stops its events from still reaching subscribers after
            // the switch.
            var old = CurrentBroker;
            if (old != null)
            {
                old.AccountUpdateNeaded -= OnAccountUpdateNeaded;
                old.SymbolUpdateNeeded -= OnSymbolUpdateNeeded;
                old.OrderUpdate -= OnOrderUpdate;
                old.OrderCollectionChenged -= OnOrderCollectionChenged;
                old.ConnectionsCollectionChenged -= OnConnectionsCollectionChenged;
                old.BrokerConnected -= OnBrokerConnected;
                old.BrokerDisconnected -= OnBrokerDisconnected;
                old.BrokerJournal -= OnBrokerJournal;
            }

            // The broker is expected to be non-null, since its events are subscribed at once.
            CurrentBroker = broker;
            broker.AccountUpdateNeaded += OnAccountUpdateNeaded;
            broker.SymbolUpdateNeeded += OnSymbolUpdateNeeded;
            broker.OrderUpdate += OnOrderUpdate;
            broker.OrderCollectionChenged += OnOrderCollectionChenged;
            broker.ConnectionsCollectionChenged += OnConnectionsCollectionChenged;
            broker.BrokerConnected += OnBrokerConnected;
            broker.BrokerDisconnected += OnBrokerDisconnected;
            broker.BrokerJournal += OnBrokerJournal;

            // BrokerChanged is raised only after the new broker's events are wired, so handlers
            // see CurrentBroker fully set up.
            var handler = BrokerChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The demo accounts trade on the data feeds: the broker gets them for its demo clients.
        /// A broker without demo trading (the empty broker) has no use for them.
        /// </summary>
        public void InitializeDemoBroker(IDataFeed forex, IDataFeed stock)
        {
            // Only a Broker.Broker takes the feeds; any other broker, or none, makes this a no-op.
            var broker = CurrentBroker as Broker.Broker;
            if (broker != null)
                broker.SetFeeds(forex, stock);
        }

        public AccountParams CreateDemoForex()
        {
            return CreateDemoAccount(Broker.DemoBroker.DemoForexName, Broker.Broker.FOREX_DEMO_BROKER);
        }

        public AccountParams CreateDemoStock()
        {
            return CreateDemoAccount(Broker.DemoBroker.DemoStockName, Broker.Broker.STOCKS_DEMO_BROKER);
        }

        /// <summary>
        /// Demo accounts have the server name "Demo", no host and port, and start with 50000.
        /// </summary>
        private static AccountParams CreateDemoAccount(string name, string brokerName)
        {
            return new AccountParams
            {
                Name = name,
                User = name,
                Password = string.Empty,
                BrokerName = brokerName,
                ServerName = "Demo",
                Host = string.Empty,
                IsDemo = true,
                Balance = 50000
            };
        }

        private AccountParams CurrentAccount()
        {
            var broker = CurrentBroker;
            // With no broker, or no account that is both connected and default, the result is
            // null, and IsDemo and IsStock then return false.
            return broker == null ? null : broker.Accounts.ToList().FirstOrDefault(p => p.IsConnected && p.IsDefault);
        }

        private void OnAccountUpdateNeaded(object sender, AccountInfoEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the check and the
            // call cannot leave it null; the broker's sender is passed through unchanged.
            var handler = AccountUpdateNeaded;
            if (handler != null) handler(sender, e);
        }

        private void OnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs e)
        {
            var handler = SymbolUpdateNeeded;
            if (handler != null) handler(sender, e);
        }

        private void OnOrderUpdate(object sender, OrderUpdateEventArgs e)
        {
            var handler = OrderUpdate;
            if (handler != null) handler(sender, e);
        }

        private void OnOrderCollectionChenged(object sender, EventArgs e)
        {
            var handler = OrderCollectionChenged;
            if (handler != null) handler(sender, e);
        }

        private void OnConnectionsCollectionChenged(object sender, ConnectionsChangedEventArgs e)
        {
            var handler = ConnectionsCollectionChenged;
            if (handler != null) handler(sender, e);
        }

        private void OnBrokerConnected(object sender, EventArgs e)
        {
            var handler = BrokerConnected;
            if (handler != null) handler(sender, e);
        }

        private void OnBrokerDisconnected(object sender, EventArgs e)
        {
            var handler = BrokerDisconnected;
            if (handler != null) handler(sender, e);
        }

        private void OnBrokerJournal(object sender, BrokerJournalEventArgs e)
        {
            var handler = BrokerJournal;
            if (handler != null) handler(sender, e);
        }
    }
}
