// Stand-in replacement for the measurement domain of the outside common domain library:
// measurements with their builder, measured values, the search direction and the repository contract.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements
{
	/// <summary>
	/// Earlier, Backward and Before name one direction, Later, Forward and After the other.
	/// </summary>
	public enum SearchDirection
	{
		Before,
		Earlier = Before,
		After,
		Later = After,
		Forward = After
	}

	public sealed class MeasuredValue : IEquatable<MeasuredValue>
	{
		public MeasuredValue( Guid characteristicUuid, double? value )
			: this( characteristicUuid, value, EntityAttributeCollection.Empty )
		{ }

		public MeasuredValue( Guid characteristicUuid, double? value, EntityAttributeCollection attributes )
		{
			CharacteristicUuid = characteristicUuid;
			Value = value;
			Attributes = attributes ?? EntityAttributeCollection.Empty;
		}

		public Guid CharacteristicUuid { get; }
		public double? Value { get; }
		public EntityAttributeCollection Attributes { get; }

		public bool Equals( MeasuredValue other ) => other != null && CharacteristicUuid == other.CharacteristicUuid && Value == other.Value && Attributes.Equals( other.Attributes );
		public override bool Equals( object obj ) => Equals( obj as MeasuredValue );
		public override int GetHashCode() => HashCode.Combine( CharacteristicUuid, Value );
	}

	/// <summary>
	/// Immutable measurement of a part; equal when every field and value is equal.
	/// </summary>
	public sealed class Measurement : IEquatable<Measurement>
	{
		internal Measurement( MeasurementBuilder builder )
		{
			Uuid = builder.Uuid;
			PartUuid = builder.PartUuid;
			Created = builder.Created;
			LastModified = builder.LastModified;
			Attributes = builder.Attributes ?? EntityAttributeCollection.Empty;
			Values = builder.Values ?? ImmutableList<MeasuredValue>.Empty;
		}

		public Guid Uuid { get; }
		public Guid PartUuid { get; }
		public DateTimeOffset Created { get; }
		public DateTimeOffset LastModified { get; }
		public EntityAttributeCollection Attributes { get; }
		public IImmutableList<MeasuredValue> Values { get; }

		public Measurement WithValues( IImmutableList<MeasuredValue> values )
		{
			return new MeasurementBuilder
			{
				Uuid = Uuid,
				PartUuid = PartUuid,
				Created = Created,
				LastModified = LastModified,
				Attributes = Attributes,
				Values = values ?? throw new ArgumentNullException( nameof( values ) )
			}.ToImmutable();
		}

		public bool Equals( Measurement other )
		{
			return other != null && Uuid == other.Uuid && PartUuid == other.PartUuid && Created == other.Created &&
			       LastModified == other.LastModified && Attributes.Equals( other.Attributes ) && Values.SequenceEqual( other.Values );
		}

		public override bool Equals( object obj ) => Equals( obj as Measurement );
		public override int GetHashCode() => HashCode.Combine( Uuid, PartUuid, Created, Values.Count );
	}

	public sealed class MeasurementBuilder
	{
		public Guid Uuid { get; set; }
		public Guid PartUuid { get; set; }
		public DateTimeOffset Created { get; set; }
		public DateTimeOffset LastModified { get; set; }
		public EntityAttributeCollection Attributes { get; set; } = EntityAttributeCollection.Empty;
		public IImmutableList<MeasuredValue> Values { get; set; } = ImmutableList<MeasuredValue>.Empty;

		public Measurement ToImmutable() => new Measurement( this );
	}

	public interface IMeasurementRepository : IDisposable
	{
		Task<Measurement> GetMeasurementAsync( Guid measurementUuid, CancellationToken cancellationToken = default );
		Task<Measurement> GetMeasurementAsync( Guid measurementUuid, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default );
		Task<IEnumerable<Measurement>> GetMeasurementsAsync( IEnumerable<Guid> measurementUuids, CancellationToken cancellationToken = default );
		Task<IEnumerable<Measurement>> GetMeasurementsAsync( IEnumerable<Guid> measurementUuids, IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default );

		Task<IEnumerable<Measurement>> GetMeasurementsAsync( Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection,
			int numberOfMeasurements, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default );

		Task<IEnumerable<Measurement>> GetMeasurementsAsync( Measurement referenceMeasurement, Guid partUuid, Guid characteristicUuid, SearchDirection searchDirection,
			TimeSpan searchInterval, AttributeFilterConditions attributeFilters, CancellationToken cancellationToken = default );
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements.Exceptions
{
	/// <summary>
	/// Reading one or more measurements failed (no caller reads which ones, so they are not kept).
	/// </summary>
	public class MeasurementReadException : Exception
	{
		public MeasurementReadException( string message, IEnumerable<Guid> measurementUuids )
			: base( message )
		{
		}
	}
}
