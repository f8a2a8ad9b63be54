/*
 * Keeps an immutable, indexed inbox of notifications in step with a repository and reports every
 * real change through NotificationsChanged. Each mutation goes through UpdateInboxInterlocked,
 * which atomically swaps the _Inbox reference and reports whether the inbox actually changed. Only
 * then is the event raised or the index worker woken. ReadAsync and WriteAsync are serialized by
 * an async lock and page through or push to the repository, while local edits such as read, mark,
 * delete and reset apply at once without that lock. Two background helpers share the inbox: a
 * timer that moves the reference date forward when the local day changes, and a lazily started
 * worker that builds custom indices step by step until a step changes nothing.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Linq;
using log4net;
using Nito.AsyncEx;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Merger;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Repositories;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox;
using static Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.InboxIndex;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service {
  /// <inheritdoc />
  public sealed class NotificationInboxService : INotificationInboxService, IDisposable {
    /// <summary>
    /// Serializes ReadAsync and WriteAsync against each other so a repository read and a write
    /// never interleave; the local state setters do not take this lock.
    /// </summary>
    private readonly AsyncLock _Lock = new();
    private readonly INotificationRepository _Repository;
    private readonly IPagingSetup _PagingSetup;
    /// <summary>
    /// Guards creating, cancelling and clearing _IndexWorker, which is shared between
    /// WakeUpIndexWorker, Dispose and the worker's own cleanup.
    /// </summary>
    private readonly object _IndexWorkerLock = new();
    private IndexWorker _IndexWorker;
    private DateObserver _DateObserver;

    /// <summary>
    /// Default merger used when repository pages are merged into the inbox; the four-argument
    /// constructor overwrites it after this initializer has run.
    /// </summary>
    private readonly INotificationMerger _Merger = new NotificationMerger(
      new NotificationComparer(localTimestampComparer: null),
      NotificationPropertyComparer.Default
    );

    /// <summary>
    /// Current immutable inbox snapshot; it is only ever replaced as a whole through
    /// UpdateInboxInterlocked, so a reader of Inbox sees one consistent state.
    /// </summary>
    private IndexedNotificationInbox _Inbox;

    private bool _Disposed;

    private static readonly ILog Log = LogManager.GetLogger(nameof(NotificationInboxService));

    /// <inheritdoc />
    public event EventHandler<EventArgs> NotificationsChanged;

    /// <inheritdoc />
    public NotificationInboxService(INotificationRepository repository ) : this(repository, new DefaultPagingSetup()) { }

    /// <summary>
    ///   Creates a new notification inbox service and attaches to the specified repository.
    /// </summary>
    /// <param name="repository">
    ///   The repository that this service is supposed to work with.
    /// </param>
    /// <param name="pagingSetup">
    ///   The paging setup that is applied when reading data from the repository.
    /// </param>
    /// <exception cref="ArgumentNullException">
    ///   <paramref name="repository" /> is <see langword="null" />.
    /// </exception>
    public NotificationInboxService(INotificationRepository repository, IPagingSetup pagingSetup) {
      _Repository = repository ?? throw new ArgumentNullException(nameof(repository));
      _PagingSetup = pagingSetup;
      _Repository.Changed += OnRepositoryChanged;
      // _Inbox must be assigned before the date observer is created, because the observer's first
      // timer tick is due immediately and reads this inbox's reference date.
      _Inbox = IndexedNotificationInbox.Empty.WithReferenceDate(DateTimeOffset.Now);
      _DateObserver = new DateObserver(this);
    }

    /// <summary>
    ///   Provides the notification inbox with an alternative merger and comparer instance for comparing notifications and merging notifications of different repositories together.
    /// </summary>
    /// <remarks>
    ///   This is useful if the <paramref name="comparer"/> can compare some history specific properties of the notifications.
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public NotificationInboxService(INotificationRepository repository, IPagingSetup pagingSetup, INotificationComparer comparer, INotificationMerger merger) {
      _Repository = repository ?? throw new ArgumentNullException(nameof(repository));
      _PagingSetup = pagingSetup;
      _Repository.Changed += OnRepositoryChanged;
      _Inbox = IndexedNotificationInbox.Empty.WithComparer(comparer).WithReferenceDate(DateTimeOffset.Now);
      _DateObserver = new DateObserver(this);
      _Merger = merger;
    }

    private void RaiseNotificationsChanged() {
      NotificationsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs a full read on the thread pool after every repository change; failures are logged here
    /// because an exception leaving an async void handler could not be awaited by whoever raised
    /// the event.
    /// </summary>
    private async void OnRepositoryChanged(object sender, EventArgs e) {
      try {
        await Task.Run(() => ReadAsync(CancellationToken.None));
      } catch (Exception ex) {
        Log.Error("Error while reading notifications from repository: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// ImmutableInterlocked.Update reruns updateFunction until its compare-and-swap succeeds, so
    /// the function may be called more than once and must not have side effects. It returns false
    /// when the function hands back the same instance, which callers use to skip events.
    /// </summary>
    private bool UpdateInboxInterlocked(Func<IndexedNotificationInbox, IndexedNotificationInbox> updateFunction) {
      return ImmutableInterlocked.Update(ref _Inbox, updateFunction);
    }

    /// <summary>
    /// Starts a worker lazily, both on first use and after a previous worker has exited and cleared
    /// itself; if a worker is already running, its event is just signalled.
    /// </summary>
    private void WakeUpIndexWorker() {
      lock (_IndexWorkerLock) {
        if (_IndexWorker == null) {
          _IndexWorker = new IndexWorker(this);
        }
        _IndexWorker.WakeUp();
      }
    }

    /// <inheritdoc />
    public bool IsEditable() => true;

    /// <inheritdoc />
    public IndexedNotificationInbox Inbox => _Inbox;

    /// <inheritdoc />
    public async Task ReadAsync(CancellationToken cancellationToken) {
      // A page size of zero or less is sent as null, meaning no limit: PageSize 50 asks for pages
      // of 50, while PageSize 0 asks for everything at once.
      var pageSize = _PagingSetup.PageSize > 0 ? (uint?)_PagingSetup.PageSize : null;

      using (await _Lock.LockAsync(cancellationToken)) {
        await Task.Run(async () => {
          // A null UUID requests the first page; each later request passes the UUID of the last
          // notification on the previous page as the cursor.
          Guid? nextPageUuid = default;
          NotificationPage currentPage;

          do {
            cancellationToken.ThrowIfCancellationRequested();

            currentPage = await _Repository.GetPage(nextPageUuid, pageSize, cancellationToken);

            // Each page is merged as soon as it arrives, so listeners see partial results during a
            // long read.
            if (UpdateInboxInterlocked(inbox => inbox.UpdateServerNotificationsPage(currentPage, _Merger))) {
              RaiseNotificationsChanged();
            }

            if (!currentPage.IsFinalPage) {
              // A page that is not final must hold at least one notification, otherwise Last
              // throws and the read fails.
              nextPageUuid = currentPage.Notifications.Last().Uuid;

              // Optional pause between pages; a delay of zero or less skips it, and a cancellation
              // during the wait ends the read with an exception.
              if (_PagingSetup.PagingDelay > 0) {
                await Task.Delay(_PagingSetup.PagingDelay, cancellationToken);
              }
            }
          } while (!currentPage.IsFinalPage);
        }, cancellationToken);
      }
    }

    /// <inheritdoc />
    public async Task WriteAsync(CancellationToken cancellationToken) {
      using (await _Lock.LockAsync(cancellationToken)) {
        await Task.Run(async () => {
          // Pending changes are taken from the snapshot that is current at this point, before any
          // repository call is made.
          var localChanges = _Inbox.GetChanges();

          if (localChanges.DeletedNotifications.Count > 0) {
            var uuids = localChanges.DeletedNotifications.Select(n => n.Uuid).ToList();
            // The UUIDs are removed from the server side of the inbox only after the repository
            // call returns, so a failing call leaves the local deletions pending.
            await _Repository.DeleteNotificationsAsync(uuids, cancellationToken);

            if (UpdateInboxInterlocked(inbox => inbox.RemoveServerNotifications(uuids))) {
              RaiseNotificationsChanged();
            }
          }

          if (localChanges.ModifiedNotifications.Count > 0) {
            await _Repository.UpdateNotificationsAsync(localChanges.ModifiedNotifications, cancellationToken);

            // After a successful update, the mark, read and change states of each written
            // notification are copied onto its stored server copy. Entries that are missing from
            // Master or have no server notification are skipped.
            if (UpdateInboxInterlocked(inbox => {
              var inboxBuilder = inbox.ToBuilder();

              foreach (var modifiedNotification in localChanges.ModifiedNotifications) {
                if (inbox.Master.TryGetValue(modifiedNotification.Uuid, out var localEntry) &&
                    localEntry.ServerNotification is {} notification) {
                  var notificationBuilder = notification.ToBuilder();
                  notificationBuilder.MarkState = modifiedNotification.MarkState;
                  notificationBuilder.ReadState = modifiedNotification.ReadState;
                  notificationBuilder.ChangeState = modifiedNotification.ChangeState;

                  // Changes accumulate in one builder, and ToInbox runs once after the loop.
                  inboxBuilder.UpdateServerNotifications(new[] { notificationBuilder.ToNotification() });
                }
              }

              return inboxBuilder.ToInbox();
            })) {
              RaiseNotificationsChanged();
            }

          }
        }, cancellationToken);
      }
    }

    /// <inheritdoc />
    public void RequestCustomIndex(object accessToken, Criteria indexCriteria) {
      // The worker is woken only when the request actually changed the inbox; it then builds the
      // index in steps on its own thread.
      if (UpdateInboxInterlocked(inbox => inbox.CreateCustomIndex(accessToken, indexCriteria))) {
        WakeUpIndexWorker();
      }
    }

    /// <inheritdoc />
    public void RemoveCustomIndexIfItExists(object accessToken) {
      // Raises no event and does not touch the worker, whether or not an index was removed.
      UpdateInboxInterlocked(inbox => inbox.RemoveCustomIndex(accessToken));
    }

    /// <inheritdoc />
    public void Reset() {
      if (UpdateInboxInterlocked(inbox => inbox.DiscardChanges())) {
        RaiseNotificationsChanged();
      }
    }

    /// <inheritdoc />
    public bool SetReadState(Guid notificationID, NotificationService.ReadState readState) {
      // Returns false and raises nothing when the update leaves the inbox instance unchanged.
      if (!UpdateInboxInterlocked(inbox => inbox.UpdateLocalReadState(notificationID, readState))) {
        return false;
      }

      RaiseNotificationsChanged();
      return true;
    }

    /// <inheritdoc />
    public bool SetMarkState(Guid notificationID, NotificationService.MarkState markState) {
      if (!UpdateInboxInterlocked(inbox => inbox.UpdateLocalMarkState(notificationID, markState))) {
        return false;
      }

      RaiseNotificationsChanged();
      return true;
    }

    /// <summary>
    /// Called from the date observer's timer callback, so NotificationsChanged can be raised on a
    /// thread-pool thread.
    /// </summary>
    private void SetReferenceDate(DateTimeOffset now) {
      if (UpdateInboxInterlocked(inbox => inbox.WithReferenceDate(now))) {
        RaiseNotificationsChanged();
      }
    }

    /// <inheritdoc />
    public bool Delete(System.Collections.Generic.IEnumerable<Guid> notificationIDs) {
      // The delegate can run again under contention, so notificationIDs may be enumerated more
      // than once.
      if (!UpdateInboxInterlocked(inbox => inbox.RemoveLocalNotifications(notificationIDs))) {
        return false;
      }

      RaiseNotificationsChanged();
      return true;
    }

    /// <inheritdoc />
    public void Dispose() {
      if (_Disposed) {
        return;
      }

      // Only requests cancellation; the worker's loop then exits and clears _IndexWorker itself
      // under this same lock.
      lock (_IndexWorkerLock) {
        _IndexWorker?.Cancel();
      }

      _DateObserver.Dispose();
      // The service disposes the repository it was given, together with itself.
      _Repository.Dispose();

      _Disposed = true;
    }

    #region Date Observer

    /// <summary>
    ///   Background worker for requesting an updated reference date.
    /// </summary>
    /// <remarks>
    ///   Using the reference date is less accurate, but avoids unnecessary re-calculations of the index if the
    ///   date is not actually changing. The inbox is re-calculated once per day.
    /// </remarks>
    private sealed class DateObserver : IDisposable {
      /// <summary>
      ///   This is how long it takes, at most, until the timer reacts after the date changed.
      /// </summary>
      private const double ClockReactionTimeSeconds = 10;

      private readonly NotificationInboxService _ParentService;
      private readonly CancellationTokenSource _CancellationTokenSource;
      private readonly CancellationToken _CancellationToken;
      private readonly Timer _Timer;

      public DateObserver(NotificationInboxService parentService) {
        _ParentService = parentService ?? throw new ArgumentNullException(nameof(parentService));

        _CancellationTokenSource = new CancellationTokenSource();
        _CancellationToken = _CancellationTokenSource.Token;

        // Fires at once and then every ClockReactionTimeSeconds, so a change of date is noticed
        // within ten seconds.
        _Timer = new Timer(OnTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(ClockReactionTimeSeconds));
      }

      private void OnTick(object state) {
        if (_CancellationToken.IsCancellationRequested) {
          return;
        }

        var now = DateTimeOffset.Now;
        var todayAtMidnight = new DateTimeOffset(now.Year, now.Month, now.Day, 0, 0, 0, now.Offset);
        // Time left until the next local midnight; for example, at 23:59:55 this is 5 seconds.
        var timeUntilDateChange = todayAtMidnight + TimeSpan.FromDays(1) - now;

        // When midnight is less than ten seconds away, the next tick is moved to land exactly on
        // it, and the ten-second period then resumes. In the 23:59:55 example, the next tick is
        // due in 5 seconds.
        if (timeUntilDateChange > TimeSpan.Zero && timeUntilDateChange < TimeSpan.FromSeconds(ClockReactionTimeSeconds)) {
          _Timer.Change(timeUntilDateChange, TimeSpan.FromSeconds(ClockReactionTimeSeconds));
        }

        // The stored reference date is converted to local time so its calendar day can be compared
        // with today's local day. Only a different day updates the inbox, so this path
        // re-evaluates the index at most once per day.
        var currentReferenceDate = _ParentService._Inbox.ReferenceDate.ToLocalTime();
        var currentReferenceDateTodayAtMidnight = new DateTimeOffset(currentReferenceDate.Year, currentReferenceDate.Month, currentReferenceDate.Day, 0, 0, 0, currentReferenceDate.Offset);

        if (currentReferenceDateTodayAtMidnight != todayAtMidnight) {
          _ParentService.SetReferenceDate(now);
        }
      }

      public void Cancel() {
        Log.Debug("Requesting cancellation of date observer background operation.");
        // The token is cancelled first so that any tick starting afterwards returns at once;
        // changing the timer then stops further ticks.
        _CancellationTokenSource.Cancel();

        // Actually stop the timer.
        _Timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
      }

      public void Dispose() {
        Cancel();

        _CancellationTokenSource.Dispose();
        _Timer.Dispose();
      }
    }

    #endregion

    #region Index Worker

    /// <summary>
    ///   Background worker to evaluate custom indices.
    /// </summary>
    private class IndexWorker {
      private readonly NotificationInboxService _ParentService;
      private readonly CancellationTokenSource _CancellationTokenSource;
      private readonly CancellationToken _CancellationToken;
      private readonly AutoResetEvent _WakeupResetEvent;

      public IndexWorker(NotificationInboxService parentService) {
        _ParentService = parentService ?? throw new ArgumentNullException(nameof(parentService));

        _WakeupResetEvent = new AutoResetEvent(false);
        _CancellationTokenSource = new CancellationTokenSource();
        _CancellationToken = _CancellationTokenSource.Token;
        // The loop starts on its own long-running thread as soon as the worker is built, so
        // construction steps begin even before WakeUp is called.
        Task.Factory.StartNew(ConstructCustomIndices, _CancellationToken, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
      }

      public void Cancel() {
        Log.Debug("Requesting cancellation of index worker background task.");
        _CancellationTokenSource.Cancel();
      }

      public void WakeUp() {
        Log.Debug("Requesting wakeup of index worker background task.");
        _WakeupResetEvent.Set();
      }

      /// <summary>
      /// Repeats RunConstructionStep while each step changes the inbox, raising
      /// NotificationsChanged after every one. When a step changes nothing, the loop blocks until
      /// WakeUp or cancellation. A WakeUp signalled during a step stays set in the AutoResetEvent,
      /// so the next wait returns immediately.
      /// </summary>
      private void ConstructCustomIndices() {
        Log.Debug("Entering index worker background task.");

        try {
          while (true) {
            if (_CancellationToken.IsCancellationRequested) {
              break;
            }

            if (_ParentService.UpdateInboxInterlocked(inbox => inbox.RunConstructionStep(IndexedNotificationInbox.DefaultConstructionStep))) {
              // The inbox has actually changed.
              _ParentService.RaiseNotificationsChanged();
            } else {
              // The inbox did not change, so we may take a breather.
              WaitHandle.WaitAny(new WaitHandle[] { _WakeupResetEvent, _CancellationToken.WaitHandle });
            }
          }
        } catch (OperationCanceledException) {
          // NOOP
        }

        Log.Debug("Exiting index worker background task.");

        lock (_ParentService._IndexWorkerLock) {
          if (ReferenceEquals(_ParentService._IndexWorker, this)) {
            // Only clear the reference if it still points to this worker, because a newer worker could have been started by the time this worker reaches its cleanup phase.
            _ParentService._IndexWorker = null;
          }
        }

        // These are disposed only after the worker has been detached under the lock, so
        // WakeUpIndexWorker can no longer reach this instance.
        _WakeupResetEvent.Dispose();
        _CancellationTokenSource.Dispose();
      }
    }

    #endregion
  }
}
