/*
 * Session for a local database file. Test turns Connection.DatabaseUrl into a Uri, checks that its
 * local path exists, and maps parse or I/O failures to DataSourceException with the URL in the
 * message. Unlike the other simple sessions, it reports every feature as unavailable. The login
 * handler is required by the constructor and exposed through RequestHandler.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;

using System;
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions
{
	public class LocalDbDataSourceSession : ILocalDbDataSourceSession
	{
		public LocalDbDataSourceSession( LocalDbDataSource dataSource, ILoginRequestHandler loginRequestHandler )
		{
			LocalDbDataSource = dataSource ?? throw new ArgumentNullException( nameof( dataSource ) );
			RequestHandler = loginRequestHandler ?? throw new ArgumentNullException( nameof( loginRequestHandler ) );
		}

		public LocalDbDataSource LocalDbDataSource { get; }

		public ILoginRequestHandler RequestHandler { get; }

		#region IDataSourceSession

		public IDataSource DataSource => LocalDbDataSource;

		public Task Test( CancellationToken cancellationToken )
		{
			try
			{
				// The URL is expected in URI form, such as a file URI; LocalPath gives the
				// operating-system path that File.Exists checks.
				var uri = new Uri( LocalDbDataSource.Connection.DatabaseUrl );

				if ( !File.Exists(uri.LocalPath) )
					throw new DataSourceException( $"File '{LocalDbDataSource.Connection.DatabaseUrl}' does not exist." );

				return Task.FromResult( true );
			}
			catch( InvalidOperationException e )
			{
				// This handler and the next one both report the URL as an invalid file path; only
				// the I/O case reports it as unreadable.
				throw new DataSourceException( $"'{LocalDbDataSource.Connection.DatabaseUrl}' is not a valid file path.", e );
			}
			catch( UriFormatException e )
			{
				throw new DataSourceException( $"'{LocalDbDataSource.Connection.DatabaseUrl}' is not a valid file path.", e );
			}
			catch( IOException e )
			{
				throw new DataSourceException( $"File '{LocalDbDataSource.Connection.DatabaseUrl}' cannot be read.", e );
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
            // Every feature is reported unavailable, and HasFeature below answers false to match.
            return Task.FromResult( DataSourceFeatureState.Unavailable );
		}

		public Task<bool> HasFeature( DataSourceFeature feature, CancellationToken cancellationToken = new CancellationToken() )
		{
            return Task.FromResult( false );
		}
		#endregion
	}
}
