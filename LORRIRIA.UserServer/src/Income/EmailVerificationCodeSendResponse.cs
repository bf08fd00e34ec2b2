/*
 * Data contract for the reply to a request to send an email verification code, echoing the Email
 * with a Status flag and a Reason string; construction stamps MsgType with Type.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class EmailVerificationCodeSendResponse : Message
    {
        public static string Type
        {
            get
            {
                return "EmailVerificationCodeSendResponse";
            }
        }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public bool Status { get; set; }

        public EmailVerificationCodeSendResponse()
        {
            MsgType = Type;
        }
    }
}
