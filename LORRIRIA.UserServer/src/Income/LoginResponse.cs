using System.Runtime.Serialization;
using System.Collections.Generic;
using LORRIRIA.Interfaces;


namespace LORRIRIA.UserServer.Income
{
    /// <summary>
    /// Indicates that user login request was processed successfully. 
    /// </summary>
    [DataContract]
    public class LoginResponse : Message
    {
        public static string Type
        {
            get
            {
                return "LoginResponse";
            }
        }

        public LoginResponse()
        {
            MsgType = Type;
            // Only AdditionalEmails is created empty here. DataFeeds, Groups and
            // SubscriptionGroupDates stay null unless the sender or deserializer sets them.
            AdditionalEmails = new List<UserAdditionalEmail>();
        }

        /// <summary>
        /// Indicates whether email is verified or not?
        /// </summary>
        [DataMember]
        public bool Verified { get; set; }

        [DataMember]
        public IList<DataFeed> DataFeeds { get; set; }

        /// <summary>
        /// Gets or sets list of user's additional emails
        /// </summary>
        [DataMember]
        public IList<UserAdditionalEmail> AdditionalEmails { get; set; }

        /// <summary>
        /// Gets or sets list of user groups
        /// </summary>
        [DataMember]
        public IList<UserGroup> Groups { get; set; }

        /// <summary>
        /// Gets or sets list of subscription groups with its subscription dates
        /// </summary>
        [DataMember]
        public IList<SubscriptionDates> SubscriptionGroupDates { get; set; }

        [DataMember]
        public bool IsExpert { get; set; }

        /// <summary>
        /// StartDate and EndDate are sent as long values; their unit comes from the sender.
        /// </summary>
        [DataMember]
        public long StartDate { get; set; }

        [DataMember]
        public long EndDate { get; set; }

        /// <summary>
        /// Gets or sets user's type
        /// </summary>
        [DataMember]
        public int UserType { get; set; }

        /// <summary>
        /// Gets or sets user's primary email address
        /// </summary>
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// InstallerUploadDate is sent as a long value next to the Version and URL fields.
        /// </summary>
        [DataMember]
        public long InstallerUploadDate { get; set; }

        [DataMember]
        public string URL { get; set; }

        /// <summary>
        /// Sent to the client as a boolean flag alongside the sign-in result.
        /// </summary>
        [DataMember]
        public bool ForcedPasswordChange { get; set; }
    }

    /// <summary>
    /// A group ID and name as listed in LoginResponse.Groups.
    /// </summary>
    [DataContract]
    public class UserGroup
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Subscription period per group ID. Either date may be null when the sender leaves it out, so
    /// readers must check before use.
    /// </summary>
    [DataContract]
    public class SubscriptionDates
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public long? START_DATE { get; set; }

        [DataMember]
        public long? END_DATE { get; set; }
    }
}
