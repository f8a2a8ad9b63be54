using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies
{
	/// <summary>
	/// A generic notification data strategy without validations. It only wraps the notification in the notification data.
	/// </summary>
	public class ReadGenericDataStrategy : IReadNotificationDataStrategy
	{
		/// <inheritdoc cref="IReadNotificationDataStrategy"/>
		public Task<NotificationData> ReadAsync(Notification notification, CancellationToken cancellationToken = default)
		{
			if( notification == null )
			{
				throw new ArgumentNullException( nameof(notification) );
			}

			// No validation is done, so the data can hold a notification with no parts,
			// characteristics or measurements.
			var builder = new NotificationDataBuilder
			{
				Notification = notification
			};
			return Task.FromResult( builder.ToImmutable() );
		}
	}
}
