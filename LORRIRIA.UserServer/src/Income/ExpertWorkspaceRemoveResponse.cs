/*
 * Data contract for the reply to removing an expert workspace, carrying a Status flag and a Reason
 * string; the constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ExpertWorkspaceRemoveResponse : Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceRemoveResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public ExpertWorkspaceRemoveResponse()
        {
            MsgType = Type;
        }
    }
}
