/*
 * Stores and fetches alarm rules by passing every operation to an alarm service REST client. Reads
 * turn each response into an AlarmRule through ToAlarmRule, and lists become immutable lists.
 * Writes turn the rule into a post or put view model first. The repository owns the client, so
 * disposing it also disposes the client.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlarmService;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules
{
	public class WebServiceAlarmRuleRepository : IAlarmRuleRepository, IDisposable
	{
		#region Members

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WebServiceAlarmRuleRepository));

		private readonly IAlarmServiceRestClient _AlarmServiceRestClient;

		#endregion

		#region Constructors

		public WebServiceAlarmRuleRepository(IAlarmServiceRestClient alarmServiceRestClient)
		{
			// A null client is rejected here, so no later method has to check for it.
			_AlarmServiceRestClient = alarmServiceRestClient ?? throw new ArgumentNullException(nameof(alarmServiceRestClient));
		}

		#endregion

		#region Methods

		protected virtual void Dispose(bool disposing)
		{
			// The client is released only when disposing is true, which is what Dispose() passes.
			if (disposing)
			{
				_AlarmServiceRestClient.Dispose();
			}
		}

		public async Task<AlarmRule> GetAlarmRuleAsync(Guid uuid)
		{
			var response = await _AlarmServiceRestClient.GetAlarmRule(uuid);
			return response.ToAlarmRule();
		}

		public async Task<IImmutableList<AlarmRule>> GetAllAlarmRulesAsync()
		{
			var response = await _AlarmServiceRestClient.GetAlarmRules();
			return response.Select(s => s.ToAlarmRule())
						   .ToImmutableList();
		}

		public async Task<IImmutableList<AlarmRule>> GetAlarmRulesForPartAsync(Guid partUuid)
		{
			var response = await _AlarmServiceRestClient.FindAlarmRulesByPart(partUuid);

			return response.Select(s => s.ToAlarmRule())
						   .ToImmutableList();
		}

		public Task AddAlarmRuleAsync(AlarmRule alarmRule)
		{
			// This check runs before any task exists, so a null rule throws straight to the caller
			// instead of faulting the returned task.
			if(alarmRule is null)
			{
				throw new ArgumentNullException(nameof(alarmRule));
			}

			return _AlarmServiceRestClient.CreateAlarmRule(alarmRule.CreatePostViewModel());
		}

		public Task UpdateAlarmRuleAsync(AlarmRule alarmRule)
		{
			if (alarmRule is null)
			{
				throw new ArgumentNullException(nameof(alarmRule));
			}

			// The rule's own Uuid picks the rule to update, and the put view model carries the new
			// values.
			return _AlarmServiceRestClient.UpdateAlarmRule(alarmRule.Uuid, alarmRule.CreatePutViewModel());
		}

		public Task DeleteAlarmRuleAsync(Guid uuid)
		{
			return _AlarmServiceRestClient.DeleteAlarmRule(uuid);
		}

		public async Task<bool> IsAvailableAsync()
		{
			// Any failure during the version check is logged and reported as false, so callers
			// only ever get true or false back.
			try
			{
				return await _AlarmServiceRestClient.IsSupportedVersion(CancellationToken.None);
			}
			catch(Exception ex)
			{
				Log.Error("Could not fetch service information from the alarm rest service.", ex);
				return false;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
