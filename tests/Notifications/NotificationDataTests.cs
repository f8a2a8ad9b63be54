/*
 * Checks the service that gathers what a notification refers to from sample data sets: inspection
 * plan items, measurements together with earlier and later neighbours, and an alarm rule
 * definition. It also checks the errors and warnings reported when a notification names several
 * parts, unknown measurements or characteristics, or no measurements at all. Each test builds its
 * service through Reader, which adds one alarm rule definition to a sample set and passes the
 * sample hosts to the strategy factory. The caching wrapper, sample lookup by name and the
 * property reader's filter conditions are also covered.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NotificationService;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications.Data;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Notifications
{
	public class NotificationDataTests
	{
		/// <summary>The alarm rule definition the first limit usage notification names.</summary>
		private static readonly AlarmRuleDefinition LimitUsageDefinition = new AlarmRuleDefinitionBuilder
		{
			Uuid = Guid.Parse( "881B7456-AABE-4D5B-9A12-15B14562AB97" ), Name = "Limit usage", Type = AlarmRuleDefinitionType.Standard
		}.ToImmutable();

		/// <summary>
		/// Returns the amended data set together with the service, so tests pick notifications from
		/// the same data the service reads.
		/// </summary>
		private static (NotificationDataService Service, SampleDataSet DataSet) Reader( string sample )
		{
			var builder = SampleHosts.DataSet( sample ).ToBuilder();
			// Adding the definition lets notifications that carry its uuid find it.
			builder.AlarmRuleDefinitions.Add( LimitUsageDefinition );
			var dataSet = builder.ToImmutable();
			var hosts = new SampleHosts( dataSet );
			var factory = new ReadNotificationDataStrategyFactory( hosts.InspectionPlan, hosts.Measurements, hosts.Configuration, new NotificationPropertyReader(), hosts.AlarmRuleDefinitions );
			return (new NotificationDataService( factory ), dataSet);
		}

		private static Task<NotificationData> Read( NotificationDataService service, Notification notification ) =>
			service.ReadNotificationDataAsync( notification, CancellationToken.None );

		[Fact]
		public async Task ReadsMeasurementStatusNotifications()
		{
			var (service, dataSet) = Reader( "MeasurementStatus" );
			// Single throws unless exactly one notification's subject names each part.
			var partA = dataSet.Notifications.Single( n => n.Subject.Contains( "'Part A'" ) );
			var partB = dataSet.Notifications.Single( n => n.Subject.Contains( "'Part B'" ) );

			var a = await Read( service, partA );
			var b = await Read( service, partB );

			Assert.Empty( a.Errors );
			Assert.Empty( a.Warnings );
			Assert.Equal( 7, a.InspectionPlanItems.Count );
			Assert.Equal( partA.MeasurementUuids, a.Measurements.Select( m => m.Uuid ) );
			Assert.Null( a.AlarmRuleDefinition );
			Assert.Equal( "en-US", a.Language.Name );
			// Part B names one characteristic that is absent from the data set, which yields only
			// a warning and no error.
			var missing = partB.CharacteristicUuids.Single( u => !b.InspectionPlanItems.Contains( u ) );
			Assert.Equal( new[] { $"There is no characteristic with the id {missing}." }, b.Warnings );
			Assert.Empty( b.Errors );
		}

		[Theory]
		[InlineData( "Oscillation" )]
		[InlineData( "MeasuredValueStatus" )]
		[InlineData( "Trend" )]
		[InlineData( "LimitUsage" )]
		public async Task ReadsSingleCharacteristicNotificationsWithNeighbours( string sample )
		{
			var (service, dataSet) = Reader( sample );
			// Neighbours are counted over all notifications of the sample.
			var neighbours = 0;
			foreach( var notification in dataSet.Notifications )
			{
				var data = await Read( service, notification );
				var dates = data.Measurements.Select( m => m.MeasuredDate() ).ToList();

				Assert.Empty( data.Errors );
				// Duplicate measurement uuids collapse, so the count must equal the number of
				// distinct ids.
				Assert.Equal( notification.MeasurementUuids.Distinct().Count(), data.Measurements.Count );
				Assert.Contains( notification.PartUuids.Single(), data.InspectionPlanItems.Select( i => i.Uuid ) );
				Assert.Contains( notification.CharacteristicUuids.Single(), data.InspectionPlanItems.Select( i => i.Uuid ) );
				// Previous measurements must not be later than the earliest measured date, and
				// subsequent ones not earlier than the latest.
				Assert.All( data.PreviousMeasurements, m => Assert.True( m.MeasuredDate() <= dates.Min() ) );
				Assert.All( data.SubsequentMeasurements, m => Assert.True( m.MeasuredDate() >= dates.Max() ) );
				// A definition is found exactly when the notification carries the alarm rule
				// definition uuid property.
				Assert.Equal( notification.Properties.Any( p => p.Key == "PiWeb.General.AlarmRuleDefinitionUuid" ), data.AlarmRuleDefinition?.Uuid == LimitUsageDefinition.Uuid );
				neighbours += data.PreviousMeasurements.Count() + data.SubsequentMeasurements.Count();
			}

			// At least one notification must have neighbours, otherwise the checks above would
			// pass over empty lists.
			Assert.True( neighbours > 0 );
		}

		[Fact]
		public async Task InvalidNotificationsYieldTheMatchingErrorsAndWarnings()
		{
			var (service, dataSet) = Reader( "MeasurementStatus" );
			var partA = dataSet.Notifications.Single( n => n.Subject.Contains( "'Part A'" ) );
			var (oscillationService, oscillations) = Reader( "Oscillation" );
			var oscillation = oscillations.Notifications.First();
			var unknown = Guid.NewGuid();

			// Taking the parts of the first two notifications gives a list of two parts, which is
			// an error and leaves no plan items.
			var twoParts = await Read( service, partA.With( b => b.PartUuids = dataSet.Notifications.Select( n => n.PartUuids.Single() ).Take( 2 ).ToImmutableList() ) );
			// One unknown measurement next to known ones yields a warning only.
			var oneMeasurementMissing = await Read( service, partA.With( b => b.MeasurementUuids = b.MeasurementUuids.Add( unknown ) ) );
			var noMeasurements = await Read( oscillationService, oscillation.With( b => b.MeasurementUuids = ImmutableList<Guid>.Empty ) );
			// An unknown characteristic is an error here, unlike the missing characteristic of
			// Part B, which was only a warning.
			var unknownCharacteristic = await Read( oscillationService, oscillation.With( b => b.CharacteristicUuids = ImmutableList.Create( unknown ) ) );
			var example = SampleHosts.DataSet( "DifferentValues" ).Notifications.First();
			// A notification of the DifferentValues sample comes back unchanged, with no plan
			// items and no errors.
			var generic = await Read( Reader( "DifferentValues" ).Service, example );

			Assert.Equal( new[] { "The notification must refer to exactly one part, but it refers to 2." }, twoParts.Errors );
			Assert.Empty( twoParts.InspectionPlanItems );
			Assert.Equal( new[] { $"There is no measurement with the id {unknown}." }, oneMeasurementMissing.Warnings );
			Assert.Empty( oneMeasurementMissing.Errors );
			Assert.Equal( new[] { "No measurements were found for the notification." }, noMeasurements.Errors );
			Assert.Equal( new[] { $"There is no characteristic with the id {unknown}." }, unknownCharacteristic.Errors );
			Assert.Same( example, generic.Notification );
			Assert.Empty( generic.Errors );
			Assert.Empty( generic.InspectionPlanItems );
		}

		[Fact]
		public async Task CachingServiceReadsOnceUntilTheNotificationChanges()
		{
			var (service, dataSet) = Reader( "Trend" );
			// Cache entries are matched with NotificationComparer.Instance.
			var caching = new CachingNotificationDataService( service, NotificationComparer.Instance );
			var notification = dataSet.Notifications.First();

			var first = await caching.ReadNotificationDataAsync( notification, CancellationToken.None );
			Assert.Same( first, await caching.ReadNotificationDataAsync( notification, CancellationToken.None ) );
			Assert.True( caching.TryGetFromCache( notification, out var cached ) );
			Assert.Same( first, cached );

			// The read copy does not match the cached notification, so the cache misses and the
			// data is read again.
			var read = notification.WithReadState( ReadState.Read );
			Assert.False( caching.TryGetFromCache( read, out _ ) );
			var second = await caching.ReadNotificationDataAsync( read, CancellationToken.None );
			Assert.NotSame( first, second );
			Assert.Same( read, second.Notification );

			caching.RemoveFromCache( read );
			Assert.False( caching.TryGetFromCache( read, out _ ) );
		}

		[Fact]
		public void SamplesAreFoundIgnoringCase_AndAnUnknownNameThrows()
		{
			foreach( var name in WellKnownSampleNames.AllSamples )
				Assert.Equal( name, SampleHosts.Samples.GetSampleDataSet( name.ToLowerInvariant() ).Name );
			Assert.Throws<InvalidOperationException>( () => SampleHosts.Samples.GetSampleDataSet( "Unknown" ) );
		}

		[Fact]
		public void PropertyReaderReadsFilterConditionsAndIgnoresMalformedOnes()
		{
			var reader = new NotificationPropertyReader();
			var notification = SampleHosts.DataSet( "MeasuredValueStatus" ).Notifications.First( n => n.Properties.Any( p => p.Key == "PiWeb.Config.Filter.Characteristic" ) );
			// The added property value is cut off before its closing brace, so it cannot be
			// parsed.
			var malformed = notification.With( b => b.Properties = b.Properties.Add( new NotificationProperty( "PiWeb.Config.Filter.Measurement", "{ \"Key\": 4" ) ) );

			var condition = Assert.Single( reader.GetAttributeFilterConditions( notification, "PiWeb.Config.Filter.Characteristic" ) );
			// The parsed condition must equal attribute 2003, Equal, "FilterTest".
			Assert.Equal( new AttributeFilterCondition( 2003, Operation.Equal, "FilterTest" ), condition );
			Assert.Empty( reader.GetAttributeFilterConditions( malformed, "PiWeb.Config.Filter.Measurement" ) );
			// A missing name filter gives an empty string.
			Assert.Equal( string.Empty, reader.GetCharacteristicNameFilter( notification, "PiWeb.Config.Filter.Name" ) );
		}
	}
}
