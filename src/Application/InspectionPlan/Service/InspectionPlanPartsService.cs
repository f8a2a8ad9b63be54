/*
 * Keeps an in-memory immutable snapshot of inspection plan parts in step with a repository,
 * refreshing one part, a part with its children, or a whole subtree on request. Each read awaits
 * the repository, then swaps a recomputed collection into the shared field through
 * ImmutableInterlocked.Update, which reruns the pure transform if another thread replaced the
 * field in the meantime. The transforms return the new collection and, through an out parameter,
 * the Uuids they added, changed or removed. When the swap changed the snapshot, Changed is raised
 * with those Uuids. Disposing the service disposes the repository it was given.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service {
    public class InspectionPlanPartsService : IInspectionPlanPartsService, IDisposable {
        private readonly Common.Domain.Immutable.Core.InspectionPlan.Repositories.IInspectionPlanRepository _InspectionPlanRepository;
        /// <summary>
        /// Never mutated in place; it is only replaced by reference, so readers of
        /// InspectionPlanItems always see a whole snapshot, never a half-applied update.
        /// </summary>
        private Collection.IInspectionPlanItemCollection _InspectionPlan;

        /// <summary>
        /// The snapshot starts empty and fills only as the Read methods are called.
        /// </summary>
        public InspectionPlanPartsService(Common.Domain.Immutable.Core.InspectionPlan.Repositories.IInspectionPlanRepository inspectionPlanRepository) {
            _InspectionPlanRepository = inspectionPlanRepository ?? throw new ArgumentNullException(nameof(inspectionPlanRepository));
            _InspectionPlan = Collection.InspectionPlanItemCollection.Empty;
        }

        /// <summary>
        /// Raised after the new snapshot is stored, so handlers reading InspectionPlanItems already
        /// see the change.
        /// </summary>
        public event EventHandler<InspectionPlanChangedEventArgs> Changed;

        public Collection.IInspectionPlanItemCollection InspectionPlanItems => _InspectionPlan;
        
        /// <summary>
        /// A part found by Uuid is merged. A part no longer in the repository is removed only if
        /// the local snapshot knows that Uuid, because its path is needed to drop the subtree.
        /// Otherwise nothing happens.
        /// </summary>
        public async Task ReadPartAsync(Guid uuid, CancellationToken cancellationToken = default) {
            var part = await _InspectionPlanRepository.GetPartAsync(uuid, false, cancellationToken).ConfigureAwait(false);
            var modifiedItems = default(System.Collections.Generic.HashSet<Guid>);
            var updated = false;

            if (part != null)
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => UpdatePart(collection, part, out modifiedItems));
            else if (_InspectionPlan.TryGetValue(uuid, out var existingItem))
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => RemovePart(collection, existingItem.Path, out modifiedItems));

            // Update returns false when the transform handed back the same reference, so unchanged
            // reads raise no event. The lambda assigns modifiedItems on its last run, and the
            // empty-set fallback keeps RaiseChanged from receiving null.
            if (updated)
                RaiseChanged(modifiedItems ?? new System.Collections.Generic.HashSet<Guid>());
        }

        public async Task ReadPartAsync(PathInformation path, CancellationToken cancellationToken = default) {
            var part = await _InspectionPlanRepository.GetPartAsync(path, false, cancellationToken).ConfigureAwait(false);
            var modifiedItems = default(System.Collections.Generic.HashSet<Guid>);
            var updated = false;

            // Unlike the Uuid overload, a missing part is removed by the requested path without
            // first checking that the snapshot holds it.
            if (part == null)
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => RemovePart(collection, path, out modifiedItems));
            else
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => UpdatePart(collection, part, out modifiedItems));

            if (updated)
                RaiseChanged(modifiedItems ?? new System.Collections.Generic.HashSet<Guid>());
        }

        public async Task ReadPartAndChildrenAsync(PathInformation path, CancellationToken cancellationToken = default) {
            // Passed as the level count to GetPartsAsync. ReadTreeAsync passes ushort.MaxValue
            // (65535) instead.
            const ushort partLevels = 1;

            var updatedParts = await _InspectionPlanRepository.GetPartsAsync(path, partLevels, false, cancellationToken).ConfigureAwait(false);
            var modifiedItems = default(System.Collections.Generic.HashSet<Guid>);
            var updated = false;
            // An empty result is taken to mean the part is gone, so its local subtree is dropped.
            if (updatedParts.Count == 0)
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => RemovePart(collection, path, out modifiedItems));
            else {
                // Keyed by path so the transforms can test whether an existing local child was
                // returned. ToDictionary throws if two returned parts share a path.
                var updatedPartsMap = updatedParts.ToDictionary(item => item.Path);
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => UpdatePartAndChildren(collection, path, updatedPartsMap, out modifiedItems));
            }

            if (updated)
                RaiseChanged(modifiedItems ?? new System.Collections.Generic.HashSet<Guid>());
        }

        public async Task ReadTreeAsync(PathInformation path, CancellationToken cancellationToken = default) {
            const ushort partLevels = ushort.MaxValue;
            
            var updatedParts = await _InspectionPlanRepository.GetPartsAsync(path, partLevels, false, cancellationToken).ConfigureAwait(false);
            var modifiedItems = default(System.Collections.Generic.HashSet<Guid>);
            var updated = false;
            if (updatedParts.Count == 0)
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => RemovePart(collection, path, out modifiedItems));
            else {
                var updatedPartsMap = updatedParts.ToDictionary(item => item.Path);
                updated = ImmutableInterlocked.Update(ref _InspectionPlan, collection => UpdateTree(collection, path, updatedPartsMap, out modifiedItems));
            }
            
            if (updated)
                RaiseChanged(modifiedItems ?? new System.Collections.Generic.HashSet<Guid>());
        }

        /// <summary>
        /// The Uuids are copied into an immutable set, so handlers cannot alter the reported items.
        /// Handlers run synchronously on the thread that finished the read.
        /// </summary>
        private void RaiseChanged(System.Collections.Generic.IEnumerable<Guid> changedItems) {
            Changed?.Invoke(this, new InspectionPlanChangedEventArgs(changedItems.ToImmutableHashSet()));
        }

        /// <summary>
        /// The repository is disposed here, so the service owns the instance passed to its
        /// constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) _InspectionPlanRepository.Dispose();
        }

        /// <summary>
        /// Removes the item at partPath together with everything beneath it, and reports the Uuid
        /// of every removed item.
        /// </summary>
        private static Collection.IInspectionPlanItemCollection RemovePart(Collection.IInspectionPlanItemCollection collection, PathInformation partPath, out System.Collections.Generic.HashSet<Guid> modifiedItems) {
            var newCollection = collection;
            var (newItems, removedItems) = newCollection.RemoveTreeAndReportRemoved(partPath);
            newCollection = newItems;
            
            modifiedItems = removedItems.Select(item => item.Uuid).ToHashSet();
            return newCollection;
        }
        
        private static Collection.IInspectionPlanItemCollection UpdatePart(Collection.IInspectionPlanItemCollection collection, Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem updatedPart, out System.Collections.Generic.HashSet<Guid> modifiedItemUuids) {
            var newCollection = collection;
            modifiedItemUuids = new System.Collections.Generic.HashSet<Guid>();
            // A non-root part whose parent is not loaded is skipped, so the snapshot never holds
            // an orphan. Returning the input reference makes Update report no change.
            if (!updatedPart.Path.IsRoot && !newCollection.Contains(updatedPart.Path.ParentPath))
                return newCollection;
            
            var (newItems, modifiedItems) = newCollection.SetItemAndReportModified(updatedPart);
            newCollection = newItems;
            
            // The same reference back means the part matched what was stored, so there is nothing
            // to report or clean up.
            if (ReferenceEquals(newCollection, collection))
                return newCollection;
            
            foreach (var modifiedItem in modifiedItems) {
                modifiedItemUuids.Add(modifiedItem.Uuid);
                // When a reported item's path is not in the new collection, whatever remains under
                // that path is removed and counted as modified. This keeps descendants from
                // hanging under a path that vanished.
                if (!newCollection.Contains(modifiedItem.Path)) {
                    (newCollection, var removedChildren) = newCollection.RemoveTreeAndReportRemoved(modifiedItem.Path);
                    
                    modifiedItemUuids.UnionWith(removedChildren.Select(item => item.Uuid));
                }
            }

            return newCollection;
        }
        
        /// <summary>
        /// Mirrors the repository's view of one part and its direct children in three steps. First,
        /// existing children missing from the fetched map are removed with their subtrees. Next,
        /// every fetched item is set. Finally, the same vanished-path cleanup as UpdatePart runs.
        /// Example: local children A, B and C with fetched part, A and C; B and its descendants are
        /// removed and their Uuids reported.
        /// </summary>
        private static Collection.IInspectionPlanItemCollection UpdatePartAndChildren(Collection.IInspectionPlanItemCollection collection, PathInformation partPath, System.Collections.Generic.IDictionary<PathInformation, Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem> updatedPartsMap, out System.Collections.Generic.HashSet<Guid> modifiedItemUuids) {
            var newCollection = collection;
            modifiedItemUuids = new System.Collections.Generic.HashSet<Guid>();
            if (!partPath.IsRoot && !newCollection.Contains(partPath.ParentPath))
                return newCollection;
            
            // Materialised with ToList before any removal, so the list does not depend on the
            // collection being changed.
            var notPresentChildren = collection.GetChildren(partPath)
                                               .Where(existingChild => !updatedPartsMap.ContainsKey(existingChild.Path))
                                               .ToList();

            (newCollection, var removedChildren) = newCollection.RemoveTreeRangeAndReportRemoved(notPresentChildren.Select(item => item.Path));
            
            modifiedItemUuids.UnionWith(removedChildren.Select(part => part.Uuid));
            
            // Taken after the removals, so the reference check below detects only a no-op range
            // set. Removals already recorded are still returned and still trigger the event.
            var newItemsFromBefore = newCollection;
            
            var (newCollectionFromRangeSet, modifiedItemsFromRangeSet) = newCollection.SetItemRangeAndReportModified(updatedPartsMap.Values);
            newCollection = newCollectionFromRangeSet;
            
            if (ReferenceEquals(newCollection, newItemsFromBefore))
                return newCollection;
            
            foreach (var modifiedItem in modifiedItemsFromRangeSet) {
                modifiedItemUuids.Add(modifiedItem.Uuid);
                if (!newCollection.Contains(modifiedItem.Path)) {
                    (newCollection, var removedItems) = newCollection.RemoveTreeAndReportRemoved(modifiedItem.Path);
                    
                    modifiedItemUuids.UnionWith(removedItems.Select(item => item.Uuid));
                }
            }

            return newCollection;
        }

        /// <summary>
        /// Same steps as UpdatePartAndChildren, but the comparison covers every local descendant of
        /// partPath, not just its direct children. That matches the deep fetch in ReadTreeAsync.
        /// </summary>
        private static Collection.IInspectionPlanItemCollection UpdateTree(Collection.IInspectionPlanItemCollection collection, PathInformation partPath, System.Collections.Generic.IDictionary<PathInformation, Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem> updatedPartsMap, out System.Collections.Generic.HashSet<Guid> modifiedItemUuids) {
            var newCollection = collection;
            modifiedItemUuids = new System.Collections.Generic.HashSet<Guid>();
            if (!partPath.IsRoot && !newCollection.Contains(partPath.ParentPath))
                return newCollection;
            
            // Descendants missing from the fetched map are treated as deleted upstream, however
            // deep they sit.
            var notPresentDescendants = collection.GetDescendants(partPath)
                                                  .Where(existingChild => !updatedPartsMap.ContainsKey(existingChild.Path))
                                                  .ToList();

            (newCollection, var removedDescendants) = newCollection.RemoveTreeRangeAndReportRemoved(notPresentDescendants.Select(item => item.Path));
            
            modifiedItemUuids.UnionWith(removedDescendants.Select(part => part.Uuid));
            
            var newItemsFromBefore = newCollection;
            
            var (newCollectionFromRangeSet, modifiedItemsFromRangeSet) = newCollection.SetItemRangeAndReportModified(updatedPartsMap.Values);
            newCollection = newCollectionFromRangeSet;
            
            // A range set that changes nothing returns the post-removal collection, which still
            // differs from the input if anything was removed.
            if (ReferenceEquals(newCollection, newItemsFromBefore))
                return newCollection;
            
            foreach (var modifiedItem in modifiedItemsFromRangeSet) {
                modifiedItemUuids.Add(modifiedItem.Uuid);
                if (!newCollection.Contains(modifiedItem.Path)) {
                    (newCollection, var removedItems) = newCollection.RemoveTreeAndReportRemoved(modifiedItem.Path);
                    
                    modifiedItemUuids.UnionWith(removedItems.Select(item => item.Uuid));
                }
            }

            return newCollection;
        }

        /// <summary>
        /// Suppressing finalization follows the standard dispose pattern; the class itself declares
        /// no finaliser.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
