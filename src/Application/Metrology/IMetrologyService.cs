using System;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Metrology {
	/// <summary>
  /// Service to provide metrology based information for means "PiWeb" - Domain entities.
	/// </summary>
	public interface IMetrologyService {
		/// <summary>
		/// Gets the value status of the given measured value based on the given configuration and characteristic.
		/// </summary>
		/// <param name="measuredValue">The measured value to evaluation.</param>
		/// <param name="characteristic">The related characteristic.</param>
		/// <param name="attributesConfiguration">The attribute configuration to use.</param>
		/// <param name="limitsConfiguration">The limit configuration to use.</param>
		MeasuredValueStatus GetValueStatus(MeasuredValue measuredValue, InspectionPlanItem characteristic,
			AttributesConfiguration attributesConfiguration, LimitsConfiguration limitsConfiguration);

		/// <summary>
		/// Gets the <see cref="Tolerance"/> to related to the given limit type.
		/// </summary>
		/// <param name="characteristic">The characteristic.</param>
		/// <param name="limitType">The requested limit type.</param>
		/// <param name="limitsConfiguration">The limit configuration to use.</param>
		Tolerance GetLimits(InspectionPlanItem characteristic, WellKnownToleranceLimits limitType,
			LimitsConfiguration limitsConfiguration);

    /// <summary>
    /// Calculates the status of a given value ande the related limit.
    /// </summary>
    /// <param name="measuredValue">The measured value.</param>
    /// <param name="characteristic">The characteristic.</param>
    /// <param name="attributesConfiguration">The attribute configuration.</param>
    /// <param name="limitsConfiguration">The value used as limit.</param>
    /// <returns>Returns the status and the related limit.</returns>
    StatusWithLimit GetStatusWithLimit( MeasuredValue measuredValue, InspectionPlanItem characteristic, AttributesConfiguration attributesConfiguration,
      LimitsConfiguration limitsConfiguration );

		/// <summary>
		/// Gets the tolerance from the characteristic where the Npk has the given percentage of the given limit.
		/// </summary>
		/// <param name="characteristic">The characteristic.</param>
		/// <param name="limit">The related limit.</param>
		/// <param name="limitUsage">The usage percentage.</param>
		/// <param name="limitsConfiguration">The configuration to use.</param>
		/// <returns>The new tolerance.</returns>
		/// <exception cref="ArgumentNullException">characteristic or limitsConfiguration</exception>
		Tolerance GetLimitUsageTolerance(InspectionPlanItem characteristic, Tolerance limit, double limitUsage,
			LimitsConfiguration limitsConfiguration);

		/// <summary>
		/// Gets the tolerance from the characteristic where the Npk has the given percentage of the given limit.
		/// </summary>
		/// <param name="characteristic">The characteristic.</param>
		/// <param name="limitType">The related limit type.</param>
		/// <param name="limitUsage">The usage percentage.</param>
		/// <param name="limitsConfiguration">The configuration to use.</param>
		/// <returns>The new tolerance.</returns>
		/// <exception cref="ArgumentNullException">characteristic or limitsConfiguration</exception>
		Tolerance GetLimitUsageTolerance(InspectionPlanItem characteristic, WellKnownToleranceLimits limitType,
			double limitUsage, LimitsConfiguration limitsConfiguration);
	}
}
