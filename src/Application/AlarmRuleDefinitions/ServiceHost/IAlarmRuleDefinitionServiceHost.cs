/*
 * Exposes the current alarm rule definition service together with a Changed event, and takes part
 * in data source replacement through IReplaceableDataSourceHost.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;

public interface IAlarmRuleDefinitionServiceHost : IReplaceableDataSourceHost
{
    event EventHandler Changed;

    IAlarmRuleDefinitionService Service { get; }
}
