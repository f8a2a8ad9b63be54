// Stand-in replacement for the value status providers of the outside metrology library: the
// status of a value against the limits that bound its yellow and red range.
using System;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus
{
	public abstract class ValueStatusProviderBase
	{
		public abstract MeasuredValueStatus GetStatus( double? value );
	}

	/// <summary>For characteristics without limits: every status is unknown.</summary>
	public sealed class NoLimitsValueStatusProvider : ValueStatusProviderBase
	{
		public override MeasuredValueStatus GetStatus( double? value ) => MeasuredValueStatus.Unknown;
	}

	/// <summary>
	/// Red beyond the red limit, yellow beyond the yellow one, green otherwise (a value on a limit
	/// is inside it); unknown without a value.
	/// </summary>
	public sealed class LimitBasedValueStatusProvider : ValueStatusProviderBase
	{
		public LimitBasedValueStatusProvider( Tolerance yellowLimit, Tolerance redLimit )
		{
			YellowLimit = yellowLimit ?? Tolerance.Unbounded;
			RedLimit = redLimit ?? Tolerance.Unbounded;
		}

		public Tolerance YellowLimit { get; }
		public Tolerance RedLimit { get; }

		public override MeasuredValueStatus GetStatus( double? value ) => GetStatus( value, out _ );

		/// <summary>As <see cref="GetStatus(double?)"/>, naming the limit the value broke (unbounded: none).</summary>
		public MeasuredValueStatus GetStatus( double? value, out Tolerance usedLimit )
		{
			usedLimit = Tolerance.Unbounded;
			if( value == null )
				return MeasuredValueStatus.Unknown;

			if( IsOutside( value.Value, RedLimit ) )
			{
				usedLimit = RedLimit;
				return MeasuredValueStatus.Red;
			}

			if( IsOutside( value.Value, YellowLimit ) )
			{
				usedLimit = YellowLimit;
				return MeasuredValueStatus.Yellow;
			}

			return MeasuredValueStatus.Green;
		}

		private static bool IsOutside( double value, Tolerance limit ) => value < limit.LowerTol || value > limit.UpperTol;
	}

	/// <summary>
	/// Judges the values of one characteristic: limit based where its attributes give a yellow or a
	/// red limit, otherwise without a status.
	/// </summary>
	public sealed class ValueStatusProvider
	{
		public ValueStatusProvider( IAttributeValueProvider attributes, ICatalogEntryValueProvider catalogEntries, ToleranceLimitsConfiguration configuration )
		{
			if( attributes == null ) throw new ArgumentNullException( nameof( attributes ) );
			if( catalogEntries == null ) throw new ArgumentNullException( nameof( catalogEntries ) );
			if( configuration == null ) throw new ArgumentNullException( nameof( configuration ) );

			var limits = new LimitProvider( attributes );
			var yellow = limits.GetLimit( configuration.GetLimits( configuration.YellowRangeLimit ), configuration.ToleranceUsageMode );
			var red = limits.GetLimit( configuration.GetLimits( configuration.RedRangeLimit ), configuration.ToleranceUsageMode );
			ActiveValueStatusProvider = yellow == Tolerance.Unbounded && red == Tolerance.Unbounded
				? new NoLimitsValueStatusProvider()
				: new LimitBasedValueStatusProvider( yellow, red );
		}

		public ValueStatusProviderBase ActiveValueStatusProvider { get; }

		public MeasuredValueStatus GetStatus( double? value ) => ActiveValueStatusProvider.GetStatus( value );
	}
}
