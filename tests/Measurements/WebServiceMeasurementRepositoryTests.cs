/*
 * Compares the REST-based measurement repository with the sample repository on a small data set
 * fed to a ServerFixture. It checks lookups by UUIDs with an optional cut to characteristics, and
 * neighbour searches by count and by time span with and without NotMachine7. It also checks that
 * empty searches and special filter operations are rejected. Measurements are referred to by their
 * index in _Data.Measurements; indices 0, 3, 6 and 9 carry the machine name "Machine 7".
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;
using SpecialOperation = global::DataService.Rest.SpecialOperation;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements
{
	/// <summary>The web service repository over the stand-in, checked against the sample repository on the same data.</summary>
	public class WebServiceMeasurementRepositoryTests : IDisposable
	{
		/// <summary>
		/// Keeps measurements whose machine name isn't "Machine 7", which leaves out indices 0, 3,
		/// 6 and 9.
		/// </summary>
		private static readonly AttributeFilterConditions NotMachine7 = new AttributeFilterConditions( new[]
		{
			new AttributeFilterCondition( EntityAttribute.MeasurementMachineNameAttrKey, Operation.NotEqual, "Machine 7" )
		} );

		private readonly ServerFixture _Fixture = new ServerFixture();
		private readonly SampleDataSet _Data;
		private readonly Guid _Part, _A, _B;

		/// <summary>
		/// Part P with characteristics A and B and twelve measurements an hour apart (at +02:00);
		/// every third was made on "Machine 7".
		/// </summary>
		public WebServiceMeasurementRepositoryTests()
		{
			var builder = new SampleDataSetBuilder { Name = "Web" };
			SampleDataFactory.AddSampleAttributeConfiguration( builder );
			var part = SampleDataFactory.CreatePart( "P" );
			var a = SampleDataFactory.CreateCharacteristic( part, "A", -1, 1 );
			var b = SampleDataFactory.CreateCharacteristic( part, "B", -1, 1 );
			var measurements = new List<Measurement>();
			// Twelve hourly measurements starting at 08:00 +02:00, one per entry of the array,
			// each with values for A and B.
			SampleDataFactory.FillMeasurements( measurements, new DateTimeOffset( 2024, 3, 1, 8, 0, 0, TimeSpan.FromHours( 2 ) ),
				new[] { 0.1, 0.2, -0.3, 0.4, 0.5, -0.6, 0.7, 0.8, -0.9, 0.1, 0.2, 0.3 }, part.Uuid, a.Uuid, b.Uuid );
			builder.InspectionPlanItems.AddRange( new[] { part, a, b } );
			// Indices with i % 3 == 0 are rebuilt with the machine name added; only the fields
			// listed here carry over to the rebuilt measurement.
			builder.Measurements.AddRange( measurements.Select( ( m, i ) => i % 3 != 0 ? m : new MeasurementBuilder
			{
				Uuid = m.Uuid, PartUuid = m.PartUuid, Created = m.Created, LastModified = m.LastModified, Values = m.Values,
				Attributes = m.Attributes.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementMachineNameAttrKey, "Machine 7" ) )
			}.ToImmutable() ) );
			_Data = builder.ToImmutable();
			(_Part, _A, _B) = (part.Uuid, a.Uuid, b.Uuid);
		}

		public void Dispose() => _Fixture.Dispose();

		private async Task<(WebServiceMeasurementRepository Web, SampleMeasurementRepository Sample)> Repositories()
		{
			var session = await StandInData.Feed( _Fixture, _Data );
			return (new WebServiceMeasurementRepository( session.DataServiceRestClient ), new SampleMeasurementRepository( _Data.Measurements ));
		}

		[Fact]
		public async Task ByUuids_OptionallyCutToCharacteristics_AsTheSampleRepository()
		{
			var (web, sample) = await Repositories();
			var m = _Data.Measurements;
			// Order is mixed and one UUID is unknown, so equality also needs both repositories to
			// return the same order and drop the same entry.
			var uuids = new[] { m[ 5 ].Uuid, Guid.NewGuid(), m[ 2 ].Uuid };

			Assert.Equal( await sample.GetMeasurementsAsync( uuids ), await web.GetMeasurementsAsync( uuids ) );
			Assert.Equal( await sample.GetMeasurementsAsync( uuids, new[] { _A } ), await web.GetMeasurementsAsync( uuids, new[] { _A } ) );
			Assert.Equal( await sample.GetMeasurementAsync( m[ 4 ].Uuid, new[] { _B } ), await web.GetMeasurementAsync( m[ 4 ].Uuid, new[] { _B } ) );
			Assert.Equal( m[ 7 ], await web.GetMeasurementAsync( m[ 7 ].Uuid ) );
			await Assert.ThrowsAsync<MeasurementReadException>( () => web.GetMeasurementAsync( Guid.NewGuid() ) );
		}

		[Fact]
		public async Task Neighbours_ByCountAndTimeSpan_WithAttributeFilter_AsTheSampleRepository()
		{
			var (web, sample) = await Repositories();
			// Index 6 is itself a "Machine 7" measurement, with three hourly neighbours on each
			// side.
			var reference = _Data.Measurements[ 6 ];

			// The web service answers carry the values of the asked characteristic only, the sample
			// repository's the whole measurements.
			IEnumerable<Measurement> OfA( IEnumerable<Measurement> measurements ) =>
				measurements.Select( m => m.WithValues( m.Values.Where( v => v.CharacteristicUuid == _A ).ToImmutableList() ) );

			foreach( var direction in new[] { SearchDirection.Before, SearchDirection.After } )
			{
				// On this data, two before with the filter are 5 and 4, and two after are 7 and 8;
				// three unfiltered are 5, 4, 3 and 7, 8, 9.
				foreach( var (count, filter) in new[] { (2, NotMachine7), (3, null) } )
				{
					var expected = OfA( await sample.GetMeasurementsAsync( reference, _Part, _A, direction, count, filter ) );
					Assert.Equal( expected, await web.GetMeasurementsAsync( reference, _Part, _A, direction, count, filter ) );
				}

				// The sample window is closed, so it holds the reference itself; the web service window is open.
				var span = TimeSpan.FromHours( 3.5 );
				var inSpan = OfA( await sample.GetMeasurementsAsync( reference, _Part, _A, direction, span, NotMachine7 ) ).Where( m => m.Uuid != reference.Uuid );
				var webInSpan = await web.GetMeasurementsAsync( reference, _Part, _A, direction, span, NotMachine7 );
				Assert.Equal( 2, webInSpan.Count() );
				Assert.Equal( inSpan.OrderBy( m => m.MeasuredDate() ), webInSpan.OrderBy( m => m.MeasuredDate() ) );
			}
		}

		[Fact]
		public async Task RejectsEmptySearchesAndSpecialOperations()
		{
			var (web, _) = await Repositories();
			var reference = _Data.Measurements[ 6 ];
			// A special operation with no value, which the web repository doesn't support.
			var exact = new AttributeFilterConditions( new[] { new AttributeFilterCondition( EntityAttribute.MeasurementMachineNameAttrKey, SpecialOperation.ExactMatch ) } );

			// A count of 0 or a zero span is rejected as an empty search before any request.
			await Assert.ThrowsAsync<ArgumentException>( () => web.GetMeasurementsAsync( reference, _Part, _A, SearchDirection.After, 0, null ) );
			await Assert.ThrowsAsync<ArgumentException>( () => web.GetMeasurementsAsync( reference, _Part, _A, SearchDirection.After, TimeSpan.Zero, null ) );
			await Assert.ThrowsAsync<NotImplementedException>( () => web.GetMeasurementsAsync( reference, _Part, _A, SearchDirection.After, 2, exact ) );
		}
	}
}
