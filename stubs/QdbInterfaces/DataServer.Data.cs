// Stand-in replacement for the data server's data service: parts (the root part from the start),
// characteristics, measurements with their values and attributes (searched, ordered and limited),
// configuration and catalogs; and the content of raw data files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using SpecialOperation = global::DataService.Rest.SpecialOperation;

namespace QdbInterfaces
{
	public sealed partial class DataServer
	{
		private static readonly IComparer<object> ValueComparer = Comparer<object>.Create( ( x, y ) =>
			x == null ? ( y == null ? 0 : -1 ) : y == null ? 1 : ( (IComparable)x ).CompareTo( y ) );

		/// <summary>The parts and characteristics by uuid; the root part (path /, uuid Guid.Empty) is there from the start.</summary>
		private readonly Dictionary<Guid, InspectionPlanBase> _Entities = new Dictionary<Guid, InspectionPlanBase>
		{
			[ Guid.Empty ] = new InspectionPlanPart { Uuid = Guid.Empty, Path = PathInformation.Root }
		};
		private readonly Dictionary<Guid, DataMeasurement> _Measurements = new Dictionary<Guid, DataMeasurement>();
		private readonly List<Guid> _MeasurementOrder = new List<Guid>();
		private readonly Dictionary<Guid, Catalog> _Catalogs = new Dictionary<Guid, Catalog>();
		private Configuration _Configuration = new Configuration();

		#region filling

		public void AddParts( params InspectionPlanPart[] parts ) => AddEntities( parts, InspectionPlanEntity.Part );

		public void AddCharacteristics( params InspectionPlanCharacteristic[] characteristics ) => AddEntities( characteristics, InspectionPlanEntity.Characteristic );

		private void AddEntities( IEnumerable<InspectionPlanBase> entities, InspectionPlanEntity type )
		{
			lock( _Lock )
			{
				foreach( var entity in entities )
				{
					if( entity.Path == null || entity.Path.Type != type )
						throw new ArgumentException( $"The path '{entity.Path}' is no {type} path." );
					if( _Entities.ContainsKey( entity.Uuid ) || _Entities.Values.Any( e => e.Path == entity.Path ) )
						throw new ArgumentException( $"There already is an entity '{entity.Uuid}' or one at '{entity.Path}'." );
					_Entities.Add( entity.Uuid, Copy( entity, null ) );
				}
			}
		}

		/// <summary>Stores measurements of stored parts; a measurement with a stored uuid is replaced.</summary>
		public void AddMeasurements( params DataMeasurement[] measurements )
		{
			lock( _Lock )
			{
				foreach( var measurement in measurements )
				{
					if( !( _Entities.GetValueOrDefault( measurement.PartUuid ) is InspectionPlanPart ) )
						throw new ArgumentException( $"There is no part '{measurement.PartUuid}' for the measurement '{measurement.Uuid}'." );
					if( !_Measurements.ContainsKey( measurement.Uuid ) )
						_MeasurementOrder.Add( measurement.Uuid );
					_Measurements[ measurement.Uuid ] = Copy( measurement, null );
				}
			}
		}

		public void SetConfiguration( Configuration configuration )
		{
			lock( _Lock )
				_Configuration = Copy( configuration ?? throw new ArgumentNullException( nameof( configuration ) ) );
		}

		public void AddCatalogs( params Catalog[] catalogs )
		{
			lock( _Lock )
			{
				foreach( var catalog in catalogs )
					_Catalogs[ catalog.Uuid ] = Copy( catalog );
			}
		}

		#endregion

		#region queries

		internal Configuration GetConfiguration()
		{
			lock( _Lock )
				return Copy( _Configuration );
		}

		internal Catalog[] GetCatalogs()
		{
			lock( _Lock )
				return _Catalogs.Values.Select( Copy ).ToArray();
		}

