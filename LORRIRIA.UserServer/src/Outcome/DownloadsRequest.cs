/*
 * Data contract with no members of its own; the constructor only stamps MsgType with the
 * DownloadsRequest type string.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Outcome
{
    [DataContract]
    public class DownloadsRequest : Message
    {
        public static string Type
        {
            get
            {
                return "DownloadsRequest";
            }
        }

        public DownloadsRequest()
        {
            MsgType = Type;
        }
    }
}
