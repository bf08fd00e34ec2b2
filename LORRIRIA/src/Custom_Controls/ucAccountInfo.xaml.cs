/*
 * Shows account info for every active, connected account of the current broker in a data grid, and
 * rebuilds that list whenever the broker or its connections change. Broker events may arrive off
 * the UI thread, so the handlers queue UpdateInfo on the dispatcher. The subscriptions made in the
 * constructor are removed in OnClosing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using System.Windows.Controls;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    /// Interaction logic for ucAccountInfo.xaml
    /// </summary>
    public partial class ucAccountInfo : UserControl, IMwiChildContent
    {
        private readonly Core _core;
        /// <summary>
        /// Bound as the grid's ItemsSource; UpdateInfo clears and refills it rather than merging
        /// changes.
        /// </summary>
        private readonly ObservableCollection<IAccountInfo> _sourceInfo;
        #region Initialization and disposing
        public ucAccountInfo(Core core)
        {
            InitializeComponent();

            _core = core;
            _sourceInfo = new ObservableCollection<IAccountInfo>();
            dgAccounts.ItemsSource = _sourceInfo;

            _core.Broker.ConnectionsCollectionChenged += BrokerOnConnectionsChanged;
            _core.Broker.BrokerChanged += BrokerOnBrokerChanged;
            // Fills the grid once at construction, before any broker event has fired.
            UpdateInfo();
        }

        #endregion

        private void BrokerOnBrokerChanged(object sender, EventArgs eventArgs)
        {
            // The bound collection must change on the UI thread; BeginInvoke queues the update
            // without waiting for it.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateInfo));
                return;
            }
            UpdateInfo();
        }

        private void BrokerOnConnectionsChanged(object sender, EventArgs eventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateInfo));
                return;
            }
            UpdateInfo();
        }

        private void UpdateInfo()
        {
            _sourceInfo.Clear();
            // ToList copies the accounts before filtering, so the loop does not enumerate the
            // broker's own collection directly.
            foreach (var account in _core.Broker.CurrentBroker.Accounts.ToList().Where(p => p.IsActive && p.IsConnected))
            {
                _sourceInfo.Add(account.AccountInfo);
            }
        }


        #region IMwiChildContent implementation

        public MwiChild ParentWindow { get; set; }

        public void LoadState(object state)
        {
            //currently no state is using
        }

        public object SaveState()
        {
            // no state saving is necessary
            return null;
        }

        /// <summary>
        /// Called on parent closing. 
        /// </summary>
        public bool OnClosing()
        {
            // Detaching both handlers stops the broker from calling into this control after its
            // window closes.
            _core.Broker.ConnectionsCollectionChenged -= BrokerOnConnectionsChanged;
            _core.Broker.BrokerChanged -= BrokerOnBrokerChanged;
            return true;
        }
       
        public void OnParentDragging(bool isDragging)
        {
        }


        #endregion
    }
}
