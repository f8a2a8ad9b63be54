using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
	/// <summary>
	/// Represents values that are associated with a notification.
	/// </summary>
	public sealed class InboxEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InboxEntry"/> class.
		/// </summary>
		/// <param name="uuid">The uuid identifying the associated notification.</param>
		/// <param name="serverNotification">The <see cref="Notification"/> reflecting the notification's state on the server.</param>
		/// <param name="localNotification">The <see cref="Notification"/> that may or may not differ from serverNotification and is used by the application.</param>
		/// <param name="comparer">A <see cref="INotificationComparer"/> or null to use the default comparer.</param>
		public InboxEntry(Guid uuid, Notification serverNotification, Notification localNotification, INotificationComparer comparer = null)
		{
			// A null comparer falls back to the shared default instance, so every entry always
			// holds a non-null comparer that the With methods can pass along.
			_Comparer = comparer ?? NotificationComparer.Instance;

			Uuid = uuid;
			ServerNotification = serverNotification;
			LocalNotification = localNotification;

			// Both checks run before the change state is computed, so an entry whose notifications
			// carry another uuid is never built at all.
			CheckServerNotification();
			CheckLocalNotification();

			// The entry is immutable, so the change flag is fixed here once and never recomputed.
			// Every With method builds a new entry, which computes it again.
			UpdateChangeState();
		}

		readonly INotificationComparer _Comparer;

		/// <summary>
		/// Gets the notification's uuid.
		/// </summary>
		public Guid Uuid { get; }

		/// <summary>
		/// Gets the <see cref="Notification"/> reflecting the notification's state on the server.
		/// </summary>
		public Notification ServerNotification { get; }

		/// <summary>
		/// Gets the <see cref="Notification"/> that may or may not differ from <see cref="ServerNotification"/> and is used by the application.
		/// </summary>
		public Notification LocalNotification { get; }

		/// <summary>
		/// Gets a value indicating whether there have been local changes that have not been committed to the server.
		/// </summary>
		public bool HasChanges { get; private set; }

		void UpdateChangeState()
		{
			// The flag is only ever set, never cleared. It stays false when the comparer finds
			// both sides equal, and that includes the case where both are null if the comparer
			// treats them as equal.
			if (!_Comparer.Equals(ServerNotification, LocalNotification))
				HasChanges = true;
		}

		void CheckServerNotification()
		{
			// A null server notification is allowed. It stands for a notification that exists only
			// locally, and only a non-null one must match the entry's uuid.
			if (ServerNotification != null && ServerNotification.Uuid != Uuid)
				throw new InvalidOperationException("Specified server notification has diverging uuid.");
		}

		void CheckLocalNotification()
		{
			// A null local notification is allowed as well, and only a non-null one is checked
			// against the uuid.
			if (LocalNotification != null && LocalNotification.Uuid != Uuid)
				throw new InvalidOperationException("Specified local notification has diverging uuid.");
		}

		/// <summary>
		/// Gets an <see cref="InboxEntry"/> with a different <see cref="ServerNotification"/>.
		/// </summary>
		/// <param name="serverNotification">The <see cref="Notification"/> reflecting the notification's state on the server.</param>
		public InboxEntry WithServerNotification(Notification serverNotification)
		{
			// This is a reference comparison, not a comparer check, so passing an equal but
			// distinct instance still builds a new entry and recomputes the change flag.
			if (ServerNotification != serverNotification)
				return new InboxEntry(Uuid, serverNotification, LocalNotification, _Comparer);

			return this;
		}

		/// <summary>
		/// Gets an <see cref="InboxEntry"/> with a different <see cref="LocalNotification"/>.
		/// </summary>
		/// <param name="localNotification">The <see cref="Notification"/> that may or may not differ from <see cref="ServerNotification"/> and is used by the application.</param>
		public InboxEntry WithLocalNotification(Notification localNotification)
		{
			if (LocalNotification != localNotification)
				return new InboxEntry(Uuid, ServerNotification, localNotification, _Comparer);

			return this;
		}

		/// <summary>
		/// Gets an <see cref="InboxEntry"/> with a different <see cref="ServerNotification"/> and <see cref="LocalNotification"/>.
		/// </summary>
		/// <param name="serverNotification">The <see cref="Notification"/> reflecting the notification's state on the server.</param>
		/// <param name="localNotification">The <see cref="Notification"/> that may or may not differ from serverNotification and is used by the application.</param>
		public InboxEntry WithNotifications(Notification serverNotification, Notification localNotification)
		{
			// Returning the same instance when both references match lets callers test for
			// "nothing changed" by reference equality.
			if (serverNotification == ServerNotification &&
				localNotification == LocalNotification)
				return this;

			return new InboxEntry(Uuid, serverNotification, localNotification, _Comparer);
		}

		/// <summary>
		/// Gets an <see cref="InboxEntry"/> with a different <see cref="INotificationComparer"/>.
		/// </summary>
		/// <param name="comparer">A <see cref="INotificationComparer"/>.</param>
		public InboxEntry WithComparer(INotificationComparer comparer)
		{
			// Unlike the constructor, this method does not fall back to the default, because an
			// explicit comparer is required here.
			if (comparer == null)
				throw new ArgumentNullException(nameof(comparer));

			if (_Comparer != comparer)
				return new InboxEntry(Uuid, ServerNotification, LocalNotification, comparer);

			return this;
		}
	}
}
