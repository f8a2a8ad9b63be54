/*
 * Holds the current notification inbox service together with the data-source session it was built
 * for, and re-raises that service's change events as its own. Replacing the data source takes two
 * phases: BeginReplaceDataSource builds a new service through the factory and returns a completion
 * handle. Completing the handle swaps service and session, raises DataSourceChanged and
 * NotificationsChanged, and disposes the old service; aborting it disposes only the new service.
 * Reporting, storing and discarding local modifications are delegated to whichever service is
 * current.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.ServiceHost {
  /// <inheritdoc />
  public class NotificationInboxServiceHost : INotificationInboxServiceHost, IReplaceableDataSourceHost, IServiceHost, ILocallyModifiableHost, IDisposable {
    /// <inheritdoc />
    public INotificationInboxService InboxService { get; private set; }

    private readonly IInboxFactory _InboxFactory;

    private readonly object _InboxChangeLockScope = new();

    public event EventHandler NotificationsChanged;
    public event EventHandler DataSourceChanged;

    /// <summary>
    /// All arguments are checked before the initial service is wired up, so a failed construction
    /// leaves no event subscription behind.
    /// </summary>
    public NotificationInboxServiceHost(IInboxFactory inboxFactory, IDataSourceSession initialDataSourceSession, INotificationInboxService initialInboxService) {
      _InboxFactory = inboxFactory ?? throw new ArgumentNullException(nameof(inboxFactory));
      if (initialDataSourceSession == null) {
        throw new ArgumentNullException(nameof(initialDataSourceSession));
      }

      if (initialInboxService == null) {
        throw new ArgumentNullException(nameof(initialInboxService));
      }

      SetDataSourceInternal(initialDataSourceSession, initialInboxService);
    }

    /// <summary>
    /// Re-raises with the host as sender, so listeners keep a single subscription across service
    /// swaps.
    /// </summary>
    private void OnNotificationsChanged(object sender, EventArgs e) {
      NotificationsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The host owns whichever inbox service is current and disposes it.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        InboxService.Dispose();
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public Task<ModificationStates> GetLocalModificationInformationAsync() {
      // When local changes can be written, they are asked to be committed both on a data-source
      // change and on exit; with none, no modifications are reported.
      return !InboxService.Inbox.HasWritableLocalChanges()
        ? Task.FromResult(ModificationStates.NoModifications)
        : Task.FromResult(ModificationStates.CommitOnDataSourceChange | ModificationStates.CommitOnExit);
    }

    /// <inheritdoc />
    public Task StoreChanges(CancellationToken cancellationToken) {
      return InboxService.WriteAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task DiscardChanges(CancellationToken cancellationToken) {
      // Reset runs synchronously, so an already completed task is returned.
      InboxService.Reset();
      return Task.FromResult(true);
    }

    /// <inheritdoc />
    public string DisplayString => ResourceHelper.Get<NotificationInboxServiceHost>("Name");

    /// <inheritdoc />
    public IDataSourceSession CurrentDataSourceSession { get; private set; }

    /// <inheritdoc />
    public Task<bool> CanAcceptDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken) {
      if (dataSourceSession == null) {
        throw new ArgumentNullException(nameof(dataSourceSession));
      }

      // Only sessions that offer the Notifications feature are accepted.
      return dataSourceSession.HasFeature(DataSourceFeature.Notifications, cancellationToken);
    }

    /// <inheritdoc />
    public Task<ICompletionHandle> BeginReplaceDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken) {
      if (dataSourceSession == null) {
        throw new ArgumentNullException(nameof(dataSourceSession));
      }

      // The new service is created here but not attached; until the handle completes, the old
      // service keeps serving and raising events.
      var newInbox = _InboxFactory.CreateInbox(dataSourceSession);
      return Task.FromResult((ICompletionHandle)new ChangeDataSourceCompletionHandle(this, dataSourceSession, newInbox));
    }

    private class ChangeDataSourceCompletionHandle : CompletionHandleBase {
      private readonly NotificationInboxServiceHost _ServiceHost;
      private readonly IDataSourceSession _DataSourceSession;
      private readonly INotificationInboxService _NewInboxService;

      public ChangeDataSourceCompletionHandle(NotificationInboxServiceHost serviceHost, IDataSourceSession dataSourceSession, INotificationInboxService newInboxService) {
        _ServiceHost = serviceHost ?? throw new ArgumentNullException(nameof(serviceHost));
        _DataSourceSession = dataSourceSession ?? throw new ArgumentNullException(nameof(dataSourceSession));
        _NewInboxService = newInboxService ?? throw new ArgumentNullException(nameof(newInboxService));
      }

      protected override void DoCompleteOperation() {
        _ServiceHost.ApplyNewDataSource(_DataSourceSession, _NewInboxService);
      }

      protected override void DoAbortOperation() {
        _NewInboxService.Dispose();
      }
    }

    private void ApplyNewDataSource(IDataSourceSession dataSourceSession, INotificationInboxService newInboxService) {
      if (dataSourceSession == null) {
        throw new ArgumentNullException(nameof(dataSourceSession));
      }

      if (newInboxService == null) {
        throw new ArgumentNullException(nameof(newInboxService));
      }

      INotificationInboxService oldInboxService;

      // Reading the old service, unsubscribing from it and attaching the new one all happen under
      // the lock, so two concurrent swaps cannot interleave these steps.
      lock (_InboxChangeLockScope) {
        oldInboxService = InboxService;
        oldInboxService.NotificationsChanged -= OnNotificationsChanged;
        SetDataSourceInternal(dataSourceSession, newInboxService);
      }

      // Events are raised outside the lock, and before the old service is disposed.
      DataSourceChanged?.Invoke(this, EventArgs.Empty);
      NotificationsChanged?.Invoke(this, EventArgs.Empty);

      oldInboxService.Dispose();
    }

    /// <summary>
    /// Shared by the constructor and ApplyNewDataSource. A caller replacing a service must first
    /// unsubscribe the previous one, as ApplyNewDataSource does, or its events would still be
    /// forwarded.
    /// </summary>
    private void SetDataSourceInternal(IDataSourceSession dataSourceSession, INotificationInboxService newInboxService) {
      CurrentDataSourceSession = dataSourceSession;
      InboxService = newInboxService;
      newInboxService.NotificationsChanged += OnNotificationsChanged;
    }
  }
}
