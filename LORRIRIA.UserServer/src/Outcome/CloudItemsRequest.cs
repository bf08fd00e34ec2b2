/*
 * Data contract asking for the cloud items of one ItemsType, with an Extension string alongside;
 * the constructor stamps MsgType with Type.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class CloudItemsRequest : Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemsRequest";
            }
        }

        [DataMember]
        public ItemType ItemsType { get; set; }

        [DataMember]
        public string Extension { get; set; }

        public CloudItemsRequest()
        {
            MsgType = Type;
        }
    }
}
