/*
 * An in-memory alarm rule repository built from a given set of definitions and keyed by their
 * Uuid. Lookups and listing read that dictionary. The binary form is never stored, so reading it
 * returns null and adding or updating it throws. Deleting a binary removes the definition with
 * that ID from the dictionary.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading.Tasks;

	using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;

	[ExcludeFromCodeCoverage]
	public sealed class SampleAlarmRuleDefinitionRepository : IAlarmRuleDefinitionRepository, IDisposable
	{
		/// <summary>
		/// The dictionary is swapped as a whole rather than changed in place, so a reader holding
		/// it sees a complete snapshot.
		/// </summary>
		ImmutableDictionary< Guid, AlarmRuleDefinition > _AlarmRuleDefinitions;

		public SampleAlarmRuleDefinitionRepository( IEnumerable< AlarmRuleDefinition > alarmRuleDefinitions )
		{
			if ( alarmRuleDefinitions == null ) throw new ArgumentNullException( nameof( alarmRuleDefinitions ) );

			// Throws on duplicate Uuids, because ToImmutableDictionary rejects repeated keys.
			_AlarmRuleDefinitions = alarmRuleDefinitions.ToImmutableDictionary( r => r.Uuid );
		}

		public Task< AlarmRuleDefinition > GetAlarmRuleDefinitionAsync( Guid uuid )
		{
			// An unknown ID leaves result at its default, which is returned rather than an
			// exception.
			_AlarmRuleDefinitions.TryGetValue( uuid, out var result );

			return Task.FromResult( result );
		}

		public Task< AlarmRuleDefinitionBinary > GetAlarmRuleDefinitionBinaryAsync( Guid uuid )
		{
			return Task.FromResult< AlarmRuleDefinitionBinary >( null );
		}

		public Task< IImmutableList< AlarmRuleDefinition > > GetAlarmRuleDefinitionsAsync()
		{
			return Task.FromResult< IImmutableList< AlarmRuleDefinition > >( ImmutableList.ToImmutableList( _AlarmRuleDefinitions.Values ) );
		}

		public Task AddAlarmRuleDefinitionBinaryAsync( AlarmRuleDefinitionBinary binary )
		{
			throw new NotSupportedException();
		}

		public Task UpdateAlarmRuleDefinitionBinaryAsync( AlarmRuleDefinitionBinary binary )
		{
			throw new NotSupportedException();
		}

		public Task DeleteAlarmRuleDefinitionBinaryAsync( Guid uuid )
		{
			// Retries the removal until no concurrent update has intervened, and removing an
			// absent ID changes nothing.
			ImmutableInterlocked.Update( ref _AlarmRuleDefinitions, rules => rules.Remove( uuid ) );

			return Task.FromResult( true );
		}

		public Task< bool > IsAvailableAsync()
		{
			return Task.FromResult( true );
		}

		public void Dispose()
		{
		}
	}
}
