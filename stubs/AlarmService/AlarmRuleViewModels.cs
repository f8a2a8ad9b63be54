// Stand-in replacement for the alarm rule transfer models of the outside alarm service client.
using System;
using System.Collections.Generic;

namespace AlarmService
{
	public sealed class AlarmRuleGetViewModel
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public string Owner { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public string Status { get; set; }
		public string Language { get; set; }
		public IDictionary<string, PropertyValueViewModel> PropertyConfiguration { get; set; }
	}

	public sealed class AlarmRulePostViewModel
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public string Status { get; set; }
		public string Language { get; set; }
		public IDictionary<string, PropertyValueViewModel> PropertyConfiguration { get; set; }
	}

	/// <summary>A rule's new values; the rule itself is named by the request.</summary>
	public sealed class AlarmRulePutViewModel
	{
		public string Name { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public string Status { get; set; }
		public string Language { get; set; }
		public IDictionary<string, PropertyValueViewModel> PropertyConfiguration { get; set; }
	}
}
