/*
 * Data contract asking for one expert workspace by ID; the constructor stamps MsgType with the
 * Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class ExpertWorkspaceRequest:Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceRequest";
            }
        }

        [DataMember]
        public string ID { get; set; }

        public ExpertWorkspaceRequest()
        {
            MsgType = Type;
        }
    }
}
