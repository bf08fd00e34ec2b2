/*
 * Data contract for the downloads reply, holding a string-keyed dictionary of object values; the
 * constructor sets only MsgType, leaving Downloads null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class DownloadsResponse : Message
    {
        public static string Type
        {
            get
            {
                return "DownloadsResponse";
            }
        }

        [DataMember]
        public IDictionary<string, object> Downloads { get; set; }

        public DownloadsResponse()
        {
            MsgType = Type;
        }
    }
}
