// Stand-in replacement for the typed value getters of the notification properties of the outside
// common domain library.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications
{
	public sealed partial class NotificationProperty
	{
		/// <summary>The value as text; values of other types are written in the invariant culture.</summary>
		public string GetStringValue()
		{
			return Value as string ?? Convert.ToString( Value, CultureInfo.InvariantCulture );
		}

		/// <summary>The value read as a uuid; null when it is none.</summary>
		public Guid? GetGuidValue()
		{
			return Value is Guid guid ? guid : Guid.TryParse( GetStringValue(), out var parsed ) ? parsed : (Guid?)null;
		}
	}
}
