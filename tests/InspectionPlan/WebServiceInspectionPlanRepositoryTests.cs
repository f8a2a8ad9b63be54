/*
 * Compares the repository that reads the inspection plan through the REST client with the
 * in-memory sample repository on the same data. The data are fed to a ServerFixture, and both
 * answers must agree for parts and characteristics by UUID, by path and by depth, and for
 * characteristics filtered by attribute conditions and name. The data are Nested plus two double
 * attribute definitions for the tolerances, so that these attributes are kept on the way. xUnit
 * builds the class once per test, so each test gets its own fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;
using AttributeDefinition = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration.AttributeDefinition;
using InspectionPlanItem = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.InspectionPlan
{
	/// <summary>The web service repository over the stand-in, checked against the sample repository on the same data.</summary>
	public class WebServiceInspectionPlanRepositoryTests : IDisposable
	{
		/// <summary>
		/// One fixture per test instance; Dispose releases it after the test.
		/// </summary>
		private readonly ServerFixture _Fixture = new ServerFixture();
		private readonly SampleDataSet _Data;

		/// <summary>
		/// The nested inspection plan of the service tests; its configuration also defines the
		/// tolerance attributes.
		/// </summary>
		public WebServiceInspectionPlanRepositoryTests()
		{
			var builder = InspectionPlanServiceTests.Nested.ToBuilder();
			// Concat keeps the existing definitions and appends lower and upper deviation as
			// double characteristic attributes; the catalog definitions are passed on unchanged.
			builder.AttributesConfiguration = new AttributesConfiguration( builder.AttributesConfiguration.AttributeDefinitions.Concat( new[]
			{
				new AttributeDefinition( EntityAttribute.CharacteristicLowerDeviation, "Lower tolerance", Entity.Characteristic, AttributeDataType.Double ),
				new AttributeDefinition( EntityAttribute.CharacteristicUpperDeviation, "Upper tolerance", Entity.Characteristic, AttributeDataType.Double )
			} ), builder.AttributesConfiguration.CatalogDefinitions );
			_Data = builder.ToImmutable();
		}

		public void Dispose() => _Fixture.Dispose();

		private async Task<(WebServiceInspectionPlanRepository Web, SampleInspectionPlanRepository Sample)> Repositories()
		{
			// Feed writes _Data to the fixture and returns a session whose REST client the web
			// repository reads through.
			var session = await StandInData.Feed( _Fixture, _Data );
			// Both repositories see the same _Data, so any difference in their answers comes from
			// the REST path and its conversion.
			return (new WebServiceInspectionPlanRepository( session.DataServiceRestClient ), new SampleInspectionPlanRepository( _Data.InspectionPlanItems, _Data.AttributesConfiguration ));
		}

		private InspectionPlanItem Item( string name ) => _Data.InspectionPlanItems.Single( i => i.Name == name );

		/// <summary>
		/// Path queries are compared after ordering by path text, so the test doesn't depend on the
		/// order either repository returns.
		/// </summary>
		private static IEnumerable<InspectionPlanItem> Sorted( IEnumerable<InspectionPlanItem> items ) => items.OrderBy( i => i.Path.ToString() );

		[Fact]
		public async Task PartsAndCharacteristics_ByUuidPathAndDepth_WithConvertedAttributes()
		{
			var (web, sample) = await Repositories();
			var partY = Item( "Part Y" );
			var sub = Item( "Sub" );
			var deep = Item( "Deep" );
			// Mixes two parts with an unknown UUID and a characteristic's UUID; both repositories
			// must drop the same entries.
			var partUuids = new[] { sub.Uuid, Guid.NewGuid(), partY.Uuid, deep.Uuid };
			// Part Y's UUID is appended so that both repositories must also drop a part from a
			// characteristic lookup.
			var characteristicUuids = _Data.InspectionPlanItems.Where( i => i.Type == InspectionPlanEntity.Characteristic ).Select( i => i.Uuid ).Append( partY.Uuid ).ToList();

			Assert.Equal( await sample.GetPartAsync( sub.Uuid, true ), await web.GetPartAsync( sub.Uuid, true ) );
			// Deep is a characteristic, so asking for it as a part gives null.
			Assert.Null( await web.GetPartAsync( deep.Uuid, true ) );
			// The item read through the web must equal the one in _Data, attributes included.
			Assert.Equal( sub, await web.GetPartAsync( sub.Path, true ) );
			// A path under Sub to a part that doesn't exist gives null.
			Assert.Null( await web.GetPartAsync( PathInformation.Combine( sub.Path, PathElement.Part( "None" ) ), true ) );
			Assert.Equal( await sample.GetPartsAsync( partUuids, true ), await web.GetPartsAsync( partUuids, true ) );
			// The int literals are converted to ushort by the foreach; depths 0, 1 and 2 add Part
			// Y, then Sub, then Leaf.
			foreach( ushort depth in new[] { 0, 1, 2 } )
				Assert.Equal( Sorted( await sample.GetPartsAsync( partY.Path, depth, true ) ), Sorted( await web.GetPartsAsync( partY.Path, depth, true ) ) );

			var read = await web.GetCharacteristicAsync( deep.Uuid, true );
			Assert.Equal( deep, read );
			// Deep was created with -1 as its lower limit, and it comes back as a double attribute
			// thanks to the definitions added in the constructor.
			Assert.Equal( -1.0, read.EntityAttributes.GetAttribute( EntityAttribute.CharacteristicLowerDeviation ).GetDoubleValue() );
			// With attributes not requested, the item is returned with an empty attribute list.
			Assert.Empty( ( await web.GetCharacteristicAsync( deep.Uuid, false ) ).EntityAttributes );
			Assert.Equal( await sample.GetCharacteristicsAsync( characteristicUuids, true ), await web.GetCharacteristicsAsync( characteristicUuids, true ) );
			Assert.Equal( Sorted( await sample.GetCharacteristicsAsync( partY.Path, 1, true ) ), Sorted( await web.GetCharacteristicsAsync( partY.Path, 1, true ) ) );
			// At depth 1 from Sub, the only characteristic is Deep.
			Assert.Equal( new[] { deep }, await web.GetCharacteristicsAsync( sub.Path, 1, true ) );
		}

		[Fact]
		public async Task PartsService_ReadsTheRootAndThenTheTreeOfAPartTwoLevelsDeep()
		{
			var session = await StandInData.Feed( _Fixture, _Data );
			// The using declaration disposes the service when the test ends.
			using var service = new InspectionPlanPartsServiceFactory().CreateInspectionPlanService( session );

			await service.ReadPartAndChildrenAsync( PathInformation.Root );
			// Part Y is already loaded by the root read above, so the tree read of Sub adds Sub
			// and Leaf.
			await service.ReadTreeAsync( Item( "Sub" ).Path );

			Assert.Equal( new[] { "", "Leaf", "Part X", "Part Y", "Part Z", "Sub" }, service.InspectionPlanItems.Select( i => i.Name ).OrderBy( n => n ) );
		}

		[Fact]
		public async Task CharacteristicsOfAPart_FilteredByAttributeConditionsAndName()
		{
			var (web, sample) = await Repositories();
			var partY = Item( "Part Y" ).Path;
			var abbreviation = new AttributeFilterConditions( new[] { new AttributeFilterCondition( EntityAttribute.CharacteristicAbbreviation, Operation.Equal, "filtertest" ) } );
			// Adds a second condition to the abbreviation one, so the result keeps only items that
			// meet both.
			var narrow = new AttributeFilterConditions( abbreviation.Append( new AttributeFilterCondition( EntityAttribute.CharacteristicUpperDeviation, Operation.LessThan, "0.7" ) ) );

			foreach( var (filter, name) in new[] { (abbreviation, "*b"), (narrow, ""), (AttributeFilterConditions.Empty, "characteristic ?") } )
			{
				var expected = Sorted( await sample.GetCharacteristicsAsync( partY, filter, name, 1, true ) ).ToList();
				// Every case must match something, so that an empty answer from both repositories
				// could not pass as agreement.
				Assert.NotEmpty( expected );
				Assert.Equal( expected, Sorted( await web.GetCharacteristicsAsync( partY, filter, name, 1, true ) ) );
			}

			// Without attributes asked for, the conditions still see them; the items come back without.
			var matching = Sorted( await sample.GetCharacteristicsAsync( partY, abbreviation, "", 1, true ) ).ToList();
			var read = Sorted( await web.GetCharacteristicsAsync( partY, abbreviation, "", 1, false ) ).ToList();
			Assert.NotEmpty( matching );
			// Compares UUIDs only, since the web items carry no attributes while the expected ones
			// do.
			Assert.Equal( matching.Select( i => i.Uuid ), read.Select( i => i.Uuid ) );
			Assert.All( read, i => Assert.Empty( i.EntityAttributes ) );
		}
	}
}
