/*
 * Hosts the current inspection plan service with a plain Changed event, unlike the typed event of
 * the parts host, and takes part in data source replacement.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.ServiceHost;

public interface IInspectionPlanServiceHost : IReplaceableDataSourceHost
{
    event EventHandler Changed;

    IInspectionPlanService Service { get; }
}
