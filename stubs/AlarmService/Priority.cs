// Stand-in replacement for the alarm priority enum of the outside alarm service client library.
namespace AlarmService
{
	/// <summary>
	/// The first four values are numbered 0 to 3, as SampleNotificationRepository casts them.
	/// </summary>
	public enum Priority
	{
		Info,
		Low,
		Medium,
		High,
		Acknowledge,
		A1
	}
}
