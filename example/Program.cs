using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications.Data;
using NotificationService;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Example
{
	/// <summary>
	/// Builds every host over the "no data source" session, switches them to a sample data source
	/// (its name is the first argument), lists the inbox, reads the data of the first notification
	/// and stores a read state.
	/// </summary>
	public static class Program
	{
		public static async Task<int> Main( string[] args )
		{
			var samples = new SampleCollection( new EmptySample(), new MeasurementStatusSample(), new OscillationSample(), new MeasuredValueStatusSample(),
				new TrendSample(), new LimitUsageStatusSample(), new DifferentValuesSample() );
			var sampleName = args.FirstOrDefault() ?? WellKnownSampleNames.MeasurementStatus;
			Console.WriteLine( "Samples: " + string.Join( ", ", samples.GetSampleNames() ) );

			var empty = new EmptyDataSourceSession();
			var configuration = new ConfigurationServiceFactory();
			var inspectionPlan = new InspectionPlanServiceFactory();
			var parts = new InspectionPlanPartsServiceFactory();
			var measurements = new MeasurementServiceFactory();
			var inbox = new InboxFactory();
			var alarmRules = new AlarmRuleServiceFactory();
			var alarmRuleDefinitions = new AlarmRuleDefinitionServiceFactory();

			var configurationHost = new ConfigurationServiceHost( configuration, empty, configuration.CreateConfigurationService( empty ) );
			var inspectionPlanHost = new InspectionPlanServiceHost( inspectionPlan, empty, inspectionPlan.Create( empty ) );
			var partsHost = new InspectionPlanPartsServiceHost( parts, empty, parts.CreateInspectionPlanService( empty ) );
			var measurementHost = new MeasurementServiceHost( measurements, empty, measurements.Create( empty ) );
			var inboxHost = new NotificationInboxServiceHost( inbox, empty, inbox.CreateInbox( empty ) );
			var alarmRuleHost = new AlarmRuleServiceHost( alarmRules, empty, alarmRules.CreateAlarmRuleService( empty ) );
			var alarmRuleDefinitionHost = new AlarmRuleDefinitionServiceHost( alarmRuleDefinitions, empty, alarmRuleDefinitions.CreateAlarmRuleDefinitionService( empty ) );

			var manager = new DataSourceManager(
				new IReplaceableDataSourceHost[] { configurationHost, inspectionPlanHost, partsHost, measurementHost, inboxHost, alarmRuleHost, alarmRuleDefinitionHost },
				new RecentlyUsedHandler(), new NoLoginRequestHandler() );
			var localModifications = new LocalModificationsManager( new ILocallyModifiableHost[] { inboxHost, alarmRuleHost } );

			await manager.ChangeDataSourceAsync( new SampleDataSource( samples.GetSampleDataSet( sampleName ) ), null );
			Console.WriteLine( $"Data source: {manager.CurrentDataSourceSession.DataSource.DisplayString}" );

			await inboxHost.InboxService.ReadAsync( CancellationToken.None );
			var notifications = inboxHost.InboxService.Inbox.DateIndex.Notifications.ToList();
			Console.WriteLine( $"{notifications.Count} notification(s):" );
			foreach( var notification in notifications )
				Console.WriteLine( $"  {notification.Created:u}  {notification.Priority,-8} {notification.ReadState,-8} {notification.Type}: {notification.Subject}" );

			var first = notifications.FirstOrDefault();
			if( first == null )
				return 0;

			var dataService = new NotificationDataService( new ReadNotificationDataStrategyFactory( inspectionPlanHost, measurementHost, configurationHost,
				new NotificationPropertyReader(), alarmRuleDefinitionHost ) );
			var data = await dataService.ReadNotificationDataAsync( first, CancellationToken.None );
			Console.WriteLine( $"Data of '{first.Subject}': {data.InspectionPlanItems?.Count ?? 0} inspection plan item(s), {data.Measurements?.Count ?? 0} measurement(s), " +
			                   $"{data.PreviousMeasurements?.Count() ?? 0} before, {data.SubsequentMeasurements?.Count() ?? 0} after, alarm rule definition '{data.AlarmRuleDefinition?.Name}'" );
			foreach( var message in data.Errors.Concat( data.Warnings ) )
				Console.WriteLine( "  " + message );

			inboxHost.InboxService.SetReadState( first.Uuid, ReadState.Read );
			var modified = await localModifications.GetModifiedHosts( ModificationStates.CommitOnExit );
			Console.WriteLine( "Hosts with local changes: " + string.Join( ", ", modified.Select( host => host.DisplayString ) ) );
			await localModifications.StoreAsync();
			await inboxHost.InboxService.ReadAsync( CancellationToken.None );
			Console.WriteLine( $"After storing, '{first.Subject}' is {inboxHost.InboxService.Inbox.GetNotification( first.Uuid ).ReadState}." );
			return 0;
		}

		private sealed class RecentlyUsedHandler : IRecentlyUsedHandler
		{
			private IDataSource _Last;
			public void Add( IDataSource dataSource ) => _Last = dataSource;
			public IDataSource Get() => _Last;
		}

		/// <summary>Sample data needs no login, so every request is answered as cancelled.</summary>
		private sealed class NoLoginRequestHandler : ILoginRequestHandler
		{
			public UsernamePasswordCredential CredentialRequest( Uri uri ) => null;
			public Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri ) => Task.FromResult<UsernamePasswordCredential>( null );
			public CertificateCredential CertificateRequest( Uri uri, bool preferHardwareCertificate = false ) => null;
			public Task<CertificateCredential> CertificateRequestAsync( Uri uri, bool preferHardwareCertificate = false ) => Task.FromResult<CertificateCredential>( null );
			public OAuthTokenCredential OAuthRequest( Uri uri, string refreshToken = null ) => null;
			public Task<OAuthTokenCredential> OAuthRequestAsync( Uri uri, string refreshToken = null ) => Task.FromResult<OAuthTokenCredential>( null );
			public void InvalidateCache( Uri uri ) { }
		}
	}
}
