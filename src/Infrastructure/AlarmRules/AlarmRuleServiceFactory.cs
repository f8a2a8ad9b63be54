/*
 * Chooses an alarm rule repository from the runtime type of the data source session and wraps it
 * in an AlarmRuleService. Empty, file and generator sessions get the do-nothing
 * EmptyAlarmRuleRepository. Sample sessions get an in-memory repository, and web service sessions
 * get one backed by the session's REST client. Local database sessions and unknown types raise
 * DataSourceException.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;
using System;
using log4net;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.AlarmRules
{
	/// <summary>
	/// The Factory to create an <see cref="IAlarmRuleService"/>, based on the current <see cref="IDataSourceSession"/>.
	/// </summary>
	public class AlarmRuleServiceFactory : IAlarmRuleServiceFactory
	{
		#region Fields

		private static readonly ILog Log = LogManager.GetLogger( typeof( AlarmRuleServiceFactory ) );

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns an <see cref="IAlarmRuleService"/> for the given <see cref="IDataSourceSession"/>.
		/// </summary>
		/// <param name="sourceSession">The data source session providing the access to the data source.</param>
		public IAlarmRuleService CreateAlarmRuleService( IDataSourceSession sourceSession )
		{
			if( sourceSession == null )
			{
				throw new ArgumentNullException( nameof( sourceSession ) );
			}

			// The type tests run in order and the first match wins, so a session that passes an
			// earlier test never reaches a later branch.
			if( sourceSession is EmptyDataSourceSession )
			{
				var repository = new EmptyAlarmRuleRepository();
				return new AlarmRuleService( repository );
			}

			if( sourceSession is FileDataSourceSession )
			{
				var repository = new EmptyAlarmRuleRepository();
				return new AlarmRuleService( repository );
			}

			if( sourceSession is GeneratorDataSourceSession )
			{
				var repository = new EmptyAlarmRuleRepository();
				return new AlarmRuleService( repository );
			}

			if( sourceSession is ISampleDataSourceSession dataSourceSession )
			{
				// Each call builds a new repository that copies the sample rules into its own
				// dictionaries. Rules added through one service are therefore not seen by a
				// service created by a later call.
				var repository = new SampleAlarmRuleRepository( dataSourceSession.SampleDataSource.SampleDataSet.AlarmRules );
				return new AlarmRuleService( repository );
			}

			if( sourceSession is LocalDbDataSourceSession )
			{
				throw new DataSourceException( "Local databases are not supported." );
			}

			if( sourceSession is WebServiceDataSourceSession session )
			{
				var repository = new WebServiceAlarmRuleRepository( session.AlarmServiceRestClient );
				return new AlarmRuleService( repository );
			}

			// Reached only when no branch matched. The message names the session's runtime type.
			throw new DataSourceException( string.Format( "Unknown IDataSourceSession object of type '{0}'.", sourceSession.GetType() ) );
		}

		#endregion
	}
}
