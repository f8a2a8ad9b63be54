/*
 * Tests the alarm rule service and its host against sample and empty repositories. Each test reads
 * R1 and R2 of PartA and R3 of PartB into a fresh service, then makes local adds, updates and
 * deletes. It compares entry states before and after Discard, WriteAsync or a narrower
 * ReadForPartAsync; pending edits show in Entries at once but reach the repository only on write.
 * The host tests check the modification flags the host reports, that StoreChanges and
 * DiscardChanges act on its current service, and that replacing the data source swaps in a new
 * service whose Changed events the host passes on.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.AlarmRules
{
	public class AlarmRuleTests
	{
		/// <summary>
		/// Internal so that WebServiceAlarmRuleTests can reuse the parts and Rule through a using
		/// static import.
		/// </summary>
		internal static readonly Guid PartA = Guid.NewGuid(), PartB = Guid.NewGuid();

		/// <summary>
		/// Builds an active rule with a fresh RuleUuid and, unless one is given, a fresh uuid. A
		/// null language leaves Language null, which the web service test uses to check what the
		/// server fills in. Each rule carries an integer "count" of 3 and a one-condition attribute
		/// filter, so both kinds of value pass through the repositories.
		/// </summary>
		internal static AlarmRule Rule( Guid part, string name, Guid? uuid = null, string language = "de-DE" ) => new AlarmRuleBuilder
		{
			Uuid = uuid ?? Guid.NewGuid(), Name = name, PartUuid = part, RuleUuid = Guid.NewGuid(), Status = AlarmRuleStatus.Active,
			Language = language == null ? null : CultureInfo.GetCultureInfo( language ),
			PropertyConfiguration = ImmutableDictionary<string, ValueContainer>.Empty
				.Add( "count", ValueContainer.Auto( 3 ) )
				.Add( "filter", new AttributeFilterConditions( new[] { new AttributeFilterCondition( 1001, Operation.Equal, "x" ) } ) )
		}.ToImmutable();

		/// <summary>
		/// R1 and R2 belong to PartA and R3 to PartB, so reading PartB alone leaves exactly r3.
		/// </summary>
		private static readonly AlarmRule R1 = Rule( PartA, "r1" ), R2 = Rule( PartA, "r2" ), R3 = Rule( PartB, "r3" );

		private static async Task<(AlarmRuleService, SampleAlarmRuleRepository)> ReadServiceAsync()
		{
			var repository = new SampleAlarmRuleRepository( new[] { R1, R2, R3 } );
			var service = new AlarmRuleService( repository );
			await service.ReadAsync();
			return (service, repository);
		}

		private static ISampleDataSourceSession SampleSession( params AlarmRule[] rules ) =>
			SampleHosts.Session( new SampleDataSetBuilder { AlarmRules = rules.ToList() }.ToImmutable() );

		/// <summary>
		/// Sorted "name:state" pairs, so the assertions do not depend on the order of Entries.
		/// </summary>
		private static string States( IAlarmRuleService service ) =>
			string.Join( ",", service.Entries.Select( e => $"{e.AlarmRule.Name}:{e.State}" ).OrderBy( s => s ) );

		[Fact]
		public async Task ReadsAllRulesAndTheRulesOfOnePart()
		{
			var (service, _) = await ReadServiceAsync();
			Assert.Equal( "r1:Unchanged,r2:Unchanged,r3:Unchanged", States( service ) );

			var changed = 0;
			service.Changed += ( s, e ) => changed++;
			await service.ReadForPartAsync( PartB );
			Assert.Equal( "r3:Unchanged", States( service ) );
			// ReadForPartAsync replaces the entries with that part's rules and raises Changed
			// once.
			Assert.Equal( 1, changed );
		}

		[Fact]
		public async Task EditsShowAtOnceAndReachTheRepositoryOnlyOnWrite()
		{
			var (service, repository) = await ReadServiceAsync();
			var added = Rule( PartB, "added" );
			var changed = 0;
			service.Changed += ( s, e ) => changed++;

			service.AddAlarmRule( added );
			service.UpdateAlarmRule( Rule( PartA, "r1-new", R1.Uuid ) );
			service.DeleteAlarmRule( R2.Uuid );

			Assert.Equal( 3, changed );
			Assert.Equal( "added:Added,r1-new:Modified,r2:Deleted,r3:Unchanged", States( service ) );
			// Before WriteAsync the repository still lacks the added rule and holds R1 under its
			// old name.
			Assert.Null( await repository.GetAlarmRuleAsync( added.Uuid ) );
			Assert.Equal( "r1", ( await repository.GetAlarmRuleAsync( R1.Uuid ) ).Name );

			await service.WriteAsync();

			Assert.Equal( "added:Unchanged,r1-new:Unchanged,r3:Unchanged", States( service ) );
			Assert.Equal( "r1-new", ( await repository.GetAlarmRuleAsync( R1.Uuid ) ).Name );
			Assert.Null( await repository.GetAlarmRuleAsync( R2.Uuid ) );
			// The sample repository lists PartB's rules with R3 before the rule added by the
			// write.
			Assert.Equal( new[] { R3.Uuid, added.Uuid }, ( await repository.GetAlarmRulesForPartAsync( PartB ) ).Select( r => r.Uuid ) );
		}

		[Fact]
		public async Task DiscardAllOrOneRuleRestoresTheReadState()
		{
			var (service, _) = await ReadServiceAsync();
			service.AddAlarmRule( Rule( PartB, "added" ) );
			service.UpdateAlarmRule( Rule( PartA, "r1-new", R1.Uuid ) );
			service.DeleteAlarmRule( R2.Uuid );

			// Discarding by uuid undoes only R1's update; the add and the delete stay pending.
			service.Discard( R1.Uuid );
			Assert.Equal( "added:Added,r1:Unchanged,r2:Deleted,r3:Unchanged", States( service ) );

			service.Discard();
			Assert.Equal( "r1:Unchanged,r2:Unchanged,r3:Unchanged", States( service ) );
		}

		[Fact]
		public async Task HostReportsStoresAndDiscardsEdits()
		{
			var (service, repository) = await ReadServiceAsync();
			// The host gets a session holding only R3 but wraps the service read from repository,
			// so StoreChanges below writes to that repository, not to the session's data.
			var host = new AlarmRuleServiceHost( new AlarmRuleServiceFactory(), SampleSession( R3 ), service );
			Assert.Equal( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );

			host.Service.DeleteAlarmRule( R1.Uuid );
			// One pending delete makes the host report that changes must be committed both on a
			// data source change and on exit.
			Assert.Equal( ModificationStates.CommitOnDataSourceChange | ModificationStates.CommitOnExit, await host.GetLocalModificationInformationAsync() );
			await host.DiscardChanges( CancellationToken.None );
			Assert.Equal( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );

			host.Service.DeleteAlarmRule( R1.Uuid );
			await host.StoreChanges( CancellationToken.None );
			Assert.Equal( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );
			Assert.Null( await repository.GetAlarmRuleAsync( R1.Uuid ) );
		}

		[Fact]
		public async Task PendingEditsStayAfterAReadWithoutTheirRulesUntilDiscardedOrStored()
		{
			var (service, repository) = await ReadServiceAsync();
			var host = new AlarmRuleServiceHost( new AlarmRuleServiceFactory(), SampleSession( R3 ), service );
			host.Service.UpdateAlarmRule( Rule( PartB, "r3-new", R3.Uuid ) );
			// The read covers PartA only, yet the pending update of R3 survives it and still shows
			// as r3-new:Modified.
			await host.Service.ReadForPartAsync( PartA );
			Assert.Equal( "r1:Unchanged,r2:Unchanged,r3-new:Modified", States( host.Service ) );
			Assert.NotEqual( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );
			await host.DiscardChanges( CancellationToken.None );
			// R3 was not part of the last read, so discarding its update drops it from Entries
			// altogether instead of restoring r3.
			Assert.Equal( "r1:Unchanged,r2:Unchanged", States( host.Service ) );

			await host.Service.ReadAsync();
			host.Service.DeleteAlarmRule( R3.Uuid );
			// The pending delete of R3 also survives the PartA read, and StoreChanges still writes
			// it to the repository.
			await host.Service.ReadForPartAsync( PartA );
			Assert.Equal( "r1:Unchanged,r2:Unchanged,r3:Deleted", States( host.Service ) );
			await host.StoreChanges( CancellationToken.None );
			Assert.Equal( "r1:Unchanged,r2:Unchanged", States( host.Service ) );
			Assert.Null( await repository.GetAlarmRuleAsync( R3.Uuid ) );
		}

		[Fact]
		public async Task HostAsksForAlarmsAndSwapsItsServiceOnDataSourceChange()
		{
			var (oldService, _) = await ReadServiceAsync();
			var host = new AlarmRuleServiceHost( new AlarmRuleServiceFactory(), new EmptyDataSourceSession(), oldService );
			var newSession = SampleSession( R3 );
			Assert.True( await host.CanAcceptDataSource( newSession, CancellationToken.None ) );
			// UnknownDataSourceSession is refused, while a sample session is accepted even though
			// the host currently runs on an empty session.
			Assert.False( await host.CanAcceptDataSource( UnknownDataSourceSession.Instance, CancellationToken.None ) );

			var changed = 0;
			host.Changed += ( s, e ) => changed++;
			using( var handle = await host.BeginReplaceDataSource( newSession, CancellationToken.None ) )
			{
				// Until the operation is completed and the handle disposed, the host keeps its old
				// service.
				Assert.Same( oldService, host.Service );
				handle.CompleteOperation();
			}

			Assert.Same( newSession, host.CurrentDataSourceSession );
			Assert.NotSame( oldService, host.Service );
			Assert.Equal( 1, changed );

			oldService.Discard();
			// The host no longer counts Changed from the old service: discarding on it leaves the
			// count at 1, while reading the new service raises it to 2.
			Assert.Equal( 1, changed );
			await host.Service.ReadAsync();
			Assert.Equal( 2, changed );
			Assert.Equal( "r3:Unchanged", States( host.Service ) );
		}

		[Fact]
		public async Task EmptyRepositoryAnswersNothingAndAcceptsWrites()
		{
			// The empty repository reads nothing, reports itself available and accepts writes, but
			// what is written does not come back on the later read.
			var service = new AlarmRuleService( new EmptyAlarmRuleRepository() );
			await service.ReadForPartAsync( PartA );
			Assert.Empty( service.Entries );
			Assert.True( await service.IsAvailableAsync() );

			service.AddAlarmRule( R1 );
			await service.WriteAsync();
			await service.ReadAsync();
			Assert.Empty( service.Entries );
		}

		[Fact]
		public async Task AddOfPresentRuleAndUpdateOfUnknownRuleAreRefused()
		{
			var (service, _) = await ReadServiceAsync();
			Assert.Throws<ArgumentException>( () => service.AddAlarmRule( R1 ) );
			Assert.Throws<ArgumentException>( () => service.UpdateAlarmRule( Rule( PartA, "unknown" ) ) );

			service.DeleteAlarmRule( R1.Uuid );
			Assert.Throws<ArgumentException>( () => service.UpdateAlarmRule( R1 ) );
			// Adding a rule under a uuid that is pending deletion turns the delete into a
			// modification of that rule rather than an add.
			service.AddAlarmRule( Rule( PartA, "r1-again", R1.Uuid ) );
			Assert.Equal( "r1-again:Modified,r2:Unchanged,r3:Unchanged", States( service ) );
		}

		[Fact]
		public async Task DeletingALocallyAddedRuleOnlyDropsIt()
		{
			var (service, repository) = await ReadServiceAsync();
			var added = Rule( PartA, "added" );
			service.AddAlarmRule( added );
			// Updating a locally added rule keeps it in the Added state.
			service.UpdateAlarmRule( Rule( PartA, "added-new", added.Uuid ) );
			Assert.Contains( "added-new:Added", States( service ) );

			// Deleting a rule that was only added locally removes it from Entries, so the write
			// leaves the repository with its three rules.
			service.DeleteAlarmRule( added.Uuid );
			await service.WriteAsync();
			Assert.Equal( "r1:Unchanged,r2:Unchanged,r3:Unchanged", States( service ) );
			Assert.Equal( 3, ( await repository.GetAllAlarmRulesAsync() ).Count );
		}
	}
}
