// Stand-in replacement for the notification domain of the outside common domain library:
// the immutable notification, its builder and its properties.
// The classes are partial so that members other callers need can be added in files of their own.
using System;
using System.Collections.Immutable;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications
{
	/// <summary>
	/// Whether a notification copy carries a local state edit.
	/// </summary>
	public enum NotificationChangeState
	{
		Unchanged,
		Modified
	}

	public sealed partial class Notification
	{
		internal Notification( NotificationBuilder builder )
		{
			Uuid = builder.Uuid;
			Created = builder.Created;
			SyncTimestamp = builder.SyncTimestamp;
			AlarmRuleUuid = builder.AlarmRuleUuid;
			Type = builder.Type;
			Subject = builder.Subject;
			Message = builder.Message;
			Source = builder.Source;
			Priority = builder.Priority;
			ReadState = builder.ReadState;
			MarkState = builder.MarkState;
			ChangeState = builder.ChangeState;
			Properties = builder.Properties ?? ImmutableList<NotificationProperty>.Empty;
			PartUuids = builder.PartUuids ?? ImmutableList<Guid>.Empty;
			MeasurementUuids = builder.MeasurementUuids ?? ImmutableList<Guid>.Empty;
			CharacteristicUuids = builder.CharacteristicUuids ?? ImmutableList<Guid>.Empty;
		}

		public Guid Uuid { get; }
		public DateTimeOffset Created { get; }
		public DateTimeOffset SyncTimestamp { get; }
		public Guid? AlarmRuleUuid { get; }
		public string Type { get; }
		public string Subject { get; }
		public string Message { get; }
		public string Source { get; }
		public global::AlarmService.Priority Priority { get; }
		public global::NotificationService.ReadState ReadState { get; }
		public global::NotificationService.MarkState MarkState { get; }
		public NotificationChangeState ChangeState { get; }
		public ImmutableList<NotificationProperty> Properties { get; }
		public ImmutableList<Guid> PartUuids { get; }
		public ImmutableList<Guid> MeasurementUuids { get; }
		public ImmutableList<Guid> CharacteristicUuids { get; }

		public NotificationBuilder ToBuilder()
		{
			return new NotificationBuilder( this );
		}

		/// <summary>
		/// A copy with the given read state, marked as locally modified; the same instance when the
		/// state is unchanged.
		/// </summary>
		public Notification WithReadState( global::NotificationService.ReadState readState )
		{
			if( readState == ReadState )
				return this;

			return new NotificationBuilder( this ) { ReadState = readState, ChangeState = NotificationChangeState.Modified }.ToNotification();
		}

		public Notification WithMarkState( global::NotificationService.MarkState markState )
		{
			if( markState == MarkState )
				return this;

			return new NotificationBuilder( this ) { MarkState = markState, ChangeState = NotificationChangeState.Modified }.ToNotification();
		}

		public override string ToString()
		{
			return $"Notification {Uuid} '{Subject}' created {Created:o}";
		}
	}

	public sealed partial class NotificationBuilder
	{
		public NotificationBuilder()
		{
		}

		public NotificationBuilder( Notification notification )
		{
			if( notification == null )
				throw new ArgumentNullException( nameof( notification ) );

			Uuid = notification.Uuid;
			Created = notification.Created;
			SyncTimestamp = notification.SyncTimestamp;
			AlarmRuleUuid = notification.AlarmRuleUuid;
			Type = notification.Type;
			Subject = notification.Subject;
			Message = notification.Message;
			Source = notification.Source;
			Priority = notification.Priority;
			ReadState = notification.ReadState;
			MarkState = notification.MarkState;
			ChangeState = notification.ChangeState;
			Properties = notification.Properties;
			PartUuids = notification.PartUuids;
			MeasurementUuids = notification.MeasurementUuids;
			CharacteristicUuids = notification.CharacteristicUuids;
		}

		public Guid Uuid { get; set; }
		public DateTimeOffset Created { get; set; }
		public DateTimeOffset SyncTimestamp { get; set; }
		public Guid? AlarmRuleUuid { get; set; }
		public string Type { get; set; }
		public string Subject { get; set; }
		public string Message { get; set; }
		public string Source { get; set; }
		public global::AlarmService.Priority Priority { get; set; }
		public global::NotificationService.ReadState ReadState { get; set; }
		public global::NotificationService.MarkState MarkState { get; set; }
		public NotificationChangeState ChangeState { get; set; }
		public ImmutableList<NotificationProperty> Properties { get; set; } = ImmutableList<NotificationProperty>.Empty;
		public ImmutableList<Guid> PartUuids { get; set; } = ImmutableList<Guid>.Empty;
		public ImmutableList<Guid> MeasurementUuids { get; set; } = ImmutableList<Guid>.Empty;
		public ImmutableList<Guid> CharacteristicUuids { get; set; } = ImmutableList<Guid>.Empty;

		public Notification ToNotification()
		{
			return new Notification( this );
		}
	}

	/// <summary>
	/// A key with a typed value; the data type follows from the value's type.
	/// </summary>
	public sealed partial class NotificationProperty
	{
		public NotificationProperty( string key, object value )
		{
			Key = key;
			Value = value;
			DataType = GetDataType( value );
		}

		public string Key { get; }
		public object Value { get; }
		public global::NotificationService.NotificationPropertyDataType DataType { get; }

		private static global::NotificationService.NotificationPropertyDataType GetDataType( object value )
		{
			switch( value )
			{
				case null:
				case string _:
					return global::NotificationService.NotificationPropertyDataType.String;
				case int _:
					return global::NotificationService.NotificationPropertyDataType.Int;
				case double _:
					return global::NotificationService.NotificationPropertyDataType.Double;
				case bool _:
					return global::NotificationService.NotificationPropertyDataType.Bool;
				case DateTimeOffset _:
				case System.DateTime _:
					return global::NotificationService.NotificationPropertyDataType.DateTime;
				default:
					throw new ArgumentException( $"Unsupported notification property value type {value.GetType()}.", nameof( value ) );
			}
		}

		public override string ToString()
		{
			return $"{Key} = {Value} ({DataType})";
		}
	}
}
