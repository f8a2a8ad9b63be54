// Stand-in replacement for the transfer models of the outside notification service client.
using System;

namespace NotificationService
{
	public sealed class NotificationGetViewModel
	{
		public Guid Uuid { get; set; }
		public DateTimeOffset Created { get; set; }
		public DateTimeOffset SyncTimestamp { get; set; }
		public Guid? AlarmRuleUuid { get; set; }
		public string Type { get; set; }
		public string Subject { get; set; }
		public string Message { get; set; }
		public string Source { get; set; }
		public string Priority { get; set; }
		public bool IsRead { get; set; }
		public bool IsMarked { get; set; }
		public NotificationPropertyGetViewModel[] Properties { get; set; }
		public Guid[] PartUuids { get; set; }
		public Guid[] MeasurementUuids { get; set; }
		public Guid[] CharacteristicUuids { get; set; }
	}

	public sealed class NotificationPropertyGetViewModel
	{
		public string Key { get; set; }
		public string DataType { get; set; }
		public object Value { get; set; }
	}

	/// <summary>The user's state of a notification, the only part a client may change.</summary>
	public sealed class NotificationPutViewModel
	{
		public bool IsRead { get; set; }
		public bool IsMarked { get; set; }
	}

	/// <summary>A page of notifications: those after <see cref="AfterUuid"/> (from the newest where null), at most <see cref="Limit"/> (all where null).</summary>
	public sealed class NotificationsPageKey
	{
		public NotificationsPageKey( Guid? afterUuid, uint? limit )
		{
			AfterUuid = afterUuid;
			Limit = limit;
		}

		public Guid? AfterUuid { get; }
		public uint? Limit { get; }
	}
}
