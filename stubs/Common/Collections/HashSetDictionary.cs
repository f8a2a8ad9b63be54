// Stand-in replacement for the set-valued dictionary of the outside common collections library.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	/// <summary>
	/// A dictionary holding a set of distinct values per key.
	/// </summary>
	public class HashSetDictionary<TKey, TValue>
	{
		readonly Dictionary<TKey, HashSet<TValue>> _Sets = new Dictionary<TKey, HashSet<TValue>>();

		/// <summary>Adds the value to the key's set; false when it was there already.</summary>
		public bool Add( TKey key, TValue value )
		{
			if( !_Sets.TryGetValue( key, out var set ) )
				_Sets[ key ] = set = new HashSet<TValue>();
			return set.Add( value );
		}

		public bool TryGetValue( TKey key, out IReadOnlyCollection<TValue> values )
		{
			var found = _Sets.TryGetValue( key, out var set );
			values = set;
			return found;
		}
	}
}
