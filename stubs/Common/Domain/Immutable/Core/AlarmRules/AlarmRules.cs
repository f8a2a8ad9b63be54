// Stand-in replacement for the alarm rule domain of the outside common domain library: the
// immutable alarm rule with its builder and status, and the alarm rule repository contract.
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules
{
	public enum AlarmRuleStatus
	{
		Active,
		Inactive
	}

	/// <summary>
	/// An alarm rule: one alarm rule definition (RuleUuid) configured for one part.
	/// </summary>
	public sealed class AlarmRule
	{
		public AlarmRule( Guid uuid, string name, string owner, Guid partUuid, Guid ruleUuid, AlarmRuleStatus status,
		                  CultureInfo language, IImmutableDictionary<string, ValueContainer> propertyConfiguration )
		{
			Uuid = uuid;
			Name = name;
			Owner = owner;
			PartUuid = partUuid;
			RuleUuid = ruleUuid;
			Status = status;
			Language = language;
			PropertyConfiguration = propertyConfiguration ?? ImmutableDictionary<string, ValueContainer>.Empty;
		}

		public Guid Uuid { get; }
		public string Name { get; }
		public string Owner { get; }
		public Guid PartUuid { get; }
		public Guid RuleUuid { get; }
		public AlarmRuleStatus Status { get; }
		public CultureInfo Language { get; }
		public IImmutableDictionary<string, ValueContainer> PropertyConfiguration { get; }
	}

	public sealed class AlarmRuleBuilder
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public string Owner { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public AlarmRuleStatus Status { get; set; }
		public CultureInfo Language { get; set; }
		public IImmutableDictionary<string, ValueContainer> PropertyConfiguration { get; set; }

		public AlarmRule ToImmutable() => new AlarmRule( Uuid, Name, Owner, PartUuid, RuleUuid, Status, Language, PropertyConfiguration );
	}

	public interface IAlarmRuleRepository : IDisposable
	{
		Task<AlarmRule> GetAlarmRuleAsync( Guid uuid );
		Task<IImmutableList<AlarmRule>> GetAllAlarmRulesAsync();
		Task<IImmutableList<AlarmRule>> GetAlarmRulesForPartAsync( Guid partUuid );
		Task AddAlarmRuleAsync( AlarmRule alarmRule );
		Task UpdateAlarmRuleAsync( AlarmRule alarmRule );
		Task DeleteAlarmRuleAsync( Guid uuid );
		Task<bool> IsAvailableAsync();
	}
}
