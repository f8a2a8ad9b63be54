/*
 * Maps between the service view models and the immutable Notification in both directions.
 * ToNotification and CreateProperty build a Notification from a NotificationGetViewModel, turning
 * string data types and priorities into enums and boolean flags into read and mark states;
 * CreateGetViewModel and CreatePropertyGetViewModel reverse this, and CreatePutViewModel keeps
 * only the two flags. Property values depend on the data type: dates leave as UTC round-trip
 * strings and are parsed back from strings, while other types are cast or converted.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications
{
    public static class NotificationMappingExtensions
    {
        public static Notification ToNotification(this NotificationService.NotificationGetViewModel model)
        {
            if (model == null)
            {
                // A null model maps to null instead of throwing.
                return null;
            }

            // IsRead false gives Unread and anything else Read; IsMarked false gives None and
            // anything else Marked.
            return new NotificationBuilder
            {
                Uuid = model.Uuid,
                Created = model.Created,
                SyncTimestamp = model.SyncTimestamp,
                AlarmRuleUuid = model.AlarmRuleUuid,
                Type = model.Type,
                Subject = model.Subject,
                Message = model.Message,
                Source = model.Source,
                Priority = ToPriority(model.Priority),
                ReadState = model.IsRead == false ? NotificationService.ReadState.Unread : NotificationService.ReadState.Read,
                MarkState = model.IsMarked == false ? NotificationService.MarkState.None : NotificationService.MarkState.Marked,
                Properties = model.Properties.Select(CreateProperty).ToImmutableList(),
                PartUuids = model.PartUuids.ToImmutableList(),
                MeasurementUuids = model.MeasurementUuids.ToImmutableList(),
                CharacteristicUuids = model.CharacteristicUuids.ToImmutableList()
            }.ToNotification();
        }

        private static NotificationProperty CreateProperty(NotificationService.NotificationPropertyGetViewModel propertyModel)
        {
            var key = propertyModel.Key;
            // The data type arrives as a string and is parsed by EnumParser before the value is
            // interpreted.
            var dataType = EnumParser<NotificationService.NotificationPropertyDataType>.Parse(propertyModel.DataType);
            var value = propertyModel.Value;

            object propertyValue;

            switch (dataType)
            {
                case NotificationService.NotificationPropertyDataType.String:
                    propertyValue = value;
                    break;
                case NotificationService.NotificationPropertyDataType.Int:
                    // Convert takes the value as an object, so it accepts a boxed number or a
                    // string; without a format provider a string is parsed with the current
                    // culture.
                    propertyValue = Convert.ToInt32(value);
                    break;
                case NotificationService.NotificationPropertyDataType.Double:
                    propertyValue = Convert.ToDouble(value);
                    break;
                case NotificationService.NotificationPropertyDataType.DateTime:
                    // Here the value must be a string, such as the round-trip text
                    // CreatePropertyGetViewModel produces; any other object fails the cast.
                    propertyValue = DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture);
                    break;
                case NotificationService.NotificationPropertyDataType.Bool:
                    propertyValue = Convert.ToBoolean(value);
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown property type: {0}", dataType));
            }

            return new NotificationProperty(key, propertyValue);
        }

        public static NotificationService.NotificationGetViewModel CreateGetViewModel(this Notification notification)
        {
            // The id lists are copied into arrays and Priority is sent as its enum name, which
            // ToPriority parses back.
            return new NotificationService.NotificationGetViewModel
            {
                Uuid = notification.Uuid,
                Created = notification.Created,
                SyncTimestamp = notification.SyncTimestamp,
                AlarmRuleUuid = notification.AlarmRuleUuid,
                Type = notification.Type,
                Subject = notification.Subject,
                Message = notification.Message,
                Source = notification.Source,
                Priority = notification.Priority.ToString(),
                IsRead = notification.ReadState == NotificationService.ReadState.Read,
                IsMarked = notification.MarkState == NotificationService.MarkState.Marked,
                Properties = notification.Properties.Select(CreatePropertyGetViewModel).ToArray(),
                PartUuids = notification.PartUuids.ToArray(),
                MeasurementUuids = notification.MeasurementUuids.ToArray(),
                CharacteristicUuids = notification.CharacteristicUuids.ToArray()
            };
        }

        /// <summary>
        /// The update model carries only the read and mark flags; other fields are not part of it.
        /// </summary>
        public static NotificationService.NotificationPutViewModel CreatePutViewModel(this Notification notification)
        {
            return new NotificationService.NotificationPutViewModel
            {
                IsRead = notification.ReadState == NotificationService.ReadState.Read,
                IsMarked = notification.MarkState == NotificationService.MarkState.Marked
            };
        }

        private static NotificationService.NotificationPropertyGetViewModel CreatePropertyGetViewModel(NotificationProperty property)
        {
            object value;

            // Each cast assumes the runtime type of Value matches DataType, and a mismatch throws
            // InvalidCastException; Int, Double and Bool stay boxed values rather than strings.
            switch (property.DataType)
            {
                case NotificationService.NotificationPropertyDataType.String:
                    value = (string)property.Value;
                    break;
                case NotificationService.NotificationPropertyDataType.Int:
                    value = (int)property.Value;
                    break;
                case NotificationService.NotificationPropertyDataType.Double:
                    value = (double)property.Value;
                    break;
                case NotificationService.NotificationPropertyDataType.DateTime:
                    var dateTimeOffset = (DateTimeOffset)property.Value;
                    // Dates are normalised to UTC and written with the round-trip "o" format, e.g.
                    // 12:00 at +02:00 becomes 10:00 with a +00:00 offset, which
                    // DateTimeOffset.Parse in CreateProperty reads back as the same instant.
                    value = dateTimeOffset.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
                    break;
                case NotificationService.NotificationPropertyDataType.Bool:
                    value = (bool)property.Value;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown property type: {0}", property.DataType));
            }

            return new NotificationService.NotificationPropertyGetViewModel
            {
                Key = property.Key,
                DataType = property.DataType.ToString(),
                Value = value
            };
        }

        /// <summary>
        /// Extension on string so ToNotification can map the view model's priority text; parsing
        /// rules are EnumParser's.
        /// </summary>
        public static AlarmService.Priority ToPriority(this string priority)
        {
            return EnumParser<AlarmService.Priority>.Parse(priority);
        }
    }
}
