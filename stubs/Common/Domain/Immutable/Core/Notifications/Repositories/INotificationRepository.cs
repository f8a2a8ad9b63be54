// Stand-in replacement for the notification repository contract of the outside common domain library.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Repositories
{
	public interface INotificationRepository : IDisposable
	{
		/// <summary>
		/// Raised when the stored notifications changed.
		/// </summary>
		event EventHandler<EventArgs> Changed;

		/// <summary>
		/// Notifications newest first, starting after <paramref name="afterUuid"/> (from the newest
		/// when null), at most <paramref name="limit"/> of them (all when null).
		/// </summary>
		Task<ImmutableList<Notification>> GetNotificationsAsync( Guid? afterUuid, uint? limit, CancellationToken cancellationToken = default );

		Task<Notification> GetNotificationAsync( Guid uuid, CancellationToken cancellationToken = default );

		Task UpdateNotificationsAsync( ImmutableList<Notification> notifications, CancellationToken cancellationToken = default );

		Task DeleteNotificationsAsync( IEnumerable<Guid> notificationUuids, CancellationToken cancellationToken = default );
	}
}
