/*
 * Builds a fixed demo data set for measurement status notifications, made of one root inspection
 * plan item, the sample attribute configuration, and three parts that each get six
 * characteristics, one measurement and one notification. CreateSampleDataSet creates a single
 * SampleDataSetBuilder and passes it to three private methods, which append to its shared lists;
 * it then freezes the result with ToImmutable. The notification texts, counts and characteristic
 * UUID lists are typed in by hand to match the chosen values and limits, and nothing computes
 * them. Changing a value or limit therefore means editing the matching message and UUID list as
 * well. Times are taken from the current UTC clock and UUIDs come from Guid.NewGuid, so each call
 * produces different timestamps and identifiers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	#region Class MeasurementStatusSample

	/// <summary>
	/// A sample with no state, picked out by Name, whose only output is the data set built on each
	/// call to CreateSampleDataSet.
	/// </summary>
	public class MeasurementStatusSample : ISample
	{
		#region Public

		/// <summary>
		/// The same string becomes the Name of the built data set.
		/// </summary>
		public string Name => "MeasurementStatus";

		public SampleDataSet CreateSampleDataSet()
		{
			// The root item, with an empty Guid, is the first entry in InspectionPlanItems, and
			// the three Add methods append their parts and characteristics after it.
			var builder = new SampleDataSetBuilder
			{
				Name = Name,
				InspectionPlanItems = { new InspectionPlanItem( Guid.Empty, PathInformation.Root ) },
			};

			// The shared attribute configuration is added to the builder before any part,
			// measurement or notification is appended.
			SampleDataFactory.AddSampleAttributeConfiguration( builder );

			// The call order fixes the order of entries in the builder's lists: Part A, then Part
			// C, then Part B.
			AddCompleteSample( builder );
			AddCompleteSampleWithYellowRange( builder );
			AddIncompleteSample( builder );

			// The data set is frozen only after all three samples have been appended.
			return builder.ToImmutable();
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Has nothing to initialise, because all data is created inside CreateSampleDataSet.
		/// </summary>
		public MeasurementStatusSample()
		{
		}

		#endregion

		#region Private

		/// <summary>
		/// Adds Part A, where every measured value belongs to a characteristic of the part and only
		/// values outside the limits count, with an absolute threshold of 2.
		/// </summary>
		private static void AddCompleteSample( SampleDataSetBuilder builder )
		{
			var part = SampleDataFactory.CreatePart( "Part A" );

			// The measurement's Created, its time attribute and the localized date in the message
			// all share this value, four days before now.
			var createdOn = DateTimeOffset.UtcNow.AddDays( -4 );

			// Only Char 5 (0.8 against 0 and 0.5) and Char 6 (1.5 against -1 and 1) lie outside
			// the two numbers passed here, which matches the count of 2 in the message and the two
			// UUIDs in CharacteristicUuids.
			var char1 = SampleDataFactory.CreateCharacteristic( part, "Char 1", -2, 2 );
			var char2 = SampleDataFactory.CreateCharacteristic( part, "Char 2", -1, 1 );
			var char3 = SampleDataFactory.CreateCharacteristic( part, "Char 3", 0, 2 );
			var char4 = SampleDataFactory.CreateCharacteristic( part, "Char 4", -1, 1 );
			var char5 = SampleDataFactory.CreateCharacteristic( part, "Char 5", 0, 0.5 );
			var char6 = SampleDataFactory.CreateCharacteristic( part, "Char 6", -1, 1 );
			var values = new[]
			{
				new MeasuredValue( char1.Uuid, 1 ),
				new MeasuredValue( char2.Uuid, 0.5 ),
				new MeasuredValue( char3.Uuid, 1 ),
				new MeasuredValue( char4.Uuid, 0.9 ),
				new MeasuredValue( char5.Uuid, 0.8 ),
				new MeasuredValue( char6.Uuid, 1.5 ),
			}.ToImmutableList();
			// The status catalog entry index here is 1, while Part B uses 2.
			var attributes = EntityAttributeCollection.Empty
				.Insert( EntityAttribute.CreateDateAttribute( EntityAttribute.MeasurementTimeAttrKey, createdOn ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementCommentAttrKey, "Check this measurement" ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementInspectorNameAttrKey, "Max Mustermann" ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementMachineNameAttrKey, "Machine 213" ) )
				.Insert( EntityAttribute.CreateCatalogEntryIndexAttribute( EntityAttribute.MeasurementStatus, 1 ) );
			var measurement = new MeasurementBuilder
			{
				Uuid = Guid.NewGuid(),
				PartUuid = part.Uuid,
				Created = createdOn,
				Attributes = attributes,
				Values = values,
			}.ToImmutable();

			// These properties record the evaluation settings that the message text describes:
			// RedOnly policy, absolute count, threshold 2, plus the culture used for the text.
			var properties = new List<NotificationProperty>();

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.NotableValuePolicy",
				AlarmService.NotableValuePolicy.RedOnly.ToString() ) );

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.ThresholdType",
				AlarmService.ThresholdType.AbsoluteCount.ToString() ) );

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.AbsoluteThreshold",
				2 ) );

			properties.Add( new NotificationProperty(
				"PiWeb.General.Language",
				builder.Culture.Name ) );

			// The "d" short date pattern is formatted with the builder's culture, the same culture
			// whose name is stored in the language property, so the text and that property agree.
			var localizedCreatedOn = createdOn.ToString( "d", builder.Culture );

			// The notification is stamped one hour after the measurement, and SyncTimestamp uses
			// local current time rather than UTC.
			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = $"Measurement of part '{part.Name}' in red range",
				Message = $"On {localizedCreatedOn} a measurement of part '{part.Name}' was notable." +
				          $"{Environment.NewLine}{Environment.NewLine}" +
				          $"There were 2 characteristics in red range." +
				          $"{Environment.NewLine}" +
				          $"The measurement exceeded the threshold of 2 measured values in red range.",
				Source = "Measurement status",
				Created = createdOn.AddHours( 1 ),
				SyncTimestamp = DateTimeOffset.Now,
				Type = "MeasurementStatus",
				Priority = AlarmService.Priority.High,
				PartUuids = new[] { part.Uuid }.ToImmutableList(),
				CharacteristicUuids = new[] { char5.Uuid, char6.Uuid }.ToImmutableList(),
				MeasurementUuids = new[] { measurement.Uuid }.ToImmutableList(),
				Properties = properties.ToImmutableList(),
			}.ToNotification();

			// The part and all six of its characteristics are added, so every measured value
			// refers to an item in the plan.
			builder.InspectionPlanItems.AddRange( new[] { part, char1, char2, char3, char4, char5, char6 } );
			builder.Measurements.Add( measurement );
			builder.Notifications.Add( notification );
		}

		/// <summary>
		/// Adds Part C, with the same limits and values as Part A but configured to count yellow as
		/// well as red values against a relative threshold of 20 percent.
		/// </summary>
		private static void AddCompleteSampleWithYellowRange( SampleDataSetBuilder builder )
		{
			var part = SampleDataFactory.CreatePart( "Part C" );

			var createdOn = DateTimeOffset.UtcNow.AddDays( -4 );

			var char1 = SampleDataFactory.CreateCharacteristic( part, "Char 1", -2, 2 );
			var char2 = SampleDataFactory.CreateCharacteristic( part, "Char 2", -1, 1 );
			var char3 = SampleDataFactory.CreateCharacteristic( part, "Char 3", 0, 2 );
			var char4 = SampleDataFactory.CreateCharacteristic( part, "Char 4", -1, 1 );
			var char5 = SampleDataFactory.CreateCharacteristic( part, "Char 5", 0, 0.5 );
			var char6 = SampleDataFactory.CreateCharacteristic( part, "Char 6", -1, 1 );
			// Char 4 (0.9 within -1 and 1) joins Char 5 and Char 6 as notable, which gives 3 of 6
			// = 50% in the message, above the 20% threshold.
			var values = new[]
			{
				new MeasuredValue( char1.Uuid, 1 ),
				new MeasuredValue( char2.Uuid, 0.5 ),
				new MeasuredValue( char3.Uuid, 1 ),
				new MeasuredValue( char4.Uuid, 0.9 ),
				new MeasuredValue( char5.Uuid, 0.8 ),
				new MeasuredValue( char6.Uuid, 1.5 ),
			}.ToImmutableList();
			var attributes = EntityAttributeCollection.Empty
				.Insert( EntityAttribute.CreateDateAttribute( EntityAttribute.MeasurementTimeAttrKey, createdOn ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementCommentAttrKey, "Check this measurement" ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementInspectorNameAttrKey, "Max Mustermann" ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementMachineNameAttrKey, "Machine 213" ) )
				.Insert( EntityAttribute.CreateCatalogEntryIndexAttribute( EntityAttribute.MeasurementStatus, 1 ) );
			var measurement = new MeasurementBuilder
			{
				Uuid = Guid.NewGuid(),
				PartUuid = part.Uuid,
				Created = createdOn,
				Attributes = attributes,
				Values = values,
			}.ToImmutable();

			var properties = new List<NotificationProperty>();

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.NotableValuePolicy",
				AlarmService.NotableValuePolicy.RedAndYellow.ToString() ) );

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.ThresholdType",
				AlarmService.ThresholdType.RelativeCount.ToString() ) );

			// The relative threshold is passed as the string "20", while Part A passes its
			// absolute threshold as the number 2.
			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.RelativeThreshold",
				"20" ) );

			properties.Add( new NotificationProperty(
				"PiWeb.General.Language",
				builder.Culture.Name ) );

			// Reading measurement.Created gives the same instant as createdOn, because the builder
			// was given createdOn.
			var localizedCreatedOn = measurement.Created.ToString( "d", builder.Culture );

			// The notification is stamped two minutes after the measurement.
			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = $"Measurement of part '{part.Name}' in yellow or red range",
				Message = $"On {localizedCreatedOn} a measurement of part '{part.Name}' was notable." +
				          $"{Environment.NewLine}{Environment.NewLine}" +
				          $"There were 3 of 6 characteristics (50%) in yellow or red range." +
				          $"{Environment.NewLine}" +
				          $"The measurement exceeded the threshold of 20% of all characteristics in yellow or red range.",
				Source = "Measurement status",
				Created = createdOn.AddMinutes( 2 ),
				SyncTimestamp = DateTimeOffset.Now,
				Type = "MeasurementStatus",
				Priority = AlarmService.Priority.High,
				PartUuids = new[] { part.Uuid }.ToImmutableList(),
				CharacteristicUuids = new[] { char4.Uuid, char5.Uuid, char6.Uuid }.ToImmutableList(),
				MeasurementUuids = new[] { measurement.Uuid }.ToImmutableList(),
				Properties = properties.ToImmutableList(),
			}.ToNotification();

			builder.InspectionPlanItems.AddRange( new[] { part, char1, char2, char3, char4, char5, char6 } );
			builder.Measurements.Add( measurement );
			builder.Notifications.Add( notification );
		}

		/// <summary>
		/// Adds Part B, whose data does not fully line up: one characteristic has no limits, one
		/// value points to no characteristic, and Char 3 never reaches the inspection plan.
		/// </summary>
		private static void AddIncompleteSample( SampleDataSetBuilder builder )
		{
			var part = SampleDataFactory.CreatePart( "Part B" );

			var createdOn = DateTimeOffset.UtcNow.AddDays( -4 );

			var char1 = SampleDataFactory.CreateCharacteristic( part, "Char 1", -2, 2 );
			var char2 = SampleDataFactory.CreateCharacteristic( part, "Char 2", -1, 1 );
			var char3 = SampleDataFactory.CreateCharacteristic( part, "Char 3", 0, 2 );
			var char4 = SampleDataFactory.CreateCharacteristic( part, "Char 4", -1, 1 );
			var char5 = SampleDataFactory.CreateCharacteristic( part, "Char 5", 0, 0.5 );
			// Char 6 is created with null for both numbers, unlike every other characteristic in
			// this class.
			var char6 = SampleDataFactory.CreateCharacteristic( part, "Char 6", null, null );
			// The third value uses a fresh random Guid in place of char3.Uuid, so it matches no
			// characteristic in the data set.
			var values = new[]
			{
				new MeasuredValue( char1.Uuid, 1 ),
				new MeasuredValue( char2.Uuid, 0.5 ),
				new MeasuredValue( Guid.NewGuid(), 1 ),
				new MeasuredValue( char4.Uuid, 0.9 ),
				new MeasuredValue( char5.Uuid, 0.8 ),
				new MeasuredValue( char6.Uuid, 1.5 ),
			}.ToImmutableList();
			// Two attributes use the raw keys 6 and 14 in place of the named inspector and machine
			// keys used by the other two samples.
			var attributes = EntityAttributeCollection.Empty
				.Insert( EntityAttribute.CreateDateAttribute( EntityAttribute.MeasurementTimeAttrKey, createdOn ) )
				.Insert( EntityAttribute.CreateStringAttribute( EntityAttribute.MeasurementCommentAttrKey, "Check this measurement" ) )
				.Insert( EntityAttribute.CreateStringAttribute( 6, "555" ) )
				.Insert( EntityAttribute.CreateStringAttribute( 14, "Part Id" ) )
				.Insert( EntityAttribute.CreateCatalogEntryIndexAttribute( EntityAttribute.MeasurementStatus, 2 ) );
			var measurement = new MeasurementBuilder
			{
				Uuid = Guid.NewGuid(),
				PartUuid = part.Uuid,
				Created = createdOn,
				Attributes = attributes,
				Values = values,
			}.ToImmutable();

			var properties = new List<NotificationProperty>();

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.NotableValuePolicy",
				AlarmService.NotableValuePolicy.RedAndYellow.ToString() ) );

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.ThresholdType",
				AlarmService.ThresholdType.RelativeMeasuredCount.ToString() ) );

			properties.Add( new NotificationProperty(
				"PiWeb.Config.Measurement.RelativeThreshold",
				"20" ) );

			properties.Add( new NotificationProperty(
				"PiWeb.General.Language",
				builder.Culture.Name ) );

			var localizedCreatedOn = measurement.Created.ToString( "d", builder.Culture );

			// The text rounds 2 of 6 down to 33%, which is above the 20% threshold, and the policy
			// here counts measured characteristics only.
			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = $"Measurement of part '{part.Name}' in yellow or red range",
				Message = $"On {localizedCreatedOn} a measurement of part '{part.Name}' was notable." +
				          $"{Environment.NewLine}{Environment.NewLine}" +
				          $"There were 2 of 6 measured characteristics (33%) in yellow or red range." +
				          $"{Environment.NewLine}" +
				          $"The measurement exceeded the threshold of 20% of measured characteristics in yellow or red range.",
				Source = "Measurement status",
				Created = createdOn.AddMinutes( 10 ),
				SyncTimestamp = DateTimeOffset.Now,
				Type = "MeasurementStatus",
				Priority = AlarmService.Priority.High,
				PartUuids = new[] { part.Uuid }.ToImmutableList(),
				CharacteristicUuids = new[] { char2.Uuid, char3.Uuid, char4.Uuid, char5.Uuid, char6.Uuid }.ToImmutableList(),
				MeasurementUuids = new[] { measurement.Uuid }.ToImmutableList(),
				Properties = properties.ToImmutableList(),
			}.ToNotification();

			// char3 is left out here, so its UUID in the notification refers to no plan item in
			// this data set.
			builder.InspectionPlanItems.AddRange( new[] { part, char1, char2, char4, char5, char6 } );
			builder.Measurements.Add( measurement );
			builder.Notifications.Add( notification );
		}

		#endregion
	}

	#endregion
}
