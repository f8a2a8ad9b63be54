/*
 * Builds an in-memory sample data set named "Trend" with three parts, each holding two
 * characteristics, generated measurements and one trend notification. CreateSampleDataSet starts a
 * builder with a root plan item and adds the shared attribute configuration. It then calls the
 * three AddSample methods in turn, and each appends its part, characteristics, measurements and
 * notification to that same builder. Each AddSample method fills a GenerationParameters object and
 * passes it to CreateTrend, which appends measurements to the list that object holds; the method
 * then reads the trend's first and last values from that same list. Dates derive from the current
 * UTC time and values from Random, so each call yields different data.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
   using System;
   using System.Collections.Generic;
   using System.Collections.Immutable;
   using System.Linq;

   using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
   using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core;
   using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
   using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
   using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

   /// <summary>
   /// Contains the sample with some trends.
   /// </summary>
   public class TrendSample : ISample
   {
      #region Private Types

      /// <summary>
      /// Encapsulates the parameters needed for measured value trend generation.
      /// </summary>
      private class GenerationParameters
      {
         #region Properties

         /// <summary>
         /// Gets or sets the list of <see cref="Measurement"/> instances.
         /// </summary>
         public List<Measurement> MeasurementCollection { get; set; }

         /// <summary>
         /// Gets or sets the start value of the trend.
         /// </summary>
         public double StartValue { get; set; }

         /// <summary>
         /// Gets or sets the start date.
         /// </summary>
         public DateTimeOffset StartDate { get; set; }

         /// <summary>
         /// Gets or sets the length of the trend.
         /// </summary>
         public int TrendLength { get; set; }

         /// <summary>
         /// Gets or sets the value, which indicates whether the values of the trend are ascending or descending.
         /// </summary>
         public bool Increase { get; set; }

         /// <summary>
         /// Gets or sets the offset factor between two consecutive values of the trend.
         /// </summary>
         public double OffsetFactor { get; set; }

         /// <summary>
         /// Gets or sets the part id.
         /// </summary>
         public Guid PartId { get; set; }

         /// <summary>
         /// Gets or sets the characteristic id, which is used for trend generation.
         /// </summary>
         public Guid CharacteristicId { get; set; }

         /// <summary>
         /// Gets or sets any characteristic id, which is used for fill up of the trend measurements.
         /// </summary>
         public Guid AnyCharacteristicId { get; set; }

         /// <summary>
         /// Gets the first measurement of the trend.
         /// </summary>
         public Measurement FirstMeasurement
         {
            // Throws if the list is empty, so read it only after CreateTrend has run with a
            // TrendLength of at least one; indexing position 0 of an empty List raises
            // ArgumentOutOfRangeException.
            get { return this.MeasurementCollection[0]; }
         }

         /// <summary>
         /// Gets the last measurement of the trend.
         /// </summary>
         public Measurement LastMeasurement
         {
            // Reads the current end of the shared list, so once fill-up measurements are appended
            // this no longer returns the trend's last value; the AddSample methods capture it into
            // a local before appending.
            get { return this.MeasurementCollection[this.MeasurementCollection.Count - 1]; }
         }

         #endregion
      }

      #endregion

      #region ISample Members

      /// <summary>
      /// Gets the name of the sample.
      /// </summary>
      /// <returns>The name of the sample.</returns>
      public string Name
      {
         get
         {
            // Matches WellKnownSampleNames.Trend, and is also used below as the name of the built
            // data set.
            return "Trend";
         }
      }

      /// <summary>
      /// Creates the sample data set.
      /// </summary>
      /// <returns>The sample data set.</returns>
      public SampleDataSet CreateSampleDataSet()
      {
         // The builder starts with one inspection plan item at the root path with an empty Guid,
         // and the parts created below are appended after it.
         var builder = new SampleDataSetBuilder
                          {
                             Name = this.Name,
                             InspectionPlanItems =
                                {
                                   new InspectionPlanItem(
                                      Guid.Empty,
                                      PathInformation.Root)
                                }
                          };

         // The shared attribute configuration is added first, then the three samples append their
         // items, measurements and notifications to this builder in the order PartA, PartB, PartC.
         SampleDataFactory.AddSampleAttributeConfiguration(builder);
         AddSampleForSimpleTrend(builder);
         AddSampleForVeryLongTrend(builder);
         AddSampleForSeveralTrends(builder);

         // Freezes everything collected above into the immutable data set; the builder is not used
         // after this.
         return builder.ToImmutable();
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Adds the sample for a simple trend.
      /// </summary>
      /// <param name="builder">The sample data set builder.</param>
      private static void AddSampleForSimpleTrend(SampleDataSetBuilder builder)
      {
         // This part's notification covers the trend alone; the fill-up values are stored but
         // not listed.
         var part = SampleDataFactory.CreatePart("PartA");
         // Here the trend runs on 'S' with limits -0.5 to 0.5, while 'T' only carries the second
         // value of each generated measurement.
         var anyCharacteristic = SampleDataFactory.CreateCharacteristic(part, "T", -0.75, 0.75);
         var characteristic = SampleDataFactory.CreateCharacteristic(part, "S", -0.5, 0.5);

         var measurements = new List<Measurement>();
         // With StartValue -0.5, OffsetFactor 0.1 and six steps, step i rises by i * k * 0.01 for
         // a random k from 1 to 8, so the sixth value lands between -0.29 (every k = 1) and 1.18
         // (every k = 8).
         var parameters = new GenerationParameters
                             {
                                MeasurementCollection = measurements,
                                StartValue = -0.5,
                                StartDate = DateTimeOffset.UtcNow,
                                TrendLength = 6,
                                Increase = true,
                                OffsetFactor = 0.1,
                                PartId = part.Uuid,
                                CharacteristicId = characteristic.Uuid,
                                AnyCharacteristicId = anyCharacteristic.Uuid
                             };
         CreateTrend(parameters);

         // Both ends are read right after CreateTrend, while measurements still holds only the six
         // trend values.
         var firstMeasurement = parameters.FirstMeasurement;
         var lastMeasurement = parameters.LastMeasurement;
         // Copies the list because parameters.MeasurementCollection is this same list object;
         // without the copy, the notification below would also list the fill-up measurements added
         // next.
         var trendMeasurements = measurements.ToList();

         // Add values before and after the trend
         parameters.MeasurementCollection.AddRange(
            SampleDataFactory.CreateMeasurementsBefore(
               firstMeasurement,
               20,
               new[] { anyCharacteristic, characteristic }));

         // The after-values are anchored on the stored last trend measurement, not on
         // LastMeasurement, which by now points to the end of the before-values just appended.
         parameters.MeasurementCollection.AddRange(
            SampleDataFactory.CreateMeasurementsAfter(
               lastMeasurement,
               20,
               new[] { anyCharacteristic, characteristic }));

         string description;
         // The first and last trend measurements are stamped one and six hours after StartDate;
         // both are converted to local time and printed with the culture's short date pattern "d".
         var firstDate = firstMeasurement.Created;
         var lastDate = lastMeasurement.Created;
         // With six trend values the text reads "In the period from <first date> until <last
         // date>, 6 measured values of characteristic 'S' were notable.", then a blank line and
         // the trend direction.
         description = "In the period from " + firstDate.ToLocalTime().ToString("d", builder.Culture) + " until "
                       + string.Format("{0}, {1} ", lastDate.ToLocalTime().ToString("d", builder.Culture), trendMeasurements.Count) + "measured values of characteristic '"
                       + characteristic.Name + "' were notable." + Environment.NewLine + Environment.NewLine +
                       "The measured values created an ascending trend.";

         // Records the name of builder.Culture, the same culture used to format the dates in the
         // message above.
         var properties = new List<NotificationProperty> { new NotificationProperty("PiWeb.General.Language", builder.Culture.Name) };
         // Only the trend characteristic and the copied trend measurements are referenced; the
         // creation and sync timestamps are the current UTC time, and the Guid is new on every
         // call.
         Notification notification = new NotificationBuilder
                                        {
                                           Uuid = Guid.NewGuid(),
                                           Subject = "Measured values of '" + characteristic.Name + "' in trend",
                                           Message = description,
                                           Source = "Measured value trend",
                                           Created = DateTimeOffset.UtcNow,
                                           SyncTimestamp = DateTimeOffset.UtcNow,
                                           Type = "Trend",
                                           PartUuids = ImmutableList.ToImmutableList(new[] { part.Uuid }),
                                           CharacteristicUuids = ImmutableList.ToImmutableList(new[] { characteristic.Uuid }),
                                           MeasurementUuids =
                                              ImmutableList.ToImmutableList(
                                                 trendMeasurements.Select(m => m.Uuid)),
                                           Properties = ImmutableList.ToImmutableList(properties)
                                        }.ToNotification();

         // Registers the part and both characteristics; the stored measurements include the
         // fill-up values, unlike the notification's list.
         builder.InspectionPlanItems.AddRange(new[] { part, anyCharacteristic, characteristic });
         builder.Measurements.AddRange(parameters.MeasurementCollection);
         builder.Notifications.Add(notification);
      }

      /// <summary>
      /// Adds the sample for a very long trend (more than 30 values).
      /// </summary>
      /// <param name="builder">The sample data set builder.</param>
      private static void AddSampleForVeryLongTrend(SampleDataSetBuilder builder)
      {
         var part = SampleDataFactory.CreatePart("PartB");
         // Unlike PartA, the trend here runs on 'T' while 'S' carries the second value, and both
         // have limits -0.5 to 0.5.
         var characteristic = SampleDataFactory.CreateCharacteristic(part, "T", -0.5, 0.5);
         var anyCharacteristic = SampleDataFactory.CreateCharacteristic(part, "S", -0.5, 0.5);

         var measurements = new List<Measurement>();
         // With OffsetFactor 0.0017 the steps are i * k * 0.00017. At i = 1 only k from 6 to 8
         // reaches the 0.001 minimum (k = 5 gives 0.00085 and is drawn again). After 35 steps the
         // value ends at most 0.2 + 630 * 8 * 0.00017, about 1.06.
         var parameters = new GenerationParameters
                             {
                                MeasurementCollection = measurements,
                                StartValue = 0.2,
                                StartDate = DateTimeOffset.UtcNow,
                                TrendLength = 35,
                                Increase = true,
                                OffsetFactor = 0.0017,
                                PartId = part.Uuid,
                                CharacteristicId = characteristic.Uuid,
                                AnyCharacteristicId = anyCharacteristic.Uuid
                             };
         CreateTrend(parameters);

         // As in the simple sample, both ends and the copy are taken before the fill-up values
         // enlarge the shared list.
         var firstMeasurement = parameters.FirstMeasurement;
         var lastMeasurement = parameters.LastMeasurement;
         var trendMeasurements = measurements.ToList();

         // Add values before and after the trend
         parameters.MeasurementCollection.AddRange(
            SampleDataFactory.CreateMeasurementsBefore(
               firstMeasurement,
               20,
               new[] { characteristic, anyCharacteristic }));

         parameters.MeasurementCollection.AddRange(
            SampleDataFactory.CreateMeasurementsAfter(
               lastMeasurement,
               20,
               new[] { characteristic, anyCharacteristic }));

         string description;
         var firstDate = firstMeasurement.Created;
         var lastDate = lastMeasurement.Created;
         // The count in this message is 35, taken from the copied trend list.
         description = "In the period from " + firstDate.ToLocalTime().ToString("d", builder.Culture) + " until "
                       + string.Format("{0}, {1} ", lastDate.ToLocalTime().ToString("d", builder.Culture), trendMeasurements.Count) + "measured values of characteristic '"
                       + characteristic.Name + "' were notable." + Environment.NewLine + Environment.NewLine +
                       "The measured values created an ascending trend.";

         var properties = new List<NotificationProperty> { new NotificationProperty("PiWeb.General.Language", builder.Culture.Name) };
         Notification notification = new NotificationBuilder
                                        {
                                           Uuid = Guid.NewGuid(),
                                           Subject = "Measured values of '" + characteristic.Name + "' in trend",
                                           Message = description,
                                           Source = "Measured value trend",
                                           Created = DateTimeOffset.UtcNow,
                                           SyncTimestamp = DateTimeOffset.UtcNow,
                                           Type = "Trend",
                                           PartUuids = ImmutableList.ToImmutableList(new[] { part.Uuid }),
                                           CharacteristicUuids = ImmutableList.ToImmutableList(new[] { characteristic.Uuid }),
                                           MeasurementUuids =
                                              ImmutableList.ToImmutableList(
                                                 trendMeasurements.Select(m => m.Uuid)),
                                           Properties = ImmutableList.ToImmutableList(properties)
                                        }.ToNotification();

         builder.InspectionPlanItems.AddRange(new[] { part, characteristic, anyCharacteristic });
         builder.Measurements.AddRange(parameters.MeasurementCollection);
         builder.Notifications.Add(notification);
      }

      /// <summary>
      /// Adds the sample for several trends.
      /// </summary>
      /// <param name="builder">The sample data set builder.</param>
      private static void AddSampleForSeveralTrends(SampleDataSetBuilder builder)
      {
         // Three separate trends on 'T' share this part, and no fill-up measurements are added
         // here, only the generated ones.
         var part = SampleDataFactory.CreatePart("PartC");
         var characteristic = SampleDataFactory.CreateCharacteristic(part, "T", -1, 1);
         var anyCharacteristic = SampleDataFactory.CreateCharacteristic(part, "S", -0.375, 0.375);

         var measurements1 = new List<Measurement>();
         // First trend: nine descending values from 0.8, stamped one to nine hours after now, with
         // steps of i * k * 0.002.
         CreateTrend(new GenerationParameters
                          {
                             MeasurementCollection = measurements1,
                             StartValue = 0.8,
                             StartDate = DateTimeOffset.UtcNow,
                             TrendLength = 9,
                             Increase = false,
                             OffsetFactor = 0.02,
                             PartId = part.Uuid,
                             CharacteristicId = characteristic.Uuid,
                             AnyCharacteristicId = anyCharacteristic.Uuid
                          });

         var measurements2 = new List<Measurement>();
         var parameters = new GenerationParameters { MeasurementCollection = measurements2, StartValue = -0.3 };
         // The second trend starts eight hours before now, so its seven ascending values fall
         // seven to one hours in the past, ahead of the first trend.
         parameters.StartDate = DateTimeOffset.UtcNow.AddHours(-8);
         parameters.TrendLength = 7;
         parameters.Increase = true;
         parameters.OffsetFactor = 0.1;
         parameters.PartId = part.Uuid;
         parameters.CharacteristicId = characteristic.Uuid;
         parameters.AnyCharacteristicId = anyCharacteristic.Uuid;
         CreateTrend(parameters);

         var measurements3 = new List<Measurement>();
         parameters = new GenerationParameters { MeasurementCollection = measurements3, StartValue = -0.2 };
         // The third trend starts ten hours ahead, so its six values fall 11 to 16 hours after
         // now; none of the three time ranges overlap.
         parameters.StartDate = DateTimeOffset.UtcNow.AddHours(10);
         parameters.TrendLength = 6;
         parameters.Increase = true;
         parameters.OffsetFactor = 0.01;
         parameters.PartId = part.Uuid;
         parameters.CharacteristicId = characteristic.Uuid;
         parameters.AnyCharacteristicId = anyCharacteristic.Uuid;
         CreateTrend(parameters);

         // Joins the lists in the order 1, 2, 3 rather than by time, and all 22 values are stored
         // in the builder.
         var measurements = measurements1.ToList();
         measurements.AddRange(measurements2);
         measurements.AddRange(measurements3);

         string description;
         // The message and the notification describe only the first, descending trend, from its
         // first to its ninth measurement; the other two trends are stored but not referenced.
         var firstDate = measurements1[0].Created;
         var lastDate = measurements1[measurements1.Count - 1].Created;
         description = "In the period from " + firstDate.ToLocalTime().ToString("d", builder.Culture) + " until "
                       + string.Format("{0}, {1} ", lastDate.ToLocalTime().ToString("d", builder.Culture), measurements1.Count) + "measured values of characteristic '"
                       + characteristic.Name + "' were notable." + Environment.NewLine + Environment.NewLine +
                       "The measured values created a descending trend.";

         var properties = new List<NotificationProperty> { new NotificationProperty("PiWeb.General.Language", builder.Culture.Name) };
         Notification notification = new NotificationBuilder
                                        {
                                           Uuid = Guid.NewGuid(),
                                           Subject = "Measured values of '" + characteristic.Name + "' in trend",
                                           Message = description,
                                           Source = "Measured value trend",
                                           Created = DateTimeOffset.UtcNow,
                                           SyncTimestamp = DateTimeOffset.UtcNow,
                                           Type = "Trend",
                                           PartUuids = ImmutableList.ToImmutableList(new[] { part.Uuid }),
                                           CharacteristicUuids = ImmutableList.ToImmutableList(new[] { characteristic.Uuid }),
                                           MeasurementUuids =
                                              ImmutableList.ToImmutableList(
                                                 measurements1.Select(m => m.Uuid)),
                                           Properties = ImmutableList.ToImmutableList(properties)
                                        }.ToNotification();

         builder.InspectionPlanItems.AddRange(new[] { part, characteristic, anyCharacteristic });
         builder.Measurements.AddRange(measurements);
         builder.Notifications.Add(notification);
      }

      /// <summary>
      /// Creates a measured value trend.
      /// </summary>
      /// <param name="parameters">The generation parameters.</param>
      private static void CreateTrend(GenerationParameters parameters)
      {
         // offset holds the previous trend value and lastValue the candidate; starting both at
         // StartValue forces the inner loop to draw a new value for the first step.
         var offset = parameters.StartValue;
         var lastValue = parameters.StartValue;
         var random = new Random();

         // i runs from 1 to TrendLength, so exactly TrendLength measurements are appended, one
         // hour apart and starting one hour after StartDate; a TrendLength of zero or less appends
         // nothing.
         for (var i = 1; i < parameters.TrendLength + 1; i++)
         {
            var date = parameters.StartDate.AddHours(i);

            // make sure there are no measurements with the same value
            while (Math.Abs(lastValue - offset) < 0.001)
            {
               // random.Next(0, 9) returns 0 to 8, and a draw of 0 leaves lastValue equal to
               // offset, so the loop repeats. The step also scales with i: with OffsetFactor 0.1,
               // step 3 adds 3 * k * 0.01, between 0.03 and 0.24.
               var newValue = i * random.Next(0, 9) * 0.1 * parameters.OffsetFactor;

               // Moving only one way from the previous value keeps the sequence strictly rising or
               // strictly falling.
               if (parameters.Increase)
               {
                  lastValue = offset + newValue;
               }
               else
               {
                  lastValue = offset - newValue;
               }
            }

            // Setting offset to the accepted value makes lastValue - offset zero again, which
            // forces a fresh draw in the next iteration.
            offset = lastValue;
            // Each measurement carries the trend value for CharacteristicId and a random
            // non-negative integer from random.Next() for AnyCharacteristicId.
            parameters.MeasurementCollection.Add(SampleDataFactory.CreateMeasurementBuilder(parameters.PartId, date, new MeasuredValue(parameters.CharacteristicId, lastValue), new MeasuredValue(parameters.AnyCharacteristicId, random.Next())).ToImmutable());
         }
      }

      #endregion
   }
}
