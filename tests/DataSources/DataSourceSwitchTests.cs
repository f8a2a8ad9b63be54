/*
 * Drives the real service hosts and factories through data source switches. The constructor builds
 * every host on the empty session, giving each its factory and the service that factory creates
 * for that session, and hands them all to one manager. The inbox, measurement and alarm hosts are
 * also kept in fields, so tests can read their services after a switch. One test walks through
 * sample, empty, file, generator and web service sources and checks that all hosts share each new
 * session. Other tests check which repository each factory picks per session type, how a local
 * database source is refused, how file paths compare, generator auto-adding, and when an
 * inspection plan model is created.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan.Repositories;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan.Legacy;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Notifications;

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
			// One session shared by every host at the start, so all of them begin on the empty
			// source.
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
			// The order matters, because HostIncompatibleException lists the refusing hosts in
			// this order.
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
		public async Task Switch_FromEmptyToSampleBackToEmptyThenFileGeneratorAndWebService_EveryHostServesTheNewSource()
		{
			var dataSet = SampleHosts.DataSet( "MeasurementStatus" );
			var measurement = dataSet.Measurements.First();
			// GetTempFileName creates the file. It is then filled with notification JSON, which
			// the file source reads as three notifications, as the check below expects.
			var file = Path.GetTempFileName();
			File.WriteAllText( file, FileNotificationRepositoryTests.Json );
			// Disposed at the end of the method, after the finally block has removed the temporary
			// file.
			using var fixture = new ServerFixture();
			try
			{
				await SwitchAndReadInboxAsync( new SampleDataSource( dataSet ), dataSet.Notifications.Count );
				// Looking up the data set's first measurement by its UUID must return exactly that
				// one measurement.
				Assert.Equal( measurement.Uuid, ( await _Measurements.Service.GetMeasurementsAsync( new[] { measurement.Uuid } ) ).Single().Uuid );
				await _AlarmRuleDefinitions.Service.ReadAsync();
				Assert.Equal( dataSet.AlarmRuleDefinitions.Select( d => d.Uuid ), _AlarmRuleDefinitions.Service.Entries.Select( e => e.Rule.Uuid ) );
				// Switching back to the empty source must leave the inbox with no notifications.
				await SwitchAndReadInboxAsync( EmptyDataSource.Instance, 0 );

				await SwitchAndReadInboxAsync( new FileDataSource( file ), 3 );
				// The file source does not find the sample measurement.
				Assert.Empty( await _Measurements.Service.GetMeasurementsAsync( new[] { measurement.Uuid } ) );

				// The generator source created with 5 fills the inbox with 5 notifications.
				await SwitchAndReadInboxAsync( new GeneratorDataSource( 5 ), 5 );

				// The interface versions are set before the switch, so the web service session
				// reports the notification and alarm features that the inbox and alarm hosts check
				// before accepting a source.
				fixture.Server.SetInterfaceVersions( DataServerService.Notification, new Version( 1, 3 ) );
				fixture.Server.SetInterfaceVersions( DataServerService.Alarm, new Version( 1, 2 ) );
				// Stores the same data set on the server, so the measurement lookup after the
				// switch finds it there as well.
				await StandInData.Feed( fixture, dataSet );
				foreach( var notification in dataSet.Notifications )
					fixture.Server.AddNotification( notification.CreateGetViewModel() );
				await SwitchAndReadInboxAsync( fixture.Source, dataSet.Notifications.Count );
				Assert.Equal( measurement.Uuid, ( await _Measurements.Service.GetMeasurementsAsync( new[] { measurement.Uuid } ) ).Single().Uuid );
			}
			finally
			{
				File.Delete( file );
			}
		}

		/// <summary>
		/// Switches, then checks that the manager reports the given source instance and that every
		/// host holds the manager's exact session. Only then does it read the inbox and compare the
		/// local count.
		/// </summary>
		private async Task SwitchAndReadInboxAsync( IDataSource source, int notificationCount )
		{
			await _Manager.ChangeDataSourceAsync( source, null );

			Assert.Same( source, _Manager.CurrentDataSourceSession.DataSource );
			Assert.All( _Hosts, host => Assert.Same( _Manager.CurrentDataSourceSession, host.CurrentDataSourceSession ) );
			await _Inbox.InboxService.ReadAsync( CancellationToken.None );
			Assert.Equal( notificationCount, _Inbox.InboxService.Inbox.LocalCount );
		}

		[Fact]
		public async Task EveryFactory_GivesEachSessionTypeTheRepositoryItNames_AndRefusesLocalDatabaseAndUnknownSessions()
		{
			using var fixture = new ServerFixture();
			// The order is empty, file, generator, sample, web service, and every expected type
			// list follows it. The file path does not exist, and the factories still build
			// services for it.
			var sessions = new[]
			{
				new EmptyDataSourceSession(), new FileDataSourceSession( new FileDataSource( Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".json" ) ) ),
				new GeneratorDataSourceSession( new GeneratorDataSource( 2 ) ), SampleHosts.Session( SampleHosts.DataSet( "Trend" ) ), await fixture.Session()
			};
			// A local database session over a file that is never created, used only to check that
			// every factory refuses it.
			var local = new LocalDbDataSourceSession( new LocalDbDataSource( LocalConnection( "/missing.db" ) ), new QueuedLoginHandler() );
			// The empty, file and generator sessions share one repository type.
			Type[] Repositories( Type empty, Type sample, Type web ) => new[] { empty, empty, empty, sample, web };
			// The inbox entry differs from the rest. The empty session yields
			// EmptyNotificationInboxService, which has no repository field, so RepositoryOf
			// returns the service type. The file and generator sessions also get different
			// repositories.
			var factories = new (Func<IDataSourceSession, object> Create, Type[] Repositories)[]
			{
				( new InboxFactory().CreateInbox, new[] { typeof( EmptyNotificationInboxService ), typeof( FileNotificationRepository ), typeof( SampleNotificationRepository ),
					typeof( SampleNotificationRepository ), typeof( WebServiceNotificationRepository ) } ),
				( new MeasurementServiceFactory().Create, Repositories( typeof( EmptyMeasurementRepository ), typeof( SampleMeasurementRepository ), typeof( WebServiceMeasurementRepository ) ) ),
				( new ConfigurationServiceFactory().CreateConfigurationService, Repositories( typeof( DefaultConfigurationRepository ), typeof( SampleConfigurationRepository ), typeof( WebServiceConfigurationRepository ) ) ),
				( new InspectionPlanServiceFactory().Create, Repositories( typeof( EmptyInspectionPlanRepository ), typeof( SampleInspectionPlanRepository ), typeof( WebServiceInspectionPlanRepository ) ) ),
				( new InspectionPlanPartsServiceFactory().CreateInspectionPlanService, Repositories( typeof( EmptyInspectionPlanRepository ), typeof( SampleInspectionPlanRepository ), typeof( WebServiceInspectionPlanRepository ) ) ),
				( new AlarmRuleServiceFactory().CreateAlarmRuleService, Repositories( typeof( EmptyAlarmRuleRepository ), typeof( SampleAlarmRuleRepository ), typeof( WebServiceAlarmRuleRepository ) ) ),
				( new AlarmRuleDefinitionServiceFactory().CreateAlarmRuleDefinitionService, Repositories( typeof( EmptyAlarmRuleDefinitionRepository ), typeof( SampleAlarmRuleDefinitionRepository ),
					typeof( WebServiceAlarmRuleDefinitionRepository ) ) )
			};

			foreach( var (create, repositories) in factories )
			{
				// Each factory is called once per session, and the resulting repository types are
				// compared in session order.
				Assert.Equal( repositories, sessions.Select( session => RepositoryOf( create( session ) ) ) );
				// Every factory must throw DataSourceException for both the local database session
				// and an unknown session type.
				Assert.Throws<DataSourceException>( () => create( local ) );
				Assert.Throws<DataSourceException>( () => create( UnknownDataSourceSession.Instance ) );
			}
		}

		/// <summary>The type of the repository a service was built over, or of the service itself where it holds none.</summary>
		private static Type RepositoryOf( object service ) =>
			service.GetType().GetFields( BindingFlags.Instance | BindingFlags.NonPublic ).FirstOrDefault( f => f.Name.EndsWith( "Repository" ) )?.GetValue( service ).GetType() ?? service.GetType();

		/// <summary>
		/// The URL is the absolute file URI of the given path.
		/// </summary>
		private static DatabaseConnection LocalConnection( string file ) =>
			new DatabaseConnection { Name = "local", DatabaseUrl = new Uri( file ).AbsoluteUri, ConnectionType = DatabaseConnectionType.LocalDb };

		[Fact]
		public async Task LocalDatabase_IsRefusedByEveryHostThatNeedsAFeatureItLacks_OrSilentlyWithFailSilently()
		{
			// GetTempFileName creates an empty file, so the source points at an existing file.
			var file = Path.GetTempFileName();
			try
			{
				var source = DataSourceHelper.CreateFromConnection( LocalConnection( file ) );

				// Without a behavior flag, the refusal surfaces as HostIncompatibleException.
				var e = await Assert.ThrowsAsync<HostIncompatibleException>( () => _Manager.ChangeDataSourceAsync( source, null ) );

				Assert.IsType<LocalDbDataSource>( source );
				// The configuration host and both inspection plan hosts accept the local database.
				// Only the four hosts that need features it lacks are named, in _Hosts order.
				Assert.Equal( new IReplaceableDataSourceHost[] { _Measurements, _Inbox, _AlarmRules, _AlarmRuleDefinitions }, e.ListHosts() );
				// With FailSilently the same refusal raises nothing, and every host stays on the
				// empty session.
				await _Manager.ChangeDataSourceAsync( source, null, ChangeDataSourceBehaviors.FailSilently );
				Assert.All( _Hosts, host => Assert.IsType<EmptyDataSourceSession>( host.CurrentDataSourceSession ) );
			}
			finally
			{
				File.Delete( file );
			}
		}

		[Fact]
		public async Task MissingFiles_FailTheFileAndLocalDatabaseTests_AndSpellingsOfOneFilePathAreOneSource()
		{
			// A fresh GUID name under the temp folder that is never created.
			var missing = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".json" );

			// The change throws DataSourceException and leaves the manager on the empty session.
			await Assert.ThrowsAsync<DataSourceException>( () => _Manager.ChangeDataSourceAsync( new FileDataSource( missing ), null ) );

			Assert.IsType<EmptyDataSourceSession>( _Manager.CurrentDataSourceSession );
			// Creating a local database session for the missing file succeeds; only Test fails,
			// and its message names the file.
			var local = await DataSourceHelper.CreateFromConnection( LocalConnection( missing ) ).CreateSession( new QueuedLoginHandler(), null );
			Assert.Contains( Path.GetFileName( missing ), ( await Assert.ThrowsAsync<DataSourceException>( () => local.Test( CancellationToken.None ) ) ).Message );
			// The same path, spelled through a subfolder and back up and with a trailing
			// separator, must count as the same source. It must also have an equal hash code, so
			// it matches in hashed collections too.
			var spelling = new FileDataSource( Path.Combine( Path.GetTempPath(), "folder", "..", Path.GetFileName( missing ) ) + Path.DirectorySeparatorChar );
			Assert.True( new FileDataSource( missing ).Equals( (IDataSource)spelling ) );
			Assert.Equal( new FileDataSource( missing ).GetHashCode(), spelling.GetHashCode() );
			// A web service connection type yields a WebServiceDataSource.
			Assert.IsType<WebServiceDataSource>( DataSourceHelper.CreateFromConnection( new DatabaseConnection { Name = "web", DatabaseUrl = "http://localhost/x", ConnectionType = DatabaseConnectionType.WebService } ) );
		}

		[Fact]
		public async Task Generator_InboxHoldsTheAskedCount_AndGrowsByItselfWithAutoAddingUntilDisposed()
		{
			var factory = new InboxFactory();
			// With the second argument set to true, the inbox keeps adding notifications by itself
			// after the first read, as the wait below checks.
			using var service = (NotificationInboxService)factory.CreateInbox( new GeneratorDataSourceSession( new GeneratorDataSource( 4, true ) ) );
			// RunContinuationsAsynchronously keeps the test's continuation from running inline
			// inside the NotificationsChanged handler.
			var grown = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
			// The result is set only once the count goes past the first 4.
			service.NotificationsChanged += ( s, e ) => { if( service.Inbox.LocalCount > 4 ) grown.TrySetResult( true ); };

			await service.ReadAsync( CancellationToken.None );
			// The first read returns exactly the asked count.
			Assert.Equal( 4, service.Inbox.LocalCount );

			// WhenAny returns the grown task if the inbox grew within 30 seconds; otherwise it
			// returns the delay task and the assertion fails.
			Assert.Same( grown.Task, await Task.WhenAny( grown.Task, Task.Delay( TimeSpan.FromSeconds( 30 ) ) ) );
			// The repository is a private field, so it is read by reflection to check that
			// disposing the service stops auto-adding.
			var repository = (SampleNotificationRepository)typeof( NotificationInboxService ).GetField( "_Repository", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( service );
			service.Dispose();
			Assert.False( repository.IsAutoAddingNotifications );
		}

		[Fact]
		public async Task InspectionPlanModel_IsConnectedForAWebServiceSessionOnly()
		{
			using var fixture = new ServerFixture();
			var factory = new AbstractInspectionPlanModelFactory();

			// A web service session gives a connected model over ManualQualityDatabase.
			var model = Assert.IsType<InspectionPlanModel>( await factory.CreateAsync( await fixture.Session() ) );

			Assert.IsType<ManualQualityDatabase>( model.QualityDatabase );
			// Empty and sample sessions give no model at all.
			Assert.Null( await factory.CreateAsync( new EmptyDataSourceSession() ) );
			Assert.Null( await factory.CreateAsync( SampleHosts.Session( SampleHosts.DataSet( "Example" ) ) ) );
		}
	}
}
