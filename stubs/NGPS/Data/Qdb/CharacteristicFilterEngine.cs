// Stand-in replacement for the inspection plan filter engine of the outside quality database
// library: catalogs, attribute value parsing, filter entities and the attribute and name filter.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using SpecialOperation = global::DataService.Rest.SpecialOperation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>Catalogs by uuid.</summary>
	public sealed class CatalogCollection
	{
		readonly ImmutableDictionary<Guid, Catalog> _Catalogs;

		public CatalogCollection( IEnumerable<Catalog> catalogs )
		{
			_Catalogs = ( catalogs ?? throw new ArgumentNullException( nameof( catalogs ) ) ).ToImmutableDictionary( c => c.Uuid );
		}

		public Catalog this[ Guid uuid ] => _Catalogs.GetValueOrDefault( uuid );
	}

	public static class AttributeDefinitionExtensions
	{
		/// <summary>
		/// Reads the attribute's raw value as the definition's type; a catalog attribute yields its
		/// catalog entry. Null when the value is missing or cannot be read as that type.
		/// </summary>
		public static object GetParsedAttributeValue( this AbstractAttributeDefinition definition, CatalogCollection catalogs, Attribute attribute )
		{
			if( definition == null ) throw new ArgumentNullException( nameof( definition ) );
			if( catalogs == null ) throw new ArgumentNullException( nameof( catalogs ) );
			var raw = attribute?.RawValue;
			if( raw == null )
				return null;

			try
			{
				switch( definition )
				{
					case CatalogAttributeDefinition catalogDefinition:
						var index = Convert.ToInt16( raw, CultureInfo.InvariantCulture );
						return catalogs[ catalogDefinition.Catalog ]?.CatalogEntries.FirstOrDefault( e => e.Key == index );
					case AttributeDefinition attributeDefinition:
						switch( attributeDefinition.Type )
						{
							case AttributeType.Integer: return Convert.ToInt32( raw, CultureInfo.InvariantCulture );
							case AttributeType.Float: return Convert.ToDouble( raw, CultureInfo.InvariantCulture );
							case AttributeType.Datetime:
								return raw is DateTimeOffset || raw is DateTime ? raw : DateTimeOffset.Parse( Convert.ToString( raw, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
							default: return Convert.ToString( raw, CultureInfo.InvariantCulture );
						}
					default:
						throw new ArgumentException( "Unknown attribute definition type", nameof( definition ) );
				}
			}
			catch( Exception e ) when( e is FormatException || e is InvalidCastException || e is OverflowException )
			{
				return null;
			}
		}
	}

	/// <summary>
	/// An inspection plan entity as the filter sees it: path, kind and parsed attribute values (the
	/// filter reads nothing else of what the caller passes).
	/// </summary>
	public sealed class SimpleInspectionPlanEntity
	{
		public SimpleInspectionPlanEntity( Guid uuid, int version, DateTime timestamp, string comment, PathInformation path, InspectionPlanEntity type, IDictionary<ushort, object> attributes )
		{
			Path = path ?? throw new ArgumentNullException( nameof( path ) );
			Type = type;
			Attributes = ( attributes ?? throw new ArgumentNullException( nameof( attributes ) ) ).ToImmutableDictionary();
		}

		public PathInformation Path { get; }
		public InspectionPlanEntity Type { get; }
		public IImmutableDictionary<ushort, object> Attributes { get; }
	}
}

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
	/// <summary>A condition on the attribute of a definition: an operation with a value, or a special operation.</summary>
	public sealed class AttributeConditionDescription
	{
		public AttributeConditionDescription( AbstractAttributeDefinition definition, Operation operation, string value )
		{
			Definition = definition ?? throw new ArgumentNullException( nameof( definition ) );
			Operation = operation;
			Value = value;
			SpecialOperation = SpecialOperation.None;
		}

		public AttributeConditionDescription( AbstractAttributeDefinition definition, SpecialOperation specialOperation )
		{
			Definition = definition ?? throw new ArgumentNullException( nameof( definition ) );
			SpecialOperation = specialOperation;
		}

		public AbstractAttributeDefinition Definition { get; }
		public Operation Operation { get; }
		public string Value { get; }
		public SpecialOperation SpecialOperation { get; }

		/// <summary>
		/// A catalog entry matches on its key or on any of its column values; ordering operations
		/// compare the entry key.
		/// </summary>
		public bool IsMatch( object parsedValue )
		{
			if( !( parsedValue is CatalogEntry entry ) || SpecialOperation != SpecialOperation.None )
				return Matches( parsedValue, Operation );

			if( Operation == Operation.Equal || Operation == Operation.NotEqual )
			{
				var equal = Matches( entry.Key, Operation.Equal ) || entry.Attributes.Any( a => Matches( a.RawValue, Operation.Equal ) );
				return Operation == Operation.Equal ? equal : !equal;
			}

			return Matches( entry.Key, Operation );
		}

		bool Matches( object value, Operation operation ) => SpecialOperation == SpecialOperation.None
			? new AttributeFilterCondition( Definition.Key, operation, Value ).IsMatch( value )
			: new AttributeFilterCondition( Definition.Key, SpecialOperation ).IsMatch( value );
	}

	/// <summary>
	/// Characteristic filter: a characteristic matches when its name matches the name filter
	/// (part of the name, ignoring case; * and ? as wildcards) and every criterion holds.
	/// Matching runs between <see cref="BeginFilterOperation"/> and <see cref="EndFilterOperation"/>.
	/// </summary>
	public sealed class Filter
	{
		Regex _NamePattern;

		public AttributeConditionDescription[] CharacteristicCriterias { get; set; } = new AttributeConditionDescription[0];
		public string CharacteristicName { get; set; } = string.Empty;

		public void BeginFilterOperation()
		{
			var name = CharacteristicName ?? string.Empty;
			var pattern = name.IndexOfAny( new[] { '*', '?' } ) >= 0
				? "^" + Regex.Escape( name ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$"
				: Regex.Escape( name );
			_NamePattern = new Regex( pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
		}

		public void EndFilterOperation()
		{
			_NamePattern = null;
		}

		public bool IsDirectMatch( SimpleInspectionPlanEntity entity )
		{
			if( entity == null ) throw new ArgumentNullException( nameof( entity ) );
			if( _NamePattern == null ) throw new InvalidOperationException( "BeginFilterOperation must be called before matching." );
			if( entity.Type != InspectionPlanEntity.Characteristic )
				return false;

			return _NamePattern.IsMatch( entity.Path.LastElement?.Value ?? string.Empty ) &&
			       ( CharacteristicCriterias ?? new AttributeConditionDescription[0] ).All( c => c.IsMatch( entity.Attributes.GetValueOrDefault( c.Definition.Key ) ) );
		}
	}
}
