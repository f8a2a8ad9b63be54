// Stand-in replacement for the notification merger of the outside common domain library.
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Merger
{
	public interface INotificationMerger
	{
		/// <summary>
		/// Three-way merge of a notification: the server copy the local copy was based on, the new
		/// server copy (null when the server deleted it) and the local copy (null when deleted
		/// locally). Returns the new local copy, or null for none.
		/// </summary>
		Notification MergeNotifications( Notification serverNotification1, Notification serverNotification2, Notification localNotification );
	}

	/// <summary>
	/// Keeps the local read and mark edits and local deletions the server has not seen, and follows
	/// the server's changes and deletions otherwise. When the result equals the local copy, the
	/// local instance itself is returned.
	/// </summary>
	public class NotificationMerger : INotificationMerger
	{
		private readonly INotificationComparer _Comparer;
		private readonly NotificationPropertyComparer _PropertyComparer;

		public NotificationMerger( INotificationComparer comparer, NotificationPropertyComparer propertyComparer )
		{
			_Comparer = comparer ?? NotificationComparer.Instance;
			_PropertyComparer = propertyComparer ?? NotificationPropertyComparer.Default;
		}

		public Notification MergeNotifications( Notification serverNotification1, Notification serverNotification2, Notification localNotification )
		{
			// Deleted on the server: a copy that was known there goes; one that only exists
			// locally stays.
			if( serverNotification2 == null )
				return serverNotification1 == null ? localNotification : null;

			if( localNotification == null )
				// A local deletion of a known notification stays pending; an unknown one is new.
				return serverNotification1 == null ? serverNotification2 : null;

			var merged = serverNotification2;

			if( serverNotification1 != null )
			{
				var readState = localNotification.ReadState != serverNotification1.ReadState ? localNotification.ReadState : serverNotification2.ReadState;
				var markState = localNotification.MarkState != serverNotification1.MarkState ? localNotification.MarkState : serverNotification2.MarkState;

				if( readState != merged.ReadState || markState != merged.MarkState )
				{
					merged = new NotificationBuilder( serverNotification2 )
					{
						ReadState = readState,
						MarkState = markState,
						ChangeState = NotificationChangeState.Modified
					}.ToNotification();
				}
			}

			if( _Comparer.Equals( merged, localNotification ) &&
				merged.Properties.SequenceEqual( localNotification.Properties, _PropertyComparer ) )
				return localNotification;

			return merged;
		}
	}
}
