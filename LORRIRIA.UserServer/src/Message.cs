/*
 * Serializable data contract holding only a message type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer
{
    [DataContract]
    public class Message 
    {
        [DataMember]
        public string MsgType { get; set; }
    }
   
}
