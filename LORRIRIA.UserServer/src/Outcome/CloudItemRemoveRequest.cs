/*
 * Data contract for removing a cloud item, naming it by ID together with its ItemType; the
 * constructor stamps MsgType with the Type string.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class CloudItemRemoveRequest : Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemRemoveRequest";
            }
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        public CloudItemRemoveRequest()
        {
            MsgType = Type;
        }
    }
}
