// Stand-in replacement for the configuration, attribute and catalog models of the outside data
// service client library.
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum AttributeType
	{
		Text,
		Integer,
		Float,
		Datetime,
		// Further spellings of the same four types, one value each.
		String = Text,
		AlphaNumeric = Text,
		Double = Float,
		Date = Datetime,
		DateTime = Datetime
	}

	public enum Operation
	{
		Equal,
		NotEqual,
		GreaterThan,
		GreaterThanOrEqual,
		LessThan,
		LessThanOrEqual
	}

	/// <summary>An attribute value as the service sends it.</summary>
	public sealed class Attribute
	{
		public Attribute( ushort key, object value )
		{
			Key = key;
			RawValue = value;
		}

		public ushort Key { get; }
		public object RawValue { get; }

		/// <summary>
		/// The value read as <paramref name="type"/> (text in invariant culture; dates as UTC);
		/// null when it is missing or cannot be read as that type.
		/// </summary>
		public object GetRawValue( Type type )
		{
			return AttributeValueReader.Read( RawValue, type );
		}
	}

	public abstract class AbstractAttributeDefinition
	{
		public ushort Key { get; set; }
		public string Description { get; set; }
	}

	public sealed class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeType Type { get; set; }
	}

	/// <summary>An attribute whose value is the key of an entry of the catalog <see cref="Catalog"/>.</summary>
	public sealed class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		public Guid Catalog { get; set; }
	}

	/// <summary>The attribute definitions of every entity kind.</summary>
	public sealed class Configuration
	{
		public AbstractAttributeDefinition[] PartAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] CharacteristicAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] MeasurementAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] ValueAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AttributeDefinition[] CatalogAttributes { get; set; } = new AttributeDefinition[0];

		/// <summary>The definition with the key, searched over every entity kind; null when there is none.</summary>
		public AbstractAttributeDefinition GetDefinition( ushort key )
		{
			return PartAttributes.Concat( CharacteristicAttributes ).Concat( MeasurementAttributes ).Concat( ValueAttributes ).Concat( CatalogAttributes )
			                     .FirstOrDefault( d => d.Key == key );
		}
	}

	public sealed class CatalogEntry
	{
		public short Key { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
	}

	public sealed class Catalog
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public ushort[] ValidAttributes { get; set; } = new ushort[0];
		public CatalogEntry[] CatalogEntries { get; set; } = new CatalogEntry[0];
	}
}
