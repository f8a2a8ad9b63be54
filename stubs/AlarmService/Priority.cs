// Stand-in replacement for the alarm priority enum of the outside alarm service client library.
namespace AlarmService
{
	/// <summary>
	/// Four priorities, numbered 0 to 3 as the callers cast them. A1 is a second name for High and
	/// Info a second name for Low.
	/// </summary>
	public enum Priority
	{
		High,
		A1 = High,
		Acknowledge,
		Medium,
		Low,
		Info = Low
	}
}
