/*
 * Session for a generator data source that needs no external resource: the connection test always
 * succeeds, Reset has nothing to clear, no user text is offered, and every feature is reported as
 * available and present.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions
{
    public sealed class GeneratorDataSourceSession : IGeneratorDataSourceSession
    {
        public GeneratorDataSourceSession( GeneratorDataSource dataSource )
        {
            // Null is rejected so DataSource always returns a non-null source.
            GeneratorDataSource = dataSource ?? throw new ArgumentNullException( nameof( dataSource ) );
        }

        public GeneratorDataSource GeneratorDataSource { get; }

        #region IDataSourceSession

        public IDataSource DataSource => GeneratorDataSource;

        public Task Test( CancellationToken cancellationToken )
        {
            // Completes immediately because there is nothing to connect to or verify.
            return Task.FromResult( true );
        }

        public void Reset()
        {
        }

        public Task<string> GetUserInformationDisplayTextAsync( CancellationToken cancellationToken = new CancellationToken() )
        {
            // Null means there is no user information to display for this source.
            return Task.FromResult<string>( null );
        }

        public Task<DataSourceFeatureState> Test( DataSourceFeature feature, CancellationToken cancellationToken = new CancellationToken() )
        {
            return Task.FromResult( DataSourceFeatureState.Available );
        }

        public Task<bool> HasFeature( DataSourceFeature feature, CancellationToken cancellationToken = new CancellationToken() )
        {
            return Task.FromResult( true );
        }
        #endregion

    }
}
