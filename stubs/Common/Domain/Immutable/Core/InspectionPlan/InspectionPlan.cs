// Stand-in replacement for the inspection plan domain of the outside common domain library:
// inspection plan items and the repository contract with its empty implementation.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan
{
	/// <summary>
	/// A part or characteristic; its kind and name come from the last element of its path.
	/// </summary>
	public sealed class InspectionPlanItem : IEquatable<InspectionPlanItem>
	{
		public InspectionPlanItem( Guid uuid, PathInformation path )
			: this( uuid, path, EntityAttributeCollection.Empty )
		{ }

		public InspectionPlanItem( Guid uuid, PathInformation path, EntityAttributeCollection entityAttributes )
		{
			Uuid = uuid;
			Path = path ?? throw new ArgumentNullException( nameof( path ) );
			EntityAttributes = entityAttributes ?? EntityAttributeCollection.Empty;
		}

		public Guid Uuid { get; }
		public PathInformation Path { get; }
		public EntityAttributeCollection EntityAttributes { get; }
		public InspectionPlanEntity Type => Path.Type;
		public string Name => Path.LastElement?.Value ?? string.Empty;
		public int Depth => Path.Count;

		public bool Equals( InspectionPlanItem other ) => other != null && Uuid == other.Uuid && Path == other.Path && EntityAttributes.Equals( other.EntityAttributes );
		public override bool Equals( object obj ) => Equals( obj as InspectionPlanItem );
		public override int GetHashCode() => HashCode.Combine( Uuid, Path );
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan.Repositories
{
	public interface IInspectionPlanRepository : IDisposable
	{
		Task<InspectionPlanItem> GetPartAsync( Guid partUuid, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<InspectionPlanItem> GetPartAsync( PathInformation partPath, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( IEnumerable<Guid> partUuids, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( PathInformation partPath, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<InspectionPlanItem> GetCharacteristicAsync( Guid characteristicUuid, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( IEnumerable<Guid> characteristicUuids, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( PathInformation partPath, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default );
		Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( PathInformation partPath, AttributeFilterConditions attributeFilter, string nameFilter, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default );
	}

	/// <summary>
	/// Repository of a source without an inspection plan: finds nothing.
	/// </summary>
	public sealed class EmptyInspectionPlanRepository : IInspectionPlanRepository
	{
		static readonly Task<InspectionPlanItem> None = Task.FromResult<InspectionPlanItem>( null );
		static readonly Task<IImmutableList<InspectionPlanItem>> NoItems = Task.FromResult<IImmutableList<InspectionPlanItem>>( ImmutableList<InspectionPlanItem>.Empty );

		public Task<InspectionPlanItem> GetPartAsync( Guid partUuid, bool fetchAttributes, CancellationToken cancellationToken = default ) => None;
		public Task<InspectionPlanItem> GetPartAsync( PathInformation partPath, bool fetchAttributes, CancellationToken cancellationToken = default ) => None;
		public Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( IEnumerable<Guid> partUuids, bool fetchAttributes, CancellationToken cancellationToken = default ) => NoItems;
		public Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( PathInformation partPath, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default ) => NoItems;
		public Task<InspectionPlanItem> GetCharacteristicAsync( Guid characteristicUuid, bool fetchAttributes, CancellationToken cancellationToken = default ) => None;
		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( IEnumerable<Guid> characteristicUuids, bool fetchAttributes, CancellationToken cancellationToken = default ) => NoItems;
		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( PathInformation partPath, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default ) => NoItems;
		public Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( PathInformation partPath, AttributeFilterConditions attributeFilter, string nameFilter, ushort depth, bool fetchAttributes, CancellationToken cancellationToken = default ) => NoItems;

		public void Dispose()
		{ }
	}
}
