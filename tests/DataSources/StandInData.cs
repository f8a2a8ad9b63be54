/*
 * Loads a sample data set into the fixture's server in the server's REST shapes, then opens a web
 * service session on it. Attribute definitions are split by entity and written as the server
 * configuration. Catalogs follow, then the non-root parts and characteristics, then the
 * measurements with their values, so the web service repositories read the same data the sample
 * repositories serve.
 */
using System.Linq;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.EntityAttributes;
using AttributeDefinition = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AttributeDefinition;
using ConfigurationConverter = Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration.RestDomainConverter;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources
{
	using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

	/// <summary>Stores a data set on the data server stand-in as the data service keeps it, and opens a session there.</summary>
	internal static class StandInData
	{
		public static async Task<IWebServiceDataSourceSession> Feed( ServerFixture fixture, SampleDataSet dataSet )
		{
			var server = fixture.Server;
			var configuration = dataSet.AttributesConfiguration;
			// Catalog attributes are cast to AttributeDefinition, so every catalog-entity
			// definition must have a non-catalog data type; a catalog-typed one would make the
			// cast throw.
			server.SetConfiguration( new Configuration
			{
				PartAttributes = Definitions( configuration, Entity.Part ),
				CharacteristicAttributes = Definitions( configuration, Entity.Characteristic ),
				MeasurementAttributes = Definitions( configuration, Entity.Measurement ),
				ValueAttributes = Definitions( configuration, Entity.Value ),
				CatalogAttributes = Definitions( configuration, Entity.Catalog ).Cast<AttributeDefinition>().ToArray()
			} );
			server.AddCatalogs( configuration.CatalogDefinitions.Select( ConfigurationConverter.ToRestCatalog ).ToArray() );

			// The root item is left out. Only parts and characteristics are sent, and items of any
			// other type are dropped.
			var items = dataSet.InspectionPlanItems.Where( i => !i.Path.IsRoot ).ToList();
			server.AddParts( items.Where( i => i.Type == InspectionPlanEntity.Part )
				.Select( i => new InspectionPlanPart { Uuid = i.Uuid, Path = i.Path, Attributes = i.EntityAttributes.ToRestAttributes().ToArray() } ).ToArray() );
			server.AddCharacteristics( items.Where( i => i.Type == InspectionPlanEntity.Characteristic )
				.Select( i => new InspectionPlanCharacteristic { Uuid = i.Uuid, Path = i.Path, Attributes = i.EntityAttributes.ToRestAttributes().ToArray() } ).ToArray() );
			// Each value becomes a characteristic entry keyed by its characteristic UUID, holding
			// the measured value and its attributes.
			server.AddMeasurements( dataSet.Measurements.Select( m => new DataMeasurement
			{
				Uuid = m.Uuid, PartUuid = m.PartUuid, Created = m.Created, LastModified = m.LastModified,
				Attributes = m.Attributes.ToRestAttributes().ToArray(),
				Characteristics = m.Values.Select( v => new DataCharacteristic
				{
					Uuid = v.CharacteristicUuid, Value = new DataValue { MeasuredValue = v.Value, Attributes = v.Attributes.ToRestAttributes().ToArray() }
				} ).ToArray()
			} ).ToArray() );

			// The session opens only after all the data is stored; the fixture's source is a web
			// service source, so the cast holds.
			return (IWebServiceDataSourceSession)await fixture.Session();
		}

		/// <summary>
		/// Catalog-typed definitions become catalog definitions that point at their catalog UUID.
		/// Integer, Float and DateTime keep their type, and every other type becomes Text.
		/// </summary>
		private static AbstractAttributeDefinition[] Definitions( AttributesConfiguration configuration, Entity entity ) =>
			configuration.AttributeDefinitions.Where( d => d.Entity == entity ).Select( d => d.Type == AttributeDataType.Catalog
				? (AbstractAttributeDefinition)new CatalogAttributeDefinition { Key = d.Key, Description = d.DisplayName, Catalog = d.CatalogUuid }
				: new AttributeDefinition
				{
					Key = d.Key, Description = d.DisplayName,
					Type = d.Type == AttributeDataType.Integer ? AttributeType.Integer : d.Type == AttributeDataType.Float ? AttributeType.Float
						: d.Type == AttributeDataType.DateTime ? AttributeType.DateTime : AttributeType.Text
				} ).ToArray();
	}
}
