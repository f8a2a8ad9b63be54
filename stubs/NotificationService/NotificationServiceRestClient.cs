// Stand-in replacement for the notification service REST client of the outside API client
// library, working on the in-memory data server stand-in.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace NotificationService
{
	public interface INotificationServiceRestClient : IDisposable
	{
		string GetServiceLocationDisplay();
		Task<InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default );
		Task<NotificationGetViewModel[]> GetNotifications( IEnumerable<Guid> uuids, NotificationsPageKey pageKey, CancellationToken cancellationToken = default );
		Task<NotificationGetViewModel> GetNotification( Guid uuid, CancellationToken cancellationToken = default );
		Task UpdateNotificationUserStatus( Guid uuid, NotificationPutViewModel status, CancellationToken cancellationToken = default );
		Task DeleteNotifications( IEnumerable<Guid> uuids, CancellationToken cancellationToken = default );
	}

	public class NotificationServiceRestClient : RestClientBase, INotificationServiceRestClient
	{
		public NotificationServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler, AuthenticationContainer authenticationContainer )
			: base( serverUri, "NotificationServiceRest", loginRequestHandler, authenticationContainer )
		{
		}

		public async Task<InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return new InterfaceVersionRange( server.GetInterfaceVersions( DataServerService.Notification ) );
		}

		/// <summary>The logged-in user's notifications, newest first; all of them where <paramref name="uuids"/> is null.</summary>
		public async Task<NotificationGetViewModel[]> GetNotifications( IEnumerable<Guid> uuids, NotificationsPageKey pageKey, CancellationToken cancellationToken = default )
		{
			var (server, user) = await RequestAsUserAsync( cancellationToken );
			return server.GetNotifications( user, uuids, pageKey );
		}

		public async Task<NotificationGetViewModel> GetNotification( Guid uuid, CancellationToken cancellationToken = default )
		{
			var (server, user) = await RequestAsUserAsync( cancellationToken );
			return server.GetNotification( user, uuid );
		}

		public async Task UpdateNotificationUserStatus( Guid uuid, NotificationPutViewModel status, CancellationToken cancellationToken = default )
		{
			var (server, user) = await RequestAsUserAsync( cancellationToken );
			server.SetNotificationState( user, uuid, status );
		}

		public async Task DeleteNotifications( IEnumerable<Guid> uuids, CancellationToken cancellationToken = default )
		{
			var (server, user) = await RequestAsUserAsync( cancellationToken );
			server.DeleteNotifications( user, uuids );
		}
	}
}
