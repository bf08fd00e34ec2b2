/*
 * Runs a WPF dialog that creates or edits a trading account's connection settings, using itself as
 * DataContext so its change-notifying properties drive the bindings. The constructor builds a
 * broker-to-server map from a folder of server config files, then either preselects the first
 * broker or restores the fields of the account passed in. Selecting a broker runs BrokerChanged,
 * which refills ServerList, sets the demo flag and, for one broker, offers a platform choice whose
 * setter can swap the server list again. Save_OnClick validates along one of three paths (listed
 * server, demo broker, manual "Other" config), copies the values into Account and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using Microsoft.Win32;
using LORRIRIA.Broker;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
	/// <summary>
	/// Interaction logic for wndAddAccount.xaml
	/// </summary>
	public partial class wndAddAccount : INotifyPropertyChanged
	{
		private readonly Core _core;
		private bool _isModify;
		/// <summary>
		/// The object being edited; the caller reads it after the dialog closes with DialogResult
		/// true.
		/// </summary>
		public AccountParams Account { get; set; }
		/// <summary>
		/// Keyed by broker folder name, each holding that folder's servers, plus three fixed
		/// entries with empty lists appended by LoadBrokers.
		/// </summary>
		public Dictionary<string, List<ServerConfig>> Brokers { get; set; }
		public ObservableCollection<ServerConfig> ServerList { get; set; }
		public ObservableCollection<string> BrokerPlatform { get; set; }
	    /// <summary>
	    /// Labels offered in BrokerPlatform; only MT_API_IMPLEMENTATION keeps the broker's folder
	    /// servers, any other selected label switches to the two fixed API servers.
	    /// </summary>
	    private readonly string MT_API_IMPLEMENTATION = "Metatrader";
        private readonly string FXCM_API_IMPLEMENTATION = "Trading Station";
        private readonly string FOREX_API_IMPLEMENTATION = "FOREXTrader";
        private bool _isSupportCurrentPlatformApi;
        public bool IsSupportCurrentPlatformAPI
	    {
	        get { return _isSupportCurrentPlatformApi; }
	        set
	        {
	            if (value == _isSupportCurrentPlatformApi)
	            {
	                return;
	            }
	            _isSupportCurrentPlatformApi = value;
	            OnPropertyChanged("IsSupportCurrentPlatformAPI");
	        }
	    }

	    private bool _isDemoBrokerSelected;
	    public bool IsDemoBrokerSelected
	    {
	        get { return _isDemoBrokerSelected; }
	        set
	        {
	            if (value == _isDemoBrokerSelected)
	            {
	                return;
	            }
	            _isDemoBrokerSelected = value;
	            OnPropertyChanged("IsDemoBrokerSelected");
	        }
	    }

	    private bool _useCurrentApiImplementation;
	    public bool UseCurrentAPIImplementation
	    {
	        get { return _useCurrentApiImplementation; }
	        set
	        {
	            if (value == _useCurrentApiImplementation)
	            {
	                return;
	            }
	            _useCurrentApiImplementation = value;
	            OnPropertyChanged("UseCurrentAPIImplementation");
	        }
	    }

	    private KeyValuePair<string, List<ServerConfig>> _selectedBroker;
		public KeyValuePair<string, List<ServerConfig>> SelectedBroker
		{
			get { return _selectedBroker; }
			set
			{
				// KeyValuePair equality compares the key and the list reference, so assigning the
				// pair already selected does not rerun BrokerChanged.
				if (value.Equals(_selectedBroker))
				{
					return;
				}
				_selectedBroker = value;
				OnPropertyChanged("SelectedBroker");
				// Called after the field is assigned, because BrokerChanged reads _selectedBroker
				// directly.
				BrokerChanged();
			}
		}

        private double _balance;
		public double Balance
		{
			get { return _balance; }
			set
			{
				if (value.Equals(_balance))
				{
					return;
				}
				_balance = value;
				OnPropertyChanged("Balance");
			}
		}

	    private string _selectedBrokerPlatform;
		public string SelectedBrokerPlatform 
        {
		    get { return _selectedBrokerPlatform; }
            set
            {
                if (value == _selectedBrokerPlatform)
                {
                    return;
                }
                _selectedBrokerPlatform = value;
                OnPropertyChanged("SelectedBrokerPlatform");

                // A null platform gives false; any label other than the Metatrader one gives true.
                UseCurrentAPIImplementation = _selectedBrokerPlatform != null
                    && !_selectedBrokerPlatform.Equals(MT_API_IMPLEMENTATION, StringComparison.InvariantCulture);

                // The list is rebuilt from scratch on every platform change, and its first entry
                // becomes the selected server.
                ServerList.Clear();
                if (UseCurrentAPIImplementation)
                {
                    ServerList.Add(new ServerConfig { Name = Broker.Broker.FXCM_API_DEMO });
                    ServerList.Add(new ServerConfig { Name = Broker.Broker.FXCM_API_REAL });
                }
                else
                {
                    foreach (var s in _selectedBroker.Value)
                    {
                        ServerList.Add(s);
                    }
                }
                SelectedServer = ServerList.First();
            }
        }


		private ServerConfig _selectedServer;
		public ServerConfig SelectedServer 
        {
		    get { return _selectedServer; }
		    set
		    {
		        // The static object.Equals handles a null on either side before comparing.
		        if (Equals(value, _selectedServer))
		        {
		            return;
		        }
		        _selectedServer = value;
		        OnPropertyChanged("SelectedServer");
		    }
		}

		/// <summary>
		/// Server names whose host, when LoadBrokers builds the list, is taken from this table
		/// instead of being read from the server's file.
		/// </summary>
		private readonly Dictionary<string, string> _correctHosts =
			new Dictionary<string, string>
			{
				{"FXCM-EURDemo01", "mt4d02.fxcorporate.com"},
				{"FXCM-GBPDemo01", "mt4d04.fxcorporate.com"},
				{"FXCM-CADReal01", "mt4r08.fxcorporate.com"},
				{"FXCM-EURReal01", "mt4r02.fxcorporate.com"},
				{"FXCM-USDReal01", "mt4r01.fxcorporate.com"},
				{"FXCM-USDReal02", "mt4r06.fxcorporate.com"},
				{"FXCM-USDReal03", "mt4r09.fxcorporate.com"}
			};

        /// <summary>
        /// Collections must exist before LoadBrokers fills Brokers, and DataContext is set before
        /// InitializeComponent so bindings resolve against this window. The platform is set through
        /// its field to skip the setter's server-list refill.
        /// </summary>
        public wndAddAccount(Core core, AccountParams account = null)
        {
            Brokers = new Dictionary<string, List<ServerConfig>>();
            ServerList = new ObservableCollection<ServerConfig>();
            BrokerPlatform = new ObservableCollection<string>();
            _selectedBrokerPlatform = MT_API_IMPLEMENTATION;
            LoadBrokers();
            DataContext = this;
            InitializeComponent();
            _core = core;
            // Kept for new accounts; when editing, it is replaced only if the account is a demo
            // one.
            Balance = 50000; //default value;
            if (Brokers.Count > 0)
            {
                // Setting the broker already runs BrokerChanged, which picks the first server
                // whenever the key is non-empty; the assignment below then sees an equal value and
                // changes nothing.
                SelectedBroker = Brokers.First();
                if (SelectedBroker.Value != null)
                {
                    if (SelectedBroker.Value.Count > 0)
                        SelectedServer = SelectedBroker.Value.First();
                }
            }
            if (account != null)
            {
                Account = account;
                // Edit mode: _isModify later skips the duplicate-name check and keeps the existing
                // user id of a demo account.
                txtUser.Text = Account.User.ToString();
                txtPass.Password = Account.Password;
                txtName.Text = account.Name;
                _isModify = true;
                if (account.IsManually)
                {
                    txtPort.Text = Account.Port.ToString();
                    txtHost.Text = Account.Host;
                    txtConfig.Text = Account.ConfigFilePath;
                    // Manual accounts are shown under the "Other" broker, which LoadBrokers
                    // appends with an empty server list.
                    SelectedBroker = Brokers.FirstOrDefault(p => p.Key.Equals("Other"));
                }
                else
                {
                    // Restored before the broker is chosen so that BrokerChanged selects the
                    // matching platform for the broker that offers one.
                    UseCurrentAPIImplementation = Account.UseCurrentAPIImplementation;
                    var selectedItem = Brokers.FirstOrDefault(p => p.Key.Equals(account.BrokerName));
                    // A default KeyValuePair, with a null Value, means no broker had the saved
                    // name; the first broker is used instead.
                    if (selectedItem.Value == null)
                    {
                        MessageBox.Show(this, string.Format("Can`t find broker with name '{0}'", account.BrokerName),
                            "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        selectedItem = Brokers.FirstOrDefault();
                    }
                    // Because the setter ignores an equal pair, BrokerChanged is called directly
                    // when the wanted broker is already selected, so the restored platform flag is
                    // still applied.
                    if (selectedItem.Value != null && selectedItem.Equals(SelectedBroker))
                        BrokerChanged();
                    else
                        SelectedBroker = selectedItem;
                    if (String.IsNullOrEmpty(SelectedBroker.Key) && Brokers.Count > 0)
                    {
                        SelectedBroker = Brokers.First();
                        if (SelectedBroker.Value.Count > 0)
                            SelectedServer = ServerList.First();
                    }
                    else if (SelectedBroker.Value != null && SelectedBroker.Value.Count > 0)
                        SelectedServer = ServerList.FirstOrDefault(p => p.Name != null && p.Name.Equals(account.ServerName)) ?? ServerList.First();    
                }
                
                if (account.IsDemo)
                    Balance = account.Balance;
            }
            else
            {
                Account = new AccountParams();
            }
            // Set in both create and edit mode from the connector's current user.
            Account.UserName = _core.Connector.UserName;
        }

        /// <summary>
        /// Each subfolder of ServerConfigFolder that holds at least one file becomes a broker, and
        /// each file becomes a server named after the file without its extension. A file that fails
        /// to parse is reported and skipped while its broker stays. Any other exception shows its
        /// message and ends the load, including the three fixed entries.
        /// </summary>
        private void LoadBrokers()
        {
            try
            {
                var directories = Directory.GetDirectories(Core.GlobalCore.ServerConfigFolder);
                foreach (var directory in directories)
                {
                    DirectoryInfo dInfo = new DirectoryInfo(directory);
                    var files = Directory.GetFiles(directory);
                    if (files.Length > 0)
                    {
                        Brokers.Add(dInfo.Name, new List<ServerConfig>());
                        foreach (var file in files)
                        {
                            try
                            {
                                var server = Path.GetFileNameWithoutExtension(file);
                                Brokers[dInfo.Name].Add(
                                    new ServerConfig
                                    {
                                        Name = server,
                                        Port = BrokerHelper.GetServerPort(file),
                                        Host = _correctHosts.ContainsKey(server)
                                            ? _correctHosts[server]
                                            : BrokerHelper.GetServerHost(file)
                                    });
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("Failed to parse .svr file: " + file);
                            }
                        }
                    }
                }
                Brokers.Add(Broker.Broker.FOREX_DEMO_BROKER, new List<ServerConfig>());
                Brokers.Add(Broker.Broker.STOCKS_DEMO_BROKER, new List<ServerConfig>());
                Brokers.Add("Other", new List<ServerConfig>());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

		private void Search_OnClick(object sender, RoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog {Filter = "Config Files |*.srv"};
			if(openFileDialog.ShowDialog() == true)
			{
				txtConfig.Text = openFileDialog.FileName;
				// Save's manual path checks this property rather than the text box, so the path
				// only counts once it is chosen here or loaded from an edited account.
				Account.ConfigFilePath = openFileDialog.FileName;
			}
			// This check and the parse below also run when the file dialog was cancelled, using
			// whatever path the text box already holds.
			if (!String.IsNullOrEmpty(txtConfig.Text) && !File.Exists(txtConfig.Text))
			{
				MessageBox.Show("Config file not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}

			try
			{
				txtPort.Text = BrokerHelper.GetServerPort(txtConfig.Text).ToString();
				txtHost.Text = BrokerHelper.GetServerHost(txtConfig.Text);
			}
			catch
			{
				MessageBox.Show("Can't parse config file.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
			}
		}

		private void TxtBox_ValidateDigitInput(object sender, TextCompositionEventArgs e)
		{
		}

		private void Cancel_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the modal dialog with a false result.
			DialogResult = false;
		}

		private void Save_OnClick(object sender, RoutedEventArgs e)
		{
			int port = 0;
			string host = string.Empty;
			// Demo status follows the broker key, compared case-insensitively with the two demo
			// broker names.
			if (SelectedBroker.Key.Equals(Broker.Broker.FOREX_DEMO_BROKER, StringComparison.InvariantCultureIgnoreCase)
			    || SelectedBroker.Key.Equals(Broker.Broker.STOCKS_DEMO_BROKER, StringComparison.InvariantCultureIgnoreCase))
				Account.IsDemo = true;
			else
				Account.IsDemo = false;
			if (!IsManual())
			{
				if (!Account.IsDemo)
				{
				    if (SelectedServer != null)
				    {
				        host = SelectedServer.Host;
				        port = SelectedServer.Port;
				    }
				    else
				    {
                        MessageBox.Show(this, "Select your broker and server please.", "Info");
						return;
				    }
					// These names and the platform flag are what the constructor uses to restore
					// the selection when the account is edited.
					if (!String.IsNullOrEmpty(SelectedBroker.Key) && SelectedServer != null)
					{
						Account.ServerName = SelectedServer.Name;
						Account.BrokerName = SelectedBroker.Key;
					    Account.UseCurrentAPIImplementation = UseCurrentAPIImplementation;
				    }
			        else
			        {
                        MessageBox.Show(this, "Select your broker and server please.", "Info");
						return;
				    }
				}
				else
				{
					// Demo accounts get the fixed server name "Demo"; host stays empty and port
					// stays 0.
					Account.ServerName = "Demo";
					Account.BrokerName = SelectedBroker.Key;
				}	

			}
			else
			{
				// Manual entry needs an existing config file, a non-empty host and a port that
				// parses as an int.
				if (!File.Exists(Account.ConfigFilePath))
				{
                    MessageBox.Show(this, "Config. file not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
					return;
				}
				if (string.IsNullOrEmpty(txtHost.Text))
				{
                    MessageBox.Show(this, "Please enter Host name.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
					return;
				}
				if (string.IsNullOrEmpty(txtPort.Text))
				{
                    MessageBox.Show(this, "Please specify Port.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
					return;
				}
			    if (!Int32.TryParse(txtPort.Text, out port))
			    {
                    MessageBox.Show(this, "Invalid Port.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
				host = txtHost.Text;
			}

			// && binds tighter than ||, so the name is always required while user and password are
			// required only for non-demo accounts; for example a demo broker with an empty user
			// and the name "A" passes.
			if ((string.IsNullOrEmpty(txtPass.Password) || String.IsNullOrEmpty(txtUser.Text)) && !Account.IsDemo ||
			    (String.IsNullOrEmpty(txtName.Text)))
			{
                MessageBox.Show(this, "Required fields is empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}
			// Only new accounts are checked, by case-sensitive name against the current broker's
			// accounts.
			if (!_isModify && _core.Broker.CurrentBroker.Accounts.ToList().Exists(p => p.Name.Equals(txtName.Text, StringComparison.InvariantCulture)))
			{
                MessageBox.Show(this, "Account with same name already exist.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			var user = txtUser.Text;
			// New demo accounts get a generated id and ignore the user box; edited demo accounts
			// keep what the box holds.
			if (Account.IsDemo && !_isModify)
				user = GetUserIdFordemoAccount();

			// These fields are written only after every check passes; IsDemo and the broker and
			// server names above are already set when a check returns early.
			Account.Port = port;
			Account.User = user;
			Account.Password = txtPass.Password;
			Account.Host = host;
			Account.IsManually = IsManual();
			Account.Name = txtName.Text;
			Account.ConfigFilePath = txtConfig.Text;
			Account.Balance = Balance;
			DialogResult = true;
		}

		/// <summary>
		/// Counts up from 100000 until no account of the current broker uses that id, compared as
		/// text; with users 100000 and 100001 present it returns "100002".
		/// </summary>
		private string GetUserIdFordemoAccount()
		{
			var initID = 100000;
			while (_core.Broker.CurrentBroker.Accounts.ToList().Any(p => p.User.Equals(initID.ToString(), StringComparison.InvariantCultureIgnoreCase)))
			{
				initID++;
			}

			return initID.ToString();
		}

		private bool IsManual()
		{
			// "Other" is the broker used for manually entered host, port and config file.
			return SelectedBroker.Key == "Other";
		}

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means an unsubscribe between the check and the call cannot
			// leave a null delegate to invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion //INotifyPropertyChanged Implementation

	    private void BrokerChanged()
		{
			ServerList.Clear();
			// The server list always starts as the selected broker's folder servers; the platform
			// logic below may replace it.
			foreach(var s in _selectedBroker.Value)
			{
				ServerList.Add(s);
			}

			if (!String.IsNullOrEmpty(_selectedBroker.Key) && _selectedBroker.Value.Count > 0)
				SelectedServer = _selectedBroker.Value.First();

			if (SelectedBroker.Key.Equals(Broker.Broker.FOREX_DEMO_BROKER, StringComparison.InvariantCultureIgnoreCase)
			    || SelectedBroker.Key.Equals(Broker.Broker.STOCKS_DEMO_BROKER, StringComparison.InvariantCultureIgnoreCase))
				IsDemoBrokerSelected = true;
			else
				IsDemoBrokerSelected = false;

			// Only the broker whose key equals FXCM_API_BROKER offers the platform choice.
			if (SelectedBroker.Key.Equals(Broker.Broker.FXCM_API_BROKER, StringComparison.InvariantCulture))
			{
			    IsSupportCurrentPlatformAPI = true;
                BrokerPlatform.Clear();
                BrokerPlatform.Add(MT_API_IMPLEMENTATION);
                BrokerPlatform.Add(FXCM_API_IMPLEMENTATION);
			    if (!UseCurrentAPIImplementation)
			    {
			        // If the platform is already this label, the setter returns early, but
			        // ServerList already holds the folder servers loaded above, so the result is
			        // the same.
			        SelectedBrokerPlatform = MT_API_IMPLEMENTATION;
			    }
                else
                {
                    // Clearing the field first forces the setter to run even when this label is
                    // already selected, so the folder servers just loaded are replaced with the
                    // two API servers.
                    _selectedBrokerPlatform = null;
                    SelectedBrokerPlatform = FXCM_API_IMPLEMENTATION;
                }
			}
            else
            {
                IsSupportCurrentPlatformAPI = false;
                // Other brokers keep their folder servers and drop the API flag; the
                // BrokerPlatform entries are left as they were.
                UseCurrentAPIImplementation = false;
            }
		}
	}
}
