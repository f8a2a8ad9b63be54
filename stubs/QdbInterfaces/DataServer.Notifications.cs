// Stand-in replacement for the data server's notification service: notifications newest first,
// paged, with each user's read/mark state and deletions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using NotificationService;

namespace QdbInterfaces
{
	public sealed partial class DataServer
	{
		/// <summary>The most uuids one delete request may carry.</summary>
		public const int MaxNotificationDeleteBatch = 50;

		private readonly Dictionary<Guid, NotificationGetViewModel> _Notifications = new Dictionary<Guid, NotificationGetViewModel>();
		private readonly Dictionary<(string User, Guid Uuid), NotificationPutViewModel> _NotificationStates = new Dictionary<(string, Guid), NotificationPutViewModel>();
		private readonly HashSet<(string User, Guid Uuid)> _DeletedNotifications = new HashSet<(string, Guid)>();

		/// <summary>Stores a notification; its read and mark flags are the state of every user who set none.</summary>
		public void AddNotification( NotificationGetViewModel notification )
		{
			lock( _Lock )
				_Notifications[ notification.Uuid ] = Copy( notification, new NotificationPutViewModel { IsRead = notification.IsRead, IsMarked = notification.IsMarked } );
		}

		internal NotificationGetViewModel[] GetNotifications( string user, IEnumerable<Guid> uuids, NotificationsPageKey pageKey )
		{
			lock( _Lock )
			{
				IEnumerable<NotificationGetViewModel> ordered = _Notifications.Values.OrderByDescending( n => n.Created ).ThenByDescending( n => n.Uuid );
				if( pageKey?.AfterUuid is Guid afterUuid )
				{
					if( !_Notifications.ContainsKey( afterUuid ) )
						throw new HttpRequestException( $"There is no notification '{afterUuid}' to start a page after." );
					ordered = ordered.SkipWhile( n => n.Uuid != afterUuid ).Skip( 1 );
				}

				var filter = uuids == null ? null : new HashSet<Guid>( uuids );
				var visible = ordered.Where( n => !_DeletedNotifications.Contains( ( user, n.Uuid ) ) && ( filter == null || filter.Contains( n.Uuid ) ) );
				if( pageKey?.Limit is uint limit )
					visible = visible.Take( (int)limit );
				return visible.Select( n => ForUser( user, n ) ).ToArray();
			}
		}

		internal NotificationGetViewModel GetNotification( string user, Guid uuid )
		{
			lock( _Lock )
			{
				return _Notifications.TryGetValue( uuid, out var notification ) && !_DeletedNotifications.Contains( ( user, uuid ) )
					? ForUser( user, notification )
					: throw new HttpRequestException( $"There is no notification '{uuid}'." );
			}
		}

		internal void SetNotificationState( string user, Guid uuid, NotificationPutViewModel state )
		{
			lock( _Lock )
			{
				if( !_Notifications.ContainsKey( uuid ) || _DeletedNotifications.Contains( ( user, uuid ) ) )
					throw new HttpRequestException( $"There is no notification '{uuid}'." );
				_NotificationStates[ ( user, uuid ) ] = new NotificationPutViewModel { IsRead = state.IsRead, IsMarked = state.IsMarked };
			}
		}

		internal void DeleteNotifications( string user, IEnumerable<Guid> uuids )
		{
			var batch = uuids.ToArray();
			if( batch.Length > MaxNotificationDeleteBatch )
				throw new HttpRequestException( $"A delete request may carry at most {MaxNotificationDeleteBatch} uuids, not {batch.Length}." );

			lock( _Lock )
			{
				foreach( var uuid in batch.Where( _Notifications.ContainsKey ) )
					_DeletedNotifications.Add( ( user, uuid ) );
			}
		}

		private NotificationGetViewModel ForUser( string user, NotificationGetViewModel notification )
		{
			return Copy( notification, _NotificationStates.TryGetValue( ( user, notification.Uuid ), out var state ) ? state : null );
		}

		private static NotificationGetViewModel Copy( NotificationGetViewModel n, NotificationPutViewModel state )
		{
			return new NotificationGetViewModel
			{
				Uuid = n.Uuid, Created = n.Created, SyncTimestamp = n.SyncTimestamp, AlarmRuleUuid = n.AlarmRuleUuid,
				Type = n.Type, Subject = n.Subject, Message = n.Message, Source = n.Source, Priority = n.Priority,
				IsRead = state?.IsRead ?? n.IsRead, IsMarked = state?.IsMarked ?? n.IsMarked,
				Properties = ( n.Properties ?? Array.Empty<NotificationPropertyGetViewModel>() )
					.Select( p => new NotificationPropertyGetViewModel { Key = p.Key, DataType = p.DataType, Value = p.Value } ).ToArray(),
				PartUuids = n.PartUuids?.ToArray() ?? Array.Empty<Guid>(),
				MeasurementUuids = n.MeasurementUuids?.ToArray() ?? Array.Empty<Guid>(),
				CharacteristicUuids = n.CharacteristicUuids?.ToArray() ?? Array.Empty<Guid>()
			};
		}
	}
}
