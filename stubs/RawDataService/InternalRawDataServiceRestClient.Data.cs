// Stand-in replacement for the raw data service REST client of the outside API client library:
// reading the content of a raw data file.
using System.Threading;
using System.Threading.Tasks;

namespace RawDataService.Rest
{
	public partial interface IInternalRawDataServiceRestClient
	{
		Task<byte[]> GetRawData( RawDataInformation information, CancellationToken cancellationToken = default );
	}

	public partial class InternalRawDataServiceRestClient
	{
		public async Task<byte[]> GetRawData( RawDataInformation information, CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return server.GetRawData( information.PartUuid, information.Key );
		}
	}
}
