/*
 * Wraps another login handler so that a session reuses one credential instead of asking on every
 * request. An optional initial credential becomes the active one on first use. Each certificate,
 * username/password and OAuth request returns the active credential when it has the requested
 * type; otherwise it asks the wrapped handler and caches any non-null answer. InvalidateCache
 * drops the active credential.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions
{
	/// <summary>
	/// Delegates to the initial login request handler <pi>at the first request</pi> and returns the initial user credentials during the session. This handler should be torn down after the longest active user session.
	/// </summary>
	public class SessionLoginRequestHandler : ILoginRequestHandler, IUserNameProvider, ICredentialLoginRequestHandler, ICertificateLoginRequestHandler, IOAuthLoginRequestHandler
	{
		private readonly ILoginRequestHandler _LoginRequestHandler;
		/// <summary>
		/// Held only until the first read of ActiveCredential, which moves it into
		/// _ActiveCredential and clears it.
		/// </summary>
		private ICredential _InitialCredential;
		private ICredential _ActiveCredential;

		public SessionLoginRequestHandler( ILoginRequestHandler loginRequestHandler, ICredential initialCredential )
		{
			_LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException( nameof( loginRequestHandler ) );
			_InitialCredential = initialCredential;
		}

		#region ILoginRequestHandler

		private ICredential ActiveCredential
		{
			get
			{
				if( _ActiveCredential != null )
					return _ActiveCredential;

				if( _InitialCredential == null )
					return null;

				// Clearing the initial credential makes promotion one-shot, so once it has
				// happened, a request after InvalidateCache reaches the wrapped handler.
				_ActiveCredential = _InitialCredential;
				_InitialCredential = null;
				return _ActiveCredential;
			}
			set => _ActiveCredential = value;
		}

		private static string ConvertToPiWebUserName( string fullUserName )
		{
			if( fullUserName == null )
				return null;

			if( fullUserName.Contains( "@" ) )
				return fullUserName.Split( '@' )[ 0 ];

			return fullUserName.Contains( "\\" ) ? fullUserName.Split( '\\' )[ 1 ] : fullUserName;
		}

		public CertificateCredential CertificateRequest( Uri uri, bool preferHardwareCertificate = false )
		{
			// A cached credential of another type does not satisfy this request and falls through
			// to the wrapped handler. Reading the property here also promotes the initial
			// credential.
			if( ActiveCredential is CertificateCredential certificateCredential )
				return certificateCredential;

			var credential = _LoginRequestHandler.CertificateRequest( uri, preferHardwareCertificate );
			// A null answer leaves the cached credential untouched, so it is still returned for
			// requests of its own type.
			if( credential != null )
				ActiveCredential = credential;

			return credential;
		}

		public async Task<CertificateCredential> CertificateRequestAsync(Uri uri, bool preferHardwareCertificate = false)
		{
			if (ActiveCredential is CertificateCredential certificateCredential)
				return certificateCredential;

			var credential = await _LoginRequestHandler.CertificateRequestAsync(uri, preferHardwareCertificate);
			if (credential != null)
				ActiveCredential = credential;

			return credential;
		}

        public UsernamePasswordCredential CredentialRequest( Uri uri )
        {
            if( ActiveCredential is UsernamePasswordCredential usernamePasswordCredential )
                return usernamePasswordCredential;

            var credential = _LoginRequestHandler.CredentialRequest( uri );
            if( credential != null )
                ActiveCredential = credential;

            return credential;
        }

        public async Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri )
        {
            if ( ActiveCredential is UsernamePasswordCredential usernamePasswordCredential )
                return usernamePasswordCredential;

            var credential = await _LoginRequestHandler.CredentialRequestAsync( uri );
            if( credential != null )
                ActiveCredential = credential;

            return credential;
        }

        public void InvalidateCache( Uri uri )
		{
			// The uri is ignored: one cached credential serves every address, so invalidating
			// clears it for all of them.
			ActiveCredential = null;
		}

        public OAuthTokenCredential OAuthRequest( Uri uri, string refreshToken = null )
        {
            if( ActiveCredential is OAuthTokenCredential oAuthTokenCredential )
                return oAuthTokenCredential;

            var credential = _LoginRequestHandler.OAuthRequest( uri, refreshToken );
            if( credential != null )
                ActiveCredential = credential;

            return credential;
        }

        public async Task<OAuthTokenCredential> OAuthRequestAsync( Uri uri, string refreshToken = null )
        {
            if ( ActiveCredential is OAuthTokenCredential oAuthTokenCredential )
                return oAuthTokenCredential;

            var credential = await _LoginRequestHandler.OAuthRequestAsync( uri, refreshToken );
            if( credential != null )
                ActiveCredential = credential;

            return credential;
        }
        #endregion

        #region IUserNameProvider

        public string GetUserName( ClientAuthenticationMode mode )
        {
            switch( mode )
            {
                case ClientAuthenticationMode.UserCredentials:
                    // Reads the field rather than the property, so this returns null until a
                    // request has promoted or set a credential, even when an initial credential
                    // was given.
                    return ConvertToPiWebUserName( _ActiveCredential?.DisplayId );
                case ClientAuthenticationMode.OAuth:
                    return _ActiveCredential?.DisplayId;
                case ClientAuthenticationMode.Ntlm:
                    // The account name of the running process is passed through the same
                    // separator-stripping conversion.
                    return ConvertToPiWebUserName( Environment.UserName );
                default:
                    // Any other mode yields an empty string rather than null.
                    return String.Empty;
            }
        }

        #endregion
    }
}
