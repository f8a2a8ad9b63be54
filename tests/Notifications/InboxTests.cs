/*
 * Tests the notification inbox in several parts. The service reads a repository page by page and
 * builds indexes sorted and grouped by date, source and priority. Local edits stay in the inbox
 * until they are written or reset, and custom filtered indexes are completed in the background. A
 * host reports, stores and discards edits and swaps its service when the data source changes.
 * CreateNotifications and Paging are shared with the other notification test classes. Most tests
 * start from ReadSampleAsync, which fills an in-memory sample repository and reads it with pages
 * of four.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.ServiceHost;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications;
using MarkState = NotificationService.MarkState;
using Priority = AlarmService.Priority;
using ReadState = NotificationService.ReadState;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Notifications
{
	public class InboxTests
	{
		/// <summary>
		/// Gives a fixed page size and a zero paging delay, so a read is limited only by how fast
		/// the repository answers.
		/// </summary>
		internal sealed class Paging : IPagingSetup
		{
			public Paging( int pageSize ) => PageSize = pageSize;
			public int PageSize { get; }
			public int PagingDelay => 0;
		}

		private static readonly CancellationToken None = CancellationToken.None;

		/// <summary>
		/// Five notifications share each creation hour, newest first; sources and priorities cycle.
		/// </summary>
		internal static List<Notification> CreateNotifications( int count )
		{
			// Dividing and multiplying by TicksPerSecond drops the sub-second part of the current
			// time while keeping the local offset.
			var start = new DateTimeOffset( DateTimeOffset.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeOffset.Now.Offset );
			// For example, i = 7 gives subject "Notification no. 8", a creation time one hour
			// before start (7 / 5 = 1), Source_2 (7 % 3 + 1) and (Priority)3 (7 % 4).
			return Enumerable.Range( 0, count ).Select( i => new NotificationBuilder
			{
				Uuid = Guid.NewGuid(),
				Created = start.AddHours( -( i / 5 ) ),
				Subject = $"Notification no. {i + 1}",
				Message = "Message",
				Source = $"Source_{i % 3 + 1}",
				Priority = (Priority)( i % 4 ),
				ReadState = ReadState.Unread,
				MarkState = MarkState.None
			}.ToNotification() ).ToList();
		}

		/// <summary>
		/// Returns the repository as well, so tests can compare what the service shows with what
		/// has been stored. The caller must dispose the service.
		/// </summary>
		private static async Task<(NotificationInboxService, SampleNotificationRepository, List<Notification>)> ReadSampleAsync( int count )
		{
			var notifications = CreateNotifications( count );
			var repository = new SampleNotificationRepository( notifications );
			var service = new NotificationInboxService( repository, new Paging( 4 ) );
			await service.ReadAsync( None );
			return (service, repository, notifications);
		}

		private static IEnumerable<Guid> Uuids( IEnumerable<Notification> notifications ) => notifications.Select( n => n.Uuid );

		/// <summary>
		/// Builds the order the indexes are expected to show: the primary key first, then Created
		/// ascending, then Uuid. For Date, OrderBy(n =&gt; 0) leaves only the creation time and the
		/// id.
		/// </summary>
		private static IOrderedEnumerable<Notification> Sorted( IEnumerable<Notification> notifications, NotificationGroupSortCriterion sort )
		{
			var ordered = sort switch
			{
				NotificationGroupSortCriterion.Source => notifications.OrderBy( n => n.Source, StringComparer.InvariantCulture ),
				NotificationGroupSortCriterion.Priority => notifications.OrderBy( n => (int)n.Priority ),
				_ => notifications.OrderBy( n => 0 )
			};
			// The Uuid tie-break matters because five notifications share each creation hour.
			return ordered.ThenBy( n => n.Created ).ThenBy( n => n.Uuid );
		}

		[Fact]
		public async Task ReadAsync_PagesThroughEveryNotificationAndFillsAllIndexes()
		{
			var notifications = CreateNotifications( 23 );
			using var service = new NotificationInboxService( new SampleNotificationRepository( notifications ), new Paging( 4 ) );
			var countsSeen = new List<int>();
			// The list is locked in case the event is raised on a thread other than the test's.
			service.NotificationsChanged += ( s, e ) => { lock( countsSeen ) countsSeen.Add( service.Inbox.LocalCount ); };

			await service.ReadAsync( None );

			var inbox = service.Inbox;
			// With 23 notifications and pages of four, the read takes six pages, the last holding
			// three.
			Assert.Equal( 23, inbox.LocalCount );
			Assert.Equal( Uuids( Sorted( notifications, NotificationGroupSortCriterion.Date ) ), Uuids( inbox.DateIndex.Notifications ) );
			Assert.Equal( Uuids( Sorted( notifications, NotificationGroupSortCriterion.Source ) ), Uuids( inbox.SourceIndex.Notifications ) );
			Assert.Equal( Uuids( Sorted( notifications, NotificationGroupSortCriterion.Priority ) ), Uuids( inbox.PriorityIndex.Notifications ) );
			// Groups appear in invariant-culture order of the source names, and all three sources
			// occur because i % 3 cycles through them.
			Assert.Equal( new[] { "Source_1", "Source_2", "Source_3" }, inbox.SourceIndex.Groups.Select( g => g.GroupId ) );
			// The group counts add up to the total, so every notification sits in exactly one date
			// group.
			Assert.Equal( 23, inbox.DateIndex.Groups.Sum( g => g.Count ) );
			// Notifications that were only read do not count as local changes.
			Assert.False( inbox.HasWritableLocalChanges() );
			// Pages are announced one by one, so listeners see partly read inboxes too.
			lock( countsSeen )
				Assert.Contains( countsSeen, count => count > 0 && count < 23 );
		}

		[Fact]
		public void DateIndex_GroupsByDayWeekMonthAndYearAroundTheReferenceDate()
		{
			// The reference date is a Thursday: the week groups come out the same whether weeks start on
			// Saturday, Sunday or Monday.
			static DateTimeOffset Day( int year, int month, int day ) => new DateTimeOffset( new DateTime( year, month, day, 12, 0, 0, DateTimeKind.Local ) );
			// There is one day for each expected group, oldest first, running from a day two years
			// back up to the day after the reference date.
			var days = new[]
			{
				Day( 2023, 5, 5 ), Day( 2025, 3, 10 ), Day( 2025, 6, 15 ), Day( 2025, 7, 2 ), Day( 2025, 7, 9 ), Day( 2025, 7, 16 ),
				Day( 2025, 7, 23 ), Day( 2025, 7, 29 ), Day( 2025, 7, 30 ), Day( 2025, 7, 31 ), Day( 2025, 8, 1 )
			};
			// Only the id, creation date, subject and source are set; every other field keeps its
			// builder default.
			var notifications = days.Select( created => new NotificationBuilder { Uuid = Guid.NewGuid(), Created = created, Subject = "s", Source = "s" }.ToNotification() );

			// A fixed reference date makes the groups independent of the day the test runs.
			var inbox = IndexedNotificationInbox.Empty.WithReferenceDate( Day( 2025, 7, 31 ) ).WithUnmodifiedNotifications( notifications );

			// Groups run from the oldest to the newest, and a day after the reference date falls
			// into "in the future".
			Assert.Equal( new[] { "2023", "this year", "last month", "this month", "three weeks ago", "two weeks ago", "last week", "this week", "yesterday", "today", "in the future" },
				inbox.DateIndex.Groups.Select( g => g.GroupId ) );
			// Each group must hold exactly one notification, so no two test days share a group.
			Assert.All( inbox.DateIndex.Groups, g => Assert.Equal( 1, g.Count ) );
		}

		[Fact]
		public void Index_CompletesOverAnEmptyInbox_AndRemovesANotificationThatLeftItsFilter()
		{
			// Any object can serve as the key of a custom index.
			var token = new object();
			var builder = IndexedNotificationInbox.Empty.ToBuilder();
			builder.CreateCustomIndex( token, InboxIndex.Criteria.SortUnreadByDate );
			// An index created on the builder is incomplete until CompleteIndexConstruction is
			// called. Over an empty inbox it must still end up complete.
			Assert.True( builder.ToInbox().CompleteIndexConstruction( token ).TryGetIndex( token, out var completed ) );
			Assert.True( completed.IsComplete );

			var notification = CreateNotifications( 1 )[ 0 ];
			// Add returns a new index, and the single unread notification forms one group.
			var index = completed.Add( notification );
			Assert.Single( index.Groups );
			// The read copy no longer passes the unread filter, yet it is still removed, and its
			// now empty group disappears with it.
			var removed = index.Remove( notification.WithReadState( ReadState.Read ) );
			Assert.Empty( removed.Notifications );
			Assert.Empty( removed.Groups );
		}

		[Fact]
		public async Task Edits_ChangeTheInboxAtOnce_WriteReachesTheRepository_ResetDiscards()
		{
			var (service, repository, n) = await ReadSampleAsync( 6 );
			// The discard variable only makes the using statement dispose the service at the end
			// of the test.
			using var _ = service;

			Assert.True( service.SetReadState( n[ 0 ].Uuid, ReadState.Read ) );
			Assert.True( service.SetMarkState( n[ 1 ].Uuid, MarkState.Marked ) );
			Assert.True( service.Delete( new[] { n[ 2 ].Uuid } ) );
			// Setting a read state the notification already has changes nothing, so the call
			// returns false.
			Assert.False( service.SetReadState( n[ 0 ].Uuid, ReadState.Read ) );

			Assert.Equal( ReadState.Read, service.Inbox.GetNotification( n[ 0 ].Uuid ).ReadState );
			// Six notifications minus the one deletion leave five.
			Assert.Equal( 5, service.Inbox.LocalCount );
			var changes = service.Inbox.GetChanges();
			Assert.Equal( new[] { n[ 2 ].Uuid }, Uuids( changes.DeletedNotifications ) );
			// The order of the modified set is not fixed, so both sides are sorted before
			// comparing.
			Assert.Equal( new[] { n[ 0 ].Uuid, n[ 1 ].Uuid }.OrderBy( u => u ), Uuids( changes.ModifiedNotifications ).OrderBy( u => u ) );
			// The repository is untouched until the write.
			Assert.Equal( ReadState.Unread, ( await repository.GetNotificationAsync( n[ 0 ].Uuid ) ).ReadState );

			await service.WriteAsync( None );

			// After the write, no pending edits are left in the inbox.
			Assert.False( service.Inbox.HasWritableLocalChanges() );
			// A second service reading the same repository sees only what was written.
			using var next = new NotificationInboxService( repository, new Paging( 4 ) );
			await next.ReadAsync( None );
			Assert.Equal( 5, next.Inbox.LocalCount );
			Assert.Equal( ReadState.Read, next.Inbox.GetNotification( n[ 0 ].Uuid ).ReadState );
			Assert.Equal( MarkState.Marked, next.Inbox.GetNotification( n[ 1 ].Uuid ).MarkState );
			Assert.Null( next.Inbox.GetNotification( n[ 2 ].Uuid ) );

			service.SetReadState( n[ 3 ].Uuid, ReadState.Read );
			service.Delete( new[] { n[ 4 ].Uuid } );
			// Reset drops the unwritten edits: n[3] goes back to unread and n[4] is counted again.
			service.Reset();

			Assert.False( service.Inbox.HasWritableLocalChanges() );
			Assert.Equal( ReadState.Unread, service.Inbox.GetNotification( n[ 3 ].Uuid ).ReadState );
			Assert.Equal( 5, service.Inbox.LocalCount );
			// The source index also holds five, so resetting restores the indexes too, not only
			// the count.
			Assert.Equal( 5, service.Inbox.SourceIndex.Notifications.Count );
		}

		[Fact]
		public async Task Host_ReportsStoresAndDiscardsTheInboxEdits()
		{
			var (service, repository, n) = await ReadSampleAsync( 4 );
			using var host = new NotificationInboxServiceHost( new InboxFactory(), new EmptyDataSourceSession(), service );
			// A service that holds no edits reports no modifications.
			Assert.Equal( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );

			host.InboxService.SetMarkState( n[ 0 ].Uuid, MarkState.Marked );
			// Any unwritten edit makes the host ask for a commit both when the data source changes
			// and on exit.
			Assert.Equal( ModificationStates.CommitOnDataSourceChange | ModificationStates.CommitOnExit, await host.GetLocalModificationInformationAsync() );
			await host.DiscardChanges( None );
			Assert.Equal( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );
			Assert.Equal( MarkState.None, host.InboxService.Inbox.GetNotification( n[ 0 ].Uuid ).MarkState );

			host.InboxService.Delete( new[] { n[ 1 ].Uuid } );
			// StoreChanges writes the deletion through to the repository.
			await host.StoreChanges( None );
			Assert.Equal( ModificationStates.NoModifications, await host.GetLocalModificationInformationAsync() );
			Assert.Null( await repository.GetNotificationAsync( n[ 1 ].Uuid ) );
		}

		[Theory]
		[InlineData( NotificationGroupSortCriterion.Date, NotificationFilterCriterion.Unread )]
		[InlineData( NotificationGroupSortCriterion.Source, NotificationFilterCriterion.Marked )]
		[InlineData( NotificationGroupSortCriterion.Priority, NotificationFilterCriterion.Unread )]
		public async Task CustomIndex_HoldsTheMatchingNotificationsInOrderAndGroups( NotificationGroupSortCriterion sort, NotificationFilterCriterion filter )
		{
			var (service, _, n) = await ReadSampleAsync( 23 );
			using var _s = service;
			// Every even position is read and marked, and every odd position stays unread and
			// unmarked.
			for( var i = 0; i < n.Count; i += 2 )
			{
				service.SetReadState( n[ i ].Uuid, ReadState.Read );
				service.SetMarkState( n[ i ].Uuid, MarkState.Marked );
			}

			var token = new object();
			// The search text "NO. 1" is upper case while the subjects read "no. 1", so a match
			// here means the index search ignores case.
			var index = await RequestCompleteIndexAsync( service, token, new InboxIndex.Criteria( filter, sort, "NO. 1" ) );

			// Subjects "no. 1" and "no. 10" to "no. 19"; the even positions are read and marked.
			var expected = Sorted( service.Inbox.GetNotifications().Where( m =>
				( filter == NotificationFilterCriterion.Unread ? m.ReadState == ReadState.Unread : m.MarkState == MarkState.Marked ) &&
				m.Subject.Contains( "no. 1" ) ), sort ).ToList();
			// Positions 0 and 9 to 18 match the text. The even ones (0, 10, 12, 14, 16, 18) give
			// six marked notifications, and the odd ones (9, 11, 13, 15, 17) give five unread
			// ones.
			Assert.Equal( filter == NotificationFilterCriterion.Unread ? 5 : 6, expected.Count );
			Assert.Equal( Uuids( expected ), Uuids( index.Notifications ) );
			// Expected group ids come from the index's own classifier, so only the grouping and
			// the counts are checked, not fixed group names.
			var expectedGroups = expected.GroupBy( m => index.GroupClassifier.GetGroupIdWithPriority( m ).GroupId ).ToDictionary( g => g.Key, g => g.Count() );
			Assert.Equal( expectedGroups, index.Groups.ToDictionary( g => g.GroupId, g => g.Count ) );

			// A later edit that makes a notification leave the filter takes it out of the index.
			service.SetReadState( expected[ 0 ].Uuid, ReadState.Read );
			// Making it both read and unmarked takes it out of either filter.
			service.SetMarkState( expected[ 0 ].Uuid, MarkState.None );
			// The index is checked right after the edit without waiting, so the edit must have
			// updated it at once.
			Assert.True( service.Inbox.TryGetIndex( token, out var edited ) );
			Assert.Equal( Uuids( expected.Skip( 1 ) ), Uuids( edited.Notifications ) );

			// After removal, the token no longer finds an index.
			service.RemoveCustomIndexIfItExists( token );
			Assert.False( service.Inbox.TryGetIndex( token, out _ ) );
		}

		/// <summary>Requests the index and waits for the worker's NotificationsChanged that finds it complete.</summary>
		private static async Task<InboxIndex> RequestCompleteIndexAsync( INotificationInboxService service, object token, InboxIndex.Criteria criteria )
		{
			var complete = new TaskCompletionSource<InboxIndex>( TaskCreationOptions.RunContinuationsAsynchronously );
			// Runs on every NotificationsChanged and resolves the task once the index reports that
			// it is complete.
			void Check( object sender, EventArgs e )
			{
				if( service.Inbox.TryGetIndex( token, out var index ) && index.IsComplete )
					complete.TrySetResult( index );
			}

			// Subscribing before the request ensures that a completion raised during the request
			// is not missed.
			service.NotificationsChanged += Check;
			try
			{
				service.RequestCustomIndex( token, criteria );
				// This direct check covers an index that is already complete before any event
				// arrives.
				Check( null, null );
				return await complete.Task.WaitAsync( TimeSpan.FromSeconds( 30 ) );
			}
			finally
			{
				// Unsubscribing in finally keeps the handler from outliving the call, even after a
				// timeout.
				service.NotificationsChanged -= Check;
			}
		}

		[Fact]
		public async Task ReadAsync_KeepsUnwrittenLocalEdits_AndFollowsServerChangesAndDeletions()
		{
			var (service, repository, n) = await ReadSampleAsync( 9 );
			using var _ = service;
			// This local edit on n[0] is not written before the server-side changes below.
			service.SetReadState( n[ 0 ].Uuid, ReadState.Read );

			// These changes go straight to the repository, as another client's would, bypassing
			// the service.
			await repository.UpdateNotificationsAsync( new[]
			{
				n[ 0 ].With( b => b.MarkState = MarkState.Marked ),
				n[ 1 ].With( b => b.ReadState = ReadState.Read )
			}.ToImmutableList() );
			await repository.DeleteNotificationsAsync( new[] { n[ 2 ].Uuid, n[ 8 ].Uuid } );
			// The second read merges the repository's state into the inbox that still holds the
			// local edit.
			await service.ReadAsync( None );

			var inbox = service.Inbox;
			Assert.Equal( ReadState.Read, inbox.GetNotification( n[ 0 ].Uuid ).ReadState );
			Assert.Equal( MarkState.Marked, inbox.GetNotification( n[ 0 ].Uuid ).MarkState );
			// n[0] keeps the local Read and takes the stored Marked, and it still has changes
			// because the Read was never written.
			Assert.True( inbox.GetEntry( n[ 0 ].Uuid ).HasChanges );
			Assert.Equal( ReadState.Read, inbox.GetNotification( n[ 1 ].Uuid ).ReadState );
			// n[1] takes the stored read state and carries no local change.
			Assert.False( inbox.GetEntry( n[ 1 ].Uuid ).HasChanges );
			Assert.Null( inbox.GetEntry( n[ 2 ].Uuid ) );
			Assert.Null( inbox.GetEntry( n[ 8 ].Uuid ) );
			// Nine notifications minus the two deleted ones leave seven.
			Assert.Equal( 7, inbox.PriorityIndex.Notifications.Count );
		}

		[Fact]
		public async Task Host_SwapsTheInboxServiceOnCompletion_AndForwardsOnlyTheNewServicesChanges()
		{
			var (oldService, _, n) = await ReadSampleAsync( 3 );
			using var host = new NotificationInboxServiceHost( new InboxFactory(), new EmptyDataSourceSession(), oldService );
			var newSession = new GeneratorDataSourceSession( new GeneratorDataSource( 3 ) );
			var changes = 0;
			var sourceChanges = 0;
			// Interlocked is used in case the host forwards events from other threads.
			host.NotificationsChanged += ( s, e ) => Interlocked.Increment( ref changes );
			host.DataSourceChanged += ( s, e ) => sourceChanges++;

			oldService.SetReadState( n[ 0 ].Uuid, ReadState.Read );
			// The host forwards changes of the service it currently holds.
			Assert.Equal( 1, changes );

			var handle = await host.BeginReplaceDataSource( newSession, None );
			// BeginReplaceDataSource does not swap the service by itself; the swap happens only
			// when the handle is completed.
			Assert.Same( oldService, host.InboxService );
			handle.CompleteOperation();

			var newService = host.InboxService;
			Assert.NotSame( oldService, newService );
			Assert.Same( newSession, host.CurrentDataSourceSession );
			Assert.Equal( 1, sourceChanges );
			// The swap raises exactly one DataSourceChanged and one extra NotificationsChanged.
			Assert.Equal( 2, changes );

			oldService.SetReadState( n[ 1 ].Uuid, ReadState.Read );
			// Edits on the old service are no longer forwarded once it has been replaced.
			Assert.Equal( 2, changes );
			await newService.ReadAsync( None );
			Assert.Equal( 3, newService.Inbox.LocalCount );
			// Reading the new service raises further forwarded events.
			Assert.True( changes > 2 );
		}
	}

	internal static class NotificationExtensions
	{
		/// <summary>
		/// Copies the notification into a builder, applies the change and builds a new
		/// notification, leaving the original untouched.
		/// </summary>
		public static Notification With( this Notification notification, Action<NotificationBuilder> change )
		{
			var builder = notification.ToBuilder();
			change( builder );
			return builder.ToNotification();
		}
	}
}
