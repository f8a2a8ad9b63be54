/*
 * Mutable collector for the pieces of a notification's data, filled by setting properties and by
 * reporting problems through AddError and AddWarning. ToImmutable turns the current state into a
 * NotificationData, choosing between the error shape and the full shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data
{
	public class NotificationDataBuilder
	{
		/// <summary>
		/// Both lists are handed to NotificationData without copying, so entries added after
		/// ToImmutable appear in a result that was already built.
		/// </summary>
		private readonly List<string> _Errors = new List<string>();
		private readonly List<string> _Warnings = new List<string>();

		private static readonly ILog Log = LogManager.GetLogger( "NotificationDataBuilder" );
		public Notification Notification { get; set; }
		public IEnumerable<InspectionPlanItem> InspectionPlanItems { get; set; }
		public IEnumerable<Measurement> Measurements { get; set; }
		public IEnumerable<Measurement> PreviousMeasurements { get; set; }
		public IEnumerable<Measurement> SubsequentMeasurements { get; set; }
		public AttributesConfiguration AttributesConfiguration { get; set; }
		public AttributeFilterConditions MeasurementFilter { get; set; }
		public LimitsConfiguration LimitsConfiguration { get; set; }
		public AlarmRuleDefinition AlarmRuleDefinition { get; set; }

		public NotificationData ToImmutable()
		{
			// The error shape needs a notification, so errors recorded while Notification is null
			// are left out and the full shape is built with the warnings instead.
			if( _Errors.Any() && Notification != null )
				return new NotificationData( Notification, _Errors );

			return new NotificationData( this, _Warnings );
		}

		#region Methods

		public void AddError( [NotNull] string errorText )
		{
			// Empty text is rejected as well as null, both with ArgumentNullException; each
			// accepted entry is also logged at error level.
			if( string.IsNullOrEmpty( errorText ) )
				throw new ArgumentNullException( nameof( errorText ) );
			_Errors.Add( errorText );
			Log.Error( errorText );
		}

		public void AddWarning( [NotNull] string warnText )
		{
			if( string.IsNullOrEmpty( warnText ) )
				throw new ArgumentNullException( nameof( warnText ) );
			_Warnings.Add( warnText );
			Log.Warn( warnText );
		}

		#endregion
	}
}
