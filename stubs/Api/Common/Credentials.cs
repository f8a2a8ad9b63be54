// Stand-in replacement for the credential and login request handler types of the outside API client library.
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities
{
	public interface ICredential
	{
		/// <summary>The name that identifies the user of this credential.</summary>
		string DisplayId { get; }
	}

	public sealed class UsernamePasswordCredential : ICredential
	{
		public UsernamePasswordCredential( string username, string password )
		{
			Username = username;
			Password = password;
		}

		public string Username { get; }
		public string Password { get; }
		public string DisplayId => Username;
	}

	/// <summary>Only asked for and passed on by the project; the data server stand-in accepts none.</summary>
	public sealed class CertificateCredential : ICredential
	{
		public string DisplayId { get; }
	}

	/// <summary>Only asked for and passed on by the project; the data server stand-in accepts none.</summary>
	public sealed class OAuthTokenCredential : ICredential
	{
		public string DisplayId { get; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public interface ICredentialLoginRequestHandler
	{
		UsernamePasswordCredential CredentialRequest( Uri uri );
		Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri );
	}

	public interface ICertificateLoginRequestHandler
	{
		CertificateCredential CertificateRequest( Uri uri, bool preferHardwareCertificate = false );
		Task<CertificateCredential> CertificateRequestAsync( Uri uri, bool preferHardwareCertificate = false );
	}

	public interface IOAuthLoginRequestHandler
	{
		OAuthTokenCredential OAuthRequest( Uri uri, string refreshToken = null );
		Task<OAuthTokenCredential> OAuthRequestAsync( Uri uri, string refreshToken = null );
	}

	/// <summary>
	/// Asked for a credential whenever a service needs a login; a null answer means the login was cancelled.
	/// </summary>
	public interface ILoginRequestHandler : ICredentialLoginRequestHandler, ICertificateLoginRequestHandler, IOAuthLoginRequestHandler
	{
		void InvalidateCache( Uri uri );
	}
}
