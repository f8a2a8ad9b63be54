/*
 * Puts a notification into a relative date group, such as today, last week or an earlier year,
 * measured against a reference date fixed at construction. The checks run from newest to oldest
 * and the first match wins. Each group's priority drops as the group gets older, so newer groups
 * rank higher.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
    public class DateGroupClassifier : IGroupClassifier
    {
        public const int PriorityFuture = int.MaxValue;
        public const int PriorityToday = int.MaxValue - 1;
        public const int PriorityYesterday = int.MaxValue - 2;
        public const int PriorityThisWeek = int.MaxValue - 3;
        public const int PriorityLastWeek = int.MaxValue - 4;
        public const int PriorityTwoWeeksAgo = int.MaxValue - 5;
        public const int PriorityThreeWeeksAgo = int.MaxValue - 6;
        public const int PriorityThisMonth = int.MaxValue - 7;
        public const int PriorityLastMonth = int.MaxValue - 8;
        public const int PriorityThisYear = int.MaxValue - 9;

        private readonly DateTime _ReferenceDate;

        public DateGroupClassifier(DateTimeOffset referenceDate)
        {
            // Only the local calendar date is kept, and each notification's Created is also taken
            // as a local date, so the grouping follows the machine's time zone.
            _ReferenceDate = referenceDate.LocalDateTime.Date;
        }

        public GroupIdWithPriority GetGroupIdWithPriority(Notification notification)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            var notificationDate = notification.Created.LocalDateTime.Date;

            // Both values are midnights, so Days counts whole calendar days: a reference on the
            // 10th and a notification on the 8th give 2.
            var daysDifference = _ReferenceDate - notificationDate;
            if (daysDifference.Days < 0)
                return new GroupIdWithPriority(WellKnownDateGroupIds.InTheFuture, PriorityFuture);

            if (daysDifference.Days == 0)
                return new GroupIdWithPriority(WellKnownDateGroupIds.Today, PriorityToday);

            if (daysDifference.Days == 1)
                return new GroupIdWithPriority(WellKnownDateGroupIds.Yesterday, PriorityYesterday);

            // Week groups count whole weeks back from the start of the reference week, and today
            // and yesterday are checked first, so they win even inside the week.
            var firstDayOfWeek = DateTimeTools.GetFirstDayOfWeek(_ReferenceDate);
            if (notificationDate >= firstDayOfWeek)
                return new GroupIdWithPriority(WellKnownDateGroupIds.ThisWeek, PriorityThisWeek);

            if (notificationDate >= firstDayOfWeek - TimeSpan.FromDays(7))
                return new GroupIdWithPriority(WellKnownDateGroupIds.LastWeek, PriorityLastWeek);

            if (notificationDate >= firstDayOfWeek - TimeSpan.FromDays(7*2))
                return new GroupIdWithPriority(WellKnownDateGroupIds.TwoWeeksAgo, PriorityTwoWeeksAgo);

            if (notificationDate >= firstDayOfWeek - TimeSpan.FromDays(7*3))
                return new GroupIdWithPriority(WellKnownDateGroupIds.ThreeWeeksAgo, PriorityThreeWeeksAgo);

            // Only dates before the three-weeks-ago window reach this point, so the month groups
            // hold only what the week groups did not take.
            if (notificationDate.Year == _ReferenceDate.Year && notificationDate.Month == _ReferenceDate.Month)
                return new GroupIdWithPriority(WellKnownDateGroupIds.ThisMonth, PriorityThisMonth);

            // AddMonths wraps the year, so a January reference gives December of the previous
            // year.
            var lastMonth = _ReferenceDate.AddMonths(-1);
            if (notificationDate.Year == lastMonth.Year && notificationDate.Month == lastMonth.Month)
                return new GroupIdWithPriority(WellKnownDateGroupIds.LastMonth, PriorityLastMonth);

            if (notificationDate.Year == _ReferenceDate.Year)
                return new GroupIdWithPriority(WellKnownDateGroupIds.ThisYear, PriorityThisYear);

            // The id is the year in invariant digits and the priority is the year itself, far
            // below int.MaxValue - 9, so later years still sort above earlier ones.
            var year = notificationDate.Year;
            return new GroupIdWithPriority(year.ToString(CultureInfo.InvariantCulture), year);
        }
    }
}
