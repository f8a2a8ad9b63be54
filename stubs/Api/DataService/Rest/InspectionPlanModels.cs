// Stand-in replacement for the inspection plan models of the outside data service client library:
// paths of parts and characteristics, their elements and the entity kinds.
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum InspectionPlanEntity
	{
		Part,
		Characteristic
	}

	public enum Entity
	{
		Part,
		Characteristic,
		Measurement,
		Value,
		Catalog,
		// The measurements of a part, as orders name them: one value with Measurement.
		Partitions = Measurement
	}

	/// <summary>
	/// One level of an inspection plan path: a part or a characteristic with its name.
	/// </summary>
	public sealed class PathElement : IEquatable<PathElement>
	{
		public PathElement( InspectionPlanEntity type, string value )
		{
			Type = type;
			Value = value ?? string.Empty;
		}

		public InspectionPlanEntity Type { get; }
		public string Value { get; }

		public static PathElement Part( string name ) => new PathElement( InspectionPlanEntity.Part, name );
		public static PathElement Char( string name ) => new PathElement( InspectionPlanEntity.Characteristic, name );

		public bool Equals( PathElement other ) => other is not null && Type == other.Type && string.Equals( Value, other.Value, StringComparison.Ordinal );
		public override bool Equals( object obj ) => Equals( obj as PathElement );
		public override int GetHashCode() => HashCode.Combine( Type, Value );
	}

	/// <summary>
	/// Immutable path from the root; equal paths have equal elements. The root has no elements.
	/// </summary>
	public sealed class PathInformation : IEquatable<PathInformation>
	{
		readonly ImmutableArray<PathElement> _Elements;

		public PathInformation( params PathElement[] elements )
			: this( ( elements ?? throw new ArgumentNullException( nameof( elements ) ) ).ToImmutableArray() )
		{ }

		PathInformation( ImmutableArray<PathElement> elements )
		{
			_Elements = elements;
		}

		public static PathInformation Root { get; } = new PathInformation( ImmutableArray<PathElement>.Empty );

		public static PathInformation Combine( PathInformation path, PathElement element )
		{
			if( path == null ) throw new ArgumentNullException( nameof( path ) );
			if( element == null ) throw new ArgumentNullException( nameof( element ) );
			return new PathInformation( path._Elements.Add( element ) );
		}

		public int Count => _Elements.Length;
		public bool IsRoot => _Elements.IsEmpty;
		public PathElement LastElement => IsRoot ? null : _Elements[ _Elements.Length - 1 ];
		public InspectionPlanEntity Type => LastElement?.Type ?? InspectionPlanEntity.Part;

		/// <summary>The path one level up; the root is its own parent.</summary>
		public PathInformation ParentPath => IsRoot ? this : new PathInformation( _Elements.RemoveAt( _Elements.Length - 1 ) );

		/// <summary>The path of the nearest part above this entry (the root for top level entries).</summary>
		public PathInformation ParentPartPath
		{
			get
			{
				var path = ParentPath;
				while( !path.IsRoot && path.Type != InspectionPlanEntity.Part )
					path = path.ParentPath;
				return path;
			}
		}

		/// <summary>True when this path equals <paramref name="path"/> or lies anywhere below it.</summary>
		public bool IsBelow( PathInformation path )
		{
			if( path == null ) throw new ArgumentNullException( nameof( path ) );
			return path.Count <= Count && path._Elements.SequenceEqual( _Elements.Take( path.Count ) );
		}

		public bool Equals( PathInformation other ) => other is not null && _Elements.SequenceEqual( other._Elements );
		public override bool Equals( object obj ) => Equals( obj as PathInformation );
		public override int GetHashCode() => _Elements.Aggregate( 17, ( h, e ) => h * 31 + e.GetHashCode() );
		public override string ToString() => "/" + string.Join( "/", _Elements.Select( e => e.Value ) ) + ( IsRoot ? "" : "/" );

		public static bool operator ==( PathInformation left, PathInformation right ) => left is null ? right is null : left.Equals( right );
		public static bool operator !=( PathInformation left, PathInformation right ) => !( left == right );
	}
}
