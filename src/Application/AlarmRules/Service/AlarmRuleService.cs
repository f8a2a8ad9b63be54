using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;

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
		private readonly LocalEdits<AlarmRule, AlarmRule> _Edits = new LocalEdits<AlarmRule, AlarmRule>( rule => rule.Uuid, rule => rule.Uuid );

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
			get { return _Edits.GetEntries( ( rule, state ) => new AlarmRuleEntry( rule, state ), ( rule, state ) => new AlarmRuleEntry( rule, state ) ); }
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
			try
			{
				await _Edits.WriteAsync( uuid => _Repository.DeleteAlarmRuleAsync( uuid ),
					async ( uuid, rule ) => { await _Repository.UpdateAlarmRuleAsync( rule ); return rule; },
					async rule => { await _Repository.AddAlarmRuleAsync( rule ); return rule; } );
			}
			finally
			{
				OnChanged();
			}
		}

		public void Discard()
		{
			_Edits.Discard();
			OnChanged();
		}

		public void Discard( Guid uuid )
		{
			_Edits.Discard( uuid );
			OnChanged();
		}

		/// <summary>
		/// Adds a rule locally. A read rule that was deleted locally comes back as updated; a rule
		/// that is present already is refused.
		/// </summary>
		public void AddAlarmRule( AlarmRule alarmRule )
		{
			if( alarmRule == null ) throw new ArgumentNullException( nameof( alarmRule ) );

			if( !_Edits.TryAdd( alarmRule ) )
				throw new ArgumentException( $"An alarm rule with uuid {alarmRule.Uuid} exists already.", nameof( alarmRule ) );

			OnChanged();
		}

		/// <summary>
		/// Deletes a rule locally; a locally added rule is just dropped, an unknown uuid is ignored.
		/// </summary>
		public void DeleteAlarmRule( Guid uuid )
		{
			_Edits.Delete( uuid );
			OnChanged();
		}

		/// <summary>
		/// Updates a read or added rule locally; an unknown or deleted rule is refused.
		/// </summary>
		public void UpdateAlarmRule( AlarmRule alarmRule )
		{
			if( alarmRule == null ) throw new ArgumentNullException( nameof( alarmRule ) );

			if( !_Edits.TryUpdate( alarmRule.Uuid, alarmRule ) )
				throw new ArgumentException( $"There is no alarm rule with uuid {alarmRule.Uuid} to update.", nameof( alarmRule ) );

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
			_Edits.SetRead( await readTask );
			OnChanged();
		}

		private void OnChanged()
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		#endregion
	}
}
