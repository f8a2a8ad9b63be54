using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service;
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
	/// The project's seven samples, and the hosts of a sample data source session over the sample
	/// repositories. The factory builds services over the session's data set as the real
	/// factories do for sample sessions (those factories come into the build with the data sources).
	/// </summary>
	internal sealed class SampleHosts : IInspectionPlanServiceFactory, IInspectionPlanPartsServiceFactory, IMeasurementServiceFactory,
		IConfigurationServiceFactory, IAlarmRuleDefinitionServiceFactory
	{
		public static readonly SampleCollection Samples = new SampleCollection( new EmptySample(), new MeasurementStatusSample(), new OscillationSample(),
			new MeasuredValueStatusSample(), new TrendSample(), new LimitUsageStatusSample(), new DifferentValuesSample() );

		public static readonly SampleHosts Factory = new SampleHosts();

		public SampleHosts( SampleDataSet dataSet = null )
		{
			if( dataSet == null )
				return;

			var session = Session( dataSet );
			InspectionPlan = new InspectionPlanServiceHost( Factory, session, Factory.Create( session ) );
			Measurements = new MeasurementServiceHost( Factory, session, ( (IMeasurementServiceFactory)Factory ).Create( session ) );
			Configuration = new ConfigurationServiceHost( Factory, session, Factory.CreateConfigurationService( session ) );
			AlarmRuleDefinitions = new AlarmRuleDefinitionServiceHost( Factory, session, Factory.CreateAlarmRuleDefinitionService( session ) );
		}

		public InspectionPlanServiceHost InspectionPlan { get; }
		public MeasurementServiceHost Measurements { get; }
		public ConfigurationServiceHost Configuration { get; }
		public AlarmRuleDefinitionServiceHost AlarmRuleDefinitions { get; }

		public static SampleDataSet DataSet( string name ) => Samples.GetSampleDataSet( name );
		public static ISampleDataSourceSession Session( SampleDataSet dataSet ) => new SampleDataSourceSession( new SampleDataSource( dataSet ) );
		static SampleDataSet Of( IDataSourceSession session ) => ( (ISampleDataSourceSession)session ).SampleDataSource.SampleDataSet;

		public Task<bool> HasInspectionPlanSupportAsync( IDataSourceSession sourceSession, CancellationToken cancellationToken = default ) =>
			Task.FromResult( sourceSession is ISampleDataSourceSession );

		public IInspectionPlanService Create( IDataSourceSession sourceSession ) =>
			new InspectionPlanService( new SampleInspectionPlanRepository( Of( sourceSession ).InspectionPlanItems, Of( sourceSession ).AttributesConfiguration ) );

		public IInspectionPlanPartsService CreateInspectionPlanService( IDataSourceSession sourceSession ) =>
			new InspectionPlanPartsService( new SampleInspectionPlanRepository( Of( sourceSession ).InspectionPlanItems, Of( sourceSession ).AttributesConfiguration ) );

		public bool CanCreateFor( IDataSourceSession dataSourceSession ) => dataSourceSession is ISampleDataSourceSession;

		IMeasurementService IMeasurementServiceFactory.Create( IDataSourceSession dataSourceSession ) =>
			new MeasurementService( new SampleMeasurementRepository( Of( dataSourceSession ).Measurements ) );

		public IConfigurationService CreateConfigurationService( IDataSourceSession sourceSession ) =>
			new ConfigurationService( new SampleConfigurationRepository( Of( sourceSession ).AttributesConfiguration, Of( sourceSession ).LimitsConfiguration ) );

		public IAlarmRuleDefinitionService CreateAlarmRuleDefinitionService( IDataSourceSession sourceSession ) =>
			new AlarmRuleDefinitionService( new SampleAlarmRuleDefinitionRepository( Of( sourceSession ).AlarmRuleDefinitions ) );
	}
}
