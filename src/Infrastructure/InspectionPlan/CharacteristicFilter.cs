/*
 * Filters inspection-plan characteristics by attribute conditions and a characteristic name, by
 * adapting the domain attribute model to the Qdb filter and REST data-service types. The
 * convenience constructor turns an AttributesConfiguration into a REST Configuration and catalog
 * array. The main constructor resolves each attribute condition against that configuration and
 * stores the resulting criteria, with the name, in one Filter. Apply then rebuilds each item's
 * characteristic attributes as parsed values, wraps them in a SimpleInspectionPlanEntity and
 * yields the items the Filter matches directly. Each enumeration of Apply brackets its checks with
 * BeginFilterOperation and EndFilterOperation on that single shared Filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using AttributeDefinition = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AttributeDefinition;
using Catalog = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Catalog;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan
{
    using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

    internal class CharacteristicFilter
    {
        #region Fields

        /// <summary>
        /// Characteristic attribute definitions, used to resolve condition keys at construction and
        /// to choose which attributes Apply reads from each item.
        /// </summary>
        private readonly Configuration _Configuration;
        /// <summary>
        /// Catalogs that catalog-typed attribute definitions need to parse raw values into catalog
        /// entries.
        /// </summary>
        private readonly CatalogCollection _Catalogs;
        /// <summary>
        /// Built once in the constructor and reused by every call to Apply.
        /// </summary>
        private readonly Filter _Filter;

        #endregion

        #region Constructors

        /// <summary>
        /// A null attributesConfiguration makes both builders return null, so the main constructor
        /// throws ArgumentNullException for the configuration.
        /// </summary>
        public CharacteristicFilter(AttributeFilterConditions attributeFilters, string nameFilter, AttributesConfiguration attributesConfiguration)
            : this(attributeFilters, nameFilter, BuildConfiguration(attributesConfiguration), BuildCatalogs(attributesConfiguration))
        {
        }

        /// <summary>
        /// Null checks run in parameter order; an empty name or an empty condition set is accepted,
        /// and the latter yields an empty criteria array.
        /// </summary>
        public CharacteristicFilter(AttributeFilterConditions attributeFilters, string nameFilter, Configuration configuration, Catalog[] catalogs)
        {
            if (attributeFilters == null) { throw new ArgumentNullException(nameof(attributeFilters)); }
            if (nameFilter == null) { throw new ArgumentNullException(nameof(nameFilter)); }

            _Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _Catalogs = new CatalogCollection(catalogs ?? throw new ArgumentNullException(nameof(catalogs)));

            // _Configuration must already be assigned here because ToAttributeConditionDescription
            // reads it for every condition.
            var criterias = attributeFilters.Select(ToAttributeConditionDescription).ToArray();
            _Filter = new Filter
            {
                CharacteristicCriterias = criterias,
                CharacteristicName = nameFilter
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// As an iterator, nothing here runs, not even the null check, until the result is
        /// enumerated. EndFilterOperation runs only when enumeration reaches the end.
        /// </summary>
        public IEnumerable<Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem> Apply(IEnumerable<Common.Domain.Immutable.Core.InspectionPlan.InspectionPlanItem> characteristics)
        {
            if (characteristics == null) { throw new ArgumentNullException(nameof(characteristics)); }

            _Filter.BeginFilterOperation();

            foreach (var characteristic in characteristics)
            {
                // Items earlier in the sequence may already have been yielded when a
                // non-characteristic item stops enumeration with this exception.
                if (characteristic.Type != InspectionPlanEntity.Characteristic)
                {
                    throw new InvalidOperationException();
                }

                // Every configured characteristic attribute key gets an entry, null when the item
                // has no value for it.
                var attributes = new Dictionary<ushort, object>();

                foreach (var attributeDefinition in _Configuration.CharacteristicAttributes)
                {
                    var attributeValue = characteristic.EntityAttributes.GetAttribute(attributeDefinition.Key);
                    var value = attributeValue?.GetValue();
                    // Only present values are parsed; the definition uses _Catalogs to resolve
                    // catalog-typed values.
                    if (value != null)
                    {
                        var attribute = new Attribute(attributeDefinition.Key, attributeValue.GetValue());
                        value = attributeDefinition.GetParsedAttributeValue(_Catalogs, attribute);
                    }

                    attributes[attributeDefinition.Key] = value;
                }

                // The Filter sees the item's uuid, path, characteristic type and the parsed
                // attributes built above.
                var inspectionPlanEntity = new SimpleInspectionPlanEntity(characteristic.Uuid, 0, DateTime.UtcNow, string.Empty, characteristic.Path, InspectionPlanEntity.Characteristic, attributes);
                if (_Filter.IsDirectMatch(inspectionPlanEntity))
                {
                    // The original domain item is yielded, not the wrapper entity.
                    yield return characteristic;
                }
            }

            _Filter.EndFilterOperation();
        }

        /// <summary>
        /// Maps one domain condition onto a filter criterion for the matching configured
        /// definition.
        /// </summary>
        private AttributeConditionDescription ToAttributeConditionDescription(AttributeFilterCondition condition)
        {
            var definition = _Configuration.GetDefinition(condition.Key);

            // With no special operation the condition compares against a value; otherwise only the
            // special operation is kept and Operation and Value are ignored.
            if (condition.SpecialOperation == DataService.Rest.SpecialOperation.None)
            {
                return new AttributeConditionDescription(definition, condition.Operation, condition.Value);
            }

            return new AttributeConditionDescription(definition, condition.SpecialOperation);
        }

        /// <summary>
        /// Splits the flat attribute definitions by entity into the five REST configuration groups;
        /// null input yields null.
        /// </summary>
        private static Configuration BuildConfiguration(AttributesConfiguration attributesConfiguration)
        {
            if (attributesConfiguration == null) { return null; }

            return new Configuration
            {
                PartAttributes = ExtractDefinitions<AbstractAttributeDefinition>(attributesConfiguration, Entity.Part),
                CharacteristicAttributes = ExtractDefinitions<AbstractAttributeDefinition>(attributesConfiguration, Entity.Characteristic),
                MeasurementAttributes = ExtractDefinitions<AbstractAttributeDefinition>(attributesConfiguration, Entity.Measurement),
                ValueAttributes = ExtractDefinitions<AbstractAttributeDefinition>(attributesConfiguration, Entity.Value),
                CatalogAttributes = ExtractDefinitions<AttributeDefinition>(attributesConfiguration, Entity.Catalog)
            };
        }

        /// <summary>
        /// Keeps the definitions of one entity, converts each and casts the result to T.
        /// </summary>
        private static T[] ExtractDefinitions<T>(AttributesConfiguration attributesConfiguration, Entity entity) where T : AbstractAttributeDefinition
        {
            return attributesConfiguration.AttributeDefinitions.Where(d => d.Entity == entity).Select(ToAbstractAttributeDefinition).Cast<T>().ToArray();
        }

        private static Catalog[] BuildCatalogs(AttributesConfiguration attributesConfiguration)
        {
            // Null input yields null, which the main constructor rejects.
            if (attributesConfiguration == null) { return null; }

            return attributesConfiguration.CatalogDefinitions.Select(ToCatalog).ToArray();
        }

        /// <summary>
        /// Catalog-typed definitions become CatalogAttributeDefinition objects that reference their
        /// catalog by uuid; every other type goes through ToAttributeType.
        /// </summary>
        private static AbstractAttributeDefinition ToAbstractAttributeDefinition(Common.Domain.Immutable.Core.Configuration.AttributeDefinition attributeDefinition)
        {
            if (attributeDefinition.Type == AttributeDataType.Catalog)
            {
                return new CatalogAttributeDefinition
                {
                    Key = attributeDefinition.Key,
                    Catalog = attributeDefinition.CatalogUuid,
                    Description = attributeDefinition.DisplayName
                };
            }

            return new AttributeDefinition
            {
                Key = attributeDefinition.Key,
                Description = attributeDefinition.DisplayName,
                Type = ToAttributeType(attributeDefinition.Type)
            };
        }

        /// <summary>
        /// Catalog is handled before this call, so only the four scalar types map here; any other
        /// type throws, which aborts BuildConfiguration.
        /// </summary>
        private static AttributeType ToAttributeType(AttributeDataType type)
        {
            switch (type)
            {
                case AttributeDataType.Text:
                    return AttributeType.Text;

                case AttributeDataType.Integer:
                    return AttributeType.Integer;

                case AttributeDataType.Float:
                    return AttributeType.Float;

                case AttributeDataType.Datetime:
                    return AttributeType.Datetime;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Copies uuid, display name, valid attribute keys and all entries into the REST catalog
        /// shape.
        /// </summary>
        private static Catalog ToCatalog(Common.Domain.Immutable.Core.Configuration.Catalog catalog)
        {
            return new Catalog
            {
                Uuid = catalog.Uuid,
                Name = catalog.DisplayName,
                ValidAttributes = catalog.AttributeKeys.ToArray(),
                CatalogEntries = catalog.Entries.Select(ToCatalogEntry).ToArray()
            };
        }

        private static CatalogEntry ToCatalogEntry(KeyValuePair<short, Common.Domain.Immutable.Core.EntityAttributes.EntityAttributeCollection> entry)
        {
            // The short entry key becomes the entry key, and each attribute is copied as a REST
            // Attribute with its key and value.
            return new CatalogEntry
            {
                Key = entry.Key,
                Attributes = entry.Value.Select(a => new Attribute(a.Key, a.GetValue())).ToArray()
            };
        }

        #endregion
    }
}
