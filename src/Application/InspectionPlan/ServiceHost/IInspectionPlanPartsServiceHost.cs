/*
 * Hosts the current inspection plan parts service and exposes a Changed event typed with
 * InspectionPlanChangedEventArgs. Data source replacement comes from IReplaceableDataSourceHost.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;

public interface IInspectionPlanPartsServiceHost : IReplaceableDataSourceHost
{
    event EventHandler<InspectionPlanChangedEventArgs> Changed;

    IInspectionPlanPartsService Service { get; }
}
