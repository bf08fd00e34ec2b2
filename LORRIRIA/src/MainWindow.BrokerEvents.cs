/*
 * Keeps the main window's UI in step with timers, broker connection and order events, grid-trading
 * matrix changes and workspace tab actions. Handlers first check dispatcher access; when called
 * off the UI thread, they re-post their work with BeginInvoke, which queues it without blocking
 * the caller. Chart lines are identified by a string key plus a line type: the order ticket, the
 * ticket with "_SL" or "_TP", the symbol with "_M_TP" or "_M_SL", or symbol_level_above for
 * stealth levels, so every add and remove must build the same key. AskOrderLines rebuilds one
 * chart's lines from the broker's current orders and the matrix info, and callers first wipe the
 * chart with RemoveHorizontalLines. Workspace methods name new tabs, reload expert workspaces from
 * a server, and close tabs after confirmation prompts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using DoubleEx = System.DoubleEx;
using ModulusFE;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart;
using LORRIRIA.GridTrading;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using static LORRIRIA.Core;

namespace LORRIRIA
{
    public partial class MainWindow : INotifyPropertyChanged
    {
        #region Timers

        /// <summary>
        /// Stops the timer on every tick, so the handler runs once per Start. If a drag was
        /// flagged, it clears the flag and resets IsDragging on every MWI child, on the UI thread.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            _timer.Stop();

            if (_isDragging)
            {
                // The flag is cleared on the timer thread before the UI work is queued, so the
                // children are reset only once per flagged drag.
                _isDragging = false;

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // ToList takes a snapshot, so the loop does not enumerate the live
                            // collection if it changes during iteration.
                            foreach (var mwiChild in CurrentMwiWindows.ToList())
                            {
                                mwiChild.IsDragging = false;
                            }
                        }));
                }
                else
                {
                    foreach (var mwiChild in CurrentMwiWindows.ToList())
                    {
                        mwiChild.IsDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the news manager's HasNewMassages flag into the HasNewMessages property on the UI
        /// thread. The timer is not stopped here, so this repeats on every tick.
        /// </summary>
        private void NewsTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    HasNewMessages = Core.NewsManager.HasNewMassages;
                }));
            }
            else
            {
                HasNewMessages = Core.NewsManager.HasNewMassages;
            }
        }
        #endregion

        #region Broker events

         /// <summary>
         /// Paints the login button with the connected brush, then refreshes the default account
         /// and the status bar visibility through SetAccountInfo.
         /// </summary>
         private  void BrokerOnBrokerConnected(object sender, EventArgs eventArgs)
         {
             if (!Dispatcher.CheckAccess())
             {
                 Dispatcher.BeginInvoke(new Action(() =>

                     {
                         btnAccountLogin.Background = _brokerConnected;
                         SetAccountInfo();
                     }));
             }
             else
             {
                 btnAccountLogin.Background = _brokerConnected;
                 SetAccountInfo();
             }
        }
        /// <summary>
        /// On disconnect, the button gets the disconnected brush. ClearOrderLines then wipes and
        /// re-asks each chart's lines from the broker, and SetAccountInfo hides the account bar if
        /// no default account remains.
        /// </summary>
        private void BrokerOnBrokerDisconnected(object sender, EventArgs eventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btnAccountLogin.Background = _brokerDisconnected;
                        ClearOrderLines();
                        SetAccountInfo();
                    }));
            }
            else
            {
                btnAccountLogin.Background = _brokerDisconnected;
                ClearOrderLines();
                SetAccountInfo();
            }
        }

        /// <summary>
        /// Redraws the lines of every open chart when the broker's connection collection changes.
        /// It returns early while AllCharts is null, and it iterates a snapshot of the chart list.
        /// </summary>
        private void BrokerOnConnectionsCollectionChenged(object sender, EventArgs eventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (AllCharts == null)
                    {
                        return;
                    }
                    // Order lines
                    foreach (var chart in AllCharts.ToList())
                    {
                        // All horizontal lines are removed before AskOrderLines redraws them, so
                        // lines of orders that are gone do not linger.
                        chart.RemoveHorizontalLines();
                        AskOrderLines(chart);
                    }
                }));
            }
            else
            {
                if (AllCharts == null)
                {
                    return;
                }
                // Order lines
                foreach (var chart in AllCharts.ToList())
                {
                    chart.RemoveHorizontalLines();
                    AskOrderLines(chart);
                }
            }
        }

        /// <summary>
        /// Sets DefaultAccount from the first account of the current broker flagged IsDefault. The
        /// account bar is shown only when such an account exists and the general setting allows it;
        /// otherwise DefaultAccount becomes null and the bar collapses. It touches a control, so
        /// the callers in this file run it on the UI thread.
        /// </summary>
        private void SetAccountInfo()
        {
            // If several accounts are flagged default, the first in list order wins.
            var currentAccount = Core.Broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsDefault);
            if (currentAccount != null)
            {
                DefaultAccount = currentAccount.AccountInfo;
                
                if (GlobalCore.GeneralSettingsManager.ShowAccountInformationBar)
                {
                    accountStatusBar.Visibility = Visibility.Visible;
                }
                else
                {
                    accountStatusBar.Visibility = Visibility.Collapsed;
                }

                // Returning here leaves the lines below for the case with no default account.
                return;
            }

            DefaultAccount = null;
            accountStatusBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Mirrors a matrix state change onto every chart showing the matrix symbol. Added draws
        /// the lines, Edited swaps old stealth lines and matrix TP/SL lines for new ones, and
        /// Removed deletes them; any other state does nothing. Off the UI thread it re-posts
        /// itself, so the body below always runs on the UI thread.
        /// </summary>
        private void GridTradingManager_MatrixSetChanged(SymbolMatrixInfo matrixInfo)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    GridTradingManager_MatrixSetChanged(matrixInfo);
                }));
                return;
            }

            string symbol = matrixInfo.Symbol;
            // This is an exact match against chart.Symbol with no "/" stripping, unlike
            // AskOrderLines. matrixInfo.Symbol must therefore already be in the chart's symbol
            // format.
            List<ucChart> charts = AllCharts.Where(chart => chart.Symbol.Equals(symbol)).ToList();

            if (matrixInfo.MatrixState == SymbolMatrixState.Added)
            {
                foreach (var chart in charts)
                {
                    // The order's own predefined SL/TP lines, keyed by MarketOrderToken, are
                    // dropped so they do not show next to the matrix lines. The order handlers
                    // likewise skip SL/TP lines for orders for which IsOrderInsideMatrix is true.
                    chart.RemoveHorizontalLine(matrixInfo.MarketOrderToken + "_SL", LORRIRIA.Chart.EHLineType.PredefinedStopLossValues);
                    chart.RemoveHorizontalLine(matrixInfo.MarketOrderToken + "_TP", LORRIRIA.Chart.EHLineType.PredefinedTakeProfitValues);

                    if (matrixInfo.StealthOrdersSet != null)
                    {
                        foreach (StealthOrder stealthOrder in matrixInfo.StealthOrdersSet)
                        {
                            // The stealth key joins symbol, level and direction. For example,
                            // symbol "EURUSD", Level 2 and Above true give "EURUSD_2_True". The
                            // Edited and Removed branches must rebuild this exact key from
                            // OldStealthOrdersSet to remove the line.
                            chart.AddOrderHorizontalLine(string.Format("{0}_{1}_{2}", symbol, stealthOrder.Level, stealthOrder.Above), stealthOrder.Price, "Stealth L" + stealthOrder.Level, EHLineType.StealthOrder, null, "");
                        }
                    }

                    chart.UpdateMatrixLabel(matrixInfo.AlertName);

                    // A TP or SL equal to zero within NearEquals tolerance means none is set, and
                    // no line is drawn. The label rounds to 5 decimals, so 1.234567 shows as
                    // "Matrix TP @ 1.23457".
                    if (!DoubleEx.NearEquals(matrixInfo.TakeProfit, 0))
                    {
                        chart.AddOrderHorizontalLine(string.Format("{0}_M_TP", chart.Symbol), matrixInfo.TakeProfit, string.Format("Matrix TP @ {0}", Math.Round(matrixInfo.TakeProfit, 5)), LORRIRIA.Chart.EHLineType.MatrixTakeProfitValue);
                    }

                    if (!DoubleEx.NearEquals(matrixInfo.StopLoss, 0))
                    {
                        chart.AddOrderHorizontalLine(string.Format("{0}_M_SL", chart.Symbol), matrixInfo.StopLoss, string.Format("Matrix SL @ {0}", Math.Round(matrixInfo.StopLoss, 5)), LORRIRIA.Chart.EHLineType.MatrixStopLossValue);
                    }
                }
            }
            else if (matrixInfo.MatrixState == SymbolMatrixState.Edited)
            {
                foreach (var chart in charts)
                {
                    // The previous stealth set is removed first and the new set drawn after, so
                    // levels dropped by the edit disappear and moved levels are not drawn twice.
                    if (matrixInfo.OldStealthOrdersSet != null)
                    {
                        foreach (StealthOrder stealthOrder in matrixInfo.OldStealthOrdersSet)
                        {
                            chart.RemoveHorizontalLine(string.Format("{0}_{1}_{2}", symbol, stealthOrder.Level, stealthOrder.Above), LORRIRIA.Chart.EHLineType.StealthOrder);
                        }
                    }

                    if (matrixInfo.StealthOrdersSet != null)
                    {
                        foreach (StealthOrder stealthOrder in matrixInfo.StealthOrdersSet)
                        {
                            chart.AddOrderHorizontalLine(string.Format("{0}_{1}_{2}", symbol, stealthOrder.Level, stealthOrder.Above), stealthOrder.Price, "Stealth L" + stealthOrder.Level, EHLineType.StealthOrder, null, "");
                        }
                    }

                    // Matrix TP/SL lines are removed unconditionally before being re-added, so a
                    // TP or SL edited to zero leaves no line behind.
                    chart.RemoveHorizontalLine(string.Format("{0}_M_TP", chart.Symbol), LORRIRIA.Chart.EHLineType.MatrixTakeProfitValue);
                    chart.RemoveHorizontalLine(string.Format("{0}_M_SL", chart.Symbol), LORRIRIA.Chart.EHLineType.MatrixStopLossValue);

                    if (!DoubleEx.NearEquals(matrixInfo.TakeProfit, 0))
                    {
                        chart.AddOrderHorizontalLine(string.Format("{0}_M_TP", chart.Symbol), matrixInfo.TakeProfit, string.Format("Matrix TP @ {0}", Math.Round(matrixInfo.TakeProfit, 5)), LORRIRIA.Chart.EHLineType.MatrixTakeProfitValue);
                    }

                    if (!DoubleEx.NearEquals(matrixInfo.StopLoss, 0))
                    {
                        chart.AddOrderHorizontalLine(string.Format("{0}_M_SL", chart.Symbol), matrixInfo.StopLoss, string.Format("Matrix SL @ {0}", Math.Round(matrixInfo.StopLoss, 5)), LORRIRIA.Chart.EHLineType.MatrixStopLossValue);
                    }

                    chart.UpdateMatrixLabel(matrixInfo.AlertName);
                }
            }
            else if (matrixInfo.MatrixState == SymbolMatrixState.Removed)
            {
                // Removal uses OldStealthOrdersSet only, so the stealth lines drawn from the last
                // Added or Edited set must be what it holds.
                foreach (var chart in charts)
                {
                    if (matrixInfo.OldStealthOrdersSet != null)
                    {
                        foreach (StealthOrder stealthOrder in matrixInfo.OldStealthOrdersSet)
                        {
                            chart.RemoveHorizontalLine(string.Format("{0}_{1}_{2}", symbol, stealthOrder.Level, stealthOrder.Above), LORRIRIA.Chart.EHLineType.StealthOrder);
                        }
                    }

                    chart.UpdateMatrixLabel(null, true);
                    chart.RemoveHorizontalLine(string.Format("{0}_M_TP", chart.Symbol), LORRIRIA.Chart.EHLineType.MatrixTakeProfitValue);
                    chart.RemoveHorizontalLine(string.Format("{0}_M_SL", chart.Symbol), LORRIRIA.Chart.EHLineType.MatrixStopLossValue);
                }
            }
        }

        /// <summary>
        /// Applies one order update to the charts of the order's symbol in two stages. Annotations
        /// come first: buy or sell on Opened, profit/loss on Closed or Deleted. Line changes
        /// follow. Null events, a null AllCharts and orders without a symbol are dropped before the
        /// thread check, so they are never queued to the dispatcher.
        /// </summary>
        private void BrokerOnOrderUpdate(object sender, OrderUpdateEventArgs e)
        {
            if (e == null || e.Order == null || AllCharts == null)
            {
                return;
            }

            var order = e.Order;

            if (string.IsNullOrWhiteSpace(e.Order.Symbol))
            {
                // Ignore order that do not have symbol 
                return;
            }

            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    BrokerOnOrderUpdate(sender, e);
                }));

                return;
            }

            // The broker symbol is converted to data-feed format so that it can be compared with
            // chart.Symbol using plain Equals.
            string symbol = Core.SymbolToDataFeedFormat(e.Order.Symbol);

            List<ucChart> charts = AllCharts.Where(chart => chart.Symbol.Equals(symbol)).ToList();

            if (e.Action == EUpdateAction.Opened)
            {
                // Any side other than Buy gets the sell annotation.
                var artType = e.Order.Side == EOrderSide.Buy ? ArtToolType.BuyAnnotation : ArtToolType.SellAnnotation;
                foreach (var chart in charts)
                {
                    chart.AddATSSymbol(artType, ATSSystem.GetOrderDesc(e.Order));
                }
            }
            else if (e.Action == EUpdateAction.Closed || e.Action == EUpdateAction.Deleted)
            {
                foreach (var chart in charts)
                {
                    chart.AddATSSymbol(ArtToolType.ProfitLossAnnotation, ATSSystem.GetOrderDesc(e.Order, false));
                }
            }

            // Do not show order Lines for Stealth SL/TP or rule based SL/TP
            if (order.PlacedBy == EPlaceBy.SystemRules && order.Type != EOrderType.Market)
            {
                // The annotations above are already added, so non-market SystemRules orders still
                // get an annotation but no lines at all.
                return;
            }

            // Opened and Activated share the drawing below. Activated first clears the ticket's
            // pending-order line and any SL/TP lines drawn while it was pending, so the ticket
            // keys can be reused as open-order lines.
            if (e.Action == EUpdateAction.Opened || e.Action == EUpdateAction.Activated)
            {
                foreach (var chart in charts)
                {
                    if (e.Action == EUpdateAction.Activated)
                    {
                        chart.RemoveHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), LORRIRIA.Chart.EHLineType.PendingOrder);
                        chart.RemoveHorizontalLine(order.Ticket + "_SL", LORRIRIA.Chart.EHLineType.PredefinedStopLossValues);
                        chart.RemoveHorizontalLine(order.Ticket + "_TP", LORRIRIA.Chart.EHLineType.PredefinedTakeProfitValues);
                    }

                    // Orders inside a grid matrix get no SL/TP lines of their own, because the
                    // matrix TP/SL lines stand for them. The open-price line is still drawn.
                    bool isOrderInsideMatrix = GlobalCore.GridTradingManager.IsOrderInsideMatrix(order);
                    if (!DoubleEx.NearEquals(order.SL, 0) && !isOrderInsideMatrix)
                    {
                        chart.AddOrderHorizontalLine(order.Ticket + "_SL", order.SL, OrderPredefinedLineText(order, order.SL, true), EHLineType.PredefinedStopLossValues);
                    }

                    if (!DoubleEx.NearEquals(order.TP, 0) && !isOrderInsideMatrix)
                    {
                        chart.AddOrderHorizontalLine(order.Ticket + "_TP", order.TP, OrderPredefinedLineText(order, order.TP, false), EHLineType.PredefinedTakeProfitValues);
                    }

                    // The open line is keyed by the bare ticket, for example "12345"; its SL line
                    // is "12345_SL" and its TP line "12345_TP".
                    chart.AddOrderHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), order.OpenPrice, FormOrderLineText(order, order.OpenPrice), LORRIRIA.Chart.EHLineType.OpenOrder);
                }
            }
            else if (e.Action == EUpdateAction.Closed)
            {
                foreach (var chart in charts)
                {
                    // Closed removes only the open line and the SL/TP lines. A pending line is
                    // handled by the Deleted branch of the second chain below.
                    chart.RemoveHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), LORRIRIA.Chart.EHLineType.OpenOrder);
                    chart.RemoveHorizontalLine(order.Ticket + "_SL", LORRIRIA.Chart.EHLineType.PredefinedStopLossValues);
                    chart.RemoveHorizontalLine(order.Ticket + "_TP", LORRIRIA.Chart.EHLineType.PredefinedTakeProfitValues);
                }
            }
            else if (e.Action == EUpdateAction.Changed)
            {
                foreach (var chart in charts)
                {
                    // Changed removes and re-adds all three lines, so a moved SL/TP, or one that
                    // is now zero, is shown correctly.
                    chart.RemoveHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), LORRIRIA.Chart.EHLineType.OpenOrder);
                    chart.RemoveHorizontalLine(order.Ticket + "_SL", LORRIRIA.Chart.EHLineType.PredefinedStopLossValues);
                    chart.RemoveHorizontalLine(order.Ticket + "_TP", LORRIRIA.Chart.EHLineType.PredefinedTakeProfitValues);

                    bool isOrderInsideMatrix = GlobalCore.GridTradingManager.IsOrderInsideMatrix(order);
                    if (!DoubleEx.NearEquals(order.SL, 0) && !isOrderInsideMatrix)
                    {
                        chart.AddOrderHorizontalLine(order.Ticket + "_SL", order.SL, OrderPredefinedLineText(order, order.SL, true), EHLineType.PredefinedStopLossValues);
                    }

                    if (!DoubleEx.NearEquals(order.TP, 0) && !isOrderInsideMatrix)
                    {
                        chart.AddOrderHorizontalLine(order.Ticket + "_TP", order.TP, OrderPredefinedLineText(order, order.TP, false), EHLineType.PredefinedTakeProfitValues);
                    }

                    chart.AddOrderHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), order.OpenPrice, FormOrderLineText(order, order.OpenPrice), LORRIRIA.Chart.EHLineType.OpenOrder);
                }
            }

            // This chain runs independently of the one above and handles the pending-order
            // actions. Deleted also received a profit/loss annotation earlier.
            if (e.Action == EUpdateAction.Accepted)
            {
                foreach (var chart in charts)
                {
                    chart.AddOrderHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), order.OpenPrice, FormOrderLineText(order, order.OpenPrice), LORRIRIA.Chart.EHLineType.PendingOrder);
                }
            }
            else if (e.Action == EUpdateAction.Deleted)
            {
                foreach (var chart in charts)
                {
                    chart.RemoveHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), LORRIRIA.Chart.EHLineType.PendingOrder);
                }
            }
            else if (e.Action == EUpdateAction.PendingOrderModified)
            {
                foreach (var chart in charts)
                {
                    chart.RemoveHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), LORRIRIA.Chart.EHLineType.PendingOrder);
                    // A modified pending order's line is dropped and redrawn at the new OpenPrice,
                    // with the same ticket key.
                    chart.AddOrderHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), order.OpenPrice, FormOrderLineText(order, order.OpenPrice), LORRIRIA.Chart.EHLineType.PendingOrder);
                }
            }
        }

        /// <summary>
        /// Wipes every chart's horizontal lines and redraws them from what the broker currently
        /// reports through AskOrderLines. After a disconnect, only what GetOrders still returns
        /// comes back.
        /// </summary>
        private void ClearOrderLines()
        {
            if (AllCharts == null)
            {
                return;
            }
            foreach(var chart in AllCharts.ToList())
            {
                chart.RemoveHorizontalLines();
                AskOrderLines(chart);
            }
        }

        /// <summary>
        /// Redraws one chart's lines in three passes: open market orders with their SL/TP, the
        /// matrix stealth levels and TP/SL for the chart's symbol, then pending placed orders.
        /// Symbols are compared with "/" removed, so a chart "EUR/USD" matches an order "EURUSD".
        /// Both callers clear the chart first.
        /// </summary>
        private void AskOrderLines(ucChart chart)
        {
            // Keeps only live market orders. Canceled, closed, placed (pending), rejected and
            // pending-order-rule orders are excluded; pending orders are handled in the last pass.
            var orders = Core.Broker.CurrentBroker.GetOrders(p => !p.IsCanceled && !p.IsClosed && !p.IsPlaced && !p.IsRejected && p.PlacedBy != EPlaceBy.PendingOrderRule && p.Type == EOrderType.Market && chart.Symbol.Replace("/", "").Equals(p.Symbol.Replace("/", "")));

            foreach (var order in orders)
            {
                bool isOrderInsideMatrix = GlobalCore.GridTradingManager.IsOrderInsideMatrix(order);
                if (!DoubleEx.NearEquals(order.SL, 0) && !isOrderInsideMatrix)
                {
                    chart.AddOrderHorizontalLine(order.Ticket + "_SL", order.SL, OrderPredefinedLineText(order, order.SL, true), LORRIRIA.Chart.EHLineType.PredefinedStopLossValues);
                }

                if (!DoubleEx.NearEquals(order.TP, 0) && !isOrderInsideMatrix)
                {
                    chart.AddOrderHorizontalLine(order.Ticket + "_TP", order.TP, OrderPredefinedLineText(order, order.TP, false), LORRIRIA.Chart.EHLineType.PredefinedTakeProfitValues);
                }

                chart.AddOrderHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), order.OpenPrice, FormOrderLineText(order, order.OpenPrice), LORRIRIA.Chart.EHLineType.OpenOrder);
            }

           // The matrix is looked up by the chart's symbol, as in the event handler.
           var matrixInfo = GlobalCore.GridTradingManager.GetMatrixInfo(chart.Symbol);
            // Draws the same lines as the Added branch of GridTradingManager_MatrixSetChanged,
            // with the same keys, so later Edited or Removed events can find them.
            if (matrixInfo != null)
            {
                if (matrixInfo.StealthOrdersSet != null)
                {
                    foreach (StealthOrder stealthOrder in matrixInfo.StealthOrdersSet)
                    {
                        chart.AddOrderHorizontalLine(string.Format("{0}_{1}_{2}", chart.Symbol, stealthOrder.Level, stealthOrder.Above), stealthOrder.Price, "Stealth L" + stealthOrder.Level, EHLineType.StealthOrder, null, "");
                    }
                }
                chart.UpdateMatrixLabel(matrixInfo.AlertName);
                if (!DoubleEx.NearEquals(matrixInfo.TakeProfit, 0))
                {
                    chart.AddOrderHorizontalLine(string.Format("{0}_M_TP", chart.Symbol), matrixInfo.TakeProfit, string.Format("Matrix TP @ {0}", Math.Round(matrixInfo.TakeProfit, 5)), LORRIRIA.Chart.EHLineType.MatrixTakeProfitValue);
                }

                if (!DoubleEx.NearEquals(matrixInfo.StopLoss, 0))
                {
                    chart.AddOrderHorizontalLine(string.Format("{0}_M_SL", chart.Symbol), matrixInfo.StopLoss, string.Format("Matrix SL @ {0}", Math.Round(matrixInfo.StopLoss, 5)), LORRIRIA.Chart.EHLineType.MatrixStopLossValue);
                }
            }

            // Pending orders are queried separately. SystemRules ones are skipped, matching
            // BrokerOnOrderUpdate, which shows no lines for non-market SystemRules orders.
            orders = Core.Broker.CurrentBroker.GetOrders(p => p.IsPlaced && chart.Symbol.Replace("/", "").Equals(p.Symbol.Replace("/", "")));
            foreach (var order in orders)
            {
                if (order.PlacedBy != EPlaceBy.SystemRules)
                {
                    chart.AddOrderHorizontalLine(order.Ticket.ToString(CultureInfo.InvariantCulture), order.OpenPrice, FormOrderLineText(order, order.OpenPrice), LORRIRIA.Chart.EHLineType.PendingOrder);
                }
            }
        }

        /// <summary>
        /// Builds the label of an open or pending line. For example, ticket 12345, Market, Buy and
        /// price 1.234567 give "#12345 Market Buy @ 1.23457".
        /// </summary>
        private static string FormOrderLineText(Order order, double price)
        {
            return String.Format("#{0} {1} {2} @ {3}", order.Ticket, order.Type, order.Side, Math.Round(price, 5));
        }

        /// <summary>
        /// Same as FormOrderLineText with " (SL)" or " (TP)" appended, for example "#12345 Market
        /// Buy @ 1.1 (SL)".
        /// </summary>
        private static string OrderPredefinedLineText(Order order, double price, bool isSL)
        {
            return String.Format("#{0} {1} {2} @ {3} ({4})", order.Ticket, order.Type, order.Side, Math.Round(price, 5), isSL ? "SL" : "TP");
        }


        #endregion

        #region Workspace related methods

        /// <summary>
        /// Compose an unique name for a new Workspace.
        /// Use 'New Workspace' + X						
        /// when 'New Workspace' Name is present
        /// </summary>
        /// <returns></returns>
        private string GetUniqName4Workspace()
        {
            // Headers that are not strings become null in this list and never match a candidate
            // name.
            var currentList = TbWorkspaces.Items.OfType<CloseableTabItem>().Select(t => t.Header as string).ToList();
            if (!currentList.Contains(WorkspaceDefaultNamePrefix))
            {
                return WorkspaceDefaultNamePrefix;
            }

            // Searches upward from 1 for the first free suffix. With prefix P, if "P" and "P 1"
            // exist, the result is "P 2"; if "P" and "P 2" exist, the result is "P 1", since gaps
            // are reused.
            var index = 1;
            while(currentList.Contains(WorkspaceDefaultNamePrefix + " " + index))
            {
                index++;
            }

            return WorkspaceDefaultNamePrefix + " " + index;
        }

        /// <summary>
        /// We have to have an uniq name of a MWI window.
        /// Othervice we can`t switch it among its panes (parentMwiWindow) 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool ValidateUniqNameForWorkspace(string name)
        {
            // Compares with string Equals, which is ordinal and case-sensitive, so names differing
            // only in case count as unique.
            return !TbWorkspaces.Items.OfType<CloseableTabItem>().Any(p => p.Header.ToString().Equals(name));
        }
        #endregion

        #region Expert Workspaces

        /// <summary>
        /// Reloads one expert tab from the server while a busy indicator shows. Tabs not registered
        /// in ExpertWorkspaces are ignored. If the response cannot be deserialized, an error is
        /// shown and the tab is left unchanged.
        /// </summary>
        private void RefreshExpertWsp(CloseableTabItem tabItem)
        {
            //is it an expert worksp
            if (!ExpertWorkspaces.ContainsKey(tabItem.ID))
                return;

            using (new BusyIndicator())
            {
                // download content
                var xmlExpWorksp = LoadExpertWorkspacefromServer(ExpertWorkspaces[tabItem.ID]);
                if (xmlExpWorksp == null)
                {
                    MessageBox.Show(this, "Failed to load workspace - can`t deserialize response.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // changing of tabitem header has to be done only for 'old' wsp
                tabItem.Header += "_old";
                // The tab index and the ExpertWorkspaces entry are read before CloseWorkspace,
                // which removes both the tab and its ID. That way the new workspace goes into the
                // old position.
                ApplyExpertWorkspaceAsync(xmlExpWorksp, ExpertWorkspaces[tabItem.ID], TbWorkspaces.Items.IndexOf(tabItem));
                CloseWorkspace(tabItem, true);
            }
        }

        /// <summary>
        /// Downloads the given expert workspace once and applies it in place of each listed tab
        /// that is still registered. Each tab is replaced by the same download, looked up again
        /// through ExpertWorkspaces by the tab's ID.
        /// </summary>
        private void RefreshExpertWsp(List<CloseableTabItem> tabs, ExpertWorkspace expertWorkspace)
        {
            // download content
            WorkspaceSaveItem xmlExpWorksp = null;
            using (new BusyIndicator())
            {
                xmlExpWorksp = LoadExpertWorkspacefromServer(expertWorkspace);
            }
            
            // The error box is shown after the first busy indicator has been disposed, so the
            // indicator is not up while the message waits.
            if (xmlExpWorksp == null)
            {
                MessageBox.Show(this, "Failed to load workspace - can`t deserialize response.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            using (new BusyIndicator())
            {
                foreach (var tabItem in tabs)
                {
                    // Tabs no longer registered as expert workspaces are skipped rather than
                    // closed.
                    if (!ExpertWorkspaces.ContainsKey(tabItem.ID))
                        continue;

                    // changing of tabitem header has to be done ehere only for 'old' wsp "old"
                    tabItem.Header += "_old";
                    ApplyExpertWorkspaceAsync(xmlExpWorksp, ExpertWorkspaces[tabItem.ID], TbWorkspaces.Items.IndexOf(tabItem));
                    CloseWorkspace(tabItem, true);
                }
            }
        }

        #endregion Expert Workspaces

        #region Tabs

        #region Workspaces

        /// <summary>
        /// Handles a child that cannot attach to its MWI window. It finds the tab hosting the
        /// sender window, selects it, and retries the attach. If the sender is not an MwiWindow or
        /// no tab hosts it, nothing happens.
        /// </summary>
        private void MwiParentOnOnChildCannotAttach(object sender, EventArgs<MwiChild> e)
        {
            var p = sender as MwiWindow;
            if (p == null)
            {
                return;
            }

            CloseableTabItem tItem = null;
            //find tab item that corresponds to p
            foreach (CloseableTabItem t in TbWorkspaces.Items.OfType<CloseableTabItem>())
            {
                var win = t.Content as MwiWindow;
                if (t.Content is MwiWindow && win.Equals(p))
                {
                    tItem = t;
                    break;
                }
            }

            if (tItem == null)
            {
                return;
            }

            TbWorkspaces.SelectedItem = tItem;
            // UpdateLayout runs WPF measure and arrange synchronously, so the newly selected tab's
            // content is laid out before AttachChild runs.
            TbWorkspaces.UpdateLayout();
            e.Value.ParentAttachableWindow.AttachChild();
        }


        #endregion

        /// <summary>
        /// Used on a workspace closing (by closing tab)
        /// </summary>
        /// <returns></returns>
        private void CloseWorkspace(CloseableTabItem tab, bool skipConfirm = false)
        {
            // Closes a workspace tab. The checks run in this order: null tab, last remaining tab,
            // non-MWI content, then the confirmations unless skipConfirm is set, and finally the
            // teardown. Any refusal or "No"/"Cancel" returns with the tab untouched.
            if (tab == null)
            {
                _logger.Warn("tab is not CloseableTabItem");
                return;
            }

            // The last remaining workspace can never be closed.
            if (TbWorkspaces.Items.Count == 1)
            {
                MessageBox.Show("At least one workspace should be opened", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var mwipar = tab.Content as MwiWindow;
            if (mwipar == null)
            {
                return;
            }

            /////////////////////////////////// check for experts ///////////////////////////////
            // close confirm is needed for every permanent wsp, as changes can be implemented by user
            if (tab.IsExpertWorkspace && !skipConfirm)
            {
                // A confirmed expert close sets skipConfirm, so the auto-trading, alert and save
                // prompts below are not shown for expert tabs.
                skipConfirm = true;     //not to ask again
                if (MessageBox.Show("Close expert workspace?", "Question", MessageBoxButton.YesNo,
                                   MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return; 
            }

            if (!skipConfirm)
            {
                // Only charts hosted directly in attached children are checked; detached children
                // are not searched for charts.
                var charts = mwipar.Children
                    .Where(p => p.Content is ucChart).Select(p => p.Content).OfType<ucChart>().ToList()
                    .ToList();
                if (charts.Count > 0 && charts.Any(p => p.IsATSInUse()) &&
                    MessageBox.Show(
                        "There are charts that use auto trading systems. All systems will be stopped. Do you want to continue?",
                        "Info", MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                if (charts.Count > 0 && charts.Any(p => p.IsRunningAlertsContain()) &&
                    MessageBox.Show("There are charts that contain running alerts. All alerts will be stopped. Do you want to continue?",
                        "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.No)
                {
                    return;
                }

                // The save prompt is skipped only when the tab is selected and has no attached or
                // detached children. Yes saves and then continues closing, No continues without
                // saving, and Cancel aborts.
                if (!tab.IsSelected || mwipar.Children.Count > 0 || mwipar.DetachedChildren.Count > 0)
                {
                    var res = MessageBox.Show("Save workspace before exit?", "Question",
                                              MessageBoxButton.YesNoCancel,
                                              MessageBoxImage.Question);
                    switch (res)
                    {
                        case MessageBoxResult.Yes:
                            SaveAsWorkspaceDialog(tab, (string)tab.Header, true, false);
                            break;
                        case MessageBoxResult.Cancel:
                            return;
                    }
                }
            }
            
            // CloseAll may refuse, for example when a child declines to close. The tab then stays,
            // with its handler still subscribed.
            if (!mwipar.CloseAll(false))
            {
                return;
            }
            // The attach handler is unsubscribed and the pool notified before the tab leaves the
            // control. Dropping the expert ID last keeps later refreshes from matching a closed
            // tab.
            mwipar.OnChildCannotAttach -= MwiParentOnOnChildCannotAttach;
            WorkspacesPool.TabRemoved(tab);
            TbWorkspaces.Items.Remove(tab);
            if (ExpertWorkspaces.ContainsKey(tab.ID))
                ExpertWorkspaces.Remove(tab.ID);
        }
        #endregion
    }
}
