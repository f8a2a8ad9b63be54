/*
 * Picks the repository behind an inspection-plan service from the runtime type of a data-source
 * session. HasInspectionPlanSupportAsync logs an error and returns false for an
 * UnknownDataSourceSession and returns true for every other session. Create wraps the chosen
 * repository in an InspectionPlanService: an empty repository for empty, file and generator
 * sessions, a repository over the sample data set for sample sessions and one over the REST client
 * for web-service sessions. Local-database sessions and unmatched types throw DataSourceException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan
{
    public class InspectionPlanServiceFactory : IInspectionPlanServiceFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InspectionPlanServiceFactory));

        #region Methods

        /// <summary>
        /// The token defaults to none, and the result comes from the session type alone, so the
        /// task completes synchronously.
        /// </summary>
        public async Task<bool> HasInspectionPlanSupportAsync(IDataSourceSession sourceSession, CancellationToken cancellationToken = default)
        {
            if (sourceSession == null) { throw new ArgumentNullException(nameof(sourceSession)); }

            if (sourceSession is UnknownDataSourceSession)
            {
                Log.Error($"Unknown {nameof(IDataSourceSession)} object of type '{sourceSession.GetType()}'.");
                return false;
            }
            
            return await Task.FromResult(true);
        }

        public IInspectionPlanService Create(IDataSourceSession sourceSession)
        {
            if (sourceSession == null) { throw new ArgumentNullException(nameof(sourceSession)); }

            // Patterns are checked in order, so a session that fits several cases gets the first
            // one.
            switch (sourceSession)
            {
                case EmptyDataSourceSession _:
                    return new InspectionPlanService(new Common.Domain.Immutable.Core.InspectionPlan.Repositories.EmptyInspectionPlanRepository());

                case FileDataSourceSession _:
                    return new InspectionPlanService(new Common.Domain.Immutable.Core.InspectionPlan.Repositories.EmptyInspectionPlanRepository());

                case GeneratorDataSourceSession _:
                    return new InspectionPlanService(new Common.Domain.Immutable.Core.InspectionPlan.Repositories.EmptyInspectionPlanRepository());

                case ISampleDataSourceSession sampleSession:
                    // Items and attributes configuration both come from the same sample data set.
                    var sampleDataSet = sampleSession.SampleDataSource.SampleDataSet;
                    return new InspectionPlanService(new SampleInspectionPlanRepository(sampleDataSet.InspectionPlanItems, sampleDataSet.AttributesConfiguration));

                case LocalDbDataSourceSession _:
                    throw new DataSourceException("Local databases are not supported.");

                case WebServiceDataSourceSession webSession:
                    // Data is read through the session's REST client.
                    return new InspectionPlanService(new WebServiceInspectionPlanRepository(webSession.DataServiceRestClient));
            }

            // Any session type without a case lands here, UnknownDataSourceSession included.
            throw new DataSourceException($"Unknown {nameof(IDataSourceSession)} object of type '{sourceSession.GetType()}'.");
        }

        #endregion
    }
}
