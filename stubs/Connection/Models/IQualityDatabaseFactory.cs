// Stand-in replacement for the quality database factory contract of the outside connection library.
using System;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	/// <summary>Creates the quality database a saved connection names.</summary>
	public interface IQualityDatabaseFactory
	{
		Task<IQualityDatabase> CreateQualityDatabaseAsync( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int? maxUriLength = null );
		IQualityDatabase CreateQualityDatabase( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int? maxUriLength = null );
	}
}
