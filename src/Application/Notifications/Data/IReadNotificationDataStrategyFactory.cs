/*
 * Picks, per notification, the strategy that reads its data, so callers need not know which
 * reading approach applies.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data {
	public interface IReadNotificationDataStrategyFactory {
		IReadNotificationDataStrategy Create( Notification notification );
	}
}
