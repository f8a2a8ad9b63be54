// Stand-in replacement for the data server that the outside REST clients talk to: an in-memory
// server registered under a base URI on this machine, filled through its own small API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace QdbInterfaces
{
	/// <summary>The services of the data server that answer interface versions.</summary>
	public enum DataServerService
	{
		Notification,
		Alarm
	}

	/// <summary>
	/// The core of the server: the registry, security, accepted logins, interface versions and
	/// raw data. Other parts of this partial class keep the data of the single services.
	/// </summary>
	public sealed partial class DataServer
	{
		private static readonly ConcurrentDictionary<string, DataServer> Registry = new ConcurrentDictionary<string, DataServer>( StringComparer.OrdinalIgnoreCase );

		private readonly object _Lock = new object();
		private readonly Dictionary<DataServerService, Version[]> _InterfaceVersions = new Dictionary<DataServerService, Version[]>();
		private readonly Dictionary<string, string> _Users = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
		private readonly List<(RawDataInformation Information, byte[] Data)> _RawData = new List<(RawDataInformation, byte[])>();
		private volatile bool _SecurityEnabled;

		private DataServer( Uri baseUri )
		{
			BaseUri = baseUri;
		}

		public Uri BaseUri { get; }

		/// <summary>When on, every request needs a credential the server accepts.</summary>
		public bool SecurityEnabled
		{
			get => _SecurityEnabled;
			set => _SecurityEnabled = value;
		}

		#region registry

		private static string Key( Uri uri ) => uri.AbsoluteUri.TrimEnd( '/' );

		/// <summary>Starts a server at the given base URI, which must be on this machine.</summary>
		public static DataServer Register( Uri baseUri )
		{
			if( baseUri == null )
				throw new ArgumentNullException( nameof( baseUri ) );
			if( !baseUri.IsAbsoluteUri || !baseUri.IsLoopback )
				throw new ArgumentException( $"The data server stand-in only runs on this machine, not at '{baseUri}'.", nameof( baseUri ) );

			var server = new DataServer( baseUri );
			if( !Registry.TryAdd( Key( baseUri ), server ) )
				throw new InvalidOperationException( $"A data server is already registered at '{baseUri}'." );
			return server;
		}

		/// <summary>Stops the server: from now on its URI is unreachable.</summary>
		public void Unregister()
		{
			Registry.TryRemove( new KeyValuePair<string, DataServer>( Key( BaseUri ), this ) );
		}

		public static DataServer Find( Uri baseUri )
		{
			return baseUri != null && Registry.TryGetValue( Key( baseUri ), out var server ) ? server : null;
		}

		/// <summary>Fails as an unreachable server would where no server is registered.</summary>
		internal static DataServer Connect( Uri baseUri )
		{
			return Find( baseUri ) ?? throw new HttpRequestException( $"No connection could be made to '{baseUri}'." );
		}

		#endregion

		#region security

		public void AcceptUser( string userName, string password )
		{
			lock( _Lock )
				_Users[ userName ] = password;
		}

		/// <summary>Accepts a user name and password given to <see cref="AcceptUser"/>; no other credential.</summary>
		internal bool Accepts( ICredential credential )
		{
			lock( _Lock )
				return credential is UsernamePasswordCredential user && user.Username != null &&
				       _Users.TryGetValue( user.Username, out var password ) && password == user.Password;
		}

		/// <summary>Integrated login: the account is accepted by name, without a password.</summary>
		internal bool AcceptsAccount( string userName )
		{
			lock( _Lock )
				return _Users.ContainsKey( userName );
		}

		#endregion

		#region interface versions

		/// <summary>Sets the versions a service answers; without any the service is not hosted.</summary>
		public void SetInterfaceVersions( DataServerService service, params Version[] versions )
		{
			lock( _Lock )
			{
				if( versions == null || versions.Length == 0 )
					_InterfaceVersions.Remove( service );
				else
					_InterfaceVersions[ service ] = versions.ToArray();
			}
		}

		internal Version[] GetInterfaceVersions( DataServerService service )
		{
			lock( _Lock )
			{
				return _InterfaceVersions.TryGetValue( service, out var versions )
					? versions.ToArray()
					: throw new HttpRequestException( $"The service '{service}' is not hosted at '{BaseUri}'." );
			}
		}

		#endregion

		#region raw data

		/// <summary>Stores a raw data file of a part and returns its information.</summary>
		public RawDataInformation AddRawData( Guid partUuid, string fileName, byte[] data )
		{
			lock( _Lock )
			{
				var key = _RawData.Where( r => r.Information.PartUuid == partUuid ).Select( r => r.Information.Key + 1 ).DefaultIfEmpty( 0 ).Max();
				var information = new RawDataInformation( partUuid, key, fileName );
				_RawData.Add( ( information, data.ToArray() ) );
				return information;
			}
		}

		internal RawDataInformation[] ListRawData( IEnumerable<Guid> partUuids, FilterCondition filter )
		{
			var uuids = new HashSet<Guid>( partUuids );
			lock( _Lock )
				return _RawData.Select( r => r.Information ).Where( i => uuids.Contains( i.PartUuid ) && ( filter == null || filter.Matches( i ) ) ).ToArray();
		}

		#endregion
	}
}
