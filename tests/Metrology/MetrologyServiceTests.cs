/*
 * Checks MetrologyService's value status for Characteristic A of Part X, whose tolerance is -0.5
 * to 0.5. A value of 0.1 inside the tolerance is Green, and a missing value is Unknown. A value of
 * -0.6 is Red, and the limit it breaks is reported as the tolerance -0.5 to 0.5.
 */
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Metrology;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Tests.Metrology
{
	/// <summary>
	/// The real metrology service on a sample characteristic with the tolerance -0.5 .. 0.5.
	/// </summary>
	public class MetrologyServiceTests
	{
		[Fact]
		public void Status_FollowsTheCharacteristicsTolerance()
		{
			var service = new MetrologyService();
			var dataSet = SampleHosts.DataSet( "MeasuredValueStatus" );
			// Part Y also has a Characteristic A, so the parent part's name is needed to pick one
			// item.
			var characteristic = dataSet.InspectionPlanItems.Single( i => i.Name == "Characteristic A" && i.Path.ParentPartPath.LastElement.Value == "Part X" );
			var (attributes, limits) = (dataSet.AttributesConfiguration, dataSet.LimitsConfiguration);
			MeasuredValue Value( double? value ) => new MeasuredValue( characteristic.Uuid, value );

			Assert.Equal( MeasuredValueStatus.Green, service.GetValueStatus( Value( 0.1 ), characteristic, attributes, limits ) );
			Assert.Equal( MeasuredValueStatus.Unknown, service.GetValueStatus( Value( null ), characteristic, attributes, limits ) );
			var outside = service.GetStatusWithLimit( Value( -0.6 ), characteristic, attributes, limits );
			// Compares status and both tolerance bounds at once as a tuple.
			Assert.Equal( (MeasuredValueStatus.Red, -0.5, 0.5), (outside.Status, outside.ExceededTolerance.LowerTol, outside.ExceededTolerance.UpperTol) );
		}
	}
}
