/*
 * Translates alarm-service view models into immutable alarm rule definitions, building each part
 * through its builder: first the definition, then its property definition collection, whose
 * categories and entries are keyed by Id, then each entry's options and default value. Property
 * values and attribute filter conditions are also converted in both directions. CreateViewModel
 * writes the value type as its enum name, so CreateValue can parse that name back. A null view
 * model at the top level yields null or an empty value rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using ValueType = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties.ValueType;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions
{
	public static class AlarmRuleDefinitionMappingExtensions
	{
		public static AlarmRuleDefinition ToAlarmRuleDefinition(this AlarmService.AlarmRuleDefinitionGetViewModel model)
		{
			// Passes a default ImmutableArray, whose IsDefault is true, so the built definition
			// gets an uninitialized icon rather than an empty one.
			return ToAlarmRuleDefinition(model, default(ImmutableArray<byte>));
		}

		public static AlarmRuleDefinition ToAlarmRuleDefinition(this AlarmService.AlarmRuleDefinitionGetViewModel model, ImmutableArray<byte> icon)
		{
			if (model == null)
			{
				return null;
			}

			var builder = new AlarmRuleDefinitionBuilder
			{
				Uuid = model.Uuid,
				Name = model.Name,
				RequiredFeatureLevel = model.RequiredFeatureLevel,
				Description = model.Description,
				Category = model.Category,
				Icon = icon,
				Properties = model.Properties?.ToImmutableDictionary(p => p.Key, p => p.Value),
				Type = EnumParser<AlarmRuleDefinitionType>.Parse(model.Type),
				BinaryHash = ContentHash.FromString(model.BinaryHash),
				PropertyDefinitionCollection = ToPropertyDefinitionCollection(model.PropertyDefinitionCollection)
			};

			return builder.ToImmutable();
		}

		private static PropertyDefinitionCollection ToPropertyDefinitionCollection(AlarmService.PropertyDefinitionCollectionGetViewModel viewModel)
		{
			var collection = new PropertyDefinitionCollectionBuilder
			{
				Categories = viewModel?.Categories?.Select(ToPropertyCategory).ToImmutableDictionary(c => c.Id) ?? ImmutableDictionary<string, Category>.Empty,
				Entries = viewModel?.Entries?.Select(ToPropertyDefinitionEntry).ToImmutableDictionary(c => c.Id) ?? ImmutableDictionary<string, PropertyDefinition>.Empty
			};

			return collection.ToImmutable();
		}

		private static Category ToPropertyCategory(AlarmService.CategoryGetViewModel viewModel)
		{
			var category = new CategoryBuilder
			{
				Id = viewModel.Id,
				Name = viewModel.Name ?? string.Empty,
				Priority = viewModel.Priority
			};

			return category.ToImmutable();
		}

		private static PropertyDefinition ToPropertyDefinitionEntry(AlarmService.PropertyDefinitionGetViewModel viewModel)
		{
			var template = new PropertyDefinitionBuilder
			{
				Id = viewModel.Id,
				Name = viewModel.Name ?? string.Empty,
				Description = viewModel.Description ?? string.Empty,
				CategoryId = viewModel.CategoryId,
				Type = EnumParser<ValueType>.Parse(viewModel.Type),
				Priority = viewModel.Priority,
				DefaultValueContainer = CreateValue(viewModel.DefaultValue),
				VisibilityExpression = viewModel.VisibilityExpression,
				Options = viewModel.Options?.Select(ToPropertyDefinitionEntryOption).ToImmutableList() ?? ImmutableList<ValueOption>.Empty,
				AdditionalConstraints = viewModel.AdditionalContraints?.ToImmutableDictionary(e => e.Key, e => e.Value) ?? ImmutableDictionary<string, string>.Empty
			};

			return template.ToImmutable();
		}

		private static ValueOption ToPropertyDefinitionEntryOption(AlarmService.ValueOptionGetViewModel viewModel)
		{
			var template = new ValueOptionBuilder
			{
				Value = viewModel.Value,
				Name = viewModel.Name ?? string.Empty,
				Description = viewModel.Description ?? string.Empty
			};

			return template.ToImmutable();
		}

		public static AlarmService.PropertyValueViewModel CreateViewModel(this ValueContainer valueContainer)
		{
			var viewModel = new AlarmService.PropertyValueViewModel
			{
				Type = valueContainer.Type.ToString(),
				Value = valueContainer.Value
			};

			// Attribute filter values are replaced by a list of condition view models, so each
			// condition is written through CreateViewModel below instead of as the domain object.
			if (valueContainer.Type == ValueContainer.ValueType.AttributeFilters)
			{
				viewModel.Value = valueContainer.GetValue<IEnumerable<AttributeFilterCondition>>(null).Select(cond => cond.CreateViewModel()).ToList();
			}

			return viewModel;
		}

		public static ValueContainer CreateValue(this AlarmService.PropertyValueViewModel viewModel)
		{
			// Enum.TryParse without ignoreCase is case-sensitive, so a Type of "attributefilters",
			// an unknown name or a null model all give ValueContainer.Null.
			if (viewModel == null || !Enum.TryParse(viewModel.Type, out ValueContainer.ValueType type))
			{
				return ValueContainer.Null;
			}

			if (type != ValueContainer.ValueType.AttributeFilters)
			{
				return ValueContainer.Auto(viewModel.Value);
			}

			// A deserialized JSON array of, say, two condition objects becomes two conditions,
			// each one mapped by CreateCondition. Any other Value, including null, gives the empty
			// condition set.
			if (viewModel.Value is JArray arr)
			{
				return new AttributeFilterConditions(arr.Select(t => t.ToObject<AlarmService.AttributeFilterConditionViewModel>().CreateCondition()));
			}

			return AttributeFilterConditions.Empty;
		}

		public static AlarmService.AttributeFilterConditionViewModel CreateViewModel(this AttributeFilterCondition condition)
		{
			var viewModel = new AlarmService.AttributeFilterConditionViewModel
			{
				Key = condition.Key,
				SpecialOperation = condition.SpecialOperation,
				Operation = condition.Operation,
				Value = condition.Value,
			};

			return viewModel;
		}

		public static AttributeFilterCondition CreateCondition(this AlarmService.AttributeFilterConditionViewModel viewModel)
		{
			if (viewModel == null)
			{
				return null;
			}

			// When SpecialOperation is set, the condition is built from the key and the special
			// operation alone, and Operation and Value are dropped. With None, the key, operation
			// and value are used.
			return viewModel.SpecialOperation != DataService.Rest.SpecialOperation.None
				? new AttributeFilterCondition(viewModel.Key, viewModel.SpecialOperation)
				: new AttributeFilterCondition(viewModel.Key, viewModel.Operation, viewModel.Value);
		}
	}
}
