// Stand-in replacement for the raw data configuration location of the outside inspection plan
// library: a settings file kept as raw data of the inspection plan's root part.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location
{
	/// <summary>Hands out the raw data client a location reads with; the factory keeps owning it.</summary>
	public interface IRawDataServiceRestClientFactory
	{
		IInternalRawDataServiceRestClient GetRawDataServiceRestClient();
	}

	public sealed class RawDataConfigurationLocation : IConfigurationLocation
	{
		/// <summary>Settings files are raw data of the root part, whose uuid is empty.</summary>
		public static readonly Guid RootPartUuid = Guid.Empty;

		private readonly IRawDataServiceRestClientFactory _ClientFactory;
		private readonly string _FileName;
		private readonly IStreamConverter _Converter;

		public RawDataConfigurationLocation( IRawDataServiceRestClientFactory clientFactory, string fileName, IStreamConverter converter )
		{
			_ClientFactory = clientFactory ?? throw new ArgumentNullException( nameof( clientFactory ) );
			_FileName = fileName ?? throw new ArgumentNullException( nameof( fileName ) );
			_Converter = converter ?? throw new ArgumentNullException( nameof( converter ) );
		}

		public async Task<(bool Found, T Configuration)> TryLoadAsync<T>( CancellationToken cancellationToken = default ) where T : class
		{
			var client = _ClientFactory.GetRawDataServiceRestClient();
			var files = await client.ListRawDataForParts( new[] { RootPartUuid }, new FilterCondition { FileName = _FileName }, cancellationToken ).ConfigureAwait( false );
			var file = files.FirstOrDefault();
			if( file == null )
				return ( false, null );

			using var stream = new MemoryStream( await client.GetRawData( file, cancellationToken ).ConfigureAwait( false ) );
			return ( true, _Converter.Read<T>( stream ) );
		}
	}
}
