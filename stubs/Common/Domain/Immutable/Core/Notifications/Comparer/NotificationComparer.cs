// Stand-in replacement for the notification comparers of the outside common domain library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer
{
	/// <summary>
	/// Decides whether two copies of a notification are the same; an inbox entry whose server and
	/// local copies differ has local changes.
	/// </summary>
	public interface INotificationComparer : IEqualityComparer<Notification>
	{
	}

	/// <summary>
	/// Compares every field of two notifications, properties by <see cref="NotificationPropertyComparer.Default"/>.
	/// The local change marker is bookkeeping and not compared; the sync timestamp is compared only
	/// with a local timestamp comparer.
	/// </summary>
	public class NotificationComparer : INotificationComparer
	{
		public static readonly NotificationComparer Instance = new NotificationComparer( null );

		private readonly IEqualityComparer<DateTimeOffset> _LocalTimestampComparer;

		public NotificationComparer( IEqualityComparer<DateTimeOffset> localTimestampComparer )
		{
			_LocalTimestampComparer = localTimestampComparer;
		}

		public bool Equals( Notification x, Notification y )
		{
			if( ReferenceEquals( x, y ) )
				return true;

			if( x == null || y == null )
				return false;

			return x.Uuid == y.Uuid &&
					x.Created == y.Created &&
					( _LocalTimestampComparer == null || _LocalTimestampComparer.Equals( x.SyncTimestamp, y.SyncTimestamp ) ) &&
					x.AlarmRuleUuid == y.AlarmRuleUuid &&
					string.Equals( x.Type, y.Type, StringComparison.Ordinal ) &&
					string.Equals( x.Subject, y.Subject, StringComparison.Ordinal ) &&
					string.Equals( x.Message, y.Message, StringComparison.Ordinal ) &&
					string.Equals( x.Source, y.Source, StringComparison.Ordinal ) &&
					x.Priority == y.Priority &&
					x.ReadState == y.ReadState &&
					x.MarkState == y.MarkState &&
					x.Properties.SequenceEqual( y.Properties, NotificationPropertyComparer.Default ) &&
					x.PartUuids.SequenceEqual( y.PartUuids ) &&
					x.MeasurementUuids.SequenceEqual( y.MeasurementUuids ) &&
					x.CharacteristicUuids.SequenceEqual( y.CharacteristicUuids );
		}

		public int GetHashCode( Notification obj )
		{
			if( obj == null )
				return 0;

			return HashCode.Combine( obj.Uuid, obj.Created, obj.ReadState, obj.MarkState, obj.Subject );
		}

		public static readonly NotificationComparer Default = Instance;
	}

	/// <summary>
	/// Properties are equal when key (ordinal), data type and value are.
	/// </summary>
	public class NotificationPropertyComparer : IEqualityComparer<NotificationProperty>
	{
		public static readonly NotificationPropertyComparer Default = new NotificationPropertyComparer();

		public bool Equals( NotificationProperty x, NotificationProperty y )
		{
			if( ReferenceEquals( x, y ) )
				return true;

			if( x == null || y == null )
				return false;

			return string.Equals( x.Key, y.Key, StringComparison.Ordinal ) &&
					x.DataType == y.DataType &&
					Equals( x.Value, y.Value );
		}

		public int GetHashCode( NotificationProperty obj )
		{
			return obj == null ? 0 : HashCode.Combine( obj.Key, obj.DataType, obj.Value );
		}
	}
}
