/*
 * Picks the measurement repository behind an IMeasurementService from the concrete type of a data
 * source session. Empty, file and generator sessions get a repository with no measurements. Sample
 * sessions read the sample data set, and web service sessions go through the session's REST
 * client. CanCreateFor lets callers check support first, because Create throws for anything else.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Measurements
{
    public class MeasurementServiceFactory : IMeasurementServiceFactory
    {
        /// <summary>
        /// A null session gives false, because every `is` test fails on null. Local database
        /// sessions are left out here and are rejected by Create.
        /// </summary>
        public bool CanCreateFor(IDataSourceSession dataSourceSession)
        {
            return
                dataSourceSession is EmptyDataSourceSession ||
                dataSourceSession is IFileDataSourceSession ||
                dataSourceSession is IGeneratorDataSourceSession ||
                dataSourceSession is ISampleDataSourceSession ||
                dataSourceSession is IWebServiceDataSourceSession;
        }

        public IMeasurementService Create(IDataSourceSession dataSourceSession)
        {
            if (dataSourceSession is null)
            {
                throw new ArgumentNullException(nameof(dataSourceSession));
            }

            // Cases are tested in order, so a session that matches several interfaces takes the
            // first listed branch.
            switch (dataSourceSession)
            {
                case EmptyDataSourceSession _:
                case IFileDataSourceSession _:
                case IGeneratorDataSourceSession _:
                    return new MeasurementService(new EmptyMeasurementRepository());
                case ISampleDataSourceSession sampleDataSourceSession:
                    return new MeasurementService(new SampleMeasurementRepository(sampleDataSourceSession.SampleDataSource.SampleDataSet.Measurements));
                case IWebServiceDataSourceSession webServiceDataSourceSession:
                    return new MeasurementService(new WebServiceMeasurementRepository(webServiceDataSourceSession.DataServiceRestClient));
                case ILocalDbDataSourceSession _:
                    throw new DataSourceException("Local databases are not supported.");
            }

            // Reached for any session type not listed above, and reports the runtime type.
            throw new DataSourceException(string.Format("Unknown IDataSourceSession object of type '{0}'.", dataSourceSession.GetType()));
        }
    }
}
