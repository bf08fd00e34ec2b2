/*
 * Data contract for the reply carrying one cloud item as its ID, its contents held in a string,
 * and its ItemType; the constructor stamps MsgType with Type.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class CloudItemResponse : Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemResponse";
            }
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        public CloudItemResponse()
        {
            MsgType = Type;
        }
    }
}
