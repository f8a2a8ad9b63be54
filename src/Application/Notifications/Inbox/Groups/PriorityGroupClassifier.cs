/*
 * Singleton classifier that groups notifications by their Priority, using its text form as the
 * group id and its integer value as the group priority.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
    public class PriorityGroupClassifier : IGroupClassifier
    {
        public static PriorityGroupClassifier Instance = new PriorityGroupClassifier();

        private PriorityGroupClassifier()
        {
        }
        public GroupIdWithPriority GetGroupIdWithPriority(Notification notification)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            // Because the priority is the cast value, groups order as the Priority values do.
            return new GroupIdWithPriority(notification.Priority.ToString(), (int)notification.Priority);
        }
    }
}
