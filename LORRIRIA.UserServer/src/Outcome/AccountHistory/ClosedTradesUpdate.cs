/*
 * Data contract carrying a list of closed trade items, with MsgType set from Type on construction.
 */
using LORRIRIA.UserServer.Classes;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome.AccountHistory
{
    [DataContract]
    public class ClosedTradesUpdate : Message
    {
        [DataMember]
        public List<ClosedTradeItem> Trades { get; set; }

        public static string Type
        {
            get
            {
                return "ClosedTradesUpdate";
            }
        }

        public ClosedTradesUpdate()
        {
            MsgType = Type;
            // Trades starts as an empty list rather than null, so a newly built update can be
            // filled with Add and sent with no items.
            Trades = new List<ClosedTradeItem>();
        }
    }
}
