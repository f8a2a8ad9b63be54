/*
 * One interchangeable way to read a notification's data asynchronously; the cancellation token is
 * optional and defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies {
	public interface IReadNotificationDataStrategy {
		Task<NotificationData> ReadAsync( Notification notification, CancellationToken cancellationToken = default );
	}
}
