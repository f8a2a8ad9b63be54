/*
 * Stores notifications as a JSON array in one file and serves them through
 * INotificationRepository. Both read methods load and deserialize the whole file on each call.
 * Updates and deletes read the file, merge or remove entries by Uuid, then rewrite it newest first
 * under a shared lock. A watcher on the file's directory raises Changed once file activity
 * settles, writes raise it directly, and Dispose stops the watcher.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Repositories;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Watchers;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
using Notification = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Notification;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications
{
	public class FileNotificationRepository : INotificationRepository, IDisposable
	{
		private ReactiveWatcher _FileWatcher;
		private bool _Disposed;
		// Updates and deletes read, change and rewrite the whole file; one at a time, so that
		// none overwrites the changes of another.
		private readonly object _WriteLock = new object();

		public FileNotificationRepository(string fileName)
		{
			FileName = fileName;
			InitializeWatcher();
		}

		public string FileName { get; }

		#region FileWatcher

		/// <summary>
		/// The watcher is set up only when the directory of FileName exists at construction;
		/// otherwise, or if setup throws, _FileWatcher stays null and Changed comes only from this
		/// instance's writes.
		/// </summary>
		private void InitializeWatcher()
		{
			var path = Path.GetDirectoryName(FileName);
			if (path != null && Directory.Exists(path))
			{
				try
				{
					var info = new WatcherInfo
					{
						WatchPath = path,
						FileFilter = Path.GetFileName(FileName),
						ChangesFilters = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
						WatchForError = true,
						BufferKBytes = 64,
						MonitorPathInterval = 100,
					};

					_FileWatcher = new ReactiveWatcher(info);
					// Throttle passes an event on only after 500 ms without another, so a burst
					// collapses into one Changed; events at 0, 100 and 200 ms give one call near
					// 700 ms.
					_FileWatcher.CreateObservableSequence()
					.Throttle(TimeSpan.FromMilliseconds(500))
					.Subscribe(x =>
					{
						RaiseChanged();
					});
					_FileWatcher.Start();

					Log.Info($"Created watcher for notification file '{FileName}'.");
				}
				catch (Exception e)
				{
					Log.Error($"Could not create watcher for notification file '{FileName}'.", e);
				}
			}
			else
			{
				Log.Info($"Cannot watch notification file '{FileName}' because it does not exist.");
			}
		}

		#endregion

		#region File access

		/// <summary>
		/// A missing or malformed file throws here, and callers wrap that in their own read or
		/// write exception.
		/// </summary>
		private static IEnumerable<Notification> LoadNotifications(string fileName)
		{
			var serializer = JsonSerializationHelper.CreateSerializer(new NotificationConverter());

			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				return JsonSerializationHelper.Deserialize<Notification[]>(stream, serializer);
		}

		private static void WriteNotifications(string fileName, IEnumerable<Notification> notifications)
		{
			var serializer = JsonSerializationHelper.CreateSerializer(new NotificationConverter());
			// FileMode.Create truncates an existing file, so the given sequence replaces
			// everything stored.
			using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				JsonSerializationHelper.Serialize(stream, notifications, serializer);
		}

		#endregion

		void RaiseChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		#region INotificationRepository

		public event EventHandler<EventArgs> Changed;

		public Task<ImmutableList<Notification>> GetNotificationsAsync(Guid? afterUuid, uint? limit, CancellationToken cancellationToken)
		{
			try
			{
				// Newest Created first with ties broken by Uuid, the same order writes use, so
				// paging by afterUuid sees a stable sequence between calls.
				var notifications = LoadNotifications(FileName)
					.OrderByDescending(n => n.Created)
					.ThenBy(n => n.Uuid)
					.ToList();

				if (afterUuid.HasValue)
				{
					// An unknown afterUuid throws, and the catch below turns it into a
					// NotificationReadException; a uuid at index 2 of 10 leaves the seven after
					// it.
					var index = notifications.FindIndex(n => n.Uuid == afterUuid.Value);
					if (index < 0)
						throw new ArgumentException($"A notification with uuid {afterUuid} does not exist.");

					notifications = notifications.Skip(index + 1).ToList();
				}

				if (limit.HasValue)
				{
					// A limit of 0 becomes 1, so 0 on five stored items returns one.
					limit = Math.Max(limit.Value, 1);
					notifications = notifications.Take((int)limit.Value).ToList();
				}

				return Task.FromResult(notifications.ToImmutableList());

			}
			catch (TaskCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new NotificationReadException($"Error reading notifications from file '{FileName}': {ex.Message}", ex);
			}
		}

		public Task<Notification> GetNotificationAsync(Guid uuid, CancellationToken cancellationToken)
		{
			try
			{
				// Yields null when no stored notification has the uuid.
				return Task.FromResult(LoadNotifications(FileName)
					.FirstOrDefault(n => n.Uuid == uuid));
			}
			catch (TaskCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new NotificationReadException($"Error reading notification from file '{FileName}': {ex.Message}", ex);
			}
		}

		public Task UpdateNotificationsAsync(ImmutableList<Notification> notifications, CancellationToken cancellationToken)
		{
			// The lock covers the whole read-merge-write, so an update and a delete cannot
			// interleave and lose each other's changes.
			lock (_WriteLock)
			try
			{
				var storedNotifications = LoadNotifications(FileName);			

				var notificationDictionary = new Dictionary<Guid, Notification>();

				foreach (var notification in storedNotifications)
				{
					notificationDictionary[notification.Uuid] = notification;
				}

				foreach (var newNotification in notifications)
				{
					// Incoming entries replace stored ones with the same Uuid and others are
					// added; stored A,B plus incoming B',C writes A,B',C.
					notificationDictionary[newNotification.Uuid] = newNotification;
				}

				WriteNotifications(FileName, notificationDictionary.Values
					 .OrderByDescending(n => n.Created)
					 .ThenBy(n => n.Uuid));

				// Handlers run while the lock is held, and the watcher may raise Changed again for
				// this same write.
				RaiseChanged();

				return Task.FromResult(1);
			}
			catch (Exception ex)
			{
				throw new NotificationWriteException($"Error writing notifications to file '{FileName}': {ex.Message}", ex);
			}
		}

		public Task DeleteNotificationsAsync(IEnumerable<Guid> notificationUuids, CancellationToken cancellationToken)
		{
			lock (_WriteLock)
			try
			{
				var storedNotifications = LoadNotifications(FileName);

				var notificationDictionary = new Dictionary<Guid, Notification>();

				foreach (var notification in storedNotifications)
				{
					notificationDictionary[notification.Uuid] = notification;
				}

				foreach (var uuid in notificationUuids)
				{
					// Uuids that are not stored are ignored without error.
					notificationDictionary.Remove(uuid);
				}

				WriteNotifications(FileName, notificationDictionary.Values
											.OrderByDescending(n => n.Created)
											.ThenBy(n => n.Uuid));

				RaiseChanged();

				return Task.FromResult(1);
			}
			catch (Exception ex)
			{
				throw new NotificationWriteException($"Error writing notifications to file '{FileName}': {ex.Message}", ex);
			}
		}

		#endregion

		#region IDispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeat calls do nothing; only the watcher is released.
			if (_Disposed)
				return;

			if (disposing)
			{
				_FileWatcher?.Dispose();
			}

			_Disposed = true;
		}

		#endregion

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("FileNotificationLibrary");
	}
}
