using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies
{
	/// <summary>
	/// Extension methods for notification handling
	/// </summary>
	public static class NotificationExtension
	{
		/// <summary>
		/// Validates if the notification has only one part.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification has exactly one part, otherwise false.</returns>
		public static bool HasSinglePart( this NotificationDataBuilder builder )
		{
			// A null notification passes this check, so callers that need a notification must test
			// for it separately; zero parts and two or more parts both fail.
			if( builder.Notification != null && builder.Notification.PartUuids.Count != 1 )
			{
				builder.AddError( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NotExactlyOnePartError", builder.Notification.PartUuids.Count) );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validates if the notification has only one characteristic.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification has exactly one characteristic, otherwise false.</returns>
		public static bool HasSingleCharacteristic( this NotificationDataBuilder builder )
		{
			// Only a count of exactly one passes; an empty list and a list with several
			// characteristics both add an error and return false.
			if( builder.Notification != null && builder.Notification.CharacteristicUuids.Count != 1 )
			{
				builder.AddError( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NotExactlyOneCharacteristicsError", builder.Notification.CharacteristicUuids.Count) );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validates if the notification contains any selected characteristics.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification contains any selected characteristics, otherwise false.</returns>
		public static bool HasCharacteristics( this NotificationDataBuilder builder )
		{
			// Unlike HasSingleCharacteristic, any number from one upwards passes here, and only an
			// empty list is reported.
			if( builder.Notification != null && builder.Notification.CharacteristicUuids.Count < 1 )
			{
				builder.AddError( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoCharacteristicsError", builder.Notification.CharacteristicUuids.Count) );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validates if the notification has a set of measurements.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification has a set of measurements, otherwise false.</returns>
		public static bool HasMeasurements( this NotificationDataBuilder builder )
		{
			// This looks only at the requested measurement ids, not at measurements actually
			// loaded; a missing notification is treated as valid.
			if( builder.Notification != null && builder.Notification.MeasurementUuids.Count == 0 )
			{
				builder.AddError( ResourceHelper.Get(typeof(ReadDataStrategyResources), "NoMeasurementsError") );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validates if the notification has the needed measurement filter.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification has a measurement filter, otherwise false.</returns>
		public static bool HasMeasurementFilter(this NotificationDataBuilder builder )
		{
			// The error is added only when the filter is missing, but the result is computed again
			// from the same property, so both always agree.
			if( builder.MeasurementFilter == null )
			{
				builder.AddError( ResourceHelper.Get(typeof(ReadDataStrategyResources), "NoMeasurementFilterError") );
			}
			return builder.MeasurementFilter != null;
		}

		/// <summary>
		/// Validates if the notification has limits configuration.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification has limits configuration, otherwise false.</returns>
		public static bool HasLimitsConfiguration( this NotificationDataBuilder builder )
		{
			if( builder.LimitsConfiguration == null )
			{
				builder.AddError( ResourceHelper.Get(typeof(ReadDataStrategyResources), "NoLimitsConfigurationError") );
			}
			return builder.LimitsConfiguration != null;
		}

		/// <summary>
		/// Validates if the notification has attributes configuration.
		/// </summary>
		/// <param name="builder">The notification builder to validate.</param>
		/// <returns>True if the notification has attributes configuration, otherwise false.</returns>
		public static bool HasAttributesConfiguration( this NotificationDataBuilder builder )
		{
			if( builder.AttributesConfiguration == null )
			{
				builder.AddError( ResourceHelper.Get(typeof(ReadDataStrategyResources), "NoAttributesConfigurationError") );
			}
			return builder.AttributesConfiguration != null;
		}

		/// <summary>
		/// Gets the inspection plan item that is a part.
		/// </summary>
		/// <param name="builder">The notification builder where the inspection plan items are looked for the part.</param>
		/// <returns>A collection of <see cref="InspectionPlanItem"/> that are part or an empty collection if a part is not found.</returns>
		public static IEnumerable<InspectionPlanItem> GetPart( this NotificationDataBuilder builder )
		{
			// Any missing input yields an empty sequence without adding an error, so callers
			// cannot tell "no data yet" from "no part found" by the result alone.
			if( builder.Notification == null || builder.Notification.PartUuids.IsEmpty || builder.InspectionPlanItems == null || builder.InspectionPlanItems.IsEmpty() )
			{
				return Enumerable.Empty<InspectionPlanItem>();
			}

			var partItems = new List<InspectionPlanItem>();
			foreach( Guid partUuid in builder.Notification.PartUuids )
			{
				// SingleOrDefault throws if two part items share the same uuid, so duplicates in
				// InspectionPlanItems surface as an exception rather than an error message.
				InspectionPlanItem? part = builder.InspectionPlanItems.SingleOrDefault( item => item.Type == Api.DataService.Rest.InspectionPlanEntity.Part && item.Uuid == partUuid );
				if( part == null )
				{
					// One unknown part aborts the whole lookup: parts already found are dropped
					// and an empty sequence is returned.
					builder.AddError( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoPartWithIdError", partUuid) );
					return Enumerable.Empty<InspectionPlanItem>();
				}
				partItems.Add( part );
			}

			return partItems;
		}

		/// <summary>
		/// Reads all the inspection plan data from the NotificationDataBuilder.Notification.PartUuids and CharacteristicUuids and sets NotificationDataBuilder.InspectionPlanItems.
		/// </summary>
		/// <param name="builder">The builder to fill.</param>
		/// <param name="inspectionPlanService">The inspection plan service to use to read the data.</param>
		/// <param name="cancellationToken">A cancellationToken to cancel this running task.</param>
		/// <returns>True if the read is successful, otherwise false.</returns>
		public static Task<bool> ReadInspectionPlanItemsAsync( this NotificationDataBuilder builder, IInspectionPlanService inspectionPlanService, CancellationToken cancellationToken )
		{
			// Arguments are checked in this non-async wrapper so that null arguments throw at the
			// call instead of being stored in the returned task.
			if( builder == null )
			{
				throw new ArgumentNullException( nameof(builder) );
			}

			if( inspectionPlanService == null )
			{
				throw new ArgumentNullException( nameof(inspectionPlanService) );
			}

			return ReadInspectionPlanItemsAsyncInternal( builder, inspectionPlanService, cancellationToken );
		}

		/// <inheritdoc cref="ReadInspectionPlanItemsAsync(NotificationDataBuilder, IInspectionPlanService, CancellationToken)"/>
		private static async Task<bool> ReadInspectionPlanItemsAsyncInternal( this NotificationDataBuilder builder, IInspectionPlanService inspectionPlanService, CancellationToken cancellationToken )
		{
			var items = new List<InspectionPlanItem>();

			// This returns false without adding an error, relying on an earlier HasSinglePart
			// check to have reported the problem.
			if( builder.Notification == null || builder.Notification.PartUuids.Count != 1 )
			{
				return false;
			}

			foreach( Guid partUuid in builder.Notification.PartUuids )
			{
				InspectionPlanItem? part = await inspectionPlanService.GetPartAsync( partUuid, cancellationToken ).ConfigureAwait( false );
				if( part == null )
				{
					builder.AddError( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoPartWithIdError", partUuid) );
					return false;
				}
				items.Add( part );
			}

			// Characteristics that the service does not return are not reported here;
			// CheckCharacteristics compares the result with the requested uuids afterwards.
			var characteristics = await inspectionPlanService.GetCharacteristicsAsync( builder.Notification.CharacteristicUuids, cancellationToken ).ConfigureAwait( false );
			items.AddRange( characteristics );

			// InspectionPlanItems is replaced only on success, so a failed read leaves any earlier
			// value in the builder.
			builder.InspectionPlanItems = items;
			return true;
		}

		/// <summary>
		/// Reads all the inspection plan data from the notification and the measurements and sets NotificationDataBuilder.InspectionPlanItems.
		/// </summary>
		/// <param name="builder">The builder to fill.</param>
		/// <param name="inspectionPlanService">The inspection plan service to use to read the data.</param>
		/// <param name="measurementCollection">The collection of <see cref="Measurement"/> used.</param>
		/// <param name="cancellationToken">A cancellationToken to cancel this running task.</param>
		/// <returns>True if the read is successful, otherwise false.</returns>
		public static Task<bool> ReadMeasurementInspectionPlanItemsAsync( this NotificationDataBuilder builder, IInspectionPlanService inspectionPlanService, IEnumerable<Measurement> measurementCollection, CancellationToken cancellationToken )
		{
			if( builder == null )
			{
				throw new ArgumentNullException( nameof(builder) );
			}

			if( inspectionPlanService == null )
			{
				throw new ArgumentNullException( nameof(inspectionPlanService) );
			}

			if( measurementCollection == null )
			{
				throw new ArgumentNullException( nameof(measurementCollection) );
			}

			return ReadMeasurementInspectionPlanItemsAsyncInternal( builder, inspectionPlanService, measurementCollection, cancellationToken );
		}

		/// <inheritdoc cref="ReadMeasurementInspectionPlanItemsAsync(NotificationDataBuilder, IInspectionPlanService, IEnumerable{Measurement}, CancellationToken)"/>
		private static async Task<bool> ReadMeasurementInspectionPlanItemsAsyncInternal( this NotificationDataBuilder builder, IInspectionPlanService inspectionPlanService, IEnumerable<Measurement> measurementCollection, CancellationToken cancellationToken )
		{
			if( builder.Notification == null || builder.Notification.PartUuids.Count != 1 )
			{
				return false;
			}

			var items = new List<InspectionPlanItem>();

			// Single is safe here because the guard above has already ensured exactly one part
			// uuid.
			Guid partUuid = builder.Notification.PartUuids.Single();
			InspectionPlanItem? part = await inspectionPlanService.GetPartAsync( partUuid, cancellationToken ).ConfigureAwait( false );
			if( part == null )
			{
				builder.AddError( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoPartWithIdError", partUuid) );
				return false;
			}
			items.Add( part );

			var characteristics = await inspectionPlanService.GetCharacteristicsAsync( builder.Notification.CharacteristicUuids, cancellationToken ).ConfigureAwait( false );
			items.AddRange( characteristics );

			// Every value of every measurement contributes its characteristic uuid, so the same
			// uuid can appear many times, and also overlap with the notification's
			// characteristics.
			var measurementResultCharacteristicUuids = measurementCollection.SelectMany( measurement => measurement.Values ).Select( value => value.CharacteristicUuid );
			var characteristicsForValues = await inspectionPlanService.GetCharacteristicsAsync( measurementResultCharacteristicUuids, cancellationToken ).ConfigureAwait( false );
			items.AddRange( characteristicsForValues );

			// Distinct removes items loaded twice, for example a characteristic that is both
			// requested by the notification and referenced by a measurement value. It relies on
			// the item type's equality.
			builder.InspectionPlanItems = items.Distinct();
			return true;
		}

		/// <summary>
		/// Reads the measurements of a reporting or capability job.
		/// </summary>
		/// <param name="measurementService">The <see cref="IMeasurementService"/>.</param>
		/// <param name="notification">The <see cref="Notification"/> where to read the data.</param>
		/// <param name="builder">The <see cref="NotificationDataBuilder"/> to use.</param>
		/// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the async job.</param>
		public static async Task TryReadMeasurementsAsync( this IMeasurementService measurementService, Notification notification, NotificationDataBuilder builder, CancellationToken cancellationToken )
		{
			// Requested ids that are not returned only produce warnings; an error is added only
			// when none at all are found.
			var measurements = await measurementService.GetMeasurementsAsync( notification.MeasurementUuids, cancellationToken );
			// add warnings for not found measurements
			foreach( Guid measurementUuid in notification.MeasurementUuids )
			{
				if( !measurements.Contains( measurementUuid ) )
				{
					builder.AddWarning( ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoMeasurementWithIdError", measurementUuid) );
				}
			}
			if( measurements.Count == 0 )
			{
				builder.AddError( ResourceHelper.Get(typeof(ReadDataStrategyResources), "NoMeasurementsError") );
			}

			// Measurements are stored even when empty, so callers check for errors rather than for
			// null.
			builder.Measurements = measurements;
		}

		/// <summary>
		/// Reads the attributes filter for the notification.
		/// </summary>
		/// <param name="notification">Notification data.</param>
		/// <param name="notificationPropertyReader">Notification property reader.</param>
		/// <returns>A immutable attribute filter conditions.</returns>
		public static AttributeFilterConditions ReadAttributesFilter(this Notification notification, INotificationPropertyReader notificationPropertyReader)
		{
			if (notification == null)
			{
				throw new ArgumentNullException(nameof(notification));
			}

			if (notificationPropertyReader == null)
			{
				throw new ArgumentNullException(nameof(notificationPropertyReader));
			}

			// An empty filter, or no filter, is up to the property reader; this method only fixes
			// the property key.
			return notificationPropertyReader.GetAttributeFilterConditions(notification, "PiWeb.Config.Filter.Measurement");
		}

		/// <summary>
		/// Reads the alarm rule definition.
		/// </summary>
		/// <param name="alarmRuleDefinitionServiceHost">The alarm rule definition service host.</param>
		/// <param name="notification">The notification data.</param>
		/// <param name="notificationPropertyReader">Notification property reader.</param>
		/// <returns>An alarm rule definition or null if the notification has no alarm rule definition uuid or no matching alarm rule definition exists.</returns>
		public static async Task<AlarmRuleDefinition?> ReadAlarmRuleDefinition(this IAlarmRuleDefinitionServiceHost alarmRuleDefinitionServiceHost, Notification notification, INotificationPropertyReader notificationPropertyReader)
		{
			if (notification == null)
			{
				throw new ArgumentNullException(nameof(notification));
			}

			if (alarmRuleDefinitionServiceHost == null)
			{
				throw new ArgumentNullException(nameof(alarmRuleDefinitionServiceHost));
			}

			if (notificationPropertyReader == null)
			{
				throw new ArgumentNullException(nameof(notificationPropertyReader));
			}

			// A missing property or a value that is not a Guid both lead to a null result rather
			// than an error.
			Guid? alarmRuleDefinitionId = notificationPropertyReader.GetProperty(notification, "PiWeb.General.AlarmRuleDefinitionUuid")?.GetGuidValue();

			if (!alarmRuleDefinitionId.HasValue)
			{
				return null;
			}

			// The entries are reloaded on every call before the lookup, so the search below sees
			// the current rule set.
			await alarmRuleDefinitionServiceHost.Service.ReadAsync();
			// An id with no matching rule returns null; SingleOrDefault throws if two entries
			// share the same rule uuid.
			return alarmRuleDefinitionServiceHost.Service.Entries.SingleOrDefault(e => e.Rule.Uuid.Equals(alarmRuleDefinitionId))?.Rule;
		}
	}
}
