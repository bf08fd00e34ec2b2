/*
 * Lets the user manage the current broker's accounts. It splits those accounts into an available
 * list (not active) and a connected list (active), and moves an account between the two when it
 * connects or disconnects. The window is its own DataContext. Its commands can run only while the
 * matching selection is set, and at most one of the two selections is non-null. Login runs on a
 * thread-pool worker, and its results return to the dispatcher thread through EnableWindow,
 * ShowMsg and BeginInvoke. Logout runs only after a chain of confirmations. At construction,
 * available accounts that use an old Forex.com server name can be pointed at a newer server read
 * from .svr files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using Environment = System.Environment;

namespace LORRIRIA.Windows
{
	/// <summary>
	/// Interaction logic for wndLoadAccount.xaml
	/// </summary>
	public partial class wndLoadAccount : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Supplies the broker, managers and main window that every command works through; set once
		/// in the constructor.
		/// </summary>
		private readonly Core _core;
		private AccountParams _selectedAvailable;
		private AccountParams _selectedActive;
		private bool _enabledWindow;
		private bool _isReal;
		private bool _isDemo;

		public ObservableCollection<AccountParams> AvailableAccounts { get; private set; }
		public ObservableCollection<AccountParams> ConnectedAccounts { get; private set; }

		/// <summary>
		/// Setting a non-null value clears SelectedActive. Its setter then sees a null value and
		/// clears nothing further, so the two setters never loop.
		/// </summary>
		public AccountParams SelectedAvailable
		{
			get { return _selectedAvailable; }
			set
			{
				if (Equals(value, _selectedAvailable))
					return;
				_selectedAvailable = value;
				OnPropertyChanged("SelectedAvailable");

				if (_selectedAvailable != null && SelectedActive != null)
					SelectedActive = null;
			}
		}

		public AccountParams SelectedActive
		{
			get { return _selectedActive; }
			set
			{
				if (Equals(value, _selectedActive))
					return;
				_selectedActive = value;
				OnPropertyChanged("SelectedActive");

				if (_selectedActive != null && SelectedAvailable != null)
					SelectedAvailable = null;
			}
		}

		/// <summary>
		/// Has no backing field; it reads and writes the global settings object directly and raises
		/// the change only when the value really differs.
		/// </summary>
		public bool ShowAccountInformationBar
		{
			get { return Core.GlobalCore.GeneralSettingsManager.ShowAccountInformationBar; }
			set
			{
				if (value == Core.GlobalCore.GeneralSettingsManager.ShowAccountInformationBar)
					return;

				Core.GlobalCore.GeneralSettingsManager.ShowAccountInformationBar = value;
				OnPropertyChanged("ShowAccountInformationBar");
			}
		}

		/// <summary>
		/// Bound state that is false while a login or logout is running; it is raised for bindings
		/// like every other property here.
		/// </summary>
		public bool EnabledWindow
		{
			get
			{
				return _enabledWindow;
			}

			set
			{
				if (value.Equals(_enabledWindow))
					return;

				_enabledWindow = value;
				OnPropertyChanged("EnabledWindow");
			}
		}

		public ICommand ConnectCommand { get; private set; }
		public ICommand AddCommand { get; private set; }
		public ICommand ModifyCommand { get; private set; }
		public ICommand DeleteCommand { get; private set; }
		public ICommand DisconnectCommand { get; private set; }
		public ICommand SetDefaultCommand { get; private set; }
		public ICommand MakeDepositCommand { get; private set; }

	    /// <summary>
	    /// Maps an old server name (the key) to the server name that replaces it. The keys choose
	    /// which accounts CheckOldServers offers to update, and the values are looked up among the
	    /// .svr file names.
	    /// </summary>
	    private readonly Dictionary<string, string> _swapHosts = new Dictionary<string, string>
	        {
	            { "Forex.com-Live 7", "Forex.com-Live 121"},
	            { "Forex.com-Live 17", "Forex.com-Live 125"},
	            { "Forex.com-Live 22", "Forex.com-Live 122"},
	            { "Forex.com-Live 23", "Forex.com-Live 123"},
	            { "Forex.com-Live 24", "Forex.com-Live 124"},
	            { "Forex.com-Demo(R)", "Forex.com-Demo 106"},
	        };

		/// <summary>
		/// Order matters. _core must be set before ReloadAccounts reads the broker, and the lists
		/// are filled before InitializeComponent binds them. CheckOldServers runs last because it
		/// may show a message box.
		/// </summary>
		public wndLoadAccount(Core core)
		{
			EnabledWindow = true;

			AvailableAccounts = new ObservableCollection<AccountParams>();
			ConnectedAccounts = new ObservableCollection<AccountParams>();

			ConnectCommand = new DelegateCommand(ConnectExecute, o => SelectedAvailable != null);
			AddCommand = new DelegateCommand(AddExecute);
			ModifyCommand = new DelegateCommand(ModifyExecute, o => SelectedAvailable != null);
			DeleteCommand = new DelegateCommand(DeleteExecute, o => SelectedAvailable != null);
			DisconnectCommand = new DelegateCommand(DisconnectExecute, o => SelectedActive != null);
			SetDefaultCommand = new DelegateCommand(SetDefaultExecute, o => SelectedActive != null && !SelectedActive.IsDefault);
			MakeDepositCommand = new DelegateCommand(MakeDeposit, o => SelectedActive != null && SelectedActive.IsDemo);

			_core = core;
			ReloadAccounts();

			DataContext = this;
			InitializeComponent();

            CheckOldServers();
		}

		/// <summary>
		/// Can be called from any thread: off the UI thread it re-posts itself to the dispatcher
		/// and returns. Both lists are rebuilt from a ToList snapshot of the broker's accounts,
		/// with IsActive deciding the list.
		/// </summary>
		private void ReloadAccounts()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)ReloadAccounts);
				return;
			}

			AvailableAccounts.Clear();
			ConnectedAccounts.Clear();

			foreach (var aParams in _core.Broker.CurrentBroker.Accounts.ToList().Where(p => !p.IsActive))
			{
				AvailableAccounts.Add(aParams);
			}
			foreach (var aParams in _core.Broker.CurrentBroker.Accounts.ToList().Where(p => p.IsActive))
			{
				ConnectedAccounts.Add(aParams);
			}
		}

        /// <summary>
        /// Scans only AvailableAccounts, so connected accounts are never remapped. If the user
        /// answers anything but Yes, nothing changes.
        /// </summary>
        private void CheckOldServers()
        {
            var currentServers = ForexComServers();
            
            var oldServers = _swapHosts.Keys.ToList();
            
            var servers = new List<AccountParams>();

            foreach (var account in AvailableAccounts)
            {
                if (oldServers.Contains(account.ServerName))
                    servers.Add(account);
            }

            if (servers.Count > 0 && MessageBox.Show("Do you want to update your Forex.com servers?\nSelect Yes to auto update. Select No to manually change the servers later.", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (var account in servers)
                {
                    var newServerName = string.Empty;

                    // Example: an account on "Forex.com-Live 7" maps to "Forex.com-Live 121". Its
                    // ServerName, Host and Port change only if a file named "Forex.com-Live 121"
                    // was parsed. Otherwise the account is left as it was. The objects are changed
                    // in place, and nothing in this method saves them.
                    if (_swapHosts.TryGetValue(account.ServerName, out newServerName))
                    {
                        var server = currentServers.FirstOrDefault(a => a.Name == newServerName);

                        if (server != null)
                        {
                            account.ServerName = server.Name;
                            account.Host = server.Host;
                            account.Port = server.Port;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The path is relative, so it is resolved against the process's current directory. A
        /// missing folder gives an empty list, and then CheckOldServers can update no account.
        /// </summary>
        private List<ServerConfig> ForexComServers()
        {
            if (!Directory.Exists("Meta Trader Servers\\FOREX.com"))
                return new List<ServerConfig>();

            var files = Directory.GetFiles("Meta Trader Servers\\FOREX.com");

            var configs = new List<ServerConfig>();

            foreach (var file in files)
            {
                try
                {
                    // The file name without its extension becomes the server name that _swapHosts
                    // values are matched against.
                    var serverName = Path.GetFileNameWithoutExtension(file);
                    configs.Add(new ServerConfig
                    {
                        Name = serverName,
                        Port = BrokerHelper.GetServerPort(file),
                        Host = BrokerHelper.GetServerHost(file)
                    });
                }
                catch (Exception)
                {
                    // A file that fails to parse is reported and skipped, so the other files are
                    // still returned.
                    MessageBox.Show("Failed to parse .svr file: " + file);
                }
            }

            return configs;
        }

		/// <summary>
		/// Captures the selection before queuing work, so a later change of selection does not
		/// affect which account is logged in.
		/// </summary>
		private void ConnectExecute(object o)
		{
			var account = SelectedAvailable;
			if (account == null)
				return;

			// With 6 accounts already connected, a seventh attempt is refused before any login.
			if (ConnectedAccounts.Count >= 6)
			{
				ShowMsg("You are limited to 6 connected accounts. Disconnect one of your connected accounts before attempting to connect to another account.");
				return;
			}

			// Two accounts count as the same if they share User and their Host matches
			// case-insensitively, even when they are different objects.
			if (ConnectedAccounts.Any(p => p != null && p.Host != null && p.User == account.User && p.Host.Equals(account.Host, StringComparison.InvariantCultureIgnoreCase)))
			{
				ShowMsg("Failed connect to broker account - " + account.Name + ", connection with same account ID already exist.");
				return;
			}

			// The window stays disabled until every path on the worker, whether failure, exception
			// or success, calls EnableWindow.
			EnabledWindow = false;

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					if (!_core.Broker.CurrentBroker.Login(account))
					{
						EnableWindow();
						ShowMsg("Can't connect to Broker");
						return;
					}

					var connectedAccounts = _core.Broker.CurrentBroker.Accounts.Where(p => p.IsConnected).ToList();

					// If some account is now connected but the broker itself reports no
					// connection, the first connected account is made the default.
					if (connectedAccounts.Count >= 1 && !_core.Broker.CurrentBroker.IsConnected)
					{
						_core.Broker.CurrentBroker.SetDefaultConnection(connectedAccounts.First());
					}
				}
				catch (Exception e)
				{
					EnableWindow();

				    // An exception whose message is "Old version" (compared ignoring case) gets a
				    // fixed explanation; any other exception shows its own message.
				    if (e.Message.Equals("Old version", StringComparison.InvariantCultureIgnoreCase))
				    {
                        ShowMsg(string.Format("Broker connection error: {0}{1}", Environment.NewLine, "Your connection to the broker could not be established. The brokers API is out of date and therefore currently incompatible with UCS. Please contact your broker for further assistance. Sorry for the inconvenience. -LORRIRIA Product Support."));
				    }
                    else
                    {
                        ShowMsg(string.Format("Broker connection error: {0}{1}", Environment.NewLine, e.Message));
					}
				    return;
				}

				EnableWindow();

				// The lists and the connection date are updated on the dispatcher, not on the
				// worker thread, and only after a login that did not fail.
				Dispatcher.BeginInvoke((Action)(() =>
				{
					AvailableAccounts.Remove(account);
					ConnectedAccounts.Add(account);

					_core.AccountInfoManager.UpdateAccountConnectionDate(account.AccountID);
				}));
			});
		}

		/// <summary>
		/// Lets the worker thread re-enable the window by posting the change to the dispatcher.
		/// </summary>
		private void EnableWindow()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					EnabledWindow = true;
				}));
				return;
			}

			EnabledWindow = true;
		}

		/// <summary>
		/// Off the UI thread it re-posts itself, so the message box is always shown on the
		/// dispatcher thread and owned by this window.
		/// </summary>
		private void ShowMsg(string msg)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					ShowMsg(msg);
				}));
				return;
			}

			MessageBox.Show(this, msg, "Connection status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		private void AddExecute(object o)
		{
			// Passing null as the account opens the dialog for a new account. A confirmed account
			// is added to the broker's list and appears as available, not connected.
			var wnd = new wndAddAccount(_core, null);
			wnd.Owner = this;
			var result = wnd.ShowDialog();
			if (result != null && result.Value)
			{
				var newAccount = wnd.Account;

				_core.Broker.CurrentBroker.Accounts.Add(newAccount);
				AvailableAccounts.Add(newAccount);
			}
		}

		private void ModifyExecute(object o)
		{
			var account = SelectedAvailable;
			if (account == null)
				return;

			var wnd = new wndAddAccount(_core, account);
			wnd.Owner = this;
			var result = wnd.ShowDialog();
			if (result != null && result.Value)
			{
				// The edited account goes back at the same position, so an account at index 2
				// stays at index 2 in the list.
				var index = AvailableAccounts.IndexOf(account);

				AvailableAccounts.Remove(account);
				AvailableAccounts.Insert(index, wnd.Account);
			}
		}
		private void DeleteExecute(object o)
		{
			var account = SelectedAvailable;
			if (account == null)
				return;

			// The account leaves both the list on screen and the broker's list only after an
			// explicit Yes.
			var res = MessageBox.Show(string.Format("Delete Account '{0}'", account.Name),
				"Delete account", MessageBoxButton.YesNo, MessageBoxImage.Question);

			if (res != MessageBoxResult.Yes)
				return;

			AvailableAccounts.Remove(account);
			_core.Broker.CurrentBroker.Accounts.Remove(account);
		}

		private void DisconnectExecute(object o)
		{
			var account = SelectedActive;
			if (account == null)
				return;

			#region default provider logout warning
			// The disconnect checks run in this order, and any answer other than Yes aborts. OCO
			// groups are unlinked only after every check is accepted, and matrixes are removed as
			// soon as their check, which is the last, is accepted.
			if (account.IsDefault)
			{
				var res = MessageBox.Show(this, "Disconnect default broker account?", "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

				if (res != MessageBoxResult.Yes)
					return;
			}
			#endregion

			#region OCO logout warning
			var unlinkOco = false;
			if (_core.OCOManager.CheckGroupByAccount(account.AccountID))
			{
				var res = MessageBox.Show(this,
					string.Format("Broker account '{0}' have an OCO orders, all orders will be unlinked, do you want to continue?", account.Name),
					"Question",
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

				if (res != MessageBoxResult.Yes)
					return;

				unlinkOco = true;
			}
			#endregion

			#region alerts logout warning
			// Gathers the account ids used by both the general alerts and the chart alerts; null
			// alert entries are skipped.
			var alerts1 = _core.AlertManager.Alerts.Where(x => x != null).SelectMany(x => x.Ids).ToList();
			var alerts2 = _core.AlertManager.ChartAlerts.Alerts.Where(x => x != null).SelectMany(x => x.Ids).ToList();
			var alerts = alerts1.Concat(alerts2).ToList();
			if (alerts.Count != 0)
			{
				var id = alerts.FirstOrDefault(x => x.Equals(account.AccountID, StringComparison.InvariantCultureIgnoreCase));

				if (!string.IsNullOrEmpty(id))
				{
					// Despite its name, this finds an alert that is not stopped and uses the
					// account. Only such a running alert triggers the warning.
					var stoppedAlert1 = _core.AlertManager.Alerts.Concat(_core.AlertManager.ChartAlerts.Alerts).ToList().Where(x => !x.IsStopped)
						.FirstOrDefault(x => x.Ids.Any(y => y.Equals(id, StringComparison.InvariantCultureIgnoreCase)));

					if (stoppedAlert1 != null)
					{
						var res = MessageBox.Show(this,
							string.Format("You currently have alerts running that are setup to place orders with this account '{0}'. Are you sure you want to disconnect this account?", account.Name),
							"Question",
							MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

						if (res != MessageBoxResult.Yes)
							return;
					}
				}
			}
			#endregion

			#region ATS logout warning
			// Warns if any chart has an ATS whose tradable account equals this account ID,
			// ignoring case.
			if (_core.MainWindow.AllCharts.FirstOrDefault(p => p.AtsSystem != null && p.AtsSystem.UserSettings.TradableAccount.Equals(account.AccountID, StringComparison.InvariantCultureIgnoreCase)) != null)
			{
				var res = MessageBox.Show(this,
					string.Format("You currently have ATS running that are setup to place orders with this account '{0}'. Are you sure you want to disconnect this account?", account.Name),
					"Question",
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

				if (res != MessageBoxResult.Yes)
					return;
			}
			#endregion			

            #region Matrix logout warning
            string matrixPair = _core.GridTradingManager.MatrixUsesBroker(account.AccountID);
            if (string.IsNullOrEmpty(matrixPair) == false)
            {
                string msg = string.Empty;
                int commaCount = 0;

                // The number of commas picks the wording. Example: "EURUSD,GBPUSD" has one comma,
                // so the singular message is used. Two or more commas give the plural one.
                foreach (char currentChar in matrixPair)
                {
                    if (currentChar == ',')
                        commaCount += 1;
                }

                if (commaCount > 1)
                {
                    msg = "There are an active matrixes running for the current connected account on symbols " +
                       matrixPair + " The active matrixes will be cancelled, and all future orders will no longer be placed with the broker.  Would you like to continue?";
                }
                else
                {
                    msg = "There is an active matrix running for the current connected account on symbol " +
                          matrixPair + " The active matrix will be cancelled, and all future orders will no longer be placed with the broker.  Would you like to continue?";
                }
                // The box offers only Yes or No. No aborts, and Yes shuts the matrixes down at
                // once, before the logout below.
                if (MessageBoxResult.No ==
                    MessageBox.Show(msg,
                        "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                {
                    return;
                }
                else
                {
                    _core.GridTradingManager.ShutDownMatrixesForBroker(account.AccountID);
                }
            }
            #endregion
			
			// OCO groups are removed only now, after every warning has been accepted.
			if (unlinkOco)
				_core.OCOManager.RemoveGroupsByAccount(account.AccountID);

			EnabledWindow = false;
			// Unlike connecting, the logout runs on the calling thread, and the account is moved
			// back to the available list afterwards.
			_core.Broker.CurrentBroker.Logout(account);
			EnabledWindow = true;

			AvailableAccounts.Add(account);
			ConnectedAccounts.Remove(account);
		}

		private void SetDefaultExecute(object o)
		{
			var account = SelectedActive;
			if (account == null || account.IsDefault)
				return;

			// The symbol mapping cache is cleared before the default connection changes.
			_core.ClearSymbolMappingCache();
			_core.Broker.CurrentBroker.SetDefaultConnection(account);
		}

		private void MakeDeposit(object o)
		{
			var wnd = new wndAddDeposit();

			var result = wnd.ShowDialog();
			if (result != null && result.Value)
			{
				// The selection is read only after the deposit dialog closes. If it was cleared in
				// the meantime, no deposit is made.
				var account = SelectedActive;				
				if(account == null) return;

				_core.Broker.CurrentBroker.MakeADeposit(wnd.Value, account.AccountID);
			}
		}

		private void WndLoadAccount_OnClosing(object sender, CancelEventArgs e)
		{
			// Saving here persists the account list, including any server changes made by
			// CheckOldServers.
			_core.SaveAccounts();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a subscriber removed between the null check and the
			// call cannot cause a null reference.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
