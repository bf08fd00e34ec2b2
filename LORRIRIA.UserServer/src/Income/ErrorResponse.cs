using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    /// <summary>
    /// root response - indicates we failed to process the request
    /// </summary>
    [DataContract]
    public class ErrorResponse:Message
    {
        public static string Type
        {
            get
            {
                return "ErrorResponse";
            }
        }

        public ErrorResponse()
        {
            MsgType = Type;
        }

        /// <summary>
        /// Text that comes with a failed request. It is the only field this message carries.
        /// </summary>
        [DataMember]
        public string Reason { get; set; }
    }
}
