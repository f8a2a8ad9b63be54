using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
    /// <summary>
    /// A comparer that compares group entries first based on their group priority and second based on their group id.
    /// </summary>
    public class GroupEntryComparer : IComparer<GroupEntry>
    {
        public static readonly GroupEntryComparer Instance = new GroupEntryComparer();

        /// <summary>
        /// Sorts ascending by priority, then by group id in invariant culture, so groups with the
        /// same priority have a fixed order.
        /// </summary>
        public int Compare(GroupEntry x, GroupEntry y)
        {
            if (x.GroupPriority < y.GroupPriority) return -1;
            if (x.GroupPriority > y.GroupPriority) return 1;
            return StringComparer.InvariantCulture.Compare(x.GroupId, y.GroupId);
        }
    }
}
