/*
 * Extends the plain notification data read with a cache keyed by notification: read and store an
 * entry, look one up without reading, and evict it.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data {
	public interface ICachingNotificationDataService : INotificationDataService {
		Task<NotificationData> ReadAndCacheNotificationDataAsync( Notification notification, CancellationToken cancellationToken );
		bool TryGetFromCache( Notification notification, out NotificationData notificationData );
		void RemoveFromCache( Notification notification );
	}
}
