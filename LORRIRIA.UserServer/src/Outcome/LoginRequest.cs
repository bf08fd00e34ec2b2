/*
 * Data contract for a login attempt carrying login, password, a Version string and a Kick flag,
 * with MsgType set from Type on construction.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class LoginRequest:Message
    {
        public static string Type
        {
            get
            {
                return "LoginRequest";
            }
        }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool Kick { get; set; }

        public LoginRequest()
        {
            MsgType = Type;
        }
    }
}
