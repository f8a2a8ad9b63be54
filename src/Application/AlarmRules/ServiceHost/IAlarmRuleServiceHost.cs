/*
 * Hosts the current alarm rule service with a Changed event. It also joins data source replacement
 * and, as an ILocallyModifiableHost, the storing or discarding of local changes.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost;

public interface IAlarmRuleServiceHost : IReplaceableDataSourceHost, ILocallyModifiableHost
{
    event EventHandler Changed;

    IAlarmRuleService Service { get; }
}
