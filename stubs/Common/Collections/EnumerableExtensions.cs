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
	}
}
