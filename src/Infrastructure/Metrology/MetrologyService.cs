/*
 * Works out tolerance limits and value statuses for a characteristic by wrapping its entity
 * attributes in metrology providers. The providers are built again on each call, so no state is
 * shared between calls. Status methods combine the attribute and limit configuration into a
 * ValueStatusProvider. The limit methods resolve a configured limit type against the
 * characteristic's attributes under the configuration's tolerance usage calculation rule. Both
 * GetLimitUsageTolerance overloads end in LimitAlgorithms.CalculateAutoLimit, and the one taking a
 * limit type first resolves that limit through GetLimits.
 */
using System;
using System.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Metrology;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Metrology;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Metrology
{
    public class MetrologyService : IMetrologyService
    {
        /// <summary>
        /// Shared by GetValueStatus and GetStatusWithLimit. The attribute provider reads the
        /// characteristic's attributes, the catalog provider is built from the attributes
        /// configuration, and the limits configuration is converted to its REST form.
        /// </summary>
        static ValueStatusProvider GetValueStatusProvider(InspectionPlanItem characteristic, AttributesConfiguration attributesConfiguration, LimitsConfiguration limitsConfiguration)
        {
            var attributeValueProvider = new AttributeValueProvider(characteristic.EntityAttributes, attributesConfiguration);
            var catalogProvider = new CatalogEntryValueProvider(attributesConfiguration);

            return new ValueStatusProvider(attributeValueProvider, catalogProvider, limitsConfiguration.ToRestToleranceLimitsConfiguration());
        }

        public MeasuredValueStatus GetValueStatus(MeasuredValue measuredValue, InspectionPlanItem characteristic, AttributesConfiguration attributesConfiguration, LimitsConfiguration limitsConfiguration)
        {
            if (measuredValue is null)
            {
                throw new ArgumentNullException(nameof(measuredValue));
            }

            if (characteristic == null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            if (attributesConfiguration is null)
            {
                throw new ArgumentNullException(nameof(attributesConfiguration));
            }

            if (limitsConfiguration is null)
            {
                throw new ArgumentNullException(nameof(limitsConfiguration));
            }

            // The provider decides which status strategy applies, so the status depends on the
            // characteristic as well as on the measured number.
            var valueStatusProvider = GetValueStatusProvider(characteristic, attributesConfiguration, limitsConfiguration);
            return valueStatusProvider.GetStatus(measuredValue.Value);
        }

        /// <summary>
        /// Looks up the configured limits for limitType, converts them to REST form, and lets
        /// LimitProvider apply them to this characteristic under the configured tolerance usage
        /// rule.
        /// </summary>
        public global::Common.Tolerance GetLimits(InspectionPlanItem characteristic, global::Common.WellKnownToleranceLimits limitType, LimitsConfiguration limitsConfiguration)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            if (limitsConfiguration is null)
            {
                throw new ArgumentNullException(nameof(limitsConfiguration));
            }

            var limit = limitsConfiguration[limitType].ToRestToleranceLimits();

            // Built from the characteristic's attributes alone, with no attributes configuration.
            var attributeValueProvider = new AttributeValueProvider(characteristic.EntityAttributes, null);
            var limitProvider = new LimitProvider(attributeValueProvider);

            return limitProvider.GetLimit(limit, limitsConfiguration.ToleranceUsageCalculationRule);
        }

        public StatusWithLimit GetStatusWithLimit(MeasuredValue measuredValue, InspectionPlanItem characteristic, AttributesConfiguration attributesConfiguration, LimitsConfiguration limitsConfiguration)
        {
            if (measuredValue is null)
            {
                throw new ArgumentNullException(nameof(measuredValue));
            }

            if (characteristic == null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            if (attributesConfiguration is null)
            {
                throw new ArgumentNullException(nameof(attributesConfiguration));
            }

            if (limitsConfiguration is null)
            {
                throw new ArgumentNullException(nameof(limitsConfiguration));
            }

            var valueStatusProvider = GetValueStatusProvider(characteristic, attributesConfiguration, limitsConfiguration);
            // Stays Unbounded unless a limit-based provider reports the limit it used, so callers
            // get Unbounded for statuses that are not based on limits.
            var usedLimit = global::Common.Tolerance.Unbounded;

            MeasuredValueStatus measuredValueStatus;
            // Only the limit-based provider has the overload that hands back the limit it used.
            // Any other active provider goes through the general GetStatus.
            if (!(valueStatusProvider.ActiveValueStatusProvider is LimitBasedValueStatusProvider limitBasedValueStatusProvider))
            {
                measuredValueStatus = valueStatusProvider.GetStatus(measuredValue.Value);
            }
            else
            {
                measuredValueStatus = limitBasedValueStatusProvider.GetStatus(measuredValue.Value, out usedLimit);
            }

            return new StatusWithLimit(measuredValueStatus, usedLimit);
        }

        /// <summary>
        /// Passes a fixed Unbounded tolerance, the given limit, one numeric attribute of the
        /// characteristic, and whether each boundary is natural to CalculateAutoLimit under the
        /// configured rule. The result depends on both limitUsage and those boundary flags.
        /// </summary>
        public global::Common.Tolerance GetLimitUsageTolerance(InspectionPlanItem characteristic, global::Common.Tolerance limit, double limitUsage, LimitsConfiguration limitsConfiguration)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            if (limitsConfiguration is null)
            {
                throw new ArgumentNullException(nameof(limitsConfiguration));
            }

            var attributeValueProvider = new AttributeValueProvider(characteristic.EntityAttributes, null);
            var limitProvider = new LimitProvider(attributeValueProvider);

            return LimitAlgorithms.CalculateAutoLimit(
                limitsConfiguration.ToleranceUsageCalculationRule,
                limitUsage,
                global::Common.Tolerance.Unbounded,
                limit,
                attributeValueProvider.GetDoubleAttributeValue(2101),
                limitProvider.IsLowerBoundaryNatural(),
                limitProvider.IsUpperBoundaryNatural());
        }

        /// <summary>
        /// Same calculation as the overload above, but the limit comes from the configured limit
        /// type rather than from the caller.
        /// </summary>
        public global::Common.Tolerance GetLimitUsageTolerance(InspectionPlanItem characteristic, global::Common.WellKnownToleranceLimits limitType, double limitUsage, LimitsConfiguration limitsConfiguration)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            if (limitsConfiguration is null)
            {
                throw new ArgumentNullException(nameof(limitsConfiguration));
            }

            // GetLimits repeats the null checks already made above and applies the tolerance usage
            // rule before the auto-limit calculation.
            var limit = GetLimits(characteristic, limitType, limitsConfiguration);

            var attributeValueProvider = new AttributeValueProvider(characteristic.EntityAttributes, null);
            var limitProvider = new LimitProvider(attributeValueProvider);

            return LimitAlgorithms.CalculateAutoLimit(
                limitsConfiguration.ToleranceUsageCalculationRule,
                limitUsage,
                global::Common.Tolerance.Unbounded,
                limit,
                attributeValueProvider.GetDoubleAttributeValue(2101),
                limitProvider.IsLowerBoundaryNatural(),
                limitProvider.IsUpperBoundaryNatural());
        }
    }
}
