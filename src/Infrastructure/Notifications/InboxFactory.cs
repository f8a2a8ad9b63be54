/*
 * Picks the notification repository behind an inbox service by the concrete type of the data
 * source session. The switch tests the session against the session types top to bottom. File,
 * generator, sample and web service sessions each get a NotificationInboxService over their own
 * repository. The empty session gets an EmptyNotificationInboxService without one, local databases
 * are refused, and any other session type throws.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Notifications
{
	/// <summary>
	/// The factory for notification inbox services: one inbox service per data source session, over
	/// the notification repository that the session's kind of source offers.
	/// </summary>
	public class InboxFactory : IInboxFactory
	{
		#region Public Methods

		/// <summary>
		/// A null session throws ArgumentNullException before any case is tried. Because cases are
		/// tried in order, a session type that implements several of these interfaces gets the
		/// first match.
		/// </summary>
		public INotificationInboxService CreateInbox( IDataSourceSession datasource )
		{
			if( datasource == null )
				throw new ArgumentNullException( nameof( datasource ) );

			switch( datasource )
			{
				case EmptyDataSourceSession _:
					return new EmptyNotificationInboxService();
				case IFileDataSourceSession fileSession:
					return new NotificationInboxService( new FileNotificationRepository( fileSession.FileDataSource.FilePath ) );
				case IGeneratorDataSourceSession generatorSession:
					// A generator repository is built from the generator's notification count and
					// its auto-adding flag. A sample repository is built from the notifications of
					// the sample set instead.
					return new NotificationInboxService( new SampleNotificationRepository( generatorSession.GeneratorDataSource.NotificationCount, generatorSession.GeneratorDataSource.EnableAutoAddingNotifications ) );
				case ISampleDataSourceSession sampleSession:
					return new NotificationInboxService( new SampleNotificationRepository( sampleSession.SampleDataSource.SampleDataSet.Notifications ) );
				case IWebServiceDataSourceSession webServiceSession:
					return new NotificationInboxService( new WebServiceNotificationRepository( webServiceSession.NotificationServiceRestClient ) );
				case ILocalDbDataSourceSession _:
					// Both refusals throw DataSourceException, which Program.Main catches and
					// prints as "cannot be used". The unknown-type message names the session's
					// runtime type.
					throw new DataSourceException( "Local databases are not supported." );
			}

			throw new DataSourceException( $"Unknown {nameof( IDataSourceSession )} object of type '{datasource.GetType()}'." );
		}

		#endregion
	}
}
