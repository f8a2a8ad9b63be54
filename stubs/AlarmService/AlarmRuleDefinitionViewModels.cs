// Stand-in replacement for the alarm rule definition view models and measurement alarm enums of
// the outside alarm service client library.
using System;
using System.Collections.Generic;
using Operation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation;
using SpecialOperation = global::DataService.Rest.SpecialOperation;

namespace AlarmService
{
	/// <summary>Which measured values count as notable for a measurement status alarm.</summary>
	public enum NotableValuePolicy
	{
		RedOnly,
		RedAndYellow,
		StatusAndPatterns
	}

	/// <summary>How the threshold of a measurement status alarm is counted.</summary>
	public enum ThresholdType
	{
		AbsoluteCount,
		RelativeCount,
		RelativeMeasuredCount
	}

	public class AlarmRuleDefinitionGetViewModel
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public int RequiredFeatureLevel { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
		public Dictionary<string, string> Properties { get; set; }
		public string Type { get; set; }
		public string BinaryHash { get; set; }
		public PropertyDefinitionCollectionGetViewModel PropertyDefinitionCollection { get; set; }
	}

	public class PropertyDefinitionCollectionGetViewModel
	{
		public List<CategoryGetViewModel> Categories { get; set; }
		public List<PropertyDefinitionGetViewModel> Entries { get; set; }
	}

	public class CategoryGetViewModel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public int Priority { get; set; }
	}

	public class PropertyDefinitionGetViewModel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string CategoryId { get; set; }
		public string Type { get; set; }
		public int Priority { get; set; }
		public PropertyValueViewModel DefaultValue { get; set; }
		public string VisibilityExpression { get; set; }
		public List<ValueOptionGetViewModel> Options { get; set; }
		public Dictionary<string, string> AdditionalContraints { get; set; }
	}

	public class ValueOptionGetViewModel
	{
		public object Value { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}

	/// <summary>A typed property value; Type names a value container type.</summary>
	public class PropertyValueViewModel
	{
		public string Type { get; set; }
		public object Value { get; set; }
	}

	public class AttributeFilterConditionViewModel
	{
		public ushort Key { get; set; }
		public SpecialOperation SpecialOperation { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }
	}
}
