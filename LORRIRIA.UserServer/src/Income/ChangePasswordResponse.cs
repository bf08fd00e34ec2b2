/*
 * Data contract for the reply to a password change, carrying a Status flag and a Reason string;
 * the constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ChangePasswordResponse : Message
    {
        public static string Type
        {
            get
            {
                return "ChangePasswordResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public ChangePasswordResponse()
        {
            MsgType = Type;
        }
    }
}
