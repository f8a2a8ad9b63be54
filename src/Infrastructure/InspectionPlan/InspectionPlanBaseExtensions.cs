/*
 * Converts REST inspection-plan entities into domain InspectionPlanItem objects, either with their
 * attributes converted through a REST Configuration or with only uuid and path. A null input
 * returns null instead of throwing, and the sequence versions apply the matching single-item
 * conversion to every element and collect the results into an ImmutableList.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.InspectionPlan;
using EntityAttributes = Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.EntityAttributes;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan
{
    using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

    public static class InspectionPlanBaseExtensions
    {
        #region Methods

        public static InspectionPlanItem ToInspectionPlanItem(this InspectionPlanBase inspectionPlanBase, Configuration configuration)
        {
            if (inspectionPlanBase == null) { return null; }

            // Attribute conversion depends on the given configuration, which supplies the
            // definitions for the REST attribute keys.
            var entityAttributeCollection = EntityAttributes.RestDomainConverter.ToDomainAttributeCollection(inspectionPlanBase.Attributes, configuration);
            return new InspectionPlanItem(inspectionPlanBase.Uuid, inspectionPlanBase.Path, entityAttributeCollection);
        }

        public static InspectionPlanItem ToInspectionPlanItemNoAttributes(this InspectionPlanBase inspectionPlanBase)
        {
            if (inspectionPlanBase == null) { return null; }

            return new InspectionPlanItem(inspectionPlanBase.Uuid, inspectionPlanBase.Path);
        }

        public static System.Collections.Immutable.ImmutableList<InspectionPlanItem> ToInspectionPlanItems(this IEnumerable<Api.DataService.Rest.InspectionPlanBase> inspectionPlanBases, Configuration configuration)
        {
            if (inspectionPlanBases == null) { return null; }

            // A null element becomes a null entry in the list, because the single-item conversion
            // returns null for it.
            return inspectionPlanBases.Select(p => p.ToInspectionPlanItem(configuration)).ToImmutableList();
        }

        public static System.Collections.Immutable.ImmutableList<InspectionPlanItem> ToInspectionPlanItemsNoAttributes(this IEnumerable<InspectionPlanBase> inspectionPlanBases)
        {
            if (inspectionPlanBases == null) { return null; }

            return inspectionPlanBases.Select(p => p.ToInspectionPlanItemNoAttributes()).ToImmutableList();
        }

        #endregion
    }
}
