// Stand-in replacement for the collection extensions of the outside common library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public static class EnumerableExtensions
	{
		public static bool IsEmpty<T>( this IEnumerable<T> source )
		{
			return !source.Any();
		}

		public static void ForEach<T>( this IEnumerable<T> source, Action<T> action )
		{
			foreach( var item in source )
				action( item );
		}

		public static bool IsNullOrEmpty<T>( this IEnumerable<T> source )
		{
			return source == null || !source.Any();
		}

		public static IEnumerable<T> FilterNull<T>( this IEnumerable<T> source ) where T : class
		{
			return source.Where( item => item != null );
		}

		/// <summary>
		/// Same keys with equal values (by the values' default equality).
		/// </summary>
		public static bool DictionaryEquals<TKey, TValue>( this IReadOnlyDictionary<TKey, TValue> source, IReadOnlyDictionary<TKey, TValue> other )
		{
			if( ReferenceEquals( source, other ) )
				return true;

			if( source == null || other == null || source.Count != other.Count )
				return false;

			var valueComparer = EqualityComparer<TValue>.Default;
			return source.All( pair => other.TryGetValue( pair.Key, out var value ) && valueComparer.Equals( pair.Value, value ) );
		}

		/// <summary>
		/// A hash code of the items that does not depend on their order (null items count as 0).
		/// </summary>
		public static int CalculateOrderIndependentEnumerableHashCode<T>( this IEnumerable<T> source )
		{
			var comparer = EqualityComparer<T>.Default;
			return source.Aggregate( 0, ( hash, item ) => unchecked( hash + ( item == null ? 0 : comparer.GetHashCode( item ) ) ) );
		}
	}
}
