/*
 * A WPF dialog that splits one order's amount across several target rows, each with its own
 * stop-loss and take-profit, and one trailing setting shared by all rows. The constructor loads
 * the given targets, gives them all the first target's trailing settings, and pads the list to two
 * rows. For market orders it also subscribes to broker symbol updates to keep each row's last
 * price current. Adding or deleting a row spreads the order amount again, and every row Amount
 * change sums TotalAmount again, which recolors the amount display. OK is enabled only when the
 * totals match and the rows' SL/TP levels are in order; closing detaches every handler.
 */
namespace LORRIRIA.Windows {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using static LORRIRIA.Core;
    using Interfaces;
    using JetBrains.Annotations;
    using MVVM;
    public partial class wndMultipleTargets : Window, INotifyPropertyChanged {
        #region fields
        /// <summary>
        /// The order's side, symbol and type set the title, whether quotes are subscribed and which
        /// quote is used; it is also the lock object while rows take a new last price.
        /// </summary>
        private readonly Order _order;
        private double _lastPrice;
        private string _format;
        private double _points;
        private decimal _totalAmount;
        private decimal _orderAmount;
        private decimal _slSelectedTrailingMgn;
        private ETrailingType _slSelectedTrailingType;
        private ETrailingType _tpSelectedTrailingType;
        private decimal _tpSelectedTrailingMgn;
        private Brush _orderAmountForegraund;
        #endregion
        #region Properties
        /// <summary>
        /// The constructor fills this list, and the delete and add commands read its Count to
        /// decide whether they may run.
        /// </summary>
        public ObservableCollection<TargetDescription> Items {
            get; set;
        }
        /// <summary>
        /// Always the sum of the row Amounts, refreshed from ItemOnPropertyChanged and
        /// RecalculateAmounts; each change recolors the display against OrderAmount.
        /// </summary>
        public decimal TotalAmount {
            get {
                return _totalAmount;
            }
            set {
                if (value.Equals(_totalAmount)) return;
                _totalAmount = value;
                OnPropertyChanged("TotalAmount");
                SetAmountForegraund();
            }
        }
        public decimal OrderAmount {
            get {
                return _orderAmount;
            }
            set {
                if (value.Equals(_orderAmount)) return;
                _orderAmount = value;
                OnPropertyChanged("OrderAmount");
                SetAmountForegraund();
            }
        }
        public decimal SLSelectedTrailingMgn {
            get {
                return _slSelectedTrailingMgn;
            }
            set {
                if (value == _slSelectedTrailingMgn) return;
                _slSelectedTrailingMgn = value;
                OnPropertyChanged("SLSelectedTrailingMgn");
            }
        }
        public ETrailingType SLSelectedTrailingType {
            get {
                return _slSelectedTrailingType;
            }
            set {
                if (value == _slSelectedTrailingType) return;
                _slSelectedTrailingType = value;
                OnPropertyChanged("SLSelectedTrailingType");
            }
        }
        public decimal TPSelectedTrailingMgn {
            get {
                return _tpSelectedTrailingMgn;
            }
            set {
                if (value == _tpSelectedTrailingMgn) return;
                _tpSelectedTrailingMgn = value;
                OnPropertyChanged("TPSelectedTrailingMgn");
            }
        }
        public ETrailingType TPSelectedTrailingType {
            get {
                return _tpSelectedTrailingType;
            }
            set {
                if (value == _tpSelectedTrailingType) return;
                _tpSelectedTrailingType = value;
                OnPropertyChanged("TPSelectedTrailingType");
            }
        }
        /// <summary>
        /// Black when TotalAmount equals OrderAmount exactly, IndianRed otherwise.
        /// </summary>
        public Brush OrderAmountForegraund {
            get {
                return _orderAmountForegraund;
            }
            set {
                if (Equals(value, _orderAmountForegraund)) return;
                _orderAmountForegraund = value;
                OnPropertyChanged("OrderAmountForegraund");
            }
        }
        public ICommand DeleteTargetCommand {
            get;
            set;
        }
        public ICommand AddNewTargetCommand {
            get;
            set;
        }
        public ICommand OkCommand {
            get;
            set;
        }
        public ICommand CopyAllCommand {
            get;
            set;
        }
        public ICommand CancelCommand {
            get;
            set;
        }
        #endregion
        #region Constructors
        public  wndMultipleTargets(
          Order order, string format, double points, double lastPrice, decimal amount, 
          System.Collections.Generic.List<TargetDescription> targets) {
            _order = order;
            _format = format;
            _points = points;
            _lastPrice = lastPrice;            
            OrderAmount = amount;

            Items = new ObservableCollection<TargetDescription>();            

            // Delete runs only while more than two rows exist and add only while fewer than five;
            // the constructor itself adds every incoming target without a cap.
            DeleteTargetCommand = new DelegateCommand(DeleteExecute, o => Items.Count > 2);
            AddNewTargetCommand = new DelegateCommand(AddExecute, o => Items.Count < 5);
            CancelCommand = new DelegateCommand(CancelExecute);
            // Evaluating this also runs ValidateItemsPrice, which writes condition prices into the
            // rows each time, so the check has side effects.
            OkCommand = new DelegateCommand(OkExecute, o => OrderAmount == TotalAmount && ValidateItemsPrice());
            CopyAllCommand = new DelegateCommand(CopyAllExecute);

            SLSelectedTrailingType = ETrailingType.Stop;
            TPSelectedTrailingType = ETrailingType.Stop;
            SLSelectedTrailingMgn = 1m;
            TPSelectedTrailingMgn = 1m;

            DataContext = this;

            InitializeComponent();

            Title = (_order.Side == EOrderSide.Buy ? "Buying " : "Selling ") + order.Symbol;

            // The first target's trailing margins and types become the shared selection, and the
            // loop below writes them onto every target so all rows agree.
            if (targets.Count > 0) {
                TargetDescription target = targets.First();
                SLSelectedTrailingMgn = target.SLTrailingStop;
                TPSelectedTrailingMgn = target.TPTrailingStop;
                SLSelectedTrailingType = target.SLTrailigType;
                TPSelectedTrailingType = target.TPTrailigType;
            }
            
            foreach (TargetDescription target in targets) {
                target.SLTrailingStop = SLSelectedTrailingMgn;
                target.TPTrailingStop = TPSelectedTrailingMgn;
                target.SLTrailigType = SLSelectedTrailingType;
                target.TPTrailigType = TPSelectedTrailingType;
                target.PropertyChanged += ItemOnPropertyChanged;
                // Counter numbers rows from 1 in insertion order.
                target.Counter = Items.Count + 1;
                Items.Add(target);                
            }

            // Incoming amounts are kept as given; only when padding calls AddItem does
            // RecalculateAmounts overwrite them with an even split.
            TotalAmount = Items.ToList().Sum(p => p.Amount);

            while (Items.Count < 2) {
                AddItem();
            }

            // Only market orders follow live quotes; for other types LastPrice stays at the value
            // passed in.
            if (order.Type == EOrderType.Market) {
                GlobalCore.Broker.SymbolUpdateNeeded += BrokerOnSymbolUpdateNeeded;
            }
        } 
        #endregion

