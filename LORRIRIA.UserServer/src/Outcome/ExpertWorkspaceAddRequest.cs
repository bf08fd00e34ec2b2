/*
 * Data contract for adding an expert workspace, carrying its Name, its Data string and a
 * Description; the constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class ExpertWorkspaceAddRequest:Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceAddRequest";
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Description { get; set; }

        public ExpertWorkspaceAddRequest()
        {
            MsgType = Type;
        }
    }
}
