// Stand-in replacement for the tolerance value type of the outside common library.
using System;

namespace Common
{
	/// <summary>
	/// A tolerance range; a missing bound is open. Equal when both bounds are equal.
	/// </summary>
	public sealed class Tolerance : IEquatable<Tolerance>
	{
		public Tolerance( double? lowerTol, double? upperTol )
		{
			LowerTol = lowerTol;
			UpperTol = upperTol;
		}

		/// <summary>The range without bounds.</summary>
		public static Tolerance Unbounded { get; } = new Tolerance( null, null );

		public double? LowerTol { get; }
		public double? UpperTol { get; }

		public bool Equals( Tolerance other ) => other is not null && LowerTol == other.LowerTol && UpperTol == other.UpperTol;
		public override bool Equals( object obj ) => Equals( obj as Tolerance );
		public override int GetHashCode() => HashCode.Combine( LowerTol, UpperTol );
		public override string ToString() => $"[{LowerTol?.ToString() ?? "-inf"}, {UpperTol?.ToString() ?? "inf"}]";

		public static bool operator ==( Tolerance left, Tolerance right ) => left is null ? right is null : left.Equals( right );
		public static bool operator !=( Tolerance left, Tolerance right ) => !( left == right );
	}
}
