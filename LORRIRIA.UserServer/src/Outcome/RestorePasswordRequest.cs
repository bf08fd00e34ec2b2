/*
 * Data contract carrying one Login string; its Type string is UpdateUserPasswordRequest rather
 * than the class name, so MsgType carries that value.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class RestorePasswordRequest : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateUserPasswordRequest";
            }
        }

        [DataMember]
        public string Login { get; set; }

        public RestorePasswordRequest()
        {
            MsgType = Type;
        }
    }
}
