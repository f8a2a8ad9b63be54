/*
 * Defines a disposable service that fetches measurements asynchronously: single measurements by
 * Guid, sets by lists of Guids, or a run of measurements searched from a reference measurement for
 * one part and characteristic. Some overloads also pass characteristic Guids, and every call
 * accepts an optional cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Collection;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service;

public interface IMeasurementService : IDisposable
{
    Task<Measurement> GetMeasurementAsync(Guid measurementUuid, CancellationToken cancellationToken = default);
    Task<Measurement> GetMeasurementAsync(Guid measurementUuid, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default);

    Task<MeasurementCollection> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches from referenceMeasurement in searchDirection, takes its bound as
    /// numberOfMeasurements, an int count, and applies attributeFilters.
    /// </summary>
    Task<MeasurementCollection> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid,
                                                       SearchDirection searchDirection, int numberOfMeasurements, AttributeFilterConditions attributeFilters,
                                                       CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs the same search, but with a TimeSpan searchInterval as the bound instead of a count.
    /// </summary>
    Task<MeasurementCollection> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid,
                                                       SearchDirection searchDirection, TimeSpan searchInterval, AttributeFilterConditions attributeFilters,
                                                       CancellationToken cancellationToken = default);

    /// <summary>
    /// Combines a list of measurement Guids with a list of characteristic Guids.
    /// </summary>
    Task<MeasurementCollection> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default);
}
