/*
 * Tests the inspection plan service and the parts service host on the nested sample data. Parts
 * are looked up by UUID, by path and by depth. Characteristics are looked up by UUID and by their
 * part, narrowed by attribute conditions and a name pattern. The parts service loads items step by
 * step and raises Changed with the UUIDs each read added. Each test builds its own hosts from a
 * fresh session, so tests share only the immutable data sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.InspectionPlan
{
	public class InspectionPlanServiceTests
	{
		/// <summary>
		/// Static initialisers run in textual order, and WithNestedParts reads this field, so it
		/// must stay above Nested or ToBuilder would run on null.
		/// </summary>
		private static readonly SampleDataSet MeasuredValueStatus = SampleHosts.DataSet( "MeasuredValueStatus" );
		internal static readonly SampleDataSet Nested = WithNestedParts();

		/// <summary>The measured value status sample with parts Part Y/Sub/Leaf and a characteristic of Sub.</summary>
		private static SampleDataSet WithNestedParts()
		{
			var builder = MeasuredValueStatus.ToBuilder();
			// Single throws unless exactly one item is named Part Y, so a second Part Y in the
			// sample would fail the class initialiser and with it every test in the class.
			var sub = SampleDataFactory.CreatePart( "Sub", builder.InspectionPlanItems.Single( i => i.Name == "Part Y" ).Path );
			// Leaf is created under sub.Path, so sub must exist first; the web repository tests
			// later read the -1 given here back as Deep's lower deviation.
			builder.InspectionPlanItems.AddRange( new[] { sub, SampleDataFactory.CreatePart( "Leaf", sub.Path ), SampleDataFactory.CreateCharacteristic( sub, "Deep", "FilterTest", -1, 1 ) } );
			return builder.ToImmutable();
		}

		/// <summary>
		/// Builds a path of part elements only; for example, Part( "Part Y", "Sub" ) gives the path
		/// Part Y/Sub.
		/// </summary>
		private static PathInformation Part( params string[] names ) => new PathInformation( names.Select( PathElement.Part ).ToArray() );

		/// <summary>
		/// Sorts with the default string comparer, so the expected arrays are written
		/// alphabetically, with the root's empty name first.
		/// </summary>
		private static IEnumerable<string> Names( IEnumerable<Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem> items ) =>
			items.Select( i => i.Name ).OrderBy( n => n );

		private static AttributeFilterConditions Abbreviation( string value ) =>
			new AttributeFilterConditions( new[] { new AttributeFilterCondition( 2003, Operation.Equal, value ) } );

		[Fact]
		public async Task FindsPartsByUuidPathAndDepth()
		{
			var service = new SampleHosts( Nested ).InspectionPlan.Service;
			var sub = await service.GetPartAsync( Part( "Part Y", "Sub" ) );

			Assert.Equal( "Sub", ( await service.GetPartAsync( sub.Uuid ) ).Name );
			// A path that names no existing part yields null rather than an exception.
			Assert.Null( await service.GetPartAsync( Part( "Part W" ) ) );
			// An unknown UUID is dropped silently, so two UUIDs give one part.
			Assert.Equal( new[] { "Sub" }, Names( await service.GetPartsAsync( new[] { sub.Uuid, Guid.NewGuid() } ) ) );
			// Depth 0 returns only the part itself, depth 1 adds its direct children, and depth 5
			// reaches Leaf two levels down without failing on the unused depth.
			Assert.Equal( new[] { "Part Y" }, Names( await service.GetPartsAsync( Part( "Part Y" ), 0 ) ) );
			Assert.Equal( new[] { "Part Y", "Sub" }, Names( await service.GetPartsAsync( Part( "Part Y" ), 1 ) ) );
			Assert.Equal( new[] { "Leaf", "Part Y", "Sub" }, Names( await service.GetPartsAsync( Part( "Part Y" ), 5 ) ) );
			// From the root at depth 1 the result holds the root itself, whose name is "", and its
			// three top-level parts.
			Assert.Equal( new[] { "", "Part X", "Part Y", "Part Z" }, Names( await service.GetPartsAsync( PathInformation.Root, 1 ) ) );
		}

		[Fact]
		public async Task FindsCharacteristicsByUuidAndOfAPartFilteredByAttributesAndName()
		{
			var service = new SampleHosts( Nested ).InspectionPlan.Service;
			var partY = await service.GetPartAsync( Part( "Part Y" ) );
			var partX = await service.GetPartAsync( Part( "Part X" ) );
			// Deep belongs to Sub, not to Part Y, so reading by the part's UUID returns only its
			// direct characteristics A and B.
			var ofY = await service.GetCharacteristicsAsync( partY.Uuid );

			Assert.Equal( new[] { "Characteristic A", "Characteristic B" }, Names( ofY ) );
			Assert.Equal( ofY.First(), await service.GetCharacteristicAsync( ofY.First().Uuid ) );
			// A part's UUID gives null from the characteristic lookup rather than the part.
			Assert.Null( await service.GetCharacteristicAsync( partY.Uuid ) );
			// Part X's UUID is not a characteristic, so three UUIDs yield two items.
			Assert.Equal( 2, ( await service.GetCharacteristicsAsync( ofY.Select( c => c.Uuid ).Append( partX.Uuid ) ) ).Count );
			// The lower-case "filtertest" still matches both characteristics, and an empty name
			// pattern filters nothing out.
			Assert.Equal( 2, ( await service.GetCharacteristicsAsync( partY.Uuid, Abbreviation( "filtertest" ), "" ) ).Count );
			// The lower-case "c b" selects only Characteristic B, so the name match ignores case.
			Assert.Equal( new[] { "Characteristic B" }, Names( await service.GetCharacteristicsAsync( partY.Path, Abbreviation( "FilterTest" ), "c b" ) ) );
			Assert.Equal( new[] { "Characteristic B" }, Names( await service.GetCharacteristicsAsync( partX.Uuid, AttributeFilterConditions.Empty, "*ic B" ) ) );
			// An unknown part gives an empty list, not null or an exception.
			Assert.Empty( await service.GetCharacteristicsAsync( Guid.NewGuid(), Abbreviation( "A" ), "" ) );
		}

		[Fact]
		public async Task PartsServiceReadsPartsChildrenAndTreesAndRaisesChanged()
		{
			var session = SampleHosts.Session( Nested );
			var factory = new InspectionPlanPartsServiceFactory();
			var host = new InspectionPlanPartsServiceHost( factory, session, factory.CreateInspectionPlanService( session ) );
			var changes = new List<IImmutableSet<Guid>>();
			host.Changed += ( s, e ) => changes.Add( e.ChangedItems );
			var service = host.Service;

			await service.ReadPartAsync( Part( "Part Y", "Sub" ) );
			Assert.Equal( 0, service.InspectionPlanItems.Count ); // its parent is not loaded yet
			// The root's UUID is Guid.Empty; this read raises the first Changed event with that
			// single UUID.
			await service.ReadPartAsync( Guid.Empty );
			// Adds the root's three children, which is the second event with three UUIDs.
			await service.ReadPartAndChildrenAsync( PathInformation.Root );
			Assert.Equal( new[] { "", "Part X", "Part Y", "Part Z" }, Names( service.InspectionPlanItems ) );
			await service.ReadTreeAsync( Part( "Part Y" ) );
			// The second ReadTreeAsync finds nothing new and raises no event, so after three
			// events of 1, 3 and 2 UUIDs the count stays at 3.
			await service.ReadTreeAsync( Part( "Part Y" ) );

			Assert.Equal( new[] { "", "Leaf", "Part X", "Part Y", "Part Z", "Sub" }, Names( service.InspectionPlanItems ) );
			Assert.Equal( 3, changes.Count );
			Assert.Equal( new[] { Guid.Empty }, changes[ 0 ] );
			Assert.Equal( 3, changes[ 1 ].Count );
			Assert.Equal( 2, changes[ 2 ].Count );

			// After CompleteOperation the host holds a new service and raises Changed with an
			// empty set; the two reads below add one event each, so the count is 3 + 1 + 2 = 6.
			var completion = await host.BeginReplaceDataSource( SampleHosts.Session( MeasuredValueStatus ), CancellationToken.None );
			completion.CompleteOperation();
			Assert.NotSame( service, host.Service );
			Assert.Empty( changes.Last() );
			await host.Service.ReadPartAsync( Guid.Empty );
			await host.Service.ReadPartAndChildrenAsync( PathInformation.Root );
			Assert.Equal( new[] { "", "Part X", "Part Y", "Part Z" }, Names( host.Service.InspectionPlanItems ) );
			Assert.Equal( 6, changes.Count );
		}
	}
}
