/*
 * Drives a dialog that creates a new grid trading set for one symbol or edits an existing one. The
 * constructor picks a connected broker account and loads the symbol's lot limits, digits and pip
 * size. It then reads the current quote and copies the passed set's values into bindable
 * properties. While the dialog is open, a broker symbol event keeps Rate and the stop and limit
 * margin prices current. SetAccess decides which fields can be edited, based on the set's state,
 * its order type and whether it is attached to a market order. The OK command checks stop and
 * limit against Rate and checks the other inputs, then writes them into TradingSet, unsubscribes
 * from the broker event and invokes the close callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.PernissionManager;
using LORRIRIA.UserServer.Classes;

namespace LORRIRIA.GridTrading
{
    /// <summary>
    /// Each bindable property raises OnPropertyChanged only when its value really changes, so
    /// setting the same value again sends no notification and runs no side effects.
    /// </summary>
    public class GridTradingSetViewModel : DialogViewModel
    {
        /// <summary>
        /// Shorthand for the global core; every broker, alert manager and permission lookup in this
        /// class goes through it.
        /// </summary>
        private static LORRIRIA.Core Core { get { return LORRIRIA.Core.GlobalCore; } }

        /// <summary>
        /// Invoked only at the end of a successful ExecuteOKCommand; a failed check returns before
        /// it, so the dialog stays open.
        /// </summary>
        private readonly Action _closeAction;
        /// <summary>
        /// Takes SelectedLevel and returns a pips distance; ExecuteOpenCalulatorCommand treats a
        /// zero result as "no value" and keeps the current distance.
        /// </summary>
        private readonly Func<int, decimal> _distanceCalc;
        /// <summary>
        /// Nonzero when the set is attached to an existing market order; it fixes the order side
        /// and broker, and SetAccess uses it to lock fields.
        /// </summary>
        private int _marketOrderTicket;
        /// <summary>
        /// Ten points per pip; with the fallback Point of 0.00001 this is 0.0001. It stays 0 until
        /// GetOrderParams runs.
        /// </summary>
        private double _pipSize;
        
        /// <summary>
        /// Symbol in the broker's format; used for order parameters, the quote lookup and the
        /// symbol filter in Broker_SymbolUpdateNeeded.
        /// </summary>
        private string _brokerSymbol;
        private bool _isInitMode;

        #region Init

        /// <summary>
        /// The existing set passed in, or a new set built by ExecuteOKCommand in the Begin state;
        /// either way it holds the dialog's values after OK.
        /// </summary>
        public GridTradingSet TradingSet { get; private set; }

        public Alert AlertEmptyCopy { get; private set; }

        #region Other

        /// <summary>
        /// The constructor sets this true just before SetTradingSet, which sets it back to false
        /// whenever it receives a non-null set.
        /// </summary>
        public bool IsInitMode
        {
            get { return _isInitMode; }
            set
            {
                if (_isInitMode != value)
                {
                    _isInitMode = value;
                    OnPropertyChanged("IsInitMode");
                }
            }
        }

        private MatrixState _state;

        /// <summary>
        /// Begin creates a new set in ExecuteOKCommand, while Wait and Active edit TradingSet in
        /// place; the value also drives SetAccess.
        /// </summary>
        public MatrixState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// True when no market order ticket was given, i.e. the set is not attached to an open
        /// order.
        /// </summary>
        public bool isNotAttachMode => _marketOrderTicket == 0;

        private bool _editStealthMode;
        public bool EditStealthMode
        {
            get { return _editStealthMode; }
            set
            {
                if (_editStealthMode != value)
                {
                    _editStealthMode = value;
                    OnPropertyChanged("EditStealthMode");
                }
            }
        }


        #endregion

        #region Symbols

        private ObservableCollection<string> _symbols;

        /// <summary>
        /// Holds only the symbol passed to the constructor.
        /// </summary>
        public ObservableCollection<string> Symbols
        {
            get { return _symbols; }
            set
            {
                if (!ReferenceEquals(_symbols, value))
                {
                    _symbols = value;
                    OnPropertyChanged("Symbols");
                }
            }
        }

        #endregion

        #region MatrixOrderType

        private MatrixOrdersType _selectedOrdersType;

        /// <summary>
        /// Copied from the existing set; Stealth is the only type whose grid parameters stay
        /// editable in the Wait and Active states.
        /// </summary>
        public MatrixOrdersType SelectedOrdersType
        {
            get { return _selectedOrdersType; }
            set
            {
                if (_selectedOrdersType != value)
                {
                    _selectedOrdersType = value;
                    OnPropertyChanged("SelectedOrdersType");
                }
            }
        }

        #endregion

        /// <summary>
        /// The steps run in a fixed order: commands, broker selection, symbol and levels, order
        /// parameters, quote, copying of the set, order side, field access, then the quote
        /// subscription and the alert list.
        /// </summary>
        public GridTradingSetViewModel(string symbol, GridTradingSet tradingSet, Action closeAction, Func<int, decimal> distanceCalc, int marketOrderTicket, List<Alert> alerts)
        {
            InitCommands();
            BrokerConnections = new ObservableCollection<AccountParams>();
            // Only connected accounts are offered; SelectedBroker falls back to the first of them,
            // or null when none is connected.
            var brokerConnections = Core.Broker.CurrentBroker.Accounts.Where(a => a.IsConnected).ToList();

            foreach (var accountParams in brokerConnections)
            {
                BrokerConnections.Add(accountParams);
            }

            SelectedBroker = brokerConnections.FirstOrDefault();

            if (tradingSet != null)
            {
                // An existing set's broker takes precedence over the default, even if that account
                // is not among the connected ones listed.
                SelectedBroker = tradingSet.Broker;
            }
            else if (marketOrderTicket != 0)
            {
                // With a ticket, the account is the connected one whose AccountID matches the
                // order's BrokerID; if no connected account matches, SelectedBroker becomes null.
                var orders = Core.Broker.CurrentBroker.GetOrders(a => a.Ticket == marketOrderTicket);

                if (orders.Count > 0)
                {
                    var broker = orders[0].BrokerID;
                    SelectedBroker = brokerConnections.FirstOrDefault(a => a.AccountID == broker);
                }
            }

            _closeAction = closeAction;
            _distanceCalc = distanceCalc;

            Levels = new ObservableCollection<int>();

            Symbols = new ObservableCollection<string> { symbol };
            SelectedSymbol = symbol;
            
            _marketOrderTicket = marketOrderTicket;

            // The level count can be chosen from 1 to 10.
            for (int i = 1; i <= 10; i++)
            {
                Levels.Add(i);
            }

            // Start as a new set; SetTradingSet overwrites this with the set's own state.
            State = MatrixState.Begin;

            // InitTradingSet never returns null, so SetTradingSet below always copies values,
            // either from the caller's set or from the defaults.
            tradingSet = InitTradingSet(tradingSet);

            // The broker symbol must be known before GetOrderParams, the quote lookup and the
            // event filter use it.
            _brokerSymbol = Core.SymbolToBrokerFormat(SelectedSymbol);
            // Margins start at 5 pips each. Their setters call UpdateWithMargin, but _pipSize is
            // still 0 here, so the margin prices first become correct on a later quote update.
            LimitMargin = StopMargin = 5;

            // Must run before Rate is set, because the Rate setter formats RateString with the
            // DecimalsFormat that this call sets.
            GetOrderParams();

            // Buy uses the ask and Sell the bid. Without a quote Rate stays 0, and the limit and
            // stop prices start at that Rate.
            var quote = Core.Broker.CurrentBroker.GetQuote(_brokerSymbol);
            if (quote != null)
                Rate = SelectedOrderSide == OrderSide.Buy ? quote.AskPrice : quote.BidPrice;
            LimitPrice = StopPrice = Rate;

            IsInitMode = true;
            // Copies the set's values; its TP and SL replace the rate-based LimitPrice and
            // StopPrice only when they are nonzero.
            SetTradingSet(tradingSet);

            // For an attached market order, the order's own side overrides the side stored in the
            // set.
            if (marketOrderTicket != 0)
            {
                var orders = Core.Broker.CurrentBroker.GetOrders(a => a.Ticket == marketOrderTicket);

                if (orders.Count > 0)
                {
                    var order = orders.FirstOrDefault();

                    if (order.Side == LORRIRIA.Interfaces.EOrderSide.Buy)
                    {
                        SelectedOrderSide = OrderSide.Buy;
                    }
                    else
                    {
                        SelectedOrderSide = OrderSide.Sell;
                    }
                }
            }
            // Called directly because the SelectedOrderSide setter calls UpdateOrderSide only on a
            // change, so the condition strings would stay unset if the side never changed.
            UpdateOrderSide(SelectedOrderSide == OrderSide.Buy);
            SetAccess(State, SelectedOrdersType);

            // Removed in ExecuteOKCommand just before the dialog closes.
            Core.Broker.SymbolUpdateNeeded += Broker_SymbolUpdateNeeded;

            // A one-time snapshot of the chart alerts whose chart symbol equals SelectedSymbol;
            // alerts added later do not appear.
            Alerts = new ObservableCollection<Alert>(Core.AlertManager.ChartAlerts.Alerts.Where(a => SelectedSymbol.Equals(AlertViewModel.GetChartSymbol(a))).ToList());
        }
        #endregion

        /// <summary>
        /// Returns the given set unchanged, or a default new set: pending orders above the market,
        /// one level of 0.01 lots, market activation and the Buy side.
        /// </summary>
        private GridTradingSet InitTradingSet(GridTradingSet set)
        {
            if (set != null)
            {
                return set;
            }

            return new GridTradingSet
            {
                MatrixOrdersType = MatrixOrdersType.Pending,
                State = MatrixState.Begin,
                Level = 1,
                LotsPerLevel = 0.01m,
                PendingOrdersPlaceMode = MatrixOrdersPlaceMode.AboveTheMarket,
                ActivationMode = ActivationMode.Market,
                SimpleOrderSide = OrderSide.Buy
            };
        }

        /// <summary>
        /// Falls back to fixed values (0.01 to 5 lots in 0.01 steps, 5 digits, point 0.00001) when
        /// the broker returns no parameters for the symbol.
        /// </summary>
        private void GetOrderParams()
        {
            var @params = Core.Broker.CurrentBroker.GetOrderParams(_brokerSymbol);

            if (@params != null)
            {
                MinLot = @params.MinLot;
                MaxLot = @params.MaxLot;
                LotStep = @params.LotStep;
                Digits = @params.Digits;
                Point = @params.Point;
            }
            else
            {
                MinLot = 0.01;
                MaxLot = 5;
                LotStep = 0.01;
                Digits = 5;
                Point = 0.00001;
            }
            // Resets the lot size to the minimum lot. SetTradingSet later replaces it with the
            // set's own lot size.
            LotsPerLevel = (decimal) MinLot;

            _pipSize = Point*10;

            // With 5 digits this gives "N5", so rates display with five decimals.
            DecimalsFormat = "N" + Digits;
        }

        /// <summary>
        /// Ignores updates for other symbols, comparing case-insensitively. Like the initial quote,
        /// it takes the ask for Buy and the bid for Sell, then recomputes the margin prices.
        /// </summary>
        private void Broker_SymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs e)
        {
            if (!e.Symbol.Equals(_brokerSymbol, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            if (SelectedOrderSide == OrderSide.Buy)
            {
                Rate = e.Ask;
            }
            else
            {
                Rate = e.Bid;
            }
            UpdateWithMargin();
        }

        /// <summary>
        /// Puts the stop on the losing side and the limit on the winning side of Rate. For example,
        /// Buy at 1.10000 with 5-pip margins and a pip of 0.0001 gives a stop of 1.09950 and a
        /// limit of 1.10050; Sell mirrors these.
        /// </summary>
        private void UpdateWithMargin()
        {
            if (SelectedOrderSide == OrderSide.Buy)
            {
                StopWidthMargin = Rate - StopMargin*_pipSize;
                LimitWithMargin = Rate + LimitMargin*_pipSize;
            }
            else
            {
                StopWidthMargin = Rate + StopMargin*_pipSize;
                LimitWithMargin = Rate - LimitMargin*_pipSize;
            }
        }

        #region Commands

        /// <summary>
        /// The calculator command can run only while the user holds the MatrixCalculator
        /// permission; OK can always run, and its checks happen when it executes.
        /// </summary>
        private void InitCommands()
        {
            OKCommand = new DelegateCommand(ExecuteOKCommand, CanExecuteOKCommand);
            CopyLimitCommand = new DelegateCommand(ExecuteCopyLimitCommand);
            CopyStopCommand = new DelegateCommand(ExecuteCopyStopCommand);
            OpenCalulatorCommand = new DelegateCommand(ExecuteOpenCalulatorCommand, o => Core.PermissionManager[PermissionType.MatrixCalculator]);
        }

        /// <summary>
        /// Copies every editable value from the set into the dialog. A TP or SL of 0 means "not
        /// used", so the matching checkbox is cleared and the price keeps its rate-based default.
        /// </summary>
        private void SetTradingSet(GridTradingSet tradingSet)
        {
            if (tradingSet != null)
            {
                IsInitMode = false;
                SelectedOrdersType = tradingSet.MatrixOrdersType;
                State = tradingSet.State;
                SelectedLevel = tradingSet.Level;
                LotsPerLevel = tradingSet.LotsPerLevel;
                PipsDistance = tradingSet.PipsDistance;
                PendingOrdersPlaceMode = tradingSet.PendingOrdersPlaceMode;
                SelectedActivationMode = tradingSet.ActivationMode;
                SelectedOrderSide = tradingSet.SimpleOrderSide;
                UsePipsOnCloseAll = tradingSet.UsePipsOnCloseAll;
                PipsOnCloseAll = (int) tradingSet.PipsOnCloseAll;

                UseLimit = tradingSet.TP != 0;
                if (UseLimit)
                {
                    LimitPrice = tradingSet.TP;
                }

                UseStop = tradingSet.SL != 0;
                if (UseStop)
                {
                    StopPrice = tradingSet.SL;
                }


                // Marks the set as being edited and keeps a reference to it, so ExecuteOKCommand
                // in the Wait or Active state writes into this same object.
                tradingSet.Modifying = true;
                TradingSet = tradingSet;
                ActivationAlert = tradingSet.ActivationAlert;
                UseAlertOnCloseAll = tradingSet.UseAlertOnCloseAll;
                AlertOnCloseAll = tradingSet.CloseAlert;
            }
        }

        /// <summary>
        /// Runs the stop and limit check first, then the input validation. Either failure returns
        /// early, leaving TradingSet untouched and the dialog open.
        /// </summary>
        private void ExecuteOKCommand(object o)
        {
            if (!CheckSLTP())
                return;

            if (!isValid())
                return;
            
            // In the Begin state a new set is built from every field, replacing whatever
            // TradingSet held.
            if (State == MatrixState.Begin)
            {
                TradingSet = new GridTradingSet
                {
                    Symbol = SelectedSymbol,
                    MatrixOrdersType = SelectedOrdersType,
                    Level = SelectedLevel,
                    LotsPerLevel = LotsPerLevel,
                    PipsDistance = PipsDistance,
                    PendingOrdersPlaceMode = PendingOrdersPlaceMode,
                    ActivationMode = SelectedActivationMode,
                    ActivationAlert = SelectedActivationMode == ActivationMode.Alert ? ActivationAlert : null,
                    SimpleOrderSide = SelectedOrderSide,
                    Broker = SelectedBroker,
                    UsePipsOnCloseAll = UsePipsOnCloseAll,
                    PipsOnCloseAll = PipsOnCloseAll,
                    TP = UseLimit ? LimitPrice : 0,
                    SL = UseStop ? StopPrice : 0,
                    MarketOrderTicket = _marketOrderTicket,
                    UseAlertOnCloseAll = UseAlertOnCloseAll,
                    CloseAlert = UseAlertOnCloseAll ? AlertOnCloseAll : null,
                    State = this.State
                };
            }
            else if (State == MatrixState.Wait || State == MatrixState.Active)
            {
                // Once the set is Wait or Active, only the Wait state may change the broker, and
                // only the Stealth type may change level, lots, distance, place mode and side; the
                // activation settings can always be updated here.
                if (State == MatrixState.Wait)
                {
                    TradingSet.Broker = SelectedBroker;
                }
                if (SelectedOrdersType == MatrixOrdersType.Stealth)
                {
                    TradingSet.Level = SelectedLevel;
                    TradingSet.LotsPerLevel = LotsPerLevel;
                    TradingSet.PipsDistance = PipsDistance;
                    TradingSet.PendingOrdersPlaceMode = PendingOrdersPlaceMode;
                    TradingSet.SimpleOrderSide = SelectedOrderSide;
                }
                TradingSet.ActivationMode = SelectedActivationMode;
                TradingSet.ActivationAlert = SelectedActivationMode == ActivationMode.Alert ? ActivationAlert : null;
            }
            // Applied in every state, so the take-profit, stop-loss and close-all options can be
            // changed even on an Active set. Unused options are stored as 0 or null.
            TradingSet.TP = UseLimit ? LimitPrice : 0;
            TradingSet.SL = UseStop ? StopPrice : 0;
            TradingSet.UsePipsOnCloseAll = UsePipsOnCloseAll;
            TradingSet.PipsOnCloseAll = PipsOnCloseAll;
            TradingSet.UseAlertOnCloseAll = UseAlertOnCloseAll;
            TradingSet.CloseAlert = UseAlertOnCloseAll ? AlertOnCloseAll : null;
            // Unsubscribes before closing so the closed dialog no longer receives quote updates.
            Core.Broker.SymbolUpdateNeeded -= Broker_SymbolUpdateNeeded;
            _closeAction();
        }



        private Alert AlertEmtyCopyIfNeed(Alert alert)
        {
            if (alert.TradingAction is LORRIRIA.Auto_Trading_System.OpenOrderAction || alert.TradingAction is LORRIRIA.Auto_Trading_System.ClosePositionAction)
            {
                var knownAlerts = AlertManager.KnownAlerts.ToList();
                knownAlerts.Add(typeof (SeriesAlert));

                this.ActivationAlert.GetType();

                var clear = DeepCopyBySerialization(this.ActivationAlert, knownAlerts);
                clear.TradingAction = null;

                clear.Name += " Matrix";
                AlertViewModel.AddAlert(alert, clear);
                return clear;
            }
            return alert;
        }

        

        /// <summary>
        /// Sets Validate so the view can start showing validation. It requires a positive pips
        /// distance, an activation alert when activation is by alert, a positive pips value when
        /// close-by-pips is on, and a close alert when close-by-alert is on.
        /// </summary>
        private bool isValid()
        {
            Validate = true;
            return PipsDistance > 0m && (SelectedActivationMode != ActivationMode.Alert || (SelectedActivationMode == ActivationMode.Alert && ActivationAlert != null))
                && (!UsePipsOnCloseAll || (UsePipsOnCloseAll && PipsOnCloseAll > 0)) && (!UseAlertOnCloseAll || (UseAlertOnCloseAll && AlertOnCloseAll != null));
        }

        /// <summary>
        /// Always true; the real checks run in ExecuteOKCommand.
        /// </summary>
        private bool CanExecuteOKCommand(object o)
        {
            return true;
        }

        /// <summary>
        /// Copies the computed margin price into the limit price; the margin value follows Rate and
        /// LimitMargin.
        /// </summary>
        private void ExecuteCopyLimitCommand(object o)
        {
            LimitPrice = LimitWithMargin;
        }

        /// <summary>
        /// Copies the computed margin price into the stop price.
        /// </summary>
        private void ExecuteCopyStopCommand(object o)
        {
            StopPrice = StopWidthMargin;
        }

        /// <summary>
        /// Opens the distance calculator for the selected level count; a result of 0 leaves
        /// PipsDistance unchanged.
        /// </summary>
        private void ExecuteOpenCalulatorCommand(object o)
        {
            var pips = _distanceCalc(SelectedLevel);
            if (pips != 0)
            {
                PipsDistance = pips;
            }
        }

        /// <summary>
        /// For Buy, the stop must not be above Rate and the limit must not be below it; Sell
        /// reverses both. For example, Buy at 1.1000 with a stop at 1.1010 fails. Both messages can
        /// appear together, separated by a newline, in one warning box.
        /// </summary>
        private bool CheckSLTP()
        {
            var isCorrect = true;
            var message = string.Empty;

            if (UseStop)
            {
                if (SelectedOrderSide == OrderSide.Buy && Rate < StopPrice)
                {
                    message = "Incorrect Predefined Stop";
                }
                else if (SelectedOrderSide == OrderSide.Sell && Rate > StopPrice)
                {
                    message = "Incorrect Predefined Stop";
                }
                if (!string.IsNullOrEmpty(message))
                {
                    message += Environment.NewLine;
                }
            }

            if (UseLimit)
            {
                if (SelectedOrderSide == OrderSide.Buy && Rate > LimitPrice)
                {
                    message += "Incorrect Predefined Limit";
                }
                else if (SelectedOrderSide == OrderSide.Sell && Rate < LimitPrice)
                {
                    message += "Incorrect Predefined Limit";
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                isCorrect = false;
                System.Windows.MessageBox.Show(message, "Warning");
            }
            return isCorrect;
        }

        #endregion

        #region Properties

        #region SimpleMode

        /// <summary>
        /// Backing fields; Rate, the margins and the two margin prices are shared between the quote
        /// handler, UpdateWithMargin, the copy commands and CheckSLTP.
        /// </summary>
        private ObservableCollection<LORRIRIA.Chart.Alerts.Alert> _alerts;
        private LORRIRIA.Chart.Alerts.Alert _activationAlert;
        private bool _useAlert;
        private AccountParams _selectedBroker;
        private OrderSide _selectedOrderSide;
        private double _stopPrice;
        private double _limitPrice;
        private bool _useLimit;
        private string _limitCondition;
        private bool _useStop;
        private string _stopCondition;
        private double _rate;
        private string _rateString;
        private double _stopMargin;
        private double _limitMargin;
        private double _stopWidthMargin;
        private double _limitWithMargin;
        private double _minLot;
        private double _maxLot;
        private double _lotStep;
        private double _digits;
        private double _point;
        
        

        /// <summary>
        /// Filled once in the constructor with the accounts connected at that time.
        /// </summary>
        public ObservableCollection<AccountParams> BrokerConnections { get; set; }

        public AccountParams SelectedBroker
        {
            get { return _selectedBroker; }
            set
            {
                if (!ReferenceEquals(_selectedBroker, value))
                {
                    _selectedBroker = value;
                    OnPropertyChanged("SelectedBroker");
                }
            }
        }

        /// <summary>
        /// A change also updates the limit and stop condition signs. Rate and the margin prices
        /// keep the previous side's values until the next quote update arrives.
        /// </summary>
        public OrderSide SelectedOrderSide
        {
            get { return _selectedOrderSide; }
            set
            {
                if (_selectedOrderSide != value)
                {
                    _selectedOrderSide = value;
                    UpdateOrderSide(_selectedOrderSide == OrderSide.Buy);
                    OnPropertyChanged("SelectedOrderSide");
                }
            }
        }

        /// <summary>
        /// Buy shows the limit as "&gt;" and the stop as "&lt;" relative to the rate; Sell swaps
        /// them.
        /// </summary>
        private void UpdateOrderSide(bool isBuy)
        {
            LimitCondition = isBuy ? ">" : "<";
            StopCondition = !isBuy ? ">" : "<";
        }

        /// <summary>
        /// Used only when UseStop is set; it is stored as SL, and as 0 otherwise.
        /// </summary>
        public double StopPrice
        {
            get { return _stopPrice; }
            set
            {
                if (_stopPrice != value)
                {
                    _stopPrice = value;
                    OnPropertyChanged("StopPrice");
                }
            }
        }

        /// <summary>
        /// Used only when UseLimit is set; it is stored as TP, and as 0 otherwise.
        /// </summary>
        public double LimitPrice
        {
            get { return _limitPrice; }
            set
            {
                if (_limitPrice != value)
                {
                    _limitPrice = value;
                    OnPropertyChanged("LimitPrice");
                }
            }
        }

        public bool UseLimit
        {
            get { return _useLimit; }
            set
            {
                if (_useLimit != value)
                {
                    _useLimit = value;
                    OnPropertyChanged("UseLimit");
                }
            }
        }

        public string LimitCondition
        {
            get { return _limitCondition; }
            set
            {
                if (_limitCondition != value)
                {
                    _limitCondition = value;
                    OnPropertyChanged("LimitCondition");
                }
            }
        }

        public bool UseStop
        {
            get { return _useStop; }
            set
            {
                if (_useStop != value)
                {
                    _useStop = value;
                    OnPropertyChanged("UseStop");
                }
            }
        }

        public string StopCondition
        {
            get { return _stopCondition; }
            set
            {
                if (_stopCondition != value)
                {
                    _stopCondition = value;
                    OnPropertyChanged("StopCondition");
                }
            }
        }

        /// <summary>
        /// Every change re-formats RateString with the current DecimalsFormat, for example "N5".
        /// </summary>
        public double Rate
        {
            get { return _rate; }
            set
            {
                if (_rate != value)
                {
                    _rate = value;
                    RateString = Rate.ToString(_decimalsFormat);
                    OnPropertyChanged("Rate");
                }
            }
        }

        public string RateString
        {
            get { return _rateString; }
            set
            {
                if (_rateString != value)
                {
                    _rateString = value;
                    OnPropertyChanged("RateString");
                }
            }
        }

        /// <summary>
        /// A distance in pips; each change recomputes the margin prices from Rate and _pipSize.
        /// </summary>
        public double StopMargin
        {
            get { return _stopMargin; }
            set
            {
                if (_stopMargin != value)
                {
                    _stopMargin = value;
                    UpdateWithMargin();
                    OnPropertyChanged("StopMargin");
                }
            }
        }

        /// <summary>
        /// A distance in pips; each change recomputes the margin prices from Rate and _pipSize.
        /// </summary>
        public double LimitMargin
        {
            get { return _limitMargin; }
            set
            {
                if (_limitMargin != value)
                {
                    _limitMargin = value;
                    UpdateWithMargin();
                    OnPropertyChanged("LimitMargin");
                }
            }
        }

        /// <summary>
        /// Rate moved StopMargin pips against the position; this is the value that CopyStopCommand
        /// copies.
        /// </summary>
        public double StopWidthMargin
        {
            get { return _stopWidthMargin; }
            set
            {
                if (_stopWidthMargin != value)
                {
                    _stopWidthMargin = value;
                    OnPropertyChanged("StopWidthMargin");
                }
            }
        }

        /// <summary>
        /// Rate moved LimitMargin pips in the position's favour; this is the value that
        /// CopyLimitCommand copies.
        /// </summary>
        public double LimitWithMargin
        {
            get { return _limitWithMargin; }
            set
            {
                if (_limitWithMargin != value)
                {
                    _limitWithMargin = value;
                    OnPropertyChanged("LimitWithMargin");
                }
            }
        }

        /// <summary>
        /// This and the next four values come from the broker's order parameters or the fallback
        /// values in GetOrderParams.
        /// </summary>
        public double MinLot
        {
            get { return _minLot; }
            set
            {
                if (_minLot != value)
                {
                    _minLot = value;
                    OnPropertyChanged("MinLot");
                }
            }
        }

        public double MaxLot
        {
            get { return _maxLot; }
            set
            {
                if (_maxLot != value)
                {
                    _maxLot = value;
                    OnPropertyChanged("MaxLot");
                }
            }
        }

        public double LotStep
        {
            get { return _lotStep; }
            set
            {
                if (_lotStep != value)
                {
                    _lotStep = value;
                    OnPropertyChanged("LotStep");
                }
            }
        }

        /// <summary>
        /// Kept as a double; concatenated into DecimalsFormat, a whole value such as 5 prints as
        /// "5", giving "N5".
        /// </summary>
        public double Digits
        {
            get { return _digits; }
            set
            {
                if (_digits != value)
                {
                    _digits = value;
                    OnPropertyChanged("Digits");
                }
            }
        }

        public double Point
        {
            get { return _point; }
            set
            {
                if (_point != value)
                {
                    _point = value;
                    OnPropertyChanged("Point");
                }
            }
        }

        private ICommand _OKCommand;

        /// <summary>
        /// Assigned once in InitCommands; setting an equal command is ignored.
        /// </summary>
        public ICommand OKCommand
        {
            get { return _OKCommand; }
            set
            {
                if (Equals(value, _OKCommand))
                {
                    return;
                }
                _OKCommand = value;
                OnPropertyChanged("OKCommand");
            }
        }

        private ICommand _copyLimitCommand;

        public ICommand CopyLimitCommand
        {
            get { return _copyLimitCommand; }
            set
            {
                if (Equals(value, _copyLimitCommand))
                {
                    return;
                }
                _copyLimitCommand = value;
                OnPropertyChanged("CopyLimitCommand");
            }
        }

        private ICommand _copyStopCommand;

        public ICommand CopyStopCommand
        {
            get { return _copyStopCommand; }
            set
            {
                if (Equals(value, _copyStopCommand))
                {
                    return;
                }
                _copyStopCommand = value;
                OnPropertyChanged("CopyStopCommand");
            }
        }

        private ICommand _openCalulatorCommand;

        public ICommand OpenCalulatorCommand
        {
            get { return _openCalulatorCommand; }
            set
            {
                if (Equals(value, _openCalulatorCommand))
                {
                    return;
                }
                _openCalulatorCommand = value;
                OnPropertyChanged("OpenCalulatorCommand");
            }
        }


        #endregion

        #region SetAccess

        private bool _matrixOrdersTypeEnabled;
        private bool _numberOfLevelsEnabled;
        private bool _lotsPerLevelEnabled;
        private bool _distanceBetweenLevelsEnabled;
        private bool _matrixOrdersPlaceModeEnabled;
        private bool _activateOnEnabled;
        private bool _selectedBrokerEnabled;
        private bool _orderSideEnabled;

        /// <summary>
        /// With init set, every field is enabled. Otherwise, for example, Active with Pending
        /// orders locks everything. Wait with Stealth and no ticket leaves only the order type
        /// locked. Begin with a ticket locks activation, broker and side. The constructor call
        /// leaves init false.
        /// </summary>
        private void SetAccess(MatrixState state, MatrixOrdersType orderType, bool init = false)
        {
            if (init)
            {
                MatrixOrdersTypeEnabled = NumberOfLevelsEnabled = LotsPerLevelEnabled =
                    DistanceBetweenLevelsEnabled = MatrixOrdersPlaceModeEnabled = ActivateOnEnabled = SelectedBrokerEnabled = OrderSideEnabled = true;
                return;
            }
            MatrixOrdersTypeEnabled = state == MatrixState.Begin;
            DistanceBetweenLevelsEnabled = MatrixOrdersPlaceModeEnabled = LotsPerLevelEnabled = NumberOfLevelsEnabled =
                                                                               state == MatrixState.Begin || (orderType == MatrixOrdersType.Stealth &&
                                                                                                              (state == MatrixState.Wait || state == MatrixState.Active));
            // Activation can be changed in the Wait state, or in Begin when no market order is
            // attached.
            ActivateOnEnabled = ((state == MatrixState.Begin && _marketOrderTicket == 0) || state == MatrixState.Wait);

            // Broker and side stay locked whenever a market order is attached, because both come
            // from that order.
            SelectedBrokerEnabled = OrderSideEnabled = (state == MatrixState.Begin || (orderType == MatrixOrdersType.Stealth && state == MatrixState.Wait)) && _marketOrderTicket == 0;
        }

        public bool MatrixOrdersTypeEnabled
        {
            get { return _matrixOrdersTypeEnabled; }
            set
            {
                if (_matrixOrdersTypeEnabled != value)
                {
                    _matrixOrdersTypeEnabled = value;
                    OnPropertyChanged("MatrixOrdersTypeEnabled");
                }
            }
        }

        public bool NumberOfLevelsEnabled
        {
            get { return _numberOfLevelsEnabled; }
            set
            {
                if (_numberOfLevelsEnabled != value)
                {
                    _numberOfLevelsEnabled = value;
                    OnPropertyChanged("NumberOfLevelsEnabled");
                }
            }
        }

        public bool LotsPerLevelEnabled
        {
            get { return _lotsPerLevelEnabled; }
            set
            {
                if (_lotsPerLevelEnabled != value)
                {
                    _lotsPerLevelEnabled = value;
                    OnPropertyChanged("LotsPerLevelEnabled");
                }
            }
        }

        public bool DistanceBetweenLevelsEnabled
        {
            get { return _distanceBetweenLevelsEnabled; }
            set
            {
                if (_distanceBetweenLevelsEnabled != value)
                {
                    _distanceBetweenLevelsEnabled = value;
                    OnPropertyChanged("DistanceBetweenLevelsEnabled");
                }
            }
        }

        public bool MatrixOrdersPlaceModeEnabled
        {
            get { return _matrixOrdersPlaceModeEnabled; }
            set
            {
                if (_matrixOrdersPlaceModeEnabled != value)
                {
                    _matrixOrdersPlaceModeEnabled = value;
                    OnPropertyChanged("MatrixOrdersPlaceModeEnabled");
                }
            }
        }

        public bool ActivateOnEnabled
        {
            get { return _activateOnEnabled; }
            set
            {
                if (_activateOnEnabled != value)
                {
                    _activateOnEnabled = value;
                    OnPropertyChanged("ActivateOnEnabled");
                }
            }
        }

        public bool SelectedBrokerEnabled
        {
            get { return _selectedBrokerEnabled; }
            set
            {
                if (_selectedBrokerEnabled != value)
                {
                    _selectedBrokerEnabled = value;
                    OnPropertyChanged("SelectedBrokerEnabled");
                }
            }
        }

        public bool OrderSideEnabled
        {
            get { return _orderSideEnabled; }
            set
            {
                if (_orderSideEnabled != value)
                {
                    _orderSideEnabled = value;
                    OnPropertyChanged("OrderSideEnabled");
                }
            }
        }

        #endregion

        #endregion

        #region Simple mode props

        private string _decimalsFormat;
        private string _symbol;
        private ObservableCollection<int> _levels;
        private int _selectedLevel;
        private decimal _lotsPerLevel;
        private decimal _pipsDistance;
        private bool _usePipsOnCloseAll;
        private int _pipsOnCloseAll;
        private bool _useAlertOnCloseAll;
        private bool _validate;
        private LORRIRIA.Chart.Alerts.Alert _alertOnCloseAll;
        private MatrixOrdersPlaceMode _pendingOrdersPlaceMode;
        private ActivationMode _activationMode;

        /// <summary>
        /// Set by GetOrderParams as "N" followed by the digit count, and used by the Rate setter.
        /// </summary>
        public string DecimalsFormat
        {
            get { return _decimalsFormat; }
            set
            {
                if (_decimalsFormat != value)
                {
                    _decimalsFormat = value;
                    OnPropertyChanged("DecimalsFormat");
                }
            }
        }

        public string SelectedSymbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    OnPropertyChanged("SelectedSymbol");
                }
            }
        }

        public ObservableCollection<int> Levels
        {
            get { return _levels; }
            set
            {
                if (!ReferenceEquals(_levels, value))
                {
                    _levels = value;
                    OnPropertyChanged("Levels");
                }
            }
        }

        /// <summary>
        /// Taken from Levels (1 to 10) and passed to the distance calculator.
        /// </summary>
        public int SelectedLevel
        {
            get { return _selectedLevel; }
            set
            {
                if (_selectedLevel != value)
                {
                    _selectedLevel = value;
                    OnPropertyChanged("SelectedLevel");
                }
            }
        }

        public decimal LotsPerLevel
        {
            get { return _lotsPerLevel; }
            set
            {
                if (_lotsPerLevel != value)
                {
                    _lotsPerLevel = value;
                    OnPropertyChanged("LotsPerLevel");
                }
            }
        }


        /// <summary>
        /// Must be greater than 0 for isValid to pass.
        /// </summary>
        public decimal PipsDistance
        {
            get { return _pipsDistance; }
            set
            {
                if (_pipsDistance != value)
                {
                    _pipsDistance = value;
                    OnPropertyChanged("PipsDistance");
                }
            }
        }

        public bool UsePipsOnCloseAll
        {
            get { return _usePipsOnCloseAll; }
            set
            {
                if (_usePipsOnCloseAll != value)
                {
                    _usePipsOnCloseAll = value;
                    OnPropertyChanged("UsePipsOnCloseAll");
                }
            }
        }

        public int PipsOnCloseAll
        {
            get { return _pipsOnCloseAll; }
            set
            {
                if (_pipsOnCloseAll != value)
                {
                    _pipsOnCloseAll = value;
                    OnPropertyChanged("PipsOnCloseAll");
                }
            }
        }

        public bool UseAlertOnCloseAll
        {
            get { return _useAlertOnCloseAll; }
            set
            {
                if (_useAlertOnCloseAll != value)
                {
                    _useAlertOnCloseAll = value;
                    OnPropertyChanged("UseAlertOnCloseAll");
                }
            }
        }

        /// <summary>
        /// Set to true on the first OK attempt; no code here sets it back to false.
        /// </summary>
        public bool Validate
        {
            get { return _validate; }
            set
            {
                if (_validate != value)
                {
                    _validate = value;
                    OnPropertyChanged("Validate");
                }
            }
        }

        public Alert AlertOnCloseAll
        {
            get { return _alertOnCloseAll; }
            set
            {
                if (!ReferenceEquals(_alertOnCloseAll, value))
                {
                    _alertOnCloseAll = value;
                    OnPropertyChanged("AlertOnCloseAll");
                }
            }
        }

        public MatrixOrdersPlaceMode PendingOrdersPlaceMode
        {
            get { return _pendingOrdersPlaceMode; }
            set
            {
                if (_pendingOrdersPlaceMode != value)
                {
                    _pendingOrdersPlaceMode = value;
                    OnPropertyChanged("PendingOrdersPlaceMode");
                }
            }
        }

        public ActivationMode SelectedActivationMode
        {
            get { return _activationMode; }
            set
            {
                if (_activationMode != value)
                {
                    _activationMode = value;
                    OnPropertyChanged("SelectedActivationMode");
                }
            }
        }

        public ObservableCollection<LORRIRIA.Chart.Alerts.Alert> Alerts
        {
            get { return _alerts; }
            set
            {
                if (!ReferenceEquals(_alerts, value))
                {
                    _alerts = value;
                    OnPropertyChanged("Alerts");
                }
            }
        }

        /// <summary>
        /// Stored in the set only while SelectedActivationMode is Alert; otherwise null is written.
        /// </summary>
        public LORRIRIA.Chart.Alerts.Alert ActivationAlert
        {
            get { return _activationAlert; }
            set
            {
                if (!ReferenceEquals(_activationAlert, value))
                {
                    _activationAlert = value;
                    OnPropertyChanged("ActivationAlert");
                }
            }
        }

        public bool UseAlert
        {
            get { return _useAlert; }
            set
            {
                if (_useAlert != value)
                {
                    _useAlert = value;
                    OnPropertyChanged("UseAlert");
                }
            }
        }

        #endregion

        /// <summary>
        /// Round-trips the alert through a DataContractSerializer built for its runtime type plus
        /// the given known types. The chart-related references are then assigned from the source,
        /// so the copy shares those objects with the original.
        /// </summary>
        private Alert DeepCopyBySerialization(Alert obj, IEnumerable<Type> knownTypes = null)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new DataContractSerializer(obj.GetType(), knownTypes);
                formatter.WriteObject(ms, obj);

                // Rewinds the stream so ReadObject reads from the start of what WriteObject just
                // wrote.
                ms.Position = 0;
                var alert = (Alert)formatter.ReadObject(ms);
                if (alert is SeriesAlert)
                    ((SeriesAlert)alert).SymbolSource = ((SeriesAlert)obj).SymbolSource;

                if (alert is ObjectBaseAlert)
                {
                    ((ObjectBaseAlert)alert).Chart = ((ObjectBaseAlert)obj).Chart;
                }

                return alert;
            }
        }
    }
}
