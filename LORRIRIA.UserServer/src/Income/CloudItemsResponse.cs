/*
 * Data contract for the reply listing cloud items of one ItemsType; the constructor only sets
 * MsgType from Type, so Items stays null until a caller assigns a list.
 */
using LORRIRIA.UserServer.Classes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class CloudItemsResponse : Message
    {
        public static string Type
        {
            get
            {
                return "CloudItemsResponse";
            }
        }

        [DataMember]
        public List<CloudItem> Items { get; set; }

        [DataMember]
        public ItemType ItemsType { get; set; }

        public CloudItemsResponse()
        {
            MsgType = Type;
        }
    }
}
