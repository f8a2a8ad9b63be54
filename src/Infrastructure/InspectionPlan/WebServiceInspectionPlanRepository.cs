/*
 * Reads inspection plan parts and characteristics through a data service REST client and turns
 * them into InspectionPlanItem values, with or without attributes. Each read method builds an
 * attribute selector from its fetchAttributes flag and fetches the entities. Only when attributes
 * are wanted does it also load the service configuration, which the attribute-bearing conversion
 * takes. The filtered characteristics query also loads catalogs and runs a CharacteristicFilter,
 * and it may strip attributes again afterwards. The repository keeps one client for its lifetime
 * and disposes it with itself when the client is disposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan.Repositories;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan
{
	using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

	/// <summary>
	/// Repository to access aggregate root <see cref="InspectionPlanItem"/>.
	/// </summary>
	public class WebServiceInspectionPlanRepository : IInspectionPlanRepository, IDisposable
	{
		/// <summary>
		/// The only state, shared by every query method; the repository takes ownership of it in
		/// the sense that Dispose releases it when it implements IDisposable.
		/// </summary>
		private readonly DataService.Rest.IInternalDataServiceRestClient _DataServiceRestClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebServiceInspectionPlanRepository"/> class.
		/// </summary>
		public WebServiceInspectionPlanRepository( [NotNull] DataService.Rest.IInternalDataServiceRestClient dataServiceRestClient )
		{
			// Rejecting null here is what lets every method use the field without its own check.
			_DataServiceRestClient = dataServiceRestClient ?? throw new ArgumentNullException( nameof( dataServiceRestClient ) );
		}

		protected virtual void Dispose( bool disposing )
		{
			// Only the explicit dispose path touches the client; with disposing false nothing is
			// released.
			if( disposing )
			{
				( _DataServiceRestClient as IDisposable )?.Dispose();
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose( true );
			// After explicit disposal there is nothing left for a finalizer to clean up, so
			// finalization is suppressed, including for derived classes that add one.
			GC.SuppressFinalize( this );
		}

		/// <summary>Gets an attribute selector that select all the attributes if asked to do so.</summary>
		/// <param name="fetchAttributes">If set to <c>true</c> include all planned attribute; otherwise no attributes will be included in the selection.</param>
		/// <returns>An attribute selector that select all the attributes if asked to do so.</returns>
		[NotNull]
		private static AttributeSelector GetAttributeSelector( Boolean fetchAttributes )
		{
			// With None the request asks for no attribute values, so callers that skip attributes
			// also skip transferring them.
			return fetchAttributes ? new AttributeSelector( AllAttributeSelection.All ) : new AttributeSelector( AllAttributeSelection.None );
		}

		#region IInspectionPlanRepository Members

		/// <inheritdoc/>
		public async Task<InspectionPlanItem> GetPartAsync( Guid partUuid, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			InspectionPlanPart part = await _DataServiceRestClient.GetPartByUuid( partUuid, GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );

			if( fetchAttributes )
			{
				// The configuration is fetched only on this branch because only the attribute
				// conversion needs it, which saves one round trip when attributes are not
				// requested.
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				return part.ToInspectionPlanItem( inspectionPlanConfig );
			}

			return part.ToInspectionPlanItemNoAttributes();
		}

		/// <inheritdoc/>
		public async Task<InspectionPlanItem> GetPartAsync( [NotNull] PathInformation partPath, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			IEnumerable<InspectionPlanPart> parts = await _DataServiceRestClient.GetParts( partPath, null, 0, GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );
			// The result is materialised once so it can be counted and indexed without enumerating
			// the client's sequence twice.
			List<InspectionPlanPart> partsList = parts.ToList();

			// An empty result is reported as null rather than an exception; when several parts
			// come back, only the first is converted.
			if( partsList.Count == 0 )
			{
				return null;
			}

			if( fetchAttributes )
			{
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				return partsList[ 0 ].ToInspectionPlanItem( inspectionPlanConfig );
			}

			return partsList[ 0 ].ToInspectionPlanItemNoAttributes();
		}

		/// <inheritdoc/>
		public async Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( [NotNull] IEnumerable<Guid> partUuids, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			if( partUuids == null )
			{
				throw new ArgumentNullException( nameof( partUuids ) );
			}

			// The path is null and the UUIDs are copied to an array, so the selection comes from
			// the UUID list alone; the order of the result follows the client's response.
			IEnumerable<InspectionPlanPart> parts = await _DataServiceRestClient.GetParts( null, partUuids.ToArray(), 0, GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );

			if( fetchAttributes )
			{
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				// Select is deferred, so ToImmutableList runs every conversion exactly once, here,
				// while the configuration is in scope.
				return parts.Select( p => p.ToInspectionPlanItem( inspectionPlanConfig ) ).ToImmutableList();
			}

			return parts.Select( p => p.ToInspectionPlanItemNoAttributes() ).ToImmutableList();
		}

		/// <inheritdoc/>
		public async Task<IImmutableList<InspectionPlanItem>> GetPartsAsync( [NotNull] PathInformation partPath, UInt16 depth, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			if( partPath == null )
			{
				throw new ArgumentNullException( nameof( partPath ) );
			}

			// The depth is passed through unchanged; being a UInt16 it cannot be negative.
			IEnumerable<InspectionPlanPart> parts = await _DataServiceRestClient.GetParts( partPath, null, depth, GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );

			if( fetchAttributes )
			{
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				return parts.Select( p => p.ToInspectionPlanItem( inspectionPlanConfig ) ).ToImmutableList();
			}

			return parts.Select( p => p.ToInspectionPlanItemNoAttributes() ).ToImmutableList();
		}

		/// <inheritdoc/>
		public async Task<InspectionPlanItem> GetCharacteristicAsync( Guid characteristicUuid, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			// As with parts, no null check follows, so the result is converted directly.
			InspectionPlanCharacteristic characteristic = await _DataServiceRestClient.GetCharacteristicByUuid( characteristicUuid, GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );

			if( fetchAttributes )
			{
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				return characteristic.ToInspectionPlanItem( inspectionPlanConfig );
			}

			return characteristic.ToInspectionPlanItemNoAttributes();
		}

		/// <inheritdoc/>
		public async Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( [NotNull] IEnumerable<Guid> characteristicUuids, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			if( characteristicUuids == null )
			{
				throw new ArgumentNullException( nameof( characteristicUuids ) );
			}

			// The UUID sequence is copied to an array once, so a lazy caller sequence is
			// enumerated only here.
			IEnumerable<InspectionPlanCharacteristic> characteristics = await _DataServiceRestClient.GetCharacteristicsByUuids( characteristicUuids.ToArray(), GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );

			if( fetchAttributes )
			{
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				return characteristics.Select( p => p.ToInspectionPlanItem( inspectionPlanConfig ) ).ToImmutableList();
			}

			return characteristics.Select( p => p.ToInspectionPlanItemNoAttributes() ).ToImmutableList();
		}

		/// <inheritdoc/>
		public async Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( [NotNull] PathInformation partPath, UInt16 depth, Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			if( partPath == null )
			{
				throw new ArgumentNullException( nameof( partPath ) );
			}

			// Characteristics are selected below the given part path down to the requested depth.
			IEnumerable<InspectionPlanCharacteristic> characteristics = await _DataServiceRestClient.GetCharacteristics( partPath, depth, GetAttributeSelector( fetchAttributes ), false, cancellationToken ).ConfigureAwait( false );

			if( fetchAttributes )
			{
				Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken );
				return characteristics.Select( p => p.ToInspectionPlanItem( inspectionPlanConfig ) ).ToImmutableList();
			}

			return characteristics.Select( p => p.ToInspectionPlanItemNoAttributes() ).ToImmutableList();
		}

		/// <inheritdoc />
		public async Task<IImmutableList<InspectionPlanItem>> GetCharacteristicsAsync( [NotNull] PathInformation partPath,
			[NotNull] AttributeFilterConditions attributeFilter,
			[NotNull] String nameFilter,
			UInt16 depth,
			Boolean fetchAttributes, CancellationToken cancellationToken = default )
		{
			if( partPath == null )
			{
				throw new ArgumentNullException( nameof( partPath ) );
			}

			if( attributeFilter == null )
			{
				throw new ArgumentNullException( nameof( attributeFilter ) );
			}

			if( nameFilter == null )
			{
				throw new ArgumentNullException( nameof( nameFilter ) );
			}

			// The attribute conditions are evaluated on the attributes, so these are fetched for
			// the filter even when the caller does not want them, and dropped after filtering.
			Boolean withAttributes = fetchAttributes || attributeFilter.Any();
			IEnumerable<InspectionPlanCharacteristic> characteristics = await _DataServiceRestClient.GetCharacteristics( partPath, depth, GetAttributeSelector( withAttributes ), false, cancellationToken ).ConfigureAwait( false );
			// Unlike the other methods, the configuration is loaded unconditionally, because the
			// filter below takes it even when no attributes were fetched.
			Configuration inspectionPlanConfig = await _DataServiceRestClient.GetConfiguration( cancellationToken ).ConfigureAwait( false );

			IEnumerable<InspectionPlanItem> items;
			// Example: fetchAttributes false with one attribute condition gives withAttributes
			// true, so items are converted with attributes, filtered on them, and stripped
			// afterwards; with no conditions and fetchAttributes false, the no-attribute
			// conversion is used directly.
			if( withAttributes )
			{
				items = characteristics.Select( p => p.ToInspectionPlanItem( inspectionPlanConfig ) );
			}
			else
			{
				items = characteristics.Select( p => p.ToInspectionPlanItemNoAttributes() );
			}

			// For the string, Any means non-empty, so when both filters are empty the catalogs are
			// never loaded and every fetched characteristic is kept.
			if( attributeFilter.Any() || nameFilter.Any() )
			{
				Catalog[] catalogs = await _DataServiceRestClient.GetAllCatalogs( cancellationToken ).ConfigureAwait( false );
				// The filter receives both conditions together with the configuration and all
				// catalogs loaded above.
				CharacteristicFilter characteristicsFilter = new CharacteristicFilter( attributeFilter, nameFilter, inspectionPlanConfig, catalogs );

				items = characteristicsFilter.Apply( items );
			}

			// Stripping is needed only when attributes were fetched just for filtering, so the
			// result matches what the caller asked for.
			if( withAttributes && !fetchAttributes )
			{
				// Each item is rebuilt from Uuid and Path alone, so its attributes, and any other
				// data the item held, are dropped.
				items = items.Select( p => new InspectionPlanItem( p.Uuid, p.Path ) );
			}

			// All deferred conversions, the filter and the stripping run here in one pass over the
			// fetched characteristics.
			return items.ToImmutableList();
		}

		#endregion
	}
}
