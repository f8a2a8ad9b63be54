/*
 * Assigns a notification to an inbox group, returning the group's ID together with its priority.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups {
	public interface IGroupClassifier {
		GroupIdWithPriority GetGroupIdWithPriority( Notification notification );
	}
}
