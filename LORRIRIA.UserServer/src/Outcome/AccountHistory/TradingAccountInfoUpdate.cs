/*
 * Data contract describing one linked trading account: link date, account ID, server and broker
 * names, a default flag and equity balance.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome.AccountHistory
{
    [DataContract]
    public class TradingAccountInfoUpdate : Message
    {
        [DataMember]
        public long LinkedAccountDate { get; set; }

        [DataMember]
        public string AccountID { get; set; }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string BrokerName { get; set; }
        
        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public double AccountEquityBalance { get; set; }

        public static string Type
        {
            get
            {
                return "TradingAccountInfoUpdate";
            }
        }

        public TradingAccountInfoUpdate()
        {
            MsgType = Type;
            // Numbers start at -1 and strings at empty instead of 0 and null, so an update built
            // and sent unfilled carries LinkedAccountDate -1, AccountEquityBalance -1 and three
            // empty strings, while IsDefault keeps false.
            this.LinkedAccountDate = -1;
            this.AccountID = string.Empty;
            this.ServerName = string.Empty;
            this.BrokerName = string.Empty;
            this.AccountEquityBalance = -1;
        }
    }
}
