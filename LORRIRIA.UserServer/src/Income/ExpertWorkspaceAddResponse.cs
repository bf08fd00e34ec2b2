/*
 * Data contract for the reply to adding an expert workspace, carrying a Status flag and a Reason
 * string; the constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ExpertWorkspaceAddResponse : Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceAddResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public ExpertWorkspaceAddResponse()
        {
            MsgType = Type;
        }
    }
}
