/*
 * Data contract pairing an Email string with the VerificationCode given for it; the constructor
 * stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class EmailVerifyRequest : Message
    {
        public static string Type
        {
            get
            {
                return "EmailVerifyRequest";
            }
        }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string VerificationCode { get; set; }

        public EmailVerifyRequest()
        {
            MsgType = Type;
        }
    }
}
