/*
 * Converts measurements from the REST data service model into immutable domain measurements and
 * reads their measurement date. ToMeasurement copies the identifiers and timestamps, then converts
 * the attributes and hands the characteristics array to ToMeasuredValues. ToMeasuredValues maps
 * each characteristic through ToMeasuredValue, so one configuration governs every attribute
 * conversion for a measurement.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.EntityAttributes;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements
{
    using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

    public static class MeasurementExtensions
    {
        /// <summary>
        /// Uses the date stored under the measurement time attribute and falls back to the Created
        /// timestamp only when no date value comes back for that key.
        /// </summary>
        public static DateTimeOffset MeasuredDate(this Measurement measurement)
        {
            return measurement.Attributes.GetDateValue(EntityAttribute.MeasurementTimeAttrKey) ?? measurement.Created;
        }

        /// <summary>
        /// A Characteristics array of null still fails, because ToMeasuredValues throws
        /// ArgumentNullException naming dataCharacteristics.
        /// </summary>
        public static Measurement ToMeasurement(this DataMeasurement dataMeasurement, Configuration configuration)
        {
            if (dataMeasurement is null)
            {
                throw new ArgumentNullException(nameof(dataMeasurement));
            }

            if (configuration is null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return new MeasurementBuilder
            {
                Uuid = dataMeasurement.Uuid,
                PartUuid = dataMeasurement.PartUuid,
                LastModified = dataMeasurement.LastModified,
                Created = dataMeasurement.Created,
                Attributes = dataMeasurement.Attributes.ToDomainAttributeCollection(configuration),
                Values = dataMeasurement.Characteristics.ToMeasuredValues(configuration)
            }.ToImmutable();
        }

        public static IImmutableList<MeasuredValue> ToMeasuredValues(this DataCharacteristic[] dataCharacteristics, Configuration configuration)
        {
            if (dataCharacteristics is null)
            {
                throw new ArgumentNullException(nameof(dataCharacteristics));
            }

            if (configuration is null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // The result keeps the input order. An empty array gives an empty list.
            var builder = ImmutableList.CreateBuilder<MeasuredValue>();
            // Select is lazy, so ToMeasuredValue runs inside AddRange. A null element throws there
            // before any list is returned.
            builder.AddRange(dataCharacteristics.Select(c => c.ToMeasuredValue(configuration)));
            return builder.ToImmutable();
        }

        public static MeasuredValue ToMeasuredValue(this DataCharacteristic dataCharacteristic, Configuration configuration)
        {
            if (dataCharacteristic is null)
            {
                throw new ArgumentNullException(nameof(dataCharacteristic));
            }

            if (configuration is null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return new MeasuredValue(dataCharacteristic.Uuid, dataCharacteristic.Value.MeasuredValue, dataCharacteristic.Value.Attributes.ToDomainAttributeCollection(configuration));
        }
    }
}
