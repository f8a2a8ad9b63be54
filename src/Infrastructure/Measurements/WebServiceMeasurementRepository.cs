/*
 * Reads measurements from the data service REST client and turns them into domain Measurement
 * objects, either by UUID or relative to a reference measurement's measured date. Each query first
 * fetches the service configuration, because ToMeasurement needs it to convert every returned
 * value. The public methods check their arguments and hand off to private overloads, which build a
 * MeasurementValueFilterAttributes and send it in one GetMeasurementValues call. Queries around a
 * reference combine date conditions with any converted attribute filters, and sort by the
 * measured-date attribute in the search direction. Disposing the repository also disposes the
 * injected client when that client is disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using DataService.Rest;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements
{
	public class WebServiceMeasurementRepository : IMeasurementRepository, IDisposable
	{
		/// <summary>
		/// Attribute key used both for the date comparisons and for the sort order in the
		/// reference-based queries.
		/// </summary>
		private const ushort MeasuredDateAttributeKey = 4;

		private readonly IInternalDataServiceRestClient _DataServiceRestClient;

		public WebServiceMeasurementRepository([NotNull] IInternalDataServiceRestClient dataServiceRestClient)
		{
			// The repository takes ownership of this client, since Dispose(bool) disposes it.
			_DataServiceRestClient = dataServiceRestClient ?? throw new ArgumentNullException(nameof(dataServiceRestClient));
		}

		private async Task<Measurement> GetMeasurementInternalAsync(Guid measurementUuid,
			[CanBeNull] IEnumerable<Guid> characteristicUuids,
			CancellationToken cancellationToken = default)
		{
			// Reuses the batch query with a one-element array and keeps only the first result; any
			// further results are ignored.
			var measurement = (await GetMeasurementsInternalAsync(new[] { measurementUuid }, characteristicUuids, cancellationToken)).FirstOrDefault();

			if (measurement == null)
			{
				// An unknown UUID yields no result, so an exception is thrown here rather than
				// returning null.
				throw new MeasurementReadException("Unable to read measurement.", new[] { measurementUuid });
			}

			return measurement;
		}

		private async Task<IEnumerable<Measurement>> GetMeasurementsInternalAsync(IEnumerable<Guid> measurementUuids,
			[CanBeNull] IEnumerable<Guid> characteristicUuids,
			CancellationToken cancellationToken = default)
		{
			// Fetched before the values because each ToMeasurement call needs it; this costs one
			// extra request per query.
			var configuration = await _DataServiceRestClient.GetConfiguration(cancellationToken);

			// A null characteristic list is passed through as null; callers reject a null
			// measurement list before reaching this point.
			var filter = new MeasurementValueFilterAttributes { MeasurementUuids = measurementUuids.ToArray(), CharacteristicsUuidList = characteristicUuids?.ToArray() };

			return (await _DataServiceRestClient.GetMeasurementValues(null, filter, cancellationToken)).Select(m => m.ToMeasurement(configuration));
		}

		protected virtual void Dispose(bool disposing)
		{
			// A guard that makes repeated Dispose calls do nothing.
			if (IsDisposed)
			{
				return;
			}

			// The client is disposed only on the explicit Dispose path, not from a finalizer path
			// where disposing is false.
			if (disposing)
			{
				(_DataServiceRestClient as IDisposable)?.Dispose();
			}

			IsDisposed = true;
		}

		private async Task<IEnumerable<Measurement>> GetMeasurementsInternalAsync([NotNull] Measurement referenceMeasurement,
			IEnumerable<Guid> partUuids,
			[CanBeNull] IEnumerable<Guid> characteristicUuids,
			SearchDirection searchDirection,
			int numberOfMeasurements,
			[CanBeNull] AttributeFilterConditions attributeFilters,
			CancellationToken cancellationToken = default)
		{
			var configuration = await _DataServiceRestClient.GetConfiguration(cancellationToken);

			var referenceMeasuredDate = referenceMeasurement.MeasuredDate();

			// The comparison is strict, so a measurement dated exactly at the reference time is
			// not matched. Forward looks for later dates and Backward for earlier ones.
			var dateCondition = new GenericSearchAttributeCondition()
			                    {
				                    Attribute = MeasuredDateAttributeKey,
				                    Operation = searchDirection == SearchDirection.Forward
					                                ? Operation.GreaterThan
					                                : Operation.LessThan,
				                    Value = ConvertDate(referenceMeasuredDate)
			                    };

			GenericSearchCondition searchCondition = dateCondition;

			if (attributeFilters != null)
			{
				// User attribute filters are ANDed with the date condition, so they narrow the
				// date-bounded set and never replace it.
				searchCondition = new GenericSearchAnd(new[] { Convert(attributeFilters), dateCondition });
			}

			// The sort direction matches the search direction, so LimitResult keeps the
			// measurements nearest the reference. For example, Forward with 5 returns the next
			// five in ascending date order, and Backward with 5 returns the previous five, newest
			// first.
			var filter = new MeasurementValueFilterAttributes
			             {
				             PartUuids = partUuids.ToArray(),
				             SearchCondition = searchCondition,
				             CharacteristicsUuidList = characteristicUuids?.ToArray(),
				             LimitResult = numberOfMeasurements,
				             OrderBy = new[] { new Order(MeasuredDateAttributeKey, searchDirection == SearchDirection.Forward ? OrderDirection.Ascending : OrderDirection.Descending, Entity.Partitions) }
			             };

			// The limit is applied before this client-side filter, so dropping the reference or
			// empty measurements can return fewer than the requested count.
			return (await _DataServiceRestClient.GetMeasurementValues(null, filter, cancellationToken))
			       .Where(m => m.Uuid != referenceMeasurement.Uuid && m.Characteristics.Any())
			       .Select(m => m.ToMeasurement(configuration));
		}

		private async Task<IEnumerable<Measurement>> GetMeasurementsInternalAsync([NotNull] Measurement referenceMeasurement,
			IEnumerable<Guid> partUuids,
			[CanBeNull] IEnumerable<Guid> characteristicUuids,
			SearchDirection searchDirection,
			TimeSpan searchInterval,
			[CanBeNull] AttributeFilterConditions attributeFilters,
			CancellationToken cancellationToken = default)
		{
			var configuration = await _DataServiceRestClient.GetConfiguration(cancellationToken);

			var referenceMeasuredDate = referenceMeasurement.MeasuredDate();
			// Builds a window of searchInterval width on the search side of the reference. For
			// example, Backward with a one-hour interval spans from one hour before the reference
			// up to the reference.
			var minDate = searchDirection == SearchDirection.Forward
				                    ? referenceMeasuredDate
				                    : referenceMeasuredDate - searchInterval;

			// Both bounds are strict, so measurements exactly at either end of the window are not
			// included.
			var greaterThanDateCondition = new GenericSearchAttributeCondition()
			                               {
				                               Attribute = MeasuredDateAttributeKey,
				                               Operation = Operation.GreaterThan,
				                               Value = ConvertDate(minDate)
			                               };

			var maxDate = searchDirection == SearchDirection.Forward
				                      ? referenceMeasuredDate + searchInterval
				                      : referenceMeasuredDate;

			var lessThanDateCondition = new GenericSearchAttributeCondition()
			                            {
				                            Attribute = MeasuredDateAttributeKey,
				                            Operation = Operation.LessThan,
				                            Value = ConvertDate(maxDate)
			                            };

			// Without attribute filters, the date bounds alone form the condition.
			GenericSearchCondition searchCondition = new GenericSearchAnd(new GenericSearchCondition[] { greaterThanDateCondition, lessThanDateCondition });

			if (attributeFilters != null)
			{
				// With attribute filters, they are ANDed with both date bounds.
				searchCondition = new GenericSearchAnd(new[] { Convert(attributeFilters), greaterThanDateCondition, lessThanDateCondition });
			}

			var filter = new MeasurementValueFilterAttributes
			             {
				             PartUuids = partUuids.ToArray(),
				             SearchCondition = new GenericSearchAnd(new[] { searchCondition, greaterThanDateCondition, lessThanDateCondition }),
				             CharacteristicsUuidList = characteristicUuids?.ToArray(),
				             OrderBy = new[] { new Order(MeasuredDateAttributeKey, searchDirection == SearchDirection.Forward ? OrderDirection.Ascending : OrderDirection.Descending, Entity.Partitions) }
			             };

			// The reference measurement and any measurement with no characteristics are removed
			// after retrieval.
			return (await _DataServiceRestClient.GetMeasurementValues(null, filter, cancellationToken))
			       .Where(m => m.Uuid != referenceMeasurement.Uuid && m.Characteristics.Any())
			       .Select(m => m.ToMeasurement(configuration));
		}

		private static GenericSearchCondition Convert(AttributeFilterConditions attributeFilters)
		{
			var filters = new List<GenericSearchCondition>();

			foreach (var attributeFilter in attributeFilters)
			{
				// ExactMatch and WildcardMatch cannot be expressed as a generic search condition
				// and throw; any other special operation falls through to a plain key, operation
				// and value condition.
				switch (attributeFilter.SpecialOperation)
				{
					case SpecialOperation.ExactMatch:
					case SpecialOperation.WildcardMatch:
						throw new NotImplementedException("Special operations are not supported.");
				}

				filters.Add(new GenericSearchAttributeCondition()
				            {
					            Attribute = attributeFilter.Key,
					            Operation = attributeFilter.Operation,
					            Value = attributeFilter.Value
				            });
			}

			// All converted conditions must hold together; a single unsupported entry aborts the
			// whole conversion.
			return new GenericSearchAnd(filters.ToArray());
		}

		private static string ConvertDate(DateTimeOffset dateTimeOffset)
		{
			// Converts the date to UTC first, so an offset such as +02:00 is shifted and written
			// as a UTC timestamp with a trailing Z.
			return XmlConvert.ToString(dateTimeOffset.UtcDateTime, XmlDateTimeSerializationMode.RoundtripKind);
		}

		#region Public members

		public Task<Measurement> GetMeasurementAsync(Guid measurementUuid, CancellationToken cancellationToken = default)
		{
			// Passes null for the characteristic list; the overload below takes an explicit list
			// and rejects null.
			return GetMeasurementInternalAsync(measurementUuid, null, cancellationToken);
		}

		public Task<Measurement> GetMeasurementAsync(Guid measurementUuid, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
		{
			if (characteristicUuids == null)
				throw new ArgumentNullException(nameof(characteristicUuids));
			return GetMeasurementInternalAsync(measurementUuid, characteristicUuids, cancellationToken);
		}

		public Task<IEnumerable<Measurement>> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default)
		{
			if (measurementUuids == null)
				throw new ArgumentNullException(nameof(measurementUuids));
			return GetMeasurementsInternalAsync(measurementUuids, null, cancellationToken);
		}

		public Task<IEnumerable<Measurement>> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
		{
			if (measurementUuids == null)
				throw new ArgumentNullException(nameof(measurementUuids));
			if (characteristicUuids == null)
				throw new ArgumentNullException(nameof(characteristicUuids));
			return GetMeasurementsInternalAsync(measurementUuids, characteristicUuids, cancellationToken);
		}

		/// <inheritdoc />
		public Task<IEnumerable<Measurement>> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, int numberOfMeasurements, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default)
		{
			// Zero or negative counts are rejected before any request is sent.
			if (numberOfMeasurements <= 0)
			{
				throw new ArgumentException("The number of measurements should be positive.");
			}

			// The single part and characteristic are wrapped in one-element arrays for the shared
			// filter builder.
			return GetMeasurementsInternalAsync(referenceMeasurement, new[] { partUuid }, new[] { characteristicUuid }, searchDirection, numberOfMeasurements, attributeFilters, cancellationToken);
		}

		/// <inheritdoc />
		public Task<IEnumerable<Measurement>> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, TimeSpan searchInterval, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default)
		{
			// Compares ticks so that a zero or negative interval, which would leave an empty or
			// reversed window, is rejected.
			if (searchInterval.Ticks <= 0)
			{
				throw new ArgumentException("The search interval should be positive.");
			}

			return GetMeasurementsInternalAsync(referenceMeasurement, new[] { partUuid }, new[] { characteristicUuid }, searchDirection, searchInterval, attributeFilters, cancellationToken);
		}

		#endregion

		#region IDisposable

		protected bool IsDisposed;

		public void Dispose()
		{
			Dispose(true);
			// Suppresses finalization because Dispose(true) has already released the client.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
