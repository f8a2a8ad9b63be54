// Stand-in replacement for the authentication types of the outside API client library.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public enum AuthenticationMode
	{
		NoneOrBasic,
		Windows,
		Certificate,
		HardwareCertificate,
		OAuth
	}

	/// <summary>
	/// Says how the REST clients authenticate at a server that has security on.
	/// </summary>
	public sealed class AuthenticationContainer
	{
		public AuthenticationContainer( AuthenticationMode mode )
		{
			Mode = mode;
		}

		public AuthenticationMode Mode { get; }
	}

	/// <summary>
	/// Thrown when the login request handler answered a credential request with nothing.
	/// </summary>
	public class LoginCanceledException : Exception
	{
		public LoginCanceledException( string message ) : base( message )
		{
		}
	}
}
