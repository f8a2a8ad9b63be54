using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules
{
	/// <summary>
	/// Empty implementation of a AlarmRule repository.
	/// </summary>
	public sealed class EmptyAlarmRuleRepository : IAlarmRuleRepository
	{
		#region Public Methods

		/// <summary>
		/// Returns a <see cref="AlarmRule"/> specified by its uuid.
		/// </summary>
		/// <param name="uuid">The uuid of the AlarmRule.</param>
		public Task<AlarmRule> GetAlarmRuleAsync( Guid uuid )
		{
			// An unknown uuid gives null, the same answer the sample repository gives for a
			// missing rule.
			return Task.FromResult( (AlarmRule)null );
		}

		/// <summary>
		/// Returns all available <see cref="AlarmRule"/> objects.
		/// </summary>
		public Task<IImmutableList<AlarmRule>> GetAllAlarmRulesAsync()
		{
			return Task.FromResult( (IImmutableList<AlarmRule>)ImmutableList<AlarmRule>.Empty );
		}

		/// <summary>
		/// Gets all <see cref="AlarmRule"/> objects applying to a certain <see cref="Common.Domain.Immutable.Core.Part"/> by its uuid.
		/// </summary>
		/// <param name="partUuid">The uuid of the Part.</param>
		public Task<IImmutableList<AlarmRule>> GetAlarmRulesForPartAsync( Guid partUuid )
		{
			// Every part gets the same empty list as the full query.
			return GetAllAlarmRulesAsync();
		}

		/// <summary>
		/// Adds a new <see cref="AlarmRule"/> to the repository.
		/// </summary>
		/// <param name="alarmRule">The <see cref="AlarmRule"/> to add.</param>
		public Task AddAlarmRuleAsync( AlarmRule alarmRule )
		{
			// Writes succeed without storing anything, so a later read never returns the rule just
			// written.
			return Task.FromResult( true );
		}

		/// <summary>
		/// Update an existing <see cref="AlarmRule"/> within the repository.
		/// </summary>
		/// <param name="alarmRule">The <see cref="AlarmRule"/> to update.</param>
		public Task UpdateAlarmRuleAsync( AlarmRule alarmRule )
		{
			return Task.FromResult( true );
		}

		/// <summary>
		/// Delete an <see cref="AlarmRule"/> from the repository.
		/// </summary>
		/// <param name="uuid">The uuid of the <see cref="AlarmRule"/> to delete.</param>
		public Task DeleteAlarmRuleAsync( Guid uuid )
		{
			return Task.FromResult( true );
		}

		/// <summary>
		/// Check is repository can be accessed.
		/// </summary>
		public Task<bool> IsAvailableAsync()
		{
			// Always available, so callers treat this store as working and do not report an error.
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
