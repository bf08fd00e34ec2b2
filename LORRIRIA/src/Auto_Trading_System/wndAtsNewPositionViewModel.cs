/*
 * Backs a new-position window: it holds the order's fields as change-notifying properties, fills
 * them with defaults from Core.GlobalCore and shows a live price for the chosen symbol. Order
 * converts in both directions between these properties and an AtsOrder. Setting it copies the
 * order into the form, and reading it writes the form back into that same stored instance. While
 * the window is open, broker symbol updates set LastPrice. Closed must be called at the end to
 * detach that handler. Whenever OrderType or OrderSide is set, the overridden OnPropertyChanged
 * recomputes OperationDirection from the pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;

namespace LORRIRIA.Auto_Trading_System
{
    internal class wndAtsNewPositionViewModel : ViewModelBase
    {
        /// <summary>
        /// OperationDirection text: Limit Buy and Stop Sell show " + ", and Limit Sell and Stop Buy
        /// show " - ".
        /// </summary>
        private const string Less = " + ";
        private const string Greater = " - ";
        private bool _useATRStop = false;
        private bool _useATRLimit = false;
        private bool _useDLimit = false;
        private string _symbol;
        private double _amount;
        private int _rate;
        private string _comment;
        private EOrderType _orderType;
        private EOrderSide _orderSide;
        private double _slPips;
        private double _slDollars;
        private double _tpPips;
        private double _tpDollars;
        private AtsOrder _order;
        private EPriceUnit _tpPriceUnit;
        private bool _slNoneChecked;
        private bool _slPipsChecked;
        private bool _slDollarsChecked;
        private EPriceUnit _slPriceUnit;


        private EPriceUnit _slPriceUnit1;

        private object _selectedItm;

        public ObservableCollection<string> Symbols { get; set; }
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (value == _symbol) return;
                _symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        public double Amount
        { 
            get { return _amount; }
            set
            {
                if (value.Equals(_amount)) return;
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }
        public int Rate
        { 
            get { return _rate; }
            set
            {
                if (value.Equals(_rate)) return;
                _rate = value;
                OnPropertyChanged("Rate");
            }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                if (value == _comment) return;
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public EOrderType OrderType
        {
            get { return _orderType; }
            set
            {
                if (value == _orderType) return;
                _orderType = value;
                OnPropertyChanged("OrderType");
            }
        }

        public EOrderSide OrderSide
        {
            get { return _orderSide; }
            set
            {
                if (value == _orderSide) return;
                _orderSide = value;
                OnPropertyChanged("OrderSide");
            }
        }

        /// <summary>
        /// The getter and setter use _slPriceUnit1, not _slPriceUnit, so Order reads and writes the
        /// stop-loss unit through this field.
        /// </summary>
        public EPriceUnit SlPriceUnit
        {
            get { return _slPriceUnit1; }
            set
            {
                if (value == _slPriceUnit1) return;
                _slPriceUnit1 = value;
                OnPropertyChanged("SlPriceUnit");
            }
        }

        private ETrailingType _trailingType;
        public ETrailingType TrailingType
        {
            get { return _trailingType; }
            set
            {
                if (value == _trailingType) return;
                _trailingType = value;
                OnPropertyChanged("TrailingType");
            }
        }

        private double _trailingMargin;
        public double TrailingMargin
        {
            get { return _trailingMargin; }
            set
            {
                if (value.Equals(_trailingMargin)) return;
                _trailingMargin = value;
                OnPropertyChanged("TrailingMargin");
            }
        }

        private double _slValue;
        public double SlValue
        {
            get { return _slValue; }
            set
            {
                if (value.Equals(_slValue)) return;
                _slValue = value;
                OnPropertyChanged("SlValue");
            }
        }

        public EPriceUnit TpPriceUnit
        {
            get { return _tpPriceUnit; }
            set
            {
                if (value == _tpPriceUnit) return;
                _tpPriceUnit = value;
                OnPropertyChanged("TpPriceUnit");
            }
        }

        private double _tpValue;
        public double TpValue
        {
            get { return _tpValue; }
            set
            {
                if (value.Equals(_tpValue)) return;
                _tpValue = value;
                OnPropertyChanged("TpValue");
            }
        }

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private string _lastPrice;
        public string LastPrice
        {
            get { return _lastPrice; }
            set
            {
                if (value == _lastPrice) return;
                _lastPrice = value;
                OnPropertyChanged("LastPrice");
            }
        }

        private string _operationDirection;
        public string OperationDirection
        {
            get { return _operationDirection; }
            set
            {
                if (value == _operationDirection) return;
                _operationDirection = value;
                OnPropertyChanged("OperationDirection");
            }
        }

        public bool UseATRStop
        {
            get
            {
                return _useATRStop;
            }
            set
            {
                if (_useATRStop != value)
                {
                    _useATRStop = value;
                    OnPropertyChanged("UseATRStop");
                }
            }
        }

        /// <summary>
        /// Turning this on first clears UseDLimit through its setter, which raises UseDLimit's own
        /// notification, so at most one of the two limit flags is true. Turning it off leaves
        /// UseDLimit as it is, and that nested setter call does not come back here because it only
        /// reacts to true.
        /// </summary>
        public bool UseATRLimit
        {
            get
            {
                return _useATRLimit;
            }
            set
            {
                if (_useATRLimit != value)
                {
                    if (value && UseDLimit) UseDLimit = false;
                    _useATRLimit = value;
                    OnPropertyChanged("UseATRLimit");
                }
            }
        }

        /// <summary>
        /// Mirror of UseATRLimit: turning this on clears UseATRLimit through its setter, and
        /// turning it off changes nothing else.
        /// </summary>
        public bool UseDLimit
        {
            get
            {
                return _useDLimit;
            }
            set
            {
                if (_useDLimit != value)
                {
                    if (value && UseATRLimit) UseATRLimit = false;
                    _useDLimit = value;
                    OnPropertyChanged("UseDLimit");
                }
            }
        }

        /// <summary>
        /// Order has to be set to a non-null AtsOrder before it is read, because the getter writes
        /// into that stored instance instead of creating a new one.
        /// </summary>
        internal AtsOrder  Order
        {
            get
            {
                // Each read overwrites the held order's fields with the current form values and
                // returns that same object, so the caller sees every field the user edited.
                _order.Symbol = Symbol;
                _order.Size = Amount;
                _order.Rate = Rate;
                _order.Comment = Comment;
                _order.Type = OrderType;
                _order.Side = OrderSide;
                _order.TrailingMargin = TrailingMargin;
                _order.TrailingType = TrailingType;

                _order.SlPriceUnit = SlPriceUnit;
                // A NotSet unit forces the value to 0 whatever the field holds. For example, with
                // SlPriceUnit NotSet and SlValue 1, the order gets SL 0. TP follows the same rule.
                _order.SL = (int)SlPriceUnit == (int)EPriceUnit.NotSet ? 0: SlValue;
                _order.TpPriceUnit = TpPriceUnit;
                _order.TP = (int)TpPriceUnit == (int)EPriceUnit.NotSet ? 0 : TpValue;
                return _order;
            }
            set
            {
                // The value is stored before the null check, so assigning null replaces the held
                // order and copies nothing into the form.
                _order = value;
                if (value == null)
                    return;

                // An empty symbol keeps the current selection, which starts as "[Auto]".
                if (!string.IsNullOrEmpty(_order.Symbol))
                    Symbol = _order.Symbol;
                Amount = _order.Size;
                // A rate that is near zero counts as unset and keeps the current Rate. Otherwise
                // the int cast drops the fraction, so 1.9 becomes 1.
                if (!_order.Rate.NearEquals(0))
                    Rate = (int)_order.Rate;
                Comment = _order.Comment;
                OrderType = _order.Type;
                OrderSide = _order.Side;
                TrailingMargin = _order.TrailingMargin;
                TrailingType = _order.TrailingType;

                SlPriceUnit = _order.SlPriceUnit;
                // SL and TP values near zero also leave the form's values (1 by default)
                // unchanged, while their units are always copied.
                if (!_order.SL.NearEquals(0))
                    SlValue = _order.SL;
                TpPriceUnit = _order.TpPriceUnit;
                if (!_order.TP.NearEquals(0))
                    TpValue = _order.TP;

            }
        }

        public Core Core { get; private set; }

        public wndAtsNewPositionViewModel()
        {
            // The constructor subscribes to the global broker's SymbolUpdateNeeded event. The
            // subscription lasts until Closed removes it.
            Core = Core.GlobalCore;
            Core.Broker.SymbolUpdateNeeded += BrokerOnSymbolUpdateNeeded;
            // Symbols is a new collection built from the broker's allowed symbols with "[Auto]"
            // inserted first, so FirstOrDefault picks "[Auto]" as the starting Symbol.
            Symbols = new ObservableCollection<string>(Core.Broker.CurrentBroker.AllowedSymbols);
            Symbols.Insert(0, "[Auto]");
            Symbol = Symbols.FirstOrDefault();
            OkCommand = new DelegateCommand(OkCommand_Executed, o => true);
            CancelCommand = new DelegateCommand(CancelCommand_Executed, o => true);
            // Setting OrderType goes through the override of OnPropertyChanged, which sets
            // OperationDirection from whatever OrderSide holds at that point. This happens only if
            // Limit differs from the field's default value.
            OrderType = EOrderType.Limit;
            Amount = 0.1;
            SlValue = 1;
            TpValue = 1;
            TrailingMargin = 5;
            TrailingType = ETrailingType.Stop;
        }

        private void OkCommand_Executed(object obj)
        {
        }
        private void CancelCommand_Executed(object obj)
        {
        }
        /// <summary>
        /// The handler updates LastPrice only for the connected default account's updates and only
        /// for the selected symbol. A Buy shows the Ask and a Sell shows the Bid, each formatted
        /// with the current culture. Any other side leaves LastPrice unchanged.
        /// </summary>
        private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs e)
        {
            if (Core.GlobalCore.Broker == null) return;

            // The account is the first one in a snapshot of the accounts that is both connected
            // and the default. With none, every update is ignored.
            var account = Core.GlobalCore.Broker.CurrentBroker.Accounts.ToList().Where(p => p.IsConnected && p.IsDefault).FirstOrDefault();
            if (account == null) return;
            if (e.BrokerAccount != account.AccountID) return;
            if (string.IsNullOrWhiteSpace(Symbol)) return;
            if (Symbol.Equals(e.Symbol) == false) return;
            if (OrderSide == EOrderSide.Buy)
                LastPrice = e.Ask.ToString();
            else
                if (OrderSide == EOrderSide.Sell)
                    LastPrice = e.Bid.ToString();
        }

        /// <summary>
        /// base runs first, so listeners get the original change before OperationDirection is
        /// recomputed. The OrderType and OrderSide branches run identical logic. An order type
        /// other than Limit or Stop leaves OperationDirection as it was. Setting OperationDirection
        /// calls this method again but matches neither branch.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals("OrderType"))
            {
                if (OrderType == EOrderType.Limit)
                    if (OrderSide == EOrderSide.Buy)
                    {
                        OperationDirection = Less;
                    }
                    else
                    if (OrderSide == EOrderSide.Sell)
                    {
                        OperationDirection = Greater;
                    }
                if (OrderType == EOrderType.Stop)
                    if (OrderSide == EOrderSide.Buy)
                    {
                        OperationDirection = Greater;
                    }
                    else
                    if (OrderSide == EOrderSide.Sell)
                    {
                        OperationDirection = Less;
                    }
            }
            else
                if (propertyName.Equals("OrderSide"))
                {
                    if (OrderType == EOrderType.Limit)
                        if (OrderSide == EOrderSide.Buy)
                        {
                            OperationDirection = Less;
                        }
                        else
                        if (OrderSide == EOrderSide.Sell)
                        {
                            OperationDirection = Greater;
                        }
                    if (OrderType == EOrderType.Stop)
                        if (OrderSide == EOrderSide.Buy)
                        {
                            OperationDirection = Greater;
                        }
                        else
                        if (OrderSide == EOrderSide.Sell)
                        {
                            OperationDirection = Less;
                        }
                }
        }

        /// <summary>
        /// Detaches the broker handler that the constructor attached. Without this call the broker
        /// event keeps a reference to this instance and keeps sending it updates.
        /// </summary>
        internal void Closed()
        {
            Core.Broker.SymbolUpdateNeeded -= BrokerOnSymbolUpdateNeeded;
        }
    }
}
