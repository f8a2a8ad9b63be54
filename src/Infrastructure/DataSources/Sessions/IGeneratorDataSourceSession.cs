/*
 * A data source session that exposes the generator data source it was opened on.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions {
	public interface IGeneratorDataSourceSession : IDataSourceSession {
		GeneratorDataSource GeneratorDataSource { get; }
	}
}
