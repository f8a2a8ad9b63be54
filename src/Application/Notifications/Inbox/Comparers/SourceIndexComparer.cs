/*
 * Orders notifications by Source using the invariant-culture string comparison, then by Created
 * oldest first, then by Uuid, with null notifications sorting first.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Comparers
{
    public class SourceIndexComparer : IComparer<Notification>
    {
        public static readonly SourceIndexComparer Instance = new SourceIndexComparer();

        public int Compare(Notification x, Notification y)
        {
            if (x == y) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            // Any difference in Source decides the order at once, and the dates are checked only
            // for equal sources.
            int result = StringComparer.InvariantCulture.Compare(x.Source, y.Source);
            if (result != 0)
                return result;

            if (x.Created < y.Created) return -1;
            if (x.Created > y.Created) return 1;
            return x.Uuid.CompareTo(y.Uuid);
        }
    }
}
