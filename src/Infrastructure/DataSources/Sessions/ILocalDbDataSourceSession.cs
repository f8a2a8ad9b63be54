/*
 * A data source session for a local database source, exposing that source and a login request
 * handler.
 */
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions {
	public interface ILocalDbDataSourceSession : IDataSourceSession {
		LocalDbDataSource LocalDbDataSource { get; }
		ILoginRequestHandler RequestHandler { get; }
	}
}
