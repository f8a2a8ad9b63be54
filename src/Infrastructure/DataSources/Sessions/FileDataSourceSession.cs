/*
 * Wraps a FileDataSource in a session whose only real check is that the configured file exists.
 * Test throws DataSourceException when the path is missing or File.Exists raises an IOException,
 * and otherwise completes at once. No connection or cached state is held, so Reset has nothing to
 * clear, and every feature is reported as present.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions
{
    public class FileDataSourceSession : IFileDataSourceSession
    {
        public FileDataSourceSession( FileDataSource dataSource )
        {
            // A null source is rejected here so DataSource and Test never have to check for it.
            FileDataSource = dataSource ?? throw new ArgumentNullException( nameof( dataSource ) );
        }

        public FileDataSource FileDataSource { get; }

        #region IDataSourceSession

        public IDataSource DataSource => FileDataSource;

        /// <summary>
        /// Not async, so a failure is thrown from the call itself rather than stored in the
        /// returned task.
        /// </summary>
        public Task Test( CancellationToken cancellationToken )
        {
            try
            {
                if( !File.Exists( FileDataSource.FilePath ) )
                    throw new DataSourceException( $"File '{FileDataSource.FilePath}' does not exist." );

                return Task.FromResult( true );
            }
            catch( IOException e )
            {
                throw new DataSourceException( $"File '{FileDataSource.FilePath}' does not exist.", e );
            }
        }

        public void Reset()
        {
        }

        public Task<string> GetUserInformationDisplayTextAsync( CancellationToken cancellationToken = new CancellationToken() )
        {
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
