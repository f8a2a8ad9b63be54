/*
 * Exercises the alarm rule definition service over in-memory repositories. Each test reads a
 * sample repository holding D1 and D2, edits packages locally, and checks per-entry states through
 * States before and after Discard or WriteAsync. Entries are compared as sorted "name:state"
 * strings, so the order in which the service lists them never matters. The last test drives the
 * service host, which swaps in a new service when its data source is replaced.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.AlarmRuleDefinitions
{
	public class AlarmRuleDefinitionTests
	{
		/// <summary>
		/// Every definition gets a fresh uuid unless one is passed. Passing an existing uuid is how
		/// a test makes an update of that definition rather than a new one.
		/// </summary>
		private static AlarmRuleDefinition Definition( string name, Guid? uuid = null ) => new AlarmRuleDefinitionBuilder
		{
			Uuid = uuid ?? Guid.NewGuid(), Name = name, Type = AlarmRuleDefinitionType.Standard
		}.ToImmutable();

		/// <summary>
		/// Shared by all tests, but each test builds its own repository and service around them, so
		/// edits in one test never reach another.
		/// </summary>
		private static readonly AlarmRuleDefinition D1 = Definition( "d1" ), D2 = Definition( "d2" );

		private static async Task<(AlarmRuleDefinitionService, SampleAlarmRuleDefinitionRepository)> ReadServiceAsync()
		{
			var repository = new SampleAlarmRuleDefinitionRepository( new[] { D1, D2 } );
			var service = new AlarmRuleDefinitionService( repository );
			await service.ReadAsync();
			return (service, repository);
		}

		/// <summary>
		/// Sorting the joined strings makes the result independent of entry order: entries d2 and
		/// d1 in either order always give "d1:Unchanged,d2:Unchanged".
		/// </summary>
		private static string States( IAlarmRuleDefinitionService service ) =>
			string.Join( ",", service.Entries.Select( e => $"{e.Rule.Name}:{e.State}" ).OrderBy( s => s ) );

		[Fact]
		public async Task ReadsTheSampleDefinitions()
		{
			var (service, _) = await ReadServiceAsync();
			Assert.Equal( "d1:Unchanged,d2:Unchanged", States( service ) );
			// The sample repository reports itself available.
			Assert.True( await service.IsAvailableAsync() );
		}

		[Fact]
		public async Task LocalEditsAndDiscardShowInEntries()
		{
			var (service, _) = await ReadServiceAsync();
			var changed = 0;
			service.Changed += ( s, e ) => changed++;

			var added = new AlarmRuleDefinitionPackage( Definition( "added" ) );
			service.AddAlarmRuleDefinitionPackage( added );
			// Keeping D1's uuid makes this a modification of D1, which is why it shows as
			// "d1-new:Modified" and not as a second added entry.
			service.UpdateAlarmRuleDefinitionPackage( D1.Uuid, new AlarmRuleDefinitionPackage( Definition( "d1-new", D1.Uuid ) ) );
			service.DeleteAlarmRuleDefinitionPackage( D2.Uuid );

			Assert.Equal( "added:Added,d1-new:Modified,d2:Deleted", States( service ) );

			service.Discard();
			Assert.Equal( "d1:Unchanged,d2:Unchanged", States( service ) );
			// The three edits and the one Discard each raise Changed once, giving four.
			Assert.Equal( 4, changed );
		}

		[Fact]
		public async Task WrittenDeleteReachesTheSampleRepositoryAndWrittenAddFailsThere()
		{
			var (service, repository) = await ReadServiceAsync();
			service.DeleteAlarmRuleDefinitionPackage( D1.Uuid );
			service.AddAlarmRuleDefinitionPackage( new AlarmRuleDefinitionPackage( Definition( "added" ) ) );

			// The sample repository refuses the written add with NotSupportedException. Even so,
			// the assertions below expect the delete to have reached it already and the add to
			// remain pending as Added.
			await Assert.ThrowsAsync<NotSupportedException>( () => service.WriteAsync() );

			Assert.Null( await repository.GetAlarmRuleDefinitionAsync( D1.Uuid ) );
			Assert.Equal( "added:Added,d2:Unchanged", States( service ) );
		}

		[Fact]
		public async Task EmptyRepositoryAnswersNothingAndAcceptsPackageWrites()
		{
			var service = new AlarmRuleDefinitionService( new EmptyAlarmRuleDefinitionRepository() );
			await service.ReadAsync();
			Assert.Empty( service.Entries );
			Assert.Null( await service.GetAlarmRuleDefinitionPackageAsync( D1.Uuid ) );

			var definition = Definition( "added" );
			service.AddAlarmRuleDefinitionPackage( new AlarmRuleDefinitionPackage( definition ) );
			// Unlike the sample repository, the empty one accepts the write, after which the entry
			// counts as Unchanged. The later delete and write leave no entries.
			await service.WriteAsync();
			Assert.Equal( "added:Unchanged", States( service ) );

			service.DeleteAlarmRuleDefinitionPackage( definition.Uuid );
			await service.WriteAsync();
			Assert.Empty( service.Entries );
		}

		[Fact]
		public async Task HostAsksForAlarmsAndSwapsItsService()
		{
			var (oldService, _) = await ReadServiceAsync();
			// The host starts on an empty data source session with the service read from the
			// sample repository. Replacing the source with a session holding only D2 must leave a
			// service that reads just D2.
			var host = new AlarmRuleDefinitionServiceHost( new AlarmRuleDefinitionServiceFactory(), new EmptyDataSourceSession(), oldService );
			var newSession = SampleHosts.Session( new SampleDataSetBuilder { AlarmRuleDefinitions = { D2 } }.ToImmutable() );
			Assert.True( await host.CanAcceptDataSource( newSession, CancellationToken.None ) );

			using( var handle = await host.BeginReplaceDataSource( newSession, CancellationToken.None ) )
				handle.CompleteOperation();
			await host.Service.ReadAsync();
			Assert.Equal( "d2:Unchanged", States( host.Service ) );
		}
	}
}
