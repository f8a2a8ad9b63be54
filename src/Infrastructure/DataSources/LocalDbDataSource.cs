/*
 * Wraps a LocalDb DatabaseConnection as a data source: the constructor rejects null and any other
 * connection type, equality and hashing defer to the connection itself, and sessions require a
 * login request handler.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public class LocalDbDataSource : IDataSource, IEquatable<IDataSource>
	{
		#region Constructors

		public LocalDbDataSource( DatabaseConnection connection )
		{
			// Both checks run at construction, so every instance holds a non-null LocalDb
			// connection and later members can use Connection without checks.
			Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );

			if( Connection.ConnectionType != DatabaseConnectionType.LocalDb )
				throw new InvalidOperationException( $"Unsupported connection type: {Connection.ConnectionType}" );
		}

		#endregion

		#region Properties

		public DatabaseConnection Connection { get; }

		#endregion

		#region Methods

		protected bool Equals( LocalDbDataSource other )
		{
			return other != null && Connection.Equals( other.Connection );
		}

		public override bool Equals( object obj )
		{
			return ReferenceEquals( this, obj ) || Equals( obj as LocalDbDataSource );
		}

		public override int GetHashCode()
		{
			return Connection.GetHashCode();
		}

		#endregion

		/// <summary>
		/// The shown text is the connection's Name.
		/// </summary>
		public string DisplayString => Connection.Name;

		public DataSourceFlags Flags { get; }

		/// <summary>
		/// The handler is passed to the LocalDbDataSourceSession and must not be null;
		/// initialCredential is not used, and the returned task is already completed.
		/// </summary>
		public Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential )
		{
			if( loginRequestHandler == null )
				throw new ArgumentNullException( nameof( loginRequestHandler ) );

			return Task.FromResult<IDataSourceSession>( new LocalDbDataSourceSession( this, loginRequestHandler ) );
		}

		public bool Equals( IDataSource other )
		{
			return ReferenceEquals( this, other ) || Equals( other as LocalDbDataSource );
		}
	}
}
