/*
 * Data contract for renaming a cloud item, carrying its ID, the NewName and its ItemType; the
 * constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class CloudItemRenameRequest : Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemRenameRequest";
            }
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string NewName { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        public CloudItemRenameRequest()
        {
            MsgType = Type;
        }
    }
}
