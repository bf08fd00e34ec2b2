/*
 * Keeps the user server informed about live trading accounts and their positions, leaving demo and
 * unknown accounts out. Broker order events go to the thread pool and become open-position or
 * closed-trade updates. An account-update event only sets a flag, which a one-minute timer checks
 * before pushing balances of all connected accounts. UpdateAccountConnectionDate pushes one
 * account's details, open market orders and closed history. The event, timer and connection paths
 * share one lock, and timestamps are sent as milliseconds since the Unix epoch after conversion
 * from the broker's time zone to UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using LORRIRIA.UserServer.Outcome.AccountHistory;
using LORRIRIA.UserServer.Classes;
using System.Timers;

namespace LORRIRIA.UserServer
{
    public class TradingAccountInfoManager
    {
        #region Fields

        private readonly UserServer _userServer;
        private readonly IBrokerContainer _broker;
        /// <summary>
        /// Set by the broker's account-update event and consumed by the timer, so many events
        /// within a minute cause a single push.
        /// </summary>
        private bool _accountInfoUpdateNedded;
        /// <summary>
        /// Epoch base for all millisecond timestamps; a UTC time one minute after it becomes 60000.
        /// </summary>
        private readonly DateTime _unixTime = new DateTime(1970, 1, 1);
        private readonly object _locker = new object();

        #endregion

        #region C-r

        public TradingAccountInfoManager(UserServer userServer, IBrokerContainer broker)
        {
            _broker = broker;
            _userServer = userServer;

            _broker.OrderUpdate += BrokerOnOrderUpdate;
            _broker.AccountUpdateNeaded += BrokerOnAccountUpdateNeaded;
            // Fires every 60000 ms; the handler returns at once unless the flag was raised.
            Timer updateaccountInfoTimer = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            updateaccountInfoTimer.Elapsed += UpdateaccountInfoByTimer;
            updateaccountInfoTimer.Start();
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Runs on the thread pool, so the call returns before anything is sent. Looks up the
        /// connected account with this ID, compared case-insensitively, and stops if it is missing
        /// or demo. Then it pushes the account details, sends its open market orders and requests
        /// order history, whose callback sends this account's closed trades. Exceptions are caught
        /// and dropped, so the caller never hears of failures.
        /// </summary>
        public void UpdateAccountConnectionDate(string accountID)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        lock (_locker)
                        {
                            var accountInfo = _broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsConnected && p.AccountID.Equals(accountID, StringComparison.InvariantCultureIgnoreCase));
                            if (accountInfo == null || accountInfo.IsDemo)
                                return;

                            // Balance comes from AccountInfo when present, else from the account
                            // itself; LinkedAccountDate is the current UTC time in epoch
                            // milliseconds.
                            _userServer.UpdateTradingAccountInfo(new TradingAccountInfoUpdate
                                {
                                    ServerName = accountInfo.ServerName,
                                    BrokerName = accountInfo.BrokerName,
                                    AccountID = accountInfo.AccountID,
                                    IsDefault = accountInfo.IsDefault,
                                    AccountEquityBalance = accountInfo.AccountInfo != null ? accountInfo.AccountInfo.Balance : accountInfo.Balance,
                                    LinkedAccountDate = (long)(DateTime.UtcNow - _unixTime).TotalMilliseconds,
                                });

                            // Only market orders count as open positions here, and nothing is sent
                            // when the account has none.
                            var opened = _broker.CurrentBroker.GetOrders(p => p != null && p.Type == EOrderType.Market && p.BrokerID.Equals(accountInfo.AccountID, StringComparison.InvariantCultureIgnoreCase));
                            if (opened.Any())
                                SendOpenPositions(opened);

                            var accountId = accountID;
                            // The callback narrows the whole history to the requested ID and sends
                            // nothing if no trade matches.
                            _broker.CurrentBroker.LoadOrdersHistory(list =>
                                {
                                    var closedtrades = list.ToList().Where(p => p != null && p.BrokerID.Equals(accountId, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                    if (closedtrades.Any())
                                        SendClosedTrades(closedtrades);
                                });
                        }
                    }
                    catch (Exception e)
                    {

                    }
                });
        }

        /// <summary>
        /// Clears the flag before pushing, so an account event arriving during the push raises it
        /// again for the next tick. Sends one update per connected non-demo account, with the same
        /// fields UpdateAccountConnectionDate uses.
        /// </summary>
        private void UpdateaccountInfoByTimer(object sender, ElapsedEventArgs args)
        {
            if (!_accountInfoUpdateNedded)
                return;

            _accountInfoUpdateNedded = false;
            lock (_locker)
            {
                var accounts = _broker.CurrentBroker.Accounts.ToList().Where(p => p.IsConnected).ToList();
                foreach (var account in accounts.Where(account => !account.IsDemo))
                {
                    _userServer.UpdateTradingAccountInfo(new TradingAccountInfoUpdate
                    {
                        ServerName = account.ServerName,
                        BrokerName = account.BrokerName,
                        AccountID = account.AccountID,
                        IsDefault = account.IsDefault,
                        AccountEquityBalance = account.AccountInfo != null ? account.AccountInfo.Balance : account.Balance,
                        LinkedAccountDate = (long)(DateTime.UtcNow - _unixTime).TotalMilliseconds,
                    });
                }
            }
        }
        
        /// <summary>
        /// Only marks balances as stale; sending waits for the next timer tick, up to a minute
        /// later.
        /// </summary>
        private void BrokerOnAccountUpdateNeaded(object sender, AccountInfoEventArgs accountInfoEventArgs)
        {
            _accountInfoUpdateNedded = true;
        }

        /// <summary>
        /// Queued so the broker's event thread is not held by the lock or server call. Opened goes
        /// out as an open position and Closed as a closed trade. PendingOrderModified and Changed
        /// are also sent as open positions. Other actions and null orders send nothing, and
        /// exceptions are dropped.
        /// </summary>
        private void BrokerOnOrderUpdate(object sender, OrderUpdateEventArgs args)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    lock (_locker)
                    {
                        var action = args.Action;
                        var order = args.Order;
                        if (order == null)
                            return;

                        //open active position
                        if (action == EUpdateAction.Opened)
                        {
                            SendOpenPositions(new[] { order });
                            return;
                        }

                        //closed position
                        if (action == EUpdateAction.Closed)
                        {
                            SendClosedTrades(new[] { order });
                            return;
                        }

                        //modify price for already placed order
                        if (action == EUpdateAction.PendingOrderModified)
                        {
                            // Both kinds of modification resend the whole order as an open position,
                            // so the receiver has to treat positions as upserts keyed by ticket.
                            SendOpenPositions(new[] { order });
                            return;
                        }

                        if (action == EUpdateAction.Changed)
                        {
                            SendOpenPositions(new[] { order });
                        }

                    }
                }
                catch (Exception e)
                {

                }
            });
        }

        /// <summary>
        /// Keeps orders whose account is known and not demo, matching by ID case-insensitively
        /// without requiring a connection. The update is sent even if every order was skipped. Any
        /// side but Buy maps to Sell, and IsAutoTrade holds only for API-placed orders.
        /// </summary>
        public void SendOpenPositions(IEnumerable<Order> orders)
        {
            var positions = new List<OpenPositionItem>();

            foreach (var order in orders)
            {
                if (order == null)
                    continue;

                var accountInfo = _broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.AccountID.Equals(order.BrokerID, StringComparison.InvariantCultureIgnoreCase));
                if (accountInfo == null || accountInfo.IsDemo)
                    continue;

                positions.Add(new OpenPositionItem
                    {
                        AccountID = order.BrokerID,
                        Ticket = order.Ticket.ToString(),
                        Symbol = order.Symbol,
                        Amount = order.Size,
                        SL = order.SL,
                        TP = order.TP,
                        Side = order.Side == EOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                        OpenPrice = order.OpenPrice,
                        OpenDate = (long)(ConvertToUTC(order.OpenTime) - _unixTime).TotalMilliseconds,
                        Comment = order.Comment,
                        BrokerName = accountInfo.BrokerName,
                        ServerName = accountInfo.ServerName,
                        IsAutoTrade = order.PlacedBy == EPlaceBy.API,
                        PipSize = order.PipSize,
                    });
            }

            _userServer.UpdateOpenPositions(new OpenPositionsUpdate { Positions = positions });
        }

        /// <summary>
        /// Same filtering and mapping as SendOpenPositions, but orders without a symbol are also
        /// skipped and both open and close times are converted.
        /// </summary>
        public void SendClosedTrades(IEnumerable<Order> orders)
        {
            var positions = new List<ClosedTradeItem>();

            foreach (var order in orders)
            {
                if (order == null)
                    continue;

                var accountInfo = _broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.AccountID.Equals(order.BrokerID, StringComparison.InvariantCultureIgnoreCase));
                if (accountInfo == null || accountInfo.IsDemo)
                    continue;

                if (String.IsNullOrEmpty(order.Symbol))
                    continue;

                positions.Add(new ClosedTradeItem
                    {
                        AccountID = order.BrokerID,
                        Symbol = order.Symbol,
                        Amount = order.Size,
                        Ticket = order.Ticket.ToString(),
                        Side = order.Side == EOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                        OpenPrice = order.OpenPrice,
                        ClosePrice = order.ClosePrice,
                        CloseDate = (long)(ConvertToUTC(order.CloseTime) - _unixTime).TotalMilliseconds,
                        OpenDate = (long)(ConvertToUTC(order.OpenTime) - _unixTime).TotalMilliseconds,
                        Comment = order.Comment,
                        BrokerName = accountInfo.BrokerName,
                        ServerName = accountInfo.ServerName,
                        IsAutoTrade = order.PlacedBy == EPlaceBy.API,
                        PipSize = order.PipSize,
                    });
            }

            _userServer.UpdateClosedPositions(new ClosedTradesUpdate { Trades = positions });
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Treats date as broker-zone time; for a zone two hours ahead of UTC, 12:00 becomes 10:00.
        /// If ConvertTime throws, say for a Kind that conflicts with the zone, the date comes back
        /// unchanged and is read as UTC.
        /// </summary>
        private DateTime ConvertToUTC(DateTime date)
        {
            try
            {
                return TimeZoneInfo.ConvertTime(date, _broker.CurrentBroker.TimeZone, TimeZoneInfo.Utc);
            }
            catch (Exception e)
            {
                return date;
            }
        }

        #endregion
    }
}
