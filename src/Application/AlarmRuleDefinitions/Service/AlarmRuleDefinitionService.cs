using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service
{
	/// <summary>
	/// Definition service over one repository. Reads replace the read definitions; added, updated
	/// and deleted packages are kept locally until WriteAsync stores them as binaries or Discard
	/// drops them.
	/// </summary>
	public sealed class AlarmRuleDefinitionService : IAlarmRuleDefinitionService
	{
		#region Fields

		private readonly IAlarmRuleDefinitionRepository _Repository;
		private readonly object _LockScope = new object();

		private ImmutableList<AlarmRuleDefinition> _ReadDefinitions = ImmutableList<AlarmRuleDefinition>.Empty;
		private ImmutableList<AlarmRuleDefinitionPackage> _AddedPackages = ImmutableList<AlarmRuleDefinitionPackage>.Empty;
		private ImmutableDictionary<Guid, AlarmRuleDefinitionPackage> _UpdatedPackages = ImmutableDictionary<Guid, AlarmRuleDefinitionPackage>.Empty;
		private ImmutableHashSet<Guid> _DeletedDefinitions = ImmutableHashSet<Guid>.Empty;

		#endregion

		#region Constructors

		public AlarmRuleDefinitionService( IAlarmRuleDefinitionRepository repository )
		{
			_Repository = repository ?? throw new ArgumentNullException( nameof( repository ) );
		}

		#endregion

		#region Events

		public event EventHandler Changed;

		#endregion

		#region Properties

		/// <summary>
		/// The read definitions in read order, each with its local edit, followed by the definitions
		/// of the added packages.
		/// </summary>
		public IImmutableList<AlarmRuleDefinitionEntry> Entries
		{
			get
			{
				lock( _LockScope )
				{
					return _ReadDefinitions.Select( CreateEntry )
					                       .Concat( _AddedPackages.Select( package => new AlarmRuleDefinitionEntry( package.Definition, DataChange.Added ) ) )
					                       .ToImmutableList();
				}
			}
		}

		#endregion

		#region Public Methods

		public async Task ReadAsync()
		{
			var definitions = await _Repository.GetAlarmRuleDefinitionsAsync();
			lock( _LockScope )
			{
				_ReadDefinitions = definitions?.ToImmutableList() ?? ImmutableList<AlarmRuleDefinition>.Empty;
			}

			OnChanged();
		}

		/// <summary>
		/// Sends deletions, updates and additions in this order. Each edit leaves the local edits
		/// and joins the read definitions as soon as the repository took it, so a failure keeps
		/// only the edits not yet written.
		/// </summary>
		public async Task WriteAsync()
		{
			ImmutableHashSet<Guid> deleted;
			ImmutableDictionary<Guid, AlarmRuleDefinitionPackage> updated;
			ImmutableList<AlarmRuleDefinitionPackage> added;
			lock( _LockScope )
			{
				deleted = _DeletedDefinitions;
				updated = _UpdatedPackages;
				added = _AddedPackages;
			}

			try
			{
				foreach( var uuid in deleted )
				{
					await _Repository.DeleteAlarmRuleDefinitionBinaryAsync( uuid );
					lock( _LockScope )
					{
						_DeletedDefinitions = _DeletedDefinitions.Remove( uuid );
						_ReadDefinitions = _ReadDefinitions.RemoveAll( definition => definition.Uuid == uuid );
					}
				}

				foreach( var update in updated )
				{
					var binary = ToBinary( update.Key, update.Value );
					await _Repository.UpdateAlarmRuleDefinitionBinaryAsync( binary );
					lock( _LockScope )
					{
						if( _UpdatedPackages.TryGetValue( update.Key, out var current ) && current == update.Value )
							_UpdatedPackages = _UpdatedPackages.Remove( update.Key );
						var index = _ReadDefinitions.FindIndex( definition => definition.Uuid == update.Key );
						if( index >= 0 )
							_ReadDefinitions = _ReadDefinitions.SetItem( index, FromBinary( binary ).Definition );
					}
				}

				foreach( var package in added )
				{
					var binary = ToBinary( package.Uuid, package );
					await _Repository.AddAlarmRuleDefinitionBinaryAsync( binary );
					lock( _LockScope )
					{
						_AddedPackages = _AddedPackages.Remove( package );
						_ReadDefinitions = _ReadDefinitions.Add( FromBinary( binary ).Definition );
					}
				}
			}
			finally
			{
				OnChanged();
			}
		}

		public void Discard()
		{
			lock( _LockScope )
			{
				_AddedPackages = _AddedPackages.Clear();
				_UpdatedPackages = _UpdatedPackages.Clear();
				_DeletedDefinitions = _DeletedDefinitions.Clear();
			}

			OnChanged();
		}

		/// <summary>
		/// A package edited locally is returned as edited, a locally deleted one as null; any other
		/// is read from the repository's binary, or null where it has none.
		/// </summary>
		public async Task<AlarmRuleDefinitionPackage> GetAlarmRuleDefinitionPackageAsync( Guid uuid )
		{
			lock( _LockScope )
			{
				if( _DeletedDefinitions.Contains( uuid ) )
					return null;

				var local = _AddedPackages.FirstOrDefault( package => package.Uuid == uuid );
				if( local != null || _UpdatedPackages.TryGetValue( uuid, out local ) )
					return local;
			}

			var binary = await _Repository.GetAlarmRuleDefinitionBinaryAsync( uuid );
			return binary == null ? null : FromBinary( binary );
		}

		/// <summary>
		/// Adds a package locally. A read definition that was deleted locally comes back as updated;
		/// a definition that is present already is refused.
		/// </summary>
		public void AddAlarmRuleDefinitionPackage( AlarmRuleDefinitionPackage package )
		{
			if( package == null ) throw new ArgumentNullException( nameof( package ) );

			lock( _LockScope )
			{
				var isRead = _ReadDefinitions.Any( definition => definition.Uuid == package.Uuid );
				if( _AddedPackages.Any( added => added.Uuid == package.Uuid ) || isRead && !_DeletedDefinitions.Contains( package.Uuid ) )
					throw new ArgumentException( $"An alarm rule definition with uuid {package.Uuid} exists already.", nameof( package ) );

				if( isRead )
				{
					_DeletedDefinitions = _DeletedDefinitions.Remove( package.Uuid );
					_UpdatedPackages = _UpdatedPackages.SetItem( package.Uuid, package );
				}
				else
				{
					_AddedPackages = _AddedPackages.Add( package );
				}
			}

			OnChanged();
		}

		/// <summary>
		/// Deletes a definition locally; a locally added package is just dropped, an unknown uuid is
		/// ignored.
		/// </summary>
		public void DeleteAlarmRuleDefinitionPackage( Guid uuid )
		{
			lock( _LockScope )
			{
				if( _AddedPackages.Any( package => package.Uuid == uuid ) )
				{
					_AddedPackages = _AddedPackages.RemoveAll( package => package.Uuid == uuid );
				}
				else if( _ReadDefinitions.Any( definition => definition.Uuid == uuid ) )
				{
					_UpdatedPackages = _UpdatedPackages.Remove( uuid );
					_DeletedDefinitions = _DeletedDefinitions.Add( uuid );
				}
			}

			OnChanged();
		}

		/// <summary>
		/// Replaces the package of a read or added definition locally; an unknown or deleted one is
		/// refused.
		/// </summary>
		public void UpdateAlarmRuleDefinitionPackage( Guid uuid, AlarmRuleDefinitionPackage package )
		{
			if( package == null ) throw new ArgumentNullException( nameof( package ) );

			lock( _LockScope )
			{
				var addedIndex = _AddedPackages.FindIndex( added => added.Uuid == uuid );
				if( addedIndex >= 0 )
					_AddedPackages = _AddedPackages.SetItem( addedIndex, package );
				else if( _ReadDefinitions.Any( definition => definition.Uuid == uuid ) && !_DeletedDefinitions.Contains( uuid ) )
					_UpdatedPackages = _UpdatedPackages.SetItem( uuid, package );
				else
					throw new ArgumentException( $"There is no alarm rule definition with uuid {uuid} to update.", nameof( uuid ) );
			}

			OnChanged();
		}

		public Task<bool> IsAvailableAsync()
		{
			return _Repository.IsAvailableAsync();
		}

		public void Dispose()
		{
			_Repository.Dispose();
		}

		#endregion

		#region Private Methods

		private static AlarmRuleDefinitionBinary ToBinary( Guid uuid, AlarmRuleDefinitionPackage package )
		{
			return new AlarmRuleDefinitionBinary( uuid, package.ToBytes() );
		}

		private static AlarmRuleDefinitionPackage FromBinary( AlarmRuleDefinitionBinary binary )
		{
			return AlarmRuleDefinitionPackage.FromBytes( binary.Content );
		}

		private AlarmRuleDefinitionEntry CreateEntry( AlarmRuleDefinition definition )
		{
			if( _DeletedDefinitions.Contains( definition.Uuid ) )
				return new AlarmRuleDefinitionEntry( definition, DataChange.Deleted );

			return _UpdatedPackages.TryGetValue( definition.Uuid, out var updated )
				? new AlarmRuleDefinitionEntry( updated.Definition, DataChange.Modified )
				: new AlarmRuleDefinitionEntry( definition, DataChange.Unchanged );
		}

		private void OnChanged()
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		#endregion
	}
}
