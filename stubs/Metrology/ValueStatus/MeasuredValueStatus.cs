// Stand-in replacement for the value status types of the outside metrology library.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus
{
	/// <summary>
	/// Status of a measured value against its limits: unknown when there are no limits, green
	/// inside, yellow in the warning band, red outside the tolerance.
	/// </summary>
	public enum MeasuredValueStatus
	{
		Unknown,
		Green,
		Yellow,
		Red
	}
}
