// Stand-in replacement for the multi-value dictionary of the outside common collections library.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	/// <summary>
	/// Maps each key to the values added under it, in the order they were added.
	/// </summary>
	public sealed class MultiDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, List<TValue>> _Values = new Dictionary<TKey, List<TValue>>();

		public void Add( TKey key, TValue value )
		{
			if( !_Values.TryGetValue( key, out var values ) )
				_Values.Add( key, values = new List<TValue>() );
			values.Add( value );
		}

		public IEnumerable<KeyValuePair<TKey, IEnumerable<TValue>>> KeyValues =>
			_Values.Select( kvp => new KeyValuePair<TKey, IEnumerable<TValue>>( kvp.Key, kvp.Value.AsReadOnly() ) );
	}
}
