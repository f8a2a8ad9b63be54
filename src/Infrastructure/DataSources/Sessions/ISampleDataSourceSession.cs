/*
 * A data source session that exposes the sample data source it works with.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions {
	public interface ISampleDataSourceSession : IDataSourceSession {
		SampleDataSource SampleDataSource { get; }
	}
}
