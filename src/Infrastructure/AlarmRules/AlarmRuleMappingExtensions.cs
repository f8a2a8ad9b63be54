/*
 * Converts alarm rules both ways between the immutable AlarmRule domain object and the get, post
 * and put REST view models. Methods that produce a domain rule fill an AlarmRuleBuilder and call
 * ToImmutable, and the Create methods copy fields onto a new view model. Status travels as the
 * enum's ToString text and is parsed back through EnumParser, language travels as a culture name,
 * and the property configuration is converted entry by entry. A null input returns null rather
 * than throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using AlarmService;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules
{
	/// <summary>
	/// Extensions to ease mapping between domain classes and REST view models.
	/// </summary>
	public static class AlarmRuleMappingExtensions
	{
		#region Public Methods

		/// <summary>
		/// Maps an <see cref="AlarmRuleGetViewModel"/> to the respective <see cref="AlarmRule"/> domain object.
		/// </summary>
		public static AlarmRule ToAlarmRule( this AlarmRuleGetViewModel model )
		{
			if( model == null )
			{
				return default( AlarmRule );
			}

			// Only this mapping and CreateGetViewModel carry Owner. Language must hold a culture
			// name, because CultureInfo rejects null and unknown names and this mapping has no
			// fallback.
			return new AlarmRuleBuilder
			{
				Uuid = model.Uuid,
				Name = model.Name,
				Owner = model.Owner,
				PartUuid = model.PartUuid,
				RuleUuid = model.RuleUuid,
				Status = model.Status.ToAlarmRuleStatus(),
				Language = new CultureInfo( model.Language ),
				PropertyConfiguration = model.PropertyConfiguration.ToConfiguration()
			}.ToImmutable();
		}

		/// <summary>
		/// Maps an <see cref="AlarmRule"/> to the respective <see cref="AlarmRuleGetViewModel"/> Webservice object.
		/// </summary>
		public static AlarmRuleGetViewModel CreateGetViewModel( this AlarmRule alarmRule )
		{
			if( alarmRule == null )
			{
				return default( AlarmRuleGetViewModel );
			}

			// Language is read without a null check, so the rule needs a culture. Status becomes
			// the enum member's name, which ToAlarmRuleStatus parses back.
			return new AlarmRuleGetViewModel
			{
				Uuid = alarmRule.Uuid,
				Name = alarmRule.Name,
				Owner = alarmRule.Owner,
				PartUuid = alarmRule.PartUuid,
				RuleUuid = alarmRule.RuleUuid,
				Status = alarmRule.Status.ToString(),
				Language = alarmRule.Language.Name,
				PropertyConfiguration = alarmRule.PropertyConfiguration.ToViewModel()
			};
		}

		/// <summary>
		/// Maps an <see cref="AlarmRulePostViewModel"/> to the respective <see cref="AlarmRule"/> domain object.
		/// </summary>
		public static AlarmRule ToAlarmRule( this AlarmRulePostViewModel model, CultureInfo culture )
		{
			if( model == null )
			{
				return default( AlarmRule );
			}

			// A null culture argument falls back to the invariant culture. This culture is used
			// only when the posted model names no language.
			culture = culture ?? CultureInfo.InvariantCulture;
			return new AlarmRuleBuilder
			{
				Uuid = model.Uuid,
				Name = model.Name,
				PartUuid = model.PartUuid,
				RuleUuid = model.RuleUuid,
				Status = model.Status.ToAlarmRuleStatus(),
				Language = model.Language == null ? culture : new CultureInfo( model.Language ),
				PropertyConfiguration = model.PropertyConfiguration.ToConfiguration()
			}.ToImmutable();
		}

		/// <summary>
		/// Maps an <see cref="AlarmRule"/> to the respective <see cref="AlarmRulePostViewModel"/> Webservice object.
		/// </summary>
		public static AlarmRulePostViewModel CreatePostViewModel( this AlarmRule alarmRule )
		{
			if( alarmRule == null )
			{
				return default( AlarmRulePostViewModel );
			}

			// Language?.Name maps a rule without a culture to a null language. ToAlarmRule for
			// posts then replaces that null with the caller's culture.
			return new AlarmRulePostViewModel
			{
				Uuid = alarmRule.Uuid,
				Name = alarmRule.Name,
				PartUuid = alarmRule.PartUuid,
				RuleUuid = alarmRule.RuleUuid,
				Status = alarmRule.Status.ToString(),
				Language = alarmRule.Language?.Name,
				PropertyConfiguration = alarmRule.PropertyConfiguration.ToViewModel()
			};
		}

		/// <summary>
		/// Maps an <see cref="AlarmRulePutViewModel"/> to the respective <see cref="AlarmRule"/> domain object.
		/// </summary>
		public static AlarmRule ToAlarmRule( this AlarmRulePutViewModel model, Guid uuid )
		{
			if( model == null )
			{
				return default( AlarmRule );
			}

			// The identity comes from the uuid argument, not from the model, to match
			// CreatePutViewModel, which writes no Uuid. Owner is not set.
			return new AlarmRuleBuilder
			{
				Uuid = uuid,
				Name = model.Name,
				PartUuid = model.PartUuid,
				RuleUuid = model.RuleUuid,
				Status = model.Status.ToAlarmRuleStatus(),
				Language = new CultureInfo( model.Language ),
				PropertyConfiguration = model.PropertyConfiguration.ToConfiguration()
			}.ToImmutable();
		}

		/// <summary>
		/// Maps an <see cref="AlarmRule"/> to the respective <see cref="AlarmRulePutViewModel"/> Webservice object.
		/// </summary>
		public static AlarmRulePutViewModel CreatePutViewModel( this AlarmRule alarmRule )
		{
			if( alarmRule == null )
			{
				return default( AlarmRulePutViewModel );
			}

			return new AlarmRulePutViewModel
			{
				Name = alarmRule.Name,
				PartUuid = alarmRule.PartUuid,
				RuleUuid = alarmRule.RuleUuid,
				Status = alarmRule.Status.ToString(),
				Language = alarmRule.Language.Name,
				PropertyConfiguration = alarmRule.PropertyConfiguration.ToViewModel()
			};
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Reverses the Status.ToString() calls in the Create methods, so it expects the member
		/// names those calls produce.
		/// </summary>
		private static AlarmRuleStatus ToAlarmRuleStatus( this string status )
		{
			return EnumParser<AlarmRuleStatus>.Parse( status );
		}

		private static IImmutableDictionary<string, ValueContainer> ToConfiguration( this IDictionary<string, PropertyValueViewModel> definition )
		{
			// A null dictionary becomes an empty immutable one, so rules built by ToAlarmRule
			// never get a null configuration. Otherwise each value becomes a ValueContainer
			// through CreateValue under the same key, so two entries in give two entries out.
			return definition?.ToImmutableDictionary( p => p.Key, p => p.Value.CreateValue() ) ?? ImmutableDictionary<string, ValueContainer>.Empty;
		}

		private static IDictionary<string, PropertyValueViewModel> ToViewModel( this IImmutableDictionary<string, ValueContainer> definition )
		{
			// Expects a non-null configuration. Rules built by ToAlarmRule always have one,
			// because ToConfiguration never returns null.
			return definition.ToDictionary( p => p.Key, p => p.Value.CreateViewModel() );
		}

		#endregion
	}
}
