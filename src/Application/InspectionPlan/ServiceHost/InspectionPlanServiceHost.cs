/*
 * Keeps one current inspection plan service together with its data source session and swaps the
 * pair through a two-phase completion handle. BeginReplaceDataSource has the factory build the new
 * service without touching the host. Completing the handle installs that service and disposes the
 * old one, while aborting disposes only the prepared service. Unlike the parts host, it does not
 * listen to the service itself; its Changed event is raised only when the data source is swapped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;

public class InspectionPlanServiceHost : IInspectionPlanServiceHost
{
  /// <summary>
  /// Answers the support check and builds each replacement service.
  /// </summary>
  private readonly IInspectionPlanServiceFactory _Factory;
  /// <summary>
  /// Guards only the paired assignment of Service and CurrentDataSourceSession.
  /// </summary>
  private readonly object _ServiceChangeLockScope = new();

  /// <summary>
  /// All three arguments are required; the initial pair is installed the same way a later swap
  /// installs one.
  /// </summary>
  public InspectionPlanServiceHost(IInspectionPlanServiceFactory factory, IDataSourceSession initialDataSourceSession, IInspectionPlanService initialInspectionPlanService)
  {
    _Factory = factory ?? throw new ArgumentNullException(nameof(factory));
    if (initialDataSourceSession == null)
    {
      throw new ArgumentNullException(nameof(initialDataSourceSession));
    }

    if (initialInspectionPlanService == null)
    {
      throw new ArgumentNullException(nameof(initialInspectionPlanService));
    }

    this.SetDataSourceInternal(initialDataSourceSession, initialInspectionPlanService);
  }

  /// <summary>
  /// Disposes only the installed service; services held by open handles are not owned by the host
  /// yet.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (!disposing)
    {
      return;
    }

    this.Service.Dispose();
  }

  /// <summary>
  /// The swap happens under the lock, the events fire outside it with the new pair already visible,
  /// and the old service is disposed only after both events have run.
  /// </summary>
  private void ApplyNewDataSource(IDataSourceSession dataSourceSession, IInspectionPlanService newService)
  {
    if (dataSourceSession == null)
    {
      throw new ArgumentNullException(nameof(dataSourceSession));
    }

    if (newService == null)
    {
      throw new ArgumentNullException(nameof(newService));
    }

    IInspectionPlanService oldService;
    lock (this._ServiceChangeLockScope)
    {
      oldService = this.Service;
      this.SetDataSourceInternal(dataSourceSession, newService);
    }

    this.DataSourceChanged?.Invoke(this, EventArgs.Empty);
    this.Changed?.Invoke(this, EventArgs.Empty);

    oldService.Dispose();
  }

  private void SetDataSourceInternal(IDataSourceSession dataSourceSession, IInspectionPlanService newService)
  {
    this.CurrentDataSourceSession = dataSourceSession;
    this.Service = newService;
  }

  /// <summary>
  /// Raised here only by a completed data source swap, always with EventArgs.Empty.
  /// </summary>
  public event EventHandler Changed;

  public event EventHandler DataSourceChanged;

  public IInspectionPlanService Service { get; private set; }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  public string DisplayString => ResourceHelper.Get<InspectionPlanServiceHost>("Name");

  public IDataSourceSession CurrentDataSourceSession { get; private set; }

  public Task<bool> CanAcceptDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
  {
    return this._Factory.HasInspectionPlanSupportAsync(dataSourceSession, cancellationToken);
  }

  /// <summary>
  /// Creates the replacement eagerly and returns an already completed task; nothing changes until
  /// the handle is completed. A null session throws synchronously.
  /// </summary>
  public Task<ICompletionHandle> BeginReplaceDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
  {
    if (dataSourceSession == null)
    {
      throw new ArgumentNullException(nameof(dataSourceSession));
    }

    IInspectionPlanService newService = this._Factory.Create(dataSourceSession);
    return Task.FromResult<ICompletionHandle>(new ChangeDataSourceCompletionHandle(this, dataSourceSession, newService));
  }

  /// <summary>
  /// Holds the prepared service; completion transfers it to the host, abort disposes it without
  /// affecting the host.
  /// </summary>
  private class ChangeDataSourceCompletionHandle : CompletionHandleBase
  {
    private readonly InspectionPlanServiceHost _ServiceHost;
    private readonly IDataSourceSession _DataSourceSession;
    private readonly IInspectionPlanService _NewService;

    public ChangeDataSourceCompletionHandle(InspectionPlanServiceHost serviceHost, IDataSourceSession dataSourceSession, IInspectionPlanService newService)
    {
      this._ServiceHost = serviceHost ?? throw new ArgumentNullException(nameof(serviceHost));
      this._DataSourceSession = dataSourceSession ?? throw new ArgumentNullException(nameof(dataSourceSession));
      this._NewService = newService ?? throw new ArgumentNullException(nameof(newService));
    }

    protected override void DoCompleteOperation()
    {
      this._ServiceHost.ApplyNewDataSource(this._DataSourceSession, this._NewService);
    }

    protected override void DoAbortOperation()
    {
      this._NewService.Dispose();
    }
  }
}
