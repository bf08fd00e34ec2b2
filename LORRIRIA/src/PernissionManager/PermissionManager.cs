using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.UserServer.Income;

namespace LORRIRIA.PernissionManager
{
    /// <summary>
    /// Gates the licensed features. A permission is granted only by a user group of the last login
    /// answer whose name is the permission's text form and whose subscription, when the answer
    /// dates it, holds now. Before a login nothing is permitted.
    /// </summary>
    public class PermissionManager
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly object _locker = new object();
        private HashSet<PermissionType> _granted = new HashSet<PermissionType>();

        public bool this[PermissionType permission]
        {
            get
            {
                lock (_locker)
                    return _granted.Contains(permission);
            }
        }

        /// <summary>
        /// Replaces the granted permissions by those of the login answer's groups. Subscription
        /// dates are milliseconds since 1970-01-01 UTC, as in the rest of the answer.
        /// </summary>
        public void SetUserGroups(IEnumerable<UserGroup> groups, IEnumerable<SubscriptionDates> subscriptionDates)
        {
            var dates = subscriptionDates == null ? new List<SubscriptionDates>() : subscriptionDates.Where(d => d != null).ToList();
            var names = Enum.GetNames(typeof(PermissionType));
            var now = DateTime.UtcNow;
            var granted = new HashSet<PermissionType>();

            foreach (var group in groups ?? new UserGroup[0])
            {
                if (group == null)
                    continue;
                var name = names.FirstOrDefault(n => n.Equals(group.Name, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                    continue;
                var subscription = dates.FirstOrDefault(d => d.ID == group.ID);
                if (subscription != null)
                {
                    if (subscription.START_DATE.HasValue && now < UnixEpoch.AddMilliseconds(subscription.START_DATE.Value))
                        continue;
                    if (subscription.END_DATE.HasValue && now > UnixEpoch.AddMilliseconds(subscription.END_DATE.Value))
                        continue;
                }
                granted.Add((PermissionType)Enum.Parse(typeof(PermissionType), name));
            }

            lock (_locker)
                _granted = granted;
        }
    }
}
