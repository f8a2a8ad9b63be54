/*
 * Base contract for service hosts whose data source session can be swapped. It offers
 * CanAcceptDataSource to test a session and BeginReplaceDataSource, which yields an
 * ICompletionHandle with complete and abort members. Both take a cancellation token, and the host
 * exposes its current session and a DataSourceChanged event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;

public interface IReplaceableDataSourceHost : IServiceHost
{
    event EventHandler DataSourceChanged;

    IDataSourceSession CurrentDataSourceSession { get; }

    Task<bool> CanAcceptDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken);

    Task<ICompletionHandle> BeginReplaceDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken);
}
