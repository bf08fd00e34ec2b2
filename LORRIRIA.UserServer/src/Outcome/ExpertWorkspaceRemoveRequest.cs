/*
 * Data contract naming one expert workspace to remove by ID; the constructor stamps MsgType with
 * the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class ExpertWorkspaceRemoveRequest : Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceRemoveRequest";
            }
        }

        [DataMember]
        public string ID { get; set; }

        public ExpertWorkspaceRemoveRequest()
        {
            MsgType = Type;
        }
    }
}
