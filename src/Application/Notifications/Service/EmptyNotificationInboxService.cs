namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox;
	using static Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.InboxIndex;

	public sealed class EmptyNotificationInboxService : INotificationInboxService, IDisposable
	{
		#region IDisposable

		public void Dispose()
		{
		}

		#endregion

		#region INotificationInboxService

		/// <summary>
		/// Built once per instance, with its reference date taken from the clock at construction
		/// and never updated afterwards.
		/// </summary>
		public IndexedNotificationInbox Inbox { get; } = IndexedNotificationInbox.Empty.WithReferenceDate( DateTimeOffset.Now );

		/// <summary>
		/// Handlers passed to add are discarded, so subscribers are never called, and nothing here
		/// raises the event.
		/// </summary>
		public event EventHandler< EventArgs > NotificationsChanged
		{
			add { }
			remove { }
		}

		public bool IsEditable()
		{
			return false;
		}

		public async Task ReadAsync( CancellationToken cancellationToken )
		{
			await Task.CompletedTask;
		}

		public async Task WriteAsync( CancellationToken cancellationToken )
		{
			await Task.CompletedTask;
		}

		public void RequestCustomIndex( object accessToken, Criteria indexCriteria )
		{
		}

		public void RemoveCustomIndexIfItExists( object accessToken )
		{
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Returns false for any ID, since there is no notification to update.
		/// </summary>
		public bool SetReadState( Guid notificationID, NotificationService.ReadState readState )
		{
			return false;
		}

		public bool SetMarkState( Guid notificationID, NotificationService.MarkState markState )
		{
			return false;
		}

		public bool Delete( IEnumerable< Guid > notificationIDs )
		{
			return false;
		}

		#endregion
	}
}
