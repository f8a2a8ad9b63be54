using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox
{
	/// <summary>
	/// Represents an index that is an immutable view of an arbitrary number of <see cref="Notification"/>s.
	/// <para/>
	/// An <see cref="InboxIndex"/> is filtered and sorted by a criterion speciefied during construction and may be completed and reconstructed in steps.
	/// </summary>
	public class InboxIndex
	{
		/// <summary>
		/// Represents a class that handles the construction of an Imbox.
		/// <para/>
		/// A <see cref="Builder"/> is filtered and sorted by a criterion speciefied during construction and may be completed and reconstructed in steps.
		/// </summary>
		public class Builder
		{
			/// <summary>
			/// The builder keeps the index it came from so that ToInboxIndex can hand back that
			/// same instance when nothing changed.
			/// </summary>
			readonly InboxIndex _Origin;

			ImmutableSortedSet<Notification>.Builder _Notifications;
			ImmutableSortedSet<GroupEntry>.Builder _Groups;

			/// <summary>Initializes a new instance of the <see cref="InboxIndex.Builder"/> class.
			/// All <see cref="InboxIndex"/> state will be preserved.</summary>
			/// <param name="origin">The <see cref="InboxIndex"/> that has invoked this builder.</param>
			public Builder(InboxIndex origin)
			{
				_Origin = origin ?? throw new ArgumentNullException(nameof(origin));

				_Notifications = origin.Notifications.ToBuilder();
				_Groups = origin.Groups.ToBuilder();

				GroupClassifier = origin.GroupClassifier;
				IndexCriteria = origin.IndexCriteria;
				ReferenceDate = origin.ReferenceDate;
				// The index's IsComplete maps to the builder's HasBeenCompleted, and ToInboxIndex
				// maps it back.
				HasBeenCompleted = origin.IsComplete;
				ConstructionState = origin.ConstructionState;
			}

			/// <summary>Assigns all changes to a new <see cref="InboxIndex"/> instance.</summary>
			public InboxIndex ToInboxIndex()
			{
				var notifications = _Notifications.ToImmutable();
				var groups = _Groups.ToImmutable();

				// Each check compares the field against the origin, and the sets are compared by
				// reference. The immutable sets return the original instance when their builder
				// was not changed, so an unchanged builder gives back the origin.
				if (_Origin != null &&
					notifications == _Origin.Notifications &&
					groups == _Origin.Groups &&
					GroupClassifier == _Origin.GroupClassifier &&
					IndexCriteria.Equals(_Origin.IndexCriteria) &&
					ReferenceDate == _Origin.ReferenceDate &&
					ConstructionState == _Origin.ConstructionState &&
					HasBeenCompleted == _Origin.IsComplete)
				{
					return _Origin;
				}

				return new InboxIndex(notifications, groups, GroupClassifier, IndexCriteria, ReferenceDate, HasBeenCompleted, ConstructionState);
			}

			/// <summary>
			/// Gets the <see cref="IGroupClassifier"/> used by this index that indirectly controls grouping.
			/// </summary>
			public IGroupClassifier GroupClassifier { get; private set; }

			/// <summary>
			/// Gets the <see cref="Notification"/> that was processed last during a construction step.
			/// </summary>
			public Notification ConstructionState { get; private set; }

			/// <summary>
			/// Gets or sets a value indicating whether all relevant <see cref="Notification"/>s have been added.
			/// If true <see cref="Add(Notification)"/> will be pointless.
			/// </summary>
			public bool HasBeenCompleted { get; set; }

			/// <summary>
			/// Gets the <see cref="Criteria"/> used by this index that controls selection, filtering and ordering.
			/// </summary>
			public Criteria IndexCriteria { get; private set; }

			/// <summary>
			/// Gets the reference date that the date groups are symmetrical around.
			/// </summary>
			/// <remarks>
			/// This only matters if <see cref="NotificationGroupSortCriterion"/> is <see cref="NotificationGroupSortCriterion.Date"/>, which is the default value,
			/// and is ignored otherwise. Use <see cref="SetReferenceDate(DateTimeOffset)"/> to update this value.
			/// </remarks>
			public DateTimeOffset ReferenceDate { get; private set; }

			/// <summary>
			/// Adds the specified <see cref="Notification"/> if it does not already exist.
			/// </summary>
			/// <param name="notification">The notification to add.</param>
			/// <exception cref="ArgumentNullException"><paramref name="notification"/> is null.</exception>
			public void Add(Notification notification)
			{
				if (notification == null)
					throw new ArgumentNullException(nameof(notification));

				// Filtering comes before the set insert. A notification that fails the criteria,
				// or that lies beyond the construction point, is dropped without touching groups.
				if (!FitsIndex(notification))
					return;

				// The group count is only bumped when the set really gained an item, so adding a
				// duplicate leaves the group counts correct.
				if (!_Notifications.Add(notification))
					return;    //Pre-existing

				// The notification set and the group counts must change together. RemoveFromGroup
				// throws if a group is missing, so skipping this step would break a later Remove.
				AddToGroup(notification);
			}

			/// <summary>
			/// Adds the specified <see cref="Notification"/>s which don't already exist.
			/// </summary>
			/// <param name="notifications">The notifications to add.</param>
			/// <exception cref="ArgumentNullException"><paramref name="notifications"/> is null.</exception>
			public void AddRange(IEnumerable<Notification> notifications)
			{
				if (notifications == null)
					throw new ArgumentNullException(nameof(notifications));

				foreach (var notification in notifications)
					Add(notification);
			}

			/// <summary>
			/// Removes the specified <see cref="Notification"/> if it exists within this index.
			/// </summary>
			/// <param name="notification">The notification to remove.</param>
			/// <exception cref="ArgumentNullException"><paramref name="notification"/> is null.</exception>
			public void Remove(Notification notification)
			{
				if (notification == null)
					throw new ArgumentNullException(nameof(notification));

				// Only the construction point is checked, not the criteria, so a notification that
				// changed state and no longer matches the filter is still removed by this call.
				if (!HasConstructionReached(notification))
					return;

				if (!_Notifications.Remove(notification))
					return;    //Doesn't exist

				RemoveFromGroup(notification);
			}

			/// <summary>
			/// Removes the specified <see cref="Notification"/>s which exist within this index.
			/// </summary>
			/// <param name="notifications">The notifications to remove.</param>
			/// <exception cref="ArgumentNullException"><paramref name="notifications"/> is null.</exception>
			public void RemoveRange(IEnumerable<Notification> notifications)
			{
				if (notifications == null)
					throw new ArgumentNullException(nameof(notifications));

				foreach (var notification in notifications)
					Remove(notification);
			}

			/// <summary>
			/// Removes all notifications and groups.
			/// </summary>
			public void Clear()
			{
				_Notifications.Clear();
				_Groups.Clear();
			}

			/// <summary>
			/// Removes all current <see cref="Notification"/>s and adds the supplied ones.
			/// <para/>
			/// The supplied <see cref="Notification"/>s must be filtered by <see cref="Criteria.Filter"/>
			/// and grouped according to <see cref="Criteria.GroupSort"/>.
			/// </summary>
			public void ResetNotifications(IEnumerable<Notification> notifications)
			{
				// Groups are not updated item by item here. They are rebuilt in a single pass once
				// all notifications are in, and that pass relies on the sorted order.
				_Notifications.Clear();

				foreach (var notification in notifications)
				{
					// This also applies HasConstructionReached, so during a partial build only the
					// items up to the construction point are kept.
					if (FitsIndex(notification))
						_Notifications.Add(notification);
				}

				RebuildGroups();
			}

			/// <summary>
			/// Runs a construction step of arbitrary size on the index.
			/// Notisfications are taken from unfilteredNotifications.
			/// </summary>
			/// <param name="unfilteredNotifications">May contain any <see cref="Notification"/> regardless of <see cref="IndexCriteria"/>,
			/// but they must be ordered by <see cref="Criteria.GroupSort"/>. Extraneous notifications will be skipped.</param>
			/// <param name="stepSize">Number of <see cref="Notification"/> elements to take from unfilteredNotifications.</param>
			public void RunConstructionStep(ImmutableSortedSet<Notification> unfilteredNotifications, int stepSize = IndexedNotificationInbox.DefaultConstructionStep)
			{
				if (stepSize <= 0)
					throw new ArgumentOutOfRangeException(nameof(stepSize));

				if (HasBeenCompleted)
					return;

				if (unfilteredNotifications.IsEmpty)
				{
					ConstructionState = null;
					HasBeenCompleted = true;
					return;
				}

				int start;

				if (ConstructionState == null)
					start = 0;
				else
				{
					// IndexOf on a sorted set returns the bitwise complement of the insertion
					// point when the item is missing. For example, -4 becomes 3, so the resume
					// point also works if the last processed notification was removed from the
					// source in the meantime.
					start = unfilteredNotifications.IndexOf(ConstructionState);

					if (start < 0)
						start = ~start;
					else
						++start;
				}

				if (start >= unfilteredNotifications.Count)
				{
					ConstructionState = null;
					HasBeenCompleted = true;
					return;
				}

				var toAdd = unfilteredNotifications.FromIndex(start);
				var added = 0;

				foreach (var notification in toAdd)
				{
					// The state is advanced before Add is called, because Add filters through
					// HasConstructionReached. Without this, the current item would compare as not
					// yet reached and would be skipped.
					ConstructionState = notification;

					Add(notification);

					if (++added >= stepSize)
						break;
				}

				// Example: with 2500 items, a start of 2000 and a step of 1000, only 500 are
				// added, 2000 + 500 reaches the count, and the build is marked complete.
				if (start + added >= unfilteredNotifications.Count)
				{
					ConstructionState = null;
					HasBeenCompleted = true;
				}
			}

			/// <summary>
			/// Returns a value indicating whether the construction process has reached <paramref name="notification"/>.
			/// </summary>
			/// <param name="notification">The notification to compare to the construction state..</param>
			/// <exception cref="ArgumentNullException"><paramref name="notification"/> is null.</exception>
			public bool HasConstructionReached(Notification notification)
			{
				if (notification == null)
					throw new ArgumentNullException("notification must not be null.");

				// Once construction is complete, every notification counts as reached, so later
				// Add calls are not limited by the construction point.
				if (HasBeenCompleted)
					return HasBeenCompleted;

				// The comparison is against the last processed item in index sort order. Anything
				// sorting after it is left for a later construction step.
				return _Notifications.KeyComparer.Compare(notification, ConstructionState) <= 0;
			}

			/// <summary>
			///	Changes how all <see cref="Notification"/>s are categorized into <see cref="GroupEntry"/>s.
			/// </summary>
			/// <param name="classifier">The new classifier.</param>
			public void SetGroupClassifier(IGroupClassifier classifier)
			{
				// The group keys depend on the classifier, so the old groups cannot be carried
				// over and must be rebuilt from the notifications.
				_Groups.Clear();

				GroupClassifier = classifier;

				RebuildGroups();
			}

			/// <summary>Sets the <see cref="Criteria"/> for the index.</summary>
			/// <remarks>
			/// Updating the criteria on a non-empty <see cref="Builder"/> will skip the filtering and sorting operations
			/// performed during <see cref="Add(Notification)"/>.
			/// </remarks>
			public void SetCriteria(Criteria newCriteria)
			{
				if (newCriteria == null)
					throw new ArgumentNullException(nameof(newCriteria));

				if (IndexCriteria.Equals(newCriteria))
					return;

				// The sort comparer of the set changes along with the criteria. Existing items, or
				// a partial build, would then be in the wrong order and filtered by the old
				// criteria.
				if (_Notifications.Count != 0 || ConstructionState != null)
					throw new InvalidOperationException("Cannot replace index criteria of an index containing notifications.");

				var notificationComparer = GetNotificationComparer(newCriteria.GroupSort);

				IndexCriteria = newCriteria;

				_Notifications = ImmutableSortedSet<Notification>.Empty
					.WithComparer(notificationComparer).ToBuilder();

				//(Presumption) all groups must be removed, we're empty after all
				_Groups = ImmutableSortedSet<GroupEntry>.Empty
					.WithComparer(GroupEntryComparer.Instance).ToBuilder();

				// The classifier must match the new sort order, because RebuildGroups counts runs
				// of equal groups in sorted order.
				GroupClassifier = GetGroupClassifier(newCriteria.GroupSort);
			}

			void AddToGroup(Notification notification)
			{
				var groupIdWithPriority = GroupClassifier.GetGroupIdWithPriority(notification);
				// The probe's count of 1 is a placeholder. The lookup assumes GroupEntryComparer
				// matches on group id and priority only, and the real count is taken from the
				// stored entry.
				var group = new GroupEntry(groupIdWithPriority.GroupId, groupIdWithPriority.GroupPriority, 1);
				if (_Groups.TryGetValue(group, out var existingGroup))
				{
					// The stored entry is replaced with a new one rather than edited. A changed
					// count would require re-inserting the entry anyway.
					_Groups.Remove(existingGroup);
					_Groups.Add(new GroupEntry(existingGroup.GroupId, existingGroup.GroupPriority, existingGroup.Count + 1));
				}
				else
					_Groups.Add(new GroupEntry(groupIdWithPriority.GroupId, groupIdWithPriority.GroupPriority, 1));
			}

			void RemoveFromGroup(Notification notification)
			{
				var groupIdWithPriority = GroupClassifier.GetGroupIdWithPriority(notification);
				var group = new GroupEntry(groupIdWithPriority.GroupId, groupIdWithPriority.GroupPriority, 1);
				if (!_Groups.TryGetValue(group, out var existingGroup))
					throw new InvalidOperationException("Unexpected state.");

				// Removing the last member drops the group completely, so no group is ever left
				// with a count of zero.
				if (existingGroup.Count == 1)
				{
					_Groups.Remove(existingGroup);
					return;
				}
				_Groups.Remove(existingGroup);
				_Groups.Add(new GroupEntry(existingGroup.GroupId, existingGroup.GroupPriority, existingGroup.Count - 1));      
			}

			private protected void RebuildGroups()
			{
				_Groups.Clear();

				if (_Notifications.Count == 0)
					return;

				// This pass assumes that notifications with the same group are contiguous in sort
				// order. If they were not, CommitGroup would see the same group twice and throw.
				var groupIdWithPriority = GroupClassifier.GetGroupIdWithPriority(_Notifications[0]);
				var groupSize = 0;

				foreach (var notification in _Notifications)
				{
					var currentGroupIdWithPriority = GroupClassifier.GetGroupIdWithPriority(notification);

					if (currentGroupIdWithPriority.Equals(groupIdWithPriority))
					{
						groupSize++;
						continue;
					}

					//New group

					//Finalize old one
					CommitGroup(new GroupEntry(groupIdWithPriority.GroupId, groupIdWithPriority.GroupPriority, groupSize));

					//Set up new one
					groupIdWithPriority = currentGroupIdWithPriority;
					groupSize = 1;
				}

				CommitGroup(new GroupEntry(groupIdWithPriority.GroupId, groupIdWithPriority.GroupPriority, groupSize)); //Finalize last group
			}

			void CommitGroup(GroupEntry group)
			{
				// A count of zero only happens if the first notification somehow started no run.
				// Skipping it keeps empty groups out of the set.
				if (group.Count == 0)
					return;

				if (!_Groups.TryGetValue(group, out _))
				{
					_Groups.Add(group);
					return;
				}

				throw new InvalidOperationException("Unexpected state.");
			}

			public static bool ContainsSearchString(Notification notification, string searchString)
			{
				if (notification == null)
					throw new ArgumentNullException(nameof(notification));

				// A null or empty search matches everything. The three fields are searched
				// ignoring case with invariant culture, and null fields count as no match.
				return string.IsNullOrEmpty(searchString) ||
						ContainsString(notification.Subject, searchString) ||
						ContainsString(notification.Source, searchString) ||
						ContainsString(notification.Message, searchString);
			}

			static bool ContainsString(string str, string searchString)
			{
				if (searchString == null)
					throw new ArgumentNullException(nameof(searchString));

				if (str == null)
					return false;

				return str.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0;
			}

			public static bool MatchesFilter(Notification notification, NotificationFilterCriterion filter)
			{
				if (notification == null)
					throw new ArgumentNullException(nameof(notification));

				switch (filter)
				{
					case NotificationFilterCriterion.Unread:
						return notification.ReadState == NotificationService.ReadState.Unread;
					case NotificationFilterCriterion.Marked:
						return notification.MarkState == NotificationService.MarkState.Marked;
					case NotificationFilterCriterion.None:
						return true;
					default:
						// Enum values that are not handled throw an exception instead of being let
						// through silently.
						throw new ArgumentException($"{nameof(filter)} is not a valid {typeof(NotificationFilterCriterion)}.");
				}
			}

			public bool SatisfiesCriteria(Notification notification)
			{
				return SatisfiesCriteria(notification, IndexCriteria);
			}

			public static bool SatisfiesCriteria(Notification notification, Criteria criteria)
			{
				return MatchesFilter(notification, criteria.Filter) &&
						ContainsSearchString(notification, criteria.SearchString);
			}

			bool FitsIndex(Notification notification)
			{
				return SatisfiesCriteria(notification) &&
						HasConstructionReached(notification);
			}

			static IComparer<Notification> GetNotificationComparer(NotificationGroupSortCriterion groupSortCriterion)
			{
				switch (groupSortCriterion)
				{
					case NotificationGroupSortCriterion.Source:
						return Comparers.SourceIndexComparer.Instance;
					case NotificationGroupSortCriterion.Priority:
						return Comparers.PriorityIndexComparer.Instance;
					case NotificationGroupSortCriterion.Date:
					// Unknown sort criteria fall back to date, which keeps them consistent with
					// the classifier choice below.
					default:
						return Comparers.DateIndexComparer.Instance;
				}
			}

			IGroupClassifier GetGroupClassifier(NotificationGroupSortCriterion groupSortCriterion)
			{
				switch (groupSortCriterion)
				{
					case NotificationGroupSortCriterion.Source:
						return SourceGroupClassifier.Instance;
					case NotificationGroupSortCriterion.Priority:
						return PriorityGroupClassifier.Instance;
					case NotificationGroupSortCriterion.Date:
					default:
						// The date classifier holds the reference date, so it is created anew here
						// rather than shared like the other two classifiers.
						return new DateGroupClassifier(ReferenceDate);
				}
			}

			public void SetCompletionState(bool hasBeenCompleted)
			{
				if (HasBeenCompleted == hasBeenCompleted)
					return;

				HasBeenCompleted = hasBeenCompleted;
				// The construction point is cleared in both directions. Resuming by setting the
				// flag to false therefore restarts the walk from the first notification.
				ConstructionState = null;
			}

			public void SetReferenceDate(DateTimeOffset referenceDate)
			{
				if (ReferenceDate == referenceDate)
					return;

				ReferenceDate = referenceDate;

				// The date is stored even when the grouping is not by date, so that switching to
				// date grouping later picks it up through GetGroupClassifier.
				if (IndexCriteria.GroupSort != NotificationGroupSortCriterion.Date)
					return;

				//If we group by date be sure to recreate the group classifier with the correct value
				GroupClassifier = GetGroupClassifier(IndexCriteria.GroupSort);

				if (_Notifications.Count > 0)
					RebuildGroups();
			}

			public void CompleteConstruction(ImmutableSortedSet<Notification> notifications)
			{
				// Using the full count as the step size finishes the build in one call. An empty
				// set takes a step of one, which marks the index complete.
				RunConstructionStep(notifications, Math.Max(notifications.Count, 1));
			}
		}

		/// <summary>Represents a set of parameters used during <see cref="InboxIndex"/> creation.</summary>
		public class Criteria : IEquatable<Criteria>
		{
			/// <summary>Gets the filter that controls what <see cref="Notification"/> will show up in this collection.</summary>
			public readonly NotificationFilterCriterion Filter;

			/// <summary>Gets the criterion by which the notifications are grouped.</summary>
			public readonly NotificationGroupSortCriterion GroupSort;

			/// <summary>Gets the filter value.</summary>
			public readonly string SearchString;

			public Criteria(NotificationFilterCriterion filter, NotificationGroupSortCriterion groupSort, string searchString)
			{
				Filter = filter;
				GroupSort = groupSort;
				SearchString = searchString ?? throw new ArgumentNullException(nameof(searchString));
			}

			public static Criteria SortAllByDate => new Criteria(NotificationFilterCriterion.None, NotificationGroupSortCriterion.Date, "");
			public static Criteria SortAllBySource => new Criteria(NotificationFilterCriterion.None, NotificationGroupSortCriterion.Source, "");
			public static Criteria SortAllByPriority => new Criteria(NotificationFilterCriterion.None, NotificationGroupSortCriterion.Priority, "");

			public static Criteria SortUnreadByDate => new Criteria(NotificationFilterCriterion.Unread, NotificationGroupSortCriterion.Date, "");
			public static Criteria SortUnreadBySource => new Criteria(NotificationFilterCriterion.Unread, NotificationGroupSortCriterion.Source, "");
			public static Criteria SortUnreadByPriority => new Criteria(NotificationFilterCriterion.Unread, NotificationGroupSortCriterion.Priority, "");

			public static Criteria SortMarkedByDate => new Criteria(NotificationFilterCriterion.Marked, NotificationGroupSortCriterion.Date, "");
			public static Criteria SortMarkedBySource => new Criteria(NotificationFilterCriterion.Marked, NotificationGroupSortCriterion.Source, "");
			public static Criteria SortMarkedByPriority => new Criteria(NotificationFilterCriterion.Marked, NotificationGroupSortCriterion.Priority, "");

			public Criteria WithSearchString(string searchString)
			{
				if (searchString == null)
					throw new ArgumentNullException(nameof(searchString));

				if (string.Equals(searchString, SearchString, StringComparison.Ordinal))
					return this;

				return new Criteria(Filter, GroupSort, searchString);
			}

			public override bool Equals(object obj)
			{
				if (this == obj)
					return true;

				if (obj == null)
					return false;

				var otherCriteria = obj as Criteria;
				if (otherCriteria == null)
					return false;

				return Equals(otherCriteria);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					var hash = 2077288285;
					// Filter does not take part in the hash. That is still consistent with Equals,
					// because equal criteria always have equal hashes, but criteria that differ
					// only in filter collide.
					hash = (hash * -1521134295) + (int)GroupSort + 1;
					hash = (hash * -1521134295) + (SearchString == null ? 1 : StringComparer.Ordinal.GetHashCode(SearchString));
					return hash;
				}
			}

			public bool Equals(Criteria other)
			{
				if (other == null)
					return false;

				return Filter == other.Filter &&
					GroupSort == other.GroupSort &&
					string.Equals(SearchString, other.SearchString, StringComparison.Ordinal);
			}
		}

		/// <summary>An empty immutable index.</summary>
		public static InboxIndex Empty = new InboxIndex(
			ImmutableSortedSet<Notification>.Empty.WithComparer(Comparers.DateIndexComparer.Instance),
			ImmutableSortedSet<GroupEntry>.Empty.WithComparer(GroupEntryComparer.Instance),
			new DateGroupClassifier(Defaults.DefaultReferenceDate),
			Criteria.SortAllByDate,
			Defaults.DefaultReferenceDate,
			true,
			null);

		private InboxIndex(ImmutableSortedSet<Notification> notifications, ImmutableSortedSet<GroupEntry> groups, IGroupClassifier groupClassifier, Criteria criteria, DateTimeOffset referenceDate, bool isComplete, Notification constructionState = null)
		{
			// A null criteria falls back to sort-all-by-date, so IndexCriteria is never null and
			// the builder can call Equals on it without a check.
			IndexCriteria = criteria ?? Criteria.SortAllByDate;
			ReferenceDate = referenceDate;

			Notifications = notifications;
			Groups = groups;

			GroupClassifier = groupClassifier;

			IsComplete = isComplete;
			ConstructionState = constructionState;
		}

		/// <summary>Gets the <see cref="IGroupClassifier"/> used by this index that indirectly controls grouping.</summary>
		public IGroupClassifier GroupClassifier { get; }

		/// <summary>Gets a read-only collection of <see cref="Notification"/> that have been added to the index. See <see cref="Criteria"/> for more details on filtering and ordering.</summary>
		public ImmutableSortedSet<Notification> Notifications { get; }

		/// <summary>
		/// Gets a read-only collection of <see cref="GroupEntry"/> that have been generated for <see cref="Notifications"/> according to <see cref="Criteria.GroupSort"/>.
		/// </summary>
		public ImmutableSortedSet<GroupEntry> Groups { get; }

		/// <summary>Gets a value indicating whether no further <see cref="Notification"/>s will be added to the index.</summary>
		public bool IsComplete { get; }

		/// <summary>
		/// Gets a value indicating which <see cref="Notification"/>s are included in the index; see <see cref="Criteria.Filter"/> for more details.
		/// </summary>
		public Criteria IndexCriteria { get; }

		/// <summary>Gets the <see cref="Notification"/> that was processed last during construction.</summary>
		public Notification ConstructionState { get; }

		/// <summary>Gets the reference date that the date groups are symmetrical around.</summary>
		/// <remarks>
		/// This only matters if <see cref="NotificationGroupSortCriterion"/> is <see cref="NotificationGroupSortCriterion.Date"/>, which is the default value,
		/// and is ignored otherwise. Use <see cref="WithReferenceDate(DateTimeOffset)"/> to obtain a new index with a different value.
		/// </remarks>
		public DateTimeOffset ReferenceDate { get; }

		/// <summary>Gets a <see cref="Builder"/> with all the contents of this index.</summary>
		public Builder ToBuilder()
		{
			return new Builder(this);
		}

		/// <summary>Adds the specified <see cref="Notification"/> if it does not already exist.</summary>
		/// <param name="notification">The notification to add.</param>
		/// <returns>
		/// A <see cref="InboxIndex"/> with all previous contents and the supplied notification.
		/// <para/>
		/// Unless <see cref="Criteria"/> match, this index will be unchanged.
		/// </returns>
		public InboxIndex Add(Notification notification)
		{
			if (notification == null)
				throw new ArgumentNullException(nameof(notification));

			var builder = new Builder(this);
			builder.Add(notification);
			return builder.ToInboxIndex();
		}

		/// <summary>Adds the specified <see cref="Notification"/>s which don't already exist.</summary>
		/// <param name="notifications">The notification to add.</param>
		/// <returns>
		/// A <see cref="InboxIndex"/> with all previous contents and the supplied notifications.
		/// <para/>
		/// Unless <see cref="Criteria"/> match, this index will be unchanged.
		/// </returns>
		public InboxIndex AddRange(IEnumerable<Notification> notifications)
		{
			if (notifications == null)
				throw new ArgumentNullException(nameof(notifications));

			var builder = new Builder(this);
			builder.AddRange(notifications);
			return builder.ToInboxIndex();
		}

		/// <summary>Removes the specified <see cref="Notification"/> if it exists within this index.</summary>
		/// <param name="notification">The notification to remove.</param>
		/// <returns>
		/// A <see cref="InboxIndex"/> with all previous contents except for the supplied notification.
		/// <para/>
		/// Unless the index holds it, this index will be unchanged.
		/// </returns>
		public InboxIndex Remove(Notification notification)
		{
			if (notification == null)
				throw new ArgumentNullException(nameof(notification));

			var builder = new Builder(this);
			builder.Remove(notification);
			return builder.ToInboxIndex();

		}

		/// <summary>Removes the specified <see cref="Notification"/>s which exist within this index.</summary>
		/// <param name="notifications">The notifications to remove.</param>
		/// <returns>
		/// A <see cref="InboxIndex"/> with all previous contents except for the supplied notifications.
		/// <para/>
		/// Unless the index holds them, this index will be unchanged.
		/// </returns>
		public InboxIndex RemoveRange(IEnumerable<Notification> notifications)
		{
			if (notifications == null)
				throw new ArgumentNullException(nameof(notifications));

			var builder = new Builder(this);
			builder.RemoveRange(notifications);
			return builder.ToInboxIndex();
		}

		/// <summary>Removes all current <see cref="Notification"/>s and adds the supplied ones.</summary>
		/// <param name="notifications">The notifications to add.</param>
		/// <returns>
		/// A <see cref="InboxIndex"/> of <paramref name="notifications"/>.
		/// <para/>
		/// Unless <see cref="Criteria"/> match, this index will be empty.
		/// </returns>
		public InboxIndex ResetNotifications(IEnumerable<Notification> notifications)
		{
			if (notifications == null)
				throw new ArgumentNullException(nameof(notifications));

			var builder = new Builder(this);
			builder.ResetNotifications(notifications);
			return builder.ToInboxIndex();
		}

		/// <summary>
		///	Changes how all <see cref="Notification"/>s are categorized into <see cref="GroupEntry"/>s.
		/// </summary>
		/// <param name="classifier">The new classifier.</param>
		public InboxIndex WithGroupClassifier(IGroupClassifier classifier)
		{
			if (classifier == null)
				throw new ArgumentNullException(nameof(classifier));

			var builder = new Builder(this);
			builder.SetGroupClassifier(classifier);
			return builder.ToInboxIndex();
		}

		/// <summary>Gets an <see cref="InboxIndex"/> with a different <see cref="Criteria"/> which is constructed from scratch from <see cref="Notification"/>s.</summary>
		public InboxIndex WithCriteria(Criteria criteria)
		{
			if (criteria == null)
				throw new ArgumentNullException(nameof(criteria));

			var builder = new Builder(this);
			builder.SetCriteria(criteria);
			return builder.ToInboxIndex();
		}

		/// <summary>Takes notifications from unfilteredNotifications, which need not be filtered by <see cref="Criteria.Filter"/>,
		/// but must be sorted by <see cref="Criteria.GroupSort"/>.
		/// </summary>
		public InboxIndex RunConstructionStep(ImmutableSortedSet<Notification> unfilteredNotifications)
		{
			var builder = ToBuilder();
			builder.RunConstructionStep(unfilteredNotifications);
			return builder.ToInboxIndex();
		}

		/// <summary>
		/// Fills the index with the supplied notifications as determined by <see cref="Criteria"/>.
		/// </summary>
		/// <param name="unfilteredNotifications">The supplied notifications may be a subset, but they must be ordered by <see cref="Criteria.GroupSort"/>.
		/// <para/>They may of course not be filtered by <see cref="Criteria.Filter"/> if filtering is unwanted.</param>
		public InboxIndex CompleteConstruction(ImmutableSortedSet<Notification> unfilteredNotifications)
		{
			var builder = ToBuilder();
			builder.CompleteConstruction(unfilteredNotifications);
			return builder.ToInboxIndex();
		}

		/// <summary>Stops or resumes construction of this index.</summary>
		/// <param name="isCompleted">Whether construction is readily finished.</param>
		public InboxIndex WithCompletionState(bool isCompleted)
		{
			var builder = ToBuilder();
			builder.SetCompletionState(isCompleted);
			return builder.ToInboxIndex();
		}

		/// <summary>
		/// Changes the reference date that date groups are symmetrical around.
		/// </summary>
		public InboxIndex WithReferenceDate(DateTimeOffset referenceDate)
		{
			var builder = ToBuilder();
			builder.SetReferenceDate(referenceDate);
			return builder.ToInboxIndex();
		}
	}
}
