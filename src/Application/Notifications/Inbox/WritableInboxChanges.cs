/*
 * Immutable pair of notification lists, one for deleted and one for modified notifications, with a
 * shared empty instance.
 */
using System;
using System.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
    public class WritableInboxChanges
    {
        /// <summary>
        /// Shared instance whose lists are both empty, so IsEmpty is true for it.
        /// </summary>
        public static WritableInboxChanges Empty { get; } = new WritableInboxChanges(ImmutableList<Notification>.Empty, ImmutableList<Notification>.Empty);

        public ImmutableList<Notification> DeletedNotifications { get; }
        public ImmutableList<Notification> ModifiedNotifications { get; }

        /// <summary>
        /// True only when both lists are empty. Because the constructor rejects null lists, this
        /// check never meets a null.
        /// </summary>
        public bool IsEmpty => DeletedNotifications.Count == 0 && ModifiedNotifications.Count == 0;

        public WritableInboxChanges(ImmutableList<Notification> deletedNotifications, ImmutableList<Notification> modifiedNotifications)
        {
            DeletedNotifications = deletedNotifications ?? throw new ArgumentNullException(nameof(deletedNotifications));
            ModifiedNotifications = modifiedNotifications ?? throw new ArgumentNullException(nameof(modifiedNotifications));
        }
    }
}
