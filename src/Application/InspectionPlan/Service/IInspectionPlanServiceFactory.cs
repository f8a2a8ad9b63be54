/*
 * Checks whether a data source session supports inspection plans and creates an inspection plan
 * service for it; here the cancellation token is optional.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;

public interface IInspectionPlanServiceFactory
{
    Task<bool> HasInspectionPlanSupportAsync(IDataSourceSession sourceSession, CancellationToken cancellationToken = default);
    IInspectionPlanService Create(IDataSourceSession sourceSession);
}
