/*
 * Reads the data behind a notification by letting the strategy factory pick a read strategy for it
 * and then awaiting that strategy's ReadAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data
{
	public class NotificationDataService: INotificationDataService
	{
		private readonly IReadNotificationDataStrategyFactory _ReadStrategyFactory;

		public NotificationDataService( IReadNotificationDataStrategyFactory readStrategyFactory )
		{
			_ReadStrategyFactory = readStrategyFactory ?? throw new ArgumentNullException( nameof( readStrategyFactory ) );
		}

		private async Task<NotificationData> ReadNotificationDataAsyncInternal( Notification notification, CancellationToken cancellationToken )
		{
			// The factory is asked again on every call, so the strategy follows each
			// notification's Type.
			return await _ReadStrategyFactory.Create( notification ).ReadAsync( notification, cancellationToken );
		}

		#region Methods

		public Task<NotificationData> ReadNotificationDataAsync( Notification notification, CancellationToken cancellationToken )
		{
			// The null check sits outside the async method, so a null notification throws at the
			// call itself rather than through the returned task.
			if( notification == null ) throw new ArgumentNullException( nameof( notification ) );

			return ReadNotificationDataAsyncInternal( notification, cancellationToken );
		}
		#endregion
	}
}
