/*
 * Ways to sort inbox groups; the type converter attribute lets the names be shown localized.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox {
	[TypeConverter( typeof(LocalizableEnumConverter) )]
	public enum NotificationGroupSortCriterion {
		Date,
		Source,
		Priority
	}
}
