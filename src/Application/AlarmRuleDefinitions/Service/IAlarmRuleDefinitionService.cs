/*
 * Defines a disposable service over a list of alarm rule definition entries. The whole set is read
 * and written asynchronously, packages keyed by Guid are added, updated and deleted synchronously,
 * and a Changed event serves observers.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;

public interface IAlarmRuleDefinitionService : IDisposable
{
    event EventHandler Changed;

    IImmutableList<AlarmRuleDefinitionEntry> Entries { get;}

    Task ReadAsync();
    Task WriteAsync();
    void Discard();
    Task<AlarmRuleDefinitionPackage> GetAlarmRuleDefinitionPackageAsync(Guid uuid);
    void AddAlarmRuleDefinitionPackage(AlarmRuleDefinitionPackage package);
    void DeleteAlarmRuleDefinitionPackage(Guid uuid);
    void UpdateAlarmRuleDefinitionPackage(Guid uuid, AlarmRuleDefinitionPackage package);

    Task<bool> IsAvailableAsync();
}
