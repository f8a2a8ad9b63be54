/*
 * Asynchronously checks whether a data source session supports inspection plans, and creates an
 * inspection plan parts service for a session.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;

public interface IInspectionPlanPartsServiceFactory
{
    Task<bool> HasInspectionPlanSupportAsync(IDataSourceSession sourceSession, CancellationToken cancellationToken);
    IInspectionPlanPartsService CreateInspectionPlanService(IDataSourceSession sourceSession);
}
