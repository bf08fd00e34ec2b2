/*
 * Data contract for the bulk workspace reply, a string-to-string dictionary in Data; only MsgType
 * is set on construction, so Data is null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ExpertWorkspaceBulkResponse: Message
    {
        public static string Type
        {
            get
            {
                return "ExpertWorkspaceBulkResponse";
            }
        }

        [DataMember]
        public IDictionary<string, string> Data { get; set; }

        public ExpertWorkspaceBulkResponse()
        {
            MsgType = Type;
        }
    }
}
