/*
 * Fixed group ids that DateGroupClassifier returns for its relative date groups. Earlier-year
 * groups use the year's digits instead, so their ids never match these phrases.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
    public class WellKnownDateGroupIds
    {
        public const string InTheFuture = "in the future";
        public const string Today = "today";
        public const string Yesterday = "yesterday";
        public const string ThisWeek = "this week";
        public const string LastWeek = "last week";
        public const string TwoWeeksAgo = "two weeks ago";
        public const string ThreeWeeksAgo = "three weeks ago";
        public const string ThisMonth = "this month";
        public const string LastMonth = "last month";
        public const string ThisYear = "this year";

    }
}
