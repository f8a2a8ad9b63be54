/*
 * Gives a measurement's date: the date attribute stored under key 4 (TimeStampAttributeKey) if
 * present, otherwise the measurement's Created time.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies
{
	public static class MeasurementExtensions
	{
		private const ushort TimeStampAttributeKey = 4;

		public static System.DateTimeOffset MeasuredDate( this Measurement measurement )
		{
			System.DateTimeOffset? measuredDate = measurement.Attributes.GetDateValue( TimeStampAttributeKey );

			return measuredDate ?? measurement.Created;
		}
	}
}
