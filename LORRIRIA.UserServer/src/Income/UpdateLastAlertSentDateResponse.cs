/*
 * Data contract for the reply to updating the last alert sent date, carrying a Status flag and a
 * Reason string; the constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class UpdateLastAlertSentDateResponse : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateLastAlertSentDateResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public UpdateLastAlertSentDateResponse()
        {
            MsgType = Type;
        }
    }
}
