/*
 * Null-object repository for sources without alarm rule definitions. Lookups by uuid give null and
 * the list is empty. Add, update and delete complete at once without storing anything, and the
 * source always reports itself available. Dispose has nothing to release.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions
{
	public sealed class EmptyAlarmRuleDefinitionRepository : IAlarmRuleDefinitionRepository
	{
		public Task<AlarmRuleDefinition> GetAlarmRuleDefinitionAsync(Guid uuid)
		{
			return Task.FromResult<AlarmRuleDefinition>(null);
		}

		public void Dispose()
		{
		}

		public Task<AlarmRuleDefinitionBinary> GetAlarmRuleDefinitionBinaryAsync(Guid uuid)
		{
			return Task.FromResult<AlarmRuleDefinitionBinary>(null);
		}

		public Task<IImmutableList<AlarmRuleDefinition>> GetAlarmRuleDefinitionsAsync()
		{
			return Task.FromResult<IImmutableList<AlarmRuleDefinition>>(ImmutableList<AlarmRuleDefinition>.Empty);
		}

		public Task AddAlarmRuleDefinitionBinaryAsync(AlarmRuleDefinitionBinary binary)
		{
			// The completed Task<bool> is returned as a plain Task, so the true result carries no
			// meaning for callers of this signature.
			return Task.FromResult(true);
		}

		public Task UpdateAlarmRuleDefinitionBinaryAsync(AlarmRuleDefinitionBinary binary)
		{
			return Task.FromResult(true);
		}

		public Task DeleteAlarmRuleDefinitionBinaryAsync(Guid uuid)
		{
			return Task.FromResult(true);
		}

		public Task<bool> IsAvailableAsync()
		{
			return Task.FromResult(true);
		}
	}
}