		/// <summary>The entities of the type with the uuids, in their order; others are left out.</summary>
		internal T[] GetEntities<T>( IEnumerable<Guid> uuids, AttributeSelector selector ) where T : InspectionPlanBase
		{
			lock( _Lock )
				return uuids.Distinct().Select( u => _Entities.GetValueOrDefault( u ) ).OfType<T>().Select( e => (T)Copy( e, selector ) ).ToArray();
		}

		internal InspectionPlanPart[] GetParts( PathInformation path, ushort depth, AttributeSelector selector )
		{
			return Below<InspectionPlanPart>( path, e => e.Path.IsBelow( path ) && e.Path.Count - path.Count <= depth, selector );
		}

		internal InspectionPlanCharacteristic[] GetCharacteristics( PathInformation partPath, ushort depth, AttributeSelector selector )
		{
			return Below<InspectionPlanCharacteristic>( partPath, e => e.Path.ParentPartPath == partPath && e.Path.Count - partPath.Count <= depth, selector );
		}

		/// <summary>The entities that meet the condition, ordered by path; none where no part is at the path.</summary>
		private T[] Below<T>( PathInformation partPath, Func<T, bool> condition, AttributeSelector selector ) where T : InspectionPlanBase
		{
			lock( _Lock )
			{
				if( !_Entities.Values.Any( e => e is InspectionPlanPart && e.Path == partPath ) )
					return new T[0];
				return _Entities.Values.OfType<T>().Where( condition ).OrderBy( e => e.Path.ToString(), StringComparer.Ordinal )
				                .Select( e => (T)Copy( e, selector ) ).ToArray();
			}
		}

		internal DataMeasurement[] GetMeasurementValues( PathInformation partPath, MeasurementValueFilterAttributes filter )
		{
			lock( _Lock )
			{
				IEnumerable<DataMeasurement> result = ( filter.MeasurementUuids?.Distinct() ?? _MeasurementOrder )
					.Select( u => _Measurements.GetValueOrDefault( u ) ).Where( m => m != null );
				if( filter.PartUuids != null )
					result = result.Where( m => filter.PartUuids.Contains( m.PartUuid ) );
				if( partPath != null )
					result = result.Where( m => _Entities[ m.PartUuid ].Path.IsBelow( partPath ) );
				result = result.Where( m => Matches( filter.SearchCondition, m ) );

				IOrderedEnumerable<DataMeasurement> ordered = null;
				foreach( var order in filter.OrderBy ?? new Order[0] )
				{
					if( order.Entity != Entity.Measurement )
						throw new HttpRequestException( $"Measurements cannot be ordered by attributes of the entity '{order.Entity}'." );
					Func<DataMeasurement, object> key = m => GetMeasurementValue( m, order.Attribute );
					var descending = order.Direction == OrderDirection.Descending;
					ordered = ordered == null
						? descending ? result.OrderByDescending( key, ValueComparer ) : result.OrderBy( key, ValueComparer )
						: descending ? ordered.ThenByDescending( key, ValueComparer ) : ordered.ThenBy( key, ValueComparer );
				}

				result = ordered ?? result;
				if( filter.LimitResult >= 0 )
					result = result.Take( filter.LimitResult );
				var characteristics = filter.CharacteristicsUuidList?.ToHashSet();
				return result.Select( m => Copy( m, characteristics ) ).ToArray();
			}
		}

		private bool Matches( GenericSearchCondition condition, DataMeasurement measurement )
		{
			switch( condition )
			{
				case null:
					return true;
				case GenericSearchAnd and:
					return and.Conditions.All( c => Matches( c, measurement ) );
				case GenericSearchAttributeCondition attribute:
					return AttributeValueComparison.IsMatch( GetMeasurementValue( measurement, attribute.Attribute ), attribute.Operation, attribute.Value, SpecialOperation.None );
				default:
					throw new HttpRequestException( $"The search condition '{condition.GetType().Name}' is not supported." );
			}
		}

