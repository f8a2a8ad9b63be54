/*
 * Picks a configuration repository for a data source session by testing the session's runtime
 * type, and wraps it in a new ConfigurationService. Empty, file and generator sessions get a
 * default repository. Sample sessions get one built from the attribute and limits configuration of
 * their sample data set. Web service sessions get one that works through the session's two REST
 * clients. Local database sessions and any unrecognized session type are rejected with a
 * DataSourceException.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration
{
   using System;
   using Application.Configuration.Service;
   using Common.Domain.Immutable.Core.Configuration;
   using Common.Domain.Immutable.Core.DataSources;
   using Common.Domain.Immutable.Core.DataSources.Exceptions;
   using DataSources.Sessions;

   /// <summary>
   /// The factory for configuration services.
   /// </summary>
   public sealed class ConfigurationServiceFactory : IConfigurationServiceFactory
   {
      #region IConfigurationServiceFactory Members

      /// <summary>
      /// Creates the configuration service for the given source session.
      /// </summary>
      /// <param name="sourceSession">The source session.</param>
      /// <returns>The newly created configuration service.</returns>
      public IConfigurationService CreateConfigurationService(IDataSourceSession sourceSession)
      {
         // A null session fails at once with ArgumentNullException, before any type test runs.
         if ( sourceSession == null )
         {
            throw new ArgumentNullException("sourceSession");
         }

         // The checks run top to bottom and the first match wins, so a session whose type derives
         // from one of these classes takes the earlier branch.
         if ( sourceSession is EmptyDataSourceSession )
         {
            return new ConfigurationService(new DefaultConfigurationRepository());
         }
         if ( sourceSession is FileDataSourceSession )
         {
            return new ConfigurationService(new DefaultConfigurationRepository());
         }
         if ( sourceSession is GeneratorDataSourceSession )
         {
            return new ConfigurationService(new DefaultConfigurationRepository());
         }

         // Must be in front of LocalDb and WebService if the SampleDataSourceSession is changed
         var sampleDataSourceSession = sourceSession as ISampleDataSourceSession;
         // The repository is handed the attribute and limits configuration held by the session's
         // sample data set, reached through SampleDataSource.SampleDataSet.
         if ( sampleDataSourceSession != null )
         {
            return
               new ConfigurationService(
                  new SampleConfigurationRepository(
                     sampleDataSourceSession.SampleDataSource.SampleDataSet.AttributesConfiguration,
                     sampleDataSourceSession.SampleDataSource.SampleDataSet.LimitsConfiguration));
         }
         // Local database sessions are recognized but refused, so they raise their own error
         // rather than falling through to the unknown-type error at the end.
         if ( sourceSession is LocalDbDataSourceSession )
         {
            throw new DataSourceException("Local databases are not supported.");
         }

         var webServiceDataSourceSession = sourceSession as WebServiceDataSourceSession;
         if ( webServiceDataSourceSession != null )
         {
            var dataServiceRestClient = webServiceDataSourceSession.DataServiceRestClient;
            var rawDataServiceRestClient = webServiceDataSourceSession.RawDataServiceRestClient;
            // Both the data service and the raw data service clients come from the session, so the
            // repository works through whatever clients that session holds.
            return new ConfigurationService(new WebServiceConfigurationRepository(dataServiceRestClient, rawDataServiceRestClient));
         }

         // Any other session type ends here, and the message names the runtime type, e.g. Unknown
         // IDataSourceSession object of type '<full type name>'.
         throw new DataSourceException(string.Format("Unknown IDataSourceSession object of type '{0}'.", sourceSession.GetType()));
      }

      #endregion
   }
}
