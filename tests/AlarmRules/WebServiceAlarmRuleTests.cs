using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using QdbInterfaces;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.AlarmRules
{
	using static AlarmRuleTests;

	public class WebServiceAlarmRuleTests : IDisposable
	{
		private readonly ServerFixture _Fixture = new ServerFixture();

		public void Dispose() => _Fixture.Dispose();

		private async Task<AlarmRuleService> ServiceAsync()
		{
			var session = (IWebServiceDataSourceSession)await _Fixture.Session();
			// Unlike the helpers in the other test classes, this one does not read; each test
			// calls ReadAsync or ReadForPartAsync itself.
			return new AlarmRuleService( new WebServiceAlarmRuleRepository( session.AlarmServiceRestClient ) );
		}

		[Fact]
		public async Task AlarmRules_AreWrittenToTheServerAndReadBackAllAndForOnePart_OneWithoutLanguageInTheServersCulture()
		{
			// The alarm interface runs at version 1.2, which the writer's IsAvailableAsync below
			// must accept.
			_Fixture.Server.SetInterfaceVersions( DataServerService.Alarm, new Version( 1, 2 ) );
			// r2 has no language, so the test covers how a missing language comes back from the
			// server.
			AlarmRule r1 = Rule( PartA, "r1" ), r2 = Rule( PartB, "r2", language: null ), r3 = Rule( PartA, "r3" );
			using( var writer = await ServiceAsync() )
			{
				Assert.True( await writer.IsAvailableAsync() );
				foreach( var rule in new[] { r1, r2, r3 } )
					writer.AddAlarmRule( rule );
				await writer.WriteAsync();
			}

			using( var editor = await ServiceAsync() )
			{
				await editor.ReadAsync();
				Assert.Equal( "r1,r2,r3", string.Join( ",", editor.Entries.Select( e => e.AlarmRule.Name ).OrderBy( n => n ) ) );
				var read = editor.Entries.Single( e => e.AlarmRule.Uuid == r1.Uuid ).AlarmRule;
				Assert.Equal( ( AlarmRuleStatus.Active, "de-DE" ), ( read.Status, read.Language.Name ) );
				// The integer 3 comes back from the server as a long.
				Assert.Equal( 3L, read.PropertyConfiguration[ "count" ].Value );
				Assert.Equal( r1.PropertyConfiguration[ "filter" ], read.PropertyConfiguration[ "filter" ] );
				// A rule written without a language reads back with the invariant culture.
				Assert.Equal( CultureInfo.InvariantCulture, editor.Entries.Single( e => e.AlarmRule.Uuid == r2.Uuid ).AlarmRule.Language );

				editor.UpdateAlarmRule( Rule( PartA, "r1 renamed", r1.Uuid ) );
				editor.DeleteAlarmRule( r3.Uuid );
				await editor.WriteAsync();
			}

			using var reader = await ServiceAsync();
			await reader.ReadForPartAsync( PartA );
			// After the rename and the deletion of r3, PartA holds only the renamed r1; r2 belongs
			// to PartB.
			Assert.Equal( "r1 renamed", Assert.Single( reader.Entries ).AlarmRule.Name );
		}

		[Fact]
		public async Task AlarmRules_UnreachableOrIncompatibleServiceIsUnavailable()
		{
			using var service = await ServiceAsync();
			// Version 2.0 of the alarm interface makes the service unavailable, and so does
			// unregistering the server.
			_Fixture.Server.SetInterfaceVersions( DataServerService.Alarm, new Version( 2, 0 ) );
			Assert.False( await service.IsAvailableAsync() );
			_Fixture.Server.Unregister();
			Assert.False( await service.IsAvailableAsync() );
		}
	}
}
