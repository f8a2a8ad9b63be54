/*
 * Hosts an inbox service, combining the roles of a replaceable data source host, a service host, a
 * locally modifiable host and a disposable object, with a change event.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.ServiceHost {
	public interface INotificationInboxServiceHost : IReplaceableDataSourceHost, IServiceHost, ILocallyModifiableHost,
		IDisposable {
		event EventHandler NotificationsChanged;
		INotificationInboxService InboxService { get; }
	}
}
