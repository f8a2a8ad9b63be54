/*
 * Singleton classifier that groups notifications by their Source string, using the source itself
 * as the group id.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
    public class SourceGroupClassifier : IGroupClassifier
    {
        public static SourceGroupClassifier Instance = new SourceGroupClassifier();

        private SourceGroupClassifier()
        {
        }

        public GroupIdWithPriority GetGroupIdWithPriority(Notification notification)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            // Every group gets priority 0, so when groups are ordered by priority and then by id,
            // the id comparison alone decides their order.
            return new GroupIdWithPriority(notification.Source, 0);
        }
    }
}
