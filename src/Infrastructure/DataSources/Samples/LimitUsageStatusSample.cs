/*
 * Builds a demo data set of limit-usage notifications. It starts with one root inspection plan
 * item and the sample attribute configuration, then runs three scenarios. Each scenario creates a
 * part with characteristics A and B and fills a first batch of measurements. It captures that
 * batch's uuids and then adds more history. Last, it builds one notification that points to
 * characteristic A and only the captured batch, and appends everything to the shared builder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	/// <summary>
	/// Sample registered under the name "LimitUsage"; the scenarios differ in tolerance, the
	/// tolerance limit, and the usage percentage in the notification properties.
	/// </summary>
	public class LimitUsageStatusSample : ISample
	{
		#region Properties

		/// <summary>
		/// Also used as the data set name in CreateSampleDataSet, so both always match.
		/// </summary>
		public string Name => "LimitUsage";

		#endregion

		#region Methods

		public SampleDataSet CreateSampleDataSet()
		{
			// The root item uses Guid.Empty and the root path, so parts created by the scenarios
			// sit under a fixed root entry.
			var dataSetBuilder = new SampleDataSetBuilder
			{
				Name = Name,
				InspectionPlanItems = { new InspectionPlanItem( Guid.Empty, PathInformation.Root ) }
			};

			// The attribute configuration is added before any scenario adds items, measurements or
			// notifications.
			SampleDataFactory.AddSampleAttributeConfiguration( dataSetBuilder );


			// Each scenario appends to the same builder, so the final data set holds three parts,
			// six characteristics beside the root, and three notifications.
			AddSampleWithBothBoundariesAboveZero( dataSetBuilder );

			AddSampleWithWarnBoundary( dataSetBuilder );

			AddSampleForSingleMeasurement( dataSetBuilder );

			return dataSetBuilder.ToImmutable();
		}

		/// <summary>
		/// Tolerance 4.5 to 7.5 with notable values 4, 4.1 and 4, all below the lower tolerance;
		/// the notification uses the Max limit with 120 percent.
		/// </summary>
		private static void AddSampleWithBothBoundariesAboveZero( SampleDataSetBuilder builder )
		{
			// The Tolerance value only supplies the bounds for characteristic A.
			var tolerance = new Tolerance( 4.5, 7.5 );

			var part = SampleDataFactory.CreatePart( "PartA" );

			var characteristicA = SampleDataFactory.CreateCharacteristic( part, "A", lowerTol: tolerance.LowerTol, upperTol: tolerance.UpperTol );
			var characteristicB = SampleDataFactory.CreateCharacteristic( part, "B", lowerTol: -0.5, upperTol: 0.5 );

			var measurements = new List<Measurement>();
			// The notable batch is anchored three days before the current UTC time.
			var timestamp = DateTimeOffset.UtcNow.AddDays( -3 );
			SampleDataFactory.FillMeasurements( measurements, timestamp, new[] { 4, 4.1, 4 }, part.Uuid, characteristicA.Uuid, characteristicB.Uuid );
			// Taken right after the first fill, while the list holds only that batch, so later
			// history is not referenced by the notification.
			var minMax = measurements.Select( m => m.Uuid ).ToList();
			// The end of the reported period is the Created value of the last measurement of the
			// first batch; the indexing needs that fill to have added at least one measurement.
			var date = measurements[measurements.Count - 1].Created;

			// History starts 21 hours before the notable batch; its values mostly lie between 4.1
			// and 4.9.
			SampleDataFactory.FillMeasurements( measurements, timestamp.AddHours( -21 ), new[] { 4.9, 4.6, 4.4, 4.5, 4.1, 4.1, 4.25, 4.1, 4.3, 4.7, 4.6, 4.6, 4.5, 4.28, 4.4, 4.8, 4.9, 4.25, 4.5, 4.6 }, part.Uuid, characteristicA.Uuid, characteristicB.Uuid );
			// A further batch starts at the end date of the notable batch; it contains one value,
			// 5.5, inside the tolerance.
			SampleDataFactory.FillMeasurements( measurements, date, new[] { 4.9, 4.6, 4.28, 4.31, 4.5, 4.7, 4.6, 4.6, 5.5, 4.81, 4.4, 4.8, 4.9, 4.3, 4.25, 4.5, 4.6 }, part.Uuid, characteristicA.Uuid, characteristicB.Uuid );

			// Only this scenario adds an alarm rule definition uuid; the limit is stored by its
			// enum name.
			var properties = new List<NotificationProperty>
			{
				new NotificationProperty( "PiWeb.Config.Measurement.Limit", WellKnownToleranceLimits.Max.ToString() ),
				new NotificationProperty( "PiWeb.Config.Measurement.MaxLimitUsage", 120 ),
				new NotificationProperty( "PiWeb.General.Language", builder.Culture.Name ),
				new NotificationProperty( "PiWeb.General.AlarmRuleDefinitionUuid", "881B7456-AABE-4D5B-9A12-15B14562AB97" )
			};

			var wellKnownLimitName = GetLimitLocalization( WellKnownToleranceLimits.Max, builder.Culture );
			// Dates are turned to local time and formatted with the culture's short date pattern,
			// so the text depends on the machine time zone and builder.Culture; the count comes
			// from the captured uuids, not a fixed number.
			var message = "In the period from "
			              + timestamp.ToLocalTime().ToString( "d", builder.Culture )
			              + " until "
			              + $"{date.ToLocalTime().ToString( "d", builder.Culture )}, {minMax.Count} measured "
			              + $"values of characteristic '{characteristicA.Name}' were notable."
			              + Environment.NewLine
			              + Environment.NewLine
			              + $"The measured values exceeded 120% of '{wellKnownLimitName}'.";

			var subject = $"Measured values of '{characteristicA.Name}' exceeded 120% {wellKnownLimitName}";
			// Created and SyncTimestamp are both one hour after the end of the notable batch, so
			// the notification comes after the measurements it names.
			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = subject,
				Message = message,
				Source = "Limit usage",
				Created = date.AddHours( 1 ),
				SyncTimestamp = date.AddHours( 1 ),
				Type = "LimitUsage",
				PartUuids = ImmutableList<Guid>.Empty.Add( part.Uuid ),
				CharacteristicUuids = ImmutableList<Guid>.Empty.Add( characteristicA.Uuid ),
				MeasurementUuids = ImmutableList<Guid>.Empty.AddRange( minMax ),
				Properties = ImmutableList<NotificationProperty>.Empty.AddRange( properties )
			}.ToNotification();

			// Characteristic B gets measurements but is not named by the notification.
			builder.InspectionPlanItems.AddRange( new[] { part, characteristicA, characteristicB } );
			builder.Measurements.AddRange( measurements );
			builder.Notifications.Add( notification );
		}

		/// <summary>
		/// Tolerance -2 to 2 with notable values 2.3, 2.5, 2.4 and 2.3, all above the upper
		/// tolerance; the notification uses the Min limit with 150 percent.
		/// </summary>
		private static void AddSampleWithWarnBoundary( SampleDataSetBuilder builder )
		{
			var tolerance = new Tolerance( -2, 2 );

			var part = SampleDataFactory.CreatePart( "PartB" );

			var characteristicA = SampleDataFactory.CreateCharacteristic( part, "A", lowerTol: tolerance.LowerTol, upperTol: tolerance.UpperTol );
			var characteristicB = SampleDataFactory.CreateCharacteristic( part, "B", lowerTol: -0.5, upperTol: 0.5 );

			var measurements = new List<Measurement>();
			var timestamp = DateTimeOffset.UtcNow.AddDays( -3 );
			SampleDataFactory.FillMeasurements( measurements, timestamp, new[] { 2.3, 2.5, 2.4, 2.3 }, part.Uuid, characteristicA.Uuid, characteristicB.Uuid );
			var minMaxUuids = measurements.Select( m => m.Uuid ).ToList();
			var date = measurements[measurements.Count - 1].Created;

			// History begins 19 hours earlier and rises from -1.3 to 2.1, ending at the notable
			// range.
			SampleDataFactory.FillMeasurements( measurements, timestamp.AddHours( -19 ),
				new[] { -1.3, -1.5, -1.1, -1.1, -1.25,
				-0.9, -0.3, -0.1, 0.2, 0.6, 0.5, 0.28, 0.4, 0.6, 0.7, 1.25, 1.8, 2, 2.1 },
				part.Uuid, characteristicA.Uuid, characteristicB.Uuid );

			// The batch after the end date falls back from 2.1 to 0.6.
			SampleDataFactory.FillMeasurements( measurements, date,
				new[] { 2.1, 1.8, 1.6, 1.28, 1.31, 1.5, 1.7, 1.6, 1.6, 1.5, 0.81,
				0.4, 0.8, 0.9, 0.3, 0.25, 0.5, 0.6 },
				part.Uuid, characteristicA.Uuid, characteristicB.Uuid );

			var properties = new List<NotificationProperty>
			{
				new NotificationProperty( "PiWeb.Config.Measurement.Limit", WellKnownToleranceLimits.Min.ToString() ),
				new NotificationProperty( "PiWeb.Config.Measurement.MaxLimitUsage", 150 ),
				new NotificationProperty( "PiWeb.General.Language", builder.Culture.Name )
			};

			var wellKnownLimitName = GetLimitLocalization( WellKnownToleranceLimits.Min, builder.Culture );
			var message = "In the period from "
			              + timestamp.ToLocalTime().ToString( "d", builder.Culture )
			              + " until "
			              + $"{date.ToLocalTime().ToString( "d", builder.Culture )}, {minMaxUuids.Count} measured "
			              + $"values of characteristic '{characteristicA.Name}' were notable."
			              + Environment.NewLine
			              + Environment.NewLine
			              + $"The measured values exceeded 150% of '{wellKnownLimitName}'.";

			var subject = $"Measured values of '{characteristicA.Name}' exceeded 150% {wellKnownLimitName}";
			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = subject,
				Message = message,
				Source = "Limit usage",
				Created = date.AddHours( 1 ),
				SyncTimestamp = date.AddHours( 1 ),
				Type = "LimitUsage",
				PartUuids = ImmutableList<Guid>.Empty.Add( part.Uuid ),
				CharacteristicUuids = ImmutableList<Guid>.Empty.Add( characteristicA.Uuid ),
				MeasurementUuids = ImmutableList<Guid>.Empty.AddRange( minMaxUuids ),
				Properties = ImmutableList<NotificationProperty>.Empty.AddRange( properties )
			}.ToNotification();

			builder.InspectionPlanItems.AddRange( new[] { part, characteristicA, characteristicB } );
			builder.Measurements.AddRange( measurements );
			builder.Notifications.Add( notification );
		}

		/// <summary>
		/// Shows a notification for one measured value; characteristic A is rebuilt with extra
		/// attributes, and the notification uses the Avg limit with 80 percent.
		/// </summary>
		private static void AddSampleForSingleMeasurement( SampleDataSetBuilder builder )
		{
			var part = SampleDataFactory.CreatePart( "Part C" );
			var initialCharacteristic = SampleDataFactory.CreateCharacteristic( part, "A", lowerTol: -0.5, upperTol: 1.5 );
			// Starts from a copy of the generated characteristic's attributes so the tolerances
			// -0.5 and 1.5 are kept.
			var attributes = EntityAttributeCollection.Empty.InsertRange( initialCharacteristic.EntityAttributes );

			// Insert returns a new collection, so each result is assigned back to attributes.
			attributes = attributes.Insert( EntityAttribute.CreateCatalogEntryIndexAttribute( 2120, 2 ) );
			attributes = attributes.Insert( EntityAttribute.CreateDoubleAttribute( 2114, 0 ) );
			attributes = attributes.Insert( EntityAttribute.CreateDoubleAttribute( 2115, 2 ) );
			// The rebuilt item gets a new Guid but the same path as the generated one; only the
			// rebuilt item is added to the builder.
			var characteristicA = new InspectionPlanItem(
				Guid.NewGuid(),
				PathInformation.Combine( part.Path, PathElement.Char( initialCharacteristic.Name ) ),
				EntityAttributeCollection.Empty.InsertRange( attributes ) );


			var characteristicB = SampleDataFactory.CreateCharacteristic( part, "B", lowerTol: -0.5, upperTol: 0.5 );

			var measurements = new List<Measurement>();
			// No separate period start exists here; the single measurement's date is used
			// directly.
			var date = DateTimeOffset.UtcNow.AddDays( -3 );

			// One value, 1.8, lies above the upper tolerance 1.5; its uuid is captured before
			// history is added.
			SampleDataFactory.FillMeasurements( measurements, date, new[] { 1.8 }, part.Uuid, characteristicA.Uuid, characteristicB.Uuid );
			var minMaxUuids = measurements.Select( m => m.Uuid ).ToList();

			// History starts 17 hours earlier, with values from 0.8 to 1.55.
			SampleDataFactory.FillMeasurements( measurements, date.AddHours( -17 ),
				new[] { 0.9, 1, 1.2, 1.4, 1.55, 1.5, 1.55, 1.4, 1.5, 1.1, 0.9, 0.8, 0.9, 1, 1.1, 1.3, 1.5 },
				part.Uuid, characteristicA.Uuid, characteristicB.Uuid );

			var properties = new List<NotificationProperty>
			{
				new NotificationProperty( "PiWeb.Config.Measurement.Limit", WellKnownToleranceLimits.Avg.ToString() ),
				new NotificationProperty( "PiWeb.Config.Measurement.MaxLimitUsage", 80 ),
				new NotificationProperty( "PiWeb.General.Language", builder.Culture.Name )
			};

			var wellKnownLimitName = GetLimitLocalization( WellKnownToleranceLimits.Avg, builder.Culture );
			// For one value the message names a day and time, using the culture's short date and
			// short time patterns.
			var message = "On "
			              + date.ToLocalTime().ToString( "d", builder.Culture )
			              + " at "
			              + date.ToLocalTime().ToString( "t", builder.Culture )
			              + $" a measured value of characteristic '{characteristicA.Name}' was notable."
			              + Environment.NewLine
			              + Environment.NewLine
			              + $"The measured value exceeded 80% of '{wellKnownLimitName}'.";

			var subject = $"Measured values of '{characteristicA.Name}' exceeded 80% {wellKnownLimitName}";
			var notification = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = subject,
				Message = message,
				Source = "Limit usage",
				Created = date.AddHours( 1 ),
				SyncTimestamp = date.AddHours( 1 ),
				Type = "LimitUsage",
				PartUuids = ImmutableList<Guid>.Empty.Add( part.Uuid ),
				CharacteristicUuids = ImmutableList<Guid>.Empty.Add( characteristicA.Uuid ),
				MeasurementUuids = ImmutableList<Guid>.Empty.AddRange( minMaxUuids ),
				Properties = ImmutableList<NotificationProperty>.Empty.AddRange( properties )
			}.ToNotification();

			builder.InspectionPlanItems.AddRange( new[] { part, characteristicA, characteristicB } );
			builder.Measurements.AddRange( measurements );
			builder.Notifications.Add( notification );
		}

		/// <summary>
		/// Looks up the display name in the resources of the WellKnownToleranceLimits type, keyed
		/// by the enum member's name, in the given culture.
		/// </summary>
		private static string GetLimitLocalization( WellKnownToleranceLimits limit, CultureInfo culture )
		{
			return ResourceHelper.Get( typeof( WellKnownToleranceLimits ), limit.ToString(), culture );
		}

		#endregion
	}
}
