/*
 * Builds a named sample data set of parts, characteristics, measurements and measured-value-status
 * notifications. CreateSampleDataSet seeds a builder with a root inspection plan item and the
 * sample attribute configuration, then runs three private scenario methods in turn. Each scenario
 * appends its own part, two characteristics, a few hand-placed measurements with requested filler
 * on both sides, and one notification naming the notable measurements. All scenarios write into
 * the same builder's lists, and ToImmutable is called only once, after the last scenario. ToJson
 * turns a characteristic filter into a notification property value for the first scenario.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AlarmService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	/// <summary>
	/// Supplies the "MeasuredValueStatus" sample through ISample; holds no state of its own, so
	/// each CreateSampleDataSet call builds a fresh set with new Guids and times.
	/// </summary>
	public class MeasuredValueStatusSample : ISample
	{
		/// <summary>
		/// Scenario with a single notable value: Characteristic A gets 1.0 three days ago, outside
		/// the -0.5/0.5 pair passed to CreateCharacteristic, while its neighbours one hour earlier
		/// and later stay inside.
		/// </summary>
		private static void AddSampleForOneMeasuredValueHasDefinedStatus(SampleDataSetBuilder builder)
		{
			var partY = SampleDataFactory.CreatePart("Part Y");
			// Both characteristics are given "FilterTest", the same value the filter condition
			// below compares the characteristic abbreviation against.
			var characteristic = SampleDataFactory.CreateCharacteristic(partY, "Characteristic A", "FilterTest", -0.5, 0.5);
			var otherCharacteristic = SampleDataFactory.CreateCharacteristic(partY, "Characteristic B", "FilterTest", -0.5, 0.5);

			// All measurement times derive from this one UTC instant, so the data always sits
			// about three days before the call.
			var now = DateTimeOffset.UtcNow;

			// Only characteristic A is out of the pair here; B's 0.0 stays inside, which is why
			// the notification lists characteristic A alone.
			var measurement1OfCharacteristicWithRedValue =
				SampleDataFactory.CreateMeasurementBuilder(partY.Uuid, now.AddDays(-3),
					new MeasuredValue(characteristic.Uuid, 1.0),
					new MeasuredValue(otherCharacteristic.Uuid, 0.0)
				).ToImmutable();
			// The one-hour offsets put the in-pair neighbours at T-1h and T+1h around the notable
			// measurement at T.
			var measurement2 = SampleDataFactory.CreateMeasurementBuilder(partY.Uuid, measurement1OfCharacteristicWithRedValue.Created.AddHours(-1),
				new MeasuredValue(characteristic.Uuid, 0.1),
				new MeasuredValue(otherCharacteristic.Uuid, 0.2))
				.ToImmutable();
			var measurement3 = SampleDataFactory.CreateMeasurementBuilder(partY.Uuid, measurement1OfCharacteristicWithRedValue.Created.AddHours(1),
				new MeasuredValue(characteristic.Uuid, 0.1),
				new MeasuredValue(otherCharacteristic.Uuid, 0.2))
				.ToImmutable();

			// Filler is requested once on each side (20 each) around measurement2 and
			// measurement3, so no two measurements share a time.
			var measurements =
				new[] { measurement1OfCharacteristicWithRedValue, measurement2, measurement3 }
					.Concat(SampleDataFactory.CreateMeasurementsBefore(measurement2, 20, characteristic, otherCharacteristic))
					.Concat(SampleDataFactory.CreateMeasurementsAfter(measurement3, 20, characteristic, otherCharacteristic));

			var messageDate = measurement1OfCharacteristicWithRedValue.Created;
			// Date and time are formatted with builder.Culture, so the message text changes with
			// the culture, matching the language property set from the same culture's name.
			var message = $"On {messageDate.ToString("d", builder.Culture)} at {messageDate.ToString("t", builder.Culture)} a measured value of characteristic '{characteristic.Name}' was notable.{Environment.NewLine}{Environment.NewLine}" +
						  "The measured value was in red range.";

			// A single Equal condition on CharacteristicAbbreviation; ToJson serializes it for the
			// filter property.
			var conditions = new AttributeFilterConditions(
				new[]
				{
					new AttributeFilterCondition(EntityAttribute.CharacteristicAbbreviation, Api.DataService.Rest.Operation.Equal, "FilterTest")
				});

			var properties = new List<NotificationProperty>
			{
				new NotificationProperty("PiWeb.Config.Filter.Characteristic", ToJson(conditions)),
				new NotificationProperty("PiWeb.Config.Measurement.NotableValuePolicy", NotableValuePolicy.StatusAndPatterns.ToString()),
				new NotificationProperty("PiWeb.General.Language", builder.Culture.Name)
			};

			// Only the notable measurement and characteristic A are referenced; SyncTimestamp uses
			// the local-offset current time, unlike Created, which takes the measurement's time.
			var notificationBuilder = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = "Measured values of '" + characteristic.Name + "' in red range",
				Message = message,
				Source = "Measured value status",
				Created = measurement1OfCharacteristicWithRedValue.Created,
				SyncTimestamp = DateTimeOffset.Now,
				Type = "MeasuredValueStatus",
				PartUuids = new[] { partY.Uuid }.ToImmutableList(),
				CharacteristicUuids = new[] { characteristic.Uuid }.ToImmutableList(),
				MeasurementUuids = new[] { measurement1OfCharacteristicWithRedValue.Uuid }.ToImmutableList(),
				Properties = properties.ToImmutableList()
			};
			var notification = notificationBuilder.ToNotification();

			// The part and both characteristics go in together with the measurements that point at
			// their Uuids.
			builder.InspectionPlanItems.AddRange(new[] { partY, characteristic, otherCharacteristic });
			builder.Measurements.AddRange(measurements);
			builder.Notifications.Add(notification);
		}

		/// <summary>
		/// Scenario with a run of notable values: with T as three days ago, A is 1.0 at T, 1.5 at
		/// T+1h and 1.1 at T+2h, all outside -0.5/0.5, bracketed by 0.1 at T-1h and T+3h.
		/// </summary>
		private static void AddSampleForMultipleMeasuredValuesWithDefinedStatus(SampleDataSetBuilder builder)
		{
			var partX = SampleDataFactory.CreatePart("Part X");
			// A null abbreviation is passed here, so these characteristics would not equal
			// "FilterTest"; this scenario also sets no filter property.
			var characteristic = SampleDataFactory.CreateCharacteristic(partX, "A", null, -0.5, 0.5);
			var otherCharacteristic = SampleDataFactory.CreateCharacteristic(partX, "B", null, -0.5, 0.5);

			var now = DateTimeOffset.UtcNow;

			var measurement1 = SampleDataFactory.CreateMeasurementBuilder(partX.Uuid, now.AddDays(-3),
				new MeasuredValue(characteristic.Uuid, 1.0),
				new MeasuredValue(otherCharacteristic.Uuid, 2.0)
			).ToImmutable();
			var measurement2 = SampleDataFactory.CreateMeasurementBuilder(partX.Uuid, measurement1.Created.AddHours(1),
				new MeasuredValue(characteristic.Uuid, 1.5),
				new MeasuredValue(otherCharacteristic.Uuid, 2.5))
				.ToImmutable();
			var measurement3 = SampleDataFactory.CreateMeasurementBuilder(partX.Uuid, measurement1.Created.AddHours(2),
				new MeasuredValue(characteristic.Uuid, 1.1),
				new MeasuredValue(otherCharacteristic.Uuid, 2.2))
				.ToImmutable();
			var measurement4 = SampleDataFactory.CreateMeasurementBuilder(partX.Uuid, measurement1.Created.AddHours(-1),
				new MeasuredValue(characteristic.Uuid, 0.1),
				new MeasuredValue(otherCharacteristic.Uuid, 0.2))
				.ToImmutable();
			var measurement5 = SampleDataFactory.CreateMeasurementBuilder(partX.Uuid, measurement3.Created.AddHours(1),
				new MeasuredValue(characteristic.Uuid, 0.1),
				new MeasuredValue(otherCharacteristic.Uuid, 0.2))
				.ToImmutable();

			// Filler is anchored to measurement4 and measurement5, the earliest and latest of the
			// five, so it extends outward from T-1h and T+3h.
			var measurements =
				new[] { measurement1, measurement2, measurement3, measurement4, measurement5 }
					.Concat(SampleDataFactory.CreateMeasurementsBefore(measurement4, 20, characteristic, otherCharacteristic))
					.Concat(SampleDataFactory.CreateMeasurementsAfter(measurement5, 20, characteristic, otherCharacteristic));

			// The period runs from measurement1's time to measurement3's, and the date is taken
			// from measurement3; "3" matches the three Uuids listed below.
			var message = $"In the period from {measurement1.Created.ToString("t", builder.Culture)} until {measurement3.Created.ToString("t", builder.Culture)} on {measurement3.Created.ToString("d", builder.Culture)}, 3 measured values of characteristic '{characteristic.Name}' were notable.{Environment.NewLine}" +
						  $"{Environment.NewLine}" +
						  "The measured values were in yellow or red range.";

			var properties = new List<NotificationProperty>
			{
				new NotificationProperty("PiWeb.Config.Measurement.NotableValuePolicy", NotableValuePolicy.StatusAndPatterns.ToString()),
				new NotificationProperty("PiWeb.General.Language", builder.Culture.Name)
			};

			// Here SyncTimestamp is set to measurement3's time, the end of the notable run, rather
			// than the current time.
			var notificationBuilder = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = $"Measured values of '{characteristic.Name}' in yellow or red range",
				Message = message,
				Source = "Measured value status",
				Created = measurement1.Created,
				SyncTimestamp = measurement3.Created,
				Type = "MeasuredValueStatus",
				PartUuids = new[] { partX.Uuid }.ToImmutableList(),
				CharacteristicUuids = new[] { characteristic.Uuid }.ToImmutableList(),
				MeasurementUuids = new[] { measurement1.Uuid, measurement2.Uuid, measurement3.Uuid }.ToImmutableList(),
				Properties = properties.ToImmutableList()
			};
			var notification = notificationBuilder.ToNotification();

			builder.InspectionPlanItems.AddRange(new[] { partX, characteristic, otherCharacteristic });
			builder.Measurements.AddRange(measurements);
			builder.Notifications.Add(notification);
		}

		/// <summary>
		/// Scenario where the neighbours are notable too: A is 1.1 at T-1h, 1.0 at T and 2.1 at
		/// T+1h, all outside -0.5/0.5, yet the notification references only the measurement at T.
		/// </summary>
		private static void AddSampleForOneMeasuredValueWithDefinedStatusWithNearbyMeasuredValueWithDefinedStatus(SampleDataSetBuilder builder)
		{
			var partZ = SampleDataFactory.CreatePart("Part Z");
			var characteristic = SampleDataFactory.CreateCharacteristic(partZ, "A", null, -0.5, 0.5);
			var otherCharacteristic = SampleDataFactory.CreateCharacteristic(partZ, "B", null, -0.5, 0.5);

			var now = DateTimeOffset.UtcNow;

			var measurement1OfCharacteristicWithRedValue = SampleDataFactory.CreateMeasurementBuilder(partZ.Uuid, now.AddDays(-3),
				new MeasuredValue(characteristic.Uuid, 1.0),
				new MeasuredValue(otherCharacteristic.Uuid, 2.0)
			).ToImmutable();
			var measurement2 = SampleDataFactory.CreateMeasurementBuilder(partZ.Uuid, measurement1OfCharacteristicWithRedValue.Created.AddHours(-1),
				new MeasuredValue(characteristic.Uuid, 1.1),
				new MeasuredValue(otherCharacteristic.Uuid, 1.2))
				.ToImmutable();
			var measurement3 = SampleDataFactory.CreateMeasurementBuilder(partZ.Uuid, measurement1OfCharacteristicWithRedValue.Created.AddHours(1),
				new MeasuredValue(characteristic.Uuid, 2.1),
				new MeasuredValue(otherCharacteristic.Uuid, 2.2))
				.ToImmutable();

			// The array lists the three measurements in time order, T-1h, T, T+1h, with filler
			// before the first and after the last.
			var measurements =
				new[] { measurement2, measurement1OfCharacteristicWithRedValue, measurement3 }
					.Concat(SampleDataFactory.CreateMeasurementsBefore(measurement2, 20, characteristic, otherCharacteristic))
					.Concat(SampleDataFactory.CreateMeasurementsAfter(measurement3, 20, characteristic, otherCharacteristic));

			var messageDate = measurement1OfCharacteristicWithRedValue.Created;
			var message = $"On {messageDate.ToString("d", builder.Culture)} at {messageDate.ToString("t", builder.Culture)} a measured value of characteristic '{characteristic.Name}' was notable.{Environment.NewLine}{Environment.NewLine}" +
						  "The measured value was in red range.";

			var properties = new List<NotificationProperty>
			{
				new NotificationProperty("PiWeb.Config.Measurement.NotableValuePolicy", NotableValuePolicy.StatusAndPatterns.ToString()),
				new NotificationProperty("PiWeb.General.Language", builder.Culture.Name)
			};

			// Subject and message describe one red value even though the nearby measurements also
			// lie outside the pair.
			var notificationBuilder = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Subject = $"Measured values of '{characteristic.Name}' in red range",
				Message = message,
				Source = "Measured value status",
				Created = measurement1OfCharacteristicWithRedValue.Created,
				SyncTimestamp = DateTimeOffset.Now,
				Type = "MeasuredValueStatus",
				PartUuids = new[] { partZ.Uuid }.ToImmutableList(),
				CharacteristicUuids = new[] { characteristic.Uuid }.ToImmutableList(),
				MeasurementUuids = new[] { measurement1OfCharacteristicWithRedValue.Uuid }.ToImmutableList(),
				Properties = properties.ToImmutableList()
			};
			var notification = notificationBuilder.ToNotification();

			builder.InspectionPlanItems.AddRange(new[] { partZ, characteristic, otherCharacteristic });
			builder.Measurements.AddRange(measurements);
			builder.Notifications.Add(notification);
		}

		/// <summary>
		/// Returns null for null conditions, an empty string for empty conditions, and otherwise a
		/// JSON array of each condition's view model.
		/// </summary>
		private static string ToJson(AttributeFilterConditions conditions)
		{
			if (conditions == null)
				return null;

			if (conditions.IsEmpty())
				return "";

			return Newtonsoft.Json.JsonConvert.SerializeObject(from c in conditions
															   select c.CreateViewModel());
		}

		#region Implementation of ISample

		/// <summary>
		/// Also used as the data set builder's Name, so the set and the sample share one
		/// identifier.
		/// </summary>
		public string Name => "MeasuredValueStatus";

		/// <summary>
		/// Order matters only in that the root item and attribute configuration are added before
		/// the scenarios; the scenarios themselves are independent and each appends to the shared
		/// builder.
		/// </summary>
		public SampleDataSet CreateSampleDataSet()
		{
			var builder = new SampleDataSetBuilder
			{
				Name = Name,

				InspectionPlanItems = { new Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem(Guid.Empty, Api.DataService.Rest.PathInformation.Root) }
			};

			SampleDataFactory.AddSampleAttributeConfiguration(builder);

			AddSampleForOneMeasuredValueHasDefinedStatus(builder);
			AddSampleForMultipleMeasuredValuesWithDefinedStatus(builder);
			AddSampleForOneMeasuredValueWithDefinedStatusWithNearbyMeasuredValueWithDefinedStatus(builder);

			// Freezes everything the three scenarios appended into a single SampleDataSet.
			return builder.ToImmutable();
		}

		#endregion
	}
}
