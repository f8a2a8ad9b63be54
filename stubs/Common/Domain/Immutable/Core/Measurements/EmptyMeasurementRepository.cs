// Stand-in replacement for the empty measurement repository of the outside common domain library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements
{
	/// <summary>
	/// Repository of a source without measurements: a single lookup fails as for an unknown id,
	/// every list is empty.
	/// </summary>
	public sealed class EmptyMeasurementRepository : IMeasurementRepository
	{
		private static readonly Task<IEnumerable<Measurement>> None = Task.FromResult( Enumerable.Empty<Measurement>() );

		public Task<Measurement> GetMeasurementAsync( Guid measurementUuid, CancellationToken cancellationToken = default ) => throw new MeasurementReadException( "Unable to read measurement.", new[] { measurementUuid } );
		public Task<Measurement> GetMeasurementAsync( Guid measurementUuid, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default ) => GetMeasurementAsync( measurementUuid, cancellationToken );
		public Task<IEnumerable<Measurement>> GetMeasurementsAsync( IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default ) => None;
		public Task<IEnumerable<Measurement>> GetMeasurementsAsync( IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default ) => None;
		public Task<IEnumerable<Measurement>> GetMeasurementsAsync( Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, int numberOfMeasurements, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default ) => None;
		public Task<IEnumerable<Measurement>> GetMeasurementsAsync( Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, TimeSpan searchInterval, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default ) => None;

		public void Dispose()
		{
		}
	}
}
