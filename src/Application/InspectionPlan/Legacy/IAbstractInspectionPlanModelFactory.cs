/*
 * Asynchronously builds an IAbstractInspectionPlanModel for a data source session; the caller
 * awaits the task to get the model.
 */
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Legacy;

public interface IAbstractInspectionPlanModelFactory
{
    Task<IAbstractInspectionPlanModel> CreateAsync(IDataSourceSession session);
}
