/*
 * Keeps an in-memory set of notifications, either generated or passed in, in an immutable
 * dictionary keyed by UUID. Every write swaps that dictionary through ImmutableInterlocked.Update,
 * so readers work on a snapshot and Changed is raised only when a swap took place. While
 * auto-adding is on, a background thread adds a fresh notification about every six seconds;
 * switching it off or disposing the repository ends that loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Repositories;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications
{
	[ExcludeFromCodeCoverage]
	public sealed class SampleNotificationRepository : INotificationRepository, IDisposable
	{
		#region Members

		private Thread _Thread;
		private ImmutableDictionary<Guid, Notification> _Notifications = ImmutableDictionary<Guid, Notification>.Empty;

		#endregion
		#region Lifetime

		/// <summary>
		/// A count of zero or less leaves the repository empty.
		/// </summary>
		public SampleNotificationRepository(int count, bool enableAutoAddingNotifications = false)
		{
			if (count > 0)
			{
				ImmutableInterlocked.Update(ref _Notifications, dict => 
					dict.SetItems(CreateDummyNotifications(count).Select(n => new KeyValuePair<Guid, Notification>(n.Uuid, n))));
			}

			IsAutoAddingNotifications = enableAutoAddingNotifications;
		}

		/// <summary>
		/// SetItems collapses duplicate UUIDs in the input, and the later notification wins.
		/// </summary>
		public SampleNotificationRepository(IEnumerable<Notification> notifications, bool enableAutoAddingNotifications = false)
		{
			ImmutableInterlocked.Update(ref _Notifications, dict =>
				dict.SetItems(notifications.Select(n => new KeyValuePair<Guid, Notification>(n.Uuid, n))));

			IsAutoAddingNotifications = enableAutoAddingNotifications;
		}

		#endregion
		#region SampleRepositoryMember

		public bool IsAutoAddingNotifications
		{
			get => _Thread != null;
			set
			{
				if (value && _Thread == null)
				{
					_Thread = new Thread(RunBackgroundThread) { IsBackground = true };
					_Thread.Start();
				}
				else if (!value)
				{
					_Thread = null;
				}
			}
		}

		private void RunBackgroundThread()
		{
			// The loop runs only while this thread is still the stored one. The check comes before
			// each sleep, so a cycle that is already sleeping still adds one notification.
			while (_Thread == Thread.CurrentThread)
			{
				Thread.Sleep(6000);

				// The current count is passed as the index, so with 5 stored notifications the new
				// one is numbered 6.
				var newNotification = CreateDummyNotification(_Notifications.Count, true);

				if (ImmutableInterlocked.Update(ref _Notifications, dict => dict.Add(newNotification.Uuid, newNotification)))
				{
					Changed?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private static IEnumerable<Notification> CreateDummyNotifications(int count)
		{
			var notifications = new List<Notification>(count);
			for (var i = 0; i < count; i++)
			{
				notifications.Add(CreateDummyNotification(i));
			}

			return notifications;
		}

		private static Notification CreateDummyNotification(int index, bool now = false)
		{
			var notificationNumber = index + 1;
			var rnd = new Random(Guid.NewGuid().GetHashCode());
			// Random.Next excludes its upper bound, so ages reach at most 39 days, 22 hours, 58
			// minutes and 58 seconds. Notifications from the background thread get age zero.
			var age = now ? TimeSpan.Zero : new TimeSpan(rnd.Next(0, 40), rnd.Next(0, 23), rnd.Next(0, 59), rnd.Next(0, 59));

			// Priority is A1 when rnd.Next(10) returns 1 to 9, about nine times in ten; otherwise
			// it is a random value from 0 to 3 cast to Priority. Source cycles through three names
			// by index.
			var notificationBuilder = new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Created = DateTimeOffset.UtcNow.AddTicks(age.Negate().Ticks),
				Subject = $"Notification no. {notificationNumber}",
				Message = $"This is the message from notification no. {notificationNumber}.",
				Source = $"Source_{index % 3 + 1}",
				Priority = rnd.Next(10) > 0 ? AlarmService.Priority.A1 : (AlarmService.Priority)rnd.Next(0, 4),
				ReadState = NotificationService.ReadState.Unseen,
				MarkState = NotificationService.MarkState.Unmarked
			};

			return notificationBuilder.ToNotification();
		}

		#endregion
		#region INotificationRepository Members

		void RaiseChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Refresh()
		{
			RaiseChanged();
		}

		public event EventHandler<EventArgs> Changed;

		public Task<ImmutableList<Notification>> GetNotificationsAsync(Guid? afterUuid, uint? limit, CancellationToken cancellationToken = default)
		{
			return Task.Run(() =>
			{
				// Newest notifications come first, and ties are broken by UUID, which keeps the
				// paging order stable.
				var sortedNotifications = _Notifications.Values.OrderByDescending(n => n.Created).ThenBy(n => n.Uuid).ToList();

				if (afterUuid.HasValue)
				{
					// For example, with sorted A, B, C, D and afterUuid B, the index is 1, so C
					// and D remain. An unknown UUID throws instead of returning everything.
					var index = sortedNotifications.FindIndex(n => n.Uuid == afterUuid.Value);
					if (index < 0)
					{
						throw new ArgumentException($"A notification with uuid {afterUuid} does not exist.");
					}

					sortedNotifications = sortedNotifications.Skip(index + 1).ToList();
				}

				if (limit.HasValue)
				{
					// A limit of zero is raised to one, so one item is returned whenever any
					// remain.
					limit = Math.Max(limit.Value, 1u);
					sortedNotifications = sortedNotifications.Take((int) limit.Value).ToList();
				}

				return sortedNotifications.ToImmutableList();
			}, cancellationToken);
		}

		public Task<Notification> GetNotificationAsync(Guid uuid, CancellationToken cancellationToken = default)
		{
			return Task.Run(() =>
			{
				_Notifications.TryGetValue(uuid, out var result);
				return result;
			}, cancellationToken);
		}
		
		public Task UpdateNotificationsAsync(ImmutableList<Notification> notifications, CancellationToken cancellationToken = default)
		{
			return Task.Run(() =>
			{
				if (ImmutableInterlocked.Update(ref _Notifications, dict => dict.SetItems(notifications.Select(n => new KeyValuePair<Guid, Notification>(n.Uuid, n)))))
				{
					RaiseChanged();
				}
			}, cancellationToken);
		}

		public Task DeleteNotificationsAsync(IEnumerable<Guid> notificationUuids, CancellationToken cancellationToken = default)
		{
			return Task.Run(() =>
			{
				if (ImmutableInterlocked.Update(ref _Notifications, dict => dict.RemoveRange(notificationUuids)))
				{
					RaiseChanged();
				}
			}, cancellationToken);
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			// Clearing the thread reference makes the background loop exit after its current
			// sleep; Dispose does not wait for the thread.
			IsAutoAddingNotifications = false;
		}

		#endregion
	}
}
