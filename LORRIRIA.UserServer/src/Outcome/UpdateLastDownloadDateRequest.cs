/*
 * Data contract carrying a single long Timestamp; the constructor stamps MsgType with the
 * UpdateLastDownloadDateRequest type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class UpdateLastDownloadDateRequest : Message
    {
        public static string Type
        {
            get
            {
                return "UpdateLastDownloadDateRequest";
            }
        }

        [DataMember]
        public long Timestamp { get; set; }

        public UpdateLastDownloadDateRequest()
        {
            MsgType = Type;
        }
    }
}
