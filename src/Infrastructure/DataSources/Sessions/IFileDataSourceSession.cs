/*
 * A data source session that exposes the file data source behind it.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions {
	public interface IFileDataSourceSession : IDataSourceSession {
		FileDataSource FileDataSource { get; }
	}
}
