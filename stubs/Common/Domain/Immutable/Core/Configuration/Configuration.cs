// Stand-in replacement for the configuration domain of the outside common domain library.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration
{
	public sealed class LimitsConfiguration
	{
	}

	/// <summary>
	/// Each spelling pair names one data type, so every switch reaches the case meant for it.
	/// </summary>
	public enum AttributeDataType
	{
		Text,
		String = Text,
		Integer,
		Float,
		Double = Float,
		Datetime,
		DateTime = Datetime,
		Catalog,
		CatalogEntry = Catalog
	}

	/// <summary>
	/// Definition of an attribute of one entity kind; catalog attributes name their catalog.
	/// </summary>
	public sealed class AttributeDefinition : IEquatable<AttributeDefinition>
	{
		public AttributeDefinition( ushort key, string name, Entity entity, AttributeDataType type )
		{
			Key = key;
			DisplayName = name ?? string.Empty;
			Entity = entity;
			Type = type;
		}

		public AttributeDefinition( ushort key, string name, Entity entity, Guid catalogUuid )
			: this( key, name, entity, AttributeDataType.Catalog )
		{
			CatalogUuid = catalogUuid;
		}

		public ushort Key { get; }
		public string DisplayName { get; }
		public Entity Entity { get; }
		public AttributeDataType Type { get; }
		public Guid CatalogUuid { get; }

		public bool Equals( AttributeDefinition other ) =>
			other != null && Key == other.Key && DisplayName == other.DisplayName && Entity == other.Entity && Type == other.Type && CatalogUuid == other.CatalogUuid;

		public override bool Equals( object obj ) => Equals( obj as AttributeDefinition );
		public override int GetHashCode() => HashCode.Combine( Key, Entity, Type, CatalogUuid );
	}

	/// <summary>
	/// A catalog: the attribute keys of its columns and its entries by entry key.
	/// </summary>
	public sealed class Catalog : IEquatable<Catalog>
	{
		public Catalog( Guid uuid, string name, IImmutableSet<ushort> attributeKeys, IImmutableDictionary<short, EntityAttributeCollection> entries )
		{
			Uuid = uuid;
			DisplayName = name ?? string.Empty;
			AttributeKeys = attributeKeys ?? throw new ArgumentNullException( nameof( attributeKeys ) );
			Entries = entries ?? throw new ArgumentNullException( nameof( entries ) );
		}

		public Guid Uuid { get; }
		public string DisplayName { get; }
		public IImmutableSet<ushort> AttributeKeys { get; }
		public IImmutableDictionary<short, EntityAttributeCollection> Entries { get; }

		public bool Equals( Catalog other ) =>
			other != null && Uuid == other.Uuid && DisplayName == other.DisplayName && AttributeKeys.SetEquals( other.AttributeKeys ) &&
			Entries.Count == other.Entries.Count && Entries.All( e => other.Entries.TryGetValue( e.Key, out var o ) && e.Value.Equals( o ) );

		public override bool Equals( object obj ) => Equals( obj as Catalog );
		public override int GetHashCode() => HashCode.Combine( Uuid, Entries.Count );
	}

	/// <summary>
	/// The attribute definitions of every entity kind and the catalogs they refer to.
	/// </summary>
	public sealed class AttributesConfiguration
	{
		public AttributesConfiguration( IEnumerable<AttributeDefinition> attributeDefinitions, IEnumerable<Catalog> catalogDefinitions )
		{
			AttributeDefinitions = ( attributeDefinitions ?? throw new ArgumentNullException( nameof( attributeDefinitions ) ) ).ToImmutableList();
			CatalogDefinitions = ( catalogDefinitions ?? throw new ArgumentNullException( nameof( catalogDefinitions ) ) ).ToImmutableList();
		}

		public IImmutableList<AttributeDefinition> AttributeDefinitions { get; }
		public IImmutableList<Catalog> CatalogDefinitions { get; }

		/// <summary>Equal when both hold equal definitions and catalogs in the same order.</summary>
		public static IEqualityComparer<AttributesConfiguration> EqualityComparer { get; } = new ContentComparer();

		sealed class ContentComparer : IEqualityComparer<AttributesConfiguration>
		{
			public bool Equals( AttributesConfiguration x, AttributesConfiguration y ) =>
				ReferenceEquals( x, y ) || x != null && y != null && x.AttributeDefinitions.SequenceEqual( y.AttributeDefinitions ) && x.CatalogDefinitions.SequenceEqual( y.CatalogDefinitions );

			public int GetHashCode( AttributesConfiguration obj ) => obj == null ? 0 : HashCode.Combine( obj.AttributeDefinitions.Count, obj.CatalogDefinitions.Count );
		}
	}

	public interface IConfigurationRepository : IDisposable
	{
		Task<LimitsConfiguration> GetLimitsConfigurationAsync( CancellationToken cancellationToken = default );
		Task<AttributesConfiguration> GetAttributesConfigurationAsync( CancellationToken cancellationToken = default );
	}
}
