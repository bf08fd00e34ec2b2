/*
 * Keeps at most one grid trading set per symbol in a dictionary guarded by its own lock, and
 * drives that set's broker orders from three inputs: alert firings, broker order-close updates and
 * incoming quotes. AddMatrix registers a new set or edits an existing one. It starts the set's
 * alerts and then either waits for the activation alert or places orders at once on a background
 * task. Quotes trigger stealth levels and the close-on-net check, and closing the stored market
 * ticket tears the whole set down. A broker order belongs to a set when its comment equals the set
 * ID or its ticket equals the set's market order token. Adds, edits and removals are reported
 * through MatrixSetChanged, raised while the dictionary lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.UserServer.Classes;
using System.Threading.Tasks;


namespace LORRIRIA.GridTrading
{
    /// <summary>
    /// Implements IQuoteSubscriber so the data manager delivers quotes to OnQuote. Most public
    /// members take the _matrixSets lock directly; RemoveMatrix instead starts a task that takes
    /// it.
    /// </summary>
    public class GridTradingManager : IQuoteSubscriber
    {
        private readonly IDataManager _dataManager;
        private readonly IBrokerContainer _broker;
        /// <summary>
        /// Keyed by symbol in data-feed format, which is why order updates and IsOrderInsideMatrix
        /// convert broker symbols before lookup. The dictionary is also the lock object for every
        /// read and write, and private helpers such as RemoveOrders expect the caller to already
        /// hold it.
        /// </summary>
        private Dictionary<string, MatrixItem> _matrixSets = new Dictionary<string, MatrixItem>();

        /// <summary>
        /// Raised with Added, Edited or Removed. Handlers run synchronously on the thread that made
        /// the change and inside the dictionary lock, so other callers of this manager are blocked
        /// while a handler runs.
        /// </summary>
        public event Action<SymbolMatrixInfo> MatrixSetChanged;

        public GridTradingManager(IDataManager dataManager, IBrokerContainer broker)
        {
            _dataManager = dataManager;
            _broker = broker;
            // From here on, quotes for every symbol reach OnQuote; symbols without a matrix are
            // ignored there.
            _dataManager.AddSubscriber(this);
            // The handler is attached to whichever broker is current at construction; a broker
            // made current later is not subscribed by this line.
            _broker.CurrentBroker.OrderUpdate += CurrentBroker_OrderUpdate;
        }

        /// <summary>
        /// Tears down a matrix when the broker reports its stored market order as closed. Only
        /// Closed updates are handled, and the order symbol is converted to data-feed format to
        /// match the dictionary keys. Other closed orders of the set leave the matrix in place.
        /// </summary>
        private void CurrentBroker_OrderUpdate(object sender, OrderUpdateEventArgs e)
        {
            if (e.Action == EUpdateAction.Closed)
            {
                if (e.Order == null)
                    return;
                var ticket = e.Order.Ticket;
                string symbol = Core.GlobalCore.SymbolToDataFeedFormat(e.Order.Symbol);
                lock (_matrixSets)
                {
                    MatrixItem matrix = null;
                    _matrixSets.TryGetValue(symbol, out matrix);
                    if (matrix == null)
                        return;

                    // Only the ticket stored as MarketOrderToken triggers teardown.
                    if (matrix.MarketOrderToken == ticket)
                    {
                        // Orders are collected by comment equal to the set ID or by the stored
                        // ticket, then split into market positions and pending Limit/Stop orders,
                        // each sorted oldest first.
                        var allOrders = _broker.CurrentBroker
                            .GetOrders(a => a.Comment == matrix.ID || a.Ticket == matrix.MarketOrderToken).ToList();
                        var matrixMarketOrders = allOrders.Where(a => a.Type == EOrderType.Market)
                            .OrderBy(a => a.OpenTime)
                            .ToList();
                        var matrixOrders = allOrders.Where(a => a.Type == EOrderType.Limit || a.Type == EOrderType.Stop)
                            .OrderBy(a => a.OpenTime).ToList();

                        // Pending orders are deleted before the remaining positions are closed, so
                        // none of them can fill into a new position while the others are being
                        // closed.
                        foreach (var order in matrixOrders)
                        {
                            _broker.CurrentBroker.DeleteOrder(order);
                        }

                        foreach (var order in matrixMarketOrders)
                        {
                            _broker.CurrentBroker.CloseOrder(order);
                        }

                        // Unlike RemoveOrders, Removed is raised here before the key is removed,
                        // so handlers that look up the symbol still find it.
                        OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Removed));
                        _matrixSets.Remove(symbol);
                    }
                }
            }
        }

        /// <summary>
        /// True when at least one symbol has a matrix, in any state.
        /// </summary>
        public bool ContainsMatrix()
        {
            lock (_matrixSets)
            {
                return _matrixSets.Count > 0;
            }
        }

        /// <summary>
        /// Returns a comma-separated list of symbols whose matrix uses brokerID, or an empty string
        /// when none do.
        /// </summary>
        public string MatrixUsesBroker(string brokerID)
        {
            lock (_matrixSets)
            {
                var symbols = _matrixSets.Where(a => a.Value.BrokerID == brokerID).Select(a => a.Key).ToList();
                if (symbols.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var symbol in symbols)
                    {
                        // Each symbol is prefixed with ", " and the first separator is cut
                        // afterwards. For example, EURUSD and GBPUSD give ", EURUSD, GBPUSD" and
                        // then "EURUSD, GBPUSD".
                        sb.Append(',');
                        sb.Append(' ');
                        sb.Append(symbol);
                    }

                    sb.Remove(0, 2);
                    return sb.ToString();
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Light shutdown for every matrix whose Symbol is in symbols: pending orders are deleted
        /// and market positions stay open.
        /// </summary>
        public void ShutDownMatrixesForSymbols(List<string> symbols)
        {
            lock (_matrixSets)
            {
                // The matches are copied to a list first because RemoveOrders removes entries from
                // the dictionary; changing it while enumerating it directly would throw.
                var matrixes = _matrixSets.Values.Where(a => symbols.Contains(a.Symbol)).ToList();
                foreach (var matrix in matrixes)
                {
                    RemoveOrders(matrix, true);
                    _matrixSets.Remove(matrix.Symbol);
                    OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Removed));
                }
            }
        }

        /// <summary>
        /// Light shutdown for every matrix on brokerID. RemoveOrders itself removes each entry and
        /// raises Removed.
        /// </summary>
        public void ShutDownMatrixesForBroker(string brokerID)
        {
            lock (_matrixSets)
            {
                // Materialised with ToList for the same reason as in ShutDownMatrixesForSymbols:
                // the loop below removes entries.
                var matrixes = _matrixSets.Where(a => a.Value.BrokerID == brokerID).Select(a => a.Value).ToList();
                if (matrixes.Count > 0)
                {
                    foreach (var matrix in matrixes)
                    {
                        RemoveOrders(matrix, true);
                        OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Removed));
                    }
                }
            }
        }

        /// <summary>
        /// Lists the symbols of matrices still in Wait whose activation alert ID is among alertIDs,
        /// joined with ", ". Returns an empty string when there are none.
        /// </summary>
        public string CheckActivationAlerts(List<string> alertIDs)
        {
            lock (_matrixSets)
            {
                StringBuilder strbld = new StringBuilder();
                foreach (var matrix in _matrixSets.Values)
                {
                    if (matrix.TradingSet.State == MatrixState.Wait &&
                        matrix.TradingSet.ActivationAlert != null &&
                        alertIDs.Contains(matrix.TradingSet.ActivationAlert.ID))
                    {
                        // Same separator handling as MatrixUsesBroker: once the builder is
                        // non-empty, its leading ", " is removed.
                        strbld.Append(", ");
                        strbld.Append(matrix.Symbol);
                    }
                }

                if (strbld.Length > 0)
                {
                    strbld.Remove(0, 2);
                    return strbld.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Like CheckActivationAlerts, but matches close alerts and ignores the set's state.
        /// </summary>
        public string CheckClosingAlerts(List<string> alertIDs)
        {
            lock (_matrixSets)
            {
                StringBuilder strbld = new StringBuilder();
                foreach (var matrix in _matrixSets.Values)
                {
                    if (matrix.TradingSet.CloseAlert != null &&
                        alertIDs.Contains(matrix.TradingSet.CloseAlert.ID))
                    {
                        strbld.Append(", ");
                        strbld.Append(matrix.Symbol);
                    }
                }

                if (strbld.Length > 0)
                {
                    strbld.Remove(0, 2);
                    return strbld.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Applies a trading set according to its State. Begin creates a new matrix, while Wait and
        /// Active edit the matrix already stored for the symbol. An edit for a symbol with no
        /// matrix, or any other state, does nothing.
        /// </summary>
        public void AddMatrix(GridTradingSet TradingSet, Alert alert = null)
        {
            lock (_matrixSets)
            {
                if (TradingSet.State == MatrixState.Begin)
                {
                    MatrixItem matrix = new MatrixItem(TradingSet);
                    // A second Begin set for the same symbol replaces the stored matrix; the
                    // replaced matrix's alerts and orders are not touched here.
                    _matrixSets[matrix.TradingSet.Symbol] = matrix;

                    matrix.AddToLog(string.Format("Matrix added for {0}; broker {1}",
                        matrix.Symbol, matrix.TradingSet.Broker.BrokerName));

                    // Both alerts route to alert_AlertFired, which tells them apart by comparing
                    // the firing alert's ID with the matrix's open and close alert IDs.
                    if (TradingSet.CloseAlert != null)
                    {
                        TradingSet.CloseAlert.AlertFired += alert_AlertFired;
                        TradingSet.CloseAlert.Start();
                        matrix.AddToLog("Start close alert " + TradingSet.CloseAlert.Name);
                    }

                    // With an activation alert the matrix only waits; its orders are placed when
                    // that alert fires while State is still Wait.
                    if (TradingSet.ActivationAlert != null)
                    {
                        TradingSet.ActivationAlert.AlertFired += alert_AlertFired;
                        TradingSet.ActivationAlert.Start();
                        TradingSet.State = MatrixState.Wait;
                        matrix.AddToLog("Start activation alert " + TradingSet.ActivationAlert.Name);
                        matrix.AddToLog("Matrix starts waiting for activation alert signal " +
                                        TradingSet.ActivationAlert.Name);
                    }
                    else
                    {
                        // Orders are placed on a background task, so broker calls do not run
                        // inside the lock. State is set to Active right after the task starts,
                        // without waiting for placement to finish.
                        Task taskPlaceOrders = new Task(() => { PlaceOrders(matrix); });
                        taskPlaceOrders.Start();
                        TradingSet.State = MatrixState.Active;
                    }

                    // Stealth levels are recalculated for every new matrix, waiting or active, so
                    // OnQuote can test them on the next quote.
                    matrix.CalculateStealthOrders();
                    OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Added));
                }
                else if (TradingSet.State == MatrixState.Wait)
                {
                    MatrixItem matrix = null;
                    _matrixSets.TryGetValue(TradingSet.Symbol, out matrix);
                    if (matrix != null)
                    {
                        // The stored set is compared with the incoming one; only an alert that
                        // changed is stopped, unsubscribed and replaced.
                        if (matrix.TradingSet.IsCloseAlertChanged(TradingSet))
                        {
                            if (matrix.TradingSet.CloseAlert != null)
                            {
                                matrix.AddToLog("Close alert stopped " + matrix.TradingSet.CloseAlert.Name);
                                matrix.TradingSet.CloseAlert.Stop();
                                matrix.TradingSet.CloseAlert.AlertFired -= alert_AlertFired;
                            }

                            if (TradingSet.CloseAlert != null)
                            {
                                matrix.AddToLog("New close alert started " + TradingSet.CloseAlert.Name);
                                TradingSet.CloseAlert.AlertFired += alert_AlertFired;
                                TradingSet.CloseAlert.Start();
                            }
                        }

                        if (matrix.TradingSet.IsOpenAlertChanged(TradingSet))
                        {
                            if (matrix.TradingSet.ActivationAlert != null)
                            {
                                matrix.AddToLog("Open alert stopped " + matrix.TradingSet.ActivationAlert.Name);
                                matrix.TradingSet.ActivationAlert.Stop();
                                matrix.TradingSet.ActivationAlert.AlertFired -= alert_AlertFired;
                            }

                            if (TradingSet.ActivationAlert != null)
                            {
                                matrix.AddToLog("New open alert started " + TradingSet.ActivationAlert.Name);
                                TradingSet.ActivationAlert.AlertFired += alert_AlertFired;
                                TradingSet.ActivationAlert.Start();
                            }
                            else
                            {
                                // Removing the activation alert from a waiting set activates it at
                                // once. The new set is stored, orders are placed, and the method
                                // returns before the SL/TP pass below.
                                matrix.TradingSet = TradingSet;
                                Task taskPlaceOrders = new Task(() => { PlaceOrders(matrix); });
                                taskPlaceOrders.Start();

                                TradingSet.State = MatrixState.Active;
                                matrix.CalculateStealthOrders();
                                OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Edited));
                                return;
                            }
                        }

                        // Otherwise the set keeps waiting. The new set is stored, and the set's
                        // existing orders get the new SL and TP in the background.
                        matrix.TradingSet = TradingSet;
                        Task taskModifyOrder = new Task(() => { ModifySLTP(matrix); });
                        taskModifyOrder.Start();
                        matrix.CalculateStealthOrders();
                        OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Edited));
                    }
                }
                else if (TradingSet.State == MatrixState.Active)
                {
                    MatrixItem matrix = null;
                    _matrixSets.TryGetValue(TradingSet.Symbol, out matrix);
                    if (matrix != null)
                    {
                        // For an Active edit only the close alert is compared; the activation
                        // alert is left as is.
                        if (matrix.TradingSet.IsCloseAlertChanged(TradingSet))
                        {
                            if (matrix.TradingSet.CloseAlert != null)
                            {
                                matrix.AddToLog("Close alert stopped " + matrix.TradingSet.CloseAlert.Name);
                                matrix.TradingSet.CloseAlert.Stop();
                                matrix.TradingSet.CloseAlert.AlertFired -= alert_AlertFired;
                            }

                            if (TradingSet.CloseAlert != null)
                            {
                                matrix.AddToLog("Close alert started " + TradingSet.CloseAlert.Name);
                                TradingSet.CloseAlert.AlertFired += alert_AlertFired;
                                TradingSet.CloseAlert.Start();
                            }
                        }

                        // The stored set is replaced before the task starts, so ModifySLTP reads
                        // the new SL and TP.
                        matrix.TradingSet = TradingSet;
                        matrix.CalculateStealthOrders();
                        OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Edited));

                        Task taskModifyOrder = new Task(() => { ModifySLTP(matrix); });
                        taskModifyOrder.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the activation and close alerts of every matrix. The first matrix whose open or
        /// close alert ID equals the firing alert's ID is the one acted on.
        /// </summary>
        private void alert_AlertFired(object sender, EventArgs e)
        {
            Alert alert = (Alert) sender;
            if (alert != null)
            {
                lock (_matrixSets)
                {
                    var matrix = _matrixSets.Values.FirstOrDefault(a => a.AlertOpenID == alert.ID || a.AlertCloseID == alert.ID);
                    if (matrix != null)
                    {
                        if (matrix.AlertOpenID == alert.ID)
                        {
                            // An activation firing counts only while the set is in Wait, so
                            // repeated firings after activation place no further orders.
                            if (matrix.TradingSet.State != MatrixState.Wait)
                                return;

                            Task taskPlaceOrders = new Task(() => { PlaceOrders(matrix); });
                            taskPlaceOrders.Start();
                            matrix.TradingSet.State = MatrixState.Active;
                            matrix.CalculateStealthOrders();
                            // Reported as Added, the same state used when a Begin set is
                            // registered.
                            OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Added));
                            return;
                        }

                        if (matrix.AlertCloseID == alert.ID)
                        {
                            // A close alert triggers a full shutdown: pending orders are deleted
                            // and market positions are closed.
                            RemoveOrders(matrix);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns immediately while the light shutdown runs on a task, so the matrix can still be
        /// listed briefly after this call returns.
        /// </summary>
        public void RemoveMatrix(string symbol)
        {
            Task taskShutMatrix = new Task(() => { ShutDownMatrixForSymbol(symbol); });
            taskShutMatrix.Start();
        }

        private void ShutDownMatrixForSymbol(string symbol)
        {
            lock (_matrixSets)
            {
                var matrix = _matrixSets.Values.FirstOrDefault(a => a.Symbol == symbol);
                if (matrix != null)
                {
                    // lightShutDown is true, so the symbol's market positions stay open and only
                    // pending orders are deleted.
                    RemoveOrders(matrix, true);
                }
            }
        }

        /// <summary>
        /// Runs on a task outside the dictionary lock. An order whose TP or SL differs from the
        /// set's values (by NearEquals) gets both fields set locally and is sent in one ModifyOrder
        /// call; matching orders are skipped.
        /// </summary>
        private void ModifySLTP(MatrixItem matrix)
        {
            var orders = _broker.CurrentBroker.GetOrders(a => a.Comment == matrix.ID || a.Ticket == matrix.MarketOrderToken);

            bool needModify = false;

            foreach (var o in orders)
            {
                // Reset for each order, so one order's change does not force a modify call for the
                // next.
                needModify = false;
                if (!o.TP.NearEquals(matrix.TradingSet.TP))
                {
                    needModify = true;
                    o.TP = matrix.TradingSet.TP;
                    matrix.AddToLog("Try to change Take Profit; ticket:" + o.Ticket);
                }

                if (!o.SL.NearEquals(matrix.TradingSet.SL))
                {
                    needModify = true;
                    o.SL = matrix.TradingSet.SL;
                    matrix.AddToLog("Try to change Stop Loss; ticket:" + o.Ticket);
                }

                if (needModify)
                {
                    var result = _broker.CurrentBroker.ModifyOrder(o);
                    // Success needs both State and a returned order. The failure log prefers the
                    // returned ticket and falls back to the local one.
                    if (result.State && result.Obj != null)
                    {
                        matrix.AddToLog(String.Format("Order modified SL:{0}; TP:{1}; ticket:{2}",
                            result.Obj.SL, result.Obj.TP, o.Ticket));
                    }
                    else
                    {
                        matrix.AddToLog(String.Format("Order not modified; ticket:{0}; info:{1}",
                            (result.Obj != null
                                    ? result.Obj.Ticket
                                    : o.Ticket), result.Msg));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored Log list for the symbol, or null when there is no matrix; callers
        /// read it after the lock is released.
        /// </summary>
        public List<MatrixLogItem> GetLogDescription(string symbol)
        {
            MatrixItem matrix = null;
            lock (_matrixSets)
            {
                _matrixSets.TryGetValue(symbol, out matrix);
                if (matrix != null)
                    return matrix.Log;
            }
            
            return null;
        }

        /// <summary>
        /// Runs on a background task without the dictionary lock. It places each order from
        /// TradingSet.GetOrders one after another through Core.GlobalCore.Broker.CurrentBroker
        /// rather than _broker.
        /// </summary>
        private void PlaceOrders(MatrixItem matrix)
        {
            var orders = matrix.TradingSet.GetOrders();
            if (orders == null)
                return;

            foreach (var wrapped in orders)
            {
                try
                {
                    matrix.AddToLog(wrapped.TryPlaceDescription());
                    var result = Core.GlobalCore.Broker.CurrentBroker.PlaceOrder(wrapped.Order);
                    if (result.State && result.Obj != null)
                    {
                        matrix.AddToLog(wrapped.OrderPlacedDescription(result.Obj.OpenPrice, result.Obj.Ticket));
                        matrix.Orders.Add(result.Obj);
                        // Only a market order result is passed to SetMarketOrderDetails; pending
                        // results are just kept in matrix.Orders.
                        if (result.Obj.Type == EOrderType.Market)
                        {
                            matrix.SetMarketOrderDetails(result.Obj);
                        }
                    }
                    else
                    {
                        matrix.AddToLog(wrapped.OrderNotPlacedDescription(result.Msg));
                    }
                }
                catch (Exception)
                {
                    // Exceptions are caught for each order separately and logged with an empty
                    // message, so later orders are still attempted.
                    matrix.AddToLog(wrapped.OrderNotPlacedDescription(""));
                }
            }
        }

        /// <summary>
        /// Stops the set's alerts, deletes its pending orders, and closes its market positions
        /// unless lightShutDown is true. It then drops the matrix and raises Removed. It takes no
        /// lock itself, and every caller holds the _matrixSets lock. A null matrix does nothing.
        /// </summary>
        private void RemoveOrders(MatrixItem matrix, bool lightShutDown = false)
        {
            if (matrix == null)
                return;

            if (matrix.TradingSet.ActivationAlert != null)
            {
                matrix.TradingSet.ActivationAlert.Stop();
            }

            // Same selection as the other teardown paths: comment equal to the set ID or ticket
            // equal to the stored market token.
            var allOrders = _broker.CurrentBroker
                .GetOrders(a => a.Comment == matrix.ID || a.Ticket == matrix.MarketOrderToken).ToList();
            var matrixMarketOrders = allOrders.Where(a => a.Type == EOrderType.Market).OrderBy(a => a.OpenTime)
                .ToList();
            var matrixOrders = allOrders.Where(a => a.Type == EOrderType.Limit || a.Type == EOrderType.Stop)
                .OrderBy(a => a.OpenTime).ToList();

            if (matrix.TradingSet.ActivationAlert != null)
            {
                matrix.TradingSet.ActivationAlert.Stop();
            }

            // Alerts are stopped but not unsubscribed. After the removal below, a later firing
            // finds no matrix in alert_AlertFired and does nothing.
            if (matrix.TradingSet.CloseAlert != null)
            {
                matrix.TradingSet.CloseAlert.Stop();
            }

            foreach (var order in matrixOrders)
            {
                _broker.CurrentBroker.DeleteOrder(order);
            }

            // With lightShutDown the positions are left open, and only the pending orders and the
            // matrix entry go away.
            if (!lightShutDown)
            {
                foreach (var order in matrixMarketOrders)
                {
                    _broker.CurrentBroker.CloseOrder(order);
                }
            }

            _matrixSets.Remove(matrix.Symbol);
            OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Removed));
        }

        public bool IsSymbolWatching(string symbol)
        {
            lock (_matrixSets)
                return _matrixSets.ContainsKey(symbol);
        }


        /// <summary>
        /// Returns a clone of the symbol's set only when the ticket equals its market order token
        /// or the comment equals its ID exactly; otherwise returns null.
        /// </summary>
        public GridTradingSet TryGetOrderTradingSet(string symbol, int orderTicket, string orderComment)
        {
            MatrixItem matrix = null;
            lock (_matrixSets)
            {
                _matrixSets.TryGetValue(symbol, out matrix);
                if (matrix != null && matrix.TradingSet != null)
                {
                    if ((matrix.MarketOrderToken == orderTicket) || (matrix.ID == orderComment))
                    {
                        return matrix.TradingSet.Clone();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the result of Clone() rather than the stored set, or null when the symbol has no
        /// matrix.
        /// </summary>
        public GridTradingSet TryGetTradingSet(string symbol)
        {
            MatrixItem matrix = null;
            lock (_matrixSets)
            {
                _matrixSets.TryGetValue(symbol, out matrix);
                if (matrix != null && matrix.TradingSet != null)
                {
                    return matrix.TradingSet.Clone();
                }
            }

            return null;
        }

        /// <summary>
        /// Called for every quote, but acts only when the quote's symbol has a matrix with stealth
        /// orders or close-on-net enabled. The stealth test does not use this quote's prices; it
        /// asks the broker for its own quote.
        /// </summary>
        public void OnQuote(QuoteData quote)
        {
            MatrixItem matrix = null;
            lock (_matrixSets)
            {
                _matrixSets.TryGetValue(quote.Symbol, out matrix);
                if (matrix != null)
                {
                    if (matrix.UseCloseOnNet || matrix.UseStealth)
                    {
                        if (matrix.UseStealth)
                        {
                            // The broker quote is requested in broker symbol format for the
                            // matrix's broker, because the dictionary key is in data-feed format.
                            var quoteActual = Core.GlobalCore.Broker.CurrentBroker.GetQuote(
                                GridTradingSet.SymbolToBrokerFormat(matrix.Symbol, matrix.BrokerID), matrix.BrokerID);

                            // A Buy set tests the ask and a Sell set tests the bid, the price at
                            // which that side trades.
                            double priceToTest = (matrix.TradingSet.SimpleOrderSide == OrderSide.Buy)
                                ? quoteActual.AskPrice
                                : quoteActual.BidPrice;
                            bool stateChanged = false;
                            foreach (var stealthOrder in matrix.StealthOrders)
                            {
                                // At most one stealth level fires per quote. The first unplaced
                                // level that PriceCrossed accepts is marked Placed and turned into
                                // an order in the set, and the loop then breaks. Further crossed
                                // levels wait for later quotes.
                                if (!stealthOrder.Placed && stealthOrder.PriceCrossed(priceToTest))
                                {
                                    matrix.AddToLog(stealthOrder.CrossedStealthDescription());
                                    stealthOrder.Placed = stateChanged = true;

                                    matrix.TradingSet.CreateOrderFromStealth(stealthOrder.Level,
                                        stealthOrder.Above);
                                    // State becomes Stable once a stealth level is turned into an
                                    // order.
                                    matrix.TradingSet.State = MatrixState.Stable;
                                    matrix.TradingSet.SetStealthFilled(stealthOrder.Level, stealthOrder.Above);

                                    matrix.CalculateStealthOrders();
                                    OnMatrixChanged(new SymbolMatrixInfo(matrix,
                                        SymbolMatrixState.Edited));
                                    break;
                                }
                            }

                            if (stateChanged)
                            {
                                // PlaceOrders sends whatever TradingSet.GetOrders now returns, on
                                // a task outside the lock.
                                Task taskPlaceOrders = new Task(() => { PlaceOrders(matrix); });
                                taskPlaceOrders.Start();
                            }
                        }

                        if (matrix.UseCloseOnNet)
                        {
                            var allOrders = _broker.CurrentBroker
                                .GetOrders(a => a.Comment == matrix.ID || a.Ticket == matrix.MarketOrderToken).ToList();
                            var matrixMarketOrders = allOrders.Where(a => a.Type == EOrderType.Market).OrderBy(a => a.OpenTime)
                                .ToList();

                            if (matrixMarketOrders.Count > 0)
                            {
                                // Net is the sum of PipProfit over the market positions only; pending
                                // orders are not counted. It must strictly exceed CloseOnNet, so
                                // with a target of 50 a net of exactly 50 does not close the set.
                                var net = matrixMarketOrders.Sum(a => a.PipProfit);
                                if (net > (double)matrix.CloseOnNet)
                                {
                                    // Teardown mirrors the closed-market-order path: pending
                                    // orders are deleted first, then positions are closed, then
                                    // Removed is raised before the key is removed.
                                    var matrixOrders = allOrders.Where(a => a.Type == EOrderType.Limit || a.Type == EOrderType.Stop)
                                                                .OrderBy(a => a.OpenTime).ToList();
                                    foreach (var order in matrixOrders)
                                    {
                                        _broker.CurrentBroker.DeleteOrder(order);
                                    }

                                    foreach (var order in matrixMarketOrders)
                                    {
                                        _broker.CurrentBroker.CloseOrder(order);
                                    }

                                    OnMatrixChanged(new SymbolMatrixInfo(matrix, SymbolMatrixState.Removed));
                                    _matrixSets.Remove(quote.Symbol);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CheckNetPips(string symbol)
        {
            lock (_matrixSets)
            {
                MatrixItem matrix = null;
                _matrixSets.TryGetValue(symbol, out matrix);

                if (matrix != null && matrix.UseCloseOnNet)
                {}
            }
        }

        /// <summary>
        /// True when the order's comment contains the matrix ID as a substring or its ticket equals
        /// the market order token; a null order or comment gives false. This is looser than
        /// TryGetOrderTradingSet, which needs an exact comment match.
        /// </summary>
        public bool IsOrderInsideMatrix(Order order)
        {
            string symbol;

            if (order == null || order.Comment == null)
                return false;

            symbol = Core.GlobalCore.SymbolToDataFeedFormat(order.Symbol);

            lock (_matrixSets)
            {
                MatrixItem matrix = null;
                _matrixSets.TryGetValue(symbol, out matrix);
                if (matrix != null)
                {
                    return order.Comment.IndexOf(matrix.ID) >= 0 || order.Ticket == matrix.MarketOrderToken;
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps the live matrix in a SymbolMatrixInfo marked Edited, or returns null when the
        /// symbol has none.
        /// </summary>
        public SymbolMatrixInfo GetMatrixInfo(string symbol)
        {
            lock (_matrixSets)
            {
                MatrixItem matrix = null;
                _matrixSets.TryGetValue(symbol, out matrix);
                if (matrix != null)
                {
                    return new SymbolMatrixInfo(matrix, SymbolMatrixState.Edited);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the symbol has no matrix and an empty list when it has no stealth
        /// orders, so callers can tell the two apart. alertName is filled only while the set waits
        /// on an activation alert; otherwise it stays empty.
        /// </summary>
        public List<StealthOrder> GetStealthOrders(string symbol, out string alertName)
        {
            alertName = string.Empty;
            lock (_matrixSets)
            {
                MatrixItem matrix = null;
                _matrixSets.TryGetValue(symbol, out matrix);
                if (matrix != null)
                {
                    if (matrix.TradingSet.State == MatrixState.Wait)
                    {
                        var alert = matrix.TradingSet.ActivationAlert;
                        if (alert != null)
                        {
                            alertName = alert.Name;
                        }
                    }

                    return matrix.StealthOrders ?? new List<StealthOrder>();
                }
            }

            return null;
        }

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave it null.
        /// </summary>
        private void OnMatrixChanged(SymbolMatrixInfo matrixInfo)
        {
            var handler = MatrixSetChanged;
            if (handler != null)
                handler(matrixInfo);
        }
    }
}
