using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan.Legacy;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources
{
	/// <summary>
	/// Every host built by the real factories on the "no data source" session, switched together by
	/// the data source manager.
	/// </summary>
	public class DataSourceSwitchTests
	{
		private readonly NotificationInboxServiceHost _Inbox;
		private readonly MeasurementServiceHost _Measurements;
		private readonly AlarmRuleServiceHost _AlarmRules;
		private readonly AlarmRuleDefinitionServiceHost _AlarmRuleDefinitions;
		private readonly IReplaceableDataSourceHost[] _Hosts;
		private readonly DataSourceManager _Manager;

		public DataSourceSwitchTests()
		{
			var empty = new EmptyDataSourceSession();
			var inspectionPlan = new InspectionPlanServiceFactory();
			var parts = new InspectionPlanPartsServiceFactory();
			var measurements = new MeasurementServiceFactory();
			var configuration = new ConfigurationServiceFactory();
			var inbox = new InboxFactory();
			var alarmRules = new AlarmRuleServiceFactory();
			var alarmRuleDefinitions = new AlarmRuleDefinitionServiceFactory();
			_Inbox = new NotificationInboxServiceHost( inbox, empty, inbox.CreateInbox( empty ) );
			_Measurements = new MeasurementServiceHost( measurements, empty, measurements.Create( empty ) );
			_AlarmRules = new AlarmRuleServiceHost( alarmRules, empty, alarmRules.CreateAlarmRuleService( empty ) );
			_AlarmRuleDefinitions = new AlarmRuleDefinitionServiceHost( alarmRuleDefinitions, empty, alarmRuleDefinitions.CreateAlarmRuleDefinitionService( empty ) );
			_Hosts = new IReplaceableDataSourceHost[]
			{
				new ConfigurationServiceHost( configuration, empty, configuration.CreateConfigurationService( empty ) ),
				new InspectionPlanServiceHost( inspectionPlan, empty, inspectionPlan.Create( empty ) ),
				new InspectionPlanPartsServiceHost( parts, empty, parts.CreateInspectionPlanService( empty ) ),
				_Measurements, _Inbox, _AlarmRules, _AlarmRuleDefinitions
			};
			_Manager = new DataSourceManager( _Hosts, new DataSourceManagerTests.RecentlyUsed(), new QueuedLoginHandler() );
		}

		[Fact]
		public async Task SwitchToASampleSource_GivesEveryHostTheSampleServices()
		{
			var dataSet = SampleHosts.DataSet( "MeasurementStatus" );

			await _Manager.ChangeDataSourceAsync( new SampleDataSource( dataSet ), null );

			Assert.All( _Hosts, host => Assert.Same( _Manager.CurrentDataSourceSession, host.CurrentDataSourceSession ) );
			await _Inbox.InboxService.ReadAsync( CancellationToken.None );
			Assert.Equal( dataSet.Notifications.Count, _Inbox.InboxService.Inbox.LocalCount );
			await _AlarmRuleDefinitions.Service.ReadAsync();
			Assert.Equal( dataSet.AlarmRuleDefinitions.Select( d => d.Uuid ), _AlarmRuleDefinitions.Service.Entries.Select( e => e.Rule.Uuid ) );
			var measurement = dataSet.Measurements.First();
			Assert.Equal( measurement.Uuid, ( await _Measurements.Service.GetMeasurementsAsync( new[] { measurement.Uuid } ) ).Single().Uuid );
		}

		[Fact]
		public async Task LocalDatabase_IsRefusedByEveryHostThatNeedsAFeatureItLacks()
		{
			var file = Path.GetTempFileName();
			try
			{
				var source = DataSourceHelper.CreateFromConnection( new DatabaseConnection { Name = "local", DatabaseUrl = new Uri( file ).AbsoluteUri, ConnectionType = DatabaseConnectionType.LocalDb } );

				var e = await Assert.ThrowsAsync<HostIncompatibleException>( () => _Manager.ChangeDataSourceAsync( source, null ) );

				Assert.IsType<LocalDbDataSource>( source );
				Assert.Equal( new IReplaceableDataSourceHost[] { _Measurements, _Inbox, _AlarmRules, _AlarmRuleDefinitions }, e.ListHosts() );
				Assert.All( _Hosts, host => Assert.IsType<EmptyDataSourceSession>( host.CurrentDataSourceSession ) );
			}
			finally
			{
				File.Delete( file );
			}
		}

		[Fact]
		public async Task MissingNotificationFile_FailsTheSwitch_AndAWebServiceConnectionGetsAWebServiceSource()
		{
			var missing = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".json" );

			await Assert.ThrowsAsync<DataSourceException>( () => _Manager.ChangeDataSourceAsync( new FileDataSource( missing ), null ) );

			Assert.IsType<EmptyDataSourceSession>( _Manager.CurrentDataSourceSession );
			Assert.IsType<WebServiceDataSource>( DataSourceHelper.CreateFromConnection( new DatabaseConnection { Name = "web", DatabaseUrl = "http://localhost/x", ConnectionType = DatabaseConnectionType.WebService } ) );
		}

		[Fact]
		public async Task InspectionPlanModel_IsConnectedForAWebServiceSessionOnly()
		{
			using var fixture = new ServerFixture();
			var factory = new AbstractInspectionPlanModelFactory();

			var model = Assert.IsType<InspectionPlanModel>( await factory.CreateAsync( await fixture.Session() ) );

			Assert.IsType<ManualQualityDatabase>( model.QualityDatabase );
			Assert.Null( await factory.CreateAsync( new EmptyDataSourceSession() ) );
		}
	}
}
