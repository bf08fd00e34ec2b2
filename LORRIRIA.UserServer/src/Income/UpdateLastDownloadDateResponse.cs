/*
 * Data contract for the reply to updating the last download date, carrying a Status flag and a
 * Reason string; the constructor stamps MsgType with Type.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class UpdateLastDownloadDateResponse : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateLastDownloadDateResponse";
            }
        }

        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public string Reason { get; set; }

        public UpdateLastDownloadDateResponse()
        {
            MsgType = Type;
        }
    }
}
