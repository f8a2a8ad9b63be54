/*
 * Orders notifications oldest first by Created, breaking ties by Uuid, with null before any
 * notification and the same reference comparing equal.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Comparers
{
    public class DateIndexComparer : IComparer<Notification>
    {
        public static readonly DateIndexComparer Instance = new DateIndexComparer();

        public int Compare(Notification x, Notification y)
        {
            if (x == y) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x.Created < y.Created) return -1;
            if (x.Created > y.Created) return 1;
            // The Uuid tie-break keeps distinct notifications created at the same moment from
            // comparing equal.
            return x.Uuid.CompareTo(y.Uuid);
        }
    }
}
