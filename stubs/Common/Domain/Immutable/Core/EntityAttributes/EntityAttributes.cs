// Stand-in replacement for the entity attributes of the outside common domain library:
// typed attributes keyed by attribute key and an immutable collection of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes
{
	public enum EntityAttributeType
	{
		String,
		Integer,
		Double,
		Date,
		CatalogEntryIndex
	}

	/// <summary>
	/// One typed attribute value. The key constants are the well-known attribute keys; 4 (measurement
	/// time) and 2101 (nominal value) are fixed by the callers, the others follow the same numbering.
	/// </summary>
	public sealed class EntityAttribute : IEquatable<EntityAttribute>
	{
		public const ushort MeasurementTimeAttrKey = 4;
		public const ushort MeasurementInspectorNameAttrKey = 8;
		public const ushort MeasurementCommentAttrKey = 9;
		public const ushort MeasurementMachineNameAttrKey = 10;
		public const ushort MeasurementStatus = 96;
		public const ushort CharacteristicAbbreviation = 2003;
		public const ushort CharacteristicLowerDeviation = 2110;
		public const ushort CharacteristicUpperDeviation = 2111;

		readonly object _Value;

		EntityAttribute( ushort key, EntityAttributeType type, object value )
		{
			Key = key;
			Type = type;
			_Value = value;
		}

		public ushort Key { get; }
		public EntityAttributeType Type { get; }

		public static EntityAttribute CreateStringAttribute( ushort key, string value ) => new EntityAttribute( key, EntityAttributeType.String, value );
		public static EntityAttribute CreateIntegerAttribute( ushort key, int value ) => new EntityAttribute( key, EntityAttributeType.Integer, value );
		public static EntityAttribute CreateDoubleAttribute( ushort key, double value ) => new EntityAttribute( key, EntityAttributeType.Double, value );
		public static EntityAttribute CreateDateAttribute( ushort key, DateTimeOffset value ) => new EntityAttribute( key, EntityAttributeType.Date, value );
		public static EntityAttribute CreateCatalogEntryIndexAttribute( ushort key, int value ) => new EntityAttribute( key, EntityAttributeType.CatalogEntryIndex, value );

		public object GetValue() => _Value;

		/// <summary>Numeric attributes read as double; any other type gives null.</summary>
		public double? GetDoubleValue()
		{
			switch( Type )
			{
				case EntityAttributeType.Double: return (double)_Value;
				case EntityAttributeType.Integer: return (int)_Value;
				default: return null;
			}
		}

		public DateTimeOffset? GetDateValue() => Type == EntityAttributeType.Date ? (DateTimeOffset)_Value : (DateTimeOffset?)null;

		public bool Equals( EntityAttribute other ) => other != null && Key == other.Key && Type == other.Type && Equals( _Value, other._Value );
		public override bool Equals( object obj ) => Equals( obj as EntityAttribute );
		public override int GetHashCode() => HashCode.Combine( Key, Type, _Value );
	}

	/// <summary>
	/// Immutable set of attributes, at most one per key; inserting a key again replaces its attribute.
	/// </summary>
	public sealed class EntityAttributeCollection : IEnumerable<EntityAttribute>, IEquatable<EntityAttributeCollection>
	{
		readonly ImmutableSortedDictionary<ushort, EntityAttribute> _Attributes;

		EntityAttributeCollection( ImmutableSortedDictionary<ushort, EntityAttribute> attributes )
		{
			_Attributes = attributes;
		}

		public static EntityAttributeCollection Empty { get; } = new EntityAttributeCollection( ImmutableSortedDictionary<ushort, EntityAttribute>.Empty );

		public EntityAttributeCollection Insert( EntityAttribute attribute )
		{
			if( attribute == null ) throw new ArgumentNullException( nameof( attribute ) );
			return new EntityAttributeCollection( _Attributes.SetItem( attribute.Key, attribute ) );
		}

		/// <summary>Null entries (attributes that could not be converted) are skipped.</summary>
		public EntityAttributeCollection InsertRange( IEnumerable<EntityAttribute> attributes )
		{
			if( attributes == null ) throw new ArgumentNullException( nameof( attributes ) );
			return new EntityAttributeCollection( _Attributes.SetItems( attributes.Where( a => a != null ).Select( a => new KeyValuePair<ushort, EntityAttribute>( a.Key, a ) ) ) );
		}

		public EntityAttribute GetAttribute( ushort key ) => _Attributes.GetValueOrDefault( key );
		public object GetValue( ushort key ) => GetAttribute( key )?.GetValue();
		public double? GetDoubleValue( ushort key ) => GetAttribute( key )?.GetDoubleValue();
		public DateTimeOffset? GetDateValue( ushort key ) => GetAttribute( key )?.GetDateValue();

		public IEnumerator<EntityAttribute> GetEnumerator() => _Attributes.Values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Equals( EntityAttributeCollection other ) => other != null && _Attributes.Values.SequenceEqual( other._Attributes.Values );
		public override bool Equals( object obj ) => Equals( obj as EntityAttributeCollection );
		public override int GetHashCode() => _Attributes.Values.Aggregate( 17, ( h, a ) => h * 31 + a.GetHashCode() );
	}
}
