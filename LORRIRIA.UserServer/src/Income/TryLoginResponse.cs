using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    /// <summary>
    /// Informs user that login process hasn't failed.
    /// </summary>
    [DataContract]
    public class TryLoginResponse:Message
    {
        public static string Type
        {
            get
            {
                return "TryLoginResponse";
            }
        }

        /// <summary>
        /// Verified and NeedConfirmation are separate flags, so a verified password can still
        /// require confirmation before login.
        /// </summary>
        public TryLoginResponse()
        {
            MsgType = Type;
        }

        /// <summary>
        /// Indicates whether password is correct or not.
        /// </summary>
        [DataMember]
        public bool Verified { get; set;  }

        /// <summary>
        /// Indicates whether this login attempt from unknown computer?
        /// </summary>
        [DataMember]
        public bool NeedConfirmation { get; set;  }
    }
}
