// Stand-in replacement for the collection extensions of the outside common library.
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

		/// <summary>The items that are not null.</summary>
		public static IEnumerable<T> FilterNull<T>( this IEnumerable<T> source ) where T : class
		{
			return source.Where( item => item != null );
		}
	}
}
