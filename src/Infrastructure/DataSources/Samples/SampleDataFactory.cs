/*
 * Builds sample inspection-plan and measurement data in memory: parts, characteristics with
 * deviation attributes, measurements carrying a fixed set of measurement attributes, and an
 * attribute configuration with one catalog. Characteristics hang below a part's path. Every
 * measurement helper passes through CreateMeasurementBuilder, which stamps the same attribute
 * values on each measurement. CreateMeasurementsBefore and CreateMeasurementsAfter draw each value
 * at random between a characteristic's lower and upper deviation attributes.
 * AddSampleAttributeConfiguration supplies the catalog that the measurement status index refers
 * to.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using AttributeDefinition = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration.AttributeDefinition;
using Catalog = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration.Catalog;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
    public static class SampleDataFactory
    {
        /// <summary>
        /// Shared by CreateMeasuredValue for every drawn value; FillMeasurements creates its own
        /// local instance instead.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        ///     Fills the collection with one measurement per measured value.
        /// </summary>
        /// <param name="characteristicId">The id of the characteristic referred by the characteristic path</param>
        public static void FillMeasurements([NotNull] ICollection<Measurement> measurements, DateTimeOffset startDate,
            double[] measuredValues, Guid partId, Guid characteristicId, Guid anyCharacteristicId)
        {
            if (measurements == null)
            {
                throw new ArgumentNullException(nameof(measurements));
            }

            if (measuredValues == null)
            {
                throw new ArgumentNullException(nameof(measuredValues));
            }

            var random = new Random();

            // Each measured value becomes its own measurement, spaced one hour apart and starting
            // one hour after startDate: with three values the times are startDate plus 1, 2 and 3
            // hours.
            for (var i = 0; i < measuredValues.Length; i++)
            {
                var date = startDate.AddHours(i + 1);
                // Every measurement carries two values: the given one for characteristicId and a
                // random non-negative integer from Random.Next() for anyCharacteristicId.
                var builder = CreateMeasurementBuilder(partId, date, new[]
                {
                    new MeasuredValue(characteristicId, measuredValues[i]),
                    new MeasuredValue(anyCharacteristicId, random.Next())
                });
                measurements.Add(builder.ToImmutable());
            }
        }

        public static void AddSampleAttributeConfiguration(SampleDataSetBuilder sampleBuilder)
        {
            // This catalog-entity attribute serves as the single column of the approval catalog
            // and is also registered among the attribute definitions below.
            var approvalStatusAttribute = new AttributeDefinition(key: 4320,
                name: "Approval status",
                entity: Entity.Catalog,
                AttributeDataType.String);
            // With one column, each entry value becomes its own catalog entry, so Blocked gets
            // index 1 and Approved index 2 (see CreateCatalog).
            var customCatalog = CreateCatalog(
                "Approval status catalog",
                new[] { approvalStatusAttribute },
                "Blocked", "Approved");
            var defaultCatalog = new[] { customCatalog };
            // The measurement status definition is bound to the approval catalog through the
            // catalog's Uuid, so under this configuration the entry index 1 that
            // CreateMeasurementBuilder writes resolves to Blocked.
            var attributeDefinitions = new[]
            {
                // Special attributes!
                new AttributeDefinition(key: EntityAttribute.MeasurementTimeAttrKey, name: "Time", entity: Entity.Measurement, AttributeDataType.DateTime),
                new AttributeDefinition(key: EntityAttribute.MeasurementCommentAttrKey, name: "Comment", entity: Entity.Measurement, AttributeDataType.String),
                // Normal custom attributes
                new AttributeDefinition(key: EntityAttribute.CharacteristicAbbreviation, name: "Abbreviation", entity: Entity.Characteristic, AttributeDataType.String),
                new AttributeDefinition(key: EntityAttribute.MeasurementInspectorNameAttrKey, name: "InspectorName", entity: Entity.Measurement, AttributeDataType.String),
                new AttributeDefinition(key: EntityAttribute.MeasurementMachineNameAttrKey, name: "MachineNumber", entity: Entity.Measurement, AttributeDataType.String),
                new AttributeDefinition(key: EntityAttribute.MeasurementStatus, name: "MeasurementStatus", entity: Entity.Measurement, defaultCatalog.First().Uuid),
                approvalStatusAttribute
            };
            // Overwrites whatever AttributesConfiguration the builder held before.
            sampleBuilder.AttributesConfiguration = new AttributesConfiguration(attributeDefinitions, defaultCatalog);
        }

        public static IEnumerable<Measurement> CreateMeasurementsBefore([NotNull] Measurement baseMeasurement, int count,
            [NotNull] [ItemNotNull] params InspectionPlanItem[] characteristics)
        {
            var result = new List<Measurement>();
            for (var i = 0; i < count; i++)
            {
                // Offsets run from -count to -1, so with count 3 the measurements lie 3, 2 and 1
                // hours before the base measurement's creation time, oldest first; a count of zero
                // or less yields an empty list.
                var hourOffset = -count + i;
                // Each characteristic contributes one value via CreateMeasuredValue. The value is
                // drawn anew for every measurement because the Select is enumerated inside
                // CreateMeasurementBuilder by ToImmutableList.
                var measurementBuilder = CreateMeasurementBuilder(baseMeasurement.PartUuid,
                    baseMeasurement.Created.AddHours(hourOffset), characteristics.Select(CreateMeasuredValue));
                result.Add(measurementBuilder.ToImmutable());
            }
            return result;
        }
        public static IEnumerable<Measurement> CreateMeasurementsAfter([NotNull] Measurement baseMeasurement, int count,
    [NotNull][ItemNotNull] params InspectionPlanItem[] characteristics)
        {
            var result = new List<Measurement>();
            for (var i = 0; i < count; i++)
            {
                // Offsets run from 1 to count, so with count 3 the measurements lie 1, 2 and 3
                // hours after the base measurement and never at its own time.
                var hourOffset = 1 + i;
                var measurementBuilder = CreateMeasurementBuilder(baseMeasurement.PartUuid,
                    baseMeasurement.Created.AddHours(hourOffset), characteristics.Select(CreateMeasuredValue));
                result.Add(measurementBuilder.ToImmutable());
            }
            return result;
        }

        public static MeasurementBuilder CreateMeasurementBuilder(Guid partUuid, DateTimeOffset measurementTime,
            [NotNull] [ItemNotNull] params IEnumerable<MeasuredValue> values)
        {
            // Every measurement gets the same comment, inspector, machine and status attributes,
            // with status as catalog entry index 1. Only the time attribute varies, and it equals
            // both Created and LastModified.
            var customAttributes = EntityAttributeCollection.Empty.Insert(EntityAttribute.CreateDateAttribute(EntityAttribute.MeasurementTimeAttrKey, measurementTime))
                .Insert(EntityAttribute.CreateStringAttribute(EntityAttribute.MeasurementCommentAttrKey, "Check this measurement"))
                .Insert(EntityAttribute.CreateStringAttribute(EntityAttribute.MeasurementInspectorNameAttrKey, "Max Mustermann"))
                .Insert(EntityAttribute.CreateStringAttribute(EntityAttribute.MeasurementMachineNameAttrKey, "Machine 213"))
                .Insert(EntityAttribute.CreateCatalogEntryIndexAttribute(EntityAttribute.MeasurementStatus, 1));
            // Each call produces a fresh Uuid, so repeated calls with identical input still yield
            // distinct measurements.
            return new MeasurementBuilder
            {
                Uuid = Guid.NewGuid(),
                PartUuid = partUuid,
                Created = measurementTime,
                LastModified = measurementTime,
                Attributes = customAttributes,
                Values = values.ToImmutableList()
            };
        }

        private static MeasuredValue CreateMeasuredValue(InspectionPlanItem characteristic)
        {
            // Deviations are scaled by 100 and floored to whole numbers, so the drawn value has at
            // most two decimal places.
            var upperDeviation = characteristic.EntityAttributes.GetDoubleValue(EntityAttribute.CharacteristicUpperDeviation).Value * 100;
            var lowerDeviation = characteristic.EntityAttributes.GetDoubleValue(EntityAttribute.CharacteristicLowerDeviation).Value * 100;
            // Random.Next excludes its upper bound. With lower -0.5 and upper 0.5 the integers
            // span -50 to 49, so the result lies between -0.50 and 0.49. Equal bounds return the
            // lower one, and a lower bound above the upper makes Random.Next throw.
            var measuredValue = (double)Random.Next((int)Math.Floor(lowerDeviation), (int)Math.Floor(upperDeviation)) / 100;
            return new MeasuredValue(characteristic.Uuid, measuredValue);
        }

        public static InspectionPlanItem CreateCharacteristic([NotNull] InspectionPlanItem part, string name,
            double? lowerTol, double? upperTol)
        {
            // Passes null as the abbreviation, so the name also becomes the abbreviation and the
            // path element gains the Characteristic prefix.
            return CreateCharacteristic(part, name, null, lowerTol, upperTol);
        }

        /// <summary>
        /// Creates a characteristic below the specified part.
        /// If abbreviation is null or empty it defaults to the name.
        /// </summary>
        public static InspectionPlanItem CreateCharacteristic([NotNull] InspectionPlanItem part, string name,
            string abbreviation, double? lowerLimit, double? upperLimit)
        {
            var attributes = EntityAttributeCollection.Empty;

            // A missing limit leaves its attribute out entirely, which CreateMeasuredValue cannot
            // handle.
            if (lowerLimit != null)
            {
                attributes = attributes.Insert(EntityAttribute.CreateDoubleAttribute(EntityAttribute.CharacteristicLowerDeviation, lowerLimit.Value));
            }

            if (upperLimit != null)
            {
                attributes = attributes.Insert(EntityAttribute.CreateDoubleAttribute(EntityAttribute.CharacteristicUpperDeviation, upperLimit.Value));
            }

            // Example: name Bore with no abbreviation gives abbreviation Bore and path element
            // Characteristic Bore; when an abbreviation is given, the name is used unchanged.
            if (string.IsNullOrEmpty(abbreviation))
            {
                abbreviation = name;
                name = "Characteristic " + name;
            }

            attributes = attributes.Insert(EntityAttribute.CreateStringAttribute(EntityAttribute.CharacteristicAbbreviation, abbreviation));

            // The path is the part's path extended by one characteristic element, so the
            // characteristic sits directly below the given part.
            return new InspectionPlanItem(Guid.NewGuid(), PathInformation.Combine(part.Path, PathElement.Char(name)), EntityAttributeCollection.Empty.InsertRange(attributes));
        }

        /// <summary>
        /// Creates a part with the specified name.
        /// </summary>
        /// <param name="parentPathInformation">Optional path information of the parent part. If not provided, the path of the root part is taken.</param>
        public static InspectionPlanItem CreatePart(string name, PathInformation parentPathInformation = null)
        {
            // Without a parent the part becomes a one-element path at the root; otherwise its
            // element is appended to the parent's path.
            var path = parentPathInformation == null ? new PathInformation(PathElement.Part(name)) : PathInformation.Combine(parentPathInformation, PathElement.Part(name));
            return new InspectionPlanItem(Guid.NewGuid(), path);
        }

        private static Catalog CreateCatalog(string name, IReadOnlyList<AttributeDefinition> definitions, params object[] entryValues)
        {
            // Each definition's key becomes a catalog column. entryValues is read row by row,
            // keys.Count values per entry, taken in the order of definitions.
            var keys = definitions.Select(d => d.Key).ToImmutableHashSet();
            var entries = new List<(short, EntityAttributeCollection)>();

            // i advances by the column count per entry, and the entry index is i + 1. With one
            // column, values A and B get indices 1 and 2. With two columns, the first entry uses
            // values 0 and 1 and gets index 1, and the next starts at value 2 and gets index 3.
            // entryValues.Length must be a whole multiple of the column count, or entryValues[i +
            // j] reads past the end.
            for (short i = 0; i < entryValues.Length;)
            {
                var attributes = EntityAttributeCollection.Empty;
                for (var j = 0; j < keys.Count; j++)
                {
                    attributes = attributes.Insert(CreateEntityAttribute(definitions[j], entryValues[i + j]));
                }

                var newIndex = (short)(i + 1);
                entries.Add((newIndex, attributes));
                i += (short)keys.Count;
            }

            return new Catalog(Guid.NewGuid(), name, keys, entries.ToImmutableDictionary(pair => pair.Item1, pair => pair.Item2));
        }

        private static EntityAttribute CreateEntityAttribute(AttributeDefinition definition, object value)
        {
            // Values are converted with as, so a value of the wrong runtime type falls back to a
            // default: an empty string, zero, or the current UTC time for dates. A boxed short,
            // for instance, is not an int? and yields 0.
            switch (definition.Type)
            {
                case AttributeDataType.String:
                    return EntityAttribute.CreateStringAttribute(definition.Key, value as string ?? String.Empty);
                case AttributeDataType.Integer:
                    return EntityAttribute.CreateIntegerAttribute(definition.Key, value as int? ?? 0);
                case AttributeDataType.Double:
                    return EntityAttribute.CreateDoubleAttribute(definition.Key, value as double? ?? 0);
                case AttributeDataType.DateTime:
                    return EntityAttribute.CreateDateAttribute(definition.Key, value as DateTimeOffset? ?? DateTimeOffset.UtcNow);
                case AttributeDataType.CatalogEntry:
                    return EntityAttribute.CreateCatalogEntryIndexAttribute(definition.Key, value as int? ?? 0);
                default:
                    throw new InvalidOperationException($"{definition.Type} is not valid");
            }
        }
    }
}
