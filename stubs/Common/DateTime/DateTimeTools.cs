// Stand-in replacement for the date helpers of the outside common library.
// Inside Zenlelio.WELVIREL.PiWeb.Common.* the simple name DateTime now means this namespace, so
// stand-ins there write System.DateTime.
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public static class DateTimeTools
	{
		/// <summary>
		/// The first day (at midnight) of the week holding <paramref name="date"/>, by the current
		/// culture's first day of the week.
		/// </summary>
		public static System.DateTime GetFirstDayOfWeek( System.DateTime date )
		{
			var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			var offset = ( 7 + ( date.DayOfWeek - firstDay ) ) % 7;
			return date.Date.AddDays( -offset );
		}
	}
}
