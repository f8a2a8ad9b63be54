// Stand-in replacement for the limit calculation of the outside metrology library: limits from a
// characteristic's attributes and the limits configuration, and limit usage tolerances.
using System;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	/// <summary>The limits of one characteristic, read from its attributes.</summary>
	public sealed class LimitProvider
	{
		private readonly IAttributeValueProvider _Attributes;

		public LimitProvider( IAttributeValueProvider attributes )
		{
			_Attributes = attributes ?? throw new ArgumentNullException( nameof( attributes ) );
		}

		/// <summary>
		/// The limit the settings describe: an auto limit at its usage of the tolerance, otherwise
		/// the limit kind's own attributes. No settings: unbounded.
		/// </summary>
		public Tolerance GetLimit( ToleranceLimits limit, ToleranceUsageCalculationRule rule )
		{
			if( limit == null )
				return Tolerance.Unbounded;

			if( !limit.AutoLimit )
				return GetAttributeLimit( limit.WellKnownLimitKey );

			return LimitAlgorithms.CalculateAutoLimit( rule, limit.AutoLimitToleranceUsage, Tolerance.Unbounded, GetAttributeLimit( WellKnownToleranceLimits.Tolerance ),
				_Attributes.GetDoubleAttributeValue( LimitAttributeKeys.NominalValue ), IsLowerBoundaryNatural(), IsUpperBoundaryNatural() );
		}

		public bool IsLowerBoundaryNatural() => IsNatural( LimitAttributeKeys.LowerBoundaryType );

		public bool IsUpperBoundaryNatural() => IsNatural( LimitAttributeKeys.UpperBoundaryType );

		private bool IsNatural( ushort key ) => _Attributes.GetDoubleAttributeValue( key ) == LimitAttributeKeys.NaturalBoundaryEntry;

		private Tolerance GetAttributeLimit( WellKnownToleranceLimits limitKind )
		{
			var (lowerKey, upperKey) = LimitAttributeKeys.Of( limitKind );
			var nominal = _Attributes.GetDoubleAttributeValue( LimitAttributeKeys.NominalValue ) ?? 0;
			return new Tolerance( nominal + _Attributes.GetDoubleAttributeValue( lowerKey ), nominal + _Attributes.GetDoubleAttributeValue( upperKey ) );
		}
	}

	public static class LimitAlgorithms
	{
		/// <summary>
		/// The band at <paramref name="usagePercent"/> of <paramref name="limit"/>, measured from the
		/// point the rule names; a natural boundary stays where it is and the band is measured from
		/// it. The result never reaches beyond <paramref name="outerLimit"/>. An open side stays open.
		/// </summary>
		public static Tolerance CalculateAutoLimit( ToleranceUsageCalculationRule rule, double usagePercent, Tolerance outerLimit, Tolerance limit, double? nominalValue,
			bool isLowerBoundaryNatural, bool isUpperBoundaryNatural )
		{
			if( limit == null || ( limit.LowerTol == null && limit.UpperTol == null ) )
				return Tolerance.Unbounded;

			double? lower = limit.LowerTol, upper = limit.UpperTol;
			double? middle = lower != null && upper != null ? ( lower + upper ) / 2 : null;
			var origin = rule == ToleranceUsageCalculationRule.NominalValue ? nominalValue ?? middle ?? 0 : middle ?? nominalValue ?? 0;

			if( isLowerBoundaryNatural && isUpperBoundaryNatural )
				return Clip( limit, outerLimit );
			if( isLowerBoundaryNatural && lower != null )
				origin = lower.Value;
			else if( isUpperBoundaryNatural && upper != null )
				origin = upper.Value;

			var factor = usagePercent / 100.0;
			return Clip( new Tolerance( origin + factor * ( lower - origin ), origin + factor * ( upper - origin ) ), outerLimit );
		}

		private static Tolerance Clip( Tolerance tolerance, Tolerance outerLimit )
		{
			if( outerLimit == null )
				return tolerance;

			var lower = outerLimit.LowerTol == null || tolerance.LowerTol == null ? tolerance.LowerTol ?? outerLimit.LowerTol : Math.Max( tolerance.LowerTol.Value, outerLimit.LowerTol.Value );
			var upper = outerLimit.UpperTol == null || tolerance.UpperTol == null ? tolerance.UpperTol ?? outerLimit.UpperTol : Math.Min( tolerance.UpperTol.Value, outerLimit.UpperTol.Value );
			return new Tolerance( lower, upper );
		}
	}
}
