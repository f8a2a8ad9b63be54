/*
 * Creates a configuration service for the data source session passed in; the returned service is
 * IDisposable.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;

public interface IConfigurationServiceFactory
{
    IConfigurationService CreateConfigurationService(IDataSourceSession sourceSession);
}