        #region Command handlers
        /// <summary>
        /// Copies each row's SLValue and TPValue into its SL and TP.
        /// </summary>
        private void CopyAllExecute(object o) {
            foreach (TargetDescription target in Items.ToList()) {
                target.SL = target.SLValue;
                target.TP = target.TPValue;
            }
        }

        /// <summary>
        /// The parameter is the row to remove; any other argument does nothing. The split is then
        /// recomputed over the remaining rows.
        /// </summary>
        private void DeleteExecute(object o) {
            TargetDescription item = o as TargetDescription;
            if (item != null) {
                Items.Remove(item);
                item.PropertyChanged -= ItemOnPropertyChanged;
                RecalculateAmounts();
            }
        }

        private void AddExecute(object o) {
            AddItem();
        } 
        #endregion

        /// <summary>
        /// Each new row's SL and TP margins are one above the last row's (5, 6, 7…). The 0.1 amount
        /// stays only if RecalculateAmounts finds no usable share.
        /// </summary>
        private void AddItem() {
            decimal marginSl = 5;
            decimal marginTp = 5;
            if (Items.Count > 0) {
                marginSl = Items.Last().SLMargin + 1;
                marginTp = Items.Last().TPMargin + 1;                
            }
            TargetDescription item = new TargetDescription {
                Side = _order.Side,
                Amount = 0.1m,
                Points = _points,
                StringFormat = _format,
                SLMargin = marginSl,
                TPMargin = marginTp,
                Counter = Items.Count + 1,
                LastPrice = _lastPrice
            };
            item.PropertyChanged += ItemOnPropertyChanged;
            Items.Add(item);
            RecalculateAmounts();
        }

