/*
 * Reads attribute definitions and catalogs from the data service, and tolerance limits from a
 * raw-data settings file, then converts the REST types to domain types. The repository hands
 * itself to the settings location as the raw-data client factory, so the raw-data client it holds
 * is the one that loading limits goes through. The repository owns both injected clients and
 * disposes those that are disposable.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location;

using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.EntityAttributes;
using DataService.Rest;
using RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration
{
	public sealed class WebServiceConfigurationRepository : IConfigurationRepository, IRawDataServiceRestClientFactory
	{
		public WebServiceConfigurationRepository(
				IInternalDataServiceRestClient dataServiceRestClient,
				IInternalRawDataServiceRestClient rawDataServiceRestClient)
		{
			_DataServiceRestClient = dataServiceRestClient ?? throw new ArgumentNullException(nameof(dataServiceRestClient));
			_RawDataServiceRestClient = rawDataServiceRestClient ?? throw new ArgumentNullException(nameof(rawDataServiceRestClient));
		}

		/// <summary>
		/// Plain attribute definitions keep their key and description and get a converted data
		/// type. Catalog attribute definitions keep the catalog reference instead of a data type.
		/// Any other subtype, and a null definition, raise an exception.
		/// </summary>
		private static Common.Domain.Immutable.Core.Configuration.AttributeDefinition Convert(AbstractAttributeDefinition abstractDefinition, Entity entity)
		{
			if (abstractDefinition == null)
				throw new ArgumentNullException(nameof(abstractDefinition));

			switch (abstractDefinition)
			{
				case Api.DataService.Rest.AttributeDefinition definition:
					return new Common.Domain.Immutable.Core.Configuration.AttributeDefinition(definition.Key, definition.Description, entity, Convert(definition.Type));
				case CatalogAttributeDefinition definition:
					return new Common.Domain.Immutable.Core.Configuration.AttributeDefinition(definition.Key, definition.Description, entity, definition.Catalog);
				default:
					throw new ArgumentException(abstractDefinition.GetType().Name + " is no supported type", nameof(abstractDefinition));
			}
		}

		/// <summary>
		/// Only the four listed REST types have a domain equivalent; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static AttributeDataType Convert(AttributeType type)
		{
			switch (type)
			{
				case AttributeType.AlphaNumeric:
					return AttributeDataType.AlphaNumeric;

				case AttributeType.Integer:
					return AttributeDataType.Integer;

				case AttributeType.Float:
					return AttributeDataType.Float;

				case AttributeType.DateTime:
					return AttributeDataType.DateTime;

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, $"{type} is not valid");
			}
		}

		private static Common.Domain.Immutable.Core.Configuration.Catalog Convert(Api.DataService.Rest.Catalog catalog,
			Api.DataService.Rest.Configuration configuration)
		{
			if (catalog == null)
				throw new ArgumentNullException(nameof(catalog));

			if (configuration == null)
				throw new ArgumentNullException(nameof(configuration));

			return new Common.Domain.Immutable.Core.Configuration.Catalog(catalog.Uuid,
				catalog.Name,
				catalog.ValidAttributes.ToImmutableHashSet(),
				catalog.CatalogEntries.ToImmutableDictionary(e => e.Key,
					e => e.Attributes.ToDomainAttributeCollection(configuration)));
		}

		/// <summary>
		/// This is an explicit implementation, reachable only through the factory interface. This
		/// repository is handed to the RawDataConfigurationLocation created in
		/// GetLimitsConfigurationAsync as its factory.
		/// </summary>
		IInternalRawDataServiceRestClient IRawDataServiceRestClientFactory.GetRawDataServiceRestClient()
		{
			return _RawDataServiceRestClient;
		}

		public async Task<LimitsConfiguration> GetLimitsConfigurationAsync(CancellationToken cancellationToken = default)
		{
			// A fresh storage with a single location is built on each call, and it reads the
			// settings file as JSON text.
			var store = new ConfigurationStorage();
			store.AddLocation(new RawDataConfigurationLocation(this, ToleranceLimitsFileName, new ConfigurationFramework.StreamConverters.TextJsonStreamConverter()));
			var (success, limits) = await store.TryLoadConfigurationAsync<ToleranceLimitsConfiguration>(null).ConfigureAwait(false);
			// When no configuration is loaded, the shared default limits are returned instead of
			// null.
			if (limits == null)
				return DefaultConfigurationRepository.DefaultLimitsConfiguration;

			return RestDomainConverter.ToDomainLimitsConfiguration(limits);
		}

		public async Task<AttributesConfiguration> GetAttributesConfigurationAsync(CancellationToken cancellationToken = default)
		{
			// The configuration is fetched first because the catalog conversion below needs it.
			// Both requests receive the cancellation token.
			var configuration = await _DataServiceRestClient.GetConfiguration(cancellationToken)
				.ConfigureAwait(false);

			var catalogs = await _DataServiceRestClient.GetAllCatalogs(cancellationToken)
				.ConfigureAwait(false);

			// Each REST attribute group is tagged with its entity, and the five groups are
			// flattened into one sequence. Select and SelectMany are lazy, so the conversions, and
			// any exception they throw, happen only when the sequences are enumerated.
			var attributeDefinitions =
				new[]
				{
					configuration.PartAttributes.Select(a => Convert(a, Entity.Part)),
					configuration.CharacteristicAttributes.Select(a => Convert(a, Entity.Characteristic)),
					configuration.MeasurementAttributes.Select(a => Convert(a, Entity.Measurement)),
					configuration.ValueAttributes.Select(a => Convert(a, Entity.Value)),
					configuration.CatalogAttributes.Select(a => Convert(a, Entity.Catalog))
				}
					.SelectMany(d => d);

			var catalogDefinitions = catalogs.Select(c => Convert(c, configuration));

			return new AttributesConfiguration(attributeDefinitions, catalogDefinitions);
		}

		/// <summary>
		/// Disposes each injected client only if it implements IDisposable.
		/// </summary>
		public void Dispose()
		{
			(_RawDataServiceRestClient as IDisposable)?.Dispose();
			(_DataServiceRestClient as IDisposable)?.Dispose();
		}

		private const string ToleranceLimitsFileName = "ToleranceLimits.settings";

		private readonly IInternalDataServiceRestClient _DataServiceRestClient;
		private readonly IInternalRawDataServiceRestClient _RawDataServiceRestClient;
	}
}
