/*
 * Chooses the alarm rule definition repository for a data source session by its runtime type and
 * wraps it in an AlarmRuleDefinitionService. No-source, file and generator sessions get the empty
 * repository. Sample sessions read the definitions from their sample data set, and web service
 * sessions go through the alarm service REST client. Local database sessions and unrecognized
 * sessions throw DataSourceException.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRuleDefinitions
{
	public class AlarmRuleDefinitionServiceFactory : IAlarmRuleDefinitionServiceFactory
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AlarmRuleDefinitionServiceFactory));

		public IAlarmRuleDefinitionService CreateAlarmRuleDefinitionService(IDataSourceSession sourceSession)
		{
			if (sourceSession == null)
			{
				throw new ArgumentNullException(nameof(sourceSession));
			}

			if (sourceSession is EmptyDataSourceSession)
			{
				// No alarm rule definitions in no source mode
				return new AlarmRuleDefinitionService(new EmptyAlarmRuleDefinitionRepository());
			}

			if (sourceSession is FileDataSourceSession)
			{
				// No alarm rule definitions in file mode
				return new AlarmRuleDefinitionService(new EmptyAlarmRuleDefinitionRepository());
			}

			if (sourceSession is GeneratorDataSourceSession)
			{
				// No alarm rule definitions in generator mode
				return new AlarmRuleDefinitionService(new EmptyAlarmRuleDefinitionRepository());
			}

			// This check comes before the web service case, so a session that is both a sample
			// session and a web service session is served from sample data.
			if (sourceSession is ISampleDataSourceSession sampleSourceSession)
			{
				return new AlarmRuleDefinitionService(new SampleAlarmRuleDefinitionRepository(sampleSourceSession.SampleDataSource.SampleDataSet.AlarmRuleDefinitions));
			}

			if (sourceSession is LocalDbDataSourceSession)
			{
				throw new DataSourceException("Local databases are not supported.");
			}

			if (sourceSession is WebServiceDataSourceSession webserviceSourceSession)
			{
				return new AlarmRuleDefinitionService(new WebServiceAlarmRuleDefinitionRepository(webserviceSourceSession.AlarmServiceRestClient));
			}

			// Any session type not matched above ends here, so a new session type must be added to
			// these checks before the factory can serve it.
			throw new DataSourceException($"Unknown {nameof(IDataSourceSession)} object of type '{sourceSession.GetType()}'.");
		}
	}
}
