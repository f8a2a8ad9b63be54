/*
 * Builds an inspection plan model for a data source session. Only web service sessions yield a
 * model, connected over that session's data and raw data REST clients. The other listed session
 * kinds yield null, and any unlisted kind raises DataSourceException.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Legacy;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan.Legacy
{
    public class AbstractInspectionPlanModelFactory : IAbstractInspectionPlanModelFactory
    {
        private async Task<IAbstractInspectionPlanModel> CreateSessionAsync(IDataSourceSession session)
        {
            if (session is EmptyDataSourceSession)
                return null;
            if (session is FileDataSourceSession)
                return null;
            if (session is GeneratorDataSourceSession)
                return null;
            if (session is LocalDbDataSourceSession)
                return null;
            if (session is SampleDataSourceSession)
                return null;
            // A web session's existing REST clients feed a ManualQualityDatabaseFactory, so any
            // quality database the model obtains from it reuses those same clients.
            if (session is WebServiceDataSourceSession webSession)
            {
                var dataServiceRestClient = webSession.DataServiceRestClient;
				var rawDataServiceRestClient = webSession.RawDataServiceRestClient;

				IQualityDatabaseFactory factory = new ManualQualityDatabaseFactory(dataServiceRestClient, rawDataServiceRestClient);

				var model = new InspectionPlanModel(factory);
                // Task.Run moves the blocking Connect off the caller's thread. The model is
                // returned only after Connect completes, and an exception from Connect surfaces
                // when the task is awaited.
                await Task.Run(() => model.Connect( webSession.WebServiceDataSource.GetConnection(), webSession.LoginRequestHandler));
                return model;
            }

            // Reached for any session type not matched above, including subclasses of none of
            // them.
            throw new DataSourceException($"Unknown IDataSourceSession object of type '{session.GetType()}'.");
        }

        public Task<IAbstractInspectionPlanModel> CreateAsync(IDataSourceSession session)
        {
            // CreateAsync is not async, so a null session throws here, directly to the caller,
            // rather than inside the returned task.
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            return CreateSessionAsync(session);
        }
    }
}
