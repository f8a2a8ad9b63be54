/*
 * Runs a console check of the notification back end against one data source picked from the
 * command line. Main creates each service factory and a host that starts on an
 * EmptyDataSourceSession with the service the factory built for it, then hands all seven hosts to
 * a DataSourceManager and asks it to switch to the chosen source. A refusal or a data source error
 * ends the run with exit code 1. Every later read goes through the hosts rather than through the
 * services created at start-up, so it sees what each host holds after ChangeDataSourceAsync has
 * run. That is why the switch must come first. After it, the inbox is read, and a
 * NotificationDataService is built over the plan, measurement, configuration and alarm rule
 * definition hosts to load each notification's data. Last, the alarm rules and their definitions
 * are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;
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

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Example
{
	/// <summary>
	/// Builds every host over the "no data source" session, switches them to the data source named on the
	/// command line, prints the inbox, the data of each notification and the alarm rules and definitions.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Printed when the first argument is missing or unknown, or when its argument fails the
		/// guard of its case. The kind is the first command-line argument and its argument is the
		/// second.
		/// </summary>
		private const string Usage = "Usage: sample <name> | file <notification file> | generator <count> | localdb <database file>";

		/// <summary>
		/// Returns 0 when everything is printed and 1 when no source can be made or the switch is
		/// refused. Exceptions other than the two caught around the switch, such as those thrown by
		/// the later reads, leave Main uncaught.
		/// </summary>
		public static async Task<int> Main( string[] args )
		{
			// With no arguments both values are null and CreateDataSource prints the usage.
			// Arguments after the second are ignored, so "generator 20 x" gives kind "generator"
			// and argument "20".
			var source = CreateDataSource( args.FirstOrDefault(), args.Skip( 1 ).FirstOrDefault() );
			if( source == null )
				return 1;

			// The one empty session is the starting session of every host. Each factory is called
			// once with it, so the inbox host starts with the EmptyNotificationInboxService that
			// InboxFactory returns for this session type.
			var empty = new EmptyDataSourceSession();
			var configuration = new ConfigurationServiceFactory();
			var inspectionPlan = new InspectionPlanServiceFactory();
			var parts = new InspectionPlanPartsServiceFactory();
			var measurements = new MeasurementServiceFactory();
			var inbox = new InboxFactory();
			var alarmRules = new AlarmRuleServiceFactory();
			var alarmRuleDefinitions = new AlarmRuleDefinitionServiceFactory();

			// Every host gets its factory, the empty session and the service that same factory
			// made from that session, so host and service agree on the session from the start.
			var configurationHost = new ConfigurationServiceHost( configuration, empty, configuration.CreateConfigurationService( empty ) );
			var inspectionPlanHost = new InspectionPlanServiceHost( inspectionPlan, empty, inspectionPlan.Create( empty ) );
			var partsHost = new InspectionPlanPartsServiceHost( parts, empty, parts.CreateInspectionPlanService( empty ) );
			var measurementHost = new MeasurementServiceHost( measurements, empty, measurements.Create( empty ) );
			var inboxHost = new NotificationInboxServiceHost( inbox, empty, inbox.CreateInbox( empty ) );
			var alarmRuleHost = new AlarmRuleServiceHost( alarmRules, empty, alarmRules.CreateAlarmRuleService( empty ) );
			var alarmRuleDefinitionHost = new AlarmRuleDefinitionServiceHost( alarmRuleDefinitions, empty, alarmRuleDefinitions.CreateAlarmRuleDefinitionService( empty ) );

			// The manager receives all seven hosts plus the two handlers defined at the end of
			// this class. A host that refuses the new source is reported through
			// HostIncompatibleException below.
			var manager = new DataSourceManager(
				new IReplaceableDataSourceHost[] { configurationHost, inspectionPlanHost, partsHost, measurementHost, inboxHost, alarmRuleHost, alarmRuleDefinitionHost },
				new RecentlyUsedHandler(), new NoLoginRequestHandler() );

			try
			{
				// All reads below go through the hosts, so they must come after this switch.
				await manager.ChangeDataSourceAsync( source, null );
			}
			catch( HostIncompatibleException e )
			{
				// ListHosts yields the refusing hosts. Their DisplayString values are joined with
				// ", ", so two refusals print as "... is refused by: A, B".
				Console.WriteLine( $"'{source.DisplayString}' is refused by: {string.Join( ", ", e.ListHosts().Select( host => host.DisplayString ) )}" );
				return 1;
			}
			catch( DataSourceException e )
			{
				Console.WriteLine( $"'{source.DisplayString}' cannot be used: {e.Message}" );
				return 1;
			}
			// Prints the source that the manager reports as current, not the object that was
			// passed in.
			Console.WriteLine( $"Data source: {manager.CurrentDataSourceSession.DataSource.DisplayString}" );

			// The inbox is read once. ToList takes a snapshot, so the printed count and the loop
			// always cover the same notifications.
			await inboxHost.InboxService.ReadAsync( CancellationToken.None );
			var notifications = inboxHost.InboxService.Inbox.DateIndex.Notifications.ToList();
			Console.WriteLine( $"{notifications.Count} notification(s):" );

			// The strategy factory is handed the hosts, not their current services, so the
			// notification data is read from the services in place after the switch.
			var dataService = new NotificationDataService( new ReadNotificationDataStrategyFactory( inspectionPlanHost, measurementHost, configurationHost,
				new NotificationPropertyReader(), alarmRuleDefinitionHost ) );
			foreach( var notification in notifications )
			{
				// The "u" format prints the creation time in sortable universal form. ",-8"
				// left-aligns priority and read state in eight-character columns, so a four-letter
				// value gets four trailing spaces.
				Console.WriteLine( $"- {notification.Created:u}  {notification.Priority,-8} {notification.ReadState,-8} {notification.Type}: {notification.Subject}" );
				var data = await dataService.ReadNotificationDataAsync( notification, CancellationToken.None );
				// Missing inspection plan items count as none, so both lines below still print,
				// with nothing after the colon.
				var items = data.InspectionPlanItems?.ToList() ?? new List<InspectionPlanItem>();
				// Items are split by Type. An item that is neither a part nor a characteristic
				// appears on neither line.
				Console.WriteLine( "    parts: " + string.Join( ", ", items.Where( i => i.Type == InspectionPlanEntity.Part ).Select( i => i.Path ) ) );
				Console.WriteLine( "    characteristics: " + string.Join( ", ", items.Where( i => i.Type == InspectionPlanEntity.Characteristic ).Select( i => i.Path ) ) );
				// A null measurement sequence is treated as empty. Each measurement prints its
				// values joined by ", ".
				foreach( var measurement in data.Measurements ?? Enumerable.Empty<Common.Domain.Immutable.Core.Measurements.Measurement>() )
					Console.WriteLine( $"    measurement {measurement.Created:u}: {string.Join( ", ", measurement.Values.Select( v => v.Value ) )}" );
				// Null sequences count as 0. Count() walks each sequence once.
				Console.WriteLine( $"    {data.PreviousMeasurements?.Count() ?? 0} measurement(s) before, {data.SubsequentMeasurements?.Count() ?? 0} after" );
				// Errors and Warnings are looped without a null check, so the data service must
				// return them non-null.
				foreach( var error in data.Errors )
					Console.WriteLine( "    error: " + error );
				foreach( var warning in data.Warnings )
					Console.WriteLine( "    warning: " + warning );
			}

			// Each ReadAsync is awaited before its Entries are listed, so the names come from the
			// switched source.
			await alarmRuleHost.Service.ReadAsync();
			Console.WriteLine( "Alarm rules: " + string.Join( ", ", alarmRuleHost.Service.Entries.Select( e => e.AlarmRule.Name ) ) );
			await alarmRuleDefinitionHost.Service.ReadAsync();
			Console.WriteLine( "Alarm rule definitions: " + string.Join( ", ", alarmRuleDefinitionHost.Service.Entries.Select( e => e.Rule.Name ) ) );
			return 0;
		}

		/// <summary>
		/// Turns kind and argument into a data source, or prints help and returns null. The kind is
		/// matched case-sensitively, so "Sample" prints the usage. "file" with no second argument
		/// and "generator abc" fail their guards and also end at the usage.
		/// </summary>
		private static IDataSource CreateDataSource( string kind, string argument )
		{
			switch( kind )
			{
				// A missing or unknown sample name prints the list of available samples instead of
				// the usage line, then returns null.
				case "sample":
					var samples = new SampleCollection( new EmptySample(), new MeasurementStatusSample(), new OscillationSample(), new MeasuredValueStatusSample(),
						new TrendSample(), new LimitUsageStatusSample(), new DifferentValuesSample() );
					// Names are compared with OrdinalIgnoreCase, so a name that differs only in
					// case is accepted. GetSampleDataSet then receives the argument exactly as it
					// was typed.
					if( argument != null && samples.GetSampleNames().Contains( argument, StringComparer.OrdinalIgnoreCase ) )
						return new SampleDataSource( samples.GetSampleDataSet( argument ) );
					Console.WriteLine( WellKnownSampleNames.AvailableSamplesHelpText );
					return null;
				case "file" when argument != null:
					return new FileDataSource( argument );
				// Any value int.TryParse accepts goes through, zero and negative counts included.
				case "generator" when int.TryParse( argument, out var count ):
					return new GeneratorDataSource( count );
				case "localdb" when argument != null:
					return DataSourceHelper.CreateFromConnection( new DatabaseConnection
						{ Name = argument, DatabaseUrl = new Uri( System.IO.Path.GetFullPath( argument ) ).AbsoluteUri, ConnectionType = DatabaseConnectionType.LocalDb } );
			}
			// Reached for a null or unknown kind, or when the guard of a known kind fails.
			Console.WriteLine( Usage );
			return null;
		}

		/// <summary>The last five data sources used, newest first.</summary>
		private sealed class RecentlyUsedHandler : IRecentlyUsedHandler
		{
			/// <summary>
			/// Newest first, at most five entries, no duplicates.
			/// </summary>
			private readonly List<IDataSource> _Sources = new List<IDataSource>();

			/// <summary>
			/// Removing before inserting moves a source that is already listed to the front instead
			/// of adding it twice. Removal goes by the source's Equals. Trimming index 5 drops the
			/// oldest. For example, [A,B,C,D,E] plus F gives [F,A,B,C,D], and then adding C gives
			/// [C,F,A,B,D] with nothing trimmed.
			/// </summary>
			public void Add( IDataSource dataSource )
			{
				_Sources.Remove( dataSource );
				_Sources.Insert( 0, dataSource );
				if( _Sources.Count > 5 )
					_Sources.RemoveAt( 5 );
			}

			/// <summary>
			/// Returns the most recently added source, or null before the first Add.
			/// </summary>
			public IDataSource Get() => _Sources.FirstOrDefault();
		}

		/// <summary>None of these sources asks for a login, so every request is answered as cancelled.</summary>
		private sealed class NoLoginRequestHandler : ILoginRequestHandler
		{
			public UsernamePasswordCredential CredentialRequest( Uri uri ) => null;
			/// <summary>
			/// The async requests return already completed tasks, so awaiting them never waits.
			/// </summary>
			public Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri ) => Task.FromResult<UsernamePasswordCredential>( null );
			public CertificateCredential CertificateRequest( Uri uri, bool preferHardwareCertificate = false ) => null;
			public Task<CertificateCredential> CertificateRequestAsync( Uri uri, bool preferHardwareCertificate = false ) => Task.FromResult<CertificateCredential>( null );
			public OAuthTokenCredential OAuthRequest( Uri uri, string refreshToken = null ) => null;
			public Task<OAuthTokenCredential> OAuthRequestAsync( Uri uri, string refreshToken = null ) => Task.FromResult<OAuthTokenCredential>( null );
			public void InvalidateCache( Uri uri ) { }
		}
	}
}
