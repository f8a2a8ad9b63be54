using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Common;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Configuration
{
	public class WebServiceConfigurationRepositoryTests : IDisposable
	{
		/// <summary>
		/// The raw data file name under which the limits settings are stored.
		/// </summary>
		private const string SettingsFile = "ToleranceLimits.settings";

		private readonly ServerFixture _Fixture = new ServerFixture();

		public void Dispose() => _Fixture.Dispose();

		private async Task<WebServiceConfigurationRepository> Repository( SampleDataSet dataSet = null )
		{
			// Tests that pass no data set still feed the server, using the empty sample set.
			var session = await StandInData.Feed( _Fixture, dataSet ?? SampleDataSet.Empty );
			return new WebServiceConfigurationRepository( session.DataServiceRestClient, session.RawDataServiceRestClient );
		}

		[Fact]
		public async Task AttributeDefinitionsAndCatalogs_FromTheServersConfiguration()
		{
			var builder = new SampleDataSetBuilder();
			SampleDataFactory.AddSampleAttributeConfiguration( builder );
			var expected = builder.AttributesConfiguration;
			using var repository = await Repository( builder.ToImmutable() );

			var read = await repository.GetAttributesConfigurationAsync();

			// Both sides are sorted by key, so the comparison does not depend on dictionary order.
			Assert.Equal( expected.AttributeDefinitions.OrderBy( d => d.Key ), read.AttributeDefinitions.OrderBy( d => d.Key ) );
			Assert.Equal( expected.CatalogDefinitions, read.CatalogDefinitions );
			Assert.Equal( "Approved", read.CatalogDefinitions.Single().Entries[ 2 ].GetValue( 4320 ) );
		}

		[Fact]
		public async Task Limits_FromTheStoredSettingsFile()
		{
			using var repository = await Repository();
			// The settings JSON is attached as raw data under the file name the repository reads.
			_Fixture.Server.AddRawData( Guid.Empty, SettingsFile, Encoding.UTF8.GetBytes( @"{
				""WarningLimits"": { ""WellKnownLimitKey"": ""Warning"", ""Order"": 1, ""AutoLimit"": true, ""AutoLimitToleranceUsage"": 75 },
				""ToleranceLimits"": { ""WellKnownLimitKey"": ""Tolerance"", ""Order"": 0, ""CustomName"": ""Drawing"" },
				""ScrapLimits"": { ""WellKnownLimitKey"": ""Scrap"", ""Order"": 2 },
				""YellowRangeLimit"": ""Warning"", ""RedRangeLimit"": ""Scrap"", ""ToleranceUsageMode"": ""NominalValue"" }" ) );

			var limits = await repository.GetLimitsConfigurationAsync();

			// Worked example: AutoLimitToleranceUsage 75 becomes 0.75 in the warning range, and
			// CustomName "Drawing" becomes the tolerance range's name. Order values 1, 0 and 2
			// pass through unchanged, and the range names map YellowRangeMapping to Warning and
			// RedRangeMapping to Scrap.
			Assert.Equal( new LimitsConfigurationBuilder
			{
				WarningRangeDefinition = new RangeDefinition( WellKnownToleranceLimits.Warning, 1, 0.75, null ),
				ToleranceRangeDefinition = new RangeDefinition( WellKnownToleranceLimits.Tolerance, 0, null, "Drawing" ),
				ScrapRangeDefinition = new RangeDefinition( WellKnownToleranceLimits.Scrap, 2, null, null ),
				YellowRangeMapping = WellKnownToleranceLimits.Warning,
				RedRangeMapping = WellKnownToleranceLimits.Scrap,
				ToleranceUsageCalculationRule = ToleranceUsageCalculationRule.NominalValue
			}.ToImmutable(), limits );
		}

		[Fact]
		public async Task Limits_AreTheDefaultsWhenTheSettingsFileIsMissing()
		{
			using var repository = await Repository();
			// The file is stored under a freshly made uuid, not the one used in
			// Limits_FromTheStoredSettingsFile, so the repository does not find it despite the
			// matching name.
			_Fixture.Server.AddRawData( Guid.NewGuid(), SettingsFile, Encoding.UTF8.GetBytes( "{}" ) );

			// Assert.Same requires the exact default instance, not just an equal configuration.
			Assert.Same( DefaultConfigurationRepository.DefaultLimitsConfiguration, await repository.GetLimitsConfigurationAsync() );
		}
	}
}
