/*
 * Data contract for the reply carrying one expert workspace as an ID and a Data string; the
 * constructor stamps MsgType with Type.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ExpertWorkspaceResponse:Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceResponse";
            }
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Data { get; set; }

        public ExpertWorkspaceResponse()
        {
            MsgType = Type;
        }
    }
}
