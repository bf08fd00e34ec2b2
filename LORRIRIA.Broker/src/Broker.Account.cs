using System.Linq;

using LORRIRIA.Interfaces;

namespace LORRIRIA.Broker
{
    public partial class Broker
    {
        /// <summary>
        /// Account id of current connection
        /// </summary>
        public string ID
        {
            get
            {
                BrokerAccountContext wrapper = CurrentWrapper;
                // Orders carry the account id as their BrokerID, so this is what they are matched
                // against. "-1" means no account, as for User.
                return IsConnected && wrapper != null
                           ? wrapper.GetAccountParams().AccountID
                           : (-1).ToString();
            }
        }

        /// <summary>
        /// Closes the open position with the ticket on the account that holds it
        /// </summary>
        public bool ClosePosition(int ticket)
        {
            Order order = GetOrders(item => item.Ticket == ticket && item.Type == EOrderType.Market).FirstOrDefault();
            return order != null && CloseOrder(order).State;
        }

        /// <summary>
        /// Queued by Login when the account's server sent no time: the journal tells that the
        /// account runs on local UTC time.
        /// </summary>
        private static void SendDefaultEvent(object state)
        {
            ClientCleanupParameter parameter = (ClientCleanupParameter)state;
            parameter.Broker.OnJournalEvent(new BrokerJournalEventArgs(
                "No server time from " + parameter.Account.Name + " (" + parameter.Descriptor + "), UTC time is used", null));
        }
    }
}
