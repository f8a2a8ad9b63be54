/*
 * Adapts a notification REST client to the notification repository interface. Reads fetch a page
 * of notifications or a single one and map each to a domain Notification, updates send one
 * user-status request per notification, and deletes go out in batches. Read failures other than a
 * cancelled login are wrapped in NotificationReadException, while the availability check logs the
 * error and returns false instead. Disposing the repository also disposes the client it was given.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using MoreLinq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Repositories;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications
{
	public class WebServiceNotificationRepository : INotificationRepository, IDisposable
	{
		readonly NotificationService.INotificationServiceRestClient _NotificationServiceRestClient;
		static readonly ILog Log = LogManager.GetLogger(typeof(WebServiceNotificationRepository));

		public WebServiceNotificationRepository(NotificationService.INotificationServiceRestClient notificationServiceRestClient)
		{
			// Fails fast at construction so that every later call can use the client without a
			// null check.
			_NotificationServiceRestClient = notificationServiceRestClient ?? throw new ArgumentNullException(nameof(notificationServiceRestClient));
		}

		public event EventHandler<EventArgs> Changed;

		private void RaiseChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public async Task<bool> IsAvailableAsync()
		{
			try
			{
				// The service counts as available when it answers with non-null interface
				// information; any exception counts as unavailable.
				var interfaceInformation = await _NotificationServiceRestClient.GetInterfaceInformation();
				return interfaceInformation != null;
			}
			catch (Exception exception)
			{
				Log.Error("Could not fetch interface information from the notification rest service.", exception);
				return false;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// The client is released only on the disposing path, which the public Dispose takes by
			// passing true.
			if (disposing)
				_NotificationServiceRestClient.Dispose();
		}

		public async Task<ImmutableList<Notification>> GetNotificationsAsync(Guid? afterUuid, uint? limit, CancellationToken cancellationToken)
		{
			try
			{
				var pageKey = new NotificationService.NotificationsPageKey(afterUuid, limit);
				var notifications = await _NotificationServiceRestClient.GetNotifications(null, pageKey, cancellationToken);
				return notifications.Select(n => n.ToNotification()).ToImmutableList();
			}
			catch (LoginCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new NotificationReadException("Error reading notifications from notification rest service", exception);
			}
		}

		public async Task<Notification> GetNotificationAsync(Guid uuid, CancellationToken cancellationToken)
		{
			try
			{
				var notification = await _NotificationServiceRestClient.GetNotification(uuid, cancellationToken);
				return notification.ToNotification();
			}
			catch (LoginCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new NotificationReadException("Error reading notification from notification rest service", exception);
			}
		}

		public async Task UpdateNotificationsAsync(ImmutableList<Notification> notifications, CancellationToken cancellationToken)
		{
			// Requests run one after another; if cancellation stops the loop, the updates already
			// sent stay applied, and client errors propagate unwrapped.
			foreach (Notification notification in notifications)
			{
				cancellationToken.ThrowIfCancellationRequested();
				await _NotificationServiceRestClient.UpdateNotificationUserStatus(notification.Uuid, notification.CreatePutViewModel(), cancellationToken);
			}
		}

		public async Task DeleteNotificationsAsync(System.Collections.Generic.IEnumerable<Guid> notificationUuids, CancellationToken cancellationToken)
		{
			// For example, 120 ids give batches of 50, 50 and 20, which is three requests, while
			// an empty sequence sends none.
			var uuidBatches = notificationUuids.Batch(50);
			foreach (var uuidBatch in uuidBatches)
			{
				cancellationToken.ThrowIfCancellationRequested();
				await _NotificationServiceRestClient.DeleteNotifications(uuidBatch, cancellationToken);
			}
		}

		#region IDisposable

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
