// Stand-in replacement for the limit usage calculation rule of the outside metrology library.
namespace Zenlelio.WELVIREL.PiWeb.Metrology
{
	/// <summary>
	/// The point a limit usage is measured from: the middle of the limit, or the nominal value
	/// (the middle where there is none).
	/// </summary>
	public enum ToleranceUsageCalculationRule
	{
		MiddleOfTolerance,
		NominalValue
	}
}
