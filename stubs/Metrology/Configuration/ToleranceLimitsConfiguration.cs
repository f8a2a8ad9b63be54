// Stand-in replacement for the tolerance limits settings of the outside metrology library, as
// stored in the settings file ToleranceLimits.settings.
using System.Linq;
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	/// <summary>
	/// One limit kind of a range. An auto limit is derived from the tolerance at the given usage in
	/// percent; any other limit is read from the limit kind's own attributes.
	/// </summary>
	public sealed class ToleranceLimits
	{
		public ToleranceLimits( WellKnownToleranceLimits wellKnownLimitKey, int order )
		{
			WellKnownLimitKey = wellKnownLimitKey;
			Order = order;
		}

		public WellKnownToleranceLimits WellKnownLimitKey { get; }
		public int Order { get; }
		public bool AutoLimit { get; set; }
		public double AutoLimitToleranceUsage { get; set; } = 100.0;
		public string CustomName { get; set; }
	}

	/// <summary>
	/// The warning, control, tolerance and scrap limits, the limit kinds that bound the yellow and
	/// the red range, and the limit usage rule.
	/// </summary>
	public sealed class ToleranceLimitsConfiguration
	{
		public ToleranceLimitsConfiguration( ToleranceLimits warningLimits, ToleranceLimits controlLimits, ToleranceLimits toleranceLimits, ToleranceLimits scrapLimits )
		{
			WarningLimits = warningLimits;
			ControlLimits = controlLimits;
			ToleranceLimits = toleranceLimits;
			ScrapLimits = scrapLimits;
		}

		public ToleranceLimits WarningLimits { get; }
		public ToleranceLimits ControlLimits { get; }
		public ToleranceLimits ToleranceLimits { get; }
		public ToleranceLimits ScrapLimits { get; }
		public WellKnownToleranceLimits YellowRangeLimit { get; set; } = WellKnownToleranceLimits.Warning;
		public WellKnownToleranceLimits RedRangeLimit { get; set; } = WellKnownToleranceLimits.Tolerance;
		public ToleranceUsageCalculationRule ToleranceUsageMode { get; set; }

		/// <summary>The limits of a kind; a kind no range uses is read from its own attributes.</summary>
		public ToleranceLimits GetLimits( WellKnownToleranceLimits limitKind ) =>
			new[] { ToleranceLimits, WarningLimits, ControlLimits, ScrapLimits }.FirstOrDefault( l => l != null && l.WellKnownLimitKey == limitKind )
			?? new ToleranceLimits( limitKind, int.MaxValue );
	}
}
