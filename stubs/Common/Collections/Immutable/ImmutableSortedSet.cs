// Stand-in replacement for the indexable immutable sorted set of the outside common collections library.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Immutable
{
	/// <summary>
	/// An immutable set kept sorted by its comparer, with positional access. Items the comparer
	/// finds equal are one item.
	/// </summary>
	public sealed class ImmutableSortedSet<T> : IReadOnlyList<T>
	{
		public static readonly ImmutableSortedSet<T> Empty = new ImmutableSortedSet<T>( Array.Empty<T>(), Comparer<T>.Default );

		private readonly T[] _Items;

		private ImmutableSortedSet( T[] items, IComparer<T> keyComparer )
		{
			_Items = items;
			KeyComparer = keyComparer;
		}

		public IComparer<T> KeyComparer { get; }
		public int Count => _Items.Length;
		public bool IsEmpty => _Items.Length == 0;
		public T this[ int index ] => _Items[ index ];

		/// <summary>
		/// The same items sorted by <paramref name="comparer"/>; items it finds equal collapse to one.
		/// </summary>
		public ImmutableSortedSet<T> WithComparer( IComparer<T> comparer )
		{
			comparer ??= Comparer<T>.Default;
			if( ReferenceEquals( comparer, KeyComparer ) )
				return this;

			var builder = new Builder( new ImmutableSortedSet<T>( Array.Empty<T>(), comparer ) );
			foreach( var item in _Items )
				builder.Add( item );
			return builder.ToImmutable();
		}

		/// <summary>
		/// The position of <paramref name="item"/>, or the bitwise complement of the position where
		/// it would be inserted.
		/// </summary>
		public int IndexOf( T item )
		{
			return Array.BinarySearch( _Items, item, KeyComparer );
		}

		/// <summary>
		/// The items from position <paramref name="index"/> to the end, in order.
		/// </summary>
		public IEnumerable<T> FromIndex( int index )
		{
			if( index < 0 || index > _Items.Length )
				throw new ArgumentOutOfRangeException( nameof( index ) );

			for( var i = index; i < _Items.Length; i++ )
				yield return _Items[ i ];
		}

		public Builder ToBuilder() => new Builder( this );

		public IEnumerator<T> GetEnumerator() => ( (IEnumerable<T>)_Items ).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// A mutable copy; <see cref="ToImmutable"/> hands back the original set while nothing changed.
		/// </summary>
		public sealed class Builder : IReadOnlyList<T>
		{
			private ImmutableSortedSet<T> _Origin;
			private List<T> _Items;

			internal Builder( ImmutableSortedSet<T> origin )
			{
				_Origin = origin;
				KeyComparer = origin.KeyComparer;
			}

			public IComparer<T> KeyComparer { get; }
			public int Count => _Items?.Count ?? _Origin._Items.Length;
			public T this[ int index ] => _Items != null ? _Items[ index ] : _Origin._Items[ index ];

			private List<T> Items => _Items ??= new List<T>( _Origin._Items );

			private int Find( T item )
			{
				return _Items != null ? _Items.BinarySearch( item, KeyComparer ) : Array.BinarySearch( _Origin._Items, item, KeyComparer );
			}

			/// <summary>
			/// Adds the item unless an equal one is present; returns whether it was added.
			/// </summary>
			public bool Add( T item )
			{
				var index = Find( item );
				if( index >= 0 )
					return false;

				Items.Insert( ~index, item );
				return true;
			}

			public bool Remove( T item )
			{
				var index = Find( item );
				if( index < 0 )
					return false;

				Items.RemoveAt( index );
				return true;
			}

			public void Clear()
			{
				if( Count > 0 )
					_Items = new List<T>();
			}

			/// <summary>
			/// Finds the stored item the comparer finds equal to <paramref name="equalValue"/>.
			/// </summary>
			public bool TryGetValue( T equalValue, out T actualValue )
			{
				var index = Find( equalValue );
				actualValue = index >= 0 ? this[ index ] : default;
				return index >= 0;
			}

			public ImmutableSortedSet<T> ToImmutable()
			{
				if( _Items != null )
				{
					_Origin = new ImmutableSortedSet<T>( _Items.ToArray(), KeyComparer );
					_Items = null;
				}

				return _Origin;
			}

			public IEnumerator<T> GetEnumerator() => _Items != null ? _Items.GetEnumerator() : ( (IEnumerable<T>)_Origin._Items ).GetEnumerator();
			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}
	}
}
