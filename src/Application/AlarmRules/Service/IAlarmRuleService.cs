/*
 * Defines a disposable service holding alarm rule entries, which are read in full or for one part
 * and written back asynchronously. Entries are edited synchronously through add, update and
 * delete.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;

public interface IAlarmRuleService : IDisposable
{
    event EventHandler Changed;

    IImmutableList<AlarmRuleEntry> Entries { get; }

    Task ReadAsync();
    Task ReadForPartAsync(Guid partUuid);
    Task WriteAsync();
    void Discard();
    void Discard(Guid uuid);
    void AddAlarmRule(AlarmRule alarmRule);
    void DeleteAlarmRule(Guid uuid);
    void UpdateAlarmRule(AlarmRule alarmRule);
    Task<bool> IsAvailableAsync();
}
