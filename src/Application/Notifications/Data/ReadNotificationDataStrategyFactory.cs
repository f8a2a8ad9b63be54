/*
 * Maps a notification's Type to the strategy that reads its data, handing the five service
 * dependencies received at construction to the strategies that need them. Each call to Create
 * builds a new strategy instance.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data
{
	public class ReadNotificationDataStrategyFactory : IReadNotificationDataStrategyFactory
	{
		private readonly IInspectionPlanServiceHost _InspectionPlanServiceHost;
		private readonly IMeasurementServiceHost _MeasurementServiceHost;
		private readonly IConfigurationServiceHost _ConfigurationServiceHost;
		private readonly INotificationPropertyReader _NotificationPropertyReader;
		private readonly IAlarmRuleDefinitionServiceHost _AlarmRuleDefinitionServiceHost;

		/// <summary>
		/// All five dependencies are required and checked here, so Create never passes a null one
		/// on.
		/// </summary>
		public ReadNotificationDataStrategyFactory(
			IInspectionPlanServiceHost inspectionPlanServiceHost,
			IMeasurementServiceHost measurementServiceHost,
			IConfigurationServiceHost configurationServiceHost,
			INotificationPropertyReader notificationPropertyReader,
			IAlarmRuleDefinitionServiceHost alarmRuleDefinitionServiceHost )
		{
			_InspectionPlanServiceHost = inspectionPlanServiceHost ?? throw new ArgumentNullException( nameof( inspectionPlanServiceHost ) );
			_MeasurementServiceHost = measurementServiceHost ?? throw new ArgumentNullException( nameof( measurementServiceHost ) );
			_ConfigurationServiceHost = configurationServiceHost ?? throw new ArgumentNullException( nameof( configurationServiceHost ) );
			_NotificationPropertyReader = notificationPropertyReader ?? throw new ArgumentNullException( nameof( notificationPropertyReader ) );
			_AlarmRuleDefinitionServiceHost = alarmRuleDefinitionServiceHost ?? throw new ArgumentNullException( nameof( alarmRuleDefinitionServiceHost ) );
		}

		public IReadNotificationDataStrategy Create( Notification notification )
		{
			// A null notification is rejected before its Type is read.
			if( notification == null ) throw new ArgumentNullException( nameof( notification ) );

			// Matching is exact and case-sensitive; a null Type, or any Type not listed, reaches
			// the default branch.
			switch( notification.Type )
			{
				case "MeasurementStatus":
					return new ReadMeasurementStatusDataStrategy( _InspectionPlanServiceHost, _MeasurementServiceHost, _ConfigurationServiceHost, _NotificationPropertyReader, _AlarmRuleDefinitionServiceHost );
				// These four types share one strategy, which receives the same five dependencies.
				case "Oscillation":
				case "MeasuredValueStatus":
				case "Trend":
				case "LimitUsage":
					return new ReadSingleCharacteristicMultipleValuesStrategy( _InspectionPlanServiceHost, _MeasurementServiceHost, _ConfigurationServiceHost, _NotificationPropertyReader,_AlarmRuleDefinitionServiceHost );
				default:
					// Unlisted types still get a strategy, built without any services, so Create
					// returns a strategy for every non-null notification.
					return new ReadGenericDataStrategy();
			}
		}
	}
}
