/*
 * Creates an alarm rule service for a given data source session; the result is IDisposable.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;

public interface IAlarmRuleServiceFactory
{
    IAlarmRuleService CreateAlarmRuleService(IDataSourceSession sourceSession);
}
