/*
 * Picks the repository behind an inspection-plan parts service from the runtime type of a
 * data-source session. HasInspectionPlanSupportAsync returns false, after logging an error, for an
 * UnknownDataSourceSession and true for every other session. CreateInspectionPlanService wraps the
 * chosen repository in an InspectionPlanPartsService: an empty repository for empty, file and
 * generator sessions, the sample data set for sample sessions and the REST client for web-service
 * sessions. Local-database sessions and unmatched types throw DataSourceException.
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
    public class InspectionPlanPartsServiceFactory : IInspectionPlanPartsServiceFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InspectionPlanPartsServiceFactory));

        #region Methods

        public async Task<bool> HasInspectionPlanSupportAsync(IDataSourceSession sourceSession, CancellationToken cancellationToken)
        {
            if (sourceSession == null) { throw new ArgumentNullException(nameof(sourceSession)); }

            if (sourceSession is UnknownDataSourceSession)
            {
                Log.Error($"Unknown {nameof(IDataSourceSession)} object of type '{sourceSession.GetType()}'.");
                return false;
            }

            // The result is known without any I/O, so the returned task completes synchronously.
            return await Task.FromResult(true);
        }

        public IInspectionPlanPartsService CreateInspectionPlanService(IDataSourceSession sourceSession)
        {
            if (sourceSession == null) { throw new ArgumentNullException(nameof(sourceSession)); }

            // Cases are tested from top to bottom, so a session matching more than one pattern
            // takes the first matching case.
            switch (sourceSession)
            {
                case EmptyDataSourceSession _:
                    return new InspectionPlanPartsService(new Common.Domain.Immutable.Core.InspectionPlan.Repositories.EmptyInspectionPlanRepository());

                case FileDataSourceSession _:
                    return new InspectionPlanPartsService(new Common.Domain.Immutable.Core.InspectionPlan.Repositories.EmptyInspectionPlanRepository());

                case GeneratorDataSourceSession _:
                    return new InspectionPlanPartsService(new Common.Domain.Immutable.Core.InspectionPlan.Repositories.EmptyInspectionPlanRepository());

                case ISampleDataSourceSession sampleSession:
                    // The sample repository is built from the sample data set's inspection plan
                    // items and its attributes configuration.
                    var sampleDataSet = sampleSession.SampleDataSource.SampleDataSet;
                    return new InspectionPlanPartsService(new SampleInspectionPlanRepository(sampleDataSet.InspectionPlanItems, sampleDataSet.AttributesConfiguration));

                case LocalDbDataSourceSession _:
                    throw new DataSourceException("Local databases are not supported.");

                case WebServiceDataSourceSession webSession:
                    // Queries go through the session's REST client.
                    return new InspectionPlanPartsService(new WebServiceInspectionPlanRepository(webSession.DataServiceRestClient));
            }

            // Reached for any session type no case matches, including UnknownDataSourceSession.
            throw new DataSourceException($"Unknown {nameof(IDataSourceSession)} object of type '{sourceSession.GetType()}'.");
        }

        #endregion
    }
}
