/*
 * Data contract carrying the Email string a verification code is requested for; the constructor
 * stamps MsgType with Type.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class EmailVerificationCodeSendRequest : Message
    {
        public static string Type
        {
            get
            {
                return "EmailVerificationCodeSendRequest";
            }
        }

        [DataMember]
        public string Email { get; set; }

        public EmailVerificationCodeSendRequest()
        {
            MsgType = Type;
        }
    }
}
