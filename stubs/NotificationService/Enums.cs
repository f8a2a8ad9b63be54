// Stand-in replacement for the notification state enums of the outside notification service client library.
namespace NotificationService
{
	/// <summary>
	/// Unseen and Unread are two names for one state: not yet read.
	/// </summary>
	public enum ReadState
	{
		Unread,
		Unseen = Unread,
		Read
	}

	/// <summary>
	/// None and Unmarked are two names for one state: not marked.
	/// </summary>
	public enum MarkState
	{
		None,
		Unmarked = None,
		Marked
	}

	public enum NotificationPropertyDataType
	{
		String,
		Int,
		Double,
		DateTime,
		Bool
	}
}
