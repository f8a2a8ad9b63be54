/*
 * Checks the file-backed notification repository against a JSON fixture that is written fresh to
 * its own temporary folder for every test. One test pages through the file by the last id seen and
 * checks that typed properties, uuid lists and dates are parsed. It then drives the inbox service
 * over the same file, so its edits are written back and read again through a new repository. Other
 * tests have two threads update and delete at once, wait for a Changed event after an outside
 * write, and expect read and write failures to surface as the notification read and write
 * exceptions.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications;
using MarkState = NotificationService.MarkState;
using Priority = AlarmService.Priority;
using ReadState = NotificationService.ReadState;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Notifications
{
	/// <summary>
	/// xUnit creates a new instance for every test and calls Dispose after it, so each test gets
	/// its own folder and the folder is removed afterwards.
	/// </summary>
	public sealed class FileNotificationRepositoryTests : IDisposable
	{
		/// <summary>
		/// Fixed ids let the JSON and the assertions name the same notifications. Second and Third
		/// also serve as the first notification's measurement uuids, and Part also serves as its
		/// alarm rule uuid.
		/// </summary>
		private static readonly Guid First = Guid.Parse( "11111111-0000-0000-0000-000000000001" );
		private static readonly Guid Second = Guid.Parse( "22222222-0000-0000-0000-000000000002" );
		private static readonly Guid Third = Guid.Parse( "33333333-0000-0000-0000-000000000003" );
		private static readonly Guid Part = Guid.Parse( "aaaaaaaa-0000-0000-0000-00000000000a" );

		// The second and third share a creation date; the first is the newest.
		internal static readonly string Json = $@"[
  {{ ""id"": ""{Second}"", ""created"": ""2024-03-01T08:00:00+00:00"", ""modified"": ""2024-03-01T09:00:00+00:00"",
     ""type"": ""Trend"", ""subject"": ""second"", ""message"": ""m"", ""source"": ""Line 1"", ""priority"": ""Medium"",
     ""readState"": ""Unread"", ""markState"": ""None"", ""properties"": [ {{ ""key"": ""when"", ""dataType"": ""DateTime"", ""value"": null }} ], ""partUuids"": [], ""measurementUuids"": [], ""characteristicUuids"": [] }},
  {{ ""id"": ""{First}"", ""created"": ""2024-03-02T08:00:00+01:00"", ""modified"": ""2024-03-02T09:00:00+01:00"",
     ""alarmRuleUuid"": ""{Part}"", ""type"": ""LimitUsage"", ""subject"": ""first"", ""message"": ""m"", ""source"": ""Line 2"", ""priority"": ""High"",
     ""readState"": ""Unread"", ""markState"": ""Marked"",
     ""properties"": [
       {{ ""key"": ""text"", ""dataType"": ""String"", ""value"": ""abc"" }},
       {{ ""key"": ""count"", ""dataType"": ""Int"", ""value"": ""42"" }},
       {{ ""key"": ""usage"", ""dataType"": ""Double"", ""value"": ""1.5"" }},
       {{ ""key"": ""when"", ""dataType"": ""DateTime"", ""value"": ""2024-03-02T07:30:00+01:00"" }},
       {{ ""key"": ""flag"", ""dataType"": ""Bool"", ""value"": ""True"" }} ],
     ""partUuids"": [ ""{Part}"" ], ""measurementUuids"": [ ""{Second}"", ""{Third}"" ], ""characteristicUuids"": [] }},
  {{ ""id"": ""{Third}"", ""created"": ""2024-03-01T08:00:00+00:00"", ""modified"": ""2024-03-01T09:00:00+00:00"",
     ""type"": ""Trend"", ""subject"": ""third"", ""message"": ""m"", ""source"": ""Line 1"", ""priority"": ""Low"",
     ""readState"": ""Read"", ""markState"": ""None"", ""properties"": [], ""partUuids"": [], ""measurementUuids"": [], ""characteristicUuids"": [] }}
]";

		/// <summary>
		/// The Guid suffix gives each test instance a folder of its own, so no two instances ever
		/// write the same file.
		/// </summary>
		private readonly string _Directory = Path.Combine( Path.GetTempPath(), "notifications-" + Guid.NewGuid().ToString( "N" ) );
		private readonly string _File;

		public FileNotificationRepositoryTests()
		{
			// The folder must exist first, because File.WriteAllText does not create missing
			// directories.
			Directory.CreateDirectory( _Directory );
			_File = Path.Combine( _Directory, "notifications.json" );
			File.WriteAllText( _File, Json );
		}

		public void Dispose()
		{
			// The delete is recursive, so the folder is removed even though it still holds the
			// JSON file.
			Directory.Delete( _Directory, true );
		}

		[Fact]
		public async Task ReadsPagesAndWritesBackTheFile()
		{
			using var repository = new FileNotificationRepository( _File );

			// A null start id with page size 1 returns only the newest notification. First's
			// creation time lies about a day after the other two once its +01:00 offset is taken
			// into account.
			var firstPage = await repository.GetNotificationsAsync( null, 1, CancellationToken.None );
			Assert.Equal( new[] { First }, firstPage.Select( n => n.Uuid ) );
			// Passing First as the start id continues after it, and a null page size returns
			// everything that is left. Second and Third share a creation instant and come back as
			// Second, then Third, which matches the order of their ids.
			var rest = await repository.GetNotificationsAsync( First, null, CancellationToken.None );
			Assert.Equal( new[] { Second, Third }, rest.Select( n => n.Uuid ) );
			// A DateTime property with a null value is read as default(DateTimeOffset), not as
			// null.
			Assert.Equal( default( DateTimeOffset ), rest[ 0 ].Properties.Single().Value );

			var first = firstPage[ 0 ];
			// DateTimeOffset equality compares instants, so this checks the moment of creation,
			// not the stored offset.
			Assert.Equal( new DateTimeOffset( 2024, 3, 2, 8, 0, 0, TimeSpan.FromHours( 1 ) ), first.Created );
			Assert.Equal( Part, first.AlarmRuleUuid );
			Assert.Equal( Priority.High, first.Priority );
			Assert.Equal( MarkState.Marked, first.MarkState );
			// Each property's dataType turns its string value into a typed object. String, Int,
			// Double, DateTime and Bool become string, int, double, DateTimeOffset and bool, kept
			// in file order. Equality here goes through object.Equals, so 42 must come back as an
			// int, not as a long.
			Assert.Equal( new object[] { "abc", 42, 1.5, new DateTimeOffset( 2024, 3, 2, 7, 30, 0, TimeSpan.FromHours( 1 ) ), true }, first.Properties.Select( p => p.Value ) );
			Assert.Equal( new[] { Part }, first.PartUuids );
			Assert.Equal( new[] { Second, Third }, first.MeasurementUuids );
			Assert.Empty( first.CharacteristicUuids );

			// Through the inbox service with a page border between the two notifications sharing a date.
			using var service = new NotificationInboxService( new FileNotificationRepository( _File ), new InboxTests.Paging( 2 ) );
			// ReadAsync keeps fetching pages until the repository has no more. A LocalCount of 3
			// shows that Third was neither lost nor read twice at the page border.
			await service.ReadAsync( CancellationToken.None );
			Assert.Equal( 3, service.Inbox.LocalCount );
			// These edits stay in the inbox until WriteAsync sends them to the repository.
			service.SetReadState( First, ReadState.Read );
			service.Delete( new[] { Third } );
			await service.WriteAsync( CancellationToken.None );

			// A fresh repository reads the file again, so the checks see what was actually
			// persisted.
			var written = await new FileNotificationRepository( _File ).GetNotificationsAsync( null, null, CancellationToken.None );
			// Third is gone and the remaining two keep the newest-first order.
			Assert.Equal( new[] { First, Second }, written.Select( n => n.Uuid ) );
			Assert.Equal( ReadState.Read, written[ 0 ].ReadState );
			// Writing the file back must keep the typed property values and the uuid lists exactly
			// as they were first read.
			Assert.Equal( first.Properties.Select( p => p.Value ), written[ 0 ].Properties.Select( p => p.Value ) );
			Assert.Equal( first.MeasurementUuids, written[ 0 ].MeasurementUuids );
		}

		[Fact]
		public async Task ConcurrentUpdatesAndDeletesKeepEveryChange()
		{
			// One repository instance is shared by both writer threads.
			using var repository = new FileNotificationRepository( _File );
			// The 40 generated notifications have new random ids, so none clashes with the
			// fixture's ids.
			var added = InboxTests.CreateNotifications( 40 );

			// Two callers on threads of their own, each writing its half one notification at a time;
			// the second also deletes one.
			await Task.WhenAll( added.Chunk( 20 ).Select( ( half, caller ) => Task.Factory.StartNew( () =>
			{
				// GetAwaiter().GetResult() blocks each thread until its write finishes. Each
				// caller therefore writes in sequence, while the two callers overlap with each
				// other.
				foreach( var notification in half )
					repository.UpdateNotificationsAsync( ImmutableList.Create( notification ), CancellationToken.None ).GetAwaiter().GetResult();
				// caller is the chunk index from Select, so only the thread holding the second
				// half deletes Third.
				if( caller == 1 )
					repository.DeleteNotificationsAsync( new[] { Third }, CancellationToken.None ).GetAwaiter().GetResult();
			}, TaskCreationOptions.LongRunning ) ) );

			var read = await repository.GetNotificationsAsync( null, null, CancellationToken.None );
			// The expected set is all 40 new ids plus First and Second, with Third deleted.
			// Comparing sorted ids ignores order and catches any update lost to overlapping
			// writes.
			Assert.Equal( added.Select( n => n.Uuid ).Append( First ).Append( Second ).OrderBy( u => u ), read.Select( n => n.Uuid ).OrderBy( u => u ) );
		}

		[Fact]
		public async Task RaisesChangedWhenTheFileChangesOnDisk()
		{
			using var repository = new FileNotificationRepository( _File );
			// RunContinuationsAsynchronously keeps the awaiting test code off the thread that
			// raises Changed.
			var changed = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
			// TrySetResult is used because a single write may raise Changed more than once.
			repository.Changed += ( s, e ) => changed.TrySetResult( true );

			// The repository did not make this write itself; only the subject text changes on
			// disk.
			File.WriteAllText( _File, Json.Replace( "second", "renamed" ) );

			// WaitAsync throws a TimeoutException after 30 seconds, so a missing event fails the
			// test instead of hanging it.
			Assert.True( await changed.Task.WaitAsync( TimeSpan.FromSeconds( 30 ) ) );
		}

		[Fact]
		public async Task WrapsReadAndWriteFailures()
		{
			using var repository = new FileNotificationRepository( _File );
			// An unknown start id cannot be paged from and is reported as
			// NotificationReadException.
			await Assert.ThrowsAsync<NotificationReadException>( () => repository.GetNotificationsAsync( Guid.NewGuid(), 1, CancellationToken.None ) );

			// This path is never written, so the file does not exist.
			using var missing = new FileNotificationRepository( Path.Combine( _Directory, "missing.json" ) );
			await Assert.ThrowsAsync<NotificationReadException>( () => missing.GetNotificationsAsync( null, null, CancellationToken.None ) );
			// Even an empty update on the missing file is reported as a write failure, as is the
			// delete that follows.
			await Assert.ThrowsAsync<NotificationWriteException>( () => missing.UpdateNotificationsAsync( ImmutableList<Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Notification>.Empty, CancellationToken.None ) );
			await Assert.ThrowsAsync<NotificationWriteException>( () => missing.DeleteNotificationsAsync( new[] { First }, CancellationToken.None ) );
		}
	}
}
