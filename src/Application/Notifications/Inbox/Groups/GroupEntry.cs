/*
 * Immutable group record holding a group id, its sort priority and the number of notifications in
 * the group.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
    /// <summary>
    /// A notification group entry.
    /// </summary>
    public struct GroupEntry
    {
        public GroupEntry(string id, int priority, int count)
        {
            // A negative count throws, and a null id is rejected as well, so GroupId is never
            // null.
            if (count < 0)
                throw new ArgumentNullException(nameof(count));

            GroupId = id ?? throw new ArgumentNullException(nameof(id));
            GroupPriority = priority;
            Count = count;
        }

        public override string ToString()
        {
            return $"GroupEntry: Group {GroupId} with priority {GroupPriority}, has {Count} elements";
        }

        public string GroupId { get; }
        public int GroupPriority { get; }
        public int Count { get; }
    }
}
