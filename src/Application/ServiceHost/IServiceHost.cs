/*
 * Anything hosting a service exposes a text to display for it.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost {
	public interface IServiceHost {
		string DisplayString { get; }
	}
}
