/*
 * Creates an inbox service bound to one data source session.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service {
	public interface IInboxFactory {
		INotificationInboxService CreateInbox( IDataSourceSession datasource );
	}
}
