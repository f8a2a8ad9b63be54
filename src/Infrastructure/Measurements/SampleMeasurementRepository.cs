/*
 * Serves measurements from an in-memory immutable dictionary keyed by each measurement's Uuid,
 * filled once in the constructor and never changed afterwards. Lookups by uuid go through the
 * private GetMeasurement, which can narrow a measurement's values to a set of characteristics.
 * Single-measurement reads throw MeasurementReadException for an unknown uuid, while batch reads
 * pass each lookup result through FilterNull. Time-based searches scan every stored measurement by
 * part, characteristic, attribute filter and measured date. Every async method computes its result
 * synchronously and wraps it with Task.FromResult, without reading its cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements
{
    public class SampleMeasurementRepository : IMeasurementRepository
    {
        readonly ImmutableDictionary<Guid, Measurement> _Measurements;

        public SampleMeasurementRepository(IEnumerable<Measurement> measurements)
        {
            if (measurements == null)
            {
                throw new ArgumentNullException(nameof(measurements));
            }

            // ToImmutableDictionary throws ArgumentException if two measurements share a Uuid, so
            // the input must have unique uuids.
            _Measurements = measurements.ToImmutableDictionary(m => m.Uuid);
        }

        /// <summary>
        /// Returns null for an unknown uuid and the stored instance unchanged when no
        /// characteristic set is given. Otherwise it builds a copy through WithValues: for example,
        /// values for characteristics A, B and C filtered by {B} keep only B's value, in the
        /// original order.
        /// </summary>
        Measurement GetMeasurement(Guid measurementUuid, ImmutableHashSet<Guid>? characteristicUuids = null)
        {
            if (!_Measurements.TryGetValue(measurementUuid, out var measurement))
            {
                return null;
            }

            if (characteristicUuids == null)
            {
                return measurement;
            }

            var charUuids = new HashSet<Guid>(characteristicUuids);
            // An empty characteristic set yields a measurement with an empty value list, not null,
            // so callers still get a result.
            return measurement.WithValues(measurement.Values.Where(v => charUuids.Contains(v.CharacteristicUuid)).ToImmutableList());
        }

        public Task<Measurement> GetMeasurementAsync(Guid measurementUuid, CancellationToken cancellationToken = default)
        {
            var measurement = GetMeasurement(measurementUuid);
            if (measurement == null)
            {
                // The unknown uuid is passed in the exception so callers can tell which
                // measurement failed.
                throw new MeasurementReadException("Unable to read measurement.", new[] { measurementUuid });
            }

            return Task.FromResult(measurement);
        }

        public Task<Measurement> GetMeasurementAsync(Guid measurementUuid, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
        {
            if (characteristicUuids == null)
            {
                throw new ArgumentNullException(nameof(characteristicUuids));
            }

            // The characteristic sequence is enumerated once here, so a lazy or one-shot sequence
            // is safe to pass.
            var measurement = GetMeasurement(measurementUuid, characteristicUuids.ToImmutableHashSet());
            if (measurement == null)
            {
                throw new MeasurementReadException("Unable to read measurement.", new[] { measurementUuid });
            }

            return Task.FromResult(measurement);
        }

        public Task<IEnumerable<Measurement>> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default)
        {
            if (measurementUuids == null)
            {
                throw new ArgumentNullException(nameof(measurementUuids));
            }

            // ToList forces every lookup to run now, before the task is created, rather than when
            // the caller enumerates.
            return Task.FromResult(measurementUuids
                .Select(measurementUuid => GetMeasurement(measurementUuid))
                .FilterNull()
                .ToList()
                .AsEnumerable());
        }

        public Task<IEnumerable<Measurement>> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
        {
            if (measurementUuids == null)
            {
                throw new ArgumentNullException(nameof(measurementUuids));
            }

            if (characteristicUuids == null)
            {
                throw new ArgumentNullException(nameof(characteristicUuids));
            }

            // The set is built once and shared by every lookup in the batch instead of being
            // rebuilt per uuid.
            var charUuids = characteristicUuids.ToImmutableHashSet();

            return Task.FromResult(measurementUuids
                .Select(measurementUuid => GetMeasurement(measurementUuid, charUuids))
                .FilterNull()
                .ToList()
                .AsEnumerable());
        }

        public Task<IEnumerable<Measurement>> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection,
            int numberOfMeasurements, AttributeFilterConditions? attributeFilters, CancellationToken cancellationToken = default)
        {
            // The returned sequence is a deferred LINQ query, evaluated each time it is
            // enumerated; the immutable dictionary keeps repeated enumerations consistent.
            return Task.FromResult(GetMeasurements(referenceMeasurement, partUuid, characteristicUuid, searchDirection, numberOfMeasurements, attributeFilters));
        }

        public Task<IEnumerable<Measurement>> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection,
            TimeSpan searchInterval, AttributeFilterConditions? attributeFilters, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(GetMeasurements(referenceMeasurement, partUuid, characteristicUuid, searchDirection, searchInterval, attributeFilters));
        }

        /// <summary>
        /// There is nothing to release; the virtual overload follows the standard dispose pattern
        /// so subclasses can add cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Matches need the same part, a value for the characteristic, attributes meeting the filter (if any), and a date strictly before
        /// or after the reference. Equal timestamps are never returned here.
        /// </summary>
        IEnumerable<Measurement> GetMeasurements(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, int numberOfMeasurements, AttributeFilterConditions? attributeFilters)
        {
            var referenceDateTime = referenceMeasurement.MeasuredDate();

            switch (searchDirection)
            {
                case SearchDirection.Before:
                    // Sorting newest first before Take keeps the N nearest earlier measurements.
                    // With a reference at 10:00, matches at 8:00, 9:00 and 11:00 and N = 1, this
                    // returns 9:00. A count of zero or below gives an empty result.
                    return _Measurements.Values
                        .Where(m => m.PartUuid == partUuid && m.MeasuredDate() < referenceDateTime && m.Values.Any(v => v.CharacteristicUuid == characteristicUuid) && (attributeFilters == null || attributeFilters.IsMatch(m.Attributes)))
                        .OrderByDescending(m => m.MeasuredDate())
                        .Take(numberOfMeasurements);
                case SearchDirection.After:
                    // Ascending order makes Take keep the nearest later measurements, nearest
                    // first.
                    return _Measurements.Values
                        .Where(m => m.PartUuid == partUuid && m.MeasuredDate() > referenceDateTime && m.Values.Any(v => v.CharacteristicUuid == characteristicUuid) && (attributeFilters == null || attributeFilters.IsMatch(m.Attributes)))
                        .OrderBy(m => m.MeasuredDate())
                        .Take(numberOfMeasurements);
                // Any other SearchDirection value matches nothing.
                default:
                    return Enumerable.Empty<Measurement>();
            }
        }

        IEnumerable<Measurement> GetMeasurements(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, TimeSpan searchInterval, AttributeFilterConditions? attributeFilters)
        {
            var referenceDateTime = referenceMeasurement.MeasuredDate();
            // Any direction other than After searches backwards. For a reference at 10:00 and a
            // one-hour interval, Before gives [9:00, 10:00] and After gives [10:00, 11:00].
            var minDate = searchDirection == SearchDirection.After ? referenceDateTime : referenceDateTime - searchInterval;
            var maxDate = searchDirection == SearchDirection.After ? referenceDateTime + searchInterval : referenceDateTime;

            // Both bounds are inclusive, so unlike the count-based search, measurements at exactly
            // the reference time, including the reference itself if stored, are returned. The
            // results are not sorted and follow the dictionary's enumeration order.
            return _Measurements.Values
                .Where(m => m.PartUuid == partUuid && m.MeasuredDate() <= maxDate && m.MeasuredDate() >= minDate && m.Values.Any(v => v.CharacteristicUuid == characteristicUuid) && (attributeFilters == null || attributeFilters.IsMatch(m.Attributes)));
        }
    }
}
