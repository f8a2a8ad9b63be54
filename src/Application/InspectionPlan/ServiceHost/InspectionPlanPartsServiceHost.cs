/*
 * Keeps one current inspection plan parts service together with the data source session it was
 * built for, and replaces both in two phases. BeginReplaceDataSource asks the factory for a new
 * service and wraps it in a completion handle. Completing that handle installs the service, while
 * aborting it disposes the service and leaves the host unchanged. While a service is installed,
 * the host re-raises that service's Changed events as its own, and it moves this subscription to
 * the new service on each swap.
 */
using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;

public class InspectionPlanPartsServiceHost : IInspectionPlanPartsServiceHost
{
  /// <summary>
  /// Used both to check whether a session can be served and to build each replacement service.
  /// </summary>
  private readonly IInspectionPlanPartsServiceFactory _Factory;
  /// <summary>
  /// Guards only the paired swap of Service and CurrentDataSourceSession; raising events and
  /// disposing the old service happen outside it.
  /// </summary>
  private readonly object _ServiceChangeLockScope = new();

  /// <summary>
  /// The initial service goes through the same install path as a later swap, so its Changed events
  /// are forwarded from construction on.
  /// </summary>
  public InspectionPlanPartsServiceHost(IInspectionPlanPartsServiceFactory factory, IDataSourceSession initialDataSourceSession, IInspectionPlanPartsService initialInspectionPlanPartsService)
  {
    _Factory = factory ?? throw new ArgumentNullException(nameof(factory));
    if (initialDataSourceSession == null)
    {
      throw new ArgumentNullException(nameof(initialDataSourceSession));
    }

    if (initialInspectionPlanPartsService == null)
    {
      throw new ArgumentNullException(nameof(initialInspectionPlanPartsService));
    }

    this.SetDataSourceInternal(initialDataSourceSession, initialInspectionPlanPartsService);
  }

  /// <summary>
  /// Only the currently installed service is subscribed, so changes from a replaced service stop
  /// reaching listeners.
  /// </summary>
  private void ServiceOnChanged(object sender, InspectionPlanChangedEventArgs e)
  {
    this.Changed?.Invoke(this, e);
  }

  /// <summary>
  /// Managed cleanup detaches from and disposes only the installed service; a service still held by
  /// an uncompleted handle belongs to that handle.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (!disposing)
    {
      return;
    }

    this.Service.Changed -= this.ServiceOnChanged;
    this.Service.Dispose();
  }

  /// <summary>
  /// The old service is unsubscribed inside the lock before the new one is subscribed, so no change
  /// is forwarded from both at once. Events fire after the lock is released, with Service and
  /// CurrentDataSourceSession already pointing at the new pair. The old service is disposed last,
  /// after listeners have been told of the switch.
  /// </summary>
  private void ApplyNewDataSource(IDataSourceSession dataSourceSession, IInspectionPlanPartsService newService)
  {
    if (dataSourceSession == null)
    {
      throw new ArgumentNullException(nameof(dataSourceSession));
    }

    if (newService == null)
    {
      throw new ArgumentNullException(nameof(newService));
    }

    IInspectionPlanPartsService oldService;
    lock (this._ServiceChangeLockScope)
    {
      oldService = this.Service;
      oldService.Changed -= this.ServiceOnChanged;
      this.SetDataSourceInternal(dataSourceSession, newService);
    }

    this.DataSourceChanged?.Invoke(this, EventArgs.Empty);
    this.Changed?.Invoke(this, new InspectionPlanChangedEventArgs(ImmutableHashSet<Guid>.Empty)); // trigger reload of inspection plan

    oldService.Dispose();
  }

  /// <summary>
  /// Sets session and service as a pair and subscribes to the new service; during a swap the caller
  /// holds the lock.
  /// </summary>
  private void SetDataSourceInternal(IDataSourceSession dataSourceSession, IInspectionPlanPartsService newService)
  {
    this.CurrentDataSourceSession = dataSourceSession;
    this.Service = newService;
    newService.Changed += this.ServiceOnChanged;
  }

  public event EventHandler<InspectionPlanChangedEventArgs> Changed;

  public event EventHandler DataSourceChanged;

  public IInspectionPlanPartsService Service { get; private set; }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  public string DisplayString => ResourceHelper.Get<InspectionPlanPartsServiceHost>("Name");

  public IDataSourceSession CurrentDataSourceSession { get; private set; }

  /// <summary>
  /// Pure query delegated to the factory; no host state changes.
  /// </summary>
  public Task<bool> CanAcceptDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
  {
    return this._Factory.HasInspectionPlanSupportAsync(dataSourceSession, cancellationToken);
  }

  /// <summary>
  /// The new service is created synchronously here and the returned task is already completed, but
  /// the host keeps its current service until the handle is completed. A null session throws
  /// directly instead of through the task.
  /// </summary>
  public Task<ICompletionHandle> BeginReplaceDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
  {
    if (dataSourceSession == null)
    {
      throw new ArgumentNullException(nameof(dataSourceSession));
    }

    IInspectionPlanPartsService newService = this._Factory.CreateInspectionPlanService(dataSourceSession);
    return Task.FromResult<ICompletionHandle>(new ChangeDataSourceCompletionHandle(this, dataSourceSession, newService));
  }

  /// <summary>
  /// Owns the prepared service until the outcome is known: completion hands it to the host, which
  /// then owns and later disposes it; abort disposes it at once.
  /// </summary>
  private class ChangeDataSourceCompletionHandle : CompletionHandleBase
  {
    private readonly InspectionPlanPartsServiceHost _PartsServiceHost;
    private readonly IDataSourceSession _DataSourceSession;
    private readonly IInspectionPlanPartsService _NewService;

    public ChangeDataSourceCompletionHandle(InspectionPlanPartsServiceHost partsServiceHost, IDataSourceSession dataSourceSession, IInspectionPlanPartsService newService)
    {
      this._PartsServiceHost = partsServiceHost ?? throw new ArgumentNullException(nameof(partsServiceHost));
      this._DataSourceSession = dataSourceSession ?? throw new ArgumentNullException(nameof(dataSourceSession));
      this._NewService = newService ?? throw new ArgumentNullException(nameof(newService));
    }

    protected override void DoCompleteOperation()
    {
      this._PartsServiceHost.ApplyNewDataSource(this._DataSourceSession, this._NewService);
    }

    protected override void DoAbortOperation()
    {
      this._NewService.Dispose();
    }
  }
}
