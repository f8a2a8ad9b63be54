// Stand-in replacement for the raw data service REST client and its models of the outside API
// client library, working on the in-memory data server stand-in.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace RawDataService.Rest
{
	/// <summary>A raw data file stored for a part.</summary>
	public sealed class RawDataInformation
	{
		public RawDataInformation( Guid partUuid, int key, string fileName )
		{
			PartUuid = partUuid;
			Key = key;
			FileName = fileName;
		}

		public Guid PartUuid { get; }
		public int Key { get; }
		public string FileName { get; }
	}

	/// <summary>Selects raw data files by name; a condition without a name selects all.</summary>
	public sealed class FilterCondition
	{
		public string FileName { get; set; }

		public bool Matches( RawDataInformation information )
		{
			return FileName == null || string.Equals( FileName, information.FileName, StringComparison.OrdinalIgnoreCase );
		}
	}

	public partial interface IInternalRawDataServiceRestClient
	{
		Task<RawDataInformation[]> ListRawData( IEnumerable<Guid> partUuids, FilterCondition filter, CancellationToken cancellationToken = default );
	}

	public partial class InternalRawDataServiceRestClient : RestClientBase, IInternalRawDataServiceRestClient
	{
		public InternalRawDataServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler, AuthenticationContainer authenticationContainer )
			: base( serverUri, "RawDataServiceRest", loginRequestHandler, authenticationContainer )
		{
		}

		public async Task<RawDataInformation[]> ListRawData( IEnumerable<Guid> partUuids, FilterCondition filter, CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return server.ListRawData( partUuids, filter );
		}
	}

	public static class InternalRawDataServiceRestClientExtensions
	{
		public static Task<RawDataInformation[]> ListRawDataForParts( this IInternalRawDataServiceRestClient client, IEnumerable<Guid> partUuids, FilterCondition filter = null, CancellationToken cancellationToken = default )
		{
			return client.ListRawData( partUuids, filter, cancellationToken );
		}
	}
}
