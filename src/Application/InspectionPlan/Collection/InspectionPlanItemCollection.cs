using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Collection
{
	public class InspectionPlanItemCollection : IInspectionPlanItemCollection
	{
		/// <summary>
		/// Invariant: both dictionaries always hold the same set of items, each under its own Uuid
		/// here and its own Path below. Every mutation removes or adds in both, so Count,
		/// enumeration and the two indexers agree.
		/// </summary>
		private readonly ImmutableDictionary<Guid, InspectionPlanItem> _EntriesByUuid;
		private readonly ImmutableDictionary<PathInformation, InspectionPlanItem> _EntriesByPath;

		#region Constructor

		/// <summary>
		/// Private because callers must obtain instances through Empty and the mutation methods,
		/// which keep the two dictionaries in step.
		/// </summary>
		private InspectionPlanItemCollection(
			ImmutableDictionary<Guid, InspectionPlanItem> entriesByUuid,
			ImmutableDictionary<PathInformation, InspectionPlanItem> entriesByPath)
		{
			this._EntriesByUuid = entriesByUuid;
			this._EntriesByPath = entriesByPath;
		}

		#endregion

		#region Factory

		/// <summary>
		/// Gets an empty inspection plan collection.
		/// </summary>
		public static readonly InspectionPlanItemCollection Empty =
			new InspectionPlanItemCollection(
				ImmutableDictionary<Guid, InspectionPlanItem>.Empty,
				ImmutableDictionary<PathInformation, InspectionPlanItem>.Empty);

		#endregion

		#region Public Methods and Operators

		#region SetItem

		/// <summary>
		/// Sets the specified <see cref="InspectionPlanItem"/>. If the container already contains an item with this UUID or
		/// Path, it is replaced by the specified item.
		/// </summary>
		/// <param name="item">The item to set.</param>
		/// <returns>The <see cref="InspectionPlanItemCollection"/> with items added or replaced.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> is <c>null</c>.
		/// </exception>
		public InspectionPlanItemCollection SetItem(InspectionPlanItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Wrapping the item in a one-element array reuses the range logic, so single and bulk
			// sets follow identical replacement rules.
			return this.SetItemRange(new[] { item });
		}

		/// <summary>
		/// Sets the specified <see cref="InspectionPlanItem"/>. If the container already contains an item with this UUID or
		/// Path, it is replaced by the specified item. Same result as calling <see cref="SetItem"/> but also
		/// produces a report about which items were modified
		/// to be more efficient than doing both operations in a sequence.
		/// </summary>
		/// <param name="item">The item to set.</param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> and modified items with items added or replaced.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> is <c>null</c>.
		/// </exception>
		public (InspectionPlanItemCollection Tree, HashSet<InspectionPlanItem> Removed)
			SetItemAndReportModified(InspectionPlanItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// The null check must come before the array is built, because the range method does
			// not check individual elements for null.
			return this.SetItemRangeAndReportModified(new[] { item });
		}

		/// <summary>
		/// Sets the specified items. If the container already contains an item with this UUID or Path, it is replaced by the
		/// specified item.
		/// </summary>
		/// <param name="items">The items which should be set.</param>
		/// <returns>The <see cref="InspectionPlanItemCollection"/> with items added or replaced.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		public InspectionPlanItemCollection SetItemRange(IEnumerable<InspectionPlanItem> items)
		{
			// A null element inside items is not checked here, and the loop dereferences it.
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			var entriesByUuid = _EntriesByUuid.ToBuilder();
			var entriesByPath = _EntriesByPath.ToBuilder();
			foreach (var item in items)
			{
				if (entriesByUuid.TryGetValue(item.Uuid, out var previousItem))
				{
					// An item equal to the stored one is skipped, so setting unchanged items
					// leaves the builders untouched and the collection can return itself.
					if (item.Equals(previousItem))
						continue;

					// The old entry is removed under its own path, which may differ from the new
					// item's path when an item moves. Without this the old path would keep
					// pointing at a stale item.
					entriesByUuid.Remove(previousItem.Uuid);
					entriesByPath.Remove(previousItem.Path);
				}

				// An item with a different UUID may already sit at the new item's path. It is
				// evicted from both dictionaries so the path key stays unique. Example: A(uuid 1,
				// path /p) is stored and B(uuid 2, path /p) is set; A disappears entirely and B
				// takes /p.
				if (entriesByPath.TryGetValue(item.Path, out var previousPathItem))
				{
					entriesByUuid.Remove(previousPathItem.Uuid);
					entriesByPath.Remove(previousPathItem.Path);
				}

				entriesByUuid.Add(item.Uuid, item);
				entriesByPath.Add(item.Path, item);
			}

			var entriesByUuidImmutable = entriesByUuid.ToImmutable();
			var entriesByPathImmutable = entriesByPath.ToImmutable();

			// A builder that was never modified hands back its original dictionary from
			// ToImmutable, so reference equality detects a no-op and avoids a new instance. An add
			// followed by a remove of the same key still counts as modified.
			if (entriesByUuidImmutable == this._EntriesByUuid && entriesByPathImmutable == this._EntriesByPath)
				return this;

			return new InspectionPlanItemCollection(entriesByUuidImmutable, entriesByPathImmutable);
		}

		/// <summary>
		/// Sets the specified items. If the container already contains an item with this UUID or Path, it is replaced by the
		/// specified item. Same result as calling <see cref="SetItemRange"/> but also produces a
		/// report about which items were modified to be more efficient than doing both operations in a sequence.
		/// </summary>
		/// <param name="items">The items which should be set.</param>
		/// <returns>The <see cref="InspectionPlanItemCollection"/> and a set with modified items.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		public (InspectionPlanItemCollection Tree, HashSet<InspectionPlanItem> Removed)
			SetItemRangeAndReportModified(IEnumerable<InspectionPlanItem> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			var entriesByUuid = this._EntriesByUuid.ToBuilder();
			var entriesByPath = this._EntriesByPath.ToBuilder();
			var removed = new HashSet<InspectionPlanItem>();
			foreach (var item in items)
			{
				if (entriesByUuid.TryGetValue(item.Uuid, out var previousItem))
				{
					if (item.Equals(previousItem))
						continue;

					entriesByUuid.Remove(previousItem.Uuid);
					entriesByPath.Remove(previousItem.Path);
					// Recording the previous item here and the path-colliding item below means one
					// call can report up to three items: the old version, the displaced neighbour
					// and the new item.
					removed.Add(previousItem);
				}

				if (entriesByPath.TryGetValue(item.Path, out var previousPathItem))
				{
					entriesByUuid.Remove(previousPathItem.Uuid);
					entriesByPath.Remove(previousPathItem.Path);
					removed.Add(previousPathItem);
				}

				// The new item is recorded as well as anything it displaced. The returned set
				// therefore holds both evicted and added items, and never holds items skipped as
				// equal. Example: replacing A(uuid 1, /p) with A'(uuid 1, /q) yields {A, A'}.
				removed.Add(item);
				entriesByUuid.Add(item.Uuid, item);
				entriesByPath.Add(item.Path, item);
			}

			var entriesByUuidImmutable = entriesByUuid.ToImmutable();
			var entriesByPathImmutable = entriesByPath.ToImmutable();

			// When every input equalled its stored item, the set is empty and the same instance is
			// returned.
			if (entriesByUuidImmutable == this._EntriesByUuid && entriesByPathImmutable == this._EntriesByPath)
				return (this, removed);

			return (new InspectionPlanItemCollection(entriesByUuidImmutable, entriesByPathImmutable), removed);
		}

		#endregion

		#region Remove

		/// <summary>
		/// Removes the item with the specified <see cref="InspectionPlanItem"/> from the collection.
		/// </summary>
		/// <param name="item">
		/// The <see cref="InspectionPlanItem"/> of the to-be-removed item.
		/// </param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> with the item removed.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> is <c>null</c>.
		/// </exception>
		public InspectionPlanItemCollection Remove(InspectionPlanItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// A UUID that is not present leaves the collection unchanged and returns the same
			// instance.
			if (!this._EntriesByUuid.TryGetValue(item.Uuid, out var entryByUuid))
				return this;

			// Removal requires the stored item to equal the argument. A differing copy with the
			// same UUID is ignored rather than removing the current version.
			if (!entryByUuid.Equals(item))
				return this;

			return new InspectionPlanItemCollection(
				this._EntriesByUuid.Remove(item.Uuid),
				this._EntriesByPath.Remove(item.Path));
		}

		/// <summary>
		/// Removes the item with the specified UUID from the collection.
		/// </summary>
		/// <param name="uuid">The UUID of the to-be-removed item.</param>
		/// <returns>The <see cref="InspectionPlanItemCollection"/> with the item removed.</returns>
		public InspectionPlanItemCollection Remove(Guid uuid)
		{
			if (!this._EntriesByUuid.TryGetValue(uuid, out var item))
				return this;

			// The path key is taken from the stored item, so both dictionaries lose the same
			// entry.
			return new InspectionPlanItemCollection(
				this._EntriesByUuid.Remove(uuid),
				this._EntriesByPath.Remove(item.Path));
		}

		/// <summary>
		/// Removes the item with the specified <see cref="PathInformation"/> from the collection.
		/// </summary>
		/// <param name="path">
		/// The <see cref="PathInformation"/> of to-be-removed item.
		/// </param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> with the item removed.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="path"/> is <c>null</c>.
		/// </exception>
		public InspectionPlanItemCollection Remove(PathInformation path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			if (!this._EntriesByPath.TryGetValue(path, out var item))
				return this;

			// The UUID comes from the item found by path, which keeps both indexes consistent.
			return new InspectionPlanItemCollection(
				this._EntriesByUuid.Remove(item.Uuid),
				this._EntriesByPath.Remove(path));
		}

		/// <summary>
		/// Removes items from the collection. Any other items in the collection are not affected.
		/// </summary>
		/// <param name="items">
		/// The collection of <see cref="InspectionPlanItem"/> that should be removed from the collection.
		/// </param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> with the items removed.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		public InspectionPlanItemCollection RemoveRange(IEnumerable<InspectionPlanItem> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			var entriesByUuid = this._EntriesByUuid.ToBuilder();
			var entriesByPath = this._EntriesByPath.ToBuilder();
			foreach (var item in items)
			{
				// The lookup runs against the original dictionary, not the builder, so an item
				// listed twice in the input is removed once and causes no error.
				if (this._EntriesByUuid.TryGetValue(item.Uuid, out var entryByUuid)
				    && entryByUuid.Equals(item))
				{
					entriesByUuid.Remove(item.Uuid);
					entriesByPath.Remove(item.Path);
				}
			}

			var entriesByUuidImmutable = entriesByUuid.ToImmutable();
			var entriesByPathImmutable = entriesByPath.ToImmutable();

			if (entriesByUuidImmutable == this._EntriesByUuid && entriesByPathImmutable == this._EntriesByPath)
				return this;

			return new InspectionPlanItemCollection(entriesByUuidImmutable, entriesByPathImmutable);
		}

		/// <summary>
		/// Removes items from the collection that is below the given <see cref="PathInformation"/>.
		/// </summary>
		/// <param name="path">
		/// The <see cref="PathInformation"/> whose descendants should be removed from the collection.
		/// </param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> with the items removed.
		/// </returns>
		public InspectionPlanItemCollection RemoveTree(PathInformation path)
		{
			var entriesByUuid = this._EntriesByUuid.ToBuilder();
			var entriesByPath = this._EntriesByPath.ToBuilder();
			// The query enumerates this immutable instance while only the builders change, so
			// removing entries during the loop cannot disturb the iteration. Which items match
			// depends solely on PathInformation.IsBelow.
			foreach (var item in this.Where(i => i.Path.IsBelow(path)))
			{
				entriesByUuid.Remove(item.Uuid);
				entriesByPath.Remove(item.Path);
			}

			var entriesByUuidImmutable = entriesByUuid.ToImmutable();
			var entriesByPathImmutable = entriesByPath.ToImmutable();

			if (entriesByUuidImmutable == this._EntriesByUuid && entriesByPathImmutable == this._EntriesByPath)
				return this;

			return new InspectionPlanItemCollection(entriesByUuidImmutable, entriesByPathImmutable);
		}

		/// <summary>
		/// Removes items from the collection that is below the given <see cref="PathInformation"/>. Same result as calling
		/// <see cref="RemoveTree"/> but also produces a
		/// report about which items were removed to be more efficient than doing both operations in a sequence.
		/// </summary>
		/// <param name="path">
		/// The <see cref="PathInformation"/> whose descendants should be removed from the collection.
		/// </param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> and a set with removed items.
		/// </returns>
		public (InspectionPlanItemCollection Tree, HashSet<InspectionPlanItem> Removed)
			RemoveTreeAndReportRemoved(PathInformation path)
		{
			var entriesByUuid = this._EntriesByUuid.ToBuilder();
			var entriesByPath = this._EntriesByPath.ToBuilder();
			var removed = new HashSet<InspectionPlanItem>();
			// Each matching item goes into the report, so an empty set means nothing matched and
			// the same instance is returned.
			foreach (var item in this.Where(i => i.Path.IsBelow(path)))
			{
				entriesByUuid.Remove(item.Uuid);
				entriesByPath.Remove(item.Path);
				removed.Add(item);
			}

			var entriesByUuidImmutable = entriesByUuid.ToImmutable();
			var entriesByPathImmutable = entriesByPath.ToImmutable();

			if (entriesByUuidImmutable == this._EntriesByUuid && entriesByPathImmutable == this._EntriesByPath)
				return (this, removed);

			return (new InspectionPlanItemCollection(entriesByUuidImmutable, entriesByPathImmutable), removed);
		}

		/// <summary>
		/// Removes items from the collection that is below the specified <see cref="PathInformation">paths</see> and
		/// produces a report about which items were removed.
		/// </summary>
		/// <param name="paths">
		/// The <see cref="PathInformation">paths</see> whose descendants should be removed from the collection.
		/// </param>
		/// <returns>
		/// The <see cref="InspectionPlanItemCollection"/> and a set with removed items.
		/// </returns>
		private (InspectionPlanItemCollection Tree, HashSet<InspectionPlanItem> Removed)
			RemoveTreeRangeAndReportRemoved(IEnumerable<PathInformation> paths)
		{
			var entriesByUuid = this._EntriesByUuid.ToBuilder();
			var entriesByPath = this._EntriesByPath.ToBuilder();
			var removed = new HashSet<InspectionPlanItem>();
			// The paths are materialised once because IsBelowAny walks them for every item in the
			// collection. A lazy input would otherwise be re-enumerated per item.
			var pathList = paths.ToList();
			// The cost is items times paths IsBelow checks.
			foreach (var item in this.Where(i => IsBelowAny(i.Path, pathList)))
			{
				entriesByUuid.Remove(item.Uuid);
				entriesByPath.Remove(item.Path);
				removed.Add(item);
			}

			var entriesByUuidImmutable = entriesByUuid.ToImmutable();
			var entriesByPathImmutable = entriesByPath.ToImmutable();

			if (entriesByUuidImmutable == this._EntriesByUuid && entriesByPathImmutable == this._EntriesByPath)
				return (this, removed);

			return (new InspectionPlanItemCollection(entriesByUuidImmutable, entriesByPathImmutable), removed);
		}

		/// <summary>
		/// Returns true when path lies below at least one of the trees. An empty trees sequence
		/// matches nothing.
		/// </summary>
		private static bool IsBelowAny(PathInformation path, IEnumerable<PathInformation> trees)
		{
			return trees.Any(path.IsBelow);
		}

		#endregion

		#endregion

		#region Explicit Methods

		IInspectionPlanItemCollection IInspectionPlanItemCollection.SetItem(InspectionPlanItem item)
		{
			return this.SetItem(item);
		}

		(IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> ModifiedItems)
			IInspectionPlanItemCollection.SetItemAndReportModified(InspectionPlanItem item)
		{
			// The tuple is rebuilt so the concrete collection converts to the interface type
			// required by the explicit implementation.
			var result = this.SetItemAndReportModified(item);
			return (result.Tree, result.Removed);
		}

		IInspectionPlanItemCollection IInspectionPlanItemCollection.SetItemRange(IEnumerable<InspectionPlanItem> items)
		{
			return this.SetItemRange(items);
		}

		(IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> ModifiedItems)
			IInspectionPlanItemCollection.SetItemRangeAndReportModified(IEnumerable<InspectionPlanItem> items)
		{
			var result = this.SetItemRangeAndReportModified(items);
			return (result.Tree, result.Removed);
		}

		IInspectionPlanItemCollection IInspectionPlanItemCollection.Remove(InspectionPlanItem item)
		{
			return this.Remove(item);
		}

		IInspectionPlanItemCollection IInspectionPlanItemCollection.Remove(Guid uuid)
		{
			return this.Remove(uuid);
		}

		IInspectionPlanItemCollection IInspectionPlanItemCollection.Remove(PathInformation path)
		{
			return this.Remove(path);
		}

		IInspectionPlanItemCollection IInspectionPlanItemCollection.RemoveRange(
			IEnumerable<InspectionPlanItem> items)
		{
			return this.RemoveRange(items);
		}

		(IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> RemovedItems)
			IInspectionPlanItemCollection.RemoveTreeAndReportRemoved(PathInformation path)
		{
			var result = this.RemoveTreeAndReportRemoved(path);
			return (result.Tree, result.Removed);
		}

		(IInspectionPlanItemCollection Collection, HashSet<InspectionPlanItem> RemovedItems)
			IInspectionPlanItemCollection.RemoveTreeRangeAndReportRemoved(IEnumerable<PathInformation> paths)
		{
			var result = this.RemoveTreeRangeAndReportRemoved(paths);
			return (result.Tree, result.Removed);
		}

		IInspectionPlanItemCollection IInspectionPlanItemCollection.RemoveTree(PathInformation path)
		{
			return this.RemoveTree(path);
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Gets the item with the specified UUID.
		/// </summary>
		/// <param name="uuid">The UUID of the item which should be retrieved.</param>
		/// <returns>The <see cref="InspectionPlanItem"/> with the specified UUID.</returns>
		public InspectionPlanItem this[Guid uuid] =>
			this._EntriesByUuid.GetValueOrDefault(uuid);


		/// <summary>
		/// Gets the item with the specified <see cref="PathInformation"/>.
		/// </summary>
		/// <param name="path">The <see cref="PathInformation"/> of the item which should be retrieved.</param>
		/// <returns>The <see cref="InspectionPlanItem"/> with the specified <see cref="PathInformation"/>.</returns>
		public InspectionPlanItem this[PathInformation path] =>
			this._EntriesByPath.GetValueOrDefault(path);

		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of elements contained in the collection.
		/// </summary>
		public int Count => this._EntriesByUuid.Count;

		#endregion

		#region Operations

		/// <summary>
		/// Checks if the collection contains the specified item.
		/// </summary>
		/// <param name="item">The item which should be checked.</param>
		/// <returns><c>true</c> if the collection contains the specified item, otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> is <c>null</c>.
		/// </exception>
		public bool Contains(InspectionPlanItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// The key/value pair comparison needs both the UUID and an equal stored value. A
			// different version with the same UUID returns false, whereas Contains(Guid) would
			// return true.
			return this._EntriesByUuid.Contains(new KeyValuePair<Guid, InspectionPlanItem>(item.Uuid, item));
		}

		/// <summary>
		/// Checks if the collection contains the specified UUID.
		/// </summary>
		/// <param name="uuid">The UUID which should be checked for.</param>
		/// <returns><c>true</c> if the collection contains the specified UUID, otherwise <c>false</c>.</returns>
		public bool Contains(Guid uuid)
		{
			return this._EntriesByUuid.ContainsKey(uuid);
		}

		/// <summary>
		/// Checks if the collection contains the specified <see cref="PathInformation"/>.
		/// </summary>
		/// <param name="path">The <see cref="PathInformation"/> which should be checked for.</param>
		/// <returns><c>true</c> if the collection contains the specified <see cref="PathInformation"/>, otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="path"/> is <c>null</c>.
		/// </exception>
		public bool Contains(PathInformation path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			return this._EntriesByPath.ContainsKey(path);
		}

		/// <summary>
		/// Tries to get a specific item.
		/// </summary>
		/// <param name="uuid">The UUID which the value is associated with.</param>
		/// <param name="item">Receives the value if the key was found; otherwise the default for type <see cref="InspectionPlanItem"/>.</param>
		/// <returns><c>true</c> if the collection contains the specified UUID, otherwise <c>false</c>.</returns>
		public bool TryGetValue(Guid uuid, out InspectionPlanItem item)
		{
			return this._EntriesByUuid.TryGetValue(uuid, out item);
		}

		/// <summary>
		/// Tries to get a specific item.
		/// </summary>
		/// <param name="path">The <see cref="PathInformation"/> which the value is associated with.</param>
		/// <param name="item">Receives the value if the key was found; otherwise the default for type <see cref="InspectionPlanItem"/>.</param>
		/// <returns><c>true</c> if the collection contains the specified <see cref="PathInformation"/>, otherwise <c>false</c>.</returns>
		public bool TryGetValue(PathInformation path, out InspectionPlanItem item)
		{
			return this._EntriesByPath.TryGetValue(path, out item);
		}

		/// <summary>
		/// Gets all children of a item.
		/// </summary>
		/// <param name="uuid">UUID of the item whose children should be returned.</param>
		/// <returns>All children of the item specified by <paramref name="uuid"/>.</returns>
		public IEnumerable<InspectionPlanItem> GetChildren(Guid uuid)
		{
			// An unknown UUID yields an empty sequence rather than null, so callers can always
			// enumerate the result.
			return this.TryGetValue(uuid, out var item)
				? this.SearchChildren(item)
				: new InspectionPlanItem[0];
		}

		private IEnumerable<InspectionPlanItem> SearchChildren(InspectionPlanItem item)
		{
			// The depth check restricts the result to direct children. Example: a parent at depth
			// 2 gets only depth-3 items below its path, not depth-4 grandchildren. Every call
			// scans the whole collection.
			return this.Where(i => i.Depth == item.Depth + 1 && i.Path.IsBelow(item.Path));
		}

		/// <summary>
		/// Gets all children of a item.
		/// </summary>
		/// <param name="path">The <see cref="PathInformation"/> of the item whose children should be returned.</param>
		/// <returns>All children of the item specified by <paramref name="path"/>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="path"/> is <c>null</c>.
		/// </exception>
		public IEnumerable<InspectionPlanItem> GetChildren(PathInformation path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			// An unknown path yields an empty sequence, the same as the UUID overload.
			return this.TryGetValue(path, out var item)
				? this.SearchChildren(item)
				: ImmutableList<InspectionPlanItem>.Empty;
		}

		/// <summary>
		/// Gets all Descendants of a item.
		/// </summary>
		/// <param name="path">The <see cref="PathInformation"/> of the item whose descendants should be returned.</param>
		/// <returns>All descendants of the item specified by <paramref name="path"/>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="path"/> is <c>null</c>.
		/// </exception>
		public IEnumerable<InspectionPlanItem> GetDescendants(PathInformation path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			return this.TryGetValue(path, out var item)
				? this.SearchDescendants(item)
				: ImmutableList<InspectionPlanItem>.Empty;
		}

		private IEnumerable<InspectionPlanItem> SearchDescendants(InspectionPlanItem item)
		{
			// Depth greater than the item's own excludes the item itself and any same-depth
			// entries, whatever IsBelow returns for equal paths.
			return this.Where(i => i.Depth > item.Depth && i.Path.IsBelow(item.Path));
		}

		/// <summary>
		/// Gets the parent of a item.
		/// </summary>
		/// <param name="uuid">UUID of the item.</param>
		/// <returns>The parent of the item, or <c>null</c> if no item with the specified UUID could be found or the item is the root.</returns>
		public InspectionPlanItem GetParent(Guid uuid)
		{
			// An unknown UUID returns null, the same as for a root item, so callers cannot tell
			// the two cases apart.
			if (!this.TryGetValue(uuid, out var item))
				return null;

			return this.GetParent(item.Path);
		}

		/// <summary>
		/// Gets the parent of a item.
		/// </summary>
		/// <param name="path">The <see cref="PathInformation"/> of the item.</param>
		/// <returns>The parent of the item, or <c>null</c> if the item is the root or no item exists at the parent path.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="path"/> is <c>null</c>.
		/// </exception>
		public InspectionPlanItem GetParent(PathInformation path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			if (path.IsRoot)
				return null;

			var parentPath = path.ParentPath;
			// The indexer returns null when no item is stored at the parent path, so a missing
			// intermediate node is reported as "no parent".
			return this[parentPath];
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
		/// </returns>
		public virtual IEnumerator<InspectionPlanItem> GetEnumerator()
		{
			// Enumeration yields each item once because both dictionaries hold the same items. The
			// order follows the immutable dictionary's hashing and is not a tree or insertion
			// order.
			return this._EntriesByPath.Values.GetEnumerator(); // only the items, not the key/value pairs of the dictionary
		}

		/// <inheritdoc />
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
