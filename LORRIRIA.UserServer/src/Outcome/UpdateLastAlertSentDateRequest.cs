/*
 * Data contract carrying a single long Timestamp; the constructor stamps MsgType with the
 * UpdateLastAlertSentDateRequest type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class UpdateLastAlertSentDateRequest : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateLastAlertSentDateRequest";
            }
        }

        [DataMember]
        public long Timestamp { get; set; }

        public UpdateLastAlertSentDateRequest()
        {
            MsgType = Type;
        }
    }
}
