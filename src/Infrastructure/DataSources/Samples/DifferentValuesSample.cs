/*
 * Builds a sample data set of 27 notifications whose dates lie between the moment of creation and
 * 44 months earlier, each tied to randomly chosen parts, characteristics and measurements. The
 * constructor sets up a fixed hierarchy of five parts and a lookup from each part to its
 * characteristics. CreateSampleDataSet seeds a builder with a root item and the attribute
 * configuration, then calls CreateNotification once per date. Each notification draws parts, then
 * one characteristic and one new measurement per part, and adds any items the builder does not yet
 * hold. One Random instance is shared by every draw, so each call yields different data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	/// <summary>
	/// A sample containing notifications that refer to randomly chosen parts, characteristics and measurements.
	/// </summary>
	public class DifferentValuesSample : ISample
	{
		#region Fields

		/// <summary>
		/// Order matters: GetRandomParts falls back to an entry picked by position.
		/// </summary>
		private readonly List<InspectionPlanItem> _Parts;
		/// <summary>
		/// Maps each part to its set of characteristics; every part in _Parts gets at least one
		/// entry, so each chosen part yields a characteristic.
		/// </summary>
		private readonly HashSetDictionary<InspectionPlanItem, InspectionPlanItem> _Characteristics;
		/// <summary>
		/// Shared by every random draw in this class.
		/// </summary>
		private readonly Random _Random = new Random();

		#endregion

		#region Constructors

		/// <summary>
		/// Part1_1 and Part1_2 are children of Part1, Part1_2_1 is a child of Part1_2, and Part1
		/// and Part2 have no parent path.
		/// </summary>
		public DifferentValuesSample()
		{
			var part = SampleDataFactory.CreatePart( "Part1", null );
			var childPart1 = SampleDataFactory.CreatePart( "Part1_1", part.Path );
			var childPart2 = SampleDataFactory.CreatePart( "Part1_2", part.Path );
			var subChildPart1_2 = SampleDataFactory.CreatePart( "Part1_2_1", childPart2.Path );
			var part2 = SampleDataFactory.CreatePart( "Part2", null );

			_Parts = new List<InspectionPlanItem> { part, childPart1, childPart2, subChildPart1_2, part2 };

			var characteristic1 = SampleDataFactory.CreateCharacteristic( part, "charPart1A", null, -1, 1 );
			var characteristic2 = SampleDataFactory.CreateCharacteristic( part, "charPart1B", null, 1, 3 );

			var characteristic3 = SampleDataFactory.CreateCharacteristic( childPart1, "charPart1_1A", null, -10, -9.5 );

			var characteristic4 = SampleDataFactory.CreateCharacteristic( childPart2, "charPart1_2A", null, -1, 1 );

			var characteristic5 = SampleDataFactory.CreateCharacteristic( subChildPart1_2, "charPart1_2_1A", null, -1, 1 );

			var characteristic6 = SampleDataFactory.CreateCharacteristic( part2, "charPart2A", null, -1, 1 );

			_Characteristics = new HashSetDictionary<InspectionPlanItem, InspectionPlanItem>();
			_Characteristics.Add( part, characteristic1 );
			_Characteristics.Add( part, characteristic2 );
			_Characteristics.Add( childPart1, characteristic3 );
			_Characteristics.Add( childPart2, characteristic4 );
			_Characteristics.Add( subChildPart1_2, characteristic5 );
			_Characteristics.Add( part2, characteristic6 );
		}

		#endregion

		#region Private Helper functions

		private void AddSamples( SampleDataSetBuilder builder )
		{
			// Read once so that every offset is measured from the same instant.
			var now = DateTimeOffset.UtcNow;
			this.CreateNotification( now, builder );
			this.CreateNotification( now.AddHours( -1 ), builder );
			this.CreateNotification( now.AddHours( -3 ), builder );
			this.CreateNotification( now.AddDays( -1 ), builder );
			this.CreateNotification( now.AddDays( -3 ), builder );
			this.CreateNotification( now.AddDays( -7 ), builder );
			this.CreateNotification( now.AddDays( -8 ), builder );
			this.CreateNotification( now.AddDays( -13 ), builder );
			this.CreateNotification( now.AddDays( -14 ), builder );
			this.CreateNotification( now.AddDays( -15 ), builder );
			this.CreateNotification( now.AddMonths( -1 ), builder );
			this.CreateNotification( now.AddMonths( -3 ), builder );
			this.CreateNotification( now.AddMonths( -7 ), builder );
			this.CreateNotification( now.AddMonths( -8 ), builder );
			this.CreateNotification( now.AddMonths( -13 ), builder );
			this.CreateNotification( now.AddMonths( -14 ), builder );
			this.CreateNotification( now.AddMonths( -15 ), builder );
			this.CreateNotification( now.AddMonths( -17 ), builder );
			this.CreateNotification( now.AddMonths( -18 ), builder );
			this.CreateNotification( now.AddMonths( -22 ), builder );
			this.CreateNotification( now.AddMonths( -23 ), builder );
			this.CreateNotification( now.AddMonths( -24 ), builder );
			this.CreateNotification( now.AddMonths( -28 ), builder );
			this.CreateNotification( now.AddMonths( -31 ), builder );
			this.CreateNotification( now.AddMonths( -34 ), builder );
			this.CreateNotification( now.AddMonths( -35 ), builder );
			this.CreateNotification( now.AddMonths( -44 ), builder );
		}

		private void CreateNotification( DateTimeOffset notificationDate, SampleDataSetBuilder builder )
		{
			var parts = this.GetRandomParts();
			var characteristics = this.GetRandomCharacteristics( parts, out List<Measurement> measurements );
			// Next() is non-negative, so the result is 0 to 4 and the source reads "Sample 0" to
			// "Sample 4".
			var source = this._Random.Next() % 5;

			var notificationProperties = new List<NotificationProperty>
			{
				new NotificationProperty( "PiWeb.General.Language", builder.Culture.Name )
			};

			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = "The quick brown fox jumps over the lazy old dog",
				Message = "The quick brown fox jumps over the lazy old dog",
				Source = "Sample " + source,
				Created = notificationDate,
				SyncTimestamp = DateTimeOffset.Now,
				Type = "Example",
				Priority = this.GetRandomPriority(),
				PartUuids = parts.Select( p => p.Uuid ).ToImmutableList(),
				CharacteristicUuids = characteristics.Select( p => p.Uuid ).ToImmutableList(),
				MeasurementUuids = measurements.Select( p => p.Uuid ).ToImmutableList(),
				Properties = notificationProperties.ToImmutableList()
			}.ToNotification();

			// Parts recur across notifications, so Except keeps only items not yet in the builder;
			// ToList materialises that difference first, so the collection is not read while
			// AddRange writes to it.
			builder.InspectionPlanItems.AddRange( parts.Except( builder.InspectionPlanItems ).ToList() );
			builder.InspectionPlanItems.AddRange( characteristics.Except( builder.InspectionPlanItems ).ToList() );
			// Measurements are new on every call, so they are added without filtering.
			builder.Measurements.AddRange( measurements );
			builder.Notifications.Add( notification );
		}

		private AlarmService.Priority GetRandomPriority()
		{
			// Values 0 to 3 each map to one priority; the default branch covers 3.
			switch( this._Random.Next() % 4 )
			{
				case 0: return AlarmService.Priority.High;
				case 1: return AlarmService.Priority.Acknowledge;
				case 2: return AlarmService.Priority.Medium;
				default: return AlarmService.Priority.Low;
			}
		}

		/// <summary>
		/// Returns between one and three distinct parts. With five parts, maxValue is 4, so count
		/// falls in 0..3 and each index in 0..4.
		/// </summary>
		private List<InspectionPlanItem> GetRandomParts()
		{
			// _Parts needs at least two entries, or the modulo below divides by zero.
			var maxValue = this._Parts.Count - 1;
			var count = this._Random.Next() % maxValue;

			var parts = new List<InspectionPlanItem>( count );
			for( int i = 0; i < count; i++ )
			{
				// A repeated index is skipped, so fewer than count parts can result.
				var index = this._Random.Next() % this._Parts.Count;
				var part = this._Parts[index];
				if( !parts.Contains( part ) )
				{
					parts.Add( part );
				}
			}

			// The list is empty only when count is 0, so the fallback always takes _Parts[0],
			// Part1.
			if( parts.Count == 0 )
			{
				parts.Add( this._Parts[count] );
			}

			return parts;
		}

		/// <summary>
		/// For each part, picks one of its characteristics at random and creates a measurement for
		/// that pair, returned through the out list in the same order as the characteristics.
		/// </summary>
		private List<InspectionPlanItem> GetRandomCharacteristics( IEnumerable<InspectionPlanItem> parts, out List<Measurement> measurements )
		{
			var characteristics = new List<InspectionPlanItem>();
			measurements = new List<Measurement>();

			foreach( var part in parts )
			{
				if( this._Characteristics.TryGetValue( part, out var chars ) )
				{
					// The set has no indexer, so it is copied to a list before picking by
					// position.
					var charList = chars.ToList();
					var index = this._Random.Next() % charList.Count;
					var characteristic = charList[index];

					characteristics.Add( characteristic );
					measurements.Add( CreateMeasurement( part, characteristic ) );
				}
			}

			return characteristics;
		}

		/// <summary>
		/// Builds a measurement for the part with a single value for the characteristic, stamped
		/// with the current UTC time.
		/// </summary>
		private static Measurement CreateMeasurement( InspectionPlanItem part, InspectionPlanItem characteristic )
		{
			// Every characteristic gets the value 1, whatever numbers were passed to
			// CreateCharacteristic for it.
			var measuredValue = new MeasuredValue( characteristic.Uuid, 1 );
			var attributes = EntityAttributeCollection.Empty
													  .Insert( EntityAttribute.CreateDateAttribute( EntityAttribute.MeasurementTimeAttrKey, DateTimeOffset.UtcNow ) )
													  .Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementCommentAttrKey, "Check this measurement" ) )
													  .Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementMachineNameAttrKey, "Machine 213" ) )
													  .Insert( EntityAttribute.CreateCatalogEntryIndexAttribute( EntityAttribute.MeasurementStatus, 1 ) );

			var measurementBuilder = new MeasurementBuilder
			{
				Uuid = Guid.NewGuid(),
				PartUuid = part.Uuid,
				Attributes = attributes,
				Values = ImmutableList.ToImmutableList( new[] { measuredValue } )
			};

			return measurementBuilder.ToImmutable();
		}

		#endregion

		#region ISample Members

		public string Name => "DifferentValues";

		/// <summary>
		/// Each call builds a new set with fresh random picks and dates relative to the time of the
		/// call.
		/// </summary>
		public SampleDataSet CreateSampleDataSet()
		{
			// The root item, with an empty Uuid and the root path, is present before any sample
			// parts are added.
			var builder = new SampleDataSetBuilder
			{
				Name = this.Name,
				InspectionPlanItems = { new InspectionPlanItem( Guid.Empty, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation.Root ) }
			};

			// Runs before AddSamples, so the attribute configuration is in place before any
			// measurement is added.
			SampleDataFactory.AddSampleAttributeConfiguration( builder );
			this.AddSamples( builder );

			return builder.ToImmutable();
		}

		#endregion
	}
}
