/*
 * Data contract asking for several workspaces by ID; the constructor sets only MsgType, so IDList
 * stays null until a list is assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class ExpertWorkspaceBulkRequest : Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceBulkRequest";
            }
        }

        [DataMember]
        public List<string> IDList { get; set; }

        public ExpertWorkspaceBulkRequest()
        {
            MsgType = Type;
        }
    }
}
