/*
 * Filters an inbox may apply: none, only unread, or only marked.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox {
	public enum NotificationFilterCriterion {
		None,
		Unread,
		Marked
	}
}
