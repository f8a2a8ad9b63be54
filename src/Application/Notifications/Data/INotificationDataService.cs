/*
 * Declares two contracts: an asynchronous, cancellable read of the data behind a notification, and
 * a reader that pulls named properties, attribute filter conditions or a characteristic name
 * filter out of a notification by key.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data {
	public interface INotificationDataService {
		Task<NotificationData> ReadNotificationDataAsync( Notification notification, CancellationToken cancellationToken );
	}

	public interface INotificationPropertyReader {
		NotificationProperty GetProperty( Notification notification, string propertyKey );
		/// <summary>
		/// Returns a sequence, for a key that can yield several properties.
		/// </summary>
		IEnumerable<NotificationProperty> GetProperties( Notification notification, string propertyKey );

		Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter.AttributeFilterConditions GetAttributeFilterConditions( Notification notification,
			string propertyKey );

		string GetCharacteristicNameFilter( Notification notification,
			string propertyKey );
	}
}
