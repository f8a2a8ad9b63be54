/*
 * Reads attribute values from one entity's attribute collection, and resolves catalog-backed
 * attributes to the value in a given column of the catalog entry they reference. A catalog lookup
 * goes from the stored entry index to the attribute definition, and from there to its catalog
 * definition in the optional configuration. If any link is missing, the result is null.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Metrology
{
	public class AttributeValueProvider : IAttributeValueProvider
	{
		#region Members

		private readonly EntityAttributeCollection _AttributeCollection;
		private readonly AttributesConfiguration _AttributesConfiguration;

		#endregion
		#region Lifetime

		/// <summary>
		/// The collection is required. The configuration may be null, in which case every
		/// catalog-entry lookup returns null.
		/// </summary>
		public AttributeValueProvider(EntityAttributeCollection attributeCollection, AttributesConfiguration attributesConfiguration = null)
		{
			_AttributeCollection = attributeCollection ?? throw new ArgumentNullException(nameof(attributeCollection));
			_AttributesConfiguration = attributesConfiguration;
		}

		#endregion
		#region IAttributeValueProvider Members

		public object GetAttributeValue(ushort attributeKey)
		{
			return _AttributeCollection.GetValue(attributeKey);
		}

		public object GetCatalogEntryAttributeValue(ushort attributeKey, ushort catalogColumnKey)
		{
			// A null index means the attribute holds no catalog reference, so there is nothing to
			// resolve.
			var catalogEntryIndex = _AttributeCollection.GetCatalogEntryIndex(attributeKey);
			if (catalogEntryIndex == null)
			{
				return null;
			}

			var attributeDefinition = _AttributesConfiguration?.GetAttributeDefinition(attributeKey);
			if (attributeDefinition == null)
			{
				return null;
			}

			var catalogDefinition = _AttributesConfiguration?.GetCatalogDefinition(attributeDefinition.CatalogUuid);
			if (catalogDefinition == null)
			{
				return null;
			}

			// The index is cast to short because the catalog's entries are looked up by a short
			// key.
			if(catalogDefinition.Entries.TryGetValue((short)catalogEntryIndex.Value, out var entryAttributeCollection))
			{
				return entryAttributeCollection.GetValue(catalogColumnKey);
			}

			return null;
		}

		#endregion
	}
}
