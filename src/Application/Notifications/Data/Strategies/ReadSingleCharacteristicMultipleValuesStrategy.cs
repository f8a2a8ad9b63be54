/*
 * Collects the data for a notification that names one part and one characteristic. It checks the
 * builder's inputs, then loads inspection plan items, configuration and the notification's
 * attribute filter, reads the notified measurements, and finally adds neighbouring measurements
 * and the alarm rule definition. Each failed precondition returns the builder's partial result at
 * once instead of throwing. Neighbouring measurements are bounded by a time window derived from
 * how closely the notified measurements are spaced, so sparse data gets a wider window than dense
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies;

public class ReadSingleCharacteristicMultipleValuesStrategy : IReadNotificationDataStrategy
{
    /// <summary>
    /// Used twice: as the fetch count for the neighbours of a lone measurement, and as the
    /// multiplier that turns the average spacing between measurements into a window width.
    /// </summary>
    private const int MaximumPreviousAndSubsequentMeasurementsCount = 20;

    public IInspectionPlanServiceHost InspectionPlanServiceHost { get; }
    public IMeasurementServiceHost MeasurementServiceHost { get; }
    public IConfigurationServiceHost ConfigurationServiceHost { get; }
    public INotificationPropertyReader NotificationPropertyReader { get; }
    public IAlarmRuleDefinitionServiceHost AlarmRuleDefinitionServiceHost { get; }

    public ReadSingleCharacteristicMultipleValuesStrategy(IInspectionPlanServiceHost inspectionPlanServiceHost, IMeasurementServiceHost measurementServiceHost, IConfigurationServiceHost configurationServiceHost, INotificationPropertyReader notificationPropertyReader, IAlarmRuleDefinitionServiceHost alarmRuleDefinitionServiceHost)
    {
        InspectionPlanServiceHost = inspectionPlanServiceHost ?? throw new ArgumentNullException(nameof(inspectionPlanServiceHost));
        MeasurementServiceHost = measurementServiceHost ?? throw new ArgumentNullException(nameof(measurementServiceHost));
        ConfigurationServiceHost = configurationServiceHost ?? throw new ArgumentNullException(nameof(configurationServiceHost));
        NotificationPropertyReader = notificationPropertyReader ?? throw new ArgumentNullException(nameof(notificationPropertyReader));
        AlarmRuleDefinitionServiceHost = alarmRuleDefinitionServiceHost ?? throw new ArgumentNullException(nameof(alarmRuleDefinitionServiceHost));
    }

    /// <summary>
    /// The steps run in dependency order. Inspection plan items are needed to find the
    /// characteristic, and the filter and configurations must exist before measurements are read.
    /// Any missing piece ends the read with whatever the builder holds so far.
    /// </summary>
    public async Task<NotificationData> ReadAsyncInternal(Notification notification, CancellationToken cancellationToken = default)
    {
        var configurationService = ConfigurationServiceHost.ConfigurationService;
        var builder = new NotificationDataBuilder
        {
            Notification = notification
        };
        if (!builder.HasSinglePart() || !builder.HasSingleCharacteristic() || !builder.HasMeasurements())
            return builder.ToImmutable();
        if (!await builder.ReadInspectionPlanItemsAsync(InspectionPlanServiceHost.Service, cancellationToken).ConfigureAwait(false))
            return builder.ToImmutable();
        builder.AttributesConfiguration = await configurationService.GetAttributesConfigurationAsync(cancellationToken).ConfigureAwait(false);
        builder.MeasurementFilter = notification.ReadAttributesFilter(NotificationPropertyReader);
        builder.LimitsConfiguration = await configurationService.GetLimitsConfigurationAsync(cancellationToken).ConfigureAwait(false);
        if (!builder.HasLimitsConfiguration() || !builder.HasAttributesConfiguration() || !builder.HasMeasurementFilter())
            return builder.ToImmutable();

        // Fills builder.Measurements, which ReadAdditionalMeasurements depends on. If none are
        // read, it returns without setting any neighbours.
        await MeasurementServiceHost.Service.TryReadMeasurementsAsync(notification, builder, cancellationToken);
        await ReadAdditionalMeasurements(builder, cancellationToken).ConfigureAwait(false);

        builder.AlarmRuleDefinition = await AlarmRuleDefinitionServiceHost.ReadAlarmRuleDefinition(notification, NotificationPropertyReader);

        return builder.ToImmutable();
    }

    /// <summary>
    /// Sets PreviousMeasurements and SubsequentMeasurements around the notified measurements. Both
    /// stay untouched when the part, the characteristic or the measurements are missing.
    /// </summary>
    protected async Task ReadAdditionalMeasurements(NotificationDataBuilder builder, CancellationToken cancellationToken)
    {
        var part = builder.GetPart().SingleOrDefault();
        if (!TryGetCharacteristic(builder, out var characteristic) || part == null || builder.Measurements == null || !builder.Measurements.Any())
            return;

        // Measurements that share a measured date collapse to one, so several entries at a single
        // date take the single-measurement path. Ordering puts the earliest first and the latest
        // last, which the window calculation relies on.
        var orderedMeasurements = builder.Measurements.Distinct(new MeasuredDateComparer()).OrderBy(m => m.MeasuredDate()).ToList();

        // A single measurement has no spacing of its own, so its nearest earlier and later
        // neighbours supply one.
        if (orderedMeasurements.Count == 1)
        {
            var singleMeasurement = orderedMeasurements[0];
            var timeSpanRelevantMeasurements = new List<Common.Domain.Immutable.Core.Measurements.Measurement>
            {
                singleMeasurement
            };

            var allPreviousMeasurements = await MeasurementServiceHost.Service.GetMeasurementsAsync(singleMeasurement, part.Uuid, characteristic.Uuid,
                Common.Domain.Immutable.Core.Measurements.SearchDirection.Earlier, MaximumPreviousAndSubsequentMeasurementsCount, builder.MeasurementFilter, cancellationToken).ConfigureAwait(false);
            if (allPreviousMeasurements.Count > 0)
                timeSpanRelevantMeasurements.Insert(0, allPreviousMeasurements.OrderBy(m => m.MeasuredDate()).Last());

            var allSubsequentMeasurements = await MeasurementServiceHost.Service.GetMeasurementsAsync(singleMeasurement, part.Uuid, characteristic.Uuid,
                Common.Domain.Immutable.Core.Measurements.SearchDirection.Later, MaximumPreviousAndSubsequentMeasurementsCount, builder.MeasurementFilter, cancellationToken).ConfigureAwait(false);
            if (allSubsequentMeasurements.Count > 0)
                timeSpanRelevantMeasurements.Add(allSubsequentMeasurements.OrderBy(m => m.MeasuredDate()).First());

            // For example, a single measurement at 10:00 with neighbours at 09:00 and 10:30 gives
            // 90 minutes over 3 items. That is 30 minutes each, times 20, for a 10-hour window
            // from 00:00 to 20:00. With no neighbours, the list holds one item and the window is
            // zero.
            var notificationTimeSpan = DetermineNotificationTimeSpan(timeSpanRelevantMeasurements);
            var earliestDate = singleMeasurement.MeasuredDate() - notificationTimeSpan;
            var latestDate = singleMeasurement.MeasuredDate() + notificationTimeSpan;

            // Trims the up to 20 neighbours fetched on each side to those inside the window.
            builder.PreviousMeasurements = allPreviousMeasurements.Where(m => m.MeasuredDate() >= earliestDate);
            builder.SubsequentMeasurements = allSubsequentMeasurements.Where(m => m.MeasuredDate() <= latestDate);
        }
        else
        {
            // Here the window comes from the notified measurements themselves and is passed in
            // place of a count. It is anchored at the earliest measurement for earlier ones and at
            // the latest for later ones.
            var notificationTimeSpan = DetermineNotificationTimeSpan(orderedMeasurements);
            builder.PreviousMeasurements = await MeasurementServiceHost.Service.GetMeasurementsAsync(orderedMeasurements[0], part.Uuid, characteristic.Uuid,
                Common.Domain.Immutable.Core.Measurements.SearchDirection.Earlier, notificationTimeSpan, builder.MeasurementFilter, cancellationToken).ConfigureAwait(false);
            builder.SubsequentMeasurements = await MeasurementServiceHost.Service.GetMeasurementsAsync(orderedMeasurements[orderedMeasurements.Count - 1], part.Uuid, characteristic.Uuid,
                Common.Domain.Immutable.Core.Measurements.SearchDirection.Later, notificationTimeSpan, builder.MeasurementFilter, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Average spacing times 20. For example, measurements at 08:00, 08:10 and 08:30 give 30
    /// minutes / 3 = 10 minutes, times 20 = 200 minutes. The tick division is integer, so the
    /// remainder is dropped before multiplying. Expects a non-empty list ordered by measured date.
    /// </summary>
    private static TimeSpan DetermineNotificationTimeSpan(IReadOnlyList<Common.Domain.Immutable.Core.Measurements.Measurement> orderedMeasurements)
    {
        return new TimeSpan((orderedMeasurements[orderedMeasurements.Count - 1].MeasuredDate() - orderedMeasurements[0].MeasuredDate()).Ticks / orderedMeasurements.Count * MaximumPreviousAndSubsequentMeasurementsCount);
    }

    /// <summary>
    /// A missing notification, missing inspection plan items or missing characteristic UUIDs throw.
    /// Single throws unless exactly one characteristic UUID is listed, and SingleOrDefault throws
    /// if several characteristic items share it.
    /// </summary>
    private static bool TryGetCharacteristic(NotificationDataBuilder builder, out Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem characteristic)
    {
        if (builder.Notification == null)
            throw new ArgumentException("The notification should be set.");
        if (builder.InspectionPlanItems == null)
            throw new ArgumentException("The inspection plan items list should be initialized.");
        if (builder.Notification.CharacteristicUuids == null)
            throw new ArgumentException("There should be at least one characteristic.");

        var characteristicId = builder.Notification.CharacteristicUuids.Single();
        characteristic = builder.InspectionPlanItems.SingleOrDefault(item => item.Type == Api.DataService.Rest.InspectionPlanEntity.Characteristic && characteristicId.Equals(item.Uuid));
        // An unknown characteristic is recorded in the builder's errors rather than thrown, so the
        // caller skips neighbours but still returns data.
        if (characteristic == null)
        {
            var errorMessage = ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoCharacteristicWithIdError", characteristicId);
            builder.AddError(errorMessage);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Treats two measurements as equal when their measured dates match, whatever else they
    /// contain.
    /// </summary>
    private class MeasuredDateComparer : IEqualityComparer<Common.Domain.Immutable.Core.Measurements.Measurement>
    {
        public bool Equals(Common.Domain.Immutable.Core.Measurements.Measurement x, Common.Domain.Immutable.Core.Measurements.Measurement y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.MeasuredDate() == y.MeasuredDate();
        }

        public int GetHashCode(Common.Domain.Immutable.Core.Measurements.Measurement obj) => obj.MeasuredDate().GetHashCode();
    }

    /// <summary>
    /// The method is not async, so a null notification throws ArgumentNullException straight to the
    /// caller instead of faulting the returned task.
    /// </summary>
    public Task<NotificationData> ReadAsync(Notification? notification, CancellationToken cancellationToken = default)
    {
        if (null == notification)
            throw new ArgumentNullException(nameof(notification));

        return ReadAsyncInternal(notification, cancellationToken);
    }
}