		/// <summary>A measurement attribute read as its configured type (a catalog attribute: its entry index).</summary>
		private object GetMeasurementValue( DataMeasurement measurement, ushort key )
		{
			var attribute = measurement.Attributes.FirstOrDefault( a => a.Key == key );
			switch( _Configuration.GetDefinition( key ) )
			{
				case CatalogAttributeDefinition _:
					return attribute?.GetRawValue( typeof( int ) );
				case AttributeDefinition definition when definition.Type == AttributeType.Integer:
					return attribute?.GetRawValue( typeof( int ) );
				case AttributeDefinition definition when definition.Type == AttributeType.Float:
					return attribute?.GetRawValue( typeof( double ) );
				case AttributeDefinition definition when definition.Type == AttributeType.Datetime:
					return attribute?.GetRawValue( typeof( System.DateTime ) ) is System.DateTime date ? new DateTimeOffset( date ) : (object)null;
				case AttributeDefinition _:
					return attribute?.GetRawValue( typeof( string ) );
				default:
					return attribute?.RawValue;
			}
		}

		internal byte[] GetRawData( Guid partUuid, int key )
		{
			lock( _Lock )
			{
				var file = _RawData.FirstOrDefault( r => r.Information.PartUuid == partUuid && r.Information.Key == key );
				return file.Data?.ToArray() ?? throw new HttpRequestException( $"There is no raw data file {key} of '{partUuid}'." );
			}
		}

		#endregion

		#region copies

		private static InspectionPlanBase Copy( InspectionPlanBase entity, AttributeSelector selector )
		{
			InspectionPlanBase copy = entity is InspectionPlanPart ? new InspectionPlanPart() : new InspectionPlanCharacteristic();
			copy.Uuid = entity.Uuid;
			copy.Path = entity.Path;
			copy.Attributes = selector?.AllAttributes == AllAttributeSelection.None ? new Attribute[0] : entity.Attributes?.ToArray() ?? new Attribute[0];
			return copy;
		}

		/// <summary>A copy with the values of the characteristics given (null: all).</summary>
		private static DataMeasurement Copy( DataMeasurement m, ISet<Guid> characteristics ) => new DataMeasurement
		{
			Uuid = m.Uuid, PartUuid = m.PartUuid, Created = m.Created, LastModified = m.LastModified,
			Attributes = m.Attributes?.ToArray() ?? new Attribute[0],
			Characteristics = ( m.Characteristics ?? new DataCharacteristic[0] )
				.Where( c => characteristics == null || characteristics.Contains( c.Uuid ) )
				.Select( c => new DataCharacteristic
				{
					Uuid = c.Uuid,
					Value = new DataValue { MeasuredValue = c.Value?.MeasuredValue, Attributes = c.Value?.Attributes?.ToArray() ?? new Attribute[0] }
				} ).ToArray()
		};

		private static Configuration Copy( Configuration c ) => new Configuration
		{
			PartAttributes = c.PartAttributes.Select( Copy ).ToArray(),
			CharacteristicAttributes = c.CharacteristicAttributes.Select( Copy ).ToArray(),
			MeasurementAttributes = c.MeasurementAttributes.Select( Copy ).ToArray(),
			ValueAttributes = c.ValueAttributes.Select( Copy ).ToArray(),
			CatalogAttributes = c.CatalogAttributes.Select( d => (AttributeDefinition)Copy( d ) ).ToArray()
		};

		private static AbstractAttributeDefinition Copy( AbstractAttributeDefinition d ) => d is CatalogAttributeDefinition c
			? new CatalogAttributeDefinition { Key = c.Key, Description = c.Description, Catalog = c.Catalog }
			: new AttributeDefinition { Key = d.Key, Description = d.Description, Type = ( (AttributeDefinition)d ).Type };

		private static Catalog Copy( Catalog c ) => new Catalog
		{
			Uuid = c.Uuid, Name = c.Name, ValidAttributes = c.ValidAttributes.ToArray(),
			CatalogEntries = c.CatalogEntries.Select( e => new CatalogEntry { Key = e.Key, Attributes = e.Attributes.ToArray() } ).ToArray()
		};

		#endregion
	}
}
