// Stand-in replacement for the limits configuration of the outside common domain library: range
// definitions, the limits configuration with its builder and the lookups of the attributes configuration.
using System;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration
{
	/// <summary>
	/// Says which limit kind serves a range. With a proportion of the tolerance range the limit is
	/// derived from the tolerance (0.8: 80 %); without one it is read from the limit kind's own attributes.
	/// </summary>
	public sealed class RangeDefinition : IEquatable<RangeDefinition>
	{
		public RangeDefinition( WellKnownToleranceLimits limitType, int order, double? proportionOfToleranceRange, string customName )
		{
			LimitType = limitType;
			Order = order;
			ProportionOfToleranceRange = proportionOfToleranceRange;
			CustomName = customName;
		}

		public WellKnownToleranceLimits LimitType { get; }
		public int Order { get; }
		public double? ProportionOfToleranceRange { get; }
		public string CustomName { get; }

		public bool Equals( RangeDefinition other ) =>
			other != null && LimitType == other.LimitType && Order == other.Order && ProportionOfToleranceRange == other.ProportionOfToleranceRange && CustomName == other.CustomName;

		public override bool Equals( object obj ) => Equals( obj as RangeDefinition );
		public override int GetHashCode() => HashCode.Combine( LimitType, Order, ProportionOfToleranceRange, CustomName );
	}

	/// <summary>
	/// The four ranges (warning, control, tolerance, scrap), which limit kinds bound the yellow and
	/// the red range of a value's status, and how limit usage is calculated.
	/// </summary>
	public sealed partial class LimitsConfiguration : IEquatable<LimitsConfiguration>
	{
		/// <summary>The default limits: the tolerance, and a warning limit at 80 % of it.</summary>
		public LimitsConfiguration()
			: this( new LimitsConfigurationBuilder
			{
				ToleranceRangeDefinition = new RangeDefinition( WellKnownToleranceLimits.Tolerance, 0, null, null ),
				WarningRangeDefinition = new RangeDefinition( WellKnownToleranceLimits.Warning, 1, 0.8, null )
			} )
		{
		}

		internal LimitsConfiguration( LimitsConfigurationBuilder builder )
		{
			WarningRangeDefinition = builder.WarningRangeDefinition;
			ControlRangeDefinition = builder.ControlRangeDefinition;
			ToleranceRangeDefinition = builder.ToleranceRangeDefinition;
			ScrapRangeDefinition = builder.ScrapRangeDefinition;
			YellowRangeMapping = builder.YellowRangeMapping;
			RedRangeMapping = builder.RedRangeMapping;
			ToleranceUsageCalculationRule = builder.ToleranceUsageCalculationRule;
		}

		public RangeDefinition WarningRangeDefinition { get; }
		public RangeDefinition ControlRangeDefinition { get; }
		public RangeDefinition ToleranceRangeDefinition { get; }
		public RangeDefinition ScrapRangeDefinition { get; }
		public WellKnownToleranceLimits YellowRangeMapping { get; }
		public WellKnownToleranceLimits RedRangeMapping { get; }
		public ToleranceUsageCalculationRule ToleranceUsageCalculationRule { get; }

		/// <summary>
		/// The range definition of a limit kind; a kind no range uses is read from its own attributes.
		/// </summary>
		public RangeDefinition this[ WellKnownToleranceLimits limitType ] =>
			new[] { ToleranceRangeDefinition, WarningRangeDefinition, ControlRangeDefinition, ScrapRangeDefinition }
				.FirstOrDefault( d => d != null && d.LimitType == limitType )
			?? new RangeDefinition( limitType, int.MaxValue, null, null );

		public bool Equals( LimitsConfiguration other ) =>
			other != null && Equals( WarningRangeDefinition, other.WarningRangeDefinition ) && Equals( ControlRangeDefinition, other.ControlRangeDefinition ) &&
			Equals( ToleranceRangeDefinition, other.ToleranceRangeDefinition ) && Equals( ScrapRangeDefinition, other.ScrapRangeDefinition ) &&
			YellowRangeMapping == other.YellowRangeMapping && RedRangeMapping == other.RedRangeMapping && ToleranceUsageCalculationRule == other.ToleranceUsageCalculationRule;

		public override bool Equals( object obj ) => Equals( obj as LimitsConfiguration );
		public override int GetHashCode() => HashCode.Combine( ToleranceRangeDefinition, WarningRangeDefinition, YellowRangeMapping, RedRangeMapping, ToleranceUsageCalculationRule );
	}

	public sealed class LimitsConfigurationBuilder
	{
		public RangeDefinition WarningRangeDefinition { get; set; }
		public RangeDefinition ControlRangeDefinition { get; set; }
		public RangeDefinition ToleranceRangeDefinition { get; set; }
		public RangeDefinition ScrapRangeDefinition { get; set; }
		public WellKnownToleranceLimits YellowRangeMapping { get; set; } = WellKnownToleranceLimits.Warning;
		public WellKnownToleranceLimits RedRangeMapping { get; set; } = WellKnownToleranceLimits.Tolerance;
		public ToleranceUsageCalculationRule ToleranceUsageCalculationRule { get; set; }

		public LimitsConfiguration ToImmutable() => new LimitsConfiguration( this );
	}

	public sealed partial class AttributesConfiguration
	{
		/// <summary>The definition with the key, of any entity kind; null when there is none.</summary>
		public AttributeDefinition GetAttributeDefinition( ushort key ) => AttributeDefinitions.FirstOrDefault( d => d.Key == key );

		/// <summary>The catalog with the uuid; null when there is none.</summary>
		public Catalog GetCatalogDefinition( Guid catalogUuid ) => CatalogDefinitions.FirstOrDefault( c => c.Uuid == catalogUuid );
	}
}
