/*
 * Data contract for a password change request carrying the old and new password strings; the
 * constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class ChangePasswordRequest : Message
    {
        [DataMember]
        public string OldPassword { get; set; }

        [DataMember]
        public string NewPassword { get; set; }

        public static string Type
        {
            get
            {
                return "ChangePasswordRequest";
            }
        }

        public ChangePasswordRequest()
        {
            MsgType = Type;
        }
    }
}
