/*
 * Builds the "Oscillation" demo data set from two scenarios. Each scenario creates a part with
 * characteristics X and Y and turns a fixed series of values into measurements. It pads those
 * measurements with generated ones before and after them, and adds one notification of type
 * "Oscillation" that points only at the core series. CreateSampleDataSet seeds a builder with a
 * root plan item and the attribute configuration. It then runs the short and the long scenario,
 * each appending to the same builder, and freezes it with ToImmutable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	/// <summary>
	/// Each CreateSampleDataSet call builds new data, with a new notification Uuid and timestamps
	/// taken from UtcNow at call time.
	/// </summary>
	public class OscillationSample : ISample
	{
		/// <summary>
		/// Short scenario: every value reverses direction from the one before (1.2 down to -2.5, up
		/// to -1.4, down to -2.7, and so on), and the series gets 20 generated measurements on each
		/// side.
		/// </summary>
		private static void AddSampleForMinimumOscillation(SampleDataSetBuilder builder)
		{
			var part = SampleDataFactory.CreatePart("PartF");

			var characteristicX = SampleDataFactory.CreateCharacteristic(part, "X", -3.0, 3);
			var characteristicY = SampleDataFactory.CreateCharacteristic(part, "Y", -2.5, 2.5);

			var measurements = new List<Measurement>();
			SampleDataFactory.FillMeasurements(measurements, DateTimeOffset.UtcNow, new[] { 1.2, -2.5, -1.4, -2.7, 2.1, 0.3, 1.3, 0.5, 1.0, -0.2, 0.4, -0.5, 2.5, 1.5 }, part.Uuid, characteristicX.Uuid, characteristicY.Uuid);

			// The padding goes into a copy, so measurements, and with it the notification's
			// MeasurementUuids and the count in the message, holds only the series above; First()
			// throws if FillMeasurements leaves the list empty.
			var sampleMeasurements = measurements.ToList();
			var first = measurements.First();
			sampleMeasurements.AddRange(SampleDataFactory.CreateMeasurementsBefore(first, 20, characteristicX, characteristicY));
			var last = measurements.Last();
			sampleMeasurements.AddRange(SampleDataFactory.CreateMeasurementsAfter(last, 20, characteristicX, characteristicY));

			var measurementDateStart = measurements.First().Created;
			var measurementDateEnd = measurements.Last().Created;

			// Both dates are converted to local time and formatted with the short date pattern "d"
			// of builder.Culture; the count excludes the padding measurements.
			var message = $"In the period from {measurementDateStart.ToLocalTime().ToString("d", builder.Culture)} until {string.Format("{0}, {1} ", measurementDateEnd.ToLocalTime().ToString("d", builder.Culture), measurements.Count)}" +
				$"measured values of characteristic '{characteristicX.Name}' were notable." + Environment.NewLine +
				Environment.NewLine +
				"The measured values created an oscillating progress (alternately ascending and descending).";

			var properties = new List<NotificationProperty> {
				// language is required for formatting numbers in the notification's localization (tokens)
				new NotificationProperty("PiWeb.General.Language", builder.Culture.Name)
			};

			// The notification names the part and characteristic X only, although the measurements
			// also carry values for Y.
			var notification = new NotificationBuilder {
				Uuid = Guid.NewGuid(),
				Subject = $"Measured values of '{characteristicX.Name}' in oscillation",
				Message = message,
				Source = "Measured value oscillation",
				Created = DateTimeOffset.UtcNow,
				SyncTimestamp = DateTimeOffset.UtcNow,
				Type = "Oscillation",
				PartUuids = ImmutableList.ToImmutableList(new[] { part.Uuid }),
				CharacteristicUuids = ImmutableList.ToImmutableList(new[] { characteristicX.Uuid }),
				MeasurementUuids = ImmutableList.ToImmutableList(measurements.Select(m => m.Uuid)),
				Properties = ImmutableList.ToImmutableList(properties),
			}.ToNotification();

			// Stored measurements include the padding, so the data set holds more measurements
			// than the notification references.
			builder.InspectionPlanItems.AddRange(new[] { part, characteristicX, characteristicY });
			builder.Measurements.AddRange(sampleMeasurements);
			builder.Notifications.Add(notification);
		}

		/// <summary>
		/// Long scenario: 36 values (19 plus 17) that also reverse direction at every step, padded
		/// with 20 generated measurements before and only 2 after.
		/// </summary>
		private static void AddSampleForLongOscillation(SampleDataSetBuilder builder)
		{
			var part = SampleDataFactory.CreatePart("Part L");

			var characteristicX = SampleDataFactory.CreateCharacteristic(part, "X", -10.0, -5);
			var characteristicY = SampleDataFactory.CreateCharacteristic(part, "Y", -2.5, 2.5);

			var values = new List<double> {
				-12.0, -10.0, -10.3, -5.0, -5.6, -5.0, -5.6, -5.0, -5.6, -4.0,
				-7.6, -5.0, -5.6, -5.0, -6.3, -4.3, -5.6, -2.0, -5.6,
			};
			values.AddRange(new[] { -3.9, -7.6, -4.8, -7.1, -5.0, -5.1, -4.0, -5.6, -3.9, -7.0, -5.0, -6.0, -5.0, -8.0, -3.0, -6.0, -4.5 });

			var measurements = new List<Measurement>();
			SampleDataFactory.FillMeasurements(measurements, DateTimeOffset.UtcNow, values.ToArray(), part.Uuid, characteristicX.Uuid, characteristicY.Uuid);

			var sampleMeasurements = measurements.ToList();
			// Index access throws ArgumentOutOfRangeException instead of InvalidOperationException
			// if the list is empty.
			var first = measurements[0];
			sampleMeasurements.AddRange(SampleDataFactory.CreateMeasurementsBefore(first, 20, characteristicX, characteristicY));
			var last = measurements[measurements.Count - 1];
			sampleMeasurements.AddRange(SampleDataFactory.CreateMeasurementsAfter(last, 2, characteristicX, characteristicY));

			var measurementDateStart = measurements[0].Created;
			var measurementDateEnd = measurements[measurements.Count - 1].Created;

			var message = $"In the period from {measurementDateStart.ToLocalTime().ToString("d", builder.Culture)} until {string.Format("{0}, {1} ", measurementDateEnd.ToLocalTime().ToString("d", builder.Culture), measurements.Count)}" +
				$"measured values of characteristic '{characteristicX.Name}' were notable." + Environment.NewLine +
				Environment.NewLine +
				"The measured values created an oscillating progress (alternately ascending and descending).";

			var properties = new List<NotificationProperty> {
				// language is required for formatting numbers in the notification's localization (tokens)
				new NotificationProperty("PiWeb.General.Language", builder.Culture.Name)
			};

			var notification = new NotificationBuilder {
				Uuid = Guid.NewGuid(),
				Subject = $"Measured values of '{characteristicX.Name}' in oscillation",
				Message = message,
				Source = "Measured value oscillation",
				Created = DateTimeOffset.UtcNow,
				SyncTimestamp = DateTimeOffset.UtcNow,
				Type = "Oscillation",
				PartUuids = ImmutableList.ToImmutableList(new[] { part.Uuid }),
				CharacteristicUuids = ImmutableList.ToImmutableList(new[] { characteristicX.Uuid }),
				MeasurementUuids = ImmutableList.ToImmutableList(measurements.Select(m => m.Uuid)),
				Properties = ImmutableList.ToImmutableList(properties),
			}.ToNotification();

			builder.InspectionPlanItems.AddRange(new[] { part, characteristicX, characteristicY });
			builder.Measurements.AddRange(sampleMeasurements);
			builder.Notifications.Add(notification);
		}

		#region ISample
		public string Name
		{
			get
			{
				return "Oscillation";
			}
		}

		public SampleDataSet CreateSampleDataSet()
		{
			// The collection initializer adds a root plan item with Guid.Empty ahead of every
			// scenario's items.
			var builder = new SampleDataSetBuilder
			{ 
				Name = Name,
				InspectionPlanItems = { new InspectionPlanItem(Guid.Empty, PathInformation.Root)},
			};

			// The attribute configuration is added before the scenarios run.
			SampleDataFactory.AddSampleAttributeConfiguration(builder);

			AddSampleForMinimumOscillation(builder);	// Characteristic within limits with uptrend and downtrend
			AddSampleForLongOscillation(builder);

			// Freezes everything added by both scenarios into one immutable data set.
			return builder.ToImmutable();
		}
		#endregion
	}
}
