/*
 * Records data sources with Add and returns one data source with Get.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;

public interface IRecentlyUsedHandler
{
    void Add(IDataSource dataSource);
    IDataSource Get();
}
