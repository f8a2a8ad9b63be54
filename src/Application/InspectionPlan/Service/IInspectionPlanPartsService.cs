/*
 * Defines a disposable service that reads parts by Guid or by PathInformation, either alone, with
 * their children or as a whole tree. The read methods return a plain Task carrying no items; the
 * items are exposed through the InspectionPlanItems property, and Changed carries
 * InspectionPlanChangedEventArgs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Collection;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;

public interface IInspectionPlanPartsService : IDisposable
{
    event EventHandler<InspectionPlanChangedEventArgs> Changed;

    IInspectionPlanItemCollection InspectionPlanItems { get; }

    Task ReadPartAsync(Guid uuid, CancellationToken cancellationToken = default);
    Task ReadPartAsync(PathInformation path, CancellationToken cancellationToken = default);
    Task ReadPartAndChildrenAsync(PathInformation path, CancellationToken cancellationToken = default);
    Task ReadTreeAsync(PathInformation path, CancellationToken cancellationToken = default);
}
