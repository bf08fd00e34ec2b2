/*
 * Data contract for a trial login carrying login and password strings; the constructor stamps
 * MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class TryLoginRequest : Message
    {
        public static string Type
        {
            get
            {
                return "TryLoginRequest";
            }
        }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string Password { get; set; }

        public TryLoginRequest()
        {
            MsgType = Type;
        }
    }
}
