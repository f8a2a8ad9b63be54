/*
 * Converts Notification objects to and from a flat JSON object with Newtonsoft.Json, using the key
 * constants below in both directions. ReadJson walks the object token by token, fills a
 * NotificationBuilder through small read helpers and builds the immutable notification at the end.
 * WriteJson emits the same keys in a fixed order through matching write helpers. Enum states
 * travel as their names and are parsed back case-insensitively with a default, property values
 * travel as strings tagged with a serialized data type, and id lists travel as string arrays. Each
 * read helper leaves the reader on the last token of the value it consumed, so the main loop's
 * next Read lands on the following key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications;
using Newtonsoft.Json;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications
{
    public class NotificationConverter : JsonConverter
    {
        /// <summary>
        /// Reading and writing share these names, so changing one changes the wire format in both
        /// directions.
        /// </summary>
        private const string IdKey = "id";
        private const string CreatedKey = "created";
        private const string ModifiedKey = "modified";
        private const string AlarmRuleUuidKey = "alarmRuleUuid";
        private const string TypeKey = "type";
        private const string SubjectKey = "subject";
        private const string MessageKey = "message";
        private const string SourceKey = "source";
        private const string PriorityKey = "priority";
        private const string ReadStateKey = "readState";
        private const string MarkStateKey = "markState";
        private const string PropertiesKey = "properties";
        private const string PartUuidsKey = "partUuids";
        private const string MeasurementUuidsKey = "measurementUuids";
        private const string CharacteristicUuidsKey = "characteristicUuids";
        /// <summary>
        /// These three name the members of each object inside the properties array, not top-level
        /// keys.
        /// </summary>
        private const string PropertyKey = "key";
        private const string PropertyValue = "value";
        private const string PropertyDataType = "dataType";

        public override bool CanConvert(Type objectType)
        {
            // Exact type match only: subclasses of Notification are not claimed by this converter.
            return typeof(Notification) == objectType;
        }

        /// <summary>
        /// The loop ends at the first EndObject token the reader reaches or when input runs out;
        /// builder fields whose keys never appear keep whatever defaults NotificationBuilder gives
        /// them.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            var notification = new NotificationBuilder();

            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    // Each case reads its own value so the reader ends on that value token; names
                    // that match no case get no handling of their own.
                    switch (reader.Value.ToString())
                    {
                        case IdKey:
                            // Guid.Parse throws on a null or malformed id, so an unreadable id
                            // fails the whole read instead of producing an empty Guid.
                            notification.Uuid = System.Guid.Parse(reader.ReadAsString());
                            continue;
                        case CreatedKey:
                            // A JSON null here becomes default(DateTimeOffset) rather than
                            // failing.
                            notification.Created = reader.ReadAsDateTimeOffset() ?? new DateTimeOffset();
                            continue;
                        case ModifiedKey:
                            notification.SyncTimestamp = reader.ReadAsDateTimeOffset() ?? new DateTimeOffset();
                            continue;
                        case AlarmRuleUuidKey:
                            // The writer omits this key when there is no alarm rule, so it is only
                            // expected with a parseable Guid; a JSON null would make Guid.Parse
                            // throw.
                            notification.AlarmRuleUuid = System.Guid.Parse(reader.ReadAsString());
                            continue;
                        case TypeKey:
                            notification.Type = reader.ReadAsString();
                            continue;
                        case SubjectKey:
                            notification.Subject = reader.ReadAsString();
                            continue;
                        case MessageKey:
                            notification.Message = reader.ReadAsString();
                            continue;
                        case SourceKey:
                            notification.Source = reader.ReadAsString();
                            continue;
                        case PriorityKey:
                            notification.Priority = ReadPriority(reader);
                            continue;
                        case ReadStateKey:
                            notification.ReadState = ReadReadState(reader);
                            continue;
                        case MarkStateKey:
                            notification.MarkState = ReadMarkState(reader);
                            continue;
                        case PropertiesKey:
                            notification.Properties = ReadNotificationProperties(reader, serializer);
                            continue;
                        case PartUuidsKey:
                            notification.PartUuids = ReadUuids(reader);
                            continue;
                        case MeasurementUuidsKey:
                            notification.MeasurementUuids = ReadUuids(reader);
                            continue;
                        case CharacteristicUuidsKey:
                            notification.CharacteristicUuids = ReadUuids(reader);
                            continue;
                    }
                }
            }

            return notification.ToNotification();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            // Any other value, including null, produces no output at all.
            var notification = value as Notification;

            if (notification == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(IdKey);
            writer.WriteValue(notification.Uuid);

            writer.WritePropertyName(CreatedKey);
            writer.WriteValue(notification.Created);

            writer.WritePropertyName(ModifiedKey);
            writer.WriteValue(notification.SyncTimestamp);

            // This is the only key whose presence depends on the data; every other key is always
            // written, even when its value is null.
            if (notification.AlarmRuleUuid.HasValue)
            {
                writer.WritePropertyName(AlarmRuleUuidKey);
                writer.WriteValue(notification.AlarmRuleUuid);
            }

            writer.WritePropertyName(TypeKey);
            writer.WriteValue(notification.Type);

            writer.WritePropertyName(SubjectKey);
            writer.WriteValue(notification.Subject);

            writer.WritePropertyName(MessageKey);
            writer.WriteValue(notification.Message);

            writer.WritePropertyName(SourceKey);
            writer.WriteValue(notification.Source);

            writer.WritePropertyName(PriorityKey);
            // Enum states are written by name, e.g. Info, and ReadPriority, ReadReadState and
            // ReadMarkState parse these names back.
            writer.WriteValue(notification.Priority.ToString());

            writer.WritePropertyName(ReadStateKey);
            writer.WriteValue(notification.ReadState.ToString());

            writer.WritePropertyName(MarkStateKey);
            writer.WriteValue(notification.MarkState.ToString());

            writer.WritePropertyName(PropertiesKey);
            // Properties and the three id lists are always written as arrays, so the readers'
            // StartArray check succeeds on output of this method.
            WriteNotificationProperties(writer, notification.Properties, serializer);

            writer.WritePropertyName(PartUuidsKey);
            WriteUuids(writer, notification.PartUuids);

            writer.WritePropertyName(MeasurementUuidsKey);
            WriteUuids(writer, notification.MeasurementUuids);

            writer.WritePropertyName(CharacteristicUuidsKey);
            WriteUuids(writer, notification.CharacteristicUuids);
            
            writer.WriteEndObject();
        }

        private static AlarmService.Priority ReadPriority(JsonReader reader)
        {
            AlarmService.Priority priority;

            // ignoreCase is true, so "info" and "INFO" both give Info; anything unparseable,
            // including a JSON null, falls back to Info instead of throwing.
            if (!Enum.TryParse(reader.ReadAsString(), true, out priority))
            {
                priority = AlarmService.Priority.Info;
            }

            return priority;
        }

        private static NotificationService.ReadState ReadReadState(JsonReader reader)
        {
            NotificationService.ReadState readState;

            if (!Enum.TryParse(reader.ReadAsString(), true, out readState))
            {
                // Same fallback rule as ReadPriority: an unrecognised or null state counts as
                // Unread.
                readState = NotificationService.ReadState.Unread;
            }

            return readState;
        }

        private static NotificationService.MarkState ReadMarkState(JsonReader reader)
        {
            NotificationService.MarkState markState;

            if (!Enum.TryParse(reader.ReadAsString(), true, out markState))
            {
                // An unrecognised or null mark state counts as None.
                markState = NotificationService.MarkState.None;
            }

            return markState;
        }

        private static ImmutableList<NotificationProperty> ReadNotificationProperties(JsonReader reader, JsonSerializer serializer)
        {
            // Moves onto the value of the properties key; anything but an array, such as null,
            // yields an empty list and leaves the reader on that token.
            reader.Read();
            var properties = new List<NotificationProperty>();

            if (reader.TokenType != JsonToken.StartArray)
            {
                return properties.ToImmutableList();
            }

            // Each pass starts on a StartObject and ReadNotificationProperty consumes up to its
            // EndObject; the next Read then lands on the next StartObject or on EndArray, which
            // ends the loop with the reader on EndArray.
            while (reader.Read() && reader.TokenType == JsonToken.StartObject)
            {
                properties.Add(ReadNotificationProperty(reader, serializer));
             }

            return  properties.ToImmutableList();
        }

        private static NotificationProperty ReadNotificationProperty(JsonReader reader, JsonSerializer serializer)
        {
            // Defaults used when a member is missing: no key, String type, null value.
            string key = null;
            var type = NotificationService.NotificationPropertyDataType.String;
            string value = null;

            while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
            {
                switch (reader.Value.ToString())
                {
                    case PropertyKey:
                        key = reader.ReadAsString();
                        break;
                    case PropertyDataType:
                        // Steps onto the value token first because Deserialize reads from the
                        // current token; the type goes through the serializer so it is read the
                        // same way WriteNotificationProperty serialized it.
                        reader.Read();
                        type = serializer.Deserialize<NotificationService.NotificationPropertyDataType>(reader);
                        break;
                    case PropertyValue:
                        // Conversion waits until after the loop because dataType may appear after
                        // value in the object.
                        value = reader.ReadAsString();
                        break;
                }
            }

            object objectValue;

            switch (type)
            {
                case NotificationService.NotificationPropertyDataType.String:
                    // String keeps the text as is, including null.
                    objectValue = value;
                    break;
                case NotificationService.NotificationPropertyDataType.Int:
                    // The value is always read as a string and converted with invariant culture,
                    // so "1.5" parses the same on every machine; a null value converts to 0, 0.0,
                    // false or DateTimeOffset.MinValue instead of throwing.
                    objectValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case NotificationService.NotificationPropertyDataType.Double:
                    objectValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
                case NotificationService.NotificationPropertyDataType.DateTime:
                    // A DateTimeOffset, as the mapping path and the writer use.
                    objectValue = value == null ? default(DateTimeOffset) : DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case NotificationService.NotificationPropertyDataType.Bool:
                    objectValue = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    // Reached when the deserialized type is none of the five handled members.
                    throw new InvalidOperationException(string.Format("Unknown value type: {0}", type));
            }

            return new NotificationProperty(key, objectValue);
        }

        private static ImmutableList<Guid> ReadUuids(JsonReader reader)
        {
            // Same shape check as for properties: a non-array value gives an empty list.
            reader.Read();
            var uuids = new List<Guid>();

            if (reader.TokenType != JsonToken.StartArray)
            {
                return uuids.ToImmutableList();
            }

            string s;

            // ReadAsString returns null at the closing EndArray, which ends the loop; strings that
            // are not valid Guids are skipped silently rather than failing the read.
            while ((s = reader.ReadAsString()) != null && reader.TokenType == JsonToken.String)
            {
                Guid uuid;

                if (Guid.TryParse(s, out uuid))
                {
                    uuids.Add(uuid);
                }
            }

            return uuids.ToImmutableList();
        }

        private static void WriteNotificationProperties(JsonWriter writer, IList<NotificationProperty> properties, JsonSerializer serializer)
        {
            // The array is opened and closed even when there is nothing to list, giving [] rather
            // than null.
            writer.WriteStartArray();

            if (properties.IsNullOrEmpty() == false)
            {
                foreach (var property in properties)
                {
                    WriteNotificationProperty(writer, property, serializer);
                }
            }

            writer.WriteEndArray();
        }

        private static void WriteNotificationProperty(JsonWriter writer, NotificationProperty value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(PropertyKey);
            writer.WriteValue(value.Key);

            writer.WritePropertyName(PropertyDataType);
            // The data type is written through the serializer, so its form follows the
            // serializer's settings, and ReadNotificationProperty reads it back with the same
            // serializer.
            serializer.Serialize(writer, value.DataType);

            writer.WritePropertyName(PropertyValue);

            // Pattern cases test the runtime type of Value, so a null value matches no case and
            // reaches the default throw.
            switch (value.Value)
            {
                case string _:
                    writer.WriteValue(value.Value);
                    break;
                case int _:
                case double _:
                case bool _:
                    // Numbers and booleans are written as invariant strings, e.g. 1.5 as "1.5" and
                    // true as "True", which the reader's Convert calls parse back.
                    writer.WriteValue(Convert.ToString(value.Value, CultureInfo.InvariantCulture));
                    break;
                case DateTimeOffset _:
                    // Dates go through the serializer so they get its date format; the reader
                    // parses them with DateTimeOffset.Parse.
                    serializer.Serialize(writer, value.Value);
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown value type: {0}", value.Value));
            }

            writer.WriteEndObject();
        }

        private static void WriteUuids(JsonWriter writer, IList<Guid> uuids)
        {
            writer.WriteStartArray();

            if (uuids.IsNullOrEmpty() == false)
            {
                foreach (var uuid in uuids)
                {
                    // Guid.ToString gives the hyphenated form, which Guid.TryParse in ReadUuids
                    // accepts.
                    writer.WriteValue(uuid.ToString());
                }
            }

            writer.WriteEndArray();
        }
    }
}
