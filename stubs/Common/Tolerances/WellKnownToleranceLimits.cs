// Stand-in replacement for the well-known tolerance limit kinds of the outside common library;
// their display names are resources of this type (WellKnownToleranceLimits.resx).
namespace Common
{
	public enum WellKnownToleranceLimits
	{
		Min,
		Max,
		Avg
	}
}
