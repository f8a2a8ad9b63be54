/*
 * Describes a web-service data source built from a DatabaseConnection of the WebService or
 * WebServiceOAuth type. The constructor validates the type and derives BaseUri by trimming a
 * trailing service endpoint from the URL. Equality and hash code both rest on the connection.
 * CreateSession hands this source, the login handler and an optional initial credential to
 * WebServiceDataSourceSession.Create.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public class WebServiceDataSource : IDataSource
	{
		#region private members

		private readonly DatabaseConnection _Connection;

		private readonly static Regex DataServiceTrimmingRegex = new Regex( "/?(DataServiceSoap)?/?$", RegexOptions.IgnoreCase );

		#endregion

		#region constructor

		public WebServiceDataSource( DatabaseConnection connection )
		{
			_Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
			if( _Connection.ConnectionType != DatabaseConnectionType.WebService && _Connection.ConnectionType != DatabaseConnectionType.WebServiceOAuth )
				throw new InvalidOperationException( $"Unsupported connection type: { _Connection.ConnectionType }" );

			// The case-insensitive pattern strips an optional '/DataServiceSoap' suffix and a
			// trailing slash. A URL ending in '/DataServiceSoap/' loses the whole suffix and one
			// ending only in '/' loses the slash, so both map to the same BaseUri.
			BaseUri = new Uri( DataServiceTrimmingRegex.Replace( _Connection.DatabaseUrl, String.Empty ) );
		}

		#endregion

		#region IDataSource

		public Uri BaseUri { get; }

		public DatabaseConnection GetConnection()
		{
			return _Connection;
		}

		protected bool Equals( WebServiceDataSource other )
		{
			return other != null && Object.Equals( _Connection, other._Connection );
		}

		public override bool Equals( object obj )
		{
			return ReferenceEquals( this, obj ) || Equals( obj as WebServiceDataSource );
		}

		public override int GetHashCode()
		{
			// Hashes the connection alone, consistent with Equals comparing only the connection.
			return _Connection.GetHashCode();
		}

		public string DisplayString => _Connection.Name;

		public DataSourceFlags Flags { get; }
		public async Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential )
		{
			if( loginRequestHandler == null )
				throw new ArgumentNullException( nameof( loginRequestHandler ) );

			return await WebServiceDataSourceSession.Create( this, loginRequestHandler, initialCredential );
		}

		public bool Equals( IDataSource other )
		{
			return ReferenceEquals( this, other ) || Equals( other as WebServiceDataSource );
		}

		#endregion
	}
}
