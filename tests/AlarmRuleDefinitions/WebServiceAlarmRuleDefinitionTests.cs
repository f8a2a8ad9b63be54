using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;
using ValueType = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties.ValueType;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.AlarmRuleDefinitions
{
	public class WebServiceAlarmRuleDefinitionTests : IDisposable
	{
		private readonly ServerFixture _Fixture = new ServerFixture();

		public void Dispose() => _Fixture.Dispose();

		private async Task<AlarmRuleDefinitionService> ReadServiceAsync()
		{
			// The cast assumes the fixture's session is a web service session; any other session
			// type throws InvalidCastException here.
			var session = (IWebServiceDataSourceSession)await _Fixture.Session();
			var service = new AlarmRuleDefinitionService( new WebServiceAlarmRuleDefinitionRepository( session.AlarmServiceRestClient ) );
			await service.ReadAsync();
			return service;
		}

		/// <summary>
		/// Builds a custom definition with the given icon bytes, one category "c" and one integer
		/// property "count" in that category with a default of 5. It is packaged with a single
		/// content file "script.txt" holding the byte 7. Passing no icon bytes gives an empty icon
		/// array.
		/// </summary>
		private static AlarmRuleDefinitionPackage Package( Guid uuid, string name, params byte[] icon ) => new AlarmRuleDefinitionPackage( new AlarmRuleDefinitionBuilder
		{
			Uuid = uuid, Name = name, Type = AlarmRuleDefinitionType.Custom, Icon = icon.ToImmutableArray(),
			PropertyDefinitionCollection = new PropertyDefinitionCollectionBuilder
			{
				Categories = ImmutableDictionary<string, Category>.Empty.Add( "c", new Category( "c", "Limits", 1 ) ),
				Entries = ImmutableDictionary<string, PropertyDefinition>.Empty.Add( "count", new PropertyDefinitionBuilder
				{
					Id = "count", Name = "Count", CategoryId = "c", Type = ValueType.Integer, DefaultValueContainer = ValueContainer.Auto( 5 )
				}.ToImmutable() )
			}.ToImmutable()
		}.ToImmutable(), ImmutableDictionary<string, ImmutableArray<byte>>.Empty.Add( "script.txt", new byte[] { 7 }.ToImmutableArray() ) );

		[Fact]
		public async Task Packages_AreAddedReadBackUpdatedAndDeleted()
		{
			var uuid = Guid.NewGuid();
			using( var writer = await ReadServiceAsync() )
			{
				writer.AddAlarmRuleDefinitionPackage( Package( uuid, "first", 1, 2, 3 ) );
				await writer.WriteAsync();
			}

			using( var editor = await ReadServiceAsync() )
			{
				var definition = Assert.Single( editor.Entries ).Rule;
				Assert.Equal( "first", definition.Name );
				Assert.Equal( new byte[] { 1, 2, 3 }, definition.Icon.ToArray() );
				// The integer default 5 comes back from the server as a long, so the assertion
				// compares with 5L.
				Assert.Equal( 5L, definition.PropertyDefinitionCollection.Entries[ "count" ].DefaultValueContainer.Value );
				Assert.Equal( "Limits", definition.PropertyDefinitionCollection.Categories[ "c" ].Name );

				var package = await editor.GetAlarmRuleDefinitionPackageAsync( uuid );
				// The package fetched on its own must carry the same definition as the listed
				// entry, checked through its BinaryHash, plus its content file.
				Assert.Equal( definition.BinaryHash, package.Definition.BinaryHash );
				Assert.Equal( new byte[] { 7 }, package.Contents[ "script.txt" ].ToArray() );

				editor.UpdateAlarmRuleDefinitionPackage( uuid, Package( uuid, "second" ) );
				await editor.WriteAsync();
			}

			using( var deleter = await ReadServiceAsync() )
			{
				var definition = Assert.Single( deleter.Entries ).Rule;
				Assert.Equal( "second", definition.Name );
				// The update passed no icon bytes, and after the round trip the icon reads back as
				// a default array rather than an empty one.
				Assert.True( definition.Icon.IsDefault );
				deleter.DeleteAlarmRuleDefinitionPackage( uuid );
				// A pending delete does not hide the package from
				// GetAlarmRuleDefinitionPackageAsync. It is gone once WriteAsync has run, as the
				// reader below shows.
				Assert.Equal( "second", ( await deleter.GetAlarmRuleDefinitionPackageAsync( uuid ) ).Definition.Name );
				await deleter.WriteAsync();
			}

			using var reader = await ReadServiceAsync();
			Assert.Empty( reader.Entries );
			Assert.Null( await reader.GetAlarmRuleDefinitionPackageAsync( uuid ) );
		}
	}
}
