using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules
{
	/// <summary>
	/// Repository for initialized SampleData.
	/// </summary>
	public sealed class SampleAlarmRuleRepository : IAlarmRuleRepository
	{
		#region Fields

		/// <summary>
		/// Both maps are replaced as a whole on each change, never changed in place; a reader
		/// holding the old map keeps a consistent snapshot.
		/// </summary>
		private ImmutableDictionary<Guid, AlarmRule> _AlarmRules;

		private ImmutableDictionary<Guid, IImmutableList<Guid>> _PartToAlarmRules;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="alarmRules">The AlarmRules to include.</param>
		public SampleAlarmRuleRepository( IEnumerable<AlarmRule> alarmRules )
		{
			if( alarmRules == null ) throw new ArgumentNullException( nameof( alarmRules ) );

			// Rules are keyed by uuid; two sample rules with the same uuid make the constructor
			// throw.
			_AlarmRules = alarmRules.ToImmutableDictionary( d => d.Uuid );

			var partToAlarmRules = new MultiDictionary<Guid, Guid>();

			_AlarmRules.Values.ForEach( d => partToAlarmRules.Add( d.PartUuid, d.Uuid ) );
			// Builds the index from part uuid to the uuids of its rules, so lookups by part need
			// not scan every rule.
			_PartToAlarmRules = partToAlarmRules.KeyValues.ToImmutableDictionary( kvp => kvp.Key, kvp => (IImmutableList<Guid>)kvp.Value.ToImmutableList() );
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a <see cref="AlarmRule"/> specified by its uuid.
		/// </summary>
		/// <param name="uuid">The uuid of the AlarmRule.</param>
		public Task<AlarmRule> GetAlarmRuleAsync( Guid uuid )
		{
			_AlarmRules.TryGetValue( uuid, out AlarmRule alarmRule );
			return Task.FromResult( alarmRule );
		}

		/// <summary>
		/// Returns all available <see cref="AlarmRule"/> objects.
		/// </summary>
		public Task<IImmutableList<AlarmRule>> GetAllAlarmRulesAsync()
		{
			return Task.FromResult( (IImmutableList<AlarmRule>)_AlarmRules.Values.ToImmutableList() );
		}

		/// <summary>
		/// Gets all <see cref="AlarmRule"/> objects applying to a certain <see cref="Common.Domain.Immutable.Core.Part"/> by its uuid.
		/// </summary>
		/// <param name="partUuid">The uuid of the Part.</param>
		public Task<IImmutableList<AlarmRule>> GetAlarmRulesForPartAsync( Guid partUuid )
		{
			if( _PartToAlarmRules.TryGetValue( partUuid, out IImmutableList<Guid> alarmRuleIds ) )
			{
				// The index must only hold uuids that are present in _AlarmRules, otherwise this
				// indexer throws KeyNotFoundException.
				return Task.FromResult( (IImmutableList<AlarmRule>)alarmRuleIds.Select( id => _AlarmRules[id] ).ToImmutableList() );
			}
			return Task.FromResult( (IImmutableList<AlarmRule>)ImmutableList<AlarmRule>.Empty );
		}

		/// <summary>
		/// Adds a new <see cref="AlarmRule"/> to the repository.
		/// </summary>
		/// <param name="alarmRule">The <see cref="AlarmRule"/> to add.</param>
		public Task AddAlarmRuleAsync( AlarmRule alarmRule )
		{
			if( alarmRule == null ) throw new ArgumentNullException( nameof( alarmRule ) );

			if( !_PartToAlarmRules.TryGetValue( alarmRule.PartUuid, out IImmutableList<Guid> alarmRuleIds ) )
			{
				alarmRuleIds = ImmutableList<Guid>.Empty;
			}
			// Adding an existing uuid again puts a second entry in the part list, and the part
			// lookup then returns that rule twice.
			alarmRuleIds = alarmRuleIds.Add( alarmRule.Uuid );

			_PartToAlarmRules = _PartToAlarmRules.SetItem( alarmRule.PartUuid, alarmRuleIds );
			// SetItem overwrites an existing rule with the same uuid instead of throwing as Add
			// would.
			_AlarmRules = _AlarmRules.SetItem( alarmRule.Uuid, alarmRule );
			return Task.FromResult( true );
		}

		/// <summary>
		/// Update an existing <see cref="AlarmRule"/> within the repository.
		/// </summary>
		/// <param name="alarmRule">The <see cref="AlarmRule"/> to update.</param>
		public Task UpdateAlarmRuleAsync( AlarmRule alarmRule )
		{
			if( alarmRule == null ) throw new ArgumentNullException( nameof( alarmRule ) );

			// Unknown rules are ignored, not added. A rule whose PartUuid changed is moved from its
			// old part's list to the new part's list.
			if( _AlarmRules.TryGetValue( alarmRule.Uuid, out AlarmRule oldAlarmRule ) )
			{
				if( oldAlarmRule.PartUuid != alarmRule.PartUuid )
				{
					DeleteAlarmRuleAsync( alarmRule.Uuid );
					return AddAlarmRuleAsync( alarmRule );
				}
				_AlarmRules = _AlarmRules.SetItem( alarmRule.Uuid, alarmRule );
			}
			return Task.FromResult( true );
		}

		/// <summary>
		/// Delete an <see cref="AlarmRule"/> from the repository.
		/// </summary>
		/// <param name="uuid">The uuid of the <see cref="AlarmRule"/> to delete.</param>
		public Task DeleteAlarmRuleAsync( Guid uuid )
		{
			if( _AlarmRules.TryGetValue( uuid, out AlarmRule alarmRule ) )
			{
				// The rule is removed from its part's list before the rule itself; the part entry
				// stays in place even when its list becomes empty.
				if( _PartToAlarmRules.TryGetValue( alarmRule.PartUuid, out IImmutableList<Guid> alarmRuleIds ) )
				{
					alarmRuleIds = alarmRuleIds.Remove( uuid );
					_PartToAlarmRules = _PartToAlarmRules.SetItem( alarmRule.PartUuid, alarmRuleIds );
				}
				_AlarmRules = _AlarmRules.Remove( uuid );
			}
			return Task.FromResult( true );
		}

		/// <summary>
		/// Check is repository can be accessed.
		/// </summary>
		public Task<bool> IsAvailableAsync()
		{
			return Task.FromResult( true );
		}

		/// <summary>
		/// Dispose all resources.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion
	}
}
