/*
 * Holds a named, immutable set of sample inspection plan items, measurements, notifications, alarm
 * rule definitions and binaries, alarm rules and two configurations, plus a mutable builder used
 * to assemble it. The builder starts with the name "Example", empty lists and the default
 * attributes and limits configurations, and its setters reject null. ToImmutable passes the
 * builder to the SampleDataSet constructor, which copies every list into an ImmutableList;
 * ToBuilder goes the other way with fresh List copies, so editing either side leaves the other
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public class SampleDataSet
	{
		#region Constructors

		/// <summary>
		/// Snapshot constructor: the builder's setters guarantee non-null lists, so each
		/// ToImmutableList call copies a list's current contents, and items added to the builder
		/// afterwards do not appear in this set. The two configuration objects are shared by
		/// reference rather than copied.
		/// </summary>
		public SampleDataSet( SampleDataSetBuilder builder )
		{
			if( builder == null )
				throw new ArgumentNullException( nameof( builder ) );

			Name                          = builder.Name;
			InspectionPlanItems           = builder.InspectionPlanItems.ToImmutableList();
			Measurements                  = builder.Measurements.ToImmutableList();
			Notifications                 = builder.Notifications.ToImmutableList();
			AlarmRuleDefinitions          = builder.AlarmRuleDefinitions.ToImmutableList();
			AlarmRuleDefinitionBinaries    = builder.AlarmRuleDefinitionBinaries.ToImmutableList();
			AlarmRules                    = builder.AlarmRules.ToImmutableList();
			AttributesConfiguration       = builder.AttributesConfiguration;
			LimitsConfiguration           = builder.LimitsConfiguration;
		}

		#endregion

		#region Properties

		public string                                          Name                        { get; }
		public ImmutableList<InspectionPlanItem>               InspectionPlanItems         { get; }
		public ImmutableList<Measurement>                      Measurements                { get; }
		public ImmutableList<Notification>                     Notifications               { get; }
		public ImmutableList<AlarmRuleDefinition>              AlarmRuleDefinitions        { get; }
		public ImmutableList<AlarmRuleDefinitionBinary>        AlarmRuleDefinitionBinaries { get; }
		public ImmutableList<AlarmRule>                        AlarmRules                  { get; }
		public AttributesConfiguration                         AttributesConfiguration     { get; }
		public LimitsConfiguration                             LimitsConfiguration         { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Returns a new builder whose lists are new List instances holding the same elements, so
		/// adding or removing items does not alter this set; the elements themselves and both
		/// configurations are shared references.
		/// </summary>
		public SampleDataSetBuilder ToBuilder()
		{
			return new SampleDataSetBuilder
			{
				Name                          = Name,
				InspectionPlanItems           = InspectionPlanItems.ToList(),
				Measurements                  = Measurements.ToList(),
				Notifications                 = Notifications.ToList(),
				AlarmRuleDefinitions          = AlarmRuleDefinitions.ToList(),
				AlarmRuleDefinitionBinaries    = AlarmRuleDefinitionBinaries.ToList(),
				AlarmRules                    = AlarmRules.ToList(),
				AttributesConfiguration       = AttributesConfiguration,
				LimitsConfiguration           = LimitsConfiguration
			};
		}

		#endregion

		/// <summary>
		/// Built from a default builder, so it is named Example, has empty lists and carries the
		/// default attributes and limits configurations.
		/// </summary>
		public static readonly SampleDataSet Empty = new SampleDataSetBuilder().ToImmutable();
	}

	public class SampleDataSetBuilder
	{
		#region Constructors

		public SampleDataSetBuilder()
		{ }

		#endregion

		#region Properties

		/// <summary>
		/// These field initializers supply the defaults that a new builder, and therefore Empty,
		/// starts with.
		/// </summary>
		private string                                                 _Name                        = "Example";
		private List<InspectionPlanItem>                               _InspectionPlanItems         = new List<InspectionPlanItem>();
		private List<Measurement>                                      _Measurements                = new List<Measurement>();
		private List<Notification>                                     _Notifications               = new List<Notification>();
		private List<AlarmRuleDefinition>                              _AlarmRuleDefinitions        = new List<AlarmRuleDefinition>();
		private List<AlarmRuleDefinitionBinary>                        _AlarmRuleDefinitionBinaries = new List<AlarmRuleDefinitionBinary>();
		private List<AlarmRule>                                        _AlarmRules                  = new List<AlarmRule>();
		private AttributesConfiguration                                _AttributesConfiguration     = DefaultConfigurationRepository.DefaultAttributesConfiguration;
		private LimitsConfiguration                                    _LimitsConfiguration         = DefaultConfigurationRepository.DefaultLimitsConfiguration;

		/// <summary>
		/// Fixed to en-US and read-only; it is not carried over to the built SampleDataSet.
		/// </summary>
		public CultureInfo Culture { get; } = CultureInfo.GetCultureInfo( "en-US" );

		public string Name
		{
			get => _Name;
			// Every setter here throws ArgumentNullException on null, which keeps the invariant
			// that the SampleDataSet constructor can read each value without a null check.
			set => _Name = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public List<InspectionPlanItem> InspectionPlanItems
		{
			get => _InspectionPlanItems;
			// Assigns the caller's list itself, not a copy, so later changes made through either
			// reference are seen by the builder until ToImmutable is called.
			set => _InspectionPlanItems = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public List<Measurement> Measurements
		{
			get => _Measurements;
			set => _Measurements = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public List<Notification> Notifications
		{
			get => _Notifications;
			set => _Notifications = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public List<AlarmRuleDefinition> AlarmRuleDefinitions
		{
			get => _AlarmRuleDefinitions;
			set => _AlarmRuleDefinitions = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public List<AlarmRuleDefinitionBinary> AlarmRuleDefinitionBinaries
		{
			get => _AlarmRuleDefinitionBinaries;
			set => _AlarmRuleDefinitionBinaries = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public List<AlarmRule> AlarmRules
		{
			get => _AlarmRules;
			set => _AlarmRules = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public AttributesConfiguration AttributesConfiguration
		{
			get => _AttributesConfiguration;
			set => _AttributesConfiguration = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public LimitsConfiguration LimitsConfiguration
		{
			get => _LimitsConfiguration;
			set => _LimitsConfiguration = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		#endregion

		#region Methods

		/// <summary>
		/// Each call produces a separate snapshot; the builder stays usable and can be modified and
		/// built again.
		/// </summary>
		public SampleDataSet ToImmutable()
		{
			return new SampleDataSet( this );
		}

		#endregion
	}
}
