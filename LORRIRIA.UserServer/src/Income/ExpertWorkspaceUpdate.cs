/*
 * Data contract carrying one Workspace object; the constructor sets MsgType from Type and leaves
 * Workspace null until assigned.
 */
using LORRIRIA.UserServer.Classes;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ExpertWorkspaceUpdate : Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceUpdate";
            }
        }

        [DataMember]
        public Workspace Workspace { get; set; }

        public ExpertWorkspaceUpdate()
        {
            MsgType = Type;
        }
    }
}
