using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Repositories;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
    public static class NotificationRepositoryExtensions
    {
        /// <summary>
        /// A null pageId asks for the first page; otherwise it is the Uuid of the oldest
        /// notification already fetched. A null pageSize takes everything in one fetch and always
        /// returns a final page.
        /// </summary>
        public static async Task<NotificationPage> GetPage(this INotificationRepository repository, Guid? pageId, uint? pageSize, CancellationToken cancellationToken)
        {
            var concatenatedPageNotifications = System.Collections.Immutable.ImmutableList<Notification>.Empty;
            var isFirstPage = !pageId.HasValue;
            Notification lastNotification;
            Notification firstNotification;


            //the following do loop handles the special case of a page containing notifications with the same creation date. 
            //This needs special attention as the end of a page is the oldest notification and we "crawl" the server by
            //fetching all notifications older than the least notification we already know. If a page size is used, the page
            //may be "full" but, due to a page split with notifications of the same creation date, we could miss notifications.
            //
            //Example:
            //
            //page size: 2
            //notification creation date: 
            //notification1:          1
            //notification2:          1
            //notification3:          2
            //notification4:          2
            //notification5:          2
            //notification6:          3
            // => splitting (x) and fetching (f), we would get:
            //notification1:          1 (f)   
            //notification2:          1x(f)   <- we would not get a complete date index for 1 and may miss notifications in that time period
            //notification3:          2 (f)   <- the least notification for the "1" date index query is notification2, thus uuid based crawling would not "see" notification1 
            //notification4:          2x(f)   <- besides that, for the following "2" date index query we should not see notification3 
            //notification5:          2x(f)
            //notification6:          3 (f)


            //to handle those cases we keep fetching as long as we only got a single notification or all fetched
            //notifications have the very same creation date. The notifications with the creation date of the last
            //notification are removed from the page, they are fetched again with the next page.

            do
            {
                var page = await repository.GetNotificationsAsync(pageId, pageSize, cancellationToken);

                // Pages are appended, so the list stays newest first as long as every fetch
                // returns older items than the one before.
                concatenatedPageNotifications = concatenatedPageNotifications.AddRange(page);

                //corner case - the last page is empty
                if (page.Count == 0)
                    return new NotificationPage(concatenatedPageNotifications, isFirstPage, true);

                firstNotification = concatenatedPageNotifications.First();
                lastNotification = concatenatedPageNotifications.Last();
                // The next fetch continues after the oldest notification seen so far.
                pageId = lastNotification.Uuid;

                // if page is not full we reached the last page
                if (pageSize == null || page.Count < pageSize)
                    return new NotificationPage(concatenatedPageNotifications, isFirstPage, true);

            } while (concatenatedPageNotifications.Count == 1 || firstNotification.Created == lastNotification.Created);

            //remove all notifications from this page that have the same creation date as the last notification
            return new NotificationPage(concatenatedPageNotifications.RemoveAll(n => n.Created == lastNotification.Created), isFirstPage, false);
        }
    }
}
