/*
 * Data contract for the reply to updating the last messages read date, carrying a Status flag and
 * a Reason string; the constructor stamps MsgType with Type.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class UpdateLastMessagesReadDateResponse : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateLastMessagesReadDateResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public UpdateLastMessagesReadDateResponse()
        {
            MsgType = Type;
        }
    }
}
