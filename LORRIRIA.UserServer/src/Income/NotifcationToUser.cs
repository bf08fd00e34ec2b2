/*
 * Data contract carrying a notification's Subject plus Message and PlainMessage strings; its Type
 * string is spelled NotificationToUser, unlike the class name, and that is what MsgType receives.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class NotifcationToUser:Message
    {
        public static string Type
        {
            get
            {
                return "NotificationToUser";
            }
        }

        public NotifcationToUser()
        {
            MsgType = Type;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string PlainMessage { get; set; }

        [DataMember]
        public string Subject { get; set; }
    }
}
