/*
 * Hosts the current measurement service. Unlike the other hosts shown, it declares no Changed
 * event beyond what IReplaceableDataSourceHost brings.
 */
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost;

public interface IMeasurementServiceHost : IReplaceableDataSourceHost
{
    IMeasurementService Service { get; }
}
