/*
 * Data contract asking for one cloud item by ID and ItemType; the constructor stamps MsgType with
 * the Type string.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class CloudItemRequest:Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemRequest";
            }
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        public CloudItemRequest()
        {
            MsgType = Type;
        }
    }
}