        private void RecalculateAmounts() {
            // Integer division of the whole-unit part: an amount of 7 over 3 rows gives 2. If that
            // is 0, the fallback uses hundredths: 1.5 over 2 rows gives (int)1.5/2 = 0, then 0.75.
            decimal amount = (int)OrderAmount/Items.Count;            
            if (amount == 0) {
                amount = OrderAmount / Items.Count;
                amount = decimal.Truncate(amount*100) / 100;
            }

            // No share of at least 0.01 fits, as with 0.01 over two rows, so the amounts stay
            // untouched and only the total is recomputed.
            if (amount == 0) {
                TotalAmount = Items.ToList().Sum(p => p.Amount);
                return;
            }

            foreach(TargetDescription item in Items)
                item.Amount = 0;

            // Round-robin fill that relies on ItemOnPropertyChanged to refresh TotalAmount after
            // each Amount set. For 7 over 3 rows with share 2: 2,2,2 makes 6; the next +2
            // overshoots to 8, so that row is zeroed and set to 7 − 4 = 3, giving 3,2,2.
            do {
                foreach (TargetDescription item in Items.ToList()) {
                    item.Amount += amount;
                    TotalAmount = Items.ToList().Sum(p => p.Amount);
                    if (OrderAmount == TotalAmount)
                        break;
                    if (OrderAmount < TotalAmount) {
                        item.Amount = 0;
                        item.Amount = OrderAmount - Items.ToList().Sum(p => p.Amount);
                        break;
                    }
                }
            } while (OrderAmount != TotalAmount);
        }

