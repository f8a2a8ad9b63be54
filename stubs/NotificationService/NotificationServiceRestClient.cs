// Stand-in replacement for the notification service REST client of the outside API client
// library, working on the in-memory data server stand-in.
using System;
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
	}
}
