/*
 * Data contract carrying one Email string to remove; the constructor stamps MsgType with the Type
 * string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class EmailRemoveRequest : Message
    {
        public static string Type
        {
            get
            {
                return "EmailRemoveRequest";
            }
        }

        [DataMember]
        public string Email { get; set; }

        public EmailRemoveRequest()
        {
            MsgType = Type;
        }
    }
}
