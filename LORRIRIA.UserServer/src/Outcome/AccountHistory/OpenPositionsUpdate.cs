/*
 * Data contract carrying a list of open position items, with MsgType set from Type on
 * construction.
 */
using LORRIRIA.UserServer.Classes;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome.AccountHistory
{
    [DataContract]
    public class OpenPositionsUpdate : Message
    {
        public static string Type
        {
            get
            {
                return "OpenPositionsUpdate";
            }
        }

        [DataMember]
        public List<OpenPositionItem> Positions { get; set; }

        public OpenPositionsUpdate()
        {
            MsgType = Type;
            // Positions starts as an empty list rather than null, so a newly built update can be
            // filled with Add and sent with no items.
            Positions = new List<OpenPositionItem>();
        }
    }
}
