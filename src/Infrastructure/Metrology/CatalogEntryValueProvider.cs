/*
 * Looks up a single cell of a catalog: the catalog is chosen by its UUID from the attributes
 * configuration, the row by entry key and the column by attribute key. An unknown catalog or entry
 * yields null rather than an exception.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Metrology
{
   public class CatalogEntryValueProvider : ICatalogEntryValueProvider
	{
		#region Members

		private readonly AttributesConfiguration _AttributesConfiguration;

		#endregion
		#region Lifetime

		/// <summary>
		/// The configuration is required here because every lookup depends on it.
		/// </summary>
		public CatalogEntryValueProvider(AttributesConfiguration attributesConfiguration)
		{
			_AttributesConfiguration = attributesConfiguration ?? throw new ArgumentNullException(nameof(attributesConfiguration));
		}

		#endregion
		#region ICatalogEntryValueProvider

		public object GetCatalogEntryAttributeValue(Guid catalogUuid, short catalogEntryKey, ushort catalogColumnKey)
		{
			var catalogDefinition = _AttributesConfiguration.GetCatalogDefinition(catalogUuid);
			if (catalogDefinition == null)
			{
				return null;
			}

			if (!catalogDefinition.Entries.TryGetValue(catalogEntryKey, out var entryAttributeCollection))
			{
				return null;
			}

			return entryAttributeCollection.GetValue(catalogColumnKey);
		}

		#endregion
	}
}
