/*
 * Observes data source switches through a preview event, a changed event and an in-progress flag.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;

public interface IDataSourceMonitor
{
    event EventHandler PreviewDataSourceChange;
    event EventHandler DataSourceChanged;

    bool IsChangingDataSource { get; }
}
