/*
 * Tests the measurement service of SampleHosts on the measured value status sample. It reads
 * measurements by UUIDs, optionally cut to some characteristics. It also searches for neighbours
 * before or after a reference measurement, by count or by time span, with an optional attribute
 * filter. PartX picks the one notification naming three measurements and returns them with its
 * single part and characteristic. Times are checked as hour offsets from the reference's measured
 * date, so absolute dates don't matter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements
{
	public class MeasurementServiceTests
	{
		/// <summary>
		/// The measured value status sample's notification on Part X names three measurements one
		/// hour apart; single in-range measurements lie one hour before and after them, and 20
		/// filler measurements an hour apart before and after those.
		/// </summary>
		private static (SampleHosts Hosts, Measurement[] Named, Guid Part, Guid Characteristic) PartX()
		{
			// The mixed-case name resolves to the same sample the other tests load as
			// "MeasuredValueStatus", so the sample lookup ignores case.
			var dataSet = SampleHosts.DataSet( "measuredVALUEstatus" );
			// Single throws unless exactly one notification names three measurements.
			var notification = dataSet.Notifications.Single( n => n.MeasurementUuids.Count == 3 );
			var named = notification.MeasurementUuids.Select( u => dataSet.Measurements.Single( m => m.Uuid == u ) ).ToArray();
			return (new SampleHosts( dataSet ), named, notification.PartUuids.Single(), notification.CharacteristicUuids.Single());
		}

		[Fact]
		public async Task GetsMeasurementsByUuidsOptionallyCutToCharacteristics()
		{
			var (hosts, named, _, characteristic) = PartX();
			var service = hosts.Measurements.Service;
			// The unknown UUID is expected to be dropped from the result.
			var uuids = named.Select( m => m.Uuid ).Append( Guid.NewGuid() ).ToList();

			var all = await service.GetMeasurementsAsync( uuids );
			var cut = await service.GetMeasurementsAsync( uuids, new[] { characteristic } );

			Assert.Equal( named.Select( m => m.Uuid ).OrderBy( u => u ), all.Select( m => m.Uuid ).OrderBy( u => u ) );
			// Each named measurement carries two values; cut to the characteristic, each keeps
			// only that value.
			Assert.All( all, m => Assert.Equal( 2, m.Values.Count ) );
			Assert.All( cut, m => Assert.Equal( characteristic, Assert.Single( m.Values ).CharacteristicUuid ) );
			Assert.Equal( named[ 1 ], await service.GetMeasurementAsync( named[ 1 ].Uuid ) );
			// Unlike the list lookup, which skips unknown UUIDs, a single unknown UUID throws.
			await Assert.ThrowsAsync<MeasurementReadException>( () => service.GetMeasurementAsync( Guid.NewGuid() ) );
		}

		[Fact]
		public async Task GetsNeighboursByCountAndByTimeSpan()
		{
			var (hosts, named, part, characteristic) = PartX();
			var service = hosts.Measurements.Service;
			// The middle of the three named measurements, so the other two lie one hour before and
			// one hour after it.
			var reference = named[ 1 ];
			var time = reference.MeasuredDate();

			// Three before give offsets -3, -2 and -1 hours; count searches leave the reference
			// out.
			var before = await service.GetMeasurementsAsync( reference, part, characteristic, SearchDirection.Before, 3, null );
			var after = await service.GetMeasurementsAsync( reference, part, characteristic, SearchDirection.After, 2, AttributeFilterConditions.Empty );
			var hourAfter = await service.GetMeasurementsAsync( reference, part, characteristic, SearchDirection.After, TimeSpan.FromHours( 1 ), null );
			// The closed three-hour window before holds offsets -3, -2, -1 and the reference at 0,
			// which makes four.
			var threeHoursBefore = await service.GetMeasurementsAsync( reference, part, characteristic, SearchDirection.Before, TimeSpan.FromHours( 3 ), null );

			Assert.Equal( new[] { -3.0, -2, -1 }, before.Select( m => ( m.MeasuredDate() - time ).TotalHours ).OrderBy( h => h ) );
			Assert.Equal( new[] { 1.0, 2 }, after.Select( m => ( m.MeasuredDate() - time ).TotalHours ).OrderBy( h => h ) );
			// Time spans include both ends, so the reference itself is part of the window.
			Assert.Equal( new[] { 0.0, 1 }, hourAfter.Select( m => ( m.MeasuredDate() - time ).TotalHours ).OrderBy( h => h ) );
			Assert.Equal( 4, threeHoursBefore.Count );
			// An unknown part gives an empty result rather than an exception.
			Assert.Empty( await service.GetMeasurementsAsync( reference, Guid.NewGuid(), characteristic, SearchDirection.Before, 3, null ) );
		}

		[Fact]
		public async Task NeighbourSearchesHonourTheAttributeFilter()
		{
			var (hosts, named, part, characteristic) = PartX();
			var service = hosts.Measurements.Service;
			// The first named measurement, whose earlier neighbours are the single in-range
			// measurement at -1 hour and the fillers beyond it.
			var reference = named[ 0 ];
			// Attribute 4 must be greater than the reference time minus 90 minutes, written in the
			// round-trip "o" format.
			var notOlderThan90Minutes = new AttributeFilterConditions( new[]
			{
				new AttributeFilterCondition( 4, Operation.GreaterThan, reference.MeasuredDate().AddMinutes( -90 ).ToString( "o" ) )
			} );

			// Five are asked for, but only the measurement at -1 hour is newer than -90 minutes,
			// so one comes back.
			var byCount = await service.GetMeasurementsAsync( reference, part, characteristic, SearchDirection.Before, 5, notOlderThan90Minutes );
			var bySpan = await service.GetMeasurementsAsync( reference, part, characteristic, SearchDirection.Before, TimeSpan.FromHours( 5 ), notOlderThan90Minutes );

			Assert.Equal( reference.MeasuredDate().AddHours( -1 ), Assert.Single( byCount ).MeasuredDate() );
			// In the closed five-hour window, only -1 hour and the reference at 0 pass the filter,
			// which makes two.
			Assert.Equal( 2, bySpan.Count );
		}
	}
}
