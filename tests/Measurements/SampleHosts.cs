/*
 * Builds, for tests, one sample data source session and four service hosts over it: inspection
 * plan, measurements, configuration and alarm rule definitions. Each host gets its factory, the
 * session and the service that factory made for that session. Samples gathers the seven samples by
 * which data sets are found by name. Session makes a new data source and session on every call, so
 * hosts built from separate calls share no state.
 */
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements
{
	/// <summary>
	/// The project's seven samples, and the hosts of a sample data source session built by the real
	/// factories.
	/// </summary>
	internal sealed class SampleHosts
	{
		/// <summary>
		/// Static and shared by every test; DataSet looks samples up here by name.
		/// </summary>
		public static readonly SampleCollection Samples = new SampleCollection( new EmptySample(), new MeasurementStatusSample(), new OscillationSample(),
			new MeasuredValueStatusSample(), new TrendSample(), new LimitUsageStatusSample(), new DifferentValuesSample() );

		public SampleHosts( SampleDataSet dataSet )
		{
			// All four hosts use this one session, so they read the same data set.
			var session = Session( dataSet );
			var inspectionPlanFactory = new InspectionPlanServiceFactory();
			var measurementFactory = new MeasurementServiceFactory();
			var configurationFactory = new ConfigurationServiceFactory();
			var alarmRuleDefinitionFactory = new AlarmRuleDefinitionServiceFactory();
			InspectionPlan = new InspectionPlanServiceHost( inspectionPlanFactory, session, inspectionPlanFactory.Create( session ) );
			Measurements = new MeasurementServiceHost( measurementFactory, session, measurementFactory.Create( session ) );
			Configuration = new ConfigurationServiceHost( configurationFactory, session, configurationFactory.CreateConfigurationService( session ) );
			AlarmRuleDefinitions = new AlarmRuleDefinitionServiceHost( alarmRuleDefinitionFactory, session, alarmRuleDefinitionFactory.CreateAlarmRuleDefinitionService( session ) );
		}

		public InspectionPlanServiceHost InspectionPlan { get; }
		public MeasurementServiceHost Measurements { get; }
		public ConfigurationServiceHost Configuration { get; }
		public AlarmRuleDefinitionServiceHost AlarmRuleDefinitions { get; }

		public static SampleDataSet DataSet( string name ) => Samples.GetSampleDataSet( name );
		/// <summary>
		/// Each call wraps the data set in a new data source and session.
		/// </summary>
		public static ISampleDataSourceSession Session( SampleDataSet dataSet ) => new SampleDataSourceSession( new SampleDataSource( dataSet ) );
	}
}
