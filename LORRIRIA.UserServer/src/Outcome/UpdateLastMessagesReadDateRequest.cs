/*
 * Data contract carrying a single long Timestamp; the constructor stamps MsgType with the
 * UpdateLastMessagesReadDateRequest type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class UpdateLastMessagesReadDateRequest : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateLastMessagesReadDateRequest";
            }
        }

        [DataMember]
        public long Timestamp { get; set; }

        public UpdateLastMessagesReadDateRequest()
        {
            MsgType = Type;
        }
    }
}
