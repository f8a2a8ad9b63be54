using System.Linq;
using Common;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Metrology;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Metrology
{
	/// <summary>
	/// The real metrology service on sample characteristics with the samples' (default) limits: the
	/// tolerance bounds the red range, a warning limit at 80 % of it the yellow range.
	/// </summary>
	public class MetrologyServiceTests
	{
		private static readonly MetrologyService Service = new MetrologyService();

		private static (InspectionPlanItem Characteristic, SampleDataSet DataSet) Characteristic( string sample, string part, string name )
		{
			var dataSet = SampleHosts.DataSet( sample );
			return (dataSet.InspectionPlanItems.Single( i => i.Name == name && i.Path.ParentPartPath.LastElement.Value == part ), dataSet);
		}

		private static void AssertTolerance( double? lower, double? upper, Tolerance tolerance )
		{
			Assert.Equal( lower ?? double.NaN, tolerance.LowerTol ?? double.NaN, 9 );
			Assert.Equal( upper ?? double.NaN, tolerance.UpperTol ?? double.NaN, 9 );
		}

		[Fact]
		public void StatusLimitsAndLimitUsage_InsideInTheWarningBandAndOutside()
		{
			// Tolerance -0.5 .. 0.5 around no nominal value.
			var (characteristic, dataSet) = Characteristic( "MeasuredValueStatus", "Part X", "Characteristic A" );
			var (attributes, limits) = (dataSet.AttributesConfiguration, dataSet.LimitsConfiguration);
			MeasuredValue Value( double? value ) => new MeasuredValue( characteristic.Uuid, value );

			Assert.Equal( MeasuredValueStatus.Green, Service.GetValueStatus( Value( 0.1 ), characteristic, attributes, limits ) );
			Assert.Equal( MeasuredValueStatus.Yellow, Service.GetValueStatus( Value( 0.45 ), characteristic, attributes, limits ) );
			Assert.Equal( MeasuredValueStatus.Red, Service.GetValueStatus( Value( -0.6 ), characteristic, attributes, limits ) );
			Assert.Equal( MeasuredValueStatus.Unknown, Service.GetValueStatus( Value( null ), characteristic, attributes, limits ) );

			var inside = Service.GetStatusWithLimit( Value( 0.1 ), characteristic, attributes, limits );
			var warning = Service.GetStatusWithLimit( Value( 0.45 ), characteristic, attributes, limits );
			var outside = Service.GetStatusWithLimit( Value( -0.6 ), characteristic, attributes, limits );
			Assert.Equal( (MeasuredValueStatus.Green, Tolerance.Unbounded, false), (inside.Status, inside.ExceededTolerance, inside.IsNotable) );
			Assert.Equal( MeasuredValueStatus.Yellow, warning.Status );
			AssertTolerance( -0.4, 0.4, warning.ExceededTolerance );
			Assert.Equal( MeasuredValueStatus.Red, outside.Status );
			AssertTolerance( -0.5, 0.5, outside.ExceededTolerance );

			AssertTolerance( -0.5, 0.5, Service.GetLimits( characteristic, WellKnownToleranceLimits.Tolerance, limits ) );
			AssertTolerance( -0.4, 0.4, Service.GetLimits( characteristic, WellKnownToleranceLimits.Warning, limits ) );
			AssertTolerance( -0.6, 0.6, Service.GetLimitUsageTolerance( characteristic, new Tolerance( -0.5, 0.5 ), 120, limits ) );
			AssertTolerance( -0.2, 0.2, Service.GetLimitUsageTolerance( characteristic, WellKnownToleranceLimits.Warning, 50, limits ) );
		}

		[Fact]
		public void WithoutLimits_TheStatusIsUnknownAndNoLimitIsNamed()
		{
			var dataSet = SampleHosts.DataSet( "MeasuredValueStatus" );
			var free = SampleDataFactory.CreateCharacteristic( SampleDataFactory.CreatePart( "Free" ), "Free", null, null );

			var status = Service.GetStatusWithLimit( new MeasuredValue( free.Uuid, 100 ), free, dataSet.AttributesConfiguration, dataSet.LimitsConfiguration );

			Assert.Equal( (MeasuredValueStatus.Unknown, Tolerance.Unbounded), (status.Status, status.ExceededTolerance) );
		}

		[Fact]
		public void NaturalBoundary_ShapesTheLimitUsageTolerance()
		{
			// Char 3 has the tolerance 0 .. 2; here its lower boundary is natural.
			var (sampleCharacteristic, dataSet) = Characteristic( "MeasurementStatus", "Part A", "Characteristic Char 3" );
			var natural = new InspectionPlanItem( sampleCharacteristic.Uuid, sampleCharacteristic.Path,
				sampleCharacteristic.EntityAttributes.Insert( EntityAttribute.CreateCatalogEntryIndexAttribute( 2120, 1 ) ) );
			var limits = dataSet.LimitsConfiguration;

			AssertTolerance( 0, 1, Service.GetLimitUsageTolerance( natural, new Tolerance( 0, 2 ), 50, limits ) );
			AssertTolerance( 0.5, 1.5, Service.GetLimitUsageTolerance( sampleCharacteristic, new Tolerance( 0, 2 ), 50, limits ) );
		}
	}
}
