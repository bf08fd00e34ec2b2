using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Passes on the broker's order events and its order history, keeping what the program knows
    /// of an order and the broker's history doesn't: who closed it. The broker names the account
    /// that closed an order only in the update it raises then, so each such name is kept by broker
    /// id and ticket, put back into the history orders and saved in the orders folder.
    /// </summary>
    public class OrderAdditionalInfoManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Lazy<OrderAdditionalInfoManager> Instance = new Lazy<OrderAdditionalInfoManager>(() => new OrderAdditionalInfoManager());

        /// <summary>
        /// File name in the orders folder
        /// </summary>
        private const String InfoFileName = @"OrdersInfo.xml";

        private readonly Dictionary<string, OrderAdditionalInfo> _infos = new Dictionary<string, OrderAdditionalInfo>();
        private IBrokerContainer _broker;

        public static OrderAdditionalInfoManager GInstance
        {
            get { return Instance.Value; }
        }

        public event EventHandler<EventArgs> BrokerConnected;
        public event EventHandler<EventArgs> BrokerDisconnected;
        public event EventHandler<OrderUpdateEventArgs> OrderUpdate;
        public event LoadOrdersCallback HistoryIsReady;

        private OrderAdditionalInfoManager()
        {
        }

        /// <summary>
        /// Loads the kept information and starts following the broker's events.
        /// </summary>
        public void SetBroker(IBrokerContainer broker)
        {
            LoadOrdersInfo();
            _broker = broker;
            _broker.BrokerConnected += (sender, args) => Raise(BrokerConnected, args);
            _broker.BrokerDisconnected += (sender, args) => Raise(BrokerDisconnected, args);
            _broker.OrderUpdate += BrokerOnOrderUpdate;
        }

        /// <summary>
        /// Asks the current broker for its order history; HistoryIsReady brings it.
        /// </summary>
        public void GetHistory()
        {
            if (_broker == null || _broker.CurrentBroker == null)
                return;
            _broker.CurrentBroker.LoadOrdersHistory(orders =>
            {
                lock (_infos)
                {
                    foreach (var order in orders)
                    {
                        OrderAdditionalInfo info;
                        if (_infos.TryGetValue(Key(order.BrokerID, order.Ticket), out info))
                            order.NameClosedBy = info.ClosedBy;
                    }
                }
                var handler = HistoryIsReady;
                if (handler != null)
                    handler(orders);
            });
        }

        public void SaveOrdersInfo()
        {
            List<OrderAdditionalInfo> infos;
            lock (_infos)
                infos = _infos.Values.ToList();
            try
            {
                File.WriteAllText(Path.Combine(Core.OrdersDirectory, InfoFileName), SerializerHelper.XmlSerialize(infos));
            }
            catch (Exception e)
            {
                Logger.ErrorException("Failed to save orders info", e);
            }
        }

        private void LoadOrdersInfo()
        {
            var file = Path.Combine(Core.OrdersDirectory, InfoFileName);
            if (!File.Exists(file))
                return;
            try
            {
                var infos = SerializerHelper.XmlDeserialize<List<OrderAdditionalInfo>>(File.ReadAllText(file));
                lock (_infos)
                    foreach (var info in infos)
                        _infos[Key(info.BrokerID, info.Ticket)] = info;
            }
            catch (Exception e)
            {
                Logger.ErrorException("Failed to load orders info", e);
            }
        }

        private void BrokerOnOrderUpdate(object sender, OrderUpdateEventArgs e)
        {
            // NameClosedBy reads "SRV" until the broker names who closed the order.
            if (e.Order != null && e.Order.State == EOrderState.Closed && e.Order.NameClosedBy != "SRV")
            {
                lock (_infos)
                    _infos[Key(e.Order.BrokerID, e.Order.Ticket)] = new OrderAdditionalInfo { BrokerID = e.Order.BrokerID, Ticket = e.Order.Ticket, ClosedBy = e.Order.NameClosedBy };
            }
            var handler = OrderUpdate;
            if (handler != null)
                handler(this, e);
        }

        private void Raise(EventHandler<EventArgs> handler, EventArgs args)
        {
            if (handler != null)
                handler(this, args);
        }

        private static string Key(string brokerId, int ticket)
        {
            return brokerId + "#" + ticket;
        }
    }

    /// <summary>
    /// Saved form of what is known of one order.
    /// </summary>
    [Serializable]
    public class OrderAdditionalInfo
    {
        public string BrokerID { get; set; }

        public int Ticket { get; set; }

        public string ClosedBy { get; set; }
    }
}
