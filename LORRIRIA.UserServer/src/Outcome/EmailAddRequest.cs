/*
 * Data contract carrying one Email string to add; the constructor stamps MsgType with the Type
 * string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class EmailAddRequest : Message
    {
        public static string Type
        {
            get
            {
                return "EmailAddRequest";
            }
        }

        [DataMember]
        public string Email { get; set; }

        public EmailAddRequest()
        {
            MsgType = Type;
        }
    }
}
