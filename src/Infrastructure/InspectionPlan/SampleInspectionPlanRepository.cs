using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan.Repositories;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan
{
	/// <summary>
	/// This class is a simple mockup implementation of an inspection plan repository, which gives access to a list of in-memory stored sample inspection plan items.
	/// </summary>
	public sealed class SampleInspectionPlanRepository : IInspectionPlanRepository, IDisposable
	{
		private readonly ImmutableDictionary<Guid, InspectionPlanItem> _InspectionPlanItemsByUuid;
		private readonly ImmutableDictionary<PathInformation, InspectionPlanItem> _InspectionPlanItemsByPath;
		private readonly AttributesConfiguration _AttributesConfiguration;

		/// <summary>
		/// Initializes a new instance of the <see cref="SampleInspectionPlanRepository"/> class.
		/// </summary>
		/// <param name="inspectionPlanItems">The inspection plan items.</param>
		/// <param name="attributesConfiguration">The attributes configuration.</param>
		/// <exception cref="ArgumentNullException">
		/// inspectionPlanItems
		/// or
		/// attributesConfiguration
		/// </exception>
		public SampleInspectionPlanRepository(IEnumerable<InspectionPlanItem> inspectionPlanItems, AttributesConfiguration attributesConfiguration)
		{
			if (inspectionPlanItems == null)
				throw new ArgumentNullException(nameof(inspectionPlanItems));
			_AttributesConfiguration = attributesConfiguration ?? throw new ArgumentNullException(nameof(attributesConfiguration));

			// ToImmutableDictionary throws an ArgumentException if two items share a Uuid, so each
			// item must have a unique Uuid.
			_InspectionPlanItemsByUuid = inspectionPlanItems.ToImmutableDictionary(i => i.Uuid);
			// Built from the by-Uuid values, so both dictionaries hold the same set of items. Two
			// items with the same Path also make construction throw, so paths must be unique too.
			_InspectionPlanItemsByPath = _InspectionPlanItemsByUuid.Values.ToImmutableDictionary(i => i.Path);
		}

		/// <summary>
		/// Get a part by its uuid asynchronous.
		/// </summary>
		/// <param name="partUuid">The UUID of this part.</param>
		/// <param name="fetchAttributes">If true, the attributes of the part is also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the part.
		/// </returns>
		public Task<InspectionPlanItem> GetPartAsync(Guid partUuid, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			// A Uuid that exists but belongs to a characteristic gives null, the same as an
			// unknown Uuid. It does not throw.
			if (_InspectionPlanItemsByUuid.TryGetValue(partUuid, out InspectionPlanItem item) && item.Type == InspectionPlanEntity.Part)
				return Task.FromResult(item);
			return Task.FromResult((InspectionPlanItem)null);
		}

		/// <summary>
		/// Get a part by its path asynchronous.
		/// </summary>
		/// <param name="partPath">The path of this part.</param>
		/// <param name="fetchAttributes">If true, the attributes of the part is also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the part.
		/// </returns>
		public Task<InspectionPlanItem> GetPartAsync(PathInformation partPath, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			if (partPath == null)
				throw new ArgumentNullException(nameof(partPath));
			// A path that belongs to a characteristic gives null, the same as a path that is not
			// found.
			if (_InspectionPlanItemsByPath.TryGetValue(partPath, out InspectionPlanItem item) && item.Type == InspectionPlanEntity.Part)
				return Task.FromResult(item);
			return Task.FromResult((InspectionPlanItem)null);
		}

		/// <summary>
		/// Get a list of parts by their uuids asynchronous.
		/// </summary>
		/// <param name="partUuids">The part UUIDs.</param>
		/// <param name="fetchAttributes">If true, the attributes of the parts are also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the parts.
		/// </returns>
		/// <exception cref="ArgumentNullException">partUuids</exception>
		public Task<IImmutableList<InspectionPlanItem>> GetPartsAsync(IEnumerable<Guid> partUuids, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			if (partUuids == null)
				throw new ArgumentNullException(nameof(partUuids));
			var result = new List<InspectionPlanItem>();
			// The result keeps the order of the input. Unknown ids and ids of the wrong type are
			// skipped without error. An id given twice adds the item twice.
			foreach (var inspectionPlanItemUuid in partUuids)
				if (_InspectionPlanItemsByUuid.TryGetValue(inspectionPlanItemUuid, out InspectionPlanItem item) && item.Type == InspectionPlanEntity.Part)
					result.Add(item);
			return Task.FromResult((IImmutableList<InspectionPlanItem>)result.ToImmutableList());
		}

		/// <summary>
		/// Gets all parts below a specific path asynchronous.
		/// </summary>
		/// <param name="partPath">The part path.</param>
		/// <param name="depth">The depth of the items that should be returned.</param>
		/// <param name="fetchAttributes">If true, the attributes of the parts are also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the parts.
		/// </returns>
		/// <exception cref="ArgumentNullException">partPath</exception>
		public Task<IImmutableList<InspectionPlanItem>> GetPartsAsync(PathInformation partPath, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			if (partPath == null)
				throw new ArgumentNullException(nameof(partPath));

			// An unknown path, or a path that is not a part, gives an empty list rather than null.
			if (!_InspectionPlanItemsByPath.TryGetValue(partPath, out InspectionPlanItem parentPart) || parentPart.Type != InspectionPlanEntity.Part)
				return Task.FromResult((IImmutableList<InspectionPlanItem>)ImmutableList<InspectionPlanItem>.Empty);

			depth = Math.Max((ushort)0, depth);

			// For parts, depth 0 means "the part itself", so the result is a one-item list holding
			// the requested part.
			if (depth == 0)
				return Task.FromResult((IImmutableList<InspectionPlanItem>)new[] { parentPart }.ToImmutableList());

			// The result order follows the dictionary's enumeration order, not any order by path.
			// Depth counts path levels relative to partPath. For example, with a partPath of 2
			// levels and depth 1, only parts with up to 3 path levels are kept.
			return Task.FromResult((IImmutableList<InspectionPlanItem>)_InspectionPlanItemsByPath.Values
				.Where(i =>
				   i.Type == InspectionPlanEntity.Part &&
				   i.Path.IsBelow(partPath) &&
				   i.Path.Count - partPath.Count <= depth)
				.ToImmutableList());
		}

		/// <summary>
		/// Get a characteristic by its uuid asynchronous.
		/// </summary>
		/// <param name="characteristicUuid">The UUID of the characteristic.</param>
		/// <param name="fetchAttributes">If true, the attributes of the characteristic are also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the characteristic.
		/// </returns>
		public Task<InspectionPlanItem> GetCharacteristicAsync(Guid characteristicUuid, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			// A Uuid of a part gives null here, the same as an unknown Uuid.
			if (_InspectionPlanItemsByUuid.TryGetValue(characteristicUuid, out InspectionPlanItem item) && item.Type == InspectionPlanEntity.Characteristic)
				return Task.FromResult(item);
			return Task.FromResult((InspectionPlanItem)null);
		}

		/// <summary>
		/// Gets a list of characteristics by their uuids asynchronous.
		/// </summary>
		/// <param name="characteristicUuids">The characteristic UUIDs.</param>
		/// <param name="fetchAttributes">If true, the attributes of the characteristics are also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the characteristics.
		/// </returns>
		/// <exception cref="ArgumentNullException">characteristicUuids</exception>
		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync(IEnumerable<Guid> characteristicUuids, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			if (characteristicUuids == null)
				throw new ArgumentNullException(nameof(characteristicUuids));
			var result = new List<InspectionPlanItem>();
			// The result keeps the input order. Unknown ids and part ids are skipped, and an id
			// given twice adds the item twice.
			foreach (var inspectionPlanItemUuid in characteristicUuids)
				if (_InspectionPlanItemsByUuid.TryGetValue(inspectionPlanItemUuid, out InspectionPlanItem item) && item.Type == InspectionPlanEntity.Characteristic)
					result.Add(item);
			return Task.FromResult((IImmutableList<InspectionPlanItem>)result.ToImmutableList());
		}

		/// <summary>
		/// Get a list of characteristics below a specific path asynchronous.
		/// </summary>
		/// <param name="partPath">The part path.</param>
		/// <param name="depth">The depth of the characteristics that should be returned.</param>
		/// <param name="fetchAttributes">If true, the attributes of the characteristics are also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the characteristics.
		/// </returns>
		/// <exception cref="ArgumentNullException">partPath</exception>
		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync(PathInformation partPath, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			if (partPath == null)
				throw new ArgumentNullException(nameof(partPath));

			// An unknown path, or a path that is not a part, gives an empty list rather than null.
			if (!_InspectionPlanItemsByPath.TryGetValue(partPath, out InspectionPlanItem parentPart) || parentPart.Type != InspectionPlanEntity.Part)
				return Task.FromResult((IImmutableList<InspectionPlanItem>)ImmutableList<InspectionPlanItem>.Empty);

			depth = Math.Max((ushort)0, depth);
			// Unlike GetPartsAsync, depth 0 gives no items here, because a part is not a
			// characteristic.
			if (depth == 0)
				return Task.FromResult((IImmutableList<InspectionPlanItem>)ImmutableList<InspectionPlanItem>.Empty);

			// The result order follows the dictionary's enumeration order.
			return Task.FromResult((IImmutableList<InspectionPlanItem>)_InspectionPlanItemsByPath.Values
				.Where(i =>
				   i.Type == InspectionPlanEntity.Characteristic &&
				   i.Path.ParentPartPath == partPath &&
				   i.Path.Count - partPath.Count <= depth)
				.ToImmutableList());
		}

		/// <summary>
		/// Gets a list of characteristics below a specific path asynchronous.
		/// </summary>
		/// <param name="partPath">The part path.</param>
		/// <param name="attributeFilter">The attribute filter.</param>
		/// <param name="nameFilter">The name filter.</param>
		/// <param name="depth">The depth.</param>
		/// <param name="fetchAttributes">if set to <c>true</c> the attributes of the characteristics are also returned.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// A task that represents the asynchronous operation.
		/// The task result contains the characteristics.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// partPath
		/// or
		/// attributeFilter
		/// or
		/// nameFilter
		/// or
		/// partPath
		/// </exception>
		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync(PathInformation partPath, AttributeFilterConditions attributeFilter, string nameFilter, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default)
		{
			if (partPath == null)
				throw new ArgumentNullException(nameof(partPath));
			if (attributeFilter == null)
				throw new ArgumentNullException(nameof(attributeFilter));
			if (nameFilter == null)
				throw new ArgumentNullException(nameof(nameFilter));
			if (partPath == null)
				throw new ArgumentNullException(nameof(partPath));

			// An unknown path, or a path that is not a part, gives an empty list before any filter
			// is built.
			if (!_InspectionPlanItemsByPath.TryGetValue(partPath, out InspectionPlanItem parentPart) || parentPart.Type != InspectionPlanEntity.Part)
				return Task.FromResult((IImmutableList<InspectionPlanItem>)ImmutableList<InspectionPlanItem>.Empty);

			depth = Math.Max((ushort)0, depth);
			// Depth 0 returns an empty list before filtering, as in the unfiltered overload.
			if (depth == 0)
				return Task.FromResult((IImmutableList<InspectionPlanItem>)ImmutableList<InspectionPlanItem>.Empty);

			// This query is deferred. It runs, together with any filter applied below, only when
			// ToImmutableList enumerates it.
			IEnumerable<InspectionPlanItem> items = _InspectionPlanItemsByPath.Values
				.Where(i =>
				   i.Type == InspectionPlanEntity.Characteristic &&
				   i.Path.ParentPartPath == partPath &&
				   i.Path.Count - partPath.Count <= depth);

			// nameFilter.Any() tests the string's characters, so an empty name filter counts as
			// "no name filter". The CharacteristicFilter is built only when at least one of the
			// two filters has content. Otherwise all matching characteristics are returned
			// unfiltered.
			if (attributeFilter.Any() || nameFilter.Any())
			{
				// The filter is given the attributes configuration held by this repository, so
				// filtering depends on the configuration passed to the constructor.
				CharacteristicFilter characteristicFilter = new CharacteristicFilter(attributeFilter, nameFilter, _AttributesConfiguration);
				items = characteristicFilter.Apply(items);
			}

			return Task.FromResult((IImmutableList<InspectionPlanItem>)items.ToImmutableList());
		}

		/// <summary>
		/// Disposes this repository.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
