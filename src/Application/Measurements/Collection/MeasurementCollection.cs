using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Collection
{
	/// <summary>
	/// Immutable set of measurements keyed by UUID; every change returns a new collection, or this
	/// same instance when nothing changed, so callers can detect changes by reference.
	/// </summary>
	public class MeasurementCollection : IEnumerable<Measurement>
	{
		/// <summary>
		/// At most one measurement per UUID; a later set with the same UUID replaces the earlier
		/// one.
		/// </summary>
		readonly IImmutableDictionary<Guid, Measurement> _MeasurementsByUuid;

		#region Construction

		MeasurementCollection()
		{
			_MeasurementsByUuid = ImmutableDictionary<Guid, Measurement>.Empty;
		}

		MeasurementCollection(IImmutableDictionary<Guid, Measurement> measurements)
		{
			_MeasurementsByUuid = measurements;
		}

		#endregion

		/// <summary>
		/// A shared empty <see cref="MeasurementCollection" />.
		/// </summary>
		public static MeasurementCollection Empty { get; } = new MeasurementCollection();

		/// <summary>
		/// Gets a measurement with a specific <paramref name="uuid" />.
		/// </summary>
		/// <param name="uuid">UUID of the requested measurement.</param>
		/// <returns>The requested measurement or <see langword="null" />.</returns>
		public Measurement this[Guid uuid]
		{
			get
			{
				// An unknown UUID yields null rather than throwing.
				return _MeasurementsByUuid.GetValueOrDefault(uuid);
			}
		}

		/// <summary>
		/// Gets the number of measurements in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return _MeasurementsByUuid.Count;
			}
		}

		/// <summary>
		/// Checks whether the <paramref name="measurement" /> is contained in the collection.
		/// </summary>
		/// <param name="measurement"><see cref="Measurement" /> that should be checked whether it is in the collection.</param>
		/// <returns><see langword="true" /> if an equal <paramref name="measurement" /> is presented in the collection.</returns>
		public bool Contains(Measurement measurement)
		{
			if (measurement == null)
				throw new ArgumentNullException(nameof(measurement));

			// Both the key and full equality must match, so a different measurement with the same
			// UUID counts as absent.
			return _MeasurementsByUuid.TryGetValue(measurement.Uuid, out Measurement other) && EqualityComparer<Measurement>.Default.Equals(measurement, other);
		}

		/// <summary>
		/// Checks whether the <paramref name="uuid" /> is contained in the collection.
		/// </summary>
		/// <param name="uuid">UUID of the measurement that should be checked whether it is in the collection.</param>
		/// <returns><see langword="true" /> if <paramref name="uuid" /> is presented in the collection.</returns>
		public bool Contains(Guid uuid)
		{
			return _MeasurementsByUuid.ContainsKey(uuid);
		}

		/// <summary>
		/// Gets the requested <see cref="Measurement" />.
		/// </summary>
		/// <param name="uuid"><see cref="Measurement" /> UUID to search for.</param>
		/// <param name="measurement">The requested <see cref="Measurement" />.</param>
		/// <returns><see langword="true" /> if <paramref name="measurement" /> was found.</returns>
		public bool TryGetValue(Guid uuid, out Measurement measurement)
		{
			return _MeasurementsByUuid.TryGetValue(uuid, out measurement);
		}

		/// <summary>
		/// Sets the <paramref name="measurement" /> (this overrides a measurement with the same UUID).
		/// </summary>
		/// <param name="measurement"><see cref="Measurement" /> to set.</param>
		/// <returns>The new <see cref="MeasurementCollection" />.</returns>
		public MeasurementCollection Set(Measurement measurement)
		{
			if (measurement == null)
				throw new ArgumentNullException(nameof(measurement));

			// SetItem hands back the same dictionary when an equal value is already stored under
			// the key, which lets the reference check below skip allocating a new collection.
			var newMeasurementsByUuid = _MeasurementsByUuid.SetItem(measurement.Uuid, measurement);
			if (!ReferenceEquals(newMeasurementsByUuid, _MeasurementsByUuid))
				return new MeasurementCollection(newMeasurementsByUuid);

			return this;
		}

		/// <summary>
		/// Sets the <paramref name="range" /> of <strong>measurements</strong> (this overrides a measurement with the same UUID).
		/// </summary>
		/// <param name="range"><see cref="IEnumerable{Measurement}" /> to set.</param>
		/// <returns>The new <see cref="MeasurementCollection" />.</returns>
		public MeasurementCollection SetRange(IEnumerable<Measurement> range)
		{
			if (range == null)
				throw new ArgumentNullException(nameof(range));

			// Duplicate UUIDs within the range are allowed; the last one wins. A null element
			// throws a NullReferenceException while the range is enumerated. An empty range leaves
			// the dictionary unchanged, so this instance is returned.
			var newMeasurementsByUuid = _MeasurementsByUuid.SetItems(range.Select(i => new KeyValuePair<Guid, Measurement>(i.Uuid, i)));
			if (!ReferenceEquals(newMeasurementsByUuid, _MeasurementsByUuid))
				return new MeasurementCollection(newMeasurementsByUuid);

			return this;
		}

		/// <summary>
		/// Removes the <paramref name="measurement" />. If <paramref name="measurement" /> is not inside the collection,
		/// nothing is done.
		/// </summary>
		/// <param name="measurement"><see cref="Measurement" /> to remove.</param>
		/// <returns>The new <see cref="MeasurementCollection" />.</returns>
		public MeasurementCollection Remove(Measurement measurement)
		{
			if (measurement == null)
				throw new ArgumentNullException(nameof(measurement));

			// Removes only when the stored measurement equals the given one; a stale copy with the
			// same UUID leaves the entry in place.
			if (_MeasurementsByUuid.TryGetValue(measurement.Uuid, out Measurement other) &&
				EqualityComparer<Measurement>.Default.Equals(other, measurement))
			{
				return new MeasurementCollection(_MeasurementsByUuid.Remove(measurement.Uuid));
			}

			return this;
		}

		/// <summary>
		/// Removes a <see cref="Measurement" /> identified by its <paramref name="uuid" />. If the <paramref name="uuid" />
		/// is not inside the collection, nothing is done.
		/// </summary>
		/// <param name="uuid">UUID of the <see cref="Measurement" /> to remove.</param>
		/// <returns>The new <see cref="MeasurementCollection" />.</returns>
		public MeasurementCollection Remove(Guid uuid)
		{
			// Removing an absent key returns the same dictionary, so no new collection is created.
			var newMeasurementsByUuid = _MeasurementsByUuid.Remove(uuid);
			if (!ReferenceEquals(newMeasurementsByUuid, _MeasurementsByUuid))
				return new MeasurementCollection(newMeasurementsByUuid);

			return this;
		}

		/// <summary>
		/// Removes a <paramref name="range" /> of <strong>measurements</strong>.
		/// </summary>
		/// <param name="range"><see cref="IEnumerable{Measurement}" /> to remove.</param>
		/// <returns>The new <see cref="MeasurementCollection" />.</returns>
		public MeasurementCollection RemoveRange(IEnumerable<Measurement> range)
		{
			if (range == null)
				throw new ArgumentNullException(nameof(range));

			var newMeasurements = _MeasurementsByUuid;

			// Each element is checked against the progressively reduced dictionary, so a repeated
			// measurement is removed once and later copies find nothing.
			foreach (var measurement in range)
			{
				// An absent UUID gives null, which never equals the non-null element, so nothing
				// is removed; a null element throws here.
				var other = newMeasurements.GetValueOrDefault(measurement.Uuid);
				if (EqualityComparer<Measurement>.Default.Equals(other, measurement))
					newMeasurements = newMeasurements.Remove(measurement.Uuid);
			}

			if (!ReferenceEquals(newMeasurements, _MeasurementsByUuid))
				return new MeasurementCollection(newMeasurements);

			return this;
		}

		/// <summary>
		/// Removes a <paramref name="range" /> of <strong>measurement UUIDs</strong>.
		/// </summary>
		/// <param name="range"><see cref="IEnumerable{Guid}" /> to remove.</param>
		/// <returns>The new <see cref="MeasurementCollection" />.</returns>
		public MeasurementCollection RemoveRange(IEnumerable<Guid> range)
		{
			if (range == null)
				throw new ArgumentNullException(nameof(range));

			// Unknown UUIDs are ignored; if none are present the same dictionary comes back and
			// this instance is returned.
			var newMeasurementsByUuid = _MeasurementsByUuid.RemoveRange(range);
			if (!ReferenceEquals(newMeasurementsByUuid, _MeasurementsByUuid))
				return new MeasurementCollection(newMeasurementsByUuid);

			return this;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="Measurement" /> objects.
		/// </summary>
		/// <returns>An enumerator that iterates through the <see cref="Measurement" /> objects.</returns>
		public IEnumerator<Measurement> GetEnumerator()
		{
			// Enumeration order follows the hash dictionary, not insertion order.
			return _MeasurementsByUuid.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
