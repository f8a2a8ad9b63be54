/*
 * Orders notifications by ascending Priority, then by Created oldest first, then by Uuid, with
 * null sorting before any notification.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Comparers
{
    public class PriorityIndexComparer : IComparer<Notification>
    {
        public static readonly PriorityIndexComparer Instance = new PriorityIndexComparer();

        public int Compare(Notification x, Notification y)
        {
            if (x == y) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x.Priority < y.Priority) return -1;
            if (x.Priority > y.Priority) return 1;
            if (x.Created < y.Created) return -1;
            if (x.Created > y.Created) return 1;
            // With the Uuid as the final key, two distinct notifications compare equal only when
            // they share a Uuid.
            return x.Uuid.CompareTo(y.Uuid);
        }
    }
}
