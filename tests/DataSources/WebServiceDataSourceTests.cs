/*
 * Provides a login handler that answers credential requests from a queue, and a fixture that
 * registers a data server at a unique local address together with a web service source for it. The
 * tests then exercise that source's sessions: connecting, and failing once the server is gone;
 * asking for credentials until one is accepted; the user name shown; and feature detection from
 * the server's interface versions, which a session keeps until Reset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QdbInterfaces;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources
{
	/// <summary>The caller's login dialog: answers from a queue and counts the requests.</summary>
	public sealed class QueuedLoginHandler : ILoginRequestHandler
	{
		/// <summary>
		/// Answers are taken front to back. An empty queue answers null, which the tests show
		/// surfaces as a cancelled login.
		/// </summary>
		private readonly Queue<UsernamePasswordCredential> _Answers;

		public QueuedLoginHandler( params UsernamePasswordCredential[] answers )
		{
			_Answers = new Queue<UsernamePasswordCredential>( answers );
		}

		public int Requests { get; private set; }

		public UsernamePasswordCredential CredentialRequest( Uri uri )
		{
			// The request is counted before answering, so requests answered with null count too.
			Requests++;
			return _Answers.Count > 0 ? _Answers.Dequeue() : null;
		}

		public Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri ) => Task.FromResult( CredentialRequest( uri ) );
		/// <summary>
		/// Certificate and OAuth requests are never answered.
		/// </summary>
		public CertificateCredential CertificateRequest( Uri uri, bool preferHardwareCertificate = false ) => null;
		public Task<CertificateCredential> CertificateRequestAsync( Uri uri, bool preferHardwareCertificate = false ) => Task.FromResult<CertificateCredential>( null );
		public OAuthTokenCredential OAuthRequest( Uri uri, string refreshToken = null ) => null;
		public Task<OAuthTokenCredential> OAuthRequestAsync( Uri uri, string refreshToken = null ) => Task.FromResult<OAuthTokenCredential>( null );
		public void InvalidateCache( Uri uri ) { }
	}

	/// <summary>A data server stand-in at a fresh local address, and a web service source for it.</summary>
	public sealed class ServerFixture : IDisposable
	{
		public ServerFixture()
		{
			// A new GUID path for each fixture keeps the registrations of concurrent fixtures
			// apart.
			Server = DataServer.Register( new Uri( $"http://localhost/{Guid.NewGuid():N}" ) );
			Source = new WebServiceDataSource( Connection() );
		}

		public DataServer Server { get; }
		public WebServiceDataSource Source { get; }

		/// <summary>
		/// The URL appends the service path to the server base, and the Connect test expects the
		/// source's BaseUri to equal the server's base again.
		/// </summary>
		public DatabaseConnection Connection( DatabaseConnectionType type = DatabaseConnectionType.WebService ) => new DatabaseConnection
		{
			Name = "Server", DatabaseUrl = Server.BaseUri + "/DataServiceSoap/", ConnectionType = type, ClientAuthenticationMode = ClientAuthenticationMode.UserCredentials
		};

		public async Task<IDataSourceSession> Session( ILoginRequestHandler handler = null, ICredential initial = null )
		{
			// Without a handler, one with an empty queue is used, so any credential request ends
			// as cancelled.
			return await Source.CreateSession( handler ?? new QueuedLoginHandler(), initial );
		}

		public void Dispose() => Server.Unregister();
	}

	public class WebServiceDataSourceTests : IDisposable
	{
		private readonly ServerFixture _Fixture = new ServerFixture();

		public void Dispose() => _Fixture.Dispose();

		[Fact]
		public async Task Connect_CreatesSessionAndTestsTheServer()
		{
			Assert.Equal( _Fixture.Server.BaseUri, _Fixture.Source.BaseUri );
			var session = await _Fixture.Session();
			Assert.Same( _Fixture.Source, session.DataSource );
			// Succeeds while the server is registered.
			await session.Test( default );

			// After unregistering, the existing session's test and the creation of a new session
			// both fail with DataSourceException.
			_Fixture.Server.Unregister();
			await Assert.ThrowsAsync<DataSourceException>( () => session.Test( default ) );
			await Assert.ThrowsAsync<DataSourceException>( () => _Fixture.Session() );
			// A web service source rejects a connection of the local database type.
			Assert.Throws<InvalidOperationException>( () => new WebServiceDataSource( _Fixture.Connection( DatabaseConnectionType.LocalDb ) ) );
		}

		[Theory]
		[InlineData( @"CORP\jdoe" )]
		[InlineData( "jdoe@corp" )]
		public async Task Login_AsksOnceAndNamesTheUser( string userName )
		{
			// Security is on and the queue holds the accepted credential, so exactly one request
			// is made.
			_Fixture.Server.SecurityEnabled = true;
			_Fixture.Server.AcceptUser( userName, "secret" );
			_Fixture.Server.SetInterfaceVersions( DataServerService.Notification, new Version( 1, 3 ) );
			var handler = new QueuedLoginHandler( new UsernamePasswordCredential( userName, "secret" ) );
			var session = await _Fixture.Session( handler );

			await session.Test( default );
			// For both the backslash form and the at-sign form, the display text is the bare user
			// name without its domain part.
			Assert.Equal( "jdoe", await session.GetUserInformationDisplayTextAsync() );
			Assert.True( await session.HasFeature( DataSourceFeature.Notifications ) );
			Assert.Equal( 1, handler.Requests );
		}

		[Fact]
		public async Task Login_RejectedCredentialIsAskedForAgain()
		{
			_Fixture.Server.SecurityEnabled = true;
			_Fixture.Server.AcceptUser( "jdoe", "secret" );
			var handler = new QueuedLoginHandler( new UsernamePasswordCredential( "jdoe", "wrong" ), new UsernamePasswordCredential( "jdoe", "secret" ) );
			// The initial credential is rejected without asking. The first queued answer is then
			// rejected and the second accepted, which gives two requests.
			var session = await _Fixture.Session( handler, new UsernamePasswordCredential( "jdoe", "old" ) );

			await session.Test( default );
			Assert.Equal( 2, handler.Requests );
		}

		[Fact]
		public async Task Login_CancelledSurfacesAndSecurityOffShowsNoUser()
		{
			var session = await _Fixture.Session();
			// With security off no user is logged in, so the display text is null.
			Assert.Null( await session.GetUserInformationDisplayTextAsync() );

			_Fixture.Server.SecurityEnabled = true;
			// Security is turned on with nothing queued, so the handler answers null and both
			// calls throw LoginCanceledException.
			await Assert.ThrowsAsync<LoginCanceledException>( () => session.Test( default ) );
			await Assert.ThrowsAsync<LoginCanceledException>( () => session.GetUserInformationDisplayTextAsync() );
		}

		[Fact]
		public async Task Features_FollowInterfaceVersionsAndAreAskedAgainAfterReset()
		{
			// Notification versions 1.0 and 1.4 give the notification feature, while alarm version
			// 2.0 gives no alarm feature.
			_Fixture.Server.SetInterfaceVersions( DataServerService.Notification, new Version( 1, 0 ), new Version( 1, 4 ) );
			_Fixture.Server.SetInterfaceVersions( DataServerService.Alarm, new Version( 2, 0 ) );
			var session = await _Fixture.Session();

			Assert.True( await session.HasFeature( DataSourceFeature.Notifications ) );
			Assert.False( await session.HasFeature( DataSourceFeature.Alarms ) );

			_Fixture.Server.SetInterfaceVersions( DataServerService.Notification, new Version( 2, 0 ) );
			_Fixture.Server.SetInterfaceVersions( DataServerService.Alarm, new Version( 1, 1 ) );
			// The versions changed on the server, but the session still reports its earlier
			// answer.
			Assert.True( await session.HasFeature( DataSourceFeature.Notifications ) );
			// Reset drops the stored answers, so the next checks see notification 2.0 as
			// unsupported and alarm 1.1 as supported.
			session.Reset();
			Assert.False( await session.HasFeature( DataSourceFeature.Notifications ) );
			Assert.True( await session.HasFeature( DataSourceFeature.Alarms ) );
		}

		[Fact]
		public async Task Features_StateTellsUnhostedServiceFromUnreachableServer()
		{
			var session = await _Fixture.Session();
			// With no alarm interface set, the server still answers and the state is NotSupported;
			// once the server is unregistered, the state cannot be determined.
			Assert.Equal( DataSourceFeatureState.NotSupported, await session.Test( DataSourceFeature.Alarms ) );
			_Fixture.Server.Unregister();
			Assert.Equal( DataSourceFeatureState.StateCannotBeDetermined, await session.Test( DataSourceFeature.Alarms ) );
		}
	}
}
