/*
 * Data contract for adding a cloud item, carrying its name, its contents as a string, an extension
 * string and its ItemType, with MsgType set from Type on construction.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class CloudItemAddRequest:Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemAddRequest";
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        public CloudItemAddRequest()
        {
            MsgType = Type;
        }
    }
}
