/*
 * Data contract with no members of its own; the constructor only stamps MsgType with the
 * ExpertWorkspacesRequest type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class ExpertWorkspacesRequest:Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspacesRequest";
            }
        }

        public ExpertWorkspacesRequest()
        {
            MsgType = Type;
        }
    }
}
