/*
 * Builds an alarm rule definition service for the data source session passed in; the returned
 * service is IDisposable.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;

public interface IAlarmRuleDefinitionServiceFactory
{
    IAlarmRuleDefinitionService CreateAlarmRuleDefinitionService(IDataSourceSession sourceSession);
}
