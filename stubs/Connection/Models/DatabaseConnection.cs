// Stand-in replacement for the connection models of the outside connection library.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public enum DatabaseConnectionType
	{
		WebService,
		WebServiceOAuth,
		LocalDb
	}

	/// <summary>
	/// The callers read some modes under two names in different switches; each pair is one value.
	/// </summary>
	public enum ClientAuthenticationMode
	{
		NoneOrBasic,
		UserCredentials = NoneOrBasic,
		Windows,
		Ntlm = Windows,
		Certificate,
		HardwareCertificate,
		OAuth
	}

	/// <summary>
	/// A saved database connection; two connections are equal when all their values are.
	/// </summary>
	public sealed record DatabaseConnection
	{
		public string Name { get; init; }
		public string DatabaseUrl { get; init; }
		public DatabaseConnectionType ConnectionType { get; init; }
		public ClientAuthenticationMode ClientAuthenticationMode { get; init; }
	}
}
