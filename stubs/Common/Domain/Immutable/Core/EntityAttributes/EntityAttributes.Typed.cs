// Stand-in replacement for the entity attributes of the outside common domain library: the integer
// and catalog entry getters.
namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes
{
	public sealed partial class EntityAttribute
	{
		/// <summary>The value of an integer attribute; null for any other type.</summary>
		public int? GetIntegerValue() => Type == EntityAttributeType.Integer ? (int)_Value : (int?)null;

		/// <summary>The entry index of a catalog attribute; null for any other type.</summary>
		public int? GetCatalogEntryIndex() => Type == EntityAttributeType.CatalogEntryIndex ? (int)_Value : (int?)null;
	}

	public sealed partial class EntityAttributeCollection
	{
		public int? GetCatalogEntryIndex( ushort key ) => GetAttribute( key )?.GetCatalogEntryIndex();
	}
}
