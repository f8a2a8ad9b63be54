using System;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
    /// <summary>
    /// One page of server notifications, sorted newest first, with flags telling whether it starts
    /// or ends the server's whole list.
    /// </summary>
    public class NotificationPage
    {
        public NotificationPage(ImmutableList<Notification> notifications, bool isFirstPage, bool isFinalPage)
        {
            Notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));

            IsFirstPage = isFirstPage;
            IsFinalPage = isFinalPage;
        }

        /// <summary>
        /// The order of this list is what MinDate and MaxDate rely on: index 0 is the newest, the
        /// last item the oldest.
        /// </summary>
        public ImmutableList<Notification> Notifications { get; }

        public bool IsFirstPage { get; }
        public bool IsFinalPage { get; }

        public bool IsEmpty => Notifications.Count == 0;

        /// <summary>
        /// Calculates the minimum date of all notifications in this page.
        /// If this page is empty <see cref="DateTimeOffset.MaxValue"/> is returned.
        /// </summary>
        public DateTimeOffset MinDate
        {
            get
            {
                //Note that the notifications in the page are sorted descending, thus the oldest notification is the last.
                if (!IsEmpty)
                    return Notifications.Last().Created;

                // MaxValue for an empty page gives an empty range, so no date can fall between
                // MinDate and MaxDate.
                return DateTimeOffset.MaxValue;
            }
        }

        /// <summary>
        /// Calculates the maximum date of all notifications in this page.
        /// If this page is empty <see cref="DateTimeOffset.MinValue"/> is returned.
        /// </summary>
        public DateTimeOffset MaxDate
        {
            get
            {
                //Note that the notifications in the page are sorted descending, thus the newest notification is the first.
                if (!IsEmpty)
                    return Notifications.First().Created;

                return DateTimeOffset.MinValue;
            }
        }
    }
}