        /// <summary>
        /// The name match ignores case; each Amount change, including those made inside
        /// RecalculateAmounts, recomputes the total.
        /// </summary>
        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("Amount", StringComparison.CurrentCultureIgnoreCase)) {
                TotalAmount = Items.ToList().Sum(p => p.Amount);
            }
        }

        /// <summary>
        /// The command's CanExecute checks the total, but it is checked again here, along with a
        /// minimum of 0.01 per row.
        /// </summary>
        private void OkExecute(object o) {

            if (TotalAmount != OrderAmount) {
                ShowMsg("Wrong orders amount.");
                return;
            }
            if (Items.Any(p => p.Amount < 0.01m)) {
                ShowMsg("Wrong order amount.");
                return;
            }

            // The shared trailing settings are written onto each row before it is checked, so rows
            // carry them when the dialog returns true; the message numbers targets from 1.
            foreach (TargetDescription target in Items.ToList()) {
                target.SLTrailingStop = SLSelectedTrailingMgn;
                target.TPTrailingStop = TPSelectedTrailingMgn;
                target.SLTrailigType = SLSelectedTrailingType;
                target.TPTrailigType = TPSelectedTrailingType;
                if (!IsValidSlTp(target)) {
                    ShowMsg("Invalid order SL/TP. Target №" + (Items.IndexOf(target) + 1));
                    return;
                }
            }
            
            DialogResult = true;
        }

        /// <summary>
        /// A LastPrice of 0 means there is no quote, so the row passes. The threshold is LastPrice
        /// − Points×10: with Points 0.0001 and last 1.2000, a buy SL must be at most 1.1990 and a
        /// buy TP at least 1.1990; for sells both comparisons are reversed against the same
        /// threshold.
        /// </summary>
        private bool IsValidSlTp(TargetDescription item) {
            if (item.LastPrice == 0) return true;
            decimal margin = (decimal) item.Points*10;
            if (item.Side == EOrderSide.Buy) {
                if (item.UseSL && item.SL > (decimal) item.LastPrice - margin)
                    return false;
                if (item.UseTP && item.TP < (decimal) item.LastPrice - margin)
                    return false;
            } else {
                if (item.UseSL && item.SL < (decimal) item.LastPrice - margin)
                    return false;
                if (item.UseTP && item.TP > (decimal) item.LastPrice - margin)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// When called off the UI thread it re-posts itself through the Dispatcher, because the
        /// message box is owned by this window.
        /// </summary>
        private void ShowMsg(string msg) {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => ShowMsg(msg)));
                return;
            }
            MessageBox.Show(this, msg, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CancelExecute(object o) {
            DialogResult = false;            
        }

        /// <summary>
        /// Detaching here means the broker event and the rows no longer reference the closed
        /// window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (_order.Type == EOrderType.Market) {
                GlobalCore.Broker.SymbolUpdateNeeded -= BrokerOnSymbolUpdateNeeded;
            }

            foreach (TargetDescription target in Items.ToList()) {
                target.PropertyChanged -= ItemOnPropertyChanged;
            }
        }

        /// <summary>
        /// Quotes count only for the connected default account and the order's symbol, matched
        /// without regard to case. Buys take the Bid and sells take the Ask, and the first row's
        /// condition prices follow that new last price.
        /// </summary>
        private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs e) {
            if (GlobalCore.Broker == null) 
                return;
            AccountParams acc = GlobalCore.Broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsConnected && p.IsDefault);
            if (acc == null || e.BrokerAccount != acc.AccountID) 
                return;

            if (!e.Symbol.Equals(_order.Symbol, StringComparison.InvariantCultureIgnoreCase)) return;
            lock (_order) {
                foreach (TargetDescription item in Items.ToList()) {
                    item.LastPrice = _order.Side == EOrderSide.Buy ? e.Bid : e.Ask;
                }
            }
            if (Items.Count > 0) {                
                Items.First().TPConditionPrice = Items.First().SLConditionPrice = (decimal)Items.First().LastPrice;
            }
        }

        /// <summary>
        /// Compares each row with every later row; fewer than two rows always pass. The first row's
        /// condition prices become its last price, and each later row's become the SL/TP of the row
        /// just before it, unless an early return stops the loop first. For buys a later SL may not
        /// be above an earlier one and a later TP may not be below; sells reverse both. A pair is
        /// compared only when both rows use that level.
        /// </summary>
        private bool ValidateItemsPrice() {
            for (int i = 0; i < Items.Count-1; i++) {
                TargetDescription lastItem = Items[i];
                if (i == 0) {
                    lastItem.TPConditionPrice = lastItem.SLConditionPrice = (decimal)lastItem.LastPrice;
                }
                for (int j = i + 1; j < Items.Count; j++) {
                    TargetDescription item = Items[j];
                    item.SLConditionPrice = lastItem.SL;
                    item.TPConditionPrice = lastItem.TP;
                    if (lastItem.Side == EOrderSide.Buy) {
                        if (lastItem.UseSL && item.UseSL && lastItem.SL < item.SL) {
                            return false;
                        }
                        if (lastItem.UseTP && item.UseTP && lastItem.TP > item.TP) {
                            return false;
                        }
                    } else {
                        if (lastItem.UseSL && item.UseSL && lastItem.SL > item.SL) {
                            return false;
                        }
                        if (lastItem.UseTP && item.UseTP && lastItem.TP < item.TP) {
                            return false;
                        }
                    }

                    
                }
            }
            return true;
        }
        /// <summary>
        /// Re-posts itself to the UI thread when needed, because brushes bound to the view are set
        /// here.
        /// </summary>
        private void SetAmountForegraund() {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(SetAmountForegraund));
                return;
            }
            OrderAmountForegraund = TotalAmount == OrderAmount ? Brushes.Black : Brushes.IndianRed;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
