// Stand-in replacement for the abstract inspection plan model contract of the outside inspection plan library.
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>
	/// Marker for an inspection plan model built for one data source session.
	/// </summary>
	public interface IAbstractInspectionPlanModel
	{
	}
}
