/*
 * Runs the notification repository and the inbox service against a test server through the web
 * service client. One test pages 57 notifications in pages of four, edits and deletes them in
 * batches, and reads them back through a fresh service. The other checks that read failures become
 * NotificationReadException while a cancelled login passes through unwrapped.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;
using MarkState = NotificationService.MarkState;
using ReadState = NotificationService.ReadState;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Notifications
{
	public class WebServiceNotificationTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own server fixture, which Dispose releases.
		/// </summary>
		private readonly ServerFixture _Fixture = new ServerFixture();

		public void Dispose() => _Fixture.Dispose();

		private async Task<WebServiceNotificationRepository> RepositoryAsync()
		{
			// The cast assumes the fixture's session is a web service session and throws
			// otherwise.
			var session = (IWebServiceDataSourceSession)await _Fixture.Session();
			return new WebServiceNotificationRepository( session.NotificationServiceRestClient );
		}

		private async Task<NotificationInboxService> ReadInboxAsync()
		{
			// With pages of four, the 57 notifications take 15 pages.
			var service = new NotificationInboxService( await RepositoryAsync(), new InboxTests.Paging( 4 ) );
			await service.ReadAsync( CancellationToken.None );
			return service;
		}

		[Fact]
		public async Task Notifications_ArePagedEditedInBatchesAndReadBack()
		{
			var notifications = InboxTests.CreateNotifications( 57 );
			var date = new DateTimeOffset( 2024, 5, 6, 7, 8, 9, TimeSpan.FromHours( 2 ) );
			// The first notification gets one property of each data type to check the round trip
			// through the server.
			notifications[ 0 ] = notifications[ 0 ].With( b => b.Properties = ImmutableList.Create( new NotificationProperty( "count", 3 ),
				new NotificationProperty( "value", 1.5 ), new NotificationProperty( "when", date ), new NotificationProperty( "ok", true ), new NotificationProperty( "text", "t" ) ) );
			foreach( var notification in notifications )
				_Fixture.Server.AddNotification( notification.CreateGetViewModel() );

			using( var service = await ReadInboxAsync() )
			{
				Assert.Equal( notifications.Select( n => n.Uuid ).OrderBy( u => u ), service.Inbox.GetNotifications().Select( n => n.Uuid ).OrderBy( u => u ) );
				// Values must come back typed and in their original order.
				Assert.Equal( new object[] { 3, 1.5, date, true, "t" }, service.Inbox.GetNotification( notifications[ 0 ].Uuid ).Properties.Select( p => p.Value ) );

				service.SetReadState( notifications[ 0 ].Uuid, ReadState.Read );
				service.SetMarkState( notifications[ 1 ].Uuid, MarkState.Marked );
				// 55 deletions only pass the server's limit of 50 uuids per request in batches.
				service.Delete( notifications.Skip( 2 ).Select( n => n.Uuid ) );
				await service.WriteAsync( CancellationToken.None );
			}

			// A new repository and service ensure the state comes from the server.
			using var reread = await ReadInboxAsync();
			Assert.Equal( 2, reread.Inbox.LocalCount );
			Assert.Equal( ReadState.Read, reread.Inbox.GetNotification( notifications[ 0 ].Uuid ).ReadState );
			// Only the read state of notifications[0] was edited, so it stays unmarked.
			Assert.Equal( MarkState.None, reread.Inbox.GetNotification( notifications[ 0 ].Uuid ).MarkState );
			Assert.Equal( MarkState.Marked, reread.Inbox.GetNotification( notifications[ 1 ].Uuid ).MarkState );
		}

		[Fact]
		public async Task Repository_WrapsReadFailuresButNotCancelledLogins()
		{
			using var repository = await RepositoryAsync();
			// The fixture's server is expected to report unavailable here, yet reading from an
			// unknown start id still fails as a read exception.
			Assert.False( await repository.IsAvailableAsync() );
			await Assert.ThrowsAsync<NotificationReadException>( () => repository.GetNotificationsAsync( Guid.NewGuid(), 5, CancellationToken.None ) );

			_Fixture.Server.SecurityEnabled = true;
			// With security on, the cancelled login surfaces as LoginCanceledException rather than
			// as a read exception.
			await Assert.ThrowsAsync<LoginCanceledException>( () => repository.GetNotificationsAsync( null, 5, CancellationToken.None ) );
		}
	}
}
