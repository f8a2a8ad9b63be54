/*
 * Adapts an alarm-service REST client to the alarm rule definition repository interface by
 * forwarding each call and converting server results into domain objects. Rule packages are read,
 * created, updated and deleted by uuid. Listing definitions makes one extra icon request per rule.
 * Disposing the repository disposes the injected client.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AlarmService;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions
{
	public class WebServiceAlarmRuleDefinitionRepository : IAlarmRuleDefinitionRepository, IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(WebServiceAlarmRuleDefinitionRepository));

		private readonly IAlarmServiceRestClient _AlarmServiceRestClient;

		public WebServiceAlarmRuleDefinitionRepository(IAlarmServiceRestClient alarmServiceRestClient)
		{
			// A null client is rejected here, so no other method checks it.
			_AlarmServiceRestClient = alarmServiceRestClient ?? throw new ArgumentNullException(nameof(alarmServiceRestClient));
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The client passed to the constructor is disposed with the repository, so callers
				// must not keep using it afterwards.
				_AlarmServiceRestClient.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		public async Task<AlarmRuleDefinitionBinary> GetAlarmRuleDefinitionBinaryAsync(Guid uuid)
		{
			var result = await _AlarmServiceRestClient.GetAlarmRulePackage(uuid);
			// When the service returns no package, null is passed on unwrapped, so callers must
			// check for it.
			if (result == null)
			{
				return null;
			}

			return new AlarmRuleDefinitionBinary(uuid, result);
		}

		public async Task<IImmutableList<AlarmRuleDefinition>> GetAlarmRuleDefinitionsAsync()
		{
			var rules = await _AlarmServiceRestClient.GetAlarmRuleDefinitions();
			var serverRules = new List<AlarmRuleDefinition>();
			foreach (var serverRule in rules)
			{
				// Icons are fetched one after another, so listing N rules costs N+1 requests.
				var icon = await _AlarmServiceRestClient.GetAlarmRuleDefinitionIcon(serverRule.Uuid);

				// A null or zero-length icon becomes a default ImmutableArray, whose IsDefault is
				// true, not an empty array.
				var clientRule = serverRule.ToAlarmRuleDefinition(icon != null && icon.Length > 0 ? icon.ToImmutableArray() : default(ImmutableArray<byte>));

				serverRules.Add(clientRule);
			}

			return serverRules.ToImmutableList();
		}

		public Task AddAlarmRuleDefinitionBinaryAsync(AlarmRuleDefinitionBinary binary)
		{
			return _AlarmServiceRestClient.CreateAlarmRulePackage(binary.Uuid, binary.Content);
		}

		public Task UpdateAlarmRuleDefinitionBinaryAsync(AlarmRuleDefinitionBinary binary)
		{
			return _AlarmServiceRestClient.UpdateAlarmRulePackage(binary.Uuid, binary.Content);
		}

		public Task DeleteAlarmRuleDefinitionBinaryAsync(Guid uuid)
		{
			return _AlarmServiceRestClient.DeleteAlarmRulePackage(uuid);
		}

		public async Task<bool> IsAvailableAsync()
		{
			try
			{
				// Any exception, including a network failure, is logged and reported as
				// unavailable rather than thrown.
				return await _AlarmServiceRestClient.IsSupportedVersion();
			}
			catch (Exception e)
			{
				Log.Error("Could not fetch service information from the alarm rest service.", e);
				return false;
			}
		}
	}
}
