// Stand-in replacement for the data service REST client of the outside API client library,
// working on the in-memory data server stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace DataService.Rest
{
	public partial interface IInternalDataServiceRestClient
	{
		Task<ServiceInformation> GetServiceInformation( CancellationToken cancellationToken = default );
	}

	public partial class InternalDataServiceRestClient : RestClientBase, IInternalDataServiceRestClient
	{
		public InternalDataServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler, AuthenticationContainer authenticationContainer )
			: base( serverUri, "DataServiceRest", loginRequestHandler, authenticationContainer )
		{
		}

		public async Task<ServiceInformation> GetServiceInformation( CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return new ServiceInformation { SecurityEnabled = server.SecurityEnabled };
		}
	}
}
