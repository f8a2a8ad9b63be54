// Stand-in replacement for the alarm service REST client of the outside API client library,
// working on the in-memory data server stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace AlarmService
{
	public interface IAlarmServiceRestClient : IDisposable
	{
		string GetServiceLocationDisplay();
		Task<InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default );
	}

	public class AlarmServiceRestClient : RestClientBase, IAlarmServiceRestClient
	{
		public AlarmServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler, AuthenticationContainer authenticationContainer )
			: base( serverUri, "AlarmServiceRest", loginRequestHandler, authenticationContainer )
		{
		}

		public async Task<InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return new InterfaceVersionRange( server.GetInterfaceVersions( DataServerService.Alarm ) );
		}
	}
}
