/*
 * Converts tolerance-limit settings and catalogs between the REST data service types and the
 * immutable domain types, in both directions. Each method has a matching inverse. A limits
 * configuration is built from four range definitions, and each is converted on its own. Catalogs
 * pass the attributes of their entries through the attribute conversions. A null input yields null
 * rather than an exception.
 */
using System.Collections.Immutable;
using System.Linq;

using Common;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.EntityAttributes;
using EntityAttributeCollection = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes.EntityAttributeCollection;
using DomainCatalog = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration.Catalog;

using CatalogEntry = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogEntry;

using RestCatalog = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Catalog;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration
{
	public static class RestDomainConverter
	{
		/// <summary>
		/// Maps REST limits to a range definition. The tolerance-usage percentage becomes a
		/// fraction only when AutoLimit is set; otherwise the proportion is null.
		/// </summary>
		public static RangeDefinition ToDomainRangeDefinition(ToleranceLimits limits)
		{
			if (limits == null)
				return null;

			var wellKnownLimitKey = limits.WellKnownLimitKey;
			var order = limits.Order;
			// Example: AutoLimit true with a usage of 80 gives 0.8. AutoLimit false gives null,
			// whatever the usage value is.
			var proportionOfToleranceRange = limits.AutoLimit ? (double?)(limits.AutoLimitToleranceUsage / 100.0) : null;
			var customName = limits.CustomName;

			return new RangeDefinition(wellKnownLimitKey, order, proportionOfToleranceRange, customName);
		}

		public static ToleranceLimits ToRestToleranceLimits(this RangeDefinition rangeDefinition)
		{
			if (rangeDefinition == null)
				return null;

			// A non-null proportion turns AutoLimit on and is scaled back to a percentage, so 0.8
			// becomes 80. A null proportion gives AutoLimit false and a usage of 100.0, because
			// null times 100 stays null and the fallback applies.
			var limits = new ToleranceLimits(rangeDefinition.LimitType, rangeDefinition.Order)
			{
				AutoLimit = rangeDefinition.ProportionOfToleranceRange != null,
				AutoLimitToleranceUsage = rangeDefinition.ProportionOfToleranceRange * 100 ?? 100.0,
				CustomName = rangeDefinition.CustomName
			};

			return limits;
		}

		public static LimitsConfiguration ToDomainLimitsConfiguration(ToleranceLimitsConfiguration limitsConfiguration)
		{
			if (limitsConfiguration == null)
				return null;

			return new LimitsConfigurationBuilder
			{
				WarningRangeDefinition = ToDomainRangeDefinition(limitsConfiguration.WarningLimits),
				ControlRangeDefinition = ToDomainRangeDefinition(limitsConfiguration.ControlLimits),
				ToleranceRangeDefinition = ToDomainRangeDefinition(limitsConfiguration.ToleranceLimits),
				ScrapRangeDefinition = ToDomainRangeDefinition(limitsConfiguration.ScrapLimits),
				YellowRangeMapping = limitsConfiguration.YellowRangeLimit,
				RedRangeMapping = limitsConfiguration.RedRangeLimit,
				ToleranceUsageCalculationRule = limitsConfiguration.ToleranceUsageMode
			}.ToImmutable();
		}

		public static ToleranceLimitsConfiguration ToRestToleranceLimitsConfiguration(this LimitsConfiguration limitsConfiguration)
		{
			if (limitsConfiguration == null)
				return null;

			// Range definitions that are not set become null REST limits, which mirrors the domain
			// conversion above.
			var warningLimits = ToRestToleranceLimits(limitsConfiguration.WarningRangeDefinition);
			var controlLimits = ToRestToleranceLimits(limitsConfiguration.ControlRangeDefinition);
			var toleranceLimits = ToRestToleranceLimits(limitsConfiguration.ToleranceRangeDefinition);
			var scrapLimits = ToRestToleranceLimits(limitsConfiguration.ScrapRangeDefinition);

			return new ToleranceLimitsConfiguration(warningLimits,
				controlLimits,
				toleranceLimits,
				scrapLimits)
			{
				YellowRangeLimit = limitsConfiguration.YellowRangeMapping,
				RedRangeLimit = limitsConfiguration.RedRangeMapping,
				ToleranceUsageMode = limitsConfiguration.ToleranceUsageCalculationRule
			};
		}

		/// <summary>
		/// Returns null when either argument is null. The configuration is passed to the conversion
		/// of each entry's attributes. ToImmutableDictionary throws if two entries share a key.
		/// </summary>
		public static DomainCatalog ToDomainCatalog(
			RestCatalog catalog,
			Api.DataService.Rest.Configuration configuration)
		{
			if (catalog == null)
				return null;

			if (configuration == null)
				return null;

			return new DomainCatalog(
				catalog.Uuid,
				catalog.Name,
				catalog.ValidAttributes.ToImmutableHashSet(),
				catalog.CatalogEntries.ToImmutableDictionary(e => e.Key,
				e => e.Attributes.ToDomainAttributeCollection(configuration)));
		}

		public static RestCatalog ToRestCatalog(DomainCatalog catalog)
		{
			if (catalog == null)
				return null;

			// DisplayName becomes the REST Name, and each dictionary entry is converted with
			// ToRestCatalogEntry.
			return new RestCatalog
			{
				Uuid = catalog.Uuid,
				Name = catalog.DisplayName,
				ValidAttributes = catalog.AttributeKeys.ToArray(),
				CatalogEntries = catalog.Entries
					.Select(pair => ToRestCatalogEntry(pair.Key, pair.Value))
					.ToArray()
			};
		}

		/// <summary>
		/// The domain key is narrowed to short for the REST entry. The attributes argument is
		/// dereferenced directly, so it must not be null.
		/// </summary>
		public static CatalogEntry ToRestCatalogEntry(
			int key,
			EntityAttributeCollection attributes)
		{
			return new CatalogEntry
			{
				Key = (short)key,
				Attributes = attributes.ToRestAttributes().ToArray()
			};
		}
	}
}
