/*
 * Forwards part and characteristic lookups to an injected inspection plan repository, passing true
 * for the repository's boolean argument on every public lookup. Characteristic lookups by part
 * UUID first fetch the part with that argument set to false, then reuse the matching path-based
 * overload, so both routes share one result-building step. The path-based overloads request
 * characteristics down to depth ushort.MaxValue and wrap the list in an
 * InspectionPlanItemCollection. Disposing the service disposes the repository.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan.Repositories;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Collection;

#endregion

// ReSharper disable MemberCanBeInternal

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service
{
	public sealed class InspectionPlanService : IInspectionPlanService, IDisposable
	{
		#region Construction

		public InspectionPlanService( IInspectionPlanRepository inspectionPlanRepository )
		{
			// Rejecting null here lets every member use the field without checks.
			_InspectionPlanRepository = inspectionPlanRepository ?? throw new ArgumentNullException( nameof( inspectionPlanRepository ) );
		}

		#endregion

		#region IInspectionPlanService Members

		/// <summary>
		/// These forwarders pass their arguments through unchanged and add true as the repository's
		/// boolean argument.
		/// </summary>
		public Task<InspectionPlanItem> GetPartAsync( Guid partUuid, CancellationToken cancellationToken = default )
		{
			return _InspectionPlanRepository.GetPartAsync( partUuid, true, cancellationToken );
		}

		public Task<InspectionPlanItem> GetPartAsync( PathInformation partPath, CancellationToken cancellationToken = default )
		{
			return _InspectionPlanRepository.GetPartAsync( partPath, true, cancellationToken );
		}

		public Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( IEnumerable<Guid> partUuids, CancellationToken cancellationToken = default )
		{
			return _InspectionPlanRepository.GetPartsAsync( partUuids, true, cancellationToken );
		}

		/// <summary>
		/// The depth is a ushort, so callers can request 0 to 65535 levels below the given path.
		/// </summary>
		public Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( PathInformation partPath, ushort depth, CancellationToken cancellationToken = default )
		{
			return _InspectionPlanRepository.GetPartsAsync( partPath, depth, true, cancellationToken );
		}

		public Task<InspectionPlanItem> GetCharacteristicAsync( Guid characteristicUuid, CancellationToken cancellationToken = default )
		{
			return _InspectionPlanRepository.GetCharacteristicAsync( characteristicUuid, true, cancellationToken );
		}

		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( IEnumerable<Guid> characteristicUuids, CancellationToken cancellationToken = default )
		{
			return _InspectionPlanRepository.GetCharacteristicsAsync( characteristicUuids, true, cancellationToken );
		}

		public async Task<InspectionPlanItemCollection> GetCharacteristicsAsync( Guid partUuid, CancellationToken cancellationToken = default )
		{
			// Only the part's Path is used, and this lookup passes false where the public methods
			// pass true.
			InspectionPlanItem? part = await _InspectionPlanRepository.GetPartAsync( partUuid, false, cancellationToken ).ConfigureAwait( false );
			// An unknown part UUID yields an empty collection rather than null or an exception.
			if( part == null )
				return InspectionPlanItemCollection.Empty;

			// Delegating keeps the depth and collection building in one place for both the UUID
			// and the path route.
			return await GetCharacteristicsAsync( part.Path, cancellationToken ).ConfigureAwait( false );
		}

		public async Task<InspectionPlanItemCollection> GetCharacteristicsAsync( Guid partUuid, AttributeFilterConditions? attributeFilter, string? nameFilter, CancellationToken cancellationToken = default )
		{
			InspectionPlanItem? part = await _InspectionPlanRepository.GetPartAsync( partUuid, false, cancellationToken ).ConfigureAwait( false );
			if( part == null )
				return InspectionPlanItemCollection.Empty;

			// Both filters go on to the path overload unchanged, including when they are null.
			return await GetCharacteristicsAsync( part.Path, attributeFilter, nameFilter, cancellationToken ).ConfigureAwait( false );
		}

		public async Task<InspectionPlanItemCollection> GetCharacteristicsAsync( PathInformation partPath, CancellationToken cancellationToken = default )
		{
			// Passing ushort.MaxValue (65535) asks for the deepest depth the parameter can
			// express, so characteristics nested below the part are included, not only its direct
			// children.
			IImmutableList<InspectionPlanItem> characteristics = await _InspectionPlanRepository.GetCharacteristicsAsync( partPath, ushort.MaxValue, true, cancellationToken ).ConfigureAwait( false );

			// Starting from Empty and calling SetItemRange builds the collection type the
			// interface returns from the repository's immutable list.
			return InspectionPlanItemCollection.Empty.SetItemRange( characteristics );
		}

		public async Task<InspectionPlanItemCollection> GetCharacteristicsAsync( PathInformation partPath, AttributeFilterConditions? attributeFilter, string? nameFilter, CancellationToken cancellationToken = default )
		{
			// Null filters reach the repository as null, so how they narrow the result is left to
			// it.
			IImmutableList<InspectionPlanItem> characteristics = await _InspectionPlanRepository.GetCharacteristicsAsync( partPath, attributeFilter, nameFilter, ushort.MaxValue, true, cancellationToken ).ConfigureAwait( false );

			return InspectionPlanItemCollection.Empty.SetItemRange( characteristics );
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The service owns the repository and disposes it.
		/// </summary>
		public void Dispose()
		{
			// Any lookup made after this call still goes to the disposed repository.
			_InspectionPlanRepository.Dispose();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Assigned once in the constructor and shared by every lookup and by Dispose.
		/// </summary>
		private readonly IInspectionPlanRepository _InspectionPlanRepository;

		#endregion
	}
}
