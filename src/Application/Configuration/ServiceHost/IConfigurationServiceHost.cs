/*
 * Publishes the current configuration service, named ConfigurationService rather than Service,
 * plus a Changed event. It takes part in data source replacement through
 * IReplaceableDataSourceHost.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost;

public interface IConfigurationServiceHost : IReplaceableDataSourceHost
{
    event EventHandler Changed;

    IConfigurationService ConfigurationService { get; }
}
