using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies
{
	/// <summary>
	/// Strategy to read the notification from measurements.
	///
	/// This reads the <see cref="IMeasurementServiceHost"/> with measurements from the notification from the request and the measurements configuration.
	/// Can only handle notifications with exactly one part and a set of characteristics.
	/// </summary>
	public class ReadMeasurementStatusDataStrategy : IReadNotificationDataStrategy
	{
		/// <summary>
		/// Creates a new instance of <see cref="ReadMeasurementStatusDataStrategy"/>.
		/// </summary>
		/// <param name="inspectionPlanServiceHost">The <see cref="IInspectionPlanServiceHost"/> to query inspection plan items.</param>
		/// <param name="measurementServiceHost">The <see cref="IMeasurementServiceHost"/> to query measurements items.</param>
		/// <param name="configurationServiceHost">The <see cref="IConfigurationServiceHost"/> to query measurements configuration.</param>
		/// <param name="notificationPropertyReader">The <see cref="INotificationPropertyReader"/>That extracts properties from Notification objects.</param>
		/// <param name="alarmRuleDefinitionServiceHost">The <see cref="IAlarmRuleDefinitionServiceHost"/> to query alarm rule definitions.</param>
		public ReadMeasurementStatusDataStrategy( IInspectionPlanServiceHost inspectionPlanServiceHost, IMeasurementServiceHost measurementServiceHost, IConfigurationServiceHost configurationServiceHost, INotificationPropertyReader notificationPropertyReader, IAlarmRuleDefinitionServiceHost alarmRuleDefinitionServiceHost )
		{
			InspectionPlanServiceHost = inspectionPlanServiceHost ?? throw new ArgumentNullException( nameof( inspectionPlanServiceHost ) );
			MeasurementServiceHost = measurementServiceHost ?? throw new ArgumentNullException( nameof( measurementServiceHost ) );
			ConfigurationServiceHost = configurationServiceHost ?? throw new ArgumentNullException( nameof( configurationServiceHost ) );
			NotificationPropertyReader = notificationPropertyReader ?? throw new ArgumentNullException( nameof( notificationPropertyReader ) );
			AlarmRuleDefinitionServiceHost = alarmRuleDefinitionServiceHost ?? throw new ArgumentNullException( nameof( alarmRuleDefinitionServiceHost ) );
		}

		/// <summary>
		/// A <see cref="IInspectionPlanServiceHost"/> to query inspection plan items.
		/// </summary>
		public IInspectionPlanServiceHost InspectionPlanServiceHost { get; }

		/// <summary>
		/// A <see cref="IMeasurementServiceHost"/> to query measurements items.
		/// </summary>
		public IMeasurementServiceHost MeasurementServiceHost { get; }

		/// <summary>
		/// The <see cref="IConfigurationServiceHost"/> to query measurements configuration.
		/// </summary>
		public IConfigurationServiceHost ConfigurationServiceHost { get; }

		/// <summary>
		/// The <see cref="INotificationPropertyReader"/> to extract properties from Notification objects.
		/// </summary>
		public INotificationPropertyReader NotificationPropertyReader { get; }

		/// <summary>
		/// The <see cref="IAlarmRuleDefinitionServiceHost"/> to query alarm rule definitions.
		/// </summary>
		public IAlarmRuleDefinitionServiceHost AlarmRuleDefinitionServiceHost { get; }

		/// <summary>
		/// Reads data of the specified notification.
		/// </summary>
		/// <param name="notification">Notification data.</param>
		/// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
		/// <returns>Notification data.</returns>
		private async Task<NotificationData> ReadAsyncInternal( Notification notification, CancellationToken cancellationToken = default )
		{
			// Both configurations are loaded before validation because HasLimitsConfiguration and
			// HasAttributesConfiguration check the builder, not the service.
			var configurationService = ConfigurationServiceHost.ConfigurationService;
			var builder = new NotificationDataBuilder
			{
				Notification = notification,
				AttributesConfiguration = await configurationService.GetAttributesConfigurationAsync( cancellationToken ).ConfigureAwait( false ),
				LimitsConfiguration = await configurationService.GetLimitsConfigurationAsync( cancellationToken ).ConfigureAwait( false )
			};

			// The checks short-circuit, so only the first failing condition is reported as an
			// error. The partial builder is still returned so that the errors reach the caller.
			if( !builder.HasSinglePart() || !builder.HasCharacteristics() || !builder.HasMeasurements() || !builder.HasLimitsConfiguration() || !builder.HasAttributesConfiguration() )
			{
				return builder.ToImmutable();
			}

			// This can add an error for an empty result without stopping; the inspection plan read
			// still runs on an empty measurement list.
			await MeasurementServiceHost.Service.TryReadMeasurementsAsync( notification, builder, cancellationToken );
			if( builder.Measurements == null || !await builder.ReadMeasurementInspectionPlanItemsAsync( InspectionPlanServiceHost.Service, builder.Measurements, cancellationToken ).ConfigureAwait( false ) )
			{
				return builder.ToImmutable();
			}
			// Runs only after the inspection plan items are set, because it throws if they are
			// null.
			CheckCharacteristics( builder );

			// The alarm rule is optional: a null result leaves the data valid.
			builder.AlarmRuleDefinition = await AlarmRuleDefinitionServiceHost.ReadAlarmRuleDefinition( notification, NotificationPropertyReader );

			return builder.ToImmutable();
		}

		/// <summary>
		/// Checks if the characteristics in the notification exist.
		/// </summary>
		/// <param name="builder">The notificationData builder of the current thread.</param>
		public bool CheckCharacteristics( NotificationDataBuilder builder )
		{
			if( builder.Notification == null )
			{
				throw new ArgumentException( "The notification should be set." );
			}

			if( builder.InspectionPlanItems == null )
			{
				throw new ArgumentException( "The inspection plan items list should be initialized." );
			}

			if( builder.Notification.CharacteristicUuids == null )
			{
				throw new ArgumentException( "There should be at least one characteristic." );
			}

			// The notification's uuids are the reference set; duplicates collapse here, so each
			// missing id is reported once.
			var expectedIds = builder.Notification.CharacteristicUuids.ToHashSet();
			var foundCharacteristics = builder.InspectionPlanItems
				.Where( item => item.Type == Api.DataService.Rest.InspectionPlanEntity.Characteristic && expectedIds.Contains( item.Uuid ) ).Select( c => c.Uuid ).ToHashSet();

			expectedIds.ExceptWith( foundCharacteristics );
			expectedIds.ForEach( id =>
			{
				string msg = ResourceHelper.Format(typeof(ReadDataStrategyResources), "NoCharacteristicWithIdError", id);
				// If none of the requested characteristics exist, every missing id is an error; if
				// at least one exists, the missing ones are only warnings. For example, 3
				// requested and 1 found gives 2 warnings, while 3 requested and 0 found gives 3
				// errors.
				if( foundCharacteristics.Count == 0 )
				{
					builder.AddError( msg );
				}
				else
				{
					builder.AddWarning( msg );
				}
			} );

			// Always true; missing characteristics are reported only through the builder's errors
			// and warnings.
			return true;
		}

		/// <inheritdoc cref="IReadNotificationDataStrategy"/>
		public Task<NotificationData> ReadAsync( Notification notification, CancellationToken cancellationToken = default )
		{
			if( notification == null )
			{
				throw new ArgumentNullException( nameof(notification) );
			}

			return ReadAsyncInternal( notification, cancellationToken );
		}
	}
}
