using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications.Data
{
	/// <summary>
	/// Reads typed values from a notification's property list.
	/// </summary>
	public class NotificationPropertyReader : INotificationPropertyReader
	{
		#region Members

		private static readonly ILog Log = LogManager.GetLogger(typeof(NotificationPropertyReader));

		#endregion

		#region INotificationPropertyReader Members

		/// <summary>
		/// Gets a notification property.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <param name="propertyKey">The key of the property to return.</param>
		/// <returns>The property with the requested key; or <c>null</c>, if there is no such property.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="notification"/> or <paramref name="propertyKey"/> is null.</exception>
		public NotificationProperty GetProperty(Notification notification, string propertyKey)
		{
			if (notification == null) throw new ArgumentNullException(nameof(notification));
			if (propertyKey == null) throw new ArgumentNullException(nameof(propertyKey));

			// SingleOrDefault throws if the key occurs more than once; the GetProperties method
			// returns all matches.
			return notification.Properties.SingleOrDefault(p => p.Key == propertyKey);
		}

		/// <summary>
		/// Gets several notification properties by their key.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <param name="propertyKey">The key of the property to return.</param>
		/// <returns>The properties with the requested key</returns>
		/// <exception cref="ArgumentNullException"><paramref name="notification"/> or <paramref name="propertyKey"/> is <c>null</c>.</exception>
		public IEnumerable<NotificationProperty> GetProperties(Notification notification, string propertyKey)
		{
			if (notification == null) throw new ArgumentNullException(nameof(notification));
			if (propertyKey == null) throw new ArgumentNullException(nameof(propertyKey));

			// Deferred query: it is evaluated against the notification each time it is enumerated.
			return notification.Properties.Where(p => p.Key == propertyKey);
		}

		/// <summary>
		/// Gets a notification property string and tries to create <see cref="AttributeFilterConditions"/> from it.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <param name="propertyKey">The key of the property to return.</param>
		/// <returns>The conditions encoded in the property string; or an empty instance of
		/// <see cref="AttributeFilterConditions"/> if conditions could not be extracted.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="notification"/> or <paramref name="propertyKey"/> is <c>null</c>.</exception>
		public AttributeFilterConditions GetAttributeFilterConditions(Notification notification, string propertyKey)
		{
			// Called outside the try so that null-argument exceptions reach the caller and are not
			// swallowed by the catch below.
			var property = GetProperty(notification, propertyKey);

			try
			{
				// A missing or non-string property counts as "no conditions", not as an error.
				if (property == null || property.DataType != NotificationService.NotificationPropertyDataType.String)
					return AttributeFilterConditions.Empty;

				var propertyString = property.GetStringValue();
				if (string.IsNullOrWhiteSpace(propertyString))
					return AttributeFilterConditions.Empty;

				// The value must be a JSON array of condition view models, for example
				// "[{...},{...}]"; an object or malformed text ends up in the catch.
				var jArray = JArray.Parse(propertyString);

				// Select is lazy; the constructor is assumed to enumerate it here, so conversion
				// errors are raised inside the try.
				var conditions = jArray.Select(t => t.ToObject<AlarmService.AttributeFilterConditionViewModel>().CreateCondition());
				return new AttributeFilterConditions(conditions);
			}
			catch (Exception e)
			{
				// Any parse or conversion failure is logged and turns into an empty condition set
				// instead of propagating.
				Log.Error($"Unexpected content in property {propertyKey} of notification {notification.Uuid}", e);
			}

			return AttributeFilterConditions.Empty;
		}

		/// <summary>
		/// Gets a notification property string containing a characteristic name filter.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <param name="propertyKey">The key of the property to return.</param>
		/// <returns>The name filter or an empty string.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="notification"/> or <paramref name="propertyKey"/> is <c>null</c>.</exception>
		public string GetCharacteristicNameFilter(Notification notification, string propertyKey)
		{
			var property = GetProperty(notification, propertyKey);

			if (property == null || property.DataType != NotificationService.NotificationPropertyDataType.String)
				return string.Empty;

			// A null string value is normalized so callers never receive null.
			return property.GetStringValue() ?? string.Empty;
		}

		#endregion
	}
}
