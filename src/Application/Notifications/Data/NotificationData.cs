/*
 * Holds the immutable result of reading the data behind one notification, in one of two shapes.
 * The error shape carries only the notification, its errors and empty collections. The full shape
 * is copied from a NotificationDataBuilder together with its warnings. Each With... method goes
 * through ToBuilder, sets one field and calls ToImmutable, so a change yields a new instance
 * instead of altering this one. Both constructors derive Language from the notification's
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Collection;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Collection;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data
{
	public sealed class NotificationData
	{
		private static readonly ILog Log = LogManager.GetLogger( "NotificationData" );

		/// <summary>
		/// Error shape: configuration, filter, limits and alarm rule are left null and every
		/// collection is empty. Only Notification, Errors and Language carry data.
		/// </summary>
		internal NotificationData( Notification notification, IList<string> errors )
		{
			if( errors == null ) throw new ArgumentNullException( nameof( errors ) );
			// A null list throws ArgumentNullException and an empty one throws ArgumentException,
			// so an error result always holds at least one error.
			if( !errors.Any() ) throw new ArgumentException( nameof( errors ) );

			Notification = notification ?? throw new ArgumentNullException( nameof( notification ) );
			Errors = new ReadOnlyCollection<string>( errors );
			InspectionPlanItems = InspectionPlanItemCollection.Empty;
			Measurements = MeasurementCollection.Empty;
			PreviousMeasurements = MeasurementCollection.Empty;
			SubsequentMeasurements = MeasurementCollection.Empty;
			Warnings = Enumerable.Empty<string>();
			Language = GetLanguage( notification );
		}

		/// <summary>
		/// Full shape: Notification is not checked here, unlike in the error constructor; if it is
		/// null, Language falls back to the invariant culture. Errors is always empty in this
		/// shape.
		/// </summary>
		internal NotificationData( NotificationDataBuilder builder, IList<string> warnings )
		{
			if( builder == null ) throw new ArgumentNullException( nameof( builder ) );
			if( warnings == null ) throw new ArgumentNullException( nameof( warnings ) );

			Notification = builder.Notification;
			AttributesConfiguration = builder.AttributesConfiguration;
			MeasurementFilter = builder.MeasurementFilter;
			LimitsConfiguration = builder.LimitsConfiguration;
			// A null sequence from the builder becomes the matching Empty collection, so these
			// four properties are never null; otherwise the items are loaded via SetItemRange or
			// SetRange on the Empty collection.
			InspectionPlanItems = builder.InspectionPlanItems == null ? InspectionPlanItemCollection.Empty : InspectionPlanItemCollection.Empty.SetItemRange( builder.InspectionPlanItems );
			Measurements = builder.Measurements == null ? MeasurementCollection.Empty : MeasurementCollection.Empty.SetRange( builder.Measurements );
			PreviousMeasurements = builder.PreviousMeasurements == null ? MeasurementCollection.Empty : MeasurementCollection.Empty.SetRange( builder.PreviousMeasurements );
			SubsequentMeasurements = builder.SubsequentMeasurements == null ? MeasurementCollection.Empty : MeasurementCollection.Empty.SetRange( builder.SubsequentMeasurements );
			Errors = Enumerable.Empty<string>();
			// ReadOnlyCollection wraps the given list without copying it, so later changes to that
			// list remain visible through Warnings.
			Warnings = new ReadOnlyCollection<string>( warnings );
			AlarmRuleDefinition = builder.AlarmRuleDefinition;
			Language = GetLanguage( builder.Notification );
		}

		public Notification Notification { get; }
		public AttributesConfiguration AttributesConfiguration { get; }
		public AttributeFilterConditions MeasurementFilter { get; }
		public LimitsConfiguration LimitsConfiguration { get; }
		public InspectionPlanItemCollection InspectionPlanItems { get; }
		public MeasurementCollection Measurements { get; }
		public IEnumerable<Measurement> PreviousMeasurements { get; }
		public IEnumerable<Measurement> SubsequentMeasurements { get; }
		public IEnumerable<string> Errors { get; }
		public IEnumerable<string> Warnings { get; }
		public AlarmRuleDefinition AlarmRuleDefinition { get; }
		public CultureInfo Language { get; }

		#region Methods

		/// <summary>
		/// Every With... method follows this pattern, so the copy passes through a constructor
		/// again and Language is re-derived from Notification.
		/// </summary>
		public NotificationData WithInspectionPlanItems( IEnumerable<InspectionPlanItem> inspectionPlanItems )
		{
			NotificationDataBuilder builder = ToBuilder();

			builder.InspectionPlanItems = inspectionPlanItems;

			return builder.ToImmutable();
		}

		public NotificationData WithAttributesConfiguration( AttributesConfiguration attributesConfiguration )
		{
			NotificationDataBuilder builder = ToBuilder();

			builder.AttributesConfiguration = attributesConfiguration;

			return builder.ToImmutable();
		}

		public NotificationData WithAttributesFilter( AttributeFilterConditions attributeFilterConditions )
		{
			NotificationDataBuilder builder = ToBuilder();

			builder.MeasurementFilter = attributeFilterConditions;

			return builder.ToImmutable();
		}

		public NotificationData WithLimitsConfiguration( LimitsConfiguration limitsConfiguration )
		{
			NotificationDataBuilder builder = ToBuilder();

			builder.LimitsConfiguration = limitsConfiguration;

			return builder.ToImmutable();
		}

		public NotificationData WithMeasurements( IEnumerable<Measurement> measurements )
		{
			NotificationDataBuilder builder = ToBuilder();

			builder.Measurements = measurements;

			return builder.ToImmutable();
		}

		/// <summary>
		/// The new builder's error and warning lists start empty, so calling ToImmutable on it
		/// always yields the full shape.
		/// </summary>
		public NotificationDataBuilder ToBuilder()
		{
			return new NotificationDataBuilder
			{
				Notification = Notification,
				AttributesConfiguration = AttributesConfiguration,
				MeasurementFilter = MeasurementFilter,
				LimitsConfiguration = LimitsConfiguration,
				InspectionPlanItems = InspectionPlanItems,
				Measurements = Measurements,
				AlarmRuleDefinition = AlarmRuleDefinition
			};
		}
		#endregion

		/// <summary>
		/// Reads the "PiWeb.General.Language" property as a culture name; for example, "de-DE"
		/// gives the German (Germany) culture. A null notification, a missing property or a null
		/// value gives InvariantCulture.
		/// </summary>
		private CultureInfo GetLanguage( Notification notification )
		{
			// SingleOrDefault throws InvalidOperationException if more than one property has this
			// key; that exception is not caught below.
			var parameterValue = notification?.Properties.SingleOrDefault( p => p.Key == "PiWeb.General.Language" )?.GetStringValue();
			if( parameterValue == null ) return CultureInfo.InvariantCulture;

			try
			{
				return CultureInfo.GetCultureInfo( parameterValue );
			}
			catch( CultureNotFoundException exception )
			{
				// A name that GetCultureInfo rejects is logged with the notification's Uuid and
				// replaced by InvariantCulture, so the data can still be built.
				Log.Warn( $"Given language {parameterValue} in notification {notification.Uuid} could not be parsed to CultureInfo", exception );
				return CultureInfo.InvariantCulture;
			}
		}
	}
}
