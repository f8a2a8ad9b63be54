/*
 * Declares an inbox over notifications that can be read and written asynchronously, indexed, and
 * edited by ID, raising an event when notifications change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox;
using static Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.InboxIndex;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service {
  /// <summary>
  /// Serviceclass designed to provide means to modify notifications inside the specific notification repository and an indexed inbox.
  /// </summary>
	public interface INotificationInboxService : IDisposable {
		event EventHandler<EventArgs> NotificationsChanged;
		IndexedNotificationInbox Inbox { get; }
		Task ReadAsync( CancellationToken cancellationToken );
		Task WriteAsync( CancellationToken cancellationToken );
		/// <summary>
		/// The access token identifies the requester's custom index, so passing the same token
		/// later removes it.
		/// </summary>
		void RequestCustomIndex( object accessToken, Criteria indexCriteria );
		void RemoveCustomIndexIfItExists( object accessToken );
		void Reset();
		/// <summary>
		/// Callers can ask this before using the edit methods below.
		/// </summary>
		bool IsEditable();
		bool SetReadState( Guid notificationID, NotificationService.ReadState readState );
		bool SetMarkState( Guid notificationID, NotificationService.MarkState markState );
		/// <summary>
		/// Takes a batch of IDs, unlike the per-notification state setters.
		/// </summary>
		bool Delete( IEnumerable<Guid> notificationIDs );
	}
}
