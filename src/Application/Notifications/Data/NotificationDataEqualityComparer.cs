/*
 * Decides value equality of two NotificationData instances by comparing every property, each with
 * a comparer suited to its type, and supplies a matching hash. Equals compares sequences in order,
 * while GetHashCode hashes them order-independently. This still keeps the hashing contract: equal
 * instances get equal hashes, and reordered sequences may share a hash without being equal. Use
 * the single Instance, since the constructor is private.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Comparer;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data
{
	public sealed class NotificationDataEqualityComparer: IEqualityComparer<NotificationData>
	{
		private NotificationDataEqualityComparer()
		{
		}

		[DebuggerStepThrough]
		public bool Equals(NotificationData x, NotificationData y)
		{
			if(ReferenceEquals(x, y)) return true;
			if(x == null) return false;
			if(y == null) return false;
			if(x.GetType() != y.GetType()) return false;
			// Notification, attributes configuration and alarm rule use their dedicated comparers.
			// Filter and limits fall back to object.Equals, which also treats two nulls as equal.
			return
				NotificationComparer.Default.Equals(x.Notification, y.Notification) &&
				AttributesConfiguration.EqualityComparer.Equals(x.AttributesConfiguration, y.AttributesConfiguration) &&
				Equals(x.MeasurementFilter, y.MeasurementFilter) &&
				Equals(x.LimitsConfiguration, y.LimitsConfiguration) &&
				x.InspectionPlanItems.SequenceEqual(y.InspectionPlanItems) &&
				x.Measurements.SequenceEqual(y.Measurements) &&
				x.PreviousMeasurements.SequenceEqual(y.PreviousMeasurements) &&
				x.SubsequentMeasurements.SequenceEqual(y.SubsequentMeasurements) &&
				x.Errors.SequenceEqual(y.Errors) &&
				x.Warnings.SequenceEqual(y.Warnings) &&
				AlarmRuleDefinitionComparer.Instance.Equals(x.AlarmRuleDefinition, y.AlarmRuleDefinition) &&
				x.Language.Equals(y.Language);
		}

		[DebuggerStepThrough]
		public int GetHashCode(NotificationData obj)
		{
			// unchecked lets the multiply-and-add wrap on overflow instead of throwing. Each field
			// is mixed in as h = h*397 + fieldHash, starting from 13; for example, a first field
			// hash of 5 gives 13*397+5 = 5166.
			unchecked
			{
				int hashCode = 13;
				hashCode = (hashCode * 397) + NotificationComparer.Default.GetHashCode(obj.Notification);
				// A null member contributes 0, which matches Equals treating two nulls as equal.
				hashCode = ( hashCode*397 ) + ( obj.AttributesConfiguration?.GetHashCode() ?? 0 );
				hashCode = ( hashCode*397 ) + ( obj.MeasurementFilter?.GetHashCode() ?? 0 );
				hashCode = ( hashCode*397 ) + ( obj.LimitsConfiguration?.GetHashCode() ?? 0 );
				hashCode = ( hashCode*397 ) + obj.InspectionPlanItems.CalculateOrderIndependentEnumerableHashCode();
				hashCode = ( hashCode*397 ) + obj.Measurements.CalculateOrderIndependentEnumerableHashCode();
				hashCode = ( hashCode*397 ) + obj.PreviousMeasurements.CalculateOrderIndependentEnumerableHashCode();
				hashCode = ( hashCode*397 ) + obj.SubsequentMeasurements.CalculateOrderIndependentEnumerableHashCode();
				hashCode = ( hashCode*397 ) + obj.Errors.CalculateOrderIndependentEnumerableHashCode();
				hashCode = ( hashCode*397 ) + obj.Warnings.CalculateOrderIndependentEnumerableHashCode();
				hashCode = ( hashCode*397 ) + AlarmRuleDefinitionComparer.Instance.GetHashCode(obj.AlarmRuleDefinition);
				hashCode = (hashCode * 397) + obj.Language.GetHashCode();
				return hashCode;
			}
		}

		public static IEqualityComparer<NotificationData> Instance { get; } = new NotificationDataEqualityComparer();
	}
}
