/*
 * Data contract for the reply to renaming a cloud item, carrying a Status flag, a Reason string
 * and the ItemType it concerns; the constructor stamps MsgType with Type.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class CloudItemRenameResponse : Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemRenameResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        public CloudItemRenameResponse()
        {
            MsgType = Type;
        }
    }
}
