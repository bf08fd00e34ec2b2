// Stand-in for the session of FXCM's ForexConnect API (fxcore2). A session logs in to the
// in-process server (see Server.cs) and answers its requests in order on a worker of its own, as
// the real session answers from the network: status, responses and table changes reach the
// listeners there, never inside the call that asked for them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace fxcore2
{
    public enum O2GSessionStatusCode
    {
        Disconnected,
        Connected
    }

    public enum O2GPermissionStatus
    {
        PermissionEnabled
    }

    public interface IO2GSessionStatus
    {
        void onSessionStatusChanged(O2GSessionStatusCode status);
        void onLoginFailed(string error);
    }

    public interface IO2GResponseListener
    {
        void onRequestCompleted(string requestId, O2GResponse response);
        void onRequestFailed(string requestId, string error);
        void onTablesUpdates(O2GResponse data);
    }

    public static class O2GTransport
    {
        private static int _closedHistorySize = int.MaxValue;

        /// <summary>How many closed trades the sessions created afterwards keep in their table.</summary>
        public static void setClosedHistorySize(int size)
        {
            _closedHistorySize = size;
        }

        public static O2GSession createSession()
        {
            return new O2GSession(_closedHistorySize);
        }
    }

    /// <summary>
    /// What the server allows the logged-in account: every instrument trades in units of 1000, from
    /// 1000 to 50 000 000, and positions are closed by close orders (the account hedges).
    /// </summary>
    public class O2GLoginRules
    {
        private readonly List<O2GOfferRow> _offers;

        internal O2GLoginRules(List<O2GOfferRow> offers)
        {
            _offers = offers;
        }

        /// <summary>True: the table manager has every table loaded by the time login succeeds.</summary>
        public bool isTableLoadedByDefault(O2GTableType type)
        {
            return true;
        }

        /// <summary>The offers as they stood at login; null for other tables.</summary>
        public O2GResponse getTableRefreshResponse(O2GTableType type)
        {
            return type == O2GTableType.Offers ? new O2GResponse(O2GResponseType.GetOffers) { Offers = _offers } : null;
        }

        public O2GTradingSettingsProvider getTradingSettingsProvider()
        {
            return new O2GTradingSettingsProvider();
        }

        public O2GPermissionChecker getPermissionChecker()
        {
            return new O2GPermissionChecker();
        }
    }

    public class O2GTradingSettingsProvider
    {
        public int getBaseUnitSize(string instrument, O2GAccountTableRow account)
        {
            return 1000;
        }

        public int getMinQuantity(string instrument, O2GAccountTableRow account)
        {
            return 1000;
        }

        public int getMaxQuantity(string instrument, O2GAccountTableRow account)
        {
            return 50000000;
        }
    }

    public class O2GPermissionChecker
    {
        public O2GPermissionStatus canCreateMarketCloseOrder(string instrument)
        {
            return O2GPermissionStatus.PermissionEnabled;
        }
    }

    public partial class O2GSession : IDisposable
    {
        private readonly int _closedHistorySize;
        private readonly List<IO2GSessionStatus> _statusListeners = new List<IO2GSessionStatus>();
        private readonly List<IO2GResponseListener> _responseListeners = new List<IO2GResponseListener>();
        private readonly object _queueLock = new object();
        private Task _queue = Task.FromResult(0);
        private volatile O2GSessionStatusCode _status = O2GSessionStatusCode.Disconnected;
        private bool _useTableManager;
        private Market _market;
        private O2GTableManager _tables;
        private O2GLoginRules _loginRules;
        private O2GRequestFactory _factory;

        internal O2GSession(int closedHistorySize)
        {
            _closedHistorySize = closedHistorySize;
        }

        public void useTableManager(O2GTableManagerMode mode, object listener)
        {
            _useTableManager = mode == O2GTableManagerMode.Yes;
        }

        public void subscribeSessionStatus(IO2GSessionStatus listener)
        {
            lock (_statusListeners) _statusListeners.Add(listener);
        }

        public void unsubscribeSessionStatus(IO2GSessionStatus listener)
        {
            lock (_statusListeners) _statusListeners.Remove(listener);
        }

        public void subscribeResponse(IO2GResponseListener listener)
        {
            lock (_responseListeners) _responseListeners.Add(listener);
        }

        public void unsubscribeResponse(IO2GResponseListener listener)
        {
            lock (_responseListeners) _responseListeners.Remove(listener);
        }

        /// <summary>
        /// The server checks user, password and connection against the accounts it serves. The url
        /// names FXCM's list of hosts; this server is in the process, so it isn't read.
        /// </summary>
        public void login(string user, string password, string url, string connection)
        {
            Post(() =>
            {
                var account = TradingServer.FindAccount(user, password, connection);
                if (account == null)
                {
                    Notify(_statusListeners, listener => listener.onLoginFailed("Wrong user name, password or connection"));
                    return;
                }
                try
                {
                    _market = new Market(TradingServer.DataFile);
                }
                catch (Exception e)
                {
                    Notify(_statusListeners, listener => listener.onLoginFailed("Market data unavailable: " + e.Message));
                    return;
                }
                _tables = new O2GTableManager(account);
                _loginRules = new O2GLoginRules(_market.Offers);
                _factory = new O2GRequestFactory(_market.Offers);
                _status = O2GSessionStatusCode.Connected;
                Notify(_statusListeners, listener => listener.onSessionStatusChanged(O2GSessionStatusCode.Connected));
            });
        }

        public void logout()
        {
            _status = O2GSessionStatusCode.Disconnected;
            Notify(_statusListeners, listener => listener.onSessionStatusChanged(O2GSessionStatusCode.Disconnected));
        }

        public void Dispose()
        {
            if (_status == O2GSessionStatusCode.Connected)
            {
                logout();
            }
        }

        public O2GSessionStatusCode getSessionStatus()
        {
            return _status;
        }

        public DateTime getServerTime()
        {
            return DateTime.UtcNow;
        }

        /// <summary>Null unless useTableManager was called before login.</summary>
        public O2GTableManager getTableManager()
        {
            return _useTableManager ? _tables : null;
        }

        public O2GLoginRules getLoginRules()
        {
            return _loginRules;
        }

        /// <summary>Null while the session is not logged in.</summary>
        public O2GRequestFactory getRequestFactory()
        {
            return _status == O2GSessionStatusCode.Connected ? _factory : null;
        }

        public O2GResponseReaderFactory getResponseReaderFactory()
        {
            return new O2GResponseReaderFactory();
        }

        public void sendRequest(O2GRequest request)
        {
            Post(() => Process(request));
        }

        private void Post(Action action)
        {
            lock (_queueLock)
            {
                _queue = _queue.ContinueWith(previous => action());
            }
        }

        private static void Notify<T>(List<T> listeners, Action<T> call)
        {
            T[] copy;
            lock (listeners)
            {
                copy = listeners.ToArray();
            }
            foreach (var listener in copy)
            {
                call(listener);
            }
        }
    }
}
