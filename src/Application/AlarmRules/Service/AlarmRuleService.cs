using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service
{
	/// <summary>
	/// Alarm rule service over one repository. Reads replace the read rules; adds, updates and
	/// deletes are kept as local edits beside them until WriteAsync sends them or Discard drops them.
	/// </summary>
	public sealed class AlarmRuleService : IAlarmRuleService
	{
		#region Fields

		private readonly IAlarmRuleRepository _Repository;
		private readonly object _LockScope = new object();

		private ImmutableList<AlarmRule> _ReadRules = ImmutableList<AlarmRule>.Empty;
		private ImmutableList<AlarmRule> _AddedRules = ImmutableList<AlarmRule>.Empty;
		private ImmutableDictionary<Guid, AlarmRule> _UpdatedRules = ImmutableDictionary<Guid, AlarmRule>.Empty;
		private ImmutableHashSet<Guid> _DeletedRules = ImmutableHashSet<Guid>.Empty;

		#endregion

		#region Constructors

		public AlarmRuleService( IAlarmRuleRepository repository )
		{
			_Repository = repository ?? throw new ArgumentNullException( nameof( repository ) );
		}

		#endregion

		#region Events

		public event EventHandler Changed;

		#endregion

		#region Properties

		/// <summary>
		/// The read rules in read order, each with its local edit, followed by the added rules.
		/// </summary>
		public IImmutableList<AlarmRuleEntry> Entries
		{
			get
			{
				lock( _LockScope )
				{
					return _ReadRules.Select( CreateEntry )
					                 .Concat( _AddedRules.Select( rule => new AlarmRuleEntry( rule, DataChange.Added ) ) )
					                 .ToImmutableList();
				}
			}
		}

		#endregion

		#region Public Methods

		public Task ReadAsync()
		{
			return ReadInternalAsync( _Repository.GetAllAlarmRulesAsync() );
		}

		public Task ReadForPartAsync( Guid partUuid )
		{
			return ReadInternalAsync( _Repository.GetAlarmRulesForPartAsync( partUuid ) );
		}

		/// <summary>
		/// Sends deletions, updates and additions in this order. Each edit leaves the local edits
		/// and joins the read rules as soon as the repository took it, so a failure keeps only the
		/// edits not yet written.
		/// </summary>
		public async Task WriteAsync()
		{
			ImmutableHashSet<Guid> deleted;
			ImmutableDictionary<Guid, AlarmRule> updated;
			ImmutableList<AlarmRule> added;
			lock( _LockScope )
			{
				deleted = _DeletedRules;
				updated = _UpdatedRules;
				added = _AddedRules;
			}

			try
			{
				foreach( var uuid in deleted )
				{
					await _Repository.DeleteAlarmRuleAsync( uuid );
					lock( _LockScope )
					{
						_DeletedRules = _DeletedRules.Remove( uuid );
						_ReadRules = _ReadRules.RemoveAll( rule => rule.Uuid == uuid );
					}
				}

				foreach( var rule in updated.Values )
				{
					await _Repository.UpdateAlarmRuleAsync( rule );
					lock( _LockScope )
					{
						if( _UpdatedRules.TryGetValue( rule.Uuid, out var current ) && current == rule )
							_UpdatedRules = _UpdatedRules.Remove( rule.Uuid );
						var index = _ReadRules.FindIndex( r => r.Uuid == rule.Uuid );
						if( index >= 0 )
							_ReadRules = _ReadRules.SetItem( index, rule );
					}
				}

				foreach( var rule in added )
				{
					await _Repository.AddAlarmRuleAsync( rule );
					lock( _LockScope )
					{
						_AddedRules = _AddedRules.Remove( rule );
						_ReadRules = _ReadRules.Add( rule );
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
				_AddedRules = _AddedRules.Clear();
				_UpdatedRules = _UpdatedRules.Clear();
				_DeletedRules = _DeletedRules.Clear();
			}

			OnChanged();
		}

		public void Discard( Guid uuid )
		{
			lock( _LockScope )
			{
				_AddedRules = _AddedRules.RemoveAll( rule => rule.Uuid == uuid );
				_UpdatedRules = _UpdatedRules.Remove( uuid );
				_DeletedRules = _DeletedRules.Remove( uuid );
			}

			OnChanged();
		}

		/// <summary>
		/// Adds a rule locally. A read rule that was deleted locally comes back as updated; a rule
		/// that is present already is refused.
		/// </summary>
		public void AddAlarmRule( AlarmRule alarmRule )
		{
			if( alarmRule == null ) throw new ArgumentNullException( nameof( alarmRule ) );

			lock( _LockScope )
			{
				var isRead = _ReadRules.Any( rule => rule.Uuid == alarmRule.Uuid );
				if( _AddedRules.Any( rule => rule.Uuid == alarmRule.Uuid ) || isRead && !_DeletedRules.Contains( alarmRule.Uuid ) )
					throw new ArgumentException( $"An alarm rule with uuid {alarmRule.Uuid} exists already.", nameof( alarmRule ) );

				if( isRead )
				{
					_DeletedRules = _DeletedRules.Remove( alarmRule.Uuid );
					_UpdatedRules = _UpdatedRules.SetItem( alarmRule.Uuid, alarmRule );
				}
				else
				{
					_AddedRules = _AddedRules.Add( alarmRule );
				}
			}

			OnChanged();
		}

		/// <summary>
		/// Deletes a rule locally; a locally added rule is just dropped, an unknown uuid is ignored.
		/// </summary>
		public void DeleteAlarmRule( Guid uuid )
		{
			lock( _LockScope )
			{
				if( _AddedRules.Any( rule => rule.Uuid == uuid ) )
				{
					_AddedRules = _AddedRules.RemoveAll( rule => rule.Uuid == uuid );
				}
				else if( _ReadRules.Any( rule => rule.Uuid == uuid ) )
				{
					_UpdatedRules = _UpdatedRules.Remove( uuid );
					_DeletedRules = _DeletedRules.Add( uuid );
				}
			}

			OnChanged();
		}

		/// <summary>
		/// Updates a read or added rule locally; an unknown or deleted rule is refused.
		/// </summary>
		public void UpdateAlarmRule( AlarmRule alarmRule )
		{
			if( alarmRule == null ) throw new ArgumentNullException( nameof( alarmRule ) );

			lock( _LockScope )
			{
				var addedIndex = _AddedRules.FindIndex( rule => rule.Uuid == alarmRule.Uuid );
				if( addedIndex >= 0 )
					_AddedRules = _AddedRules.SetItem( addedIndex, alarmRule );
				else if( _ReadRules.Any( rule => rule.Uuid == alarmRule.Uuid ) && !_DeletedRules.Contains( alarmRule.Uuid ) )
					_UpdatedRules = _UpdatedRules.SetItem( alarmRule.Uuid, alarmRule );
				else
					throw new ArgumentException( $"There is no alarm rule with uuid {alarmRule.Uuid} to update.", nameof( alarmRule ) );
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

		private async Task ReadInternalAsync( Task<IImmutableList<AlarmRule>> readTask )
		{
			var rules = await readTask;
			lock( _LockScope )
			{
				_ReadRules = rules?.ToImmutableList() ?? ImmutableList<AlarmRule>.Empty;
			}

			OnChanged();
		}

		private AlarmRuleEntry CreateEntry( AlarmRule rule )
		{
			if( _DeletedRules.Contains( rule.Uuid ) )
				return new AlarmRuleEntry( rule, DataChange.Deleted );

			return _UpdatedRules.TryGetValue( rule.Uuid, out var updated )
				? new AlarmRuleEntry( updated, DataChange.Modified )
				: new AlarmRuleEntry( rule, DataChange.Unchanged );
		}

		private void OnChanged()
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		#endregion
	}
}
