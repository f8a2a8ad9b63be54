// Stand-in replacement for the REST client base of the outside API client library: it reaches
// the in-memory data server stand-in and logs in there as the server's security asks.
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	/// <summary>The interface versions a service answers.</summary>
	public sealed class InterfaceVersionRange
	{
		public InterfaceVersionRange( IEnumerable<Version> supportedVersions )
		{
			SupportedVersions = supportedVersions;
		}

		public IEnumerable<Version> SupportedVersions { get; }
	}

	public abstract class RestClientBase : IDisposable
	{
		private const int MaxLoginAttempts = 3;

		private readonly ILoginRequestHandler _LoginRequestHandler;
		private readonly AuthenticationContainer _AuthenticationContainer;
		private bool _Disposed;

		protected RestClientBase( Uri serverUri, string endpointName, ILoginRequestHandler loginRequestHandler, AuthenticationContainer authenticationContainer )
		{
			ServerUri = serverUri ?? throw new ArgumentNullException( nameof( serverUri ) );
			ServiceLocation = new Uri( new Uri( serverUri.AbsoluteUri.TrimEnd( '/' ) + "/" ), endpointName + "/" );
			_LoginRequestHandler = loginRequestHandler;
			_AuthenticationContainer = authenticationContainer ?? new AuthenticationContainer( AuthenticationMode.NoneOrBasic );
		}

		public Uri ServerUri { get; }
		public Uri ServiceLocation { get; }

		public string GetServiceLocationDisplay()
		{
			return ServiceLocation.ToString();
		}

		/// <summary>
		/// Reaches the server (failing as an unreachable one would) and, where its security is on,
		/// logs in with a credential from the login handler of the kind the authentication mode asks.
		/// </summary>
		protected async Task<DataServer> RequestAsync( CancellationToken cancellationToken )
		{
			return ( await RequestAsUserAsync( cancellationToken ) ).Server;
		}

		/// <summary>As <see cref="RequestAsync"/>, also naming the user logged in; empty where security is off.</summary>
		protected async Task<(DataServer Server, string User)> RequestAsUserAsync( CancellationToken cancellationToken )
		{
			ObjectDisposedException.ThrowIf( _Disposed, this );
			cancellationToken.ThrowIfCancellationRequested();

			var server = DataServer.Connect( ServerUri );
			return ( server, server.SecurityEnabled ? await LoginAsync( server ) : string.Empty );
		}

		private async Task<string> LoginAsync( DataServer server )
		{
			var mode = _AuthenticationContainer.Mode;
			if( mode == AuthenticationMode.Windows )
			{
				if( !server.AcceptsAccount( Environment.UserName ) )
					throw new AuthenticationException( $"The server at '{ServerUri}' rejected the account '{Environment.UserName}'." );
				return Environment.UserName;
			}

			if( _LoginRequestHandler == null )
				throw new AuthenticationException( $"The server at '{ServerUri}' needs a login, but there is no login handler." );

			for( var attempt = 1; ; attempt++ )
			{
				var credential = await RequestCredentialAsync( mode )
					?? throw new LoginCanceledException( $"The login at '{ServiceLocation}' was cancelled." );
				if( server.Accepts( credential ) )
					return credential.DisplayId;

				// A rejected credential must not be offered again.
				_LoginRequestHandler.InvalidateCache( ServiceLocation );
				if( attempt == MaxLoginAttempts )
					throw new AuthenticationException( $"The server at '{ServerUri}' rejected the credential of '{credential.DisplayId}'." );
			}
		}

		private async Task<ICredential> RequestCredentialAsync( AuthenticationMode mode )
		{
			switch( mode )
			{
				case AuthenticationMode.NoneOrBasic:
					return await _LoginRequestHandler.CredentialRequestAsync( ServiceLocation );
				case AuthenticationMode.Certificate:
				case AuthenticationMode.HardwareCertificate:
					return await _LoginRequestHandler.CertificateRequestAsync( ServiceLocation, mode == AuthenticationMode.HardwareCertificate );
				case AuthenticationMode.OAuth:
					return await _LoginRequestHandler.OAuthRequestAsync( ServiceLocation );
				default:
					throw new NotSupportedException( $"Unknown authentication mode '{mode}'." );
			}
		}

		public void Dispose()
		{
			_Disposed = true;
		}
	}
}
