using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service
{
	/// <summary>
	/// The items a service read from its repository, with the local edits beside them: added items,
	/// updated items and the uuids of deleted read items, kept until they are written or discarded.
	/// A read item with a pending update or delete stays among the read items after a read that
	/// does not hold it.
	/// Serves the alarm rule service and the alarm rule definition service.
	/// </summary>
	/// <typeparam name="TRead">The items read from the repository.</typeparam>
	/// <typeparam name="TEdit">The items edited locally.</typeparam>
	internal sealed class LocalEdits<TRead, TEdit> where TEdit : class
	{
		#region Fields

		private readonly Func<TRead, Guid> _ReadUuid;
		private readonly Func<TEdit, Guid> _EditUuid;
		private readonly object _LockScope = new object();

		private ImmutableList<TRead> _Read = ImmutableList<TRead>.Empty;
		private ImmutableList<TEdit> _Added = ImmutableList<TEdit>.Empty;
		private ImmutableDictionary<Guid, TEdit> _Updated = ImmutableDictionary<Guid, TEdit>.Empty;
		private ImmutableHashSet<Guid> _Deleted = ImmutableHashSet<Guid>.Empty;
		private ImmutableHashSet<Guid> _Kept = ImmutableHashSet<Guid>.Empty;

		#endregion

		#region Constructors

		public LocalEdits( Func<TRead, Guid> readUuid, Func<TEdit, Guid> editUuid )
		{
			_ReadUuid = readUuid ?? throw new ArgumentNullException( nameof( readUuid ) );
			_EditUuid = editUuid ?? throw new ArgumentNullException( nameof( editUuid ) );
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The read items in read order, each with its local edit, followed by the added items.
		/// </summary>
		public IImmutableList<TEntry> GetEntries<TEntry>( Func<TRead, DataChange, TEntry> readEntry, Func<TEdit, DataChange, TEntry> editEntry )
		{
			lock( _LockScope )
			{
				return _Read.Select( item => _Deleted.Contains( _ReadUuid( item ) ) ? readEntry( item, DataChange.Deleted )
					                    : _Updated.TryGetValue( _ReadUuid( item ), out var updated ) ? editEntry( updated, DataChange.Modified )
					                    : readEntry( item, DataChange.Unchanged ) )
				            .Concat( _Added.Select( edit => editEntry( edit, DataChange.Added ) ) )
				            .ToImmutableList();
			}
		}

		public void SetRead( IEnumerable<TRead> items )
		{
			lock( _LockScope )
			{
				var read = items?.ToImmutableList() ?? ImmutableList<TRead>.Empty;
				var readUuids = read.Select( _ReadUuid ).ToImmutableHashSet();
				var kept = _Read.Where( item => !readUuids.Contains( _ReadUuid( item ) ) && ( _Updated.ContainsKey( _ReadUuid( item ) ) || _Deleted.Contains( _ReadUuid( item ) ) ) ).ToImmutableList();
				_Read = read.AddRange( kept );
				_Kept = kept.Select( _ReadUuid ).ToImmutableHashSet();
			}
		}

		/// <summary>
		/// Sends deletions, updates and additions in this order; the update and add calls answer the
		/// item as it is read back. Each edit leaves the local edits and joins the read items as soon
		/// as the repository took it, so a failure keeps only the edits not yet written.
		/// </summary>
		public async Task WriteAsync( Func<Guid, Task> deleteAsync, Func<Guid, TEdit, Task<TRead>> updateAsync, Func<TEdit, Task<TRead>> addAsync )
		{
			ImmutableHashSet<Guid> deleted;
			ImmutableDictionary<Guid, TEdit> updated;
			ImmutableList<TEdit> added;
			lock( _LockScope )
			{
				deleted = _Deleted;
				updated = _Updated;
				added = _Added;
			}

			foreach( var uuid in deleted )
			{
				await deleteAsync( uuid );
				lock( _LockScope )
				{
					_Deleted = _Deleted.Remove( uuid );
					_Read = _Read.RemoveAll( item => _ReadUuid( item ) == uuid );
				}
			}

			foreach( var update in updated )
			{
				var read = await updateAsync( update.Key, update.Value );
				lock( _LockScope )
				{
					if( _Updated.TryGetValue( update.Key, out var current ) && current == update.Value )
						_Updated = _Updated.Remove( update.Key );
					_Kept = _Kept.Remove( update.Key );
					var index = _Read.FindIndex( item => _ReadUuid( item ) == update.Key );
					if( index >= 0 )
						_Read = _Read.SetItem( index, read );
				}
			}

			foreach( var edit in added )
			{
				var read = await addAsync( edit );
				lock( _LockScope )
				{
					_Added = _Added.Remove( edit );
					_Read = _Read.Add( read );
				}
			}
		}

		public void Discard()
		{
			lock( _LockScope )
			{
				_Added = _Added.Clear();
				_Updated = _Updated.Clear();
				_Deleted = _Deleted.Clear();
				_Read = _Read.RemoveAll( item => _Kept.Contains( _ReadUuid( item ) ) );
				_Kept = _Kept.Clear();
			}
		}

		public void Discard( Guid uuid )
		{
			lock( _LockScope )
			{
				_Added = _Added.RemoveAll( edit => _EditUuid( edit ) == uuid );
				_Updated = _Updated.Remove( uuid );
				_Deleted = _Deleted.Remove( uuid );
				if( _Kept.Contains( uuid ) )
					_Read = _Read.RemoveAll( item => _ReadUuid( item ) == uuid );
				_Kept = _Kept.Remove( uuid );
			}
		}

		/// <summary>
		/// Adds an item locally. A read item that was deleted locally comes back as updated; false
		/// where the item is present already.
		/// </summary>
		public bool TryAdd( TEdit edit )
		{
			var uuid = _EditUuid( edit );
			lock( _LockScope )
			{
				var isRead = _Read.Any( item => _ReadUuid( item ) == uuid );
				if( _Added.Any( added => _EditUuid( added ) == uuid ) || isRead && !_Deleted.Contains( uuid ) )
					return false;

				if( isRead )
				{
					_Deleted = _Deleted.Remove( uuid );
					_Updated = _Updated.SetItem( uuid, edit );
				}
				else
				{
					_Added = _Added.Add( edit );
				}
			}

			return true;
		}

		/// <summary>
		/// Deletes an item locally; a locally added item is just dropped, an unknown uuid is ignored.
		/// </summary>
		public void Delete( Guid uuid )
		{
			lock( _LockScope )
			{
				if( _Added.Any( edit => _EditUuid( edit ) == uuid ) )
				{
					_Added = _Added.RemoveAll( edit => _EditUuid( edit ) == uuid );
				}
				else if( _Read.Any( item => _ReadUuid( item ) == uuid ) )
				{
					_Updated = _Updated.Remove( uuid );
					_Deleted = _Deleted.Add( uuid );
				}
			}
		}

		/// <summary>
		/// Replaces a read or added item locally; false for an unknown or deleted one.
		/// </summary>
		public bool TryUpdate( Guid uuid, TEdit edit )
		{
			lock( _LockScope )
			{
				var addedIndex = _Added.FindIndex( added => _EditUuid( added ) == uuid );
				if( addedIndex >= 0 )
					_Added = _Added.SetItem( addedIndex, edit );
				else if( _Read.Any( item => _ReadUuid( item ) == uuid ) && !_Deleted.Contains( uuid ) )
					_Updated = _Updated.SetItem( uuid, edit );
				else
					return false;
			}

			return true;
		}

		#endregion
	}
}
