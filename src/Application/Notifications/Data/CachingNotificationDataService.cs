/*
 * Wraps another notification data service and keeps what it reads in memory, keyed by notification
 * Uuid. ReadNotificationDataAsync answers from the cache when the stored entry's notification
 * matches the requested one under the injected comparer. Otherwise it reads from the inner service
 * and stores the result. TryGetFromCache applies the same match test without reading, and
 * RemoveFromCache drops an entry so the next read goes to the inner service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data
{
    public class CachingNotificationDataService : ICachingNotificationDataService, INotificationDataService
    {
        private readonly INotificationDataService _InnerNotificationDataService;
        private readonly IEqualityComparer<Notification> _Comparer;
        /// <summary>
        /// One entry per Uuid, and a new read for the same Uuid overwrites it.
        /// </summary>
        private readonly Dictionary<Guid, NotificationData> _Cache = new Dictionary<Guid, NotificationData>();

        public CachingNotificationDataService(INotificationDataService innerNotificationDataService, IEqualityComparer<Notification> comparer)
        {
            _InnerNotificationDataService = innerNotificationDataService ?? throw new ArgumentNullException(nameof(innerNotificationDataService));
            _Comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        public bool TryGetFromCache(Notification notification, out NotificationData notificationData)
        {
            notificationData = null;

            // An entry counts only if the comparer finds the stored notification equal to the
            // requested one, so a notification changed under the same Uuid misses and is read
            // again.
            if (!_Cache.TryGetValue(notification.Uuid, out NotificationData cachedNotificationData) || !_Comparer.Equals(notification, cachedNotificationData.Notification))
                return false;

            notificationData = cachedNotificationData;

            return true;
        }

        public async Task<NotificationData> ReadAndCacheNotificationDataAsync(Notification notification, CancellationToken cancellationToken)
        {
            var notificationData = await _InnerNotificationDataService.ReadNotificationDataAsync(notification, cancellationToken);
            // Results without a notification are returned but not stored, so such reads go to the
            // inner service every time.
            if (notificationData.Notification != null)
                _Cache[notification.Uuid] = notificationData;

            return notificationData;
        }

        private async Task<NotificationData> ReadNotificationDataAsyncInternal(Notification notification, CancellationToken cancellationToken)
        {
            if (_Cache.TryGetValue(notification.Uuid, out NotificationData notificationData) && _Comparer.Equals(notification, notificationData.Notification))
                return await Task.FromResult(notificationData);

            return await ReadAndCacheNotificationDataAsync(notification, cancellationToken);
        }

        public Task<NotificationData> ReadNotificationDataAsync(Notification notification, CancellationToken cancellationToken)
        {
            // This method is not async, so a null notification throws right here rather than
            // inside the returned task.
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            return ReadNotificationDataAsyncInternal(notification, cancellationToken);
        }

        public void RemoveFromCache(Notification notification)
        {
            if (_Cache.ContainsKey(notification.Uuid))
                _Cache.Remove(notification.Uuid);
        }
    }
}
