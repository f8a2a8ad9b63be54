/*
 * Defines a disposable, query-only service for inspection plan items, where parts and
 * characteristics are fetched by Guid, by PathInformation or by lists of Guids. Each call takes an
 * optional cancellation token. Single lookups return one InspectionPlanItem, list lookups an
 * IImmutableList, and per-part characteristic queries an InspectionPlanItemCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Collection;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;

public interface IInspectionPlanService : IDisposable
{
    Task<InspectionPlanItem> GetPartAsync(Guid partUuid, CancellationToken cancellationToken = default);
    Task<InspectionPlanItem> GetPartAsync(PathInformation partPath, CancellationToken cancellationToken = default);
    Task<IImmutableList<InspectionPlanItem>> GetPartsAsync(IEnumerable<Guid> partUuids, CancellationToken cancellationToken = default);
    /// <summary>
    /// The depth is a ushort, so it ranges from 0 to 65535 and cannot be negative.
    /// </summary>
    Task<IImmutableList<InspectionPlanItem>> GetPartsAsync(PathInformation partPath, ushort depth, CancellationToken cancellationToken = default);

    Task<InspectionPlanItem> GetCharacteristicAsync(Guid characteristicUuid, CancellationToken cancellationToken = default);
    Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync(IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default);
    Task<InspectionPlanItemCollection> GetCharacteristicsAsync(Guid partUuid, CancellationToken cancellationToken = default);
    /// <summary>
    /// These overloads take AttributeFilterConditions and a name filter string in addition to the
    /// part, which is given by Guid here or by PathInformation below.
    /// </summary>
    Task<InspectionPlanItemCollection> GetCharacteristicsAsync(Guid partUuid, AttributeFilterConditions attributeFilter, string nameFilter, CancellationToken cancellationToken = default);
    Task<InspectionPlanItemCollection> GetCharacteristicsAsync(PathInformation partPath, CancellationToken cancellationToken = default);
    Task<InspectionPlanItemCollection> GetCharacteristicsAsync(PathInformation partPath, AttributeFilterConditions attributeFilter, string nameFilter, CancellationToken cancellationToken = default);
}
