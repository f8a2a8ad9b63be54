/*
 * Switches all the hosts given at construction to a new data source as one serialized change. A
 * change creates a session from the source and tests it. It then asks every host whether it can
 * accept the session and raises PreviewDataSourceChange. Each host then prepares its replacement
 * before all are completed together and the session is recorded as current. An async lock lets
 * only one change run at a time. Refusal or a failed preparation surfaces as
 * HostIncompatibleException naming the hosts.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Core;
using Nito.AsyncEx;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers
{
    public class DataSourceManager : IDataSourceMonitor
    {
        #region Constructors

        /// <summary>
        /// The host sequence is copied into an array once, so later changes to that sequence are
        /// not seen; the starting session is inferred from what the hosts already hold.
        /// </summary>
        public DataSourceManager( System.Collections.Generic.IEnumerable<IReplaceableDataSourceHost> replaceableDataSourceHosts,
                                  IRecentlyUsedHandler recentlyUsedHandler,
                                  ILoginRequestHandler loginRequestHandler )
        {
            if( replaceableDataSourceHosts == null )
                throw new ArgumentNullException( nameof( replaceableDataSourceHosts ) );

            _RecentlyUsedHandler = recentlyUsedHandler ?? throw new ArgumentNullException(nameof(recentlyUsedHandler));
            _LoginRequestHandler = loginRequestHandler ?? throw new  ArgumentNullException(nameof(loginRequestHandler));

            _DataSourceConsumers = replaceableDataSourceHosts.ToArray();
            CurrentDataSourceSession = InferCurrentDataSource();
        }

        #endregion

        #region Methods (public)

        /// <summary>
        /// Differs from ChangeDataSourceAsync only in the lock token. With an already cancelled
        /// token, Nito.AsyncEx's AsyncLock is still taken if it is free at once, but if another
        /// change holds it the wait fails with a cancellation exception. That exception is thrown
        /// before the try block, so FailSilently does not catch it.
        /// </summary>
        public async Task TryChangeDataSourceAsync( IDataSource dataSource, ICredential initialCredential = null, ChangeDataSourceBehaviors behavior = ChangeDataSourceBehaviors.Default, CancellationToken cancellationToken = default(CancellationToken) )
        {
            if( dataSource == null )
                throw new ArgumentNullException( nameof( dataSource ) );

            await ChangeDataSourceInternalAsync( dataSource, behavior, initialCredential, cancellationToken, new CancellationToken( true ) );
        }

        /// <summary>
        /// Waits for the lock as long as cancellationToken allows, so a change requested during
        /// another one runs after it.
        /// </summary>
        public async Task ChangeDataSourceAsync( IDataSource dataSource, ICredential initialCredential, ChangeDataSourceBehaviors behavior = ChangeDataSourceBehaviors.Default, CancellationToken cancellationToken = default(CancellationToken) )
        {
            if( dataSource == null )
                throw new ArgumentNullException( nameof( dataSource ) );

            await ChangeDataSourceInternalAsync( dataSource, behavior, initialCredential, cancellationToken, cancellationToken );
        }

        #endregion

        #region Methods private

        private async Task ChangeDataSourceInternalAsync( IDataSource dataSource, ChangeDataSourceBehaviors behavior, ICredential initialCredential, CancellationToken cancellationToken, CancellationToken lockCancellationToken )
        {
            Log.Info( "Data source change requested..." );

            // Checked before the lock, using the data source's own Equals; with AllowReconnect the
            // same source is connected again through a new session.
            if( dataSource.Equals( CurrentDataSourceSession.DataSource ) && !behavior.HasFlag( ChangeDataSourceBehaviors.AllowReconnect ) )
            {
                Log.Info( "New data source is already the current data source." );
                return;
            }
            using( await _Lock.LockAsync( lockCancellationToken ) )
            {
                try
                {
                    // Set only once the lock is held, so the early return above leaves it false;
                    // the finally resets it on every path out of the try.
                    IsChangingDataSource = true;
                    var session = await dataSource.CreateSession( _LoginRequestHandler, initialCredential );
                    await session.Test( cancellationToken );
                    // Every host is asked before any is touched, so one refusal means no host
                    // begins a replacement and neither event is raised.
                    await VerifyDataSourceCompatibility( session, cancellationToken );

                    // Raised inside the lock, after all checks passed and before the first host
                    // starts replacing.
                    PreviewDataSourceChange?.Invoke( this, EventArgs.Empty );

                    await ApplyDataSource( session, behavior, cancellationToken );
                }
                catch( Exception e ) when( behavior.HasFlag( ChangeDataSourceBehaviors.FailSilently ) && !cancellationToken.IsCancellationRequested )
                {
                    // Every host keeps its current session; only a cancellation by the caller is
                    // passed on.
                    Log.Error( "Failed to change the data source.", e );
                    return;
                }
                finally
                {
                    IsChangingDataSource = false;
                }
            }

            // Raised outside the lock and only when no exception was thrown; an early return for
            // the same source or a silent failure raises nothing.
            DataSourceChanged?.Invoke( this, EventArgs.Empty );
        }

        private async Task VerifyDataSourceCompatibility( IDataSourceSession dataSourceSession, CancellationToken cancellationToken )
        {
            Log.Info( "Checking new data source..." );

            // All hosts are asked even after one refuses, so the exception lists every
            // incompatible host. Example: hosts A, B, C with A and C returning false give an
            // exception carrying A and C.
            var incompatibleHosts = new System.Collections.Generic.List<ServiceHost.IServiceHost>();
            foreach( var dataSourceConsumer in _DataSourceConsumers )
            {
                cancellationToken.ThrowIfCancellationRequested();
                var compatible = await dataSourceConsumer.CanAcceptDataSource( dataSourceSession, cancellationToken );
                if( !compatible )
                {
                    Log.Info( "Host " + dataSourceConsumer.DisplayString + " is not compatible." );
                    incompatibleHosts.Add( dataSourceConsumer );
                }
            }

            if( !incompatibleHosts.IsEmpty() )
                throw new HostIncompatibleException( incompatibleHosts );
        }

        private async Task ApplyDataSource( IDataSourceSession dataSourceSession, ChangeDataSourceBehaviors behavior, CancellationToken cancellationToken )
        {
            Log.Info( "Applying new data source..." );
            // Each host prepares first and returns a handle; CompleteAll runs only after every
            // host has prepared, so a failure part way never reaches it.
            using( var completionScope = new CompletionScope() )
            {
                foreach( var dataSourceConsumer in _DataSourceConsumers )
                {
                    try
                    {
                        Log.Debug( "Prepare data source for host: " + dataSourceConsumer.DisplayString + "..." );
                        var applyDataSourceHandle = await dataSourceConsumer.BeginReplaceDataSource( dataSourceSession, cancellationToken );
                        completionScope.Add( applyDataSourceHandle );
                        Log.Debug( "New data source prepared successfully." );
                    }
                    catch( DataSourceException e )
                    {
                        // A DataSourceException from one host stops the loop and is reported as
                        // that host alone being incompatible; the original is only logged, and
                        // other exception types pass through unchanged.
                        Log.Error( "Failed to apply new data source.", e );
                        throw new HostIncompatibleException( new[] { dataSourceConsumer } );
                    }
                }

                completionScope.CompleteAll();
            }

            // Reached only after every host completed, so a failed change keeps the previous
            // session as current.
            CurrentDataSourceSession = dataSourceSession;
            // Same test as HasFlag: the source is recorded as recently used unless
            // DoNotRecordRecentlyUsed is set.
            if( ( behavior & ChangeDataSourceBehaviors.DoNotRecordRecentlyUsed ) == 0 )
            {
                _RecentlyUsedHandler.Add( dataSourceSession.DataSource );
            }

            Log.Debug( "New data source applied successfully." );
        }

#endregion

#region Properties

        public IDataSourceSession CurrentDataSourceSession { get; private set; }

        public bool IsChangingDataSource { get; private set; }

        /// <summary>
        /// Returns the one session all hosts share, compared by reference rather than Equals. It
        /// returns UnknownDataSourceSession when there are no hosts, when the sessions differ or
        /// when the shared value is null. Example: hosts holding A, A, B give Unknown.
        /// </summary>
        private IDataSourceSession InferCurrentDataSource()
        {
            if( _DataSourceConsumers.Length == 0 )
                return UnknownDataSourceSession.Instance;
            var referenceSession = _DataSourceConsumers[0].CurrentDataSourceSession;

            if( _DataSourceConsumers.Any( consumer => !ReferenceEquals( consumer.CurrentDataSourceSession, referenceSession ) ) )
                referenceSession = null;

            return referenceSession ?? UnknownDataSourceSession.Instance;
        }

        #endregion

        #region Fields

        private static readonly ILog Log = LogManager.GetLogger( typeof(DataSourceManager) );

        /// <summary>
        /// Shared by both public entry points; held from session creation until every host has
        /// applied the session.
        /// </summary>
        private readonly AsyncLock _Lock = new AsyncLock();
        private readonly IReplaceableDataSourceHost[] _DataSourceConsumers;
        private readonly IRecentlyUsedHandler _RecentlyUsedHandler;
        private readonly ILoginRequestHandler _LoginRequestHandler;

        #endregion

        #region PublicEvents

        public event EventHandler PreviewDataSourceChange;
        public event EventHandler DataSourceChanged;

        #endregion
    }
}
