/*
 * Data contract for the reply listing Workspace objects; the constructor sets only MsgType from
 * Type, so Workspaces stays null until a list is assigned.
 */
using LORRIRIA.UserServer.Classes;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ExpertWorkspacesResponse:Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspacesResponse";
            }
        }

        [DataMember]
        public List<Workspace> Workspaces { get; set; }

        public ExpertWorkspacesResponse()
        {
            MsgType = Type;
        }
    }
}
