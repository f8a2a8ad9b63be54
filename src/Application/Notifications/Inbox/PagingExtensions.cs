using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Merger;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
    public static class PagingExtensions
    {
        /// <summary>
        /// Merges one server page into the inbox. Local notifications in the page's date range that
        /// are missing from the page are removed as deleted.
        /// </summary>
        public static IndexedNotificationInbox UpdateServerNotificationsPage(this IndexedNotificationInbox notificationInbox, NotificationPage serverNotificationsPage, INotificationMerger merger)
        {
            //an empty page only matters if it is the one and only page, then all server notifications are removed
            if (serverNotificationsPage.IsEmpty && (!serverNotificationsPage.IsFinalPage || !serverNotificationsPage.IsFirstPage))
                return notificationInbox;

            var inboxBuilder = notificationInbox.ToBuilder();
            RemoveDeletedServerNotifications(notificationInbox, inboxBuilder, serverNotificationsPage, merger);
            inboxBuilder.MergeUpdatedServerNotifications(serverNotificationsPage.Notifications, merger);

            return inboxBuilder.ToInbox();
        }

        //remove server notifications falling into the time slice serverNotificationPage.MinDate - serverNotificationPage.MaxDate
        private static void RemoveDeletedServerNotifications(IndexedNotificationInbox notificationInbox,
            IndexedNotificationInbox.Builder inboxBuilder, NotificationPage serverNotificationsPage, INotificationMerger merger)
        {
            var minDate = serverNotificationsPage.MinDate;
            var maxDate = serverNotificationsPage.MaxDate;

            //if the page contains the most recent notification the max date is from now on
            if (serverNotificationsPage.IsFirstPage)
                maxDate = DateTimeOffset.MaxValue;

            //if the page is the last overall page there is no min date from now on
            if (serverNotificationsPage.IsFinalPage)
                minDate = DateTimeOffset.MinValue;

            // create syntetic notification with min date as created and min uuid, comparer is date first, uuid second
            var minDateNotification = new NotificationBuilder {Created = minDate, Uuid = Guid.Empty}.ToNotification();

            // it may happen that no notification returned by the index has that creation date, search next following nofication in index
            var minDateIndex = notificationInbox.DateIndex.Notifications.IndexOf(minDateNotification);
            
            // if no element was found the bitwise complement of the next following index is returned
            if (minDateIndex < 0)
                minDateIndex = ~minDateIndex;
            
            // no notification in index at or after min date, do no run anything
            if (minDateIndex >= notificationInbox.DateIndex.Notifications.Count)
                return;

            // ToDictionary throws on a duplicate Uuid within the page.
            var serverNotificationDictionary = serverNotificationsPage.Notifications.ToDictionary(n => n.Uuid);
            foreach (var indexNotification in notificationInbox.DateIndex.Notifications.FromIndex(minDateIndex))
            {
                // The index is sorted by date, so once one entry is newer than maxDate, all the
                // later ones are too.
                if (indexNotification.Created > maxDate)
                    break;

                if (!serverNotificationDictionary.ContainsKey(indexNotification.Uuid))
                    inboxBuilder.MergeRemovedServerNotifications(new[] { indexNotification.Uuid }, merger);
            }

        }
    }
}
