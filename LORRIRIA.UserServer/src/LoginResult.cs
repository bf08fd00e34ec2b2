/*
 * Holds what a login returns: update link and version, password-change and kick flags, user
 * groups, subscription dates and data feeds.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.UserServer.Income;

namespace LORRIRIA.UserServer
{
    public class LoginResult
    {
        public LoginResult()
        {
            // MinValue marks an unknown upload date, since DateTime cannot be null.
            NewVersionUploadDate = DateTime.MinValue;
        }

        public string UpdateUrl { get; set; }

        public string UpdateVersion { get; set; }

        public DateTime NewVersionUploadDate { get; set; }

        public bool ForcedPasswordChange { get; set; }

        public bool NeedKickUser { get; set; }

        public IList<UserGroup> UserGroups { get; set; }

        public IList<SubscriptionDates> SubscriptionGroupDates { get; set; }

        /// <summary>
        /// Derived rather than stored: any non-empty update link means an update is needed.
        /// </summary>
        public bool UpdateNeeded { get { return !String.IsNullOrEmpty(UpdateUrl); } }

        public IList<DataFeed> DataFeeds { get; set; }
    }
}
