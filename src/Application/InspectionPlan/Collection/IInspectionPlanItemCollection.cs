/*
 * Defines an enumerable collection of inspection plan items that can be addressed either by Guid
 * or by PathInformation. It offers lookups and parent, child and descendant navigation. Each
 * modifying member returns an IInspectionPlanItemCollection rather than void, so the caller
 * continues with the returned collection.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Collection;

public interface IInspectionPlanItemCollection : IEnumerable<InspectionPlanItem>
{
    InspectionPlanItem this[Guid uuid] { get; }
    InspectionPlanItem this[PathInformation path] { get; }
    int Count { get; }

    bool Contains(InspectionPlanItem item);
    bool Contains(Guid uuid);
    bool Contains(PathInformation path);

    /// <summary>
    /// TryGetValue pairs a bool result with the item as an out value, for lookups that may not find
    /// a match.
    /// </summary>
    bool TryGetValue(Guid uuid, out InspectionPlanItem item);
    bool TryGetValue(PathInformation path, out InspectionPlanItem item);

    IEnumerable<InspectionPlanItem> GetChildren(Guid uuid);
    IEnumerable<InspectionPlanItem> GetChildren(PathInformation path);
    IEnumerable<InspectionPlanItem> GetDescendants(PathInformation path);

    InspectionPlanItem GetParent(Guid uuid);
    InspectionPlanItem GetParent(PathInformation path);

    /// <summary>
    /// SetItemAndReportModified returns a tuple of the resulting collection and a HashSet of the
    /// items it reports as modified.
    /// </summary>
    IInspectionPlanItemCollection SetItem(InspectionPlanItem item);
    (IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> ModifiedItems) SetItemAndReportModified(InspectionPlanItem item);

    IInspectionPlanItemCollection SetItemRange(IEnumerable<InspectionPlanItem> items);
    (IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> ModifiedItems) SetItemRangeAndReportModified(IEnumerable<InspectionPlanItem> items);

    IInspectionPlanItemCollection Remove(InspectionPlanItem item);
    IInspectionPlanItemCollection Remove(Guid uuid);
    IInspectionPlanItemCollection Remove(PathInformation path);

    IInspectionPlanItemCollection RemoveRange(IEnumerable<InspectionPlanItem> items);

    /// <summary>
    /// RemoveTreeAndReportRemoved and RemoveTreeRangeAndReportRemoved return the resulting
    /// collection together with the removed items; the range form takes several paths.
    /// </summary>
    IInspectionPlanItemCollection RemoveTree(PathInformation path);
    (IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> RemovedItems) RemoveTreeAndReportRemoved(PathInformation path);
    (IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> RemovedItems) RemoveTreeRangeAndReportRemoved(IEnumerable<PathInformation> paths);
}
