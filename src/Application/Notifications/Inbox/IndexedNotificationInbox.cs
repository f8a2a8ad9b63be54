/*
 * Keeps an immutable notification inbox that pairs, per Uuid, the copy last seen on the server
 * with a local copy that may have been edited, and keeps sorted indices over the local copies.
 * Every public operation on IndexedNotificationInbox creates a Builder from the current inbox,
 * applies one mutation to the builder's working copies of the master dictionary and indices, and
 * calls ToInbox, which hands back the original instance when nothing changed by reference.
 * Whenever the builder replaces an entry's local notification, it removes the old instance from
 * every index before adding the new one, while server-only changes touch only the master. Custom
 * indices with a search string or filter start empty and are filled from the default index for
 * their grouping, either step by step in rotation or all at once. Pending writes are computed
 * lazily from the entries flagged as changed.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Merger;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
    /// <summary>
    /// Immutable snapshot: every mutator returns a new inbox or this one and never alters the
    /// fields of an existing instance.
    /// </summary>
    public sealed class IndexedNotificationInbox
    {
        /// <summary>
        /// Working copy of one inbox, built from the origin's master and indices, where edits
        /// accumulate until ToInbox freezes them. Members that change the master update the indices
        /// themselves, so callers need no separate reindexing step.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Maps each Uuid to the entry holding its server and local copies, and is the only
            /// place server notifications are kept.
            /// </summary>
            private readonly ImmutableDictionary<Guid, InboxEntry>.Builder _MasterBuilder;
            /// <summary>
            /// Custom indices keyed by the caller's access token object. The enumeration order of
            /// this plain Dictionary decides the rotation in RunConstructionStep.
            /// </summary>
            private readonly Dictionary<Object, InboxIndex.Builder> _CustomIndices;
            private readonly InboxIndex.Builder _DateIndex;
            private readonly InboxIndex.Builder _SourceIndex;
            private readonly InboxIndex.Builder _PriorityIndex;
            /// <summary>
            /// Inbox this builder was created from; ToInbox returns it when nothing has changed.
            /// </summary>
            private readonly IndexedNotificationInbox _Origin;
            /// <summary>
            /// Token of the custom index that RunConstructionStep handled last, compared by
            /// reference, or null when there is none.
            /// </summary>
            private Object _CurrentCustomIndex;

            /// <summary>
            /// Starts from origin's state by turning its master, its three default indices and each
            /// custom index, under its own token, into builders. A null origin throws
            /// ArgumentNullException.
            /// </summary>
            public Builder(IndexedNotificationInbox origin)
            {
#region Sanity Checks

                _Origin = origin ?? throw new ArgumentNullException(nameof(origin));

#endregion

                _MasterBuilder        = origin.Master.ToBuilder();

                ReferenceDate         = origin.ReferenceDate;

                _DateIndex            = origin.DateIndex.ToBuilder();
                _SourceIndex          = origin.SourceIndex.ToBuilder();
                _PriorityIndex        = origin.PriorityIndex.ToBuilder();
                _CustomIndices        = new Dictionary<Object, InboxIndex.Builder>();

                foreach(var (key, value) in origin.CustomIndices)
                {
                    _CustomIndices.Add(key, value.ToBuilder());
                }

                _CurrentCustomIndex   = origin._CurrentCustomIndex;
                NotificationComparer  = _Origin._NotificationComparer;
            }

            /// <summary>
            /// Comparer given to InboxEntry objects created from here on and to the resulting
            /// inbox; entries already in the master keep the comparer they were built with.
            /// </summary>
            public INotificationComparer NotificationComparer { get; set; }

            public DateTimeOffset ReferenceDate { get; private set; }

#region Private Methods

            /// <summary>
            /// Inserts one local notification into all default and custom indices. Callers first
            /// pass the instance being replaced to RemoveFromIndices, because the indices are
            /// handed notification instances.
            /// </summary>
            private void AddToIndices(Notification notification)
            {
                _DateIndex.Add(notification);
                _SourceIndex.Add(notification);
                _PriorityIndex.Add(notification);

                foreach (var customIndex in _CustomIndices.Values)
                {
                    customIndex.Add(notification);
                }
            }

            /// <summary>
            /// Counterpart of AddToIndices; it must receive the exact instance that was added
            /// earlier.
            /// </summary>
            private void RemoveFromIndices(Notification notification)
            {
                _DateIndex.Remove(notification);
                _SourceIndex.Remove(notification);
                _PriorityIndex.Remove(notification);

                foreach (var customIndex in _CustomIndices.Values)
                {
                    customIndex.Remove(notification);
                }
            }

            /// <summary>
            /// Resets every index to the local notifications now in the master. Entries holding
            /// only a server copy add nothing, because FilterNull drops their null local side.
            /// </summary>
            private void RebuildIndices()
            {
                // Materialized once so that every index reset receives the same list.
                var notifications = _MasterBuilder.Values
                                                  .Select(entry => entry.LocalNotification)
                                                  .FilterNull()
                                                  .ToList();

                _DateIndex.ResetNotifications(notifications);
                _SourceIndex.ResetNotifications(notifications);
                _PriorityIndex.ResetNotifications(notifications);

                foreach (var customIndex in _CustomIndices.Values)
                {
                    customIndex.ResetNotifications(notifications);
                }
            }
#endregion


            /// <summary>
            /// With an empty search string and no filter, the token is mapped to the default index
            /// builder for the grouping itself, so it shares that builder and needs no
            /// construction. Otherwise a fresh empty index marked incomplete is registered, which
            /// RunConstructionStep or CompleteIndexConstruction must fill. A null SearchString
            /// takes the second path. A repeated or null token makes Dictionary.Add throw.
            /// </summary>
            public void CreateCustomIndex(Object accessToken, InboxIndex.Criteria indexCriteria)
            {
                InboxIndex.Builder indexBuilder;

                if(indexCriteria.SearchString == String.Empty && indexCriteria.Filter == NotificationFilterCriterion.None)
                {
                    indexBuilder = GetDefaultIndex(indexCriteria.GroupSort);
                }
                else
                {
                    indexBuilder = InboxIndex.Empty.ToBuilder();

                    indexBuilder.SetReferenceDate(ReferenceDate);
                    indexBuilder.SetCriteria(indexCriteria);
                    indexBuilder.SetCompletionState(false);
                }

                _CustomIndices.Add(accessToken, indexBuilder);
            }

            /// <summary>
            /// Returns false and changes nothing for an unknown token.
            /// </summary>
            public bool RemoveCustomIndex(Object accessToken)
            {
                if(_CustomIndices.ContainsKey(accessToken) == false)
                {
                    return false;
                }

                _CustomIndices.Remove(accessToken);

                return true;
            }

            public void ClearCustomIndices()
            {
                _CustomIndices.Clear();
            }

            /// <summary>
            /// Freezes the master and the indices. Returns the origin itself when the master and
            /// the three default indices are the very same instances, the reference date is equal,
            /// the custom index map passes DictionaryEquals, and the comparer and rotation token
            /// are unchanged. This lets callers detect a no-op by reference. Any difference yields
            /// a new inbox, whose lazily computed changes start empty of cache.
            /// </summary>
            public IndexedNotificationInbox ToInbox()
            {
                var master      = _MasterBuilder.ToImmutable();

                // The custom index map is rebuilt on every call, which is why it is compared by
                // content below rather than by reference.
                var customIndicesBuilder = ImmutableDictionary.CreateBuilder<Object, InboxIndex>();
                foreach(var (key, value) in _CustomIndices)
                {
                    customIndicesBuilder.Add(key, value.ToInboxIndex());
                }

                var customIndices = customIndicesBuilder.ToImmutable();

                var dateIndex       = _DateIndex.ToInboxIndex();
                var sourceIndex     = _SourceIndex.ToInboxIndex();
                var priorityIndex   = _PriorityIndex.ToInboxIndex();

                if(_Origin != null && ReferenceEquals(master, _Origin.Master) &&
                                      ReferenceDate == _Origin.ReferenceDate &&
                                      ReferenceEquals(dateIndex, _Origin.DateIndex) &&
                                      ReferenceEquals(sourceIndex, _Origin.SourceIndex) &&
                                      ReferenceEquals(priorityIndex, _Origin.PriorityIndex) &&
                                      customIndices.DictionaryEquals(_Origin.CustomIndices) &&
                                      ReferenceEquals(NotificationComparer, _Origin._NotificationComparer) &&
                                      _CurrentCustomIndex == _Origin._CurrentCustomIndex)
                {
                    return _Origin;
                }

                return new IndexedNotificationInbox(master,
                                                    ReferenceDate,
                                                    dateIndex,
                                                    sourceIndex,
                                                    priorityIndex,
                                                    customIndices,
                                                    NotificationComparer,
                                                    _CurrentCustomIndex);
            }

            /// <summary>
            /// Reverts every changed entry to its server state. With both copies, the server copy
            /// replaces the local one; with only a server copy, it is restored as the local copy;
            /// with only a local copy, the entry is dropped, and the indices follow each case.
            /// Example: a local copy marked read against an unread server copy ends up replaced by
            /// the unread server instance, both in the master and in every index.
            /// </summary>
            public void DiscardChanges()
            {
                // The changed entries are listed before the loop, so the master builder is not
                // enumerated while it is being written.
                var entries = _MasterBuilder.Values.Where(entry => entry.HasChanges).ToList();

                if(entries.Count == 0)
                {
                    return;
                }

                foreach(var entry in entries)
                {

                    // The three conditions exclude one another, so each entry takes at most one
                    // branch, and an entry with neither copy takes none.
                    if(entry.ServerNotification != null && entry.LocalNotification != null)
                    {
                        // remove local and insert server notification
                        _MasterBuilder[entry.Uuid] = entry.WithLocalNotification(entry.ServerNotification);

                        // The old local instance comes from the entry captured before the write
                        // above, so it is still the instance held by the indices.
                        RemoveFromIndices(entry.LocalNotification);
                        AddToIndices(entry.ServerNotification);
                    }

                    if(entry.ServerNotification != null && entry.LocalNotification == null)
                    {
                        // add notification
                        _MasterBuilder[entry.Uuid] = entry.WithLocalNotification(entry.ServerNotification);
                        AddToIndices(entry.ServerNotification);
                    }

                    if(entry.ServerNotification == null && entry.LocalNotification != null)
                    {
                        // remove notification
                        _MasterBuilder.Remove(entry.Uuid);
                        RemoveFromIndices(entry.LocalNotification);
                    }
                }
            }

            /// <summary>
            /// Does nothing for an unknown Uuid, an entry without a local copy, or an unchanged
            /// read state. Otherwise it swaps in a local copy carrying the new state and reindexes
            /// it, leaving the server copy alone.
            /// </summary>
            public void UpdateLocalReadState(Guid notificationUuid, NotificationService.ReadState newReadState)
            {
                if(_MasterBuilder.TryGetValue(notificationUuid, out var inboxEntry) == false)
                {
                    return;
                }

                if(inboxEntry.LocalNotification != null && inboxEntry.LocalNotification.ReadState != newReadState)
                {
                    // Removed before the entry is rewritten, while the old instance is still at
                    // hand.
                    RemoveFromIndices(inboxEntry.LocalNotification);

                    var newLocalNotification = inboxEntry.LocalNotification.WithReadState(newReadState);
                    var newInboxEntry        = inboxEntry.WithLocalNotification(newLocalNotification);
                    _MasterBuilder[newInboxEntry.Uuid] = newInboxEntry;

                    AddToIndices(newInboxEntry.LocalNotification);
                }
            }

            /// <summary>
            /// Same steps as UpdateLocalReadState, applied to the mark state.
            /// </summary>
            public void UpdateLocalMarkState(Guid notificationUuid, NotificationService.MarkState newMarkState)
            {
                if(_MasterBuilder.TryGetValue(notificationUuid, out var inboxEntry) == false)
                {
                    return;
                }

                if(inboxEntry.LocalNotification != null && inboxEntry.LocalNotification.MarkState != newMarkState)
                {
                    RemoveFromIndices(inboxEntry.LocalNotification);

                    var newLocalNotification = inboxEntry.LocalNotification.WithMarkState(newMarkState);
                    var newInboxEntry        = inboxEntry.WithLocalNotification(newLocalNotification);
                    _MasterBuilder[newInboxEntry.Uuid] = newInboxEntry;

                    AddToIndices(newInboxEntry.LocalNotification);
                }
            }

            /// <summary>
            /// Drops the local copy of each listed Uuid from the indices. An entry without a server
            /// copy disappears entirely; otherwise it stays with a null local side, which
            /// ListLocalChanges puts on its remove list when the entry counts as changed. Unknown
            /// Uuids and entries already lacking a local copy are skipped, so a Uuid listed twice
            /// does nothing on its second visit.
            /// </summary>
            public void RemoveLocalNotifications(IEnumerable<Guid> notificationUuids)
            {
#region Sanity Checks

                if(notificationUuids == null)
                {
                    throw new ArgumentNullException(nameof(notificationUuids));
                }

#endregion

                foreach(var notificationUuid in notificationUuids)
                {
                    if(_MasterBuilder.TryGetValue(notificationUuid, out var inboxEntry) == false)
                    {
                        continue;
                    }

                    if(inboxEntry.LocalNotification == null)
                    {
                        continue;
                    }

                    RemoveFromIndices(inboxEntry.LocalNotification);

                    if(inboxEntry.ServerNotification == null)
                    {
                        _MasterBuilder.Remove(inboxEntry.Uuid);
                    }
                    else
                    {
                        var newInboxEntry = inboxEntry.WithLocalNotification(null);
                        _MasterBuilder[newInboxEntry.Uuid] = newInboxEntry;
                    }
                }
            }

            /// <summary>
            /// Forgets the server copy of each listed Uuid without touching any index, since the
            /// indices hold only local copies. An entry with only a server copy is removed, and one
            /// that also has a local copy becomes local-only. Unknown Uuids and entries without a
            /// server copy are skipped.
            /// </summary>
            public void RemoveServerNotifications(IEnumerable<Guid> notificationUuids)
            {
#region Sanity Checks

                if(notificationUuids == null)
                {
                    throw new ArgumentNullException(nameof(notificationUuids));
                }

#endregion

                foreach(var notificationUuid in notificationUuids)
                {
                    if(_MasterBuilder.TryGetValue(notificationUuid, out var inboxEntry) == false)
                    {
                        continue;
                    }

                    if(inboxEntry.ServerNotification == null)
                    {
                        continue;
                    }

                    if(inboxEntry.LocalNotification == null)
                    {
                        _MasterBuilder.Remove(inboxEntry.Uuid);
                    }
                    else
                    {
                        var newInboxEntry = inboxEntry.WithServerNotification(null);
                        _MasterBuilder[newInboxEntry.Uuid] = newInboxEntry;
                    }
                }
            }

            /// <summary>
            /// Handles deletions on the server by asking merger what the local copy should become,
            /// passing the old server copy, null as the new server copy, and the local copy. A null
            /// result drops the entry and takes its local copy out of the indices. The local
            /// instance returned as is keeps the entry as local-only. Any other result replaces and
            /// reindexes the local copy, and every entry that is kept has its server copy cleared.
            /// </summary>
            public void MergeRemovedServerNotifications(IEnumerable<Guid> notificationUuids, INotificationMerger merger)
            {
#region Sanity Checks

                if(notificationUuids == null)
                {
                    throw new ArgumentNullException(nameof(notificationUuids));
                }

#endregion

                foreach(var notificationUuid in notificationUuids)
                {
                    if(_MasterBuilder.TryGetValue(notificationUuid, out var inboxEntry) == false)
                    {
                        continue;
                    }

                    var serverNotification = inboxEntry.ServerNotification;
                    var localNotification  = inboxEntry.LocalNotification;

                    var mergedNotification = merger.MergeNotifications(serverNotification, serverNotification2: null, localNotification);

                    if(mergedNotification == null)
                    {
                        if(localNotification != null)
                        {
                            RemoveFromIndices(localNotification);
                        }

                        _MasterBuilder.Remove(inboxEntry.Uuid);
                        continue;
                    }

                    // The merger signals that the local copy stays as it is by returning that very
                    // instance, so the indices are left untouched.
                    if(ReferenceEquals(localNotification, mergedNotification))
                    {
                        var newInboxEntry = inboxEntry.WithServerNotification(null);
                        _MasterBuilder[newInboxEntry.Uuid] = newInboxEntry;
                        continue;
                    }

                    var newEntry = inboxEntry.WithServerNotification(null).WithLocalNotification(mergedNotification);

                    RemoveFromIndices(inboxEntry.LocalNotification);

                    _MasterBuilder[newEntry.Uuid] = newEntry;

                    AddToIndices(newEntry.LocalNotification);
                }
            }

            /// <summary>
            /// Applies incoming server versions. For each one, merger combines the stored server
            /// copy, the new server copy and the stored local copy, with both stored copies null
            /// for an unknown Uuid. The entry is then rebuilt from the new server copy and the
            /// merged local copy. Null items are skipped, and a null sequence or merger throws.
            /// </summary>
            public void MergeUpdatedServerNotifications(IEnumerable<Notification> newServerNotifications, INotificationMerger merger)
            {
#region Sanity Checks

                if(newServerNotifications == null)
                {
                    throw new ArgumentNullException(nameof(newServerNotifications));
                }

                if(merger == null)
                {
                    throw new ArgumentNullException(nameof(merger));
                }

#endregion

                foreach(var serverNotification in newServerNotifications)
                {
                    if(serverNotification == null)
                    {
                        continue;
                    }

                    var currentServerNotification = (Notification)null;
                    var currentLocalNotification = (Notification)null;
                    var newServerNotification = serverNotification;

                    if(_MasterBuilder.TryGetValue(serverNotification.Uuid, out var inboxEntry))
                    {
                        currentServerNotification = inboxEntry.ServerNotification;
                        currentLocalNotification = inboxEntry.LocalNotification;
                    }

                    var mergedNotification = merger.MergeNotifications(currentServerNotification, newServerNotification, currentLocalNotification);

                    // Nothing to do when neither side changed by reference, for example when the
                    // same server instance arrives twice and the merger returns the current local
                    // copy.
                    if(ReferenceEquals(mergedNotification, currentLocalNotification) && ReferenceEquals(currentServerNotification, newServerNotification))
                    {
                        continue;
                    }

                    // Built as a fresh entry, so it carries the builder's current comparer. A null
                    // merge result leaves an entry that holds only the server copy.
                    var newEntry = new InboxEntry(newServerNotification.Uuid, newServerNotification, mergedNotification, NotificationComparer);
                    _MasterBuilder[newEntry.Uuid] = newEntry;

                    // The index updates below cover the three remaining cases: the local copy
                    // replaced, removed (merged result is null), or created (no previous local
                    // copy).
                    if(ReferenceEquals(mergedNotification, currentLocalNotification))
                    {
                        // notification indices are not affected if only server notification changed
                        continue;
                    }

                    if(currentLocalNotification != null)
                    {
                        RemoveFromIndices(currentLocalNotification);
                    }

                    if(mergedNotification != null)
                    {
                        AddToIndices(mergedNotification);
                    }
                }
            }

            /// <summary>
            /// Stores each notification as the local copy under its Uuid, creating a local-only
            /// entry for an unknown Uuid and otherwise keeping the server copy. The old local
            /// instance leaves the indices before the new one enters. Null items are skipped, and
            /// passing the exact instance already stored is a no-op.
            /// </summary>
            public void UpdateLocalNotifications(IEnumerable<Notification> newNotifications)
            {
#region Sanity Checks

                if(newNotifications == null)
                {
                    throw new ArgumentNullException(nameof(newNotifications));
                }

#endregion

                foreach(var notification in newNotifications)
                {
                    if(notification == null)
                    {
                        continue;
                    }

                    InboxEntry inboxEntry;
                    if(_MasterBuilder.TryGetValue(notification.Uuid, out var oldInboxEntry))
                    {
                        if(ReferenceEquals(oldInboxEntry.LocalNotification, notification))
                        {
                            continue;
                        }

                        // remove current local notification
                        if(oldInboxEntry.LocalNotification != null)
                        {
                            RemoveFromIndices(oldInboxEntry.LocalNotification);
                        }

                        inboxEntry = oldInboxEntry.WithLocalNotification(notification);
                    }
                    else
                    {
                        inboxEntry = new InboxEntry(notification.Uuid, serverNotification: null, notification, NotificationComparer);
                    }

                    _MasterBuilder[inboxEntry.Uuid] = inboxEntry;
                    AddToIndices(notification);
                }
            }

            /// <summary>
            /// Stores server copies only, creating server-only entries for unknown Uuids. The
            /// indices are not touched, so a new Uuid stays absent from them until a local copy is
            /// set.
            /// </summary>
            public void UpdateServerNotifications(IEnumerable<Notification> newNotifications)
            {
#region Sanity Checks

                if(newNotifications == null)
                {
                    throw new ArgumentNullException(nameof(newNotifications));
                }

#endregion

                foreach(var notification in newNotifications)
                {
                    if(notification == null)
                    {
                        continue;
                    }

                    InboxEntry inboxEntry;
                    if(_MasterBuilder.TryGetValue(notification.Uuid, out var oldInboxEntry))
                    {
                        if(ReferenceEquals(oldInboxEntry.ServerNotification, notification))
                        {
                            continue;
                        }

                        inboxEntry = oldInboxEntry.WithServerNotification(notification);
                    }
                    else
                    {
                        inboxEntry = new InboxEntry(notification.Uuid, notification, localNotification: null, NotificationComparer);
                    }

                    _MasterBuilder[inboxEntry.Uuid] = inboxEntry;
                }
            }

            /// <summary>
            /// Replaces the whole master with the given entries and rebuilds every index from their
            /// local copies. A lazy sequence is enumerated only after the master is cleared. Two
            /// entries with the same Uuid and different values make AddRange throw.
            /// </summary>
            public void ReplaceEntries(IEnumerable<InboxEntry> entries)
            {
#region Sanity Checks

                if(entries == null)
                {
                    throw new ArgumentNullException(nameof(entries));
                }

#endregion

                _MasterBuilder.Clear();
                _MasterBuilder.AddRange(entries.Select(entry => new KeyValuePair<Guid, InboxEntry>(entry.Uuid, entry)));

                RebuildIndices();
            }

            /// <summary>
            /// Pushes a new reference date into all indices. An equal date returns early, so
            /// ToInbox can still hand back the origin.
            /// </summary>
            public void SetReferenceDate(DateTimeOffset referenceDate)
            {
                if(referenceDate == ReferenceDate)
                {
                    return;
                }

                ReferenceDate = referenceDate;

                _DateIndex.SetReferenceDate(referenceDate);
                _PriorityIndex.SetReferenceDate(referenceDate);
                _SourceIndex.SetReferenceDate(referenceDate);

                foreach(var customIndex in _CustomIndices.Values)
                {
                    customIndex.SetReferenceDate(ReferenceDate);
                }
            }

            /// <summary>
            /// Runs one construction step of size stepSize on a single incomplete custom index. It
            /// picks the first incomplete index that follows, in enumeration order, the one handled
            /// last, and otherwise wraps to the first incomplete index, which may be the last one
            /// again. Example: with A complete, B handled last and incomplete, and C incomplete, A
            /// is passed over, B becomes the fallback and marks the current index as found, and C
            /// is taken; had C been complete, B would be taken again.
            /// </summary>
            public void RunConstructionStep(int stepSize = IndexedNotificationInbox.DefaultConstructionStep)
            {
                KeyValuePair<Object, InboxIndex.Builder>? firstAfterCurrentUncompletedCandidate = null;
                KeyValuePair<Object, InboxIndex.Builder>? firstUncompletedCandidate              = null;

                var currentFound = false;
                foreach(var currentIndex in _CustomIndices)
                {
                    if(currentFound == false)
                    {
                        if(firstUncompletedCandidate.HasValue == false && currentIndex.Value.HasBeenCompleted == false)
                        {
                            firstUncompletedCandidate = currentIndex;
                        }
                    }
                    else if(currentIndex.Value.HasBeenCompleted == false)
                    {
                        firstAfterCurrentUncompletedCandidate = currentIndex;
                        break;
                    }

                    // Checked after the candidate tests, so the index handled last can still serve
                    // as the wrap-around fallback. The == on Object compares references.
                    if(currentIndex.Key == _CurrentCustomIndex)
                    {
                        currentFound = true;
                    }
                }

                var currentIndexKeyValuePair       = firstAfterCurrentUncompletedCandidate ?? firstUncompletedCandidate;
                _CurrentCustomIndex                = currentIndexKeyValuePair?.Key;

                // With no incomplete index left, the rotation token has just been cleared and
                // there is nothing to build.
                if(currentIndexKeyValuePair == null)
                {
                    return;
                }

                var currentIndexInQuestion = currentIndexKeyValuePair.Value.Value;

                var defaultIndexForCurrentIndex = GetDefaultIndex(currentIndexInQuestion.IndexCriteria.GroupSort);

                // The default index for the same grouping is frozen and passed in as the source
                // notifications for this step.
                currentIndexInQuestion.RunConstructionStep(defaultIndexForCurrentIndex.ToInboxIndex().Notifications, stepSize);
            }
            /// <summary>
            /// Maps a grouping to the matching default index builder, returning the builder itself
            /// rather than a copy. Values other than Date, Source and Priority throw
            /// ArgumentOutOfRangeException.
            /// </summary>
            private InboxIndex.Builder GetDefaultIndex(NotificationGroupSortCriterion indexCriteriaGroupSort)
            {
                return indexCriteriaGroupSort switch
                {
                    NotificationGroupSortCriterion.Date => _DateIndex,
                    NotificationGroupSortCriterion.Source => _SourceIndex,
                    NotificationGroupSortCriterion.Priority => _PriorityIndex,
                    _ => throw new ArgumentOutOfRangeException(nameof(indexCriteriaGroupSort), indexCriteriaGroupSort, null)
                };
            }

            /// <summary>
            /// Finishes construction of one custom index in a single call, using the default index
            /// for its grouping. Unknown tokens and indices that are already complete are left
            /// alone.
            /// </summary>
            public void CompleteIndexConstruction(Object accessToken)
            {
                if(_CustomIndices.TryGetValue(accessToken, out var customIndex) == false)
                {
                    return;
                }

                if(customIndex.HasBeenCompleted == false)
                {
                    var defaultIndex = GetDefaultIndex(customIndex.IndexCriteria.GroupSort);
                    customIndex.CompleteConstruction(defaultIndex.ToInboxIndex().Notifications);
                }
            }
        }

#region Private Fields

        /// <summary>
        /// Comparer given to new entries, and the one WithComparer compares against.
        /// </summary>
        private readonly INotificationComparer      _NotificationComparer;
        /// <summary>
        /// Changes to write, computed on first use. PublicationOnly lets concurrent first calls
        /// each compute the list and keeps one result, which is harmless because the immutable
        /// master cannot change in between.
        /// </summary>
        private readonly Lazy<WritableInboxChanges> _WritableLocalChanges;
        /// <summary>
        /// Rotation state for RunConstructionStep, carried from snapshot to snapshot so that
        /// successive steps move on to the next index.
        /// </summary>
        private readonly Object                     _CurrentCustomIndex;

#endregion

        /// <summary>
        /// Step size used when a caller gives none to RunConstructionStep.
        /// </summary>
        public const int                       DefaultConstructionStep = 1000;
        /// <summary>
        /// Starting inbox: no entries, no custom indices, the three default indices set to sort
        /// everything by date, source and priority respectively, and the shared default comparer.
        /// </summary>
        public static readonly IndexedNotificationInbox Empty             = new IndexedNotificationInbox(master:            ImmutableDictionary<Guid, InboxEntry>.Empty,
                                                                                                         referenceDate:     Defaults.DefaultReferenceDate,
                                                                                                         dateIndex:         InboxIndex.Empty.WithCriteria(InboxIndex.Criteria.SortAllByDate),
                                                                                                         sourceIndex:       InboxIndex.Empty.WithCriteria(InboxIndex.Criteria.SortAllBySource),
                                                                                                         priorityIndex:     InboxIndex.Empty.WithCriteria(InboxIndex.Criteria.SortAllByPriority),
                                                                                                         customIndices:     ImmutableDictionary<Object, InboxIndex>.Empty,
                                                                                                         defaultComparer:   NotificationComparer.Instance,
                                                                                                         currentCustomIndex: null);

#region Constructor/Destructor

        /// <summary>
        /// Called only by Empty and Builder.ToInbox. A null master or comparer throws
        /// ArgumentNullException, and the remaining arguments are stored as given.
        /// </summary>
        private IndexedNotificationInbox(ImmutableDictionary<Guid, InboxEntry> master,
                                         DateTimeOffset referenceDate,
                                         InboxIndex dateIndex,
                                         InboxIndex sourceIndex,
                                         InboxIndex priorityIndex,
                                         ImmutableDictionary<object, InboxIndex> customIndices,
                                         INotificationComparer defaultComparer,
                                         object currentCustomIndex)
        {
#region Sanity Checks

            _NotificationComparer      = defaultComparer ?? throw new ArgumentNullException(nameof(defaultComparer));

#endregion
            ReferenceDate      = referenceDate;

            Master      = master ?? throw new ArgumentNullException(nameof(master));
            DateIndex          = dateIndex;
            SourceIndex        = sourceIndex;
            PriorityIndex      = priorityIndex;
            CustomIndices      = customIndices;
            _CurrentCustomIndex = currentCustomIndex;
            _WritableLocalChanges   = new Lazy<WritableInboxChanges>(ListLocalChanges, LazyThreadSafetyMode.PublicationOnly);
        }

#endregion

        /// <summary>
        /// Every known Uuid with its server and local copies.
        /// </summary>
        public ImmutableDictionary<Guid, InboxEntry> Master { get; }

        private ImmutableDictionary<object, InboxIndex> CustomIndices { get; }

        /// <summary>
        /// Also true when there are no custom indices.
        /// </summary>
        public bool AllCustomIndicesComplete => CustomIndices.Values.All(it => it.IsComplete);

        public DateTimeOffset ReferenceDate { get; }

        public InboxIndex DateIndex { get; }
        public InboxIndex SourceIndex { get; }
        public InboxIndex PriorityIndex { get; }

        /// <summary>
        /// Counts the local notifications through the date index, which receives every local copy.
        /// </summary>
        public int LocalCount => DateIndex.Notifications.Count;

        /// <summary>
        /// Falls back to the date index for an unknown token, so the caller always gets an index; a
        /// null token throws.
        /// </summary>
        public InboxIndex GetIndex(Object accessToken)
        {
#region Sanity Checks

            if(accessToken == null)
            {
                throw new ArgumentNullException(nameof(accessToken));
            }

#endregion

            return CustomIndices.ContainsKey(accessToken) ? CustomIndices[accessToken] : DateIndex;
        }

        /// <summary>
        /// Unlike GetIndex, it reports an unknown token as false and gives no fallback.
        /// </summary>
        public bool TryGetIndex(Object accessToken, out InboxIndex value)
        {
            return CustomIndices.TryGetValue(accessToken, out value);
        }
        

        /// <summary>
        /// Computed once per snapshot and then reused.
        /// </summary>
        public WritableInboxChanges GetChanges()
        {
            return _WritableLocalChanges.Value;
        }

        /// <summary>
        /// Returns null for an unknown Uuid.
        /// </summary>
        public InboxEntry GetEntry(Guid      uuid)
        {
            if(Master.TryGetValue(uuid, out var entry) == false)
            {
                return null;
            }

            return entry;
        }

        /// <summary>
        /// Returns null both for an unknown Uuid and for an entry without a server copy.
        /// </summary>
        public Notification GetServerNotification(Guid      uuid)
        {
            if(Master.TryGetValue(uuid, out var entry) == false)
            {
                return null;
            }

            return entry.ServerNotification;
        }

        /// <summary>
        /// Returns the local copy, or null for an unknown Uuid or an entry that holds only a server
        /// copy.
        /// </summary>
        public Notification GetNotification(Guid      uuid)
        {
            if(Master.TryGetValue(uuid, out var entry) == false)
            {
                return null;
            }

            return entry.LocalNotification;
        }

        /// <summary>
        /// All local notifications, in the date index's order.
        /// </summary>
        public Zenlelio.WELVIREL.PiWeb.Common.Collections.Immutable.ImmutableSortedSet<Notification> GetNotifications()
        {
            return DateIndex.Notifications;
        }

        /// <summary>
        /// Like every mutator that follows, runs one builder operation and returns this very
        /// instance when ToInbox finds the result unchanged.
        /// </summary>
        public IndexedNotificationInbox DiscardChanges()
        {
            var builder = new Builder(this);
            builder.DiscardChanges();
            return builder.ToInbox();
        }

        /// <summary>
        /// Throws from Dictionary.Add if the token is already registered.
        /// </summary>
        public IndexedNotificationInbox CreateCustomIndex(Object accessToken,
                                                          InboxIndex.Criteria indexCriteria)
        {
            var builder = new Builder(this);
            builder.CreateCustomIndex(accessToken, indexCriteria);
            return builder.ToInbox();
        }

        /// <summary>
        /// An unknown token changes nothing.
        /// </summary>
        public IndexedNotificationInbox RemoveCustomIndex(Object accessToken)
        {
            var builder = this.ToBuilder();
            builder.RemoveCustomIndex(accessToken);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox ClearCustomIndices()
        {
            var builder = this.ToBuilder();
            builder.ClearCustomIndices();
            return builder.ToInbox();
        }

        /// <summary>
        /// Even a step that builds nothing can yield a new instance, because the updated rotation
        /// token is carried into the result.
        /// </summary>
        public IndexedNotificationInbox RunConstructionStep(Int32 stepSize = IndexedNotificationInbox.DefaultConstructionStep)
        {
            var builder = this.ToBuilder();
            builder.RunConstructionStep(stepSize);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox UpdateLocalReadState(Guid notificationUuid, NotificationService.ReadState newReadState)
        {
            var builder = new Builder(this);
            builder.UpdateLocalReadState(notificationUuid, newReadState);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox UpdateLocalMarkState(Guid notificationUuid, NotificationService.MarkState newMarkState)
        {
            var builder = new Builder(this);
            builder.UpdateLocalMarkState(notificationUuid, newMarkState);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox RemoveLocalNotification(Guid notificationUuid)
        {
            var builder = new Builder(this);
            builder.RemoveLocalNotifications(new[] { notificationUuid });
            return builder.ToInbox();
        }

        public IndexedNotificationInbox RemoveLocalNotifications(IEnumerable<Guid> notificationUuids)
        {
            var builder = new Builder(this);
            builder.RemoveLocalNotifications(notificationUuids);
            return builder.ToInbox();
        }

        /// <summary>
        /// A null notification is skipped.
        /// </summary>
        public IndexedNotificationInbox UpdateLocalNotification(Notification newNotification)
        {
            var builder = new Builder(this);
            builder.UpdateLocalNotifications(new[] { newNotification });
            return builder.ToInbox();
        }

        public IndexedNotificationInbox UpdateLocalNotifications(IEnumerable<Notification> newNotifications)
        {
            var builder = new Builder(this);
            builder.UpdateLocalNotifications(newNotifications);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox RemoveServerNotifications(IEnumerable<Guid> notificationUuids)
        {
            var builder = new Builder(this);
            builder.RemoveServerNotifications(notificationUuids);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox RemoveServerNotification(Guid notificationUuid)
        {
            var builder = new Builder(this);
            builder.RemoveServerNotifications(new[] { notificationUuid });
            return builder.ToInbox();
        }

        public IndexedNotificationInbox MergeRemovedServerNotifications(IEnumerable<Guid>  notificationUuids,
                                                                        INotificationMerger merger)
        {
            var builder = new Builder(this);
            builder.MergeRemovedServerNotifications(notificationUuids, merger);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox MergeRemovedServerNotification(Guid notificationUuid,
                                                                       INotificationMerger merger)
        {
            var builder = new Builder(this);
            builder.MergeRemovedServerNotifications(new[] { notificationUuid }, merger);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox MergeUpdatedServerNotification(Notification              updatedServerNotification,
                                                                       INotificationMerger merger)
        {
            var builder = new Builder(this);
            builder.MergeUpdatedServerNotifications(new[] { updatedServerNotification }, merger);
            return builder.ToInbox();
        }

        public IndexedNotificationInbox MergeUpdatedServerNotifications(IEnumerable<Notification> newServerNotifications,
                                                                        INotificationMerger merger)
        {
            var builder = new Builder(this);
            builder.MergeUpdatedServerNotifications(newServerNotifications, merger);
            return builder.ToInbox();
        }

        /// <summary>
        /// Replaces all entries; see ReplaceEntries for how duplicate Uuids are handled.
        /// </summary>
        public IndexedNotificationInbox WithEntries(IEnumerable<InboxEntry> entries)
        {
            var builder = new Builder(this);
            builder.ReplaceEntries(entries);
            return builder.ToInbox();
        }

        /// <summary>
        /// Seeds the inbox from notifications that each serve as both server and local copy, the
        /// same instance on both sides, and discards all earlier entries. Null items are dropped.
        /// </summary>
        public IndexedNotificationInbox WithUnmodifiedNotifications(IEnumerable<Notification> notifications)
        {
#region Sanity Checks

            if(notifications == null)
            {
                throw new ArgumentNullException(nameof(notifications));
            }

#endregion

            var inboxEntries = notifications.Where(n => n != null).Select(n => new InboxEntry(n.Uuid, n, n, _NotificationComparer));
            var builder      = new Builder(this);
            builder.ReplaceEntries(inboxEntries);
            return builder.ToInbox();
        }

        /// <summary>
        /// An equal date changes nothing.
        /// </summary>
        public IndexedNotificationInbox WithReferenceDate(DateTimeOffset groupReferenceDate)
        {
            var builder = new Builder(this);
            builder.SetReferenceDate(groupReferenceDate);
            return builder.ToInbox();
        }

        /// <summary>
        /// Only new entries and the resulting inbox pick up the comparer; the existing entries are
        /// not rebuilt.
        /// </summary>
        public IndexedNotificationInbox WithComparer(INotificationComparer comparer)
        {
            if(comparer    == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            if(ReferenceEquals(comparer, _NotificationComparer))
            {
                return this;
            }

            var builder = new Builder(this) { NotificationComparer = comparer};
            return builder.ToInbox();
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        /// <summary>
        /// Collects the writes for changed entries that also have a server copy. A missing local
        /// copy puts the server copy on the remove list, and otherwise the local copy goes on the
        /// add list. Changed entries without a server copy are left out. Example: an entry whose
        /// local copy was dropped by RemoveLocalNotifications lands on the remove list with its
        /// server instance.
        /// </summary>
        private WritableInboxChanges ListLocalChanges()
        {
            var toAddNotifications    = new List<Notification>();
            var toRemoveNotifications = new List<Notification>();

            foreach(var entry in Master)
            {
                var inboxEntry = entry.Value;

                if(inboxEntry.HasChanges == false)
                {
                    continue;
                }

                if(inboxEntry.ServerNotification == null)
                {
                    continue;
                }

                if(inboxEntry.LocalNotification == null)
                {
                    toRemoveNotifications.Add(inboxEntry.ServerNotification);
                }
                else
                {
                    toAddNotifications.Add(inboxEntry.LocalNotification);
                }
            }

            // Removals are passed first, then additions.
            return new WritableInboxChanges(toRemoveNotifications.ToImmutableList(), toAddNotifications.ToImmutableList());
        }

        /// <summary>
        /// Forces the lazy change list on its first call.
        /// </summary>
        public bool HasWritableLocalChanges()
        {
            return GetChanges().IsEmpty == false;
        }

        /// <summary>
        /// Finishes one custom index at once instead of stepping through RunConstructionStep.
        /// </summary>
        public IndexedNotificationInbox CompleteIndexConstruction(Object accessToken)
        {
            var builder = new Builder(this);
            builder.CompleteIndexConstruction(accessToken);
            return builder.ToInbox();
        }
    }
}
