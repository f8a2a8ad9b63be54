using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Collection;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service
{
	/// <inheritdoc cref="IMeasurementService" />
	public class MeasurementService : IMeasurementService
	{
		#region Private Methods and Accessor Methods

		/// <summary>
		/// Owned by this service: Dispose(true) disposes it, so it must not be shared with another
		/// owner.
		/// </summary>
		private readonly IMeasurementRepository _MeasurementRepository;
		protected bool IsDisposed;

		#endregion

		#region Startup and Shutdown

		/// <summary>
		///   Creates a new instance of the <see cref="MeasurementService" /> class.
		/// </summary>
		/// <param name="measurementRepository">
		///   The instance of a <see cref="IMeasurementRepository" /> used to get measurements to a data source.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///   Will be thrown if the measurementRepository parameter is null.
		/// </exception>
		public MeasurementService(IMeasurementRepository measurementRepository)
		{
			// Rejected here, so later methods use the repository without a null check.
			_MeasurementRepository = measurementRepository ?? throw new ArgumentNullException(nameof(measurementRepository));
		}

		/// <summary>
		/// A second call returns at once, so the repository is disposed at most once. The
		/// repository is released only when disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				_MeasurementRepository.Dispose();
			}

			IsDisposed = true;
		}

		#endregion

		#region Low Level Request Methods

		/// <summary>
		///   Gets the measurements with the specified measurement uuids from the associated data source
		/// </summary>
		/// <param name="measurementUuids">
		///   The uuid's of the measurements that you want to receive.
		///   The first returned measurement corresponds to the first list item of the uuid list.
		/// </param>
		/// <param name="cancellationToken">Defines a token, which can be used for a premature cancellation.</param>
		/// <returns>
		///   The measurements with the associated uuids.
		/// </returns>
		private async Task<MeasurementCollection> GetMeasurementsAsyncInternal(IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default)
		{
			// The argument was checked by the public wrapper before this async method started.
			var measurements = await _MeasurementRepository.GetMeasurementsAsync(measurementUuids, cancellationToken);
			// Starting from the empty collection means callers always get a MeasurementCollection,
			// whatever enumerable type the repository returns.
			return MeasurementCollection.Empty.SetRange(measurements);
		}

		/// <summary>
		///   Gets the measurements with the specified measurement uuids from the associated data source reduced to the specified characteristics
		/// </summary>
		/// <param name="measurementUuids">
		///   The uuid's of the measurements that you want to receive.
		///   The first returned measurement corresponds to the first list item of the uuid list.
		/// </param>
		/// <param name="characteristicUuids">The characteristics which should be returned</param>
		/// <param name="cancellationToken">Defines a token, which can be used for a premature cancellation.</param>
		/// <returns>
		///   A collection containing the requested measurements reduced to the specified characteristics.
		/// </returns>
		private async Task<MeasurementCollection> GetMeasurementsAsyncInternal(IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
		{
			var measurements = await _MeasurementRepository.GetMeasurementsAsync(measurementUuids, characteristicUuids, cancellationToken);
			return MeasurementCollection.Empty.SetRange(measurements);
		}

		#endregion

		/// <inheritdoc />
		public Task<Measurement> GetMeasurementAsync(Guid measurementUuid, CancellationToken cancellationToken = default)
		{
			// The Guid is a value type and cannot be null, so the call is passed straight through
			// with no checks.
			return _MeasurementRepository.GetMeasurementAsync(measurementUuid, cancellationToken);
		}

		/// <inheritdoc />
		public Task<Measurement> GetMeasurementAsync(Guid measurementUuid, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
		{
			// Checked before the repository is reached. A null filter throws from the call rather
			// than from the returned task.
			if (characteristicUuids == null)
			{
				throw new ArgumentNullException(nameof(characteristicUuids));
			}

			return _MeasurementRepository.GetMeasurementAsync(measurementUuid, characteristicUuids, cancellationToken);
		}

		/// <inheritdoc />
		public Task<MeasurementCollection> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default)
		{
			// This check sits in a non-async method, so ArgumentNullException is thrown by the
			// call itself. Inside the async helper it would only surface when the returned task is
			// awaited.
			if (measurementUuids == null)
			{
				throw new ArgumentNullException(nameof(measurementUuids));
			}

			// The await lives in the private helper so that the checks above stay synchronous.
			return GetMeasurementsAsyncInternal(measurementUuids, cancellationToken);
		}

		/// <inheritdoc />
		public Task<MeasurementCollection> GetMeasurementsAsync(IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default)
		{
			if (measurementUuids == null)
			{
				throw new ArgumentNullException(nameof(measurementUuids));
			}

			if (characteristicUuids == null)
			{
				throw new ArgumentNullException(nameof(characteristicUuids));
			}

			return GetMeasurementsAsyncInternal(measurementUuids, characteristicUuids, cancellationToken);
		}

		/// <inheritdoc />
		public async Task<MeasurementCollection> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, int numberOfMeasurements, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default)
		{
			// There are no argument checks here. Because the method is async, anything the
			// repository throws, including for a null reference measurement, surfaces through the
			// returned task.
			var measurements = await _MeasurementRepository.GetMeasurementsAsync(referenceMeasurement, partUuid, characteristicUuid, searchDirection, numberOfMeasurements, attributeFilters, cancellationToken);

			return MeasurementCollection.Empty.SetRange(measurements);
		}

		/// <inheritdoc />
		public async Task<MeasurementCollection> GetMeasurementsAsync(Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection, TimeSpan searchInterval, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default)
		{
			var measurements = await _MeasurementRepository.GetMeasurementsAsync(referenceMeasurement, partUuid, characteristicUuid, searchDirection, searchInterval, attributeFilters, cancellationToken);

			return MeasurementCollection.Empty.SetRange(measurements);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization keeps a finalizer in a derived class from running after the
			// repository has already been released.
			GC.SuppressFinalize(this);
		}
	}
}
