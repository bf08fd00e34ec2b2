/*
 * Data contract for the password-restore reply with Status and Reason; its Type string is
 * UpdateUserPasswordResponse rather than the class name, so MsgType carries that value.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class RestorePasswordResponse : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateUserPasswordResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public RestorePasswordResponse()
        {
            MsgType = Type;
        }
    }
}
