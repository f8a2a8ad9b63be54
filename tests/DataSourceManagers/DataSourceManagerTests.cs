/*
 * Tests how the data source manager switches a set of replaceable hosts, and also the
 * configuration host's replace handle and the local modifications manager. Every Host double and
 * the manager's preview and changed events append to one shared log, so each test can assert the
 * exact order of the prepare, complete and abort steps. The configuration host starts on a session
 * of the "old" source, over a repository whose disposal can be observed. Most managers are built
 * through CreateManager, which appends that host last. Recently used sources go into a list, so
 * tests can check what a switch stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSourceManagers
{
	public class DataSourceManagerTests
	{
		/// <summary>
		/// Shared by the manager events and every Host, so one list shows how all the steps
		/// interleave.
		/// </summary>
		private readonly List<string> _Log = new List<string>();
		private readonly RecentlyUsed _RecentlyUsed = new RecentlyUsed();
		private readonly Source _OldSource = new Source( "old" );
		private readonly ConfigurationServiceHost _ConfigurationHost;
		/// <summary>
		/// Handed to the configuration host's first service, so tests can see whether a switch
		/// disposed it.
		/// </summary>
		private readonly Repository _OldRepository = new Repository();

		public DataSourceManagerTests()
		{
			// Source.CreateSession returns an already completed task, so reading Result here does
			// not block.
			var oldSession = _OldSource.CreateSession( null, null ).Result;
			_ConfigurationHost = new ConfigurationServiceHost( new ServiceFactory(), oldSession, new ConfigurationService( _OldRepository ) );
		}

		private DataSourceManager CreateManager( params IReplaceableDataSourceHost[] hosts )
		{
			// The configuration host goes after the given hosts and writes nothing to _Log, so the
			// logs show only the Host doubles and the two manager events.
			var manager = new DataSourceManager( hosts.Append( _ConfigurationHost ), _RecentlyUsed, new QueuedLoginHandler() );
			manager.PreviewDataSourceChange += ( s, e ) => _Log.Add( "preview" );
			manager.DataSourceChanged += ( s, e ) => _Log.Add( "changed" );
			return manager;
		}

		[Fact]
		public async Task ChangeDataSource_SwitchesEveryHostOnlyAfterAllArePrepared()
		{
			var first = new Host( "first", _Log, _ConfigurationHost.CurrentDataSourceSession );
			var second = new Host( "second", _Log, _ConfigurationHost.CurrentDataSourceSession );
			var manager = CreateManager( first, second );
			var newSource = new Source( "new" );

			await manager.ChangeDataSourceAsync( newSource, null );

			// The expected order is preview once, then every host begun before any is completed,
			// then changed once. A host completing before the second one began would break this
			// sequence.
			Assert.Equal( new[] { "preview", "begin first", "begin second", "complete first", "complete second", "changed" }, _Log );
			Assert.Same( newSource, manager.CurrentDataSourceSession.DataSource );
			// Every host, the configuration host included, must end up holding the very session
			// object the manager reports, not just one for the same source.
			Assert.Same( manager.CurrentDataSourceSession, _ConfigurationHost.CurrentDataSourceSession );
			Assert.Same( manager.CurrentDataSourceSession, first.CurrentDataSourceSession );
			// The source is recorded once, after the switch has succeeded.
			Assert.Equal( new IDataSource[] { newSource }, _RecentlyUsed.Sources );
		}

		[Fact]
		public async Task ChangeDataSource_RecordsNothingWhenToldNotTo_AndIgnoresTheCurrentSource()
		{
			var host = new Host( "host", _Log, _ConfigurationHost.CurrentDataSourceSession );
			var manager = CreateManager( host );
			var newSource = new Source( "new" );

			// With DoNotRecordRecentlyUsed the switch still happens, but the source is not added
			// to the recently used list.
			await manager.ChangeDataSourceAsync( newSource, null, ChangeDataSourceBehaviors.DoNotRecordRecentlyUsed );
			Assert.Empty( _RecentlyUsed.Sources );
			_Log.Clear();

			// This is the same instance as the current source, and Source.Equals compares
			// references, so the manager treats it as no change: no preview, no begin, no changed
			// event, and nothing recorded even without the flag.
			await manager.ChangeDataSourceAsync( newSource, null );
			Assert.Empty( _Log );
			Assert.Empty( _RecentlyUsed.Sources );
		}

		[Fact]
		public async Task ChangeDataSource_IncompatibleHosts_ThrowNamingEveryOne_AndKeepTheOldSession()
		{
			var oldSession = _ConfigurationHost.CurrentDataSourceSession;
			// first and third refuse in CanAcceptDataSource, and second accepts.
			var first = new Host( "first", _Log, oldSession ) { Accepts = false };
			var second = new Host( "second", _Log, oldSession );
			var third = new Host( "third", _Log, oldSession ) { Accepts = false };
			var manager = CreateManager( first, second, third );

			// The exception names every refusing host, in the order the hosts were given, not just
			// the first one.
			var e = await Assert.ThrowsAsync<HostIncompatibleException>( () => manager.ChangeDataSourceAsync( new Source( "new" ), null ) );

			Assert.Equal( new object[] { first, third }, e.ListHosts() );
			// An empty log means the compatibility check runs for all hosts before the preview
			// event and before any BeginReplaceDataSource call.
			Assert.Empty( _Log );
			Assert.Same( oldSession, manager.CurrentDataSourceSession );
			Assert.Same( oldSession, _ConfigurationHost.CurrentDataSourceSession );
			// The manager must leave its changing state even when the switch ends in an exception.
			Assert.False( manager.IsChangingDataSource );
		}

		[Fact]
		public async Task ChangeDataSource_HostFailingToPrepare_AbortsTheOthers()
		{
			var oldSession = _ConfigurationHost.CurrentDataSourceSession;
			var oldService = _ConfigurationHost.ConfigurationService;
			var first = new Host( "first", _Log, oldSession );
			var failing = new Host( "failing", _Log, oldSession ) { FailsToPrepare = true };
			// Built directly rather than through CreateManager, so no preview or changed entries
			// reach the log. The configuration host comes first, so it is prepared before the
			// failing host.
			var manager = new DataSourceManager( new IReplaceableDataSourceHost[] { _ConfigurationHost, first, failing }, _RecentlyUsed, new QueuedLoginHandler() );

			// The DataSourceException thrown while preparing is reported as a
			// HostIncompatibleException that names only the host that failed.
			var e = await Assert.ThrowsAsync<HostIncompatibleException>( () => manager.ChangeDataSourceAsync( new Source( "new" ), null ) );

			Assert.Equal( new object[] { failing }, e.ListHosts() );
			// The failing host never returned a handle, so it gets no abort; first did return a
			// handle and is aborted.
			Assert.Equal( new[] { "begin first", "begin failing", "abort first" }, _Log );
			// The configuration host was also prepared before the failure, and its abort must keep
			// the old service and leave the old repository undisposed.
			Assert.Same( oldService, _ConfigurationHost.ConfigurationService );
			Assert.Same( oldSession, _ConfigurationHost.CurrentDataSourceSession );
			Assert.False( _OldRepository.IsDisposed );
			Assert.Empty( _RecentlyUsed.Sources );
		}

		[Fact]
		public async Task ConfigurationHost_ServesTheNewServiceOnlyAfterCompletion_AndDisposesTheOldOne()
		{
			var oldService = _ConfigurationHost.ConfigurationService;
			// Calls the host's BeginReplaceDataSource directly, without the manager, to observe
			// the handle's own rules.
			var newSession = await new Source( "new" ).CreateSession( null, null );
			var changed = 0;
			_ConfigurationHost.Changed += ( s, e ) => changed++;

			using( var handle = await _ConfigurationHost.BeginReplaceDataSource( newSession, CancellationToken.None ) )
			{
				// Preparing alone does not swap the service; consumers keep the old one until
				// completion.
				Assert.Same( oldService, _ConfigurationHost.ConfigurationService );
				handle.CompleteOperation();

				// A handle finishes only once: after completion, a second completion or an abort
				// throws.
				Assert.Throws<InvalidOperationException>( () => handle.CompleteOperation() );
				Assert.Throws<InvalidOperationException>( () => handle.AbortOperation() );
			}

			// By the end of the using block the new service is in place, the old repository is
			// disposed, and Changed has been raised exactly once.
			Assert.NotSame( oldService, _ConfigurationHost.ConfigurationService );
			Assert.Same( newSession, _ConfigurationHost.CurrentDataSourceSession );
			Assert.True( _OldRepository.IsDisposed );
			Assert.Equal( 1, changed );
		}

		[Fact]
		public async Task LocalModificationsManager_ReportsHostsInTheAskedStates_AndStoresOrDiscardsAll()
		{
			// onExit is in two states, onChange in one, and none in no modification state.
			var onExit = new ModifiableHost( ModificationStates.CommitOnExit | ModificationStates.CommitOnInactive );
			var onChange = new ModifiableHost( ModificationStates.CommitOnDataSourceChange );
			var none = new ModifiableHost( ModificationStates.NoModifications );
			var manager = new LocalModificationsManager( new[] { onExit, onChange, none } );

			// A host is reported when its state shares at least one flag with the asked states;
			// here onExit matches through CommitOnExit.
			Assert.Equal( new[] { onExit }, await manager.GetModifiedHosts( ModificationStates.CommitOnExit ) );
			// Asking for two flags returns onExit through CommitOnInactive and onChange through
			// CommitOnDataSourceChange, in host order, and leaves none out.
			Assert.Equal( new[] { onExit, onChange }, await manager.GetModifiedHosts( ModificationStates.CommitOnInactive | ModificationStates.CommitOnDataSourceChange ) );

			await manager.StoreAsync();
			await manager.DiscardAsync();
			// Store and discard reach every host, including the one reporting no modifications,
			// each once and in that order.
			Assert.All( new[] { onExit, onChange, none }, h => Assert.Equal( "stored discarded", h.Calls ) );
		}

		#region test doubles

		/// <summary>
		/// Reports a fixed modification state and records each store and discard call in Calls.
		/// </summary>
		private sealed class ModifiableHost : ILocallyModifiableHost
		{
			private readonly ModificationStates _State;
			public ModifiableHost( ModificationStates state ) { _State = state; }
			public string Calls { get; private set; } = "";
			public string DisplayString => _State.ToString();
			public Task<ModificationStates> GetLocalModificationInformationAsync() => Task.FromResult( _State );
			/// <summary>
			/// Trim removes the leading space before the first recorded call, so two calls give
			/// "stored discarded".
			/// </summary>
			public Task StoreChanges( CancellationToken cancellationToken ) { Calls = ( Calls + " stored" ).Trim(); return Task.CompletedTask; }
			public Task DiscardChanges( CancellationToken cancellationToken ) { Calls = ( Calls + " discarded" ).Trim(); return Task.CompletedTask; }
		}

		/// <summary>
		/// A replaceable host whose acceptance and preparation outcome are set by the test; it
		/// writes each step to the shared log under its display name.
		/// </summary>
		private sealed class Host : IReplaceableDataSourceHost
		{
			private readonly List<string> _Log;
			public Host( string name, List<string> log, IDataSourceSession session ) { DisplayString = name; _Log = log; CurrentDataSourceSession = session; }
			public bool Accepts { get; set; } = true;
			public bool FailsToPrepare { get; set; }
			public string DisplayString { get; }
			public IDataSourceSession CurrentDataSourceSession { get; private set; }
			public event EventHandler DataSourceChanged;
			public Task<bool> CanAcceptDataSource( IDataSourceSession dataSourceSession, CancellationToken cancellationToken ) => Task.FromResult( Accepts );

			public Task<ICompletionHandle> BeginReplaceDataSource( IDataSourceSession dataSourceSession, CancellationToken cancellationToken )
			{
				_Log.Add( "begin " + DisplayString );
				// The exception is thrown synchronously before any task is returned, so the caller
				// sees the failure at the call itself rather than through an awaited task.
				if( FailsToPrepare )
					throw new DataSourceException( "prepare failed" );
				return Task.FromResult<ICompletionHandle>( new Handle( this, dataSourceSession ) );
			}

			/// <summary>
			/// Completion logs the step, moves the host to the prepared session and raises
			/// DataSourceChanged. Abort only logs, so the host keeps its old session.
			/// </summary>
			private sealed class Handle : CompletionHandleBase
			{
				private readonly Host _Host;
				private readonly IDataSourceSession _Session;
				public Handle( Host host, IDataSourceSession session ) { _Host = host; _Session = session; }
				protected override void DoCompleteOperation() { _Host._Log.Add( "complete " + _Host.DisplayString ); _Host.CurrentDataSourceSession = _Session; _Host.DataSourceChanged?.Invoke( _Host, EventArgs.Empty ); }
				protected override void DoAbortOperation() => _Host._Log.Add( "abort " + _Host.DisplayString );
			}
		}

		/// <summary>
		/// Equality is by reference, so two sources with the same display name are different
		/// sources to the manager.
		/// </summary>
		private sealed class Source : IDataSource
		{
			public Source( string name ) { DisplayString = name; }
			public string DisplayString { get; }
			public DataSourceFlags Flags => DataSourceFlags.None;
			/// <summary>
			/// Ignores the login handler and the credential and completes at once, which is what
			/// lets the constructor read Result.
			/// </summary>
			public Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential ) => Task.FromResult<IDataSourceSession>( new Session( this ) );
			public bool Equals( IDataSource other ) => ReferenceEquals( this, other );
		}

		/// <summary>
		/// A session that passes every test and reports every feature as supported, so no host
		/// refuses it.
		/// </summary>
		private sealed class Session : IDataSourceSession
		{
			public Session( IDataSource dataSource ) { DataSource = dataSource; }
			public IDataSource DataSource { get; }
			public Task Test( CancellationToken cancellationToken ) => Task.CompletedTask;
			public void Reset() { }
			public Task<string> GetUserInformationDisplayTextAsync( CancellationToken cancellationToken = default ) => Task.FromResult<string>( null );
			public Task<DataSourceFeatureState> Test( DataSourceFeature feature, CancellationToken cancellationToken = default ) => Task.FromResult( DataSourceFeatureState.Supported );
			public Task<bool> HasFeature( DataSourceFeature feature, CancellationToken cancellationToken = default ) => Task.FromResult( true );
		}

		private sealed class Repository : IConfigurationRepository
		{
			public bool IsDisposed { get; private set; }
			public Task<LimitsConfiguration> GetLimitsConfigurationAsync( CancellationToken cancellationToken = default ) => Task.FromResult<LimitsConfiguration>( null );
			public Task<AttributesConfiguration> GetAttributesConfigurationAsync( CancellationToken cancellationToken = default ) => Task.FromResult<AttributesConfiguration>( null );
			/// <summary>
			/// Only records the call, for the disposal assertions.
			/// </summary>
			public void Dispose() => IsDisposed = true;
		}

		private sealed class ServiceFactory : IConfigurationServiceFactory
		{
			/// <summary>
			/// Builds a new Repository on every call, so a completed switch yields a service
			/// distinct from the first one.
			/// </summary>
			public IConfigurationService CreateConfigurationService( IDataSourceSession sourceSession ) => new ConfigurationService( new Repository() );
		}

		/// <summary>
		/// Internal so that DataSourceSwitchTests can reuse it. Get returns the last source added,
		/// or null when none has been added.
		/// </summary>
		internal sealed class RecentlyUsed : IRecentlyUsedHandler
		{
			public List<IDataSource> Sources { get; } = new List<IDataSource>();
			public void Add( IDataSource dataSource ) => Sources.Add( dataSource );
			public IDataSource Get() => Sources.LastOrDefault();
		}

		#endregion
	}
}
