// Stand-in replacement for the data service REST client of the outside API client library: the
// inspection plan, measurement, configuration and catalog requests, on the data server stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace DataService.Rest
{
	/// <summary>The features of the internal data service; the requests here need none of them.</summary>
	public sealed class InternalDataServiceFeatureMatrix
	{
	}

	/// <summary>The requests every data service client offers.</summary>
	public interface IDataServiceRestClientBase<TFeatureMatrix> where TFeatureMatrix : class
	{
		Task<Configuration> GetConfiguration( CancellationToken cancellationToken = default );
		Task<Catalog[]> GetAllCatalogs( CancellationToken cancellationToken = default );

		/// <summary>The part with the uuid; null when there is none.</summary>
		Task<InspectionPlanPart> GetPartByUuid( Guid partUuid, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		/// <summary>
		/// The parts with the uuids (in their order), or else the part at the path and the parts up
		/// to <paramref name="depth"/> levels below it (0: the part alone; no path: the root).
		/// </summary>
		Task<InspectionPlanPart[]> GetParts( PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		/// <summary>The characteristic with the uuid; null when there is none.</summary>
		Task<InspectionPlanCharacteristic> GetCharacteristicByUuid( Guid characteristicUuid, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		Task<InspectionPlanCharacteristic[]> GetCharacteristicsByUuids( Guid[] characteristicUuids, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		/// <summary>The characteristics of the part at the path, up to <paramref name="depth"/> levels of nesting (0: none).</summary>
		Task<InspectionPlanCharacteristic[]> GetCharacteristics( PathInformation partPath, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		/// <summary>The measurements of the parts at or below the path (none: all) that the filter selects.</summary>
		Task<DataMeasurement[]> GetMeasurementValues( PathInformation partPath = null, MeasurementValueFilterAttributes filter = null, CancellationToken cancellationToken = default );
	}

	public partial interface IInternalDataServiceRestClient : IDataServiceRestClientBase<InternalDataServiceFeatureMatrix>
	{
	}

	public partial class InternalDataServiceRestClient
	{
		public async Task<Configuration> GetConfiguration( CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetConfiguration();
		}

		public async Task<Catalog[]> GetAllCatalogs( CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetCatalogs();
		}

		public async Task<InspectionPlanPart> GetPartByUuid( Guid partUuid, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			var found = ( await RequestAsync( cancellationToken ) ).GetEntities<InspectionPlanPart>( new[] { partUuid }, requestedPartAttributes );
			return found.Length == 1 ? found[ 0 ] : null;
		}

		public async Task<InspectionPlanPart[]> GetParts( PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return partUuids != null
				? server.GetEntities<InspectionPlanPart>( partUuids, requestedPartAttributes )
				: server.GetParts( partPath ?? PathInformation.Root, depth ?? ushort.MaxValue, requestedPartAttributes );
		}

		public async Task<InspectionPlanCharacteristic> GetCharacteristicByUuid( Guid characteristicUuid, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			var found = ( await RequestAsync( cancellationToken ) ).GetEntities<InspectionPlanCharacteristic>( new[] { characteristicUuid }, requestedCharacteristicAttributes );
			return found.Length == 1 ? found[ 0 ] : null;
		}

		public async Task<InspectionPlanCharacteristic[]> GetCharacteristicsByUuids( Guid[] characteristicUuids, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetEntities<InspectionPlanCharacteristic>( characteristicUuids ?? throw new ArgumentNullException( nameof( characteristicUuids ) ), requestedCharacteristicAttributes );
		}

		public async Task<InspectionPlanCharacteristic[]> GetCharacteristics( PathInformation partPath, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetCharacteristics( partPath ?? PathInformation.Root, depth ?? ushort.MaxValue, requestedCharacteristicAttributes );
		}

		public async Task<DataMeasurement[]> GetMeasurementValues( PathInformation partPath = null, MeasurementValueFilterAttributes filter = null, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetMeasurementValues( partPath, filter ?? new MeasurementValueFilterAttributes() );
		}
	}
}
